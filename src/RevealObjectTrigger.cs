using UnityEngine;

/// <summary>
/// Shows or hides the aura of revealable walls while the player, or a Transversium orb, is inside
/// the trigger.
/// </summary>
public class RevealObjectTrigger : MonoBehaviour {
	/// <summary>The elements that we are revealing are no just the aura conventionally. They ARE visible, but they do not respond to teh aura as being unique, either being 
	/// heard as normal walls or seen asa normal blue to non-revealable cloak-type walls </summary>
	public bool hideAura;

	/// <summary>
	/// Static counts are shared by all triggers: revealing needs at least one reveal trigger
	/// occupied and no hide trigger occupied.
	/// </summary>
	private static int insideRevealTriggerCounter;
	private static int insideHIDETriggerCounter;

	bool playerInsideTrigger;
	Orb orbInTrigger;

	public bool detectOrb;
	void Awake() {
		// Every instance resets the shared counts in Awake.
		insideRevealTriggerCounter = 0;
		insideHIDETriggerCounter = 0;
	}

	/// <summary>
	/// Undoes this trigger's count if disabled while occupied, since no exit event comes then.
	/// </summary>
	void OnDisable() {
		bool hasValueToCheck = detectOrb ? ObjectUtils.HasObjectValue(orbInTrigger) : playerInsideTrigger;

		if (hasValueToCheck) {
			if (hideAura == false) {
				insideRevealTriggerCounter--;
			} else {
				insideHIDETriggerCounter--;
			}
			playerInsideTrigger = false;
			orbInTrigger = null;
		}
	}

	bool PlayerCarriesTransversiumAbility() {
		return Globals.player.GetCarriedOrb() != null &&
			Globals.player.GetCarriedOrb().IsAbilityUnlocked() &&
			Globals.player.GetCarriedOrb().orbAbility == OrbAbility.OrbAbilityTypes.Transversium;
	}

	void OnTriggerEnter(Collider coll) {

		bool equalsPlayerCollider = coll == Globals.player.collider;

		if (equalsPlayerCollider && detectOrb == false) {
			playerInsideTrigger = true;
			if (hideAura == false) {
				insideRevealTriggerCounter++;
			}
			else {
				insideHIDETriggerCounter++;
			}
		}

		if (detectOrb) {
			Orb orb = coll.GetComponent<Orb>();

			bool invalidOrb = orb == null || orb.orbAbility != OrbAbility.OrbAbilityTypes.Transversium;
			if (invalidOrb) {
				return;
			}

			// In orb mode playerInsideTrigger marks that the orb is inside.
			playerInsideTrigger = true;
			orbInTrigger = orb;

			if (hideAura == false) {
				insideRevealTriggerCounter++;
			}
			else {
				insideHIDETriggerCounter++;
			}
		}
	}

	private bool triggerIsEnabled = true;
	public void SetTriggerEnabled(bool b) {
		triggerIsEnabled = b;
	}

	void Update() {

		//only if player or orb (if we want to detact it) is inside this trigger and they are carrying or has the transversium ability
		bool hasValidObjectInside = 
			playerInsideTrigger && PlayerCarriesTransversiumAbility() && !detectOrb || 
			playerInsideTrigger && 
			detectOrb && 
			orbInTrigger != null && 
			orbInTrigger.IsAbilityUnlocked();

		if (hasValidObjectInside) {

			//reveal aura
			if (Globals.orbRevealAbility.GetShowingAura() == false && insideRevealTriggerCounter > 0 && insideHIDETriggerCounter == 0 && triggerIsEnabled && hideAura == false) {
				Globals.orbRevealAbility.ShowAura();
			} 
			//disable revel aura
			else if(Globals.orbRevealAbility.GetShowingAura() && insideHIDETriggerCounter > 0) {
				Globals.orbRevealAbility.HideAura();
			}
		}
	}

	void OnTriggerExit(Collider coll) {

		if (coll == Globals.player.collider && detectOrb == false) {
			playerInsideTrigger = false;

			if (hideAura == false) {
				insideRevealTriggerCounter--;
			} else {
				insideHIDETriggerCounter--;
			}
		}


		if (detectOrb) {
			Orb orb = coll.GetComponent<Orb>();


			if (orb == null) {
				return;
			}

			if (orb.orbAbility == OrbAbility.OrbAbilityTypes.Transversium) {
				playerInsideTrigger = false;
				orbInTrigger = null;

				if (hideAura == false) {
					insideRevealTriggerCounter--;
				}
				else {
					insideHIDETriggerCounter--;
				}
			}

		}
	}

}
