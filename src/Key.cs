/*
 * Drives a collectible key creature through a per-frame state machine. It waits in a hive, follows
 * the player once LeaveHive is called, and switches to flying at its target KeySwitch when within
 * 9 units horizontally. It then slots into the keyhole and deactivates itself. Start resolves the
 * target switch, target universe and optional barrier clusters, and gives the body, arms, leg
 * quads, pointer and alert lights their own material instances, which OnDestroy destroys. Update
 * runs hello blinking and barrier timing, then the current state's update, then legs, tilt and
 * pointer, and finally applies external overrides, so the overrides take effect last in each
 * frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The key that the player collects.
/// </summary>
public class Key : MonoBehaviour
{
	/// <summary>
	/// Signature for the parameterless keyPickedUp and keyUsed events.
	/// </summary>
	public delegate void KeyEvent();

	#region Animator Hashes
	/// <summary>
	/// Animator names are hashed once per instance so later Play, CrossFade, SetTrigger and
	/// SetFloat calls skip string lookups.
	/// </summary>
	private int _idle = Animator.StringToHash("_idle");
	private int _foldAntennaeOut = Animator.StringToHash("_foldAntennaeOut");
	private int _foldAntennaeIn = Animator.StringToHash("_foldAntennaeIn");
	private int _rotFrac = Animator.StringToHash("_rotFrac");
	private int _caught = Animator.StringToHash("Caught");
	private int _removeBarrier = Animator.StringToHash("RemoveBarrier");
	private int _alert = Animator.StringToHash("Alert");
	private int _amberBreak = Animator.StringToHash("AmberBreak");
	private int _amberBreakFast = Animator.StringToHash("AmberBreakFast");
	private int _switch = Animator.StringToHash("Switch");
	#endregion

	private bool firstTimeLeaveHive = true;

	/// <summary>
	/// Resolved in Start; when its gameObject is null, the cheat key switch from Cheat.instance is
	/// used instead.
	/// </summary>
	public GuidReference targetKeySwitchRef;
	/// <summary>
	/// Resolved in Start in this order; if any entry resolves to no object, the whole cluster list
	/// becomes empty and the key heads straight for its switch.
	/// </summary>
	public GuidReference[] targetBarrierClustersRef;

	// Animation
	public KeyHive keyHive;
	public KeyHiveWithAmber keyHiveWithAmber;
	public Animator animator;
	public Transform[] legQuads;
	public Transform[] legQuads_targetPos;
	public Renderer bodyRenderer;
	public List<Renderer> armsRenderer;
	public Transform antenaScaler1, antenaScaler2;
	public AnimationCurve flyIntoSlotCurve;

	[Header("Audio")]
	public UniverseEvent ambientStart;
	public UniverseEvent ambientStop;
	public UniverseEvent helloSound;
	public UniverseEvent lookSound;
	public UniverseEvent captureSound;
	public UniverseEvent doneSound;
	public UniverseEvent barrierblinkSound;
	public AudioSourceController barrierStartSound;
	public AudioSourceController dangerSound;
	public AudioSourceController blinkSound;
	public AudioSourceController speakSound;
	/// <summary>
	/// Horizontal gap the key keeps from its follow target; UpdateFollowPlayer ramps it in from 0
	/// to this value between 1 and 3 seconds of following.
	/// </summary>
	public float distanceToPlayer = 1.25f;

	/// <summary>
	/// Multiplier on follow speed that UpdateFollowPlayer eases toward 1 at 0.2 per second.
	/// </summary>
	private float warpTimeScale = 1f;

	/// <summary>
	/// The offset actually used while following; it moves toward target_followTargetOffset at a
	/// speed that rises with player velocity.
	/// </summary>
	private Vector3 current_followTargetOffset = Vector3.zero;
	private Vector3 target_followTargetOffset = Vector3.zero;

	/// <summary>
	/// Speed fraction for following: it sinks toward 0.05 during aim mode so the key nearly halts,
	/// and rises back to 1 otherwise, changing by 1.2 per second.
	/// </summary>
	private float currentRemoveBarriersBreak = 1f;

	/// <summary>
	/// Countdown to the next random idle turn, reset to 2 to 10 seconds.
	/// </summary>
	private float randomRotTimer = 10.0f;

	// Pointer
	[Space]
	public Transform pointer;
	/// <summary>
	/// Factor in Exp(distance * pointerNearFarScale), the Lerp weight from far to near scale;
	/// Vector3.Lerp clamps it to 0..1, and at distance 0 Exp gives 1, so the near scale is used.
	/// </summary>
	public float pointerNearFarScale;
	public Vector3 pointerScaleFar, pointerScaleNear;
	/// <summary>
	/// The blink sound plays on a frame where pointerBlinkCurve falls through this value, if the
	/// speed and scale thresholds below are also met.
	/// </summary>
	public float blinkSoundFraction = 0.3f;
	public float blinkSoundScaleThreshold = 0.3f;
	public float blinkSoundSpeedThreshold = 0.5f;
	public Renderer alertPointer1, alertPointer2;
	public Color alertColor;
	public bool startWithoutSpotLightActive = false;
	/// <summary>
	/// UpdatePointer blends from this base speed toward a faster one as pointerBlinkDistanceCurve
	/// rises: medium for orbs or allowed custom targets, base for other custom targets, fast
	/// otherwise.
	/// </summary>
	public float pointerBlinkSpeed = 0.4f;
	public float pointerBlinkMediumSpeed = 1.5f;
	public float pointerBlinkFastSpeed = 4.0f;
	public float pointerBlinkRapidSpeed = 20.0f;
	/// <summary>
	/// Blink depth: brightness is frac + (1 - curve) * frac * this, so with -0.6 and a curve value
	/// of 0 the pointer drops to 40 percent.
	/// </summary>
	public float pointerBlinkItensity = -0.6f;
	public float pointerBlinkRapidDuration = 3.0f;
	/// <summary>
	/// After a warp ends, the pointer stays dark for pointerFadeAfterWarp seconds and then fades in
	/// over pointerFadeAfterWarpDuration seconds.
	/// </summary>
	public float pointerFadeAfterWarp = 0.5f;
	public float pointerFadeAfterWarpDuration = 0.75f;
	public AnimationCurve pointerBlinkDistanceCurve;
	public AnimationCurve pointerBlinkCurve;
	public AnimationCurve pointerBlinkRapidCurve;
	/// <summary>
	/// Starts at 10, past the default 0.5 + 0.75 window, so there is no warp fade before the first
	/// warp; OnWarpStarted resets it to 0.
	/// </summary>
	private float timeSinceWarpFinished = 10f;

	private Color pointerStartColor;
	private float pointerBlinkTimer;
	private float pointerBlinkRapidTimer;
	private bool pointerBlinkRapidActive;
	/// <summary>
	/// A cheat key takes the current universe as both parent and target and stays active after
	/// Start.
	/// </summary>
	public bool isCheatKey;
	private float currentPointerBlinkSpeed;

	// legquad blinking
	private Renderer[] legQuads_renderers;

	/// <summary>
	/// Scales both the alert blink timer and the spin rate of the alert lights.
	/// </summary>
	private float alertBlinkSpeedScale = 1f;

	/// <summary>
	/// While true, UpdatePointer plays the intro sweep, which spins the pointer and grows its
	/// scale.
	/// </summary>
	private bool firstTimeAmberExploded = true;

	/// <summary>
	/// In Update's switch, inAmberThread has no case, and used does nothing.
	/// </summary>
	private enum MyState
	{
		insideHive,
		followPlayer,
		movingToSwitch,
		flyIntoPlace,
		used,
		inAmberThread,
	}

	// State
	private MyState myState;

	Universe parentUniverse; // The parent universe of this key (not where it wants to get to)
	/// <summary>
	/// Index into barrierClusters; pointer queries advance it past clusters whose critical path is
	/// open, and nothing in this class lowers it.
	/// </summary>
	int targetID = 0;        // The ID of the next barrier cluster
	KeySwitch targetKeySwitch; // The key switch that this key is targeting
	Universe targetUniverse;   // The universe that the key wants to go to
	Color lampStartColor;

	Material pointerMaterialInstance;
	Material alertMaterialInstance;
	Material alertMaterialInstance2;

	/// <summary>
	/// Clusters the key must open before its switch, in order; an empty array means none.
	/// </summary>
	KeyBarrierCluster[] barrierClusters;
	/// <summary>
	/// Start replaces the assigned asset with its own clone. The clone is shown while the key is
	/// not at its switch and during the off phase of alert blinking.
	/// </summary>
	public Material notAtSwitchMaterial = null;
	Material bodyMaterialInstance;
	Material[] armMats;
	Material[] legQuadMats;

	public event KeyEvent keyPickedUp, keyUsed;

	Color bodyStartColor;
	Shader startBodyShader;
	/// <summary>
	/// Layer indices are looked up once in Awake and swapped by OnWarpStarted and OnWarpFinished.
	/// </summary>
	int defaultLayer;
	int renderOnTopLayer;
	/// <summary>
	/// Tint read from the first leg quad's shared material; every leg alpha change scales this
	/// colour's alpha.
	/// </summary>
	Color shareLegQuadStartColor;
	public bool obvalorTempTestSpeakBool = false;

	/// <summary>
	/// Gates the intro sweep timer, so the sweep waits until TurnOnLight when the key starts
	/// without its light.
	/// </summary>
	bool spotLightActive = true;
	public float custom_colorFadeScale = 1f;
	/// <summary>
	/// Starts large so that at startup the pointer colour fade is complete and its rotation is not
	/// blended from the post-shot rotation.
	/// </summary>
	float timeSinceBarrerClusterRemoved = 1000f;
	/// <summary>
	/// Smoothed pointer brightness in 0..1 that UpdatePointer lerps toward a per-frame target.
	/// </summary>
	float normalPointerColorFrac = 1f;
	/// <summary>
	/// Starts at 10 so Update does not stall at first; AmberExploded resets it, which pauses most
	/// of Update for 0.2 seconds.
	/// </summary>
	float timeSinceAmberExploded = 10f;

	/// <summary>
	/// LeaveHive only sets this flag, and the switch to following happens at the next Update.
	/// </summary>
	bool setLeaveHiveNextFrame = false;


	/// <summary>
	/// Registers with whichever hive is assigned (the plain one first), reparents under the culling
	/// parent if there is one, and asks SceneActivator to keep the key asleep until scenes load.
	/// </summary>
	void Awake()
	{
		if (keyHive) {
			keyHive.AddKeyToHive(this);
		}
		else if (keyHiveWithAmber) {
			keyHiveWithAmber.AddKeyToHive(this);
		}

		defaultLayer = LayerMask.NameToLayer("Default");
		renderOnTopLayer = LayerMask.NameToLayer("RenderOnTop");

		Transform cullingParent = CullingManager.GetCullingParentTransform(this.transform);
		if (ObjectUtils.HasObjectValue(cullingParent))
		{
			this.transform.parent = cullingParent;
		}

		SceneActivator.SleepUntilScenesLoaded(this, null);
	}


	// Use this for initialization
	void Start ()
	{
		if (startWithoutSpotLightActive) {
			spotLightActive = false;
		}

		// Reads the first leg quad, so legQuads needs at least one entry.
		shareLegQuadStartColor = legQuads[0].GetComponentNoAlloc<Renderer>().sharedMaterial.GetColor("_TintColor");

		// Each leg quad gets its own material clone so legs can fade one at a time; renderers
		// start hidden until a blink shows them.
		legQuadMats = new Material[legQuads.Length];
		legQuads_renderers = new Renderer[legQuads.Length];
		for (int i = 0; i < legQuads.Length; i++)
		{
			legQuadMats[i] = Instantiate(legQuads[i].GetComponentNoAlloc<Renderer>().sharedMaterial);
			legQuads_renderers[i] = legQuads[i].GetComponentNoAlloc<Renderer>();
			legQuads_renderers[i].enabled = false;
			legQuads_renderers[i].material = legQuadMats[i];
		}

		// A scene key belongs to the universe above it in the hierarchy, and a cheat key to
		// whatever universe is current.
		if (!isCheatKey)
		{
			parentUniverse = Universe.GetUniverseInParent(this);
		}
		else
		{
			parentUniverse = Globals.warpManager.GetCurrentUniverse();
		}


		// SetTargetKeySwitch may already have set the switch before Start, in which case the GUID
		// reference is ignored.
		if (targetKeySwitch == null)
		{
			GameObject t = this.targetKeySwitchRef.gameObject;
			if (t != null) {
				targetKeySwitch = t.GetComponentNoAlloc<KeySwitch>();
			}
			else {
				targetKeySwitch = Cheat.instance.GetCheatKeySwitch();
			}
		}
		
		// The target universe is the switch's own universe, except for the cheat switch or a cheat
		// key, where the current universe is used.
		if (!isCheatKey)
		{
			if (targetKeySwitch != Cheat.instance.GetCheatKeySwitch())
			{
				targetUniverse = Universe.GetUniverseInParent(targetKeySwitch);
			}
			else
			{
				targetUniverse = Globals.warpManager.GetCurrentUniverse();
			}
		}
		else
		{
			targetUniverse = Globals.warpManager.GetCurrentUniverse();
		}


		// Sized to the references first; a null entry below swaps in an empty array.
		barrierClusters = new KeyBarrierCluster[targetBarrierClustersRef.Length];

		for (int i = 0; i < targetBarrierClustersRef.Length; i++)
		{
			if (targetBarrierClustersRef[i].gameObject == null)
			{
				barrierClusters = new KeyBarrierCluster[0];
				break; // We need to stop procecessing further because barrierClusters == 0 is used further down to check the current barrierCluster
			}
			barrierClusters[i] = targetBarrierClustersRef[i].gameObject.GetComponentNoAlloc<KeyBarrierCluster>();
		}


		// Both warp-in and warp-out completion run OnWarpFinished, which restores the default
		// layers.
		Globals.warpManager.warpedIn += OnWarpFinished;
		Globals.warpManager.warpedOut += OnWarpFinished;

		myState = MyState.insideHive;

		// The body instance is kept aside for the at-switch look and the blink on phase, while the
		// body starts with the not-at-switch clone.
		bodyMaterialInstance = new Material(bodyRenderer.sharedMaterial);
		notAtSwitchMaterial = new Material(notAtSwitchMaterial);
		// Queue 2550 is past Unity's opaque geometry range (up to 2500) and before the transparent
		// queue (3000).
		notAtSwitchMaterial.renderQueue = 2550;
		startBodyShader = bodyMaterialInstance.shader;

		bodyRenderer.sharedMaterial = notAtSwitchMaterial;
		bodyRenderer.sharedMaterial.renderQueue = 2550;

		// Only the first three materials of the first arm renderer are cloned, and the same array
		// is assigned to every arm renderer; with fewer than three materials the slots stay null.
		armMats = new Material[3];
		Material[] mats = armsRenderer[0].sharedMaterials;
		if (mats != null && mats.Length >= 3)
		{
			for (int j = 0; j < 3; j++)
			{
				if (mats[j] != null)
				{
					armMats[j] = new Material(mats[j]);
					armMats[j].renderQueue = 2550;
				}
			}
		}

		for (int i = 0; i < armsRenderer.Count; i++)
		{
			armsRenderer[i].sharedMaterials = armMats;
		}

		// Body tint comes from the target universe's floor colour moved 30 percent toward white,
		// e.g. floor (0.2, 0.4, 0.6) gives (0.44, 0.58, 0.72).
		bodyStartColor = targetUniverse.floorMaterial.color;
		bodyStartColor = Color.Lerp(bodyStartColor, Color.white, 0.3f);
		bodyMaterialInstance.color = bodyStartColor;
		bodyMaterialInstance.SetColor("_EmissionColor", bodyStartColor);
		bodyMaterialInstance.renderQueue = 3000; // make sure that the key is rendered after the floor

		Universe sceneUniverse = null;
		if (!isCheatKey)
		{
			sceneUniverse = Universe.GetUniverseInParent(this);
		}
		else
		{
			sceneUniverse = Globals.warpManager.GetCurrentUniverse();
		}

		// The capture sound is moved under the universe, out of the key's hierarchy; Update copies
		// the key position onto it each frame.
		captureSound.transform.SetParent(sceneUniverse.transform);

		// The pointer and both alert lights get their own material instances, because their
		// colours are rewritten every frame.
		pointerMaterialInstance = new Material(pointer.GetComponent<Renderer>().sharedMaterial);
		pointerStartColor = pointerMaterialInstance.color;
		pointer.GetComponent<Renderer>().sharedMaterial = pointerMaterialInstance;

		alertMaterialInstance = new Material(alertPointer1.sharedMaterial);
		alertPointer1.sharedMaterial = alertMaterialInstance;
		alertMaterialInstance2 = new Material(alertPointer2.sharedMaterial);
		alertPointer2.sharedMaterial = alertMaterialInstance2;

		currentNormalPointerScale = pointerScaleFar;

		// Non-cheat keys hide at the end of Start and stay inactive until SetActive(true) is
		// called on them.
		if (!isCheatKey)
			gameObject.SetActive(false);
	}

	/// <summary>
	/// Unsubscribes only if the warp manager still exists, then destroys the material clones made
	/// in Start, including the not-at-switch clone that replaced the asset.
	/// </summary>
	void OnDestroy ()
	{
		if (Globals.warpManager)
		{
			Globals.warpManager.warpedIn -= OnWarpFinished;
			Globals.warpManager.warpedOut -= OnWarpFinished;
		}

		if (bodyMaterialInstance)
		{
			Destroy(bodyMaterialInstance);
		}
		if (notAtSwitchMaterial)
		{
			Destroy(notAtSwitchMaterial);
		}
		if (armMats != null)
		{
			for (int i = armMats.Length - 1; i >= 0; i--)
			{
				var armMat = armMats[i];
				if (armMat)
				{
					Destroy(armMat);
				}
			}
		}
		if (legQuadMats != null)
		{
			for (int i = legQuadMats.Length - 1; i >= 0; i--)
			{
				var legQuad = legQuadMats[i];
				if (legQuad)
				{
					Destroy(legQuad);
				}
			}
		}
		if (pointerMaterialInstance != null)
			Destroy(pointerMaterialInstance);
		if (alertMaterialInstance != null)
			Destroy(alertMaterialInstance);
		if (alertMaterialInstance2 != null)
			Destroy(alertMaterialInstance2);
	}

	/// <summary>
	/// Returns the array resolved in Start, which is empty when a reference failed.
	/// </summary>
	public KeyBarrierCluster[] GetKeyBarrierClusters()
	{
		return barrierClusters;
	}

	/// <summary>
	/// Also moves the target universe to the switch's universe, so pointer routing follows the new
	/// switch.
	/// </summary>
	public void SetTargetKeySwitch(KeySwitch ks)
	{
		targetKeySwitch = ks;
		targetUniverse = ks.GetUniverse();
	}

	public Universe GetTargetUniverse()
	{
		return targetUniverse;

	}

	public void SetParentUniverse(Universe universe)
	{
		parentUniverse = universe;
	}

	public Universe GetParentUniverse()
	{
		return parentUniverse;
	}

	/// <summary>
	/// Only while following, moves the visible parts to the RenderOnTop layer and restarts the
	/// post-warp pointer fade.
	/// </summary>
	public void OnWarpStarted ()
	{
		if (myState == MyState.followPlayer)
		{
			bodyRenderer.gameObject.layer = renderOnTopLayer;
			for (int i = 0; i < armsRenderer.Count; i++)
			{
				armsRenderer[i].gameObject.layer = renderOnTopLayer;
			}
			pointer.gameObject.layer = renderOnTopLayer;
			alertPointer1.gameObject.layer = renderOnTopLayer;
			alertPointer2.gameObject.layer = renderOnTopLayer;

			timeSinceWarpFinished = 0f;
		}
	}

	/// <summary>
	/// Undoes OnWarpStarted's layer change, again only while following.
	/// </summary>
	public void OnWarpFinished ()
	{
		if (myState == MyState.followPlayer)
		{
			bodyRenderer.gameObject.layer = defaultLayer;
			for (int i = 0; i < armsRenderer.Count; i++)
			{
				armsRenderer[i].gameObject.layer = defaultLayer;
			}
			pointer.gameObject.layer = defaultLayer;
			alertPointer1.gameObject.layer = defaultLayer;
			alertPointer2.gameObject.layer = defaultLayer;
		}
	}

	public void LeaveHive()
	{
		setLeaveHiveNextFrame = true;
	}

	public void ExternalSetFollowState()
	{
		SetFollowState();
	}

	Vector3 posWhenFollowStateStarted;
	float timeInFollow;
	Vector3 prevFollowTarget;

	/// <summary>
	/// Raises keyPickedUp and records the start positions used as the follow blend anchor and turn
	/// reference. It then registers with the player and starts the ambient sound.
	/// </summary>
	void SetFollowState()
	{
		keyPickedUp?.Invoke();

		posBeforeMove = transform.position;
		prevFollowTarget = transform.position;
		posWhenFollowStateStarted = transform.position;
		myState = MyState.followPlayer;

		this.randomRotTimer = UnityEngine.Random.Range(2.0f, 10.0f);

		Globals.player.SetKeyFollowingPlayer(this);

		UniverseEvent.Trigger(this.ambientStart, this, "[unknown]");

		timeInFollow = 0f;
	}

	/// <summary>
	/// Added on top of the 3.5-unit height above the follow target.
	/// </summary>
	float heightOffset = 0f;

	public void SetHeightOffset(float offset)
	{
		heightOffset = offset;
	}

	public void SetTargetOffset(Vector3 t)
	{
		target_followTargetOffset = t;
	}

	public bool isWarpingIn = false;

	/// <summary>
	/// A weight of 0 leaves the key alone and 1 snaps it; Update applies the override last each
	/// frame, so it persists until the weight is reset.
	/// </summary>
	public void SetPositionOverride(Vector3 overridePosition, float overrideWeight)
	{
		_positionOverride = overridePosition;
		_positionOverrideWeight = overrideWeight;
	}

	public void SetRotationOverride(Quaternion overrideRotation, float overrideWeight)
	{
		_rotationOverride = overrideRotation;
		_rotationOverrideWeight = overrideWeight;
	}

	Vector3 _positionOverride;
	Quaternion _rotationOverride;
	float _positionOverrideWeight;
	float _rotationOverrideWeight;
	/// <summary>
	/// When set, replaces the player position as the point to follow; player velocity still drives
	/// offset easing.
	/// </summary>
	Transform customFollowTarget;

	public void SetCustomFollowTarget(Transform target)
	{
		customFollowTarget = target;
	}

	public Transform GetCustomFollowTarget()
	{
		return customFollowTarget;
	}

	/// <summary>
	/// Computes a point near the follow target and blends toward it from a spawn anchor for the
	/// first seconds, then moves part of the way there each frame.
	/// </summary>
	void UpdateFollowPlayer()
	{
		warpTimeScale = Mathf.MoveTowards(warpTimeScale, 1, Time.deltaTime * 0.2f);

		Vector3 playerPos;

		if (customFollowTarget == null)
		{
			playerPos = Globals.player.transform.position;
		}
		else
		{
			playerPos = customFollowTarget.position;
		}

		float speed = 2.5f;
		float velFrac = Globals.player.GetVelocity().sqrMagnitude;
		// Squared player speed maps to an offset easing rate from 0 at rest up to 1.5 units per
		// second at speed 5.
		float v = 0 + 1.5f * Mathf.InverseLerp(0, 5 * 5, velFrac);
		current_followTargetOffset = Vector3.MoveTowards(current_followTargetOffset, target_followTargetOffset, Time.deltaTime * v);

		{
			timeInFollow += Time.deltaTime;

			// The anchor-to-target blend runs from 0 at 0.2 seconds to 1 at 1.4 seconds of
			// following.
			float muchDelayFrac = Mathf.InverseLerp(0.2f, 1.4f, timeInFollow);
			Vector3 diff = playerPos + current_followTargetOffset - this.transform.position;
			diff.y = 0f;
			Vector3 diffargs = diff;
			// The z axis counts 1.4 times in the gap test, so a z gap of 2 measures 2.8 and the
			// key stays farther away front-to-back.
			diffargs.z *= 1.4f;
			// Excess beyond the wanted gap, e.g. a gap of (3,0,0) at 3 seconds gives d = 3 - 1.25
			// = 1.75, so the goal moves 1.75 toward the target.
			float d = diffargs.magnitude - distanceToPlayer * Mathf.InverseLerp(1f, 3f, timeInFollow);
			Vector3 placeToGetTo = this.transform.position;
			if (d > 0f)
			{
				placeToGetTo = this.transform.position + diff.normalized * d;
			}

			placeToGetTo.y = playerPos.y + 3.5f + heightOffset;

			// Small sine offsets at different rates make the key hover and bob.
			placeToGetTo.x += Mathf.Sin(this.totalTime * 0.5f) * 0.15f;
			placeToGetTo.y += Mathf.Sin(this.totalTime * 1.2f) * 0.3f;
			placeToGetTo.z += Mathf.Sin(this.totalTime * 0.7f * 0.5f) * 0.1f;

			Vector3 go;
			// Anchor to blend from: the spawn point, the hive point or the point where following
			// began. Without a hive or spawn point, the weight is timeInFollow - 1, so that blend
			// starts after 1 second and finishes after 2.
			if (currentSpawnPoint == null)
			{
				if (keyHive)
				{
					go = Vector3.Lerp(keyHive.atHivePoint.position, placeToGetTo, muchDelayFrac);
				}
				else if (keyHiveWithAmber)
				{
					go = Vector3.Lerp(keyHiveWithAmber.keySpawnPoint.transform.position + Vector3.up * 5.0f, placeToGetTo, muchDelayFrac);
				}
				else
				{
					go = Vector3.Lerp(posWhenFollowStateStarted, placeToGetTo, timeInFollow - 1f);
				}
			}
			else
			{
				go = Vector3.Lerp(currentSpawnPoint.transform.position + Vector3.up * 5.0f, placeToGetTo, muchDelayFrac);
			}

			if (aimModeActive && !aimBreakCanceled)
			{
				currentRemoveBarriersBreak = Mathf.MoveTowards(currentRemoveBarriersBreak, 0.05f, Time.deltaTime * 4f * 0.3f);
			}
			else
			{
				currentRemoveBarriersBreak = Mathf.MoveTowards(currentRemoveBarriersBreak, 1f, Time.deltaTime * 4f * 0.3f);
			}

			Vector3 v2 = go - this.transform.position;
			// Far-off goals speed the key up, from 1x within 3.25 units to 3x at 27 units.
			float stopBreakFactor = Mathf.Lerp(1.0f, 3.0f, Mathf.InverseLerp(3.25f, 27.0f, v2.magnitude));

			// The step is capped at 3.25 units so that distant goals do not cause a large jump.
			if (v2.sqrMagnitude > 3.25f * 3.25f) {
				v2.Normalize();
				v2 *= 3.25f;
			}

			Vector3 moveTowards = this.transform.position + v2;

			float speedFrac = Mathf.InverseLerp(0f, 1f, this.currentRemoveBarriersBreak);

			// At 60 fps with every factor at 1, delta is about 0.042, so the key covers roughly 4
			// percent of the remaining step per frame.
			float delta = Time.deltaTime * speed * this.warpTimeScale * speedFrac * stopBreakFactor;
			this.transform.position = Vector3.Lerp(this.transform.position, moveTowards, delta);

			// Remembered for SetMovingToSwitchState, which starts the switch approach from here.
			prevFollowTarget = moveTowards;
		}
	}


	// Rotation
	bool randomRotActive = false;
	float activeRandomRotTimer = 0f;
	float randomRot = 0f;

	bool forceLookAt = false;
	Vector3 forceLookAtDir = Vector3.zero;
	float animBlendTurn = 0f;
	Vector3 posBeforeMove;

	/// <summary>
	/// Turns the key toward its travel direction with occasional random glances; it does nothing
	/// during a warp and during the first 2.6 seconds of a slow hello.
	/// </summary>
	void UpdateRotation()
	{
		if (Globals.warpManager.IsWarpActive() ||
			   (helloBlinkActive &&
				!fastHello &&
				helloBlinkTimer <= 2.6f))
			return;

		float followForceFrac = 1f;
		if (myState == MyState.followPlayer)
		{
			// Turning strength ramps in over the first 0.5 seconds of following.
			followForceFrac = Mathf.InverseLerp(0f, 0.5f, timeInFollow);
		}

		// Travel direction is this frame's movement, because Update stores posBeforeMove just
		// before the state update.
		Vector3 swimDir = transform.position - posBeforeMove;

		if (isInRemoveBarriersMode)
		{
			swimDir = currentKeyBarrierCluster.keyTargetWhenFarAway.position - transform.position;
		}

		if (forceLookAt)
		{
			swimDir = Vector3.Lerp(swimDir, forceLookAtDir, timeInForceLookAt); // We mix it up bit with a forced look direction
		}

		// Squared length is taken before normalising; it tells whether the key actually moved.
		float sqrMag = swimDir.sqrMagnitude;

		swimDir.Normalize();

		if (!randomRotActive)
		{
			randomRotTimer -= Time.deltaTime;
		}

		// A random glance lasts 1.125 to 3.75 seconds and turns 25 to 90 degrees left or right.
		if (randomRotTimer < 0f)
		{
			randomRotActive = true;
			activeRandomRotTimer = UnityEngine.Random.Range(0.75f, 2.5f)*1.5f;
			randomRotTimer = UnityEngine.Random.Range(2.0f, 10.0f);
			randomRot = Mathf.Sign(UnityEngine.Random.Range(-1f, 1f)) * UnityEngine.Random.Range(25f, 90f);
		}

		if (randomRotActive)
		{
			activeRandomRotTimer -= Time.deltaTime;
			if (activeRandomRotTimer <= 0f)
			{
				randomRotActive = false;
			}

			// Moving outside the hive cancels a glance early.
			if (sqrMag > 0.0005f && myState != MyState.insideHive)
			{
				randomRotActive = false;
			}
		}
		else
		{
			randomRot = Mathf.MoveTowards(randomRot, 0, Time.deltaTime * 360f);
		}

		// Movement keeps resetting the countdown, so glances start only after 2 to 10 seconds
		// without moving.
		if (sqrMag > 0.0005f && myState != MyState.insideHive && !forceLookAt)
		{
			randomRotTimer = UnityEngine.Random.Range(2.0f, 10.0f);
		}

		float itensity = 1f;

		// Yaw from direction: (0,0,1) gives -90 + 90 = 0 degrees and (1,0,0) gives 0 + 90 = 90,
		// matching Unity's yaw convention.
		float currentRot = Mathf.Atan2(-swimDir.z, swimDir.x) * Mathf.Rad2Deg + 90.0f;

		Vector3 eulerRotation = transform.localRotation.eulerAngles;

		if (forceLookAt)
		{
			randomRot = 0;
		}

		// Each frame the target angle is capped at 100 * followForceFrac degrees away and
		// approached at 5 per second.
		eulerRotation.y = Mathf.LerpAngle(eulerRotation.y, Mathf.MoveTowardsAngle(eulerRotation.y, currentRot + randomRot, (100.0f)*itensity * followForceFrac), Time.deltaTime * 5.0f);

		transform.localRotation = Quaternion.Euler(eulerRotation);
	}

	float timeAtHive = 0f;

	void UpdateAtHive()
	{
		timeAtHive += Time.deltaTime;
	}


	/// <summary>
	/// When set, UpdateFollowPlayer blends away from 5 units above this point instead of the hive.
	/// </summary>
	KeySpawnPoint currentSpawnPoint = null;

	public void SetCurrentSpawnPoint(KeySpawnPoint spawnPoint)
	{
		currentSpawnPoint = spawnPoint;
	}


	float killFlyDistanceScale = 1f;

	/// <summary>
	/// Stops alert blinking, plays the capture sound and the caught animation; Update has no
	/// per-state logic for this state.
	/// </summary>
	public void CatchInAmberThread()
	{
		myState = MyState.inAmberThread;
		alertBlinkingActive = false;

		UniverseEvent.Trigger(captureSound, this, "[unknown]");

		animator.Play(_caught);
	}

	public bool IsFollowingPlayer()
	{
		return myState == MyState.followPlayer;
	}
	
	/// <summary>
	/// Reads keyHiveWithAmber, so this needs the amber hive assigned.
	/// </summary>
	public bool KeyIsAtHive ()
	{
		return (myState == MyState.insideHive && keyHiveWithAmber.GetAmberFlyFrac() <= 0f);
	}

	/// <summary>
	/// Horizontal check: offsets of 6 and 6 give 72, under 81, so the key starts flying to its
	/// switch; offsets of 6 and 7 give 85 and do not.
	/// </summary>
	void UpdateCloseToSwitch()
	{
		Vector3 diff = this.transform.position - targetKeySwitch.transform.position;
		diff.y = 0f;
		if (diff.sqrMagnitude < 9f * 9f)
		{
			SetMovingToSwitchState(targetKeySwitch);
		}
	}

	KeySwitch keySwitchMovingTo;
	bool placeNextToInX;
	float distanceToTargetBeforeMovingToSwitch;
	float timeInMoveToSwitch = 0f;
	float timeInForceLookAt = 0f;
	float finalBlinkTimer = 0f;
	bool antennaesFoldedIn = false;
	bool keySwitchAnimationStarted = false;

	/// <summary>
	/// Shows the real body material on body and arms, tells the switch that the key is coming, and
	/// releases the player's hold. It then picks which axis to approach along.
	/// </summary>
	private void SetMovingToSwitchState(KeySwitch keySwitch)
	{
		bodyRenderer.sharedMaterial = bodyMaterialInstance;
		for (int i = 0; i < armsRenderer.Count; i++)
		{
			armsRenderer[i].sharedMaterial = bodyMaterialInstance;
		}
		myState = Key.MyState.movingToSwitch;
		keySwitchMovingTo = keySwitch;
		keySwitchMovingTo.KeyFlyToSwitchStarted(this);

		// Initial cap on how far the key may move toward its path target per frame; it shrinks to
		// 2.1 shortly after.
		distanceToTargetBeforeMovingToSwitch = (transform.position - prevFollowTarget).magnitude;

		Globals.player.SetKeyFollowingPlayer(null);

		// The approach stays offset along whichever axis shows the larger gap between the last
		// follow target and the keyhole entrance.
		if (Mathf.Abs(prevFollowTarget.x - keySwitchMovingTo.keyHoleEntrance.position.x) >
			Mathf.Abs(prevFollowTarget.z - keySwitchMovingTo.keyHoleEntrance.position.z))
		{
			placeNextToInX = true;
		}
		else
		{
			placeNextToInX = false;
		}

		UniverseEvent.Trigger(doneSound, this, "[unknown]");

		animator.CrossFadeInFixedTime(_switch, 0.2f);
	}

	public void ForceActivation(KeySwitch keySwitch)
	{
		SetMovingToSwitchState(keySwitch);
	}

	/// <summary>
	/// Flies to the keyhole entrance along a curved path, blinks legs and switch in sync, then
	/// waits for the switch arms before flying in.
	/// </summary>
	void UpdateMovingToSwitch()
	{
		bodyMaterialInstance.SetTextureOffset("_SpectralLUT", new Vector2(timeInMoveToSwitch * 0.5f, 0.0f));

		timeInMoveToSwitch += Time.deltaTime;

		// Legs fade in over the first second of the approach.
		float allQuadLightFrac = Mathf.InverseLerp(0f, 1f, timeInMoveToSwitch);

		SetLegQuadAlphaFrac(allQuadLightFrac);

		int type = 1;

		Vector3 beforeKeyHole = Vector3.zero;

		switch (type)
		{
			case 1: /* Key flys past and stops*/
				{
					if (placeNextToInX) {
						// Offset along the chosen axis equal to the follow target's signed
						// distance from the entrance. It is scaled by how far the key still is on
						// the other axis, with the range's upper end going from 7.5 to 12.5 over 2
						// seconds; at 12.5 a distance of 6.5 gives 0.5.
						beforeKeyHole = Vector3.right * Mathf.Abs(prevFollowTarget.x - keySwitchMovingTo.keyHoleEntrance.position.x) * Mathf.Sign(prevFollowTarget.x - keySwitchMovingTo.keyHoleEntrance.position.x);
						beforeKeyHole *= Mathf.InverseLerp(0.5f, 12.5f- 5f * Mathf.InverseLerp(2f, 0f, timeInMoveToSwitch), Mathf.Abs(transform.position.z - keySwitchMovingTo.keyHoleEntrance.position.z));
					}
					else {
						beforeKeyHole = Vector3.forward * Mathf.Abs(prevFollowTarget.z - keySwitchMovingTo.keyHoleEntrance.position.z) * Mathf.Sign(prevFollowTarget.z - keySwitchMovingTo.keyHoleEntrance.position.z);
						beforeKeyHole *= Mathf.InverseLerp(0.5f, 12.5f - 5f * Mathf.InverseLerp(2f, 0f, timeInMoveToSwitch), Mathf.Abs(transform.position.x - keySwitchMovingTo.keyHoleEntrance.position.x));
					}
				} break;
		}

		// The path point reaches the offset entrance after 1.33 seconds (rate 0.75).
		Vector3 posTarget = Vector3.Lerp(prevFollowTarget, keySwitchMovingTo.keyHoleEntrance.position + beforeKeyHole, timeInMoveToSwitch * 0.75f);

		// Hover bob fades out over the first 2 seconds.
		float idleAmount = Mathf.InverseLerp(2f, 0f, timeInMoveToSwitch);
		posTarget.x += Mathf.Sin(this.totalTime * 0.5f) * 0.15f * idleAmount;
		posTarget.y += Mathf.Sin(this.totalTime * 1.2f) * 0.3f * idleAmount;
		posTarget.z += Mathf.Sin(this.totalTime * 0.7f * 0.5f) * 0.1f * idleAmount;

		// For the first 2 seconds, height is blended in gradually from the current height.
		if (timeInMoveToSwitch < 2f)
		{
			posTarget.y = Mathf.Lerp(transform.position.y, posTarget.y, timeInMoveToSwitch * 0.5f);
		}

		// Step cap shrinks from the initial distance to 2.1 over about 0.45 seconds.
		Vector3 moveTowards = Vector3.MoveTowards(transform.position, posTarget, Mathf.Lerp(distanceToTargetBeforeMovingToSwitch, 2.1f, timeInMoveToSwitch * 2.2f)*1.0f);

		// Follow rate grows from 2.5 to 3 per second over the first second.
		transform.position = Vector3.Lerp(transform.position, moveTowards, Time.deltaTime * 2.5f * Mathf.Lerp(1f, 1.2f, timeInMoveToSwitch * 1.0f));

		if (!forceLookAt)
		{
			// Within 0.75 units of the entrance, the key locks its facing to the keyhole and asks
			// the alert blink to stop.
			if ((transform.position - keySwitchMovingTo.keyHoleEntrance.position).sqrMagnitude < 0.75f * 0.75f)
			{
				forceLookAt = true;
				timeInForceLookAt = 0f;
				forceLookAtDir = keySwitchMovingTo.keyHole.forward;
				stopAlertBlinking = true;
			}
		}

		if (forceLookAt)
		{
			timeInForceLookAt += Time.deltaTime;

			// At 1.05x speed this timer runs the final blink. Legs and switch colour go off at 1.2
			// and then alternate every 0.1, ending off after 2.0.
			finalBlinkTimer += Time.deltaTime * 1.05f;
			if (finalBlinkTimer > 2f)
			{
				SetLegQuadAlphaFrac(0f);
				targetKeySwitch.keySwitchGfx.SetColorFrac(0f);
			}
			else if (finalBlinkTimer > 1.9000001f)
			{
				SetLegQuadAlphaFrac(1f);
				targetKeySwitch.keySwitchGfx.SetColorFrac(1f);
			}
			else if (finalBlinkTimer > 1.8000001f)
			{
				SetLegQuadAlphaFrac(0f);
				targetKeySwitch.keySwitchGfx.SetColorFrac(0f);
			}
			else if (finalBlinkTimer > 1.7f)
			{
				SetLegQuadAlphaFrac(1f);
				targetKeySwitch.keySwitchGfx.SetColorFrac(1f);
			}
			else if (finalBlinkTimer > 1.6f)
			{
				SetLegQuadAlphaFrac(0f);
				targetKeySwitch.keySwitchGfx.SetColorFrac(0f);
			}
			else if (finalBlinkTimer > 1.5f)
			{
				SetLegQuadAlphaFrac(1f);
				targetKeySwitch.keySwitchGfx.SetColorFrac(1f);
			}
			else if (finalBlinkTimer > 1.4000001f)
			{
				SetLegQuadAlphaFrac(0f);
				targetKeySwitch.keySwitchGfx.SetColorFrac(0f);
			}
			else if (finalBlinkTimer > 1.3000001f)
			{
				SetLegQuadAlphaFrac(1f);
				targetKeySwitch.keySwitchGfx.SetColorFrac(1f);
			}
			else if (finalBlinkTimer > 1.2f)
			{
				SetLegQuadAlphaFrac(0f);
				targetKeySwitch.keySwitchGfx.SetColorFrac(0f);
			}

			// The switch animation starts 1.15 seconds after the key locks its facing.
			if (!keySwitchAnimationStarted && timeInForceLookAt > 1.1500001f)
			{
				keySwitchAnimationStarted = true;
				keySwitchMovingTo.keySwitchGfx.Activate();
			}

			if (!antennaesFoldedIn && timeInForceLookAt > (2.45f - 0.4f))
			{

				antennaesFoldedIn = true;
			}

			// After 2.3 seconds, the key flies in on the first frame the switch reports its arms
			// up.
			if (timeInForceLookAt > 2.57f - 0.27f)
			{
				if (keySwitchMovingTo.keySwitchGfx.ArmsAreUp())
				{
					SetFlyIntoPlaceState();

					UniverseEvent.Trigger(this.ambientStop, this, "[unknown]");
				}
			}
		}
	}

	/// <summary>
	/// Stores the start point of the fly-in path.
	/// </summary>
	void SetFlyIntoPlaceState()
	{
		this.myState = MyState.flyIntoPlace;
		posBeforeFlyingIn = this.transform.position;
	}


	Vector3 posBeforeFlyingIn;
	float flyInPlaceTimer = 0f;
	float delayEventTimer = 0f;
	float flyUpTimer;
	/// <summary>
	/// Rises 0.5 units over 0.25 seconds, then follows flyIntoSlotCurve into the keyhole while the
	/// antennae shrink. The curve input spans flyInPlaceTimer 0.5 to 0.95, about 0.36 to 0.68 real
	/// seconds.
	/// </summary>
	void UpdateFlyIntoPlace()
	{
		flyUpTimer += Time.deltaTime;

		float rotFrac1 = Mathf.InverseLerp(0f, 0.25f, flyUpTimer);

		flyInPlaceTimer += Time.deltaTime * 1.4f;
		float rotFrac = Mathf.InverseLerp(0.5f, 0.95f, flyInPlaceTimer);
		antenaScaler1.localScale = new Vector3(1f, 1f, Mathf.Lerp(1f, 0f, rotFrac));
		antenaScaler2.localScale = new Vector3(1f, 1f, Mathf.Lerp(1f, 0f, rotFrac));

		rotFrac = flyIntoSlotCurve.Evaluate(rotFrac);
		if (rotFrac <= 0f) {
			transform.position = Vector3.Lerp(posBeforeFlyingIn, posBeforeFlyingIn + Vector3.up * 0.5f, rotFrac1);
		}
		else {
			transform.position = Vector3.Lerp(posBeforeFlyingIn + Vector3.up * 0.5f, keySwitchMovingTo.keyHole.position, rotFrac);
		}
		
		// Once the curve reaches 1, the key turns white, drives the switch, and is marked used. It
		// raises keyUsed and then deactivates itself.
		if (rotFrac >= 1f)
		{
			bodyMaterialInstance.color = Color.white;
			bodyMaterialInstance.SetColor("_EmissionColor", Color.white);

			targetKeySwitch.keySwitchGfx.SetColorFrac(1f);
			keySwitchMovingTo.keySwitchGfx.MoveDown();

			// Looking at position minus forward faces the key toward world -Z.
			transform.LookAt(transform.position - Vector3.forward);

			delayEventTimer += Time.deltaTime;
			if (delayEventTimer > 0f)
			{
				keySwitchMovingTo.ActivateSwitch(this);
				myState = MyState.used;

				animator.enabled = false;

				keyUsed?.Invoke();

				gameObject.SetActive(false);
			}
		}
	}

	bool alertBlinkingActive = false;
	bool stopAlertBlinking = false;
	float blinkTimer = 0f;

	bool lampConstantOn = false;
	bool colorBlinkOn = false;
	float constantOnTimer;

	bool pointingAtOrb = false;
	bool pointingAtKeyReceiver = false;

	float timeSinceFirstTimeAmberExploded = 0f;

	public AnimationCurve light360RotCurve;
	float alertRotTimer = 0f;

	/// <summary>
	/// At speed scale 1 the timer gains 0.5 per second and toggles every 0.15, so the body swaps
	/// materials every 0.3 seconds with a danger sound each time.
	/// </summary>
	void UpdateAlertBlinking()
	{
		if (alertBlinkingActive && !lampConstantOn && !helloBlinkActive)
		{
			blinkTimer += Time.deltaTime * 0.5f * alertBlinkSpeedScale;



			if (blinkTimer > 0.15f)
			{
				blinkTimer -= 0.15f;
				colorBlinkOn = !colorBlinkOn;

				if (colorBlinkOn)
				{
					bodyRenderer.sharedMaterial = bodyMaterialInstance;
				}
				else
				{
					bodyRenderer.sharedMaterial = notAtSwitchMaterial;
				}

				Audio.Play(dangerSound, this);

				// A stop request only takes effect on a toggle to the off phase, so blinking ends
				// with the not-at-switch material shown.
				if (!colorBlinkOn && stopAlertBlinking)
				{
					stopAlertBlinking = false;
					alertBlinkingActive = false;
				}
			}
		}
	}

	/// <summary>
	/// Walks up the orb-parent chain from child and returns the universe one level below parent, or
	/// null if parent is not found within 100 steps. With A inside B inside C, IsChildIn(A, C)
	/// returns B.
	/// </summary>
	Universe IsChildIn(Universe child, Universe parent)
	{
		Universe tempParent = child.GetOrb().GetParentUniverse();
		int a = 0;
		while (tempParent)
		{
			a++;
			if (a == 100)
			{
				return null;
			}

			if (parent == tempParent)
			{
				return child;
			}

			child = tempParent;
			tempParent = child.GetOrb().GetParentUniverse();
		}
		return null;
	}

	public KeySwitch GetKeyTargetSwitch ()
	{
		return targetKeySwitch;
	}

	/// <summary>
	/// Reads the current targetID without advancing it, unlike the pointer queries below.
	/// </summary>
	public Transform GetKeyTarget()
	{
		if (barrierClusters.Length != 0 && targetID < barrierClusters.Length)
		{
			return barrierClusters[targetID].keyTargetWhenFarAway;
		}
		else
		{
			return targetKeySwitch.keyHole.transform;
		}
	}

	/// <summary>
	/// Resets the speed scale to 1 each time blinking starts.
	/// </summary>
	public void StartAlertBlinking()
	{
		alertBlinkingActive = true;
		alertBlinkSpeedScale = 1f;

		animator.CrossFadeInFixedTime(_alert, 0.2f);
	}

	/// <summary>
	/// Only requests the stop; UpdateAlertBlinking ends it at the next off-phase toggle.
	/// </summary>
	public void StopAlertBlinking()
	{
		stopAlertBlinking = true;
		animator.SetTrigger(_idle);
	}

	public bool IsAlertBlinking()
	{
		return alertBlinkingActive;
	}

	public void SetBlinkingSpeedScale(float speedScale)
	{
		alertBlinkSpeedScale = speedScale;
	}

	void UpdateLampConstantOn(float distSqr)
	{
		float FourByThreeSqr = (10f * 10f);
		if (!lampConstantOn && distSqr < FourByThreeSqr && myState == MyState.followPlayer)
		{
			lampConstantOn = true;
			colorBlinkOn = true;
			constantOnTimer = 0.8f;
		}
		else if (lampConstantOn)
		{
			if (distSqr > (12f * 12f) || myState != MyState.followPlayer)
			{
				lampConstantOn = false;
				colorBlinkOn = false;
			}
		}

		if (lampConstantOn)
		{
			constantOnTimer += Time.deltaTime;

			if (constantOnTimer > 1.6f && !colorBlinkOn)
			{
				colorBlinkOn = true;
				UniverseEvent.Trigger(this.lookSound, this, "[unknown]");
			}
			else if (constantOnTimer > 2.0f)
			{
				colorBlinkOn = false;
				constantOnTimer = 0.0f;
			}
		}
	}

	/// <summary>
	/// Collapses the pointer, shows the not-at-switch material and deactivates the key.
	/// </summary>
	public void DisableKey()
	{
		pointer.localScale = Vector3.zero;

		bodyRenderer.sharedMaterial = notAtSwitchMaterial;


		gameObject.SetActive(false);
	}


	/// <summary>
	/// Returns where the pointer route ends: the first closed cluster's transform or the switch
	/// keyhole, replaced by an orb or warp point outside the target universe.
	/// </summary>
	public Vector3 GetCurrentMainTargetEndPos()
	{
		Vector3 end;

		Transform targetTransform = targetKeySwitch.keyHole.transform;
		Universe targetUniv = targetUniverse;

		if (barrierClusters.Length != 0)
		{
			// Skips clusters whose critical path is open, and keeps the advanced targetID for
			// later calls.
			while (targetID < barrierClusters.Length)
			{
				if (barrierClusters[targetID].IsCriticalPathOpen())
				{
					targetID++;
				}
				else
				{
					targetTransform = barrierClusters[targetID].transform;
					targetUniv = barrierClusters[targetID].GetUniverse();


					break;
				}
			}
		}


		// Having no current universe counts as being in the hub.
		if (Globals.warpManager.GetCurrentUniverse() == targetUniv || (Globals.warpManager.GetCurrentUniverse() == null && targetUniv.isHUBUniverse))
		{
			end = targetTransform.position;
		}
		else
		{
			Universe end1Univ = IsChildIn(targetUniverse, Globals.warpManager.GetCurrentUniverse());
			if (end1Univ != null)
			{
				end = end1Univ.GetOrb().transform.position;
				pointingAtOrb = true;
			}
			else
			{
				end = Globals.warpManager.GetCurrentUniverse().GetClosestWarpPoint().transform.position;
			}
		}

		return end;
	}

	/// <summary>
	/// Outside following, moving to the switch and amber capture, this returns the key's own
	/// position, so the pointer distance is 0 and it shrinks away. It also sets the flags
	/// UpdatePointer reads.
	/// </summary>
	Vector3 GetPointerEndPoint (Transform customTarget2)
	{
		Vector3 end = this.transform.position;

		pointingAtOrb = false;
		pointingAtKeyReceiver = true;
		bool customTarget = false;

		if (myState == MyState.followPlayer || myState == MyState.movingToSwitch || myState == MyState.inAmberThread)
		{
			Transform targetTransform = targetKeySwitch.keyHole.transform;
			Universe targetUniv = targetUniverse;

			if (barrierClusters.Length != 0)
			{
				while (targetID < barrierClusters.Length)
				{
					if (barrierClusters[targetID].IsCriticalPathOpen())
					{
						targetID++;
					}
					else
					{
						targetTransform = barrierClusters[targetID].keyTargetWhenFarAway;
						targetUniv = barrierClusters[targetID].GetUniverse();
						pointingAtKeyReceiver = false;
						break;
					}
				}
			}

			// A custom target from the key target manager overrides the cluster or switch, and
			// also supplies the universe.
			if (customTarget2 != null)
			{
				targetTransform = customTarget2;
				customTarget = true;
				pointingAtKeyReceiver = false;
			}

			if (customTarget)
			{
				targetUniv = Globals.keyTargetManager.GetCustomTargetUniverse();
			}


			if (Globals.warpManager.GetCurrentUniverse() == targetUniv || (Globals.warpManager.GetCurrentUniverse() == null && targetUniv.isHUBUniverse))
			{
				end = targetTransform.position;
			}
			else
			{
                // In another universe, the receiver and custom flags are cleared, so the pointer
                // uses plain orb or warp-point scaling.
                customTarget = false;
                pointingAtKeyReceiver = false;
				Universe end1Univ = IsChildIn(targetUniverse, Globals.warpManager.GetCurrentUniverse());
				if (end1Univ != null)
				{
					end = end1Univ.GetOrb().transform.position;
					pointingAtOrb = true;
				}
				else
				{
					end = Globals.warpManager.GetCurrentUniverse().GetClosestWarpPoint().transform.position;
				}
			}
		}

		return end;
	}

	public float GetTimeSinceAmberExplosion()
	{
		return timeSinceAmberExploded;
	}

	bool isInRemoveBarriersMode = false;
	Vector3 currentNormalPointerScale;
	Quaternion pointerRotationWhenAimStarted;
	Quaternion pointerRotationAfterShot;

	public void CancelAimBreak()
	{
		aimBreakCanceled = true;
	}

	public void TurnOnLight()
	{
		spotLightActive = true;
	}

	float alertColorFrac = 0f;
	Vector3 pointerTargetScale;
	bool warpWasActiveLastFrame;

	/// <summary>
	/// Aims, scales and colours the pointer beam and alert lights each frame from the current end
	/// point, blink state and warp state.
	/// </summary>
	void UpdatePointer()
	{
		timeSinceBarrerClusterRemoved += Time.deltaTime;

		Vector3 start = this.transform.position;
		Transform customTarget2 = Globals.keyTargetManager.GetCustomTransform();
		Vector3 end = GetPointerEndPoint(customTarget2);

		float scaleFrac = 1f;
		float adjust = 0f;
		float adjust2 = 0f;

		// Intro sweep: over 0.9 seconds a full sine cycle through light360RotCurve spins the
		// pointer, while scale grows from 0 to 1 over 0.5 seconds.
		if (firstTimeAmberExploded)
		{
			if (spotLightActive)
			{
				timeSinceFirstTimeAmberExploded += Time.deltaTime;
			}

			float custom_frac = Mathf.InverseLerp(0f, 0.9f * 1f, timeSinceFirstTimeAmberExploded);

			adjust2 = 1 - Mathf.InverseLerp(0.5f, 1f, timeSinceFirstTimeAmberExploded);

			custom_frac = light360RotCurve.Evaluate(custom_frac);

			// Added to the pointer yaw every frame, so this is a spin of up to 8 degrees per frame
			// rather than an angle.
			adjust = -1f * 8f * 1f * Mathf.Sin(custom_frac * Mathf.PI * 2f);
			scaleFrac = Mathf.InverseLerp(0f, 1.25f*0.4f, timeSinceFirstTimeAmberExploded);
		}

		Vector3 pointerForward = Vector3.zero;
		float distance = 0f;
		// When start and end coincide, there is no direction and the pointer scale target becomes
		// zero.
		if (start != end)
		{
			pointerForward = end - start;
			distance = pointerForward.magnitude;
			pointerForward.Normalize();
		}

		if (pointer)
		{
			if (distance != 0f)
			{
				if (!Globals.warpManager.IsWarpActive() && !aimModeActive)
				{
					// After a cluster is removed, rotation blends from the post-shot rotation to
					// the look direction over 1.75 seconds.
					float t = Mathf.InverseLerp(0.0f, 1.75f, timeSinceBarrerClusterRemoved);
					pointer.rotation = Quaternion.Lerp(pointerRotationAfterShot, Quaternion.LookRotation(pointerForward), t);
				}

				if (pointingAtOrb)
				{
					pointerTargetScale = Vector3.Lerp(pointerScaleFar, pointerScaleNear, Mathf.Exp(distance * pointerNearFarScale) + adjust2 * 0.05f) * scaleFrac;
				}
				else if (pointingAtKeyReceiver)
				{
					// At a key receiver, beam length is clamped to the distance and thickness goes
					// from 1 at pointerScaleFar.z down to 0.4 at 2 units; with far z 6 and
					// distance 4 it is 0.7.
					Vector3 ppp = pointerScaleFar;
					if (ppp.z > distance)
					{
						float shrinkThickness = 0.4f + 0.6f * (1f - Mathf.InverseLerp(pointerScaleFar.z, 2f, distance));
						ppp.z = distance;
						ppp.x *= shrinkThickness;
						ppp.y *= shrinkThickness;
					}
					pointerTargetScale = ppp;
				}
				else
				{
					pointerTargetScale = Vector3.Lerp(pointerScaleFar, pointerScaleNear, Mathf.Exp(distance * pointerNearFarScale) + adjust2 * 0.05f) * scaleFrac;
				}
			}
			else
			{
				pointerTargetScale = Vector3.zero;
			}

			// Aim mode hides the pointer whatever scale was chosen above.
			if (aimModeActive)
			{
				pointerTargetScale = Vector3.zero;
			}
		}

		Vector3 eulerRotation = pointer.localRotation.eulerAngles;
		eulerRotation.y += adjust;
		pointer.localRotation = Quaternion.Euler(eulerRotation);


		float normalPointerColorFogFrac = normalPointerColorFrac;
		float lerpSpeed = 1.2f;
		float rapidBlink = 0f;

		// Full brightness is only requested once any alert glow has faded below 0.1; alert, amber
		// capture and warp below override it to dark.
		if (!alertBlinkingActive && alertColorFrac < 0.1f)
		{
			normalPointerColorFogFrac = 1f;
		}

		if (alertBlinkingActive)
		{
			normalPointerColorFogFrac = 0f;
		}
		else if (myState == MyState.inAmberThread)
		{
			normalPointerColorFogFrac = 0f;
			lerpSpeed = 5f;
		}
		else if (Globals.warpManager.IsWarpActive())
		{
			normalPointerColorFogFrac = 0f;
			lerpSpeed = 0.75f;
		}
		else if (this.normalPointerColorFrac >= 0.99f)
		{
			// Blinking runs only once brightness has settled at 0.99 or more.
			if (pointerBlinkRapidActive)
			{
				rapidBlink = pointerBlinkRapidCurve.Evaluate(pointerBlinkTimer);

				if (pointerBlinkRapidTimer < pointerBlinkRapidDuration)
				{
					pointerBlinkRapidTimer += Time.deltaTime;
				}
				else
				{
					if (rapidBlink >= 1f)
					{
						pointerBlinkRapidTimer = 0f;
						pointerBlinkRapidActive = false;

						pointerBlinkTimer = 0.5f;
					}
				}
			}
			else
			{

				// BLINK
				float fastBlinkAmount = pointerBlinkFastSpeed;

				// Orb targets and allowed custom targets blink at medium speed, other custom
				// targets at base speed, and everything else at fast speed.
				if (pointingAtOrb)
				{
					fastBlinkAmount = pointerBlinkMediumSpeed;
				}
				else if (customTarget2 != null)
				{
					bool allowKeyPointerBlink = Globals.keyTargetManager.GetAllowKeyPointerBlink();
					if (allowKeyPointerBlink)
					{
						fastBlinkAmount = pointerBlinkMediumSpeed;
					}
					else
					{
						fastBlinkAmount = pointerBlinkSpeed;
					}
				}

				float blinkSpeedFrac;
				// Inside a blink trigger the full speed applies, regardless of distance.
				if (KeyBlinkTrigger.IsInsideBlinkTrigger())
				{
					blinkSpeedFrac = fastBlinkAmount;
				}
				else
				{
					float blinkFrac = pointerBlinkDistanceCurve.Evaluate(distance);
					blinkSpeedFrac = Mathf.Lerp(pointerBlinkSpeed, fastBlinkAmount, blinkFrac);
				}

				// Speed changes by up to 3 per second so that blink rate changes stay smooth.
				currentPointerBlinkSpeed = Mathf.MoveTowards(currentPointerBlinkSpeed, blinkSpeedFrac, 3f * Time.deltaTime);
				float a0 = pointerBlinkCurve.Evaluate(pointerBlinkTimer);
				this.pointerBlinkTimer += Time.deltaTime * currentPointerBlinkSpeed;
				rapidBlink = pointerBlinkCurve.Evaluate(pointerBlinkTimer);

				// Compares curve values before and after advancing the timer to detect a downward
				// crossing within this frame.
				if (a0 > blinkSoundFraction && rapidBlink <= blinkSoundFraction)
				{
					if (currentPointerBlinkSpeed >= pointerBlinkMediumSpeed - blinkSoundSpeedThreshold && pointerTargetScale.x > blinkSoundScaleThreshold)
					{
						Audio.Play(blinkSound, this);
					}
				}
			}
		}

		// Brightness moves toward its target at lerpSpeed * 6 per second.
		this.normalPointerColorFrac = Mathf.Lerp(this.normalPointerColorFrac, normalPointerColorFogFrac, Time.deltaTime * lerpSpeed * 6f);

		Color easyColor = this.pointerStartColor;

		// Colour fades in between 0.5 and 1.5 seconds after a cluster is removed.
		float colorFrac = Mathf.InverseLerp(0.5f, 1.5f, timeSinceBarrerClusterRemoved);


		float warpFrac = 1.0f;

		// The post-warp fade only advances while no warp is active.
		if (!Globals.warpManager.IsWarpActive() && this.timeSinceWarpFinished < pointerFadeAfterWarp + pointerFadeAfterWarpDuration)
		{
			this.timeSinceWarpFinished += Time.deltaTime;
			warpFrac = Mathf.InverseLerp(pointerFadeAfterWarp, pointerFadeAfterWarp + pointerFadeAfterWarpDuration, this.timeSinceWarpFinished);
		}

		// Example: frac 1, curve value 0.5 and intensity -0.6 give 1 - 0.3 = 0.7.
		float totalFrac = this.normalPointerColorFrac + (1.0f - rapidBlink) * this.normalPointerColorFrac * pointerBlinkItensity;
		this.pointerMaterialInstance.color = easyColor * totalFrac * colorFrac * warpFrac * custom_colorFadeScale;

		float alertFrac = 0f;
		// Alert lights glow only once the normal pointer has dimmed below 0.75, so the two hand
		// over.
		if (alertBlinkingActive && normalPointerColorFrac < 0.75f)
		{
			alertFrac = 1f;
		}

		if (myState == MyState.inAmberThread)
		{
			alertFrac = 0f;
		}
		else if (Globals.warpManager.IsWarpActive())
		{
			alertFrac = 0f;
		}

		this.alertColorFrac = Mathf.Lerp(this.alertColorFrac, alertFrac, Time.deltaTime * lerpSpeed*5.0f);

		float totalAlertFrac = 1f;
		// During the blink off phase the alert lights drop to 60 percent.
		if (alertBlinkingActive && bodyRenderer.sharedMaterial != bodyMaterialInstance) // notAtSwitchMaterial
		{
			totalAlertFrac = 0.6f;
		}

		alertMaterialInstance.color = this.alertColor * totalAlertFrac * alertColorFrac;
		alertMaterialInstance2.color = this.alertColor * totalAlertFrac * alertColorFrac;
		// The spin is 180 * timer degrees, 270 degrees per second at speed scale 1.
		alertRotTimer += Time.deltaTime * alertBlinkSpeedScale * 1.5f;

		Vector3 euler = new Vector3(0f, 180f * alertRotTimer, 0f);
		this.alertPointer1.transform.parent.rotation = Quaternion.Euler(euler);

		// On the first frame after a warp ends, the scale snaps instead of easing.
		if (this.warpWasActiveLastFrame && !Globals.warpManager.IsWarpActive())
		{
			this.pointer.localScale = pointerTargetScale;
		}
		else if (this.pointerBlinkRapidActive)
		{
			this.pointer.localScale = pointerTargetScale;
		}
		else
		{
			// Scale eases at 6.3 units per second, or 18 in aim mode; in remove-barrier mode a
			// larger gap pushes the rate toward 18.
			float scalingFrac = 6.3f;
			if (aimModeActive)
			{
				scalingFrac = 18f;
			}

			if (isInRemoveBarriersMode)
			{
				float pointerScaleDiff = (pointerTargetScale - pointer.localScale).magnitude;
				float pointerFrac = Mathf.InverseLerp(0f, this.pointerScaleFar.z, pointerScaleDiff);
				scalingFrac = Mathf.Lerp(scalingFrac, 18f, pointerFrac);
				this.pointer.localScale = Vector3.MoveTowards(this.pointer.localScale, pointerTargetScale, Time.deltaTime * scalingFrac);
			}
			else
			{
				this.pointer.localScale = Vector3.MoveTowards(this.pointer.localScale, pointerTargetScale, Time.deltaTime * scalingFrac);
			}
		}

		warpWasActiveLastFrame = Globals.warpManager.IsWarpActive();
	}

	/// <summary>
	/// Restarts the pointer colour fade and rotation blend, and ends aim mode so following resumes
	/// full speed.
	/// </summary>
	public void BarrierClusterRemoved()
	{
		timeSinceBarrerClusterRemoved = 0f;
		aimModeActive = false;
		aimBreakCanceled = false;
	}


	bool aimModeActive = false;
	bool aimBreakCanceled = false;
	KeyBarrierCluster currentKeyBarrierCluster;

	float timeInAimMode = 0;

	/// <summary>
	/// Starts the aim sequence that UpdateRemoveBarrierMode times, showing leg quads at zero alpha
	/// so they can fade in.
	/// </summary>
	public void StartRemoveBarrier(KeyBarrierCluster barrierCluster)
	{
		aimModeActive = true;
		timeInAimMode = 0f;

		this.currentKeyBarrierCluster = barrierCluster;
		isInRemoveBarriersMode = true;

		Color startColor = shareLegQuadStartColor;
		startColor.a = 0f;
		for (int i = 0; i < legQuads_renderers.Length; i++)
		{
			legQuads_renderers[i].enabled = true;
			legQuadMats[i].SetColor("_TintColor", startColor);
		}

		animator.CrossFadeInFixedTime(_removeBarrier, 0.1f);
	}

	float totalTime;

	/// <summary>
	/// Restarts timeSinceAmberExploded, which pauses most of Update for 0.2 seconds, and begins the
	/// hello sequence.
	/// </summary>
	public void AmberExploded(bool fast)
	{
		timeSinceAmberExploded = 0f;
		helloBlinkTimer = 0f;
		playHelloSound = true;
		helloBlinkActive = true;
		fastHello = fast;

		animator.Play(fast ? _amberBreakFast : _amberBreak);
	}


	public bool debugMe = false;
	const float helloBlinkTotalTime = 3.33f;
	const float helloDelay = 1.8f;

	bool helloBlinkActive = false;
	float helloBlinkTimer = 0f;
	float currentAnimRot;
	bool playHelloSound;
	bool fastHello;

	float prevTimeInAimMode = 0f;

	/// <summary>
	/// Each leg i flashes from 1.9 + 0.06i: on for 0.2, off for 0.05, on again until 2.3 + 0.06i,
	/// so leg 2's first flash is 2.02 to 2.22. The checks run top to bottom each frame and leave
	/// the right state for that time.
	/// </summary>
	private void UpdateHelloBlink()
	{
		if (helloBlinkActive)
		{
			float helloOffset = 1.9f;

			if (playHelloSound)
			{
				// The hello sound plays once, 1.8 seconds in.
				if (helloBlinkTimer >= helloDelay)
				{
					UniverseEvent.Trigger(helloSound, this, "[unknown]");
					playHelloSound = false;
				}
			}

			for (int i = 0; i < legQuads_renderers.Length; i++)
			{
				float offset = i * 0.06f;

				if (helloBlinkTimer >= helloOffset + offset)
				{
					if (!legQuads_renderers[i].enabled)
					{
						SetLegQuadAlphaFrac(1f, i);
					}

					if (legQuads_renderers[i].enabled)
					{
						if (helloBlinkTimer >= (helloOffset + 0.2f + offset))
						{
							SetLegQuadAlphaFrac(0f, i);
						}
					}

					if (!legQuads_renderers[i].enabled &&
							helloBlinkTimer >= (helloOffset + 0.25f + offset))
					{
						SetLegQuadAlphaFrac(1f, i);
					}

					if (legQuads_renderers[i].enabled)
					{
						if (helloBlinkTimer >= (helloOffset + 0.4f + offset))
						{
							SetLegQuadAlphaFrac(0f, i);
						}
					}

					// At 3.33 seconds every leg reached in the loop is hidden and the sequence
					// ends.
					if (helloBlinkTimer >= helloBlinkTotalTime)
					{
						SetLegQuadAlphaFrac(0f, i);
						helloBlinkActive = false;
					}
				}
			}

			helloBlinkTimer += Time.deltaTime;
		}
	}



	int legIndex = 0;
	/// <summary>
	/// Shows or hides one leg per call, moving to the next leg after each show. It also blinks the
	/// current cluster and its connected cluster, and plays a sound on each show.
	/// </summary>
	private void SetBlinkLegsVisible(bool b)
	{
		legQuads_renderers[legIndex].enabled = b;

		this.currentKeyBarrierCluster.SetBlink(b);
		if (this.currentKeyBarrierCluster.connected_keyBarrierCluster)
		{
			this.currentKeyBarrierCluster.connected_keyBarrierCluster.SetBlink(b);
		}

		if (b)
		{
			legIndex++;
			if (legIndex == legQuads_renderers.Length)
			{
				legIndex = 0;
			}
			UniverseEvent.Trigger(barrierblinkSound, this, "[unknown]");
		}
	}

	/// <summary>
	/// specificIndex -1 applies to every leg; otherwise only that leg. Alpha scales the start tint,
	/// and renderers are hidden at 0 or less and shown above 0.
	/// </summary>
	public void SetLegQuadAlphaFrac(float frac, int specificIndex = -1)
	{
		Color color = shareLegQuadStartColor;

		color.a *= frac;

		if (specificIndex == -1)
		{
			for (int i = 0; i < legQuadMats.Length; i++)
			{
				legQuadMats[i].SetColor("_TintColor", color);
			}

			// The first leg's state stands for all legs, so the renderers only flip together when
			// it disagrees with frac.
			bool firstRenderer = legQuads_renderers[0].enabled;

			if (frac <= 0f && firstRenderer)
			{
				for (int i = 0; i < legQuads_renderers.Length; i++)
				{
					legQuads_renderers[i].enabled = false;
				}
			}
			else if (frac > 0f && !firstRenderer)
			{
				for (int i = 0; i < legQuads_renderers.Length; i++)
				{
					legQuads_renderers[i].enabled = true;
				}
			}
		}
		else
		{
			legQuadMats[specificIndex].SetColor("_TintColor", color);
			bool isLegRendererEnabled = legQuads_renderers[specificIndex].enabled;
			if (frac <= 0 && isLegRendererEnabled)
			{
				legQuads_renderers[specificIndex].enabled = false;
			}
			else if (frac > 0 && !isLegRendererEnabled)
			{
				legQuads_renderers[specificIndex].enabled = true;
			}
		}
	}

	/// <summary>
	/// Times the barrier removal from StartRemoveBarrier. Each step fires once, when the timer
	/// crosses its threshold between frames.
	/// </summary>
	private void UpdateRemoveBarrierMode()
	{
		if (!(aimModeActive || isInRemoveBarriersMode))
			return;

		timeInAimMode += Time.deltaTime * 0.95f;

		// The first frame lifts the timer to 0.2 and plays the start sound, so later frames skip
		// this.
		if (timeInAimMode < 0.2f)
		{
			timeInAimMode = 0.2f;

			Audio.Play(barrierStartSound, this);

		}

		// Legs fade in as the timer goes from 0.2 to 0.5.
		if (timeInAimMode < 1f)
		{
			float frac = Mathf.InverseLerp(0f, 0.5f, timeInAimMode);
			Color color = shareLegQuadStartColor;

			color.a *= frac;
			for (int i = 0; i < legQuadMats.Length; i++)
			{
				legQuadMats[i].SetColor("_TintColor", color);
			}
		}

		// Legs and clusters alternate off and on every 0.1 from 1.2 to 1.7.
		if (timeInAimMode > 1.2f && prevTimeInAimMode <= 1.2f)
		{
			SetBlinkLegsVisible(false);
		}
		if (timeInAimMode > 1.3f && prevTimeInAimMode <= 1.3f)
		{
			SetBlinkLegsVisible(true);
		}
		if (timeInAimMode > 1.4f && prevTimeInAimMode <= 1.4f)
		{
			SetBlinkLegsVisible(false);
		}
		if (timeInAimMode > 1.5f && prevTimeInAimMode <= 1.5f)
		{
			SetBlinkLegsVisible(true);
		}
		if (timeInAimMode > 1.6f && prevTimeInAimMode <= 1.6f)
		{
			SetBlinkLegsVisible(false);
		}
		if (timeInAimMode > 1.7f && prevTimeInAimMode <= 1.7f)
		{
			SetBlinkLegsVisible(true);
		}

		// At 2.1 the cluster, and any connected cluster, moves down.
		if (timeInAimMode > 2.1f && prevTimeInAimMode <= 2.1f)
		{
			this.currentKeyBarrierCluster.MoveDown();
			if (this.currentKeyBarrierCluster.connected_keyBarrierCluster != null)
			{
				this.currentKeyBarrierCluster.connected_keyBarrierCluster.MoveDown();
			}
		}

		// Remove-barrier mode ends at 3.8, while aim mode lasts until BarrierClusterRemoved.
		if (timeInAimMode > 3.8f && prevTimeInAimMode <= 3.8f)
		{
			isInRemoveBarriersMode = false;
		}

		prevTimeInAimMode = timeInAimMode;
	}

	/// <summary>
	/// Per-frame driver; the order matters because overrides and the pointer read positions written
	/// earlier in this frame.
	/// </summary>
	void Update()
	{
		if (obvalorTempTestSpeakBool)
		{
			obvalorTempTestSpeakBool = false;
			Audio.Play(speakSound, this);
		}

		this.UpdateHelloBlink();

		UpdateRemoveBarrierMode();

		// The deferred LeaveHive runs here, before the state switch, so following starts this
		// frame.
		if (setLeaveHiveNextFrame)
		{
			setLeaveHiveNextFrame = false;
			SetFollowState();

			if (firstTimeLeaveHive)
			{
				firstTimeLeaveHive = false;
			}
		}

		timeSinceAmberExploded += Time.deltaTime;

		// For 0.2 seconds after an amber explosion, movement, pointer and overrides are skipped.
		if (timeSinceAmberExploded < 0.2f)
			return;


		totalTime += Time.deltaTime;

		// Snapshot read by UpdateRotation and the tilt check to measure this frame's movement.
		posBeforeMove = transform.position;

		switch (myState)
		{
			case MyState.insideHive:
				UpdateAtHive();
				if (timeAtHive > 0.2f)
				{
					this.UpdateRotation();
				}
				break;
			case MyState.followPlayer:
				UpdateFollowPlayer();
				UpdateRotation();

				UpdateCloseToSwitch();
				break;
			case MyState.movingToSwitch:
				UpdateMovingToSwitch();


				UpdateRotation();
				break;
			case MyState.flyIntoPlace:
				UpdateFlyIntoPlace();
				break;
			case MyState.used:
				// Do nothing



				break;
		}

		UpdateAlertBlinking();



		// LEGS
		for (int i = 0; i < legQuads.Length; i++)
		{
			// Each leg quad sits 0.25 units toward the camera from its target point, with a fixed
			// world rotation.
			legQuads[i].transform.position = legQuads_targetPos[i].transform.position + (Globals.cameraScript.transform.position - legQuads_targetPos[i].transform.position).normalized * 0.25f;
			legQuads[i].rotation = Quaternion.Euler(60f, 0f, 180);
		}


		// Moving faster than 2.5 units per second tilts the body toward 18 degrees at 40 degrees
		// per second; otherwise it relaxes at 20.
		if ((posBeforeMove - transform.position).magnitude > 2.5f * Time.deltaTime)
		{
			currentAnimRot = Mathf.MoveTowards(currentAnimRot, 18f, Time.deltaTime * 40f);
		}
		else
		{
			currentAnimRot = Mathf.MoveTowards(currentAnimRot, 0f, Time.deltaTime * 20f);
		}

		animator.transform.localRotation = Quaternion.Euler(currentAnimRot, 0, 0);
		// Tilt mapped to 0..1 with smoothing, e.g. 9 degrees gives 0.5.
		animator.SetFloat(_rotFrac, Mathf.SmoothStep(0, 1, currentAnimRot / 18f));

		UpdatePointer();

		captureSound.transform.position = transform.position;

		// Overrides run last so they win over state movement; weights stay in effect until
		// changed.
		this.transform.position = Vector3.Lerp(this.transform.position, _positionOverride, _positionOverrideWeight);
		this.transform.rotation = Quaternion.Slerp(this.transform.rotation, _rotationOverride, _rotationOverrideWeight);
	}

	/// <summary>
	/// Puts the key 3 units above the player, activates it and starts following at once.
	/// </summary>
	void CheatGetKey()
	{
		Vector3 target = Globals.player.transform.position + Vector3.up * 3f;

		transform.position = target;

		gameObject.SetActive(true);

		SetFollowState();
	}
}
