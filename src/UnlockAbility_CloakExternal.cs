/*
 * Plays the cloak unlock effect on the building once the generic unlock sequence reaches its
 * unlockAbility stage. Update polls UnlockAbility_Generic.GetState each frame while idle; on that
 * stage it toggles the orb's cloak once, plays the VFX and runs UpdateUnlock until the building
 * has dimmed fully, then stops. LoadCompleted applies the end values directly and relies on the
 * starting color captured in Start.
 */
using UnityEngine;

public class UnlockAbility_CloakExternal : MonoBehaviour
{
	private enum MyState { idle, unlocked, finished }

	public GuidReference cloakOrbGlobalRef;
	public UnlockAbility_Generic unlockAbility;
	public CloakifyNew[] abilityBuildingCloakifies;
	public ParticleSystem vfxParticles;
	public Animation vfxAnimation;
	public CameraBlendBoxTranslateFromPivot camPivot;

	private Color abilityBuildingCloakifies_startColor;

	private OrbCloakAbility orbCloakAbility;
	private float startPivotZ;

	private MyState myState;
	private float stateTimer;

	void Start()
	{
		abilityBuildingCloakifies_startColor = abilityBuildingCloakifies[0].color;

		myState = MyState.idle;

		orbCloakAbility = cloakOrbGlobalRef.gameObject.GetComponent<Orb>().orbAbilityComponent.cloakOrbAbility;

		startPivotZ = camPivot.translateOffset.z;
	}


	public void LoadCompleted()
	{
		Color lowerBrightness = Color.Lerp(abilityBuildingCloakifies_startColor, Color.black, 0.75f);
		lowerBrightness.a = abilityBuildingCloakifies_startColor.a * 0.6f;

		for(var i = 0; i < abilityBuildingCloakifies.Length; i++)
		{
			abilityBuildingCloakifies[i].cloakify = -1;
			abilityBuildingCloakifies[i].cloakifyRoots = 0.95000005f;
			abilityBuildingCloakifies[i].color = lowerBrightness;
		}
	}

	void UpdateUnlock()
	{
		stateTimer += Time.deltaTime;

		// Camera eases between seconds 1 and 5: at 3 s, f is 0.5, so the pivot Z is halfway to 0
		// and zoom is -0.5.
		float f = Mathf.InverseLerp(1, 5, stateTimer);
		camPivot.translateOffset.z = Mathf.Lerp(startPivotZ, 0.0f, f);
		camPivot.zoomOffset = Mathf.Lerp(0, -1, f);

		float cf = Mathf.InverseLerp(0, 1, stateTimer);
		for(var i = 0; i < abilityBuildingCloakifies.Length; i++)
		{
			abilityBuildingCloakifies[i].cloakify = -cf;
			abilityBuildingCloakifies[i].cloakifyRoots = 0.6f * cf;
		}


		// After the first second the roots keep rising from 0.6 to 0.95 by 3.9 s, the same value
		// LoadCompleted sets.
		if(cf >= 1)
		{
			float cfs = Mathf.InverseLerp(1, 3.9f, stateTimer);
			for(var i = 0; i < abilityBuildingCloakifies.Length; i++)
			{
				abilityBuildingCloakifies[i].cloakifyRoots = 0.6f + 0.35f * cfs;
			}
		}

		// Dimming runs from 3.5 s to 12.5 s: at 8 s, cl is 0.5, so the color is 37.5% toward black
		// with 80% of its alpha. At cl 1 this matches LoadCompleted's 75% and 0.6.
		float cl = Mathf.InverseLerp(3.5f, 12.5f, stateTimer);

					Color lowerBrightness = Color.Lerp(abilityBuildingCloakifies_startColor, Color.black, cl * 0.75f);
					lowerBrightness.a = abilityBuildingCloakifies_startColor.a * (1 - 0.4f * cl);
					for(var i = 0; i < abilityBuildingCloakifies.Length; i++)
					{
						abilityBuildingCloakifies[i].color = lowerBrightness;
					}

		if(cl >= 1)
		{
			myState = MyState.finished;
		}
	}

	void Update()
	{
		switch(myState)
		{
			case MyState.idle:
			{
				if(unlockAbility.GetState() == UnlockAbility_Generic.MyState.unlockAbility)
				{
					stateTimer = 0;

					orbCloakAbility.RemoteActivateCloakToggle(null);


					myState = MyState.unlocked;
					vfxAnimation.Play();
					vfxParticles.Play();
				}
			}
			break;

			case MyState.unlocked:
			{
				UpdateUnlock();
			}
			break;

		}



	}
}
