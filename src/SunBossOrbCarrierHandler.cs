/*
 * Coordinates up to three orb carriers around a boss bridge: the first carrier is driven by public
 * state setters, a pressure plate that loads an orb and starts its ground path, and a super-jump
 * button that sends it on to its pedestal path. When the player enters any bridge trigger while
 * the state isn't Hidden, the second and third carriers take the orbs out of their lift switches
 * and fly to their ground paths, the bridge is forced to retract and their containers sink 2
 * units. Update dispatches on state, then runs the follow and sinking motions.
 */
using UnityEngine;
using UnityEngine.Playables;

public class SunBossOrbCarrierHandler : MonoBehaviour
{
	public PressurePlateInteractive pressurePlateInteractive;
	[Header("--- First Carrier ---")]
	public SunLiftOrbCarrier orbCarrier;
	[Header("--- Second Carrier ---")]
	public SunLiftOrbCarrier orbCarrierSecond;
	public Transform orbCarrierContainerSecond;
	public OrbSwitchForLiftAnimation orbSwitchForLiftSecond;
	Vector3 orbContainerSecondTranslateStartPos;
	[Header("--- Third Carrier ---")]
	public SunLiftOrbCarrier orbCarrierThird;
	public Transform orbCarrierContainerThird;
	public OrbSwitchForLiftAnimation orbSwitchForLiftThird;
	Vector3 orbContainerThirdTranslateStartPos;
	[Space]
	public GuidReference bossBridge_ref;
	[Space]
	public GuidReference superJumpButton_ref;
	[Space]
	public GuidReference[] bridgeTriggers_ref;
	/// <summary>
	/// Index into Cheat.instance.orbs of the orb AttachOrbToCarrier gives the first carrier.
	/// </summary>
	public int orbIndex = 1;

	public enum State
	{
		Hidden,
		Appear,
		FloatDown,
		GroundPath,
		WarpPedestalPath,
	}

	SuperJumpButton superJumpButton;
	bool orbFollow;
	Transform orbPlacement;
	BossBridgePoweredByOrbs bossBridge;
	/// <summary>
	/// Latched by the first qualifying bridge trigger; it also starts the container sinking timer
	/// in Update.
	/// </summary>
	bool bridgeRetracted;
	float translateOrbContainerTimer;

	float stateTimer;
	State state;

	void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this);
	}

	void Start()
	{
		// Each reference is checked first, so a missing button, plate, bridge or trigger object is
		// simply left unwired.
		if (superJumpButton_ref.gameObject) superJumpButton = superJumpButton_ref.gameObject.GetComponent<SuperJumpButton>();
		if (pressurePlateInteractive) pressurePlateInteractive.plateDown += OnPlateDown;
		if (bossBridge_ref.gameObject) bossBridge = bossBridge_ref.gameObject.GetComponent<BossBridgePoweredByOrbs>();

		for (int i = 0, iLen = bridgeTriggers_ref.Length; i < iLen; i++)
		{
			GuidReference gRef = bridgeTriggers_ref[i];
			if (gRef.gameObject) gRef.gameObject.GetComponent<CollisionEvents>().OnTriggerEnterEvent += OnBridgeTriggerEnter;
		}
	}

	private void SetHiddenState()
	{
		state = State.Hidden;
	}

	void HiddenState()
	{

	}

	public void SetAppearState()
	{
		orbCarrier.SetAppearState();
		stateTimer = 0f;
		state = State.Appear;
	}

	private void AppearState()
	{
		stateTimer += Time.deltaTime;

		// orbFollow is cleared once Appear has run 3.25 s, which stops the pose copy in Update.
		if (orbFollow && stateTimer > 3.25f)
		{
			orbFollow = false;
		}

		// The carrier's appear is retried after 3.5 seconds if it is still idle.
		if (orbCarrier.GetState() == SunLiftOrbCarrier.State.idle && stateTimer > 3.5f)
		{
			orbCarrier.SetAppearState();
		}
	}

	public void SetFloatDownState()
	{
		orbCarrier.SetFloatDownState();
		state = State.FloatDown;
	}

	private void FloatDownState()
	{

	}

	public void SetGroundPathState()
	{
		orbCarrier.SetPathFollowState(orbCarrier.groundPath);
		state = State.GroundPath;
	}

	private void GroundPathState()
	{
		// Polled every frame on the ground path; completing the button moves all carriers on to
		// their pedestal paths.
		if (superJumpButton && superJumpButton.IsComplete()) SetWarpPedestalPathState();
	}

	public void SetWarpPedestalPathState()
	{
		// Each carrier flies up to the start of its own pedestal path, path position 0; the second
		// and third only when assigned.
		Vector3 destination = orbCarrier.pedestalPath.path.GetPosition(0f);
		orbCarrier.SetFlyUpState(destination, orbCarrier.pedestalPath, 0.3f, 0.5f);

		if(orbCarrierSecond)
		{
			Vector3 destinationSecond = orbCarrierSecond.pedestalPath.path.GetPosition(0f);
			orbCarrierSecond.SetFlyUpState(destinationSecond, orbCarrierSecond.pedestalPath, 0.3f, 0.5f);
		}

		if (orbCarrierThird)
		{
			Vector3 destinationSecond = orbCarrierThird.pedestalPath.path.GetPosition(0f);
			orbCarrierThird.SetFlyUpState(destinationSecond, orbCarrierThird.pedestalPath, 0.3f, 0.5f);
		}

		state = State.WarpPedestalPath;
	}

	void WarpPedestalPathState()
	{

	}

	void Update()
	{
		switch (state)
		{
			case State.Hidden: HiddenState(); break;
			case State.Appear: AppearState(); break;
			case State.GroundPath: GroundPathState(); break;
			case State.FloatDown: FloatDownState(); break;
			case State.WarpPedestalPath: WarpPedestalPathState(); break;
		}

		if (orbFollow)
		{
			// While orbFollow is set, the first carrier takes orbPlacement's position and rotation
			// every frame, after the state step.
			Vector3 pos = orbPlacement.transform.position;
			Quaternion rot = orbPlacement.transform.rotation;
			orbCarrier.transform.SetPositionAndRotation(pos, rot);
		}

		if (bridgeRetracted)
		{
			translateOrbContainerTimer += Time.deltaTime;

			if(orbCarrierContainerSecond)
			{
				// Sinks both containers 2 units over 0.75 s from the positions saved at the
				// trigger: at 0.375 s they are 1 unit down, and InverseLerp clamps so they stop at
				// 2.
				float t = Mathf.InverseLerp(0f, 0.75f, translateOrbContainerTimer);
				orbCarrierContainerSecond.position = orbContainerSecondTranslateStartPos + Vector3.down * 2f * t;
			}

			if (orbCarrierContainerThird)
			{
				float t = Mathf.InverseLerp(0f, 0.75f, translateOrbContainerTimer);
				orbCarrierContainerThird.position = orbContainerThirdTranslateStartPos + Vector3.down * 2f * t;
			}
		}
	}

	public State GetState()
	{
		return state;
	}

	public bool GetOrbFollow()
	{
		return orbFollow;
	}

	private void OnPlateDown()
	{
		AttachOrbToCarrier();
		SetGroundPathState();
	}

	private void OnBridgeTriggerEnter(Collider coll)
	{
		// Only the first player entry while not Hidden counts; later entries on any trigger return
		// here.
		if (bridgeRetracted) return;

		if (state != State.Hidden && coll == Globals.player.collider)
		{
			bridgeRetracted = true;

			if (orbCarrierSecond && orbSwitchForLiftSecond)
			{
				if (orbCarrierContainerSecond != null) orbContainerSecondTranslateStartPos = orbCarrierContainerSecond.position;
				// The orb is read from the container before ReleaseOrb, with disablePutDown set
				// first, then handed to the carrier, which flies to the start of its ground path.
				Orb orb = orbSwitchForLiftSecond.orbContainer.GetOrb();
				orbSwitchForLiftSecond.Open();
				orbSwitchForLiftSecond.orbContainer.disablePutDown = true;
				orbSwitchForLiftSecond.orbContainer.ReleaseOrb();
				orbCarrierSecond.SetOrb(orb);
				Vector3 destination = orbCarrierSecond.groundPath.path.GetPosition(0f);
				orbCarrierSecond.SetFlyUpState(destination, orbCarrierSecond.groundPath, 1.5f, 2f);
			}

			if (orbCarrierThird && orbSwitchForLiftThird)
			{
				if (orbCarrierContainerThird != null) orbContainerThirdTranslateStartPos = orbCarrierContainerThird.position;
				Orb orb = orbSwitchForLiftThird.orbContainer.GetOrb();
				orbSwitchForLiftThird.Open();
				orbSwitchForLiftThird.orbContainer.disablePutDown = true;
				orbSwitchForLiftThird.orbContainer.ReleaseOrb();
				orbCarrierThird.SetOrb(orb);
				Vector3 destination = orbCarrierThird.groundPath.path.GetPosition(0f);
				orbCarrierThird.SetFlyUpState(destination, orbCarrierThird.groundPath, 1.5f, 2f);
			}

			// bossBridge is used here without the null check Start applied to its reference.
			bossBridge.ForceRetract();
		}
	}

	public void AttachOrbToCarrier()
	{
		// Uses orbIndex, 1 by default, to pick the orb.
		Orb orb = Cheat.instance.orbs[orbIndex];
		orbCarrier.AttachOrbToCarrier(orb);
	}
}
