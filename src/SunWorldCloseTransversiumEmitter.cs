/*
 * Permanently shuts an invisible bridge station's emitter once the player arrives with no orb left
 * behind. Entering any listed trigger checks that no container in the previous area holds an orb.
 * Optionally it also checks that neither referenced orb is in this universe at a lower z than this
 * object. Only then is the emitter turned off and a save point optionally triggered. LoadFinished
 * turns it off directly, and emitterTurnedOff makes later trigger entries do nothing.
 */
using Welbelor.Save;
using UnityEngine;

public class SunWorldCloseTransversiumEmitter : MonoBehaviour
{
	public InvisibleBridgeStation invisibleBridgeStation;
	public RevealObjectTrigger revealObjectTriggerToDisable;
	public OrbContainer[] orbContainersInPreviousArea;
	public CollisionEvents[] triggers;
	public bool triggerSave;
	public LoadGameStateSystem.GameStates gameState;

	public bool alsoTestIfAnyOfTheseOrbsAreSouthOfHere;
	public GuidReference orb1_ref, orb2_ref;

	private Universe universe;
	private Orb orb1, orb2;
	
	private void Awake() {
		SceneActivator.SleepUntilScenesLoaded(this);
	}
	
	private void Start()
	{
		for (int i = 0; i < triggers.Length; i++) {
			triggers[i].OnTriggerEnterEvent += SunWorldCloseTransversiumEmitter_OnTriggerEnterEvent;
		}
		universe = Universe.GetUniverseInParent(gameObject);
		if(alsoTestIfAnyOfTheseOrbsAreSouthOfHere) {
			orb1 = orb1_ref.gameObject.GetComponent<Orb>();
			orb2 = orb2_ref.gameObject.GetComponent<Orb>();
		}
	}
	
	public void LoadFinished() {
		TurnOffEmitter();
	}

	/// <summary>
	/// Besides stopping the emitter, it disables the station, makes its door collider solid and
	/// disables the reveal trigger.
	/// </summary>
	private void TurnOffEmitter() {
		invisibleBridgeStation.TurnOffEmitter();
		invisibleBridgeStation.enabled = false;
		invisibleBridgeStation.door.isTrigger = false;
		emitterTurnedOff = true;
		revealObjectTriggerToDisable.SetTriggerEnabled(false);
	}

	private bool emitterTurnedOff;
	private void SunWorldCloseTransversiumEmitter_OnTriggerEnterEvent(Collider coll)
	{
		if (emitterTurnedOff) return;
		if (coll == Globals.player.collider) {
			bool stopChecking = false;
			for (int i = 0; i < orbContainersInPreviousArea.Length; i++) {
				if (orbContainersInPreviousArea[i].GetOrb() != null) {
					stopChecking = true;
					break;
				}
			}

			if(alsoTestIfAnyOfTheseOrbsAreSouthOfHere) {
				if(orb1.GetParentUniverse() == universe && orb1.transform.position.z < transform.position.z) {
					stopChecking = true;
				}
				if (orb2.GetParentUniverse() == universe && orb2.transform.position.z < transform.position.z) {
					stopChecking = true;
				}
			}

			if (!stopChecking) {
				TurnOffEmitter();
                if(triggerSave)
					SaveSystem.Instance.TriggerSavePoint(gameState);
			}
		}
	}
}
