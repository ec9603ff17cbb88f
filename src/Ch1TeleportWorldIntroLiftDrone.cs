/*
 * Drives a one-shot lift drone through a timed state machine. It grows out of an attach point
 * holding the orb from orbContainer, detaches, flies a SmoothPath to a transporter, then flies to
 * a target orb container. There it rolls and splits into two pods that drop the orb into that
 * container, and the pods fly off before the object deactivates. GrowDrone starts the sequence and
 * picks the left- or right-area paths and container from the orb's ability; Detach moves it out of
 * the active state. Update advances a shared stateTimer that each transition resets, and some
 * transitions wait on flags set by trigger callbacks.
 */
using UnityEngine;

public class Ch1TeleportWorldIntroLiftDrone : MonoBehaviour
{
	private void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this, null);
	}

	private void Start()
	{
		this.startLocalPos = base.transform.localPosition;
		this.startLocalScale = base.transform.localScale;
		// The drone starts squashed to a y scale of 0.05; UpdateGrow raises it to 1, an absolute
		// value rather than a multiple of the original y scale.
		Vector3 flatScale = this.startLocalScale;
		flatScale.y = 0.05f;
		base.transform.localScale = flatScale;
		// Trigger subscriptions made here are removed in OnDestroy; the four pod leave paths are
		// resolved once because GrowDrone and the open and fly-off states read them later.
		this.playerCloseToTransporterTrigger_ref.gameObject.GetComponentNoAlloc<CollisionEvents>().OnTriggerEnterEvent += this.OnOtherTriggerEnter;
		this.rightArea_podLeftLeaveSmoothPath = this.rightArea_podLeftLeaveSmoothPath_ref.gameObject.GetComponentNoAlloc<SmoothPath>();
		this.rightArea_podRightLeaveSmoothPath = this.rightArea_podRightLeaveSmoothPath_ref.gameObject.GetComponentNoAlloc<SmoothPath>();
		this.leftArea_podLeftLeaveSmoothPath = this.leftArea_podLeftLeaveSmoothPath_ref.gameObject.GetComponentNoAlloc<SmoothPath>();
		this.leftArea_podRightLeaveSmoothPath = this.leftArea_podRightLeaveSmoothPath_ref.gameObject.GetComponentNoAlloc<SmoothPath>();
		this.leftArea_podRotateTrigger_ref.gameObject.GetComponentNoAlloc<CollisionEvents>().OnTriggerEnterEvent += this.OnLeftAreaTrigger;
		this.rightArea_podRotateTrigger_ref.gameObject.GetComponentNoAlloc<CollisionEvents>().OnTriggerEnterEvent += this.OnRightAreaTrigger;
	}

	private void OnDestroy()
	{
		// The Unity null check on gameObject skips referenced objects that no longer exist, so
		// only live CollisionEvents are unsubscribed.
		if (this.playerCloseToTransporterTrigger_ref.gameObject)
		{
			this.playerCloseToTransporterTrigger_ref.gameObject.GetComponentNoAlloc<CollisionEvents>().OnTriggerEnterEvent -= this.OnOtherTriggerEnter;
		}
		if (this.leftArea_podRotateTrigger_ref.gameObject)
		{
			this.leftArea_podRotateTrigger_ref.gameObject.GetComponentNoAlloc<CollisionEvents>().OnTriggerEnterEvent -= this.OnLeftAreaTrigger;
		}
		if (this.rightArea_podRotateTrigger_ref.gameObject)
		{
			this.rightArea_podRotateTrigger_ref.gameObject.GetComponentNoAlloc<CollisionEvents>().OnTriggerEnterEvent -= this.OnRightAreaTrigger;
		}
	}

	/// <summary>
	/// The left area counts only for a Cloak orb and the right area only for a Transversium orb.
	/// Both handlers read the orb captured by GrowDrone and set allowRotation, which
	/// UpdateFlyToOrbContainer waits on.
	/// </summary>
	private void OnLeftAreaTrigger(Collider coll)
	{
		if (coll == Globals.player.collider && this.orb.orbAbility == OrbAbility.OrbAbilityTypes.Cloak)
		{
			this.allowRotation = true;
		}
	}

	private void OnRightAreaTrigger(Collider coll)
	{
		if (coll == Globals.player.collider && this.orb.orbAbility == OrbAbility.OrbAbilityTypes.Transversium)
		{
			this.allowRotation = true;
		}
	}

	/// <summary>
	/// Starts the sequence: the source container stops allowing pickup and its orb is captured. A
	/// Transversium orb selects the right-area paths and container; any other ability selects the
	/// left-area set.
	/// </summary>
	public void GrowDrone()
	{
		this.myState = Ch1TeleportWorldIntroLiftDrone.MyState.grow;
		this.stateTimer = 0f;
		this.orbContainer.disablePickUp = true;
		this.orb = this.orbContainer.GetOrb();
		if (this.orb.orbAbility == OrbAbility.OrbAbilityTypes.Transversium)
		{
			this.atOrbContainerFlyCurveLeft = this.rightArea_podLeftLeaveSmoothPath;
			this.atOrbContainerFlyCurveRight = this.rightArea_podRightLeaveSmoothPath;
			this.flyPath = this.flyPathRight;
			this.targetOrbContainer = this.rightArea_orbContainer_ref.gameObject.GetComponentNoAlloc<OrbContainer>();
			return;
		}
		this.atOrbContainerFlyCurveLeft = this.leftArea_podLeftLeaveSmoothPath;
		this.atOrbContainerFlyCurveRight = this.leftArea_podRightLeaveSmoothPath;
		this.flyPath = this.flyPathLeft;
		this.targetOrbContainer = this.leftArea_orbContainer_ref.gameObject.GetComponentNoAlloc<OrbContainer>();
	}

	/// <summary>
	/// True only in the active state, so it turns false again once Detach is called.
	/// </summary>
	public bool FullyGrown()
	{
		return this.myState == Ch1TeleportWorldIntroLiftDrone.MyState.active;
	}

	private void UpdateIdle()
	{
	}

	/// <summary>
	/// Example with growTime 2: after 1 s the input is 0.5, and if growCurve maps that to 0.5 the y
	/// scale is 0.05 + 0.95 × 0.5 = 0.525. The state ends only when the timer passes growTime, and
	/// at that point the orb is told to follow orbTransform.
	/// </summary>
	private void UpdateGrow()
	{
		float growProgress = Mathf.InverseLerp(0f, this.growTime, this.stateTimer);
		growProgress = this.growCurve.Evaluate(growProgress);
		Vector3 scale = this.startLocalScale;
		scale.y = 0.05f + 0.95f * growProgress;
		base.transform.localScale = scale;
		if (this.stateTimer > this.growTime)
		{
			this.stateTimer = 0f;
			this.myState = Ch1TeleportWorldIntroLiftDrone.MyState.active;
			this.orbContainer.GetOrb().SetTransformToFollow(this.orbTransform);
		}
	}

	/// <summary>
	/// Over the first 0.1 s of this state the source container shrinks linearly to zero (at 0.05 s
	/// its scale is 0.5) and is then deactivated; the activeSelf check stops this once it is
	/// hidden.
	/// </summary>
	private void UpdateActive()
	{
		if (this.orbContainer.gameObject.activeSelf)
		{
			float t = Mathf.InverseLerp(0f, 0.1f, this.stateTimer);
			this.orbContainer.transform.localScale = Vector3.one * (1f - t);
			if (t >= 1f)
			{
				this.orbContainer.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Called from outside. It records the world start position and the orb's local offset that
	/// UpdateDetach interpolates from; leaving idle/active also stops LateUpdate from pinning the
	/// drone to droneAttach.
	/// </summary>
	public void Detach()
	{
		this.stateTimer = 0f;
		this.myState = Ch1TeleportWorldIntroLiftDrone.MyState.detach;
		this.detachStartPos = base.transform.position;
		this.orbTransformStartLocPos = this.orbTransform.localPosition;
	}

	private void UpdateDetach()
	{
		// The orb's local y offset is pulled to zero over 0.33 s, while x and z keep their
		// recorded values.
		float t = Mathf.InverseLerp(0f, 0.33f, this.stateTimer);
		Vector3 orbTransformStartLocPos = this.orbTransformStartLocPos;
		orbTransformStartLocPos.y *= 1f - t;
		this.orbTransform.localPosition = orbTransformStartLocPos;
		float t2 = Mathf.InverseLerp(0f, this.detachTime, this.stateTimer);
		t2 = this.detachCurve.Evaluate(t2);
		// The lerp's start point itself rises 2 units during the first 0.25 s, so the drone lifts
		// off before detachCurve carries it to the first point of flyPath. At 0.125 s the start
		// point is 1 unit above detachStartPos.
		Vector3 position = Vector3.Lerp(this.detachStartPos + Vector3.up * 2f * Mathf.InverseLerp(0f, 0.25f, this.stateTimer), this.flyPath.GetPosition(0f), t2);
		base.transform.position = position;
		// The extra 0.25 s past detachTime lets the curve settle at the path start before flying.
		if (this.stateTimer > this.detachTime + 0.25f)
		{
			this.stateTimer = 0f;
			this.myState = Ch1TeleportWorldIntroLiftDrone.MyState.flyToTransporter;
		}
	}

	private void OnOtherTriggerEnter(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			this.playerCloseToTransporter = true;
		}
	}

	/// <summary>
	/// Follows flyPath over flyTime, then hovers at the end until the player has entered the
	/// transporter trigger. The check uses the curve's output, so flyCurve must reach 1 at its end
	/// or the state never ends; the same holds for each curve checked against 1 below.
	/// </summary>
	private void UpdateFlyToTransporter()
	{
		float t = Mathf.InverseLerp(0f, this.flyTime, this.stateTimer);
		t = this.flyCurve.Evaluate(t);
		Vector3 position = this.flyPath.GetPosition(t);
		base.transform.position = position;
		if (t >= 1f && this.playerCloseToTransporter)
		{
			this.stateTimer = 0f;
			this.myState = Ch1TeleportWorldIntroLiftDrone.MyState.flyToOrbContainer;
			this.startFlyToOrbContainerPos = base.transform.position;
		}
	}

	private void UpdateFlyToOrbContainer()
	{
		float t = Mathf.InverseLerp(0f, this.flyToContainerTime, this.stateTimer);
		t = this.flyCurve.Evaluate(t);
		// The target point is 6 units above the target container's orb attach point; the drone
		// waits there until the matching area trigger sets allowRotation.
		base.transform.position = Vector3.Lerp(this.startFlyToOrbContainerPos, this.targetOrbContainer.orbAttachPos.position + Vector3.up * 6f, t);
		Vector3 playerToDrone = base.transform.position - Globals.player.transform.position;
		playerToDrone.y = 0f;
		if (t >= 1f && this.allowRotation)
		{
			this.stateTimer = 0f;
			this.myState = Ch1TeleportWorldIntroLiftDrone.MyState.prepareToOpen;
		}
	}

	/// <summary>
	/// Rolls the drone 90 degrees about local z over 1 s, then waits until the player is within 8.5
	/// units horizontally (8.5² = 72.25, with y zeroed first). The transition captures start
	/// positions for the orb drop and for both pods.
	/// </summary>
	private void UpdatePrepareToOpen()
	{
		float t = Mathf.InverseLerp(0f, 1f, this.stateTimer);
		t = this.rotateCurve.Evaluate(t);
		Vector3 rollEuler = Vector3.zero;
		rollEuler.z = 90f * t;
		base.transform.localRotation = Quaternion.Euler(rollEuler);
		Vector3 playerToDrone = base.transform.position - Globals.player.transform.position;
		playerToDrone.y = 0f;
		if (t >= 1f && playerToDrone.sqrMagnitude < 72.25f)
		{
			this.stateTimer = 0f;
			this.myState = Ch1TeleportWorldIntroLiftDrone.MyState.open;
			this.orbDropStartPos = this.orbTransform.position;
			this.topPodStartPos = this.podTop.position;
			this.bottomPodStartPos = this.podBottom.position;
		}
	}

	/// <summary>
	/// Over 1.15 s both pods turn −90 degrees about z, with the bottom one also flipped 180 about
	/// x. Meanwhile they move from their captured positions to the first point of their leave
	/// paths, so UpdateFlyOff starts where this ends.
	/// </summary>
	private void UpdateOpen()
	{
		float t = Mathf.InverseLerp(0f, 1.15f, this.stateTimer);
		t = this.splitCurve.Evaluate(t);
		Vector3 topPodEuler = Vector3.zero;
		topPodEuler.z = -90f * t;
		Vector3 bottomPodEuler = Vector3.zero;
		bottomPodEuler.x = 180f;
		bottomPodEuler.z = -90f * t;
		this.podTop.localRotation = Quaternion.Euler(topPodEuler);
		this.podBottom.localRotation = Quaternion.Euler(bottomPodEuler);
		this.podTop.position = Vector3.Lerp(this.topPodStartPos, this.atOrbContainerFlyCurveLeft.GetPosition(0f), t);
		this.podBottom.position = Vector3.Lerp(this.bottomPodStartPos, this.atOrbContainerFlyCurveRight.GetPosition(0f), t);
		// The orb drops only while it still follows orbTransform, as set in UpdateGrow. It reaches
		// the container's attach point once the 0.75 s drop curve hits 1, and is then handed over
		// with AttachOrb.
		if (this.orb.transformToFollow == this.orbTransform)
		{
			float t2 = Mathf.InverseLerp(0f, 0.75f, this.stateTimer);
			t2 = this.orbDropCurve.Evaluate(t2);
			this.orbTransform.position = Vector3.Lerp(this.orbDropStartPos, this.targetOrbContainer.orbAttachPos.position, t2);
			if (t2 >= 1f)
			{
				this.targetOrbContainer.AttachOrb(this.orb);
			}
		}
		if (t >= 1f)
		{
			this.stateTimer = 0f;
			this.myState = Ch1TeleportWorldIntroLiftDrone.MyState.flyOff;
			this.topPodStartPos = this.podTop.position;
			this.bottomPodStartPos = this.podBottom.position;
		}
	}

	/// <summary>
	/// Both pods travel their leave paths over flyOffTime; at the end the state becomes finished
	/// and the whole object is deactivated.
	/// </summary>
	private void UpdateFlyOff()
	{
		float t = Mathf.InverseLerp(0f, this.flyOffTime, this.stateTimer);
		t = this.flyOffCurve.Evaluate(t);
		this.podTop.position = this.atOrbContainerFlyCurveLeft.GetPosition(t);
		this.podBottom.position = this.atOrbContainerFlyCurveRight.GetPosition(t);
		if (t >= 1f)
		{
			this.myState = Ch1TeleportWorldIntroLiftDrone.MyState.finished;
			base.gameObject.SetActive(false);
		}
	}

	private void Update()
	{
		// The timer is advanced before dispatch, so each handler sees this frame's time included;
		// finished falls to default and does nothing.
		this.stateTimer += Time.deltaTime;
		switch (this.myState)
		{
		case Ch1TeleportWorldIntroLiftDrone.MyState.idle:
			this.UpdateIdle();
			return;
		case Ch1TeleportWorldIntroLiftDrone.MyState.grow:
			this.UpdateGrow();
			return;
		case Ch1TeleportWorldIntroLiftDrone.MyState.active:
			this.UpdateActive();
			return;
		case Ch1TeleportWorldIntroLiftDrone.MyState.detach:
			this.UpdateDetach();
			return;
		case Ch1TeleportWorldIntroLiftDrone.MyState.flyToTransporter:
			this.UpdateFlyToTransporter();
			return;
		case Ch1TeleportWorldIntroLiftDrone.MyState.flyToOrbContainer:
			this.UpdateFlyToOrbContainer();
			return;
		case Ch1TeleportWorldIntroLiftDrone.MyState.prepareToOpen:
			this.UpdatePrepareToOpen();
			return;
		case Ch1TeleportWorldIntroLiftDrone.MyState.open:
			this.UpdateOpen();
			return;
		case Ch1TeleportWorldIntroLiftDrone.MyState.flyOff:
			this.UpdateFlyOff();
			return;
		default:
			return;
		}
	}

	/// <summary>
	/// LateUpdate runs after Update, so the drone follows droneAttach while idle or active; during
	/// grow it is offset upward by growFrac units. Other states place the drone themselves.
	/// </summary>
	private void LateUpdate()
	{
		if (this.myState == Ch1TeleportWorldIntroLiftDrone.MyState.idle || this.myState == Ch1TeleportWorldIntroLiftDrone.MyState.active)
		{
			base.transform.position = this.droneAttach.position;
			return;
		}
		if (this.myState == Ch1TeleportWorldIntroLiftDrone.MyState.grow)
		{
			base.transform.position = this.droneAttach.position + Vector3.up * 1f * this.growFrac;
		}
	}

	/// <summary>
	/// Seconds UpdateGrow takes to raise the y scale from 0.05 to 1.
	/// </summary>
	public float growTime = 2f;

	public OrbContainer orbContainer;

	public AnimationCurve growCurve;

	public SmoothPath flyPathRight;

	public SmoothPath flyPathLeft;

	/// <summary>
	/// Seconds taken to traverse flyPath, shaped by flyCurve.
	/// </summary>
	public float flyTime = 15f;

	public AnimationCurve flyCurve;

	public GuidReference leftArea_orbContainer_ref;

	public GuidReference rightArea_orbContainer_ref;

	/// <summary>
	/// Seconds to travel from the end of flyPath to the hover point above the target container.
	/// </summary>
	public float flyToContainerTime = 4.5f;

	public AnimationCurve detachCurve;

	public Transform droneAttach;

	public float detachTime = 1f;

	/// <summary>
	/// The orb follows this from the end of grow until it is dropped in the open state.
	/// </summary>
	public Transform orbTransform;

	public GuidReference playerCloseToTransporterTrigger_ref;

	private Ch1TeleportWorldIntroLiftDrone.MyState myState;

	/// <summary>
	/// Shared by every state and reset to zero on each transition.
	/// </summary>
	private float stateTimer;

	private Vector3 startLocalPos;

	private Vector3 startLocalScale;

	public AnimationCurve rotateCurve;

	public AnimationCurve splitCurve;

	public Transform podTop;

	public Transform podBottom;

	/// <summary>
	/// Container on the chosen side that receives the orb; set by GrowDrone.
	/// </summary>
	private OrbContainer targetOrbContainer;

	private SmoothPath rightArea_podLeftLeaveSmoothPath;

	private SmoothPath rightArea_podRightLeaveSmoothPath;

	private SmoothPath leftArea_podLeftLeaveSmoothPath;

	private SmoothPath leftArea_podRightLeaveSmoothPath;

	/// <summary>
	/// Either flyPathRight or flyPathLeft, chosen by GrowDrone.
	/// </summary>
	private SmoothPath flyPath;

	private bool allowRotation;

	/// <summary>
	/// Leave paths for the top and bottom pod on the chosen side, used by the open and fly-off
	/// states.
	/// </summary>
	private SmoothPath atOrbContainerFlyCurveLeft;

	private SmoothPath atOrbContainerFlyCurveRight;

	private Orb orb;

	private float growFrac;

	private Vector3 orbTransformStartLocPos;

	private Vector3 detachStartPos;

	/// <summary>
	/// Gates leaving flyToTransporter; it is set once and never cleared.
	/// </summary>
	private bool playerCloseToTransporter;

	private Vector3 startFlyToOrbContainerPos;

	public AnimationCurve orbDropCurve;

	public AnimationCurve flyOffCurve;

	public float flyOffTime = 7f;

	private Vector3 orbDropStartPos;

	public Vector3 topPodFlyOffTargetDir;

	public Vector3 bottomPodFlyOffTargetDir;

	private Vector3 topPodStartPos;

	private Vector3 bottomPodStartPos;

	public GuidReference leftArea_podLeftLeaveSmoothPath_ref;

	public GuidReference leftArea_podRightLeaveSmoothPath_ref;

	public GuidReference rightArea_podLeftLeaveSmoothPath_ref;

	public GuidReference rightArea_podRightLeaveSmoothPath_ref;

	public GuidReference rightArea_podRotateTrigger_ref;

	public GuidReference leftArea_podRotateTrigger_ref;

	/// <summary>
	/// Each state is entered only from the one before it, except grow and detach, which GrowDrone
	/// and Detach set directly.
	/// </summary>
	private enum MyState
	{
		idle,
		grow,
		active,
		detach,
		flyToTransporter,
		flyToOrbContainer,
		prepareToOpen,
		open,
		flyOff,
		finished
	}
}
