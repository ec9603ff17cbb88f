/*
 * Shrinks and restores the orb reveal radius and Orbit.chaos while a separate
 * UnlockAbility_Generic runs its claw unlock sequence. The private state machine moves from idle
 * to clawUp to unlocked when the generic component reaches its own clawUp and unlockAbility
 * states. From unlocked it goes to clawDown, to orbPickedUp and then to finished, each step keyed
 * to the local timer, the player or curve end times. The listed invisible bridges are hidden from
 * the unlock until an orb is carried.
 */
using UnityEngine;

public class UnlockAbility_TransversiumExternal : MonoBehaviour
{
	public UnlockAbility_Generic unlockAbility;

	public GuidReference[] invisibleBridgesToDisableDuringUnlockRef;

	/// <summary>
	/// Filled in Start from the GUID references, in the same order and with one entry per
	/// reference.
	/// </summary>
	private InvisibleBridge[] invisibleBridgesToDisableDuringUnlock;

	public Transform custom_revealSphereRaduisBackToNormalXAxis;

	public OrbContainer orbContainerToDisabledPutDown;

	public AnimationCurve unlockCurve;

	public AnimationCurve pickupCurve;

	public AnimationCurve leaveCurve;

	public AnimationCurve unlockChaosCurve;

	private MyState myState;

	private float stateTimer;

	private void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this, null);
	}

	private void Start()
	{
		myState = MyState.idle;
		int bridgeCount = invisibleBridgesToDisableDuringUnlockRef.Length;
		invisibleBridgesToDisableDuringUnlock = new InvisibleBridge[bridgeCount];
		for (int i = 0; i < bridgeCount; i++)
		{
			invisibleBridgesToDisableDuringUnlock[i] = invisibleBridgesToDisableDuringUnlockRef[i].gameObject.GetComponentNoAlloc<InvisibleBridge>();
		}
	}

	private void UpdateDynamicRadiusScale(float x)
	{
		Globals.orbRevealAbility.SetDynamicRadiusScale(x);
	}

	public void LoadCompleted()
	{
		orbContainerToDisabledPutDown.disablePutDown = true;
	}

	private void UpdateUnlock()
	{
		// The unlock curves are read 1.85 s ahead of the state timer, so the first unlocked frame
		// samples them at 1.85, not 0. The pickup and leave factors are held at their start values
		// so the radius agrees with the later states.
		float radiusScale = unlockCurve.Evaluate(stateTimer + 1.85f);
		radiusScale *= pickupCurve.Evaluate(0f);
		if ((bool)custom_revealSphereRaduisBackToNormalXAxis)
		{
			radiusScale *= leaveCurve.Evaluate(0f);
		}
		UpdateDynamicRadiusScale(radiusScale);
		Orbit.chaos = unlockChaosCurve.Evaluate(stateTimer + 1.85f);
		// Moves to clawDown only once the shifted time passes the last key of both unlock curves;
		// with last keys at 5 and 4, that is when stateTimer exceeds 3.15.
		if (stateTimer + 1.85f > unlockCurve[unlockCurve.length - 1].time)
		{
			if (stateTimer + 1.85f > unlockChaosCurve[unlockChaosCurve.length - 1].time)
			{
				myState = MyState.clawDown;
				stateTimer = 0f;
			}
		}
	}

	private void Update()
	{
		stateTimer += Time.deltaTime;
		// The timer grows in every state, and each transition resets it; finished falls through to
		// the default case and does nothing more.
		switch (myState)
		{
		default:
			return;
		case MyState.idle:
			if (unlockAbility.GetState() == UnlockAbility_Generic.MyState.clawUp)
			{
				stateTimer = 0f;
				myState = MyState.clawUp;
				Globals.orbRevealAbility.DisableVolumeLightControl(true);
			}
			break;
		case MyState.clawUp:
			// Holds the reveal radius at zero while the claw rises.
			UpdateDynamicRadiusScale(0f);
			if (unlockAbility.GetState() == UnlockAbility_Generic.MyState.unlockAbility)
			{
				stateTimer = 0f;
				myState = MyState.unlocked;
				orbContainerToDisabledPutDown.disablePutDown = true;
				for (int i = 0; i < invisibleBridgesToDisableDuringUnlock.Length; i++)
				{
					invisibleBridgesToDisableDuringUnlock[i].gameObject.SetActive(false);
				}
			}
			break;
		case MyState.clawMovingDown:
		{
			float radiusScale = pickupCurve.Evaluate(0f);
			if ((bool)custom_revealSphereRaduisBackToNormalXAxis)
			{
				radiusScale *= leaveCurve.Evaluate(0f);
			}
			UpdateDynamicRadiusScale(radiusScale);
			if (unlockAbility.GetState() == UnlockAbility_Generic.MyState.clawDown)
			{
				stateTimer = 0f;
				myState = MyState.clawDown;
			}
			break;
		}
		case MyState.clawDown:
		{
			float radiusScale = pickupCurve.Evaluate(0f);
			if ((bool)custom_revealSphereRaduisBackToNormalXAxis)
			{
				radiusScale *= leaveCurve.Evaluate(0f);
			}
			UpdateDynamicRadiusScale(radiusScale);
			// Any carried orb ends this state, not only a particular one; the bridges reappear and
			// volume light control is handed back.
			if (Globals.player.GetCarriedOrb() != null)
			{
				myState = MyState.orbPickedUp;
				stateTimer = 0f;
				Globals.orbRevealAbility.DisableVolumeLightControl(false);
				for (int j = 0; j < invisibleBridgesToDisableDuringUnlock.Length; j++)
				{
					invisibleBridgesToDisableDuringUnlock[j].gameObject.SetActive(true);
				}
			}
			break;
		}
		case MyState.orbPickedUp:
		{
			// The pickup curve runs on time, and the leave curve runs on the player's x in the
			// given transform's local frame. The radius scale is their product, and finished needs
			// both inputs past their last keys.
			float radiusScale = pickupCurve.Evaluate(stateTimer);
			if ((bool)custom_revealSphereRaduisBackToNormalXAxis)
			{
				float x = custom_revealSphereRaduisBackToNormalXAxis.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position).x;
				radiusScale *= leaveCurve.Evaluate(x);
				if (stateTimer > pickupCurve[pickupCurve.length - 1].time)
				{
					if (x > leaveCurve[leaveCurve.length - 1].time)
					{
						myState = MyState.finished;
						stateTimer = 0f;
					}
				}
			}
			else if (stateTimer > pickupCurve[pickupCurve.length - 1].time)
			{
				myState = MyState.finished;
				stateTimer = 0f;
			}
			UpdateDynamicRadiusScale(radiusScale);
			break;
		}
		case MyState.unlocked:
			UpdateUnlock();
			break;
		}
	}

	private enum MyState
	{
		idle,
		clawUp,
		clawMovingDown,
		clawDown,
		unlocked,
		orbPickedUp,
		finished
	}
}
