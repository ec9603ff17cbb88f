/*
 * Drives a set of pillar blocks that scatter, spin and shrink away when a bullet switch, pressure
 * plate or orb switch fires, and can reassemble them afterwards. Start clones materials, collects
 * one collider per pillar, hooks the switch and trigger events and gives every block a staggered
 * delay. Update then runs a small state machine (Idle, Open, Wait, Close, Complete) whose handlers
 * call AnimateBlocks and RotateBlocks each frame, while each Block keeps its own sub-state and can
 * queue the opposite move if asked mid-animation. Open and close timers feed one-shot, stinger and
 * dynamic audio, and LoadComplete jumps straight to the opened, collider-free layout.
 */
using System;
using System.Collections.Generic;
using Welbelor.Save;
using Gameplay;
using UnityEngine;
using Random = UnityEngine.Random;

public class DisappearingPillars : MonoBehaviour
{
	public List<Transform> pillars;
	public Gameplay.BulletSwitch bulletSwitch;
	public OrbSwitch orbSwitch;
	public PressurePlateInteractive pressurePlateInteractive;
	public CollisionEvents pillarTrigger;
	public Collider[] extraColliders;
	public bool triggerSave;
	public LoadGameStateSystem.GameStates gameState;

	[Space] public bool closeAgain;
	public float closeAgainDelay = 1.5f;

	public AnimationCurve blinkCurve;
	/// <summary>
	/// Every renderer under this object is given one cloned material; InitBlocks, run later, gives
	/// each pillar renderer its own copy, so matInstance stays only on the other renderers and
	/// carries the close-time blink.
	/// </summary>
	Renderer[] allRenderers;
	Material matInstance;
	Collider[] pillarColliders;
	float blinkTimer;

	static readonly int Emission = Shader.PropertyToID("_Emission");

	/// <summary>
	/// Set and cleared by the pillar trigger for the player's collider only; WaitState will not
	/// start closing while it is true.
	/// </summary>
	bool playerInsidePillars;

	float stateTimer;

	[Header("Audio")]
	public AudioSourceController audOpen;

	public AudioSourceController audClose;
	[Space]
	public AudioSourceController audStinger;
	public float stingerAudioDelay;
	bool hasStingerPlayed;
	float stingerDelayCounter;
	bool schedulePlayStinger;

	[Header("Dynamic Audio")]
	public bool isDynamic;
	[Space]
	public AudioSourceController audDynOpen;
	bool isPlayingAudDynOpen;
	AudioParameter paramOpenFrac;

	public AudioSourceController audDynClose;
	bool isPlayingAudDynClose;
	AudioParameter paramCloseFrac;

	[Header("Rumble")]
	[SerializeField] RumbleSettings rumble;

	[Header("Animation")]
	[Space]
	[SerializeField] float openDuration = 2;
	[SerializeField, Min(0)] float animationOffset = 0.05f;
	[SerializeField] float positionOffset = 0.1f;
	[SerializeField] AnimationCurve positionCurve = AnimationCurve.Linear(0, 0, 1, 0);

	[Space]
	[SerializeField] float scaleMin = 0.1f;
	[SerializeField] AnimationCurve scaleCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

	[Space]
	[SerializeField] float rotationSpeed = 1;
	[SerializeField] float rotationKickSpeed = 3;

	[Header("Blink")]
	[Space]
	public float blinkDuration = 1.5f;

	/// <summary>
	/// Set by InitBlocks to the last block's delay plus openDuration, and used to turn the open and
	/// close timers into 0–1 sound progress.
	/// </summary>
	float totalAnimDuration = 1;

	float openAnimTimer;
	float closeAnimTimer;

	/// <summary>
	/// Update moves both timers toward totalAnimDuration at real time, so with a total of 3 s the
	/// value reads 0.5 1.5 s after SetOpenState zeroes the timer.
	/// </summary>
	float openSoundProgress
	{
		get { return Mathf.Clamp01(openAnimTimer / totalAnimDuration); }
	}

	float closeSoundProgress
	{
		get { return Mathf.Clamp01(closeAnimTimer / totalAnimDuration); }
	}

	/// <summary>
	/// Twelve random Euler vectors shared round-robin by the blocks; _deltaRotations holds this
	/// frame's scaled rotation for each of them.
	/// </summary>
	Vector3[] _randomRotations = new Vector3[12];
	Quaternion[] _deltaRotations = new Quaternion[12];

	void Start()
	{
		allRenderers = gameObject.GetComponentsInChildren<Renderer>();
		// Needs at least one renderer under this object, since the first one's material is the
		// source of the clone.
		matInstance = new Material(allRenderers[0].sharedMaterial);
		for (int i = 0; i < allRenderers.Length; i++)
		{
			allRenderers[i].sharedMaterial = matInstance;
		}

		// One entry per pillar, taken from the pillar itself or else its first child collider;
		// later loops set enabled on every entry.
		pillarColliders = new Collider[pillars.Count];
		for (int i = 0; i < pillars.Count; i++)
		{
			Transform t = pillars[i];
			var coll = t.GetComponent<Collider>();
			if (coll == null && t.childCount > 0)
			{
				coll = t.GetComponentInChildren<Collider>();

			}

			pillarColliders[i] = coll;
		}
		if (pillarTrigger)
		{
			pillarTrigger.OnTriggerEnterEvent += PillarTriggerEnter;
			pillarTrigger.OnTriggerExitEvent += PillarTriggerExit;
		}

		if (bulletSwitch)
		{
			bulletSwitch.switchActivated += OnSwitchActivated;
		}

		if (orbSwitch)
		{
			orbSwitch.orbAttached += OrbSwitch_orbAttached;
			orbSwitch.orbDetached += OrbSwitch_orbDetached;

		}

		if (pressurePlateInteractive)
		{
			pressurePlateInteractive.plateDown += OnSwitchActivated;
		}

		InitBlocks();
		for (int i = 0; i < _randomRotations.Length; i++)
		{
			_randomRotations[i] = new Vector3(
				Random.Range(-90f, 90f),
				Random.Range(-90f, 90f),
				Random.Range(-90f, 90f)
			);
		}

		SetIdleState();


		// Both parameters are updated every frame by HandleDynamicAudio when isDynamic is set.
		paramOpenFrac = new AudioParameter(audDynOpen, "frac_filtered", this);
		paramCloseFrac = new AudioParameter(audDynClose, "frac_filtered", this);
	}

	void OrbSwitch_orbDetached()
	{
		SetCloseState();
	}

	void OrbSwitch_orbAttached()
	{
		SetOpenState();
	}

	/// <summary>
	/// Blocks are sorted by squared distance from the centroid of all block positions, so the
	/// stagger runs from the middle outward. Example with animationOffset 0.05 and four blocks:
	/// delays are 0, then three random steps of 0.04–0.0625 each, and totalAnimDuration ends as the
	/// last delay plus openDuration, about 2.15 with openDuration 2.
	/// </summary>
	void InitBlocks()
	{
		_blocks = new List<Block>();

		Vector3 center = Vector3.zero;
		foreach (var t in pillars)
		{
			var renderers = t.GetComponentsInChildren<Renderer>();
			foreach (Renderer r in renderers)
			{
				var block = new Block();
				_blocks.Add(block);
				block.renderer = r;
				block.transform = block.renderer.transform;
				block.material = new Material(block.renderer.sharedMaterial);
				block.renderer.sharedMaterial = block.material;
				block.startPosition = block.transform.localPosition;
				block.direction = Random.onUnitSphere;
				center += block.transform.position;
			}
		}

		if (_blocks.Count > 0)
		{
			center /= _blocks.Count;
		}

		foreach (Block b in _blocks)
		{
			b.sqrDistance = (b.transform.position - center).sqrMagnitude;
		}

		_blocks.Sort((x, y) => x.sqrDistance.CompareTo(y.sqrDistance));

		float time = 0;
		foreach (Block _block in _blocks)
		{
			_block.delay = time;
			// Assigned before the increment, so after the loop it holds the last block's delay
			// rather than the next one.
			totalAnimDuration = time;
			time += animationOffset * Random.Range(0.8f, 1.25f);
		}

		totalAnimDuration += openDuration;
		// Starting both timers at the total makes both progress values read 1, so no dynamic sound
		// plays before the first switch.
		openAnimTimer = closeAnimTimer = totalAnimDuration;
	}

	void OnDestroy()
	{
		foreach (Block b in _blocks)
		{
			Destroy(b.material);
		}
	}

	/// <summary>
	/// Puts the pillars straight into the opened end pose: blocks at scaleMin with no emission, all
	/// colliders off and state Complete, so only the idle spin runs.
	/// </summary>
	public void LoadComplete()
	{
		foreach (Block b in _blocks)
		{
			b.transform.localScale = Vector3.one * scaleMin;
			b.material.SetFloat(Emission, 0);
		}

		foreach (var col in pillarColliders)
		{
			col.enabled = false;
		}

		foreach (var col in extraColliders)
		{
			col.enabled = false;
		}

		SetCompleteState();
	}

	/// <summary>
	/// Also used per block, where only Open and Close are set.
	/// </summary>
	enum State
	{
		Idle,
		Open,
		Wait,
		Close,
		Complete
	}

	/// <summary>
	/// Current mode dispatched by Update.
	/// </summary>
	[ReadOnly]
	State state;

	void SetIdleState()
	{
		state = State.Idle;
	}

	/// <summary>
	/// Blocks are told to open before the state changes, so the Close check below still sees the
	/// old state.
	/// </summary>
	void SetOpenState()
	{
		foreach (Block block in _blocks)
		{
			block.Open(this);
		}

		if (IsIdle() && isDynamic)
		{
			Audio.Play(audOpen, this);
		}

		// Example: openDuration 2, animationOffset 0.05 and ten blocks give a threshold of (2 +
		// 0.5) × 0.75 = 1.875; reopening under 1.125 s into a close skips the open sound, stinger
		// and rumble.
		float durationThreshold = (openDuration + animationOffset * _blocks.Count) * .75f;

		_cancelAnimation = state == State.Close && stateTimer / durationThreshold < 0.6f;
		if (!_cancelAnimation)
		{
			Audio.Play(audOpen, this);
			if (audStinger != null)
			{
				schedulePlayStinger = true;
			}

			if (rumble != null) RumbleManager.Rumble(rumble, gameObject, false);
		}

		// Pillar and extra colliders go off at once so the player can pass; SetCloseState turns
		// back on only pillarColliders.
		foreach (var col in pillarColliders)
		{
			col.enabled = false;
		}

		foreach (var col in extraColliders)
		{
			col.enabled = false;
		}

		stateTimer = 0;
		blinkTimer = 0;
		openAnimTimer = 0;

		state = State.Open;

		// Each opening asks the save system to record gameState.
		if (triggerSave)
		{
			SaveSystem.Instance.TriggerSavePoint(gameState, false);
		}
	}

	void OpenState()
	{
		stateTimer += Time.deltaTime;

		bool allDone = AnimateBlocks();
		RotateBlocks();
		// Both conditions are needed: every block finished and at least openDuration spent in
		// Open.
		if (allDone && stateTimer >= openDuration)
		{
			if (closeAgain)
			{
				SetWaitState();
			}
			else
			{
				SetCompleteState();
			}
		}
	}

	void SetWaitState()
	{
		stateTimer = 0;
		state = State.Wait;
	}

	void WaitState()
	{
		stateTimer += Time.deltaTime;
		// Once the delay has passed, closing waits for the player to leave the trigger, rechecked
		// every frame.
		if (stateTimer >= closeAgainDelay)
		{
			if (!playerInsidePillars)
			{
				SetCloseState();
			}
		}
	}

	void SetCloseState()
	{
		foreach (Block block in _blocks)
		{
			block.Close(this);
		}

		if (IsIdle() && isDynamic)
		{
			Audio.Play(audClose, this);
		}

		// Interrupting an opening skips the close sound; the blocks still reverse through their
		// queued Close.
		_cancelAnimation = state == State.Open;
		if (!_cancelAnimation)
		{
			Audio.Play(audClose, this);
		}

		for (int i = 0; i < pillarColliders.Length; i++)
		{
			// Pillar colliders come back at the start of the close, not when the blocks finish.
			pillarColliders[i].enabled = true;
		}

		stateTimer = 0;
		closeAnimTimer = 0;

		state = State.Close;
	}

	void CloseState()
	{
		blinkTimer += Time.deltaTime;
		// blinkTimer is zeroed only by SetOpenState. InverseLerp maps curve values 0–0.09 onto 0–1
		// and clamps above, so a value of 0.045 gives emission 0.5.
		if (blinkTimer < blinkDuration)
		{
			float t = blinkTimer;
			float v = blinkCurve.Evaluate(t);
			float f = Mathf.InverseLerp(0, 0.09f, v);
			matInstance.SetFloat(Emission, f);
		}

		stateTimer += Time.deltaTime;
		bool allDone = AnimateBlocks();
		RotateBlocks();
		if (allDone)
		{
			// A bullet switch still on is unlocked before returning to Idle, where
			// OnSwitchActivated accepts triggers again.
			if (bulletSwitch != null && bulletSwitch.IsSwitchOn())
			{
				bulletSwitch.UnlockSwitch();
			}

			SetIdleState();
		}
	}

	void SetCompleteState()
	{
		state = State.Complete;
	}

	void CompleteState()
	{
		RotateBlocks();
	}

	void Update()
	{
		switch (state)
		{
			case State.Open:
				OpenState();
				break;
			case State.Wait:
				WaitState();
				break;
			case State.Close:
				CloseState();
				break;
			case State.Complete:
				CompleteState();
				break;
		}

		// Timers run in every state, so sound progress keeps counting after the state machine has
		// moved on.
		openAnimTimer = Mathf.MoveTowards(openAnimTimer, totalAnimDuration, Time.deltaTime);
		closeAnimTimer = Mathf.MoveTowards(closeAnimTimer, totalAnimDuration, Time.deltaTime);

		// stinger
		// NOTE: Only use stinger mode if not using dynamic audio!
		if (schedulePlayStinger == true && isDynamic == false)
		{
			// The stinger plays once the accumulated delay reaches stingerAudioDelay after
			// SetOpenState scheduled it.
			stingerDelayCounter += Time.deltaTime;

			if (stingerDelayCounter >= stingerAudioDelay)
			{
				Audio.Play(audStinger, this);
				schedulePlayStinger = false;
			}
		}

		//Dynamic Audio
		if (isDynamic) HandleDynamicAudio();



	}

	void HandleDynamicAudio()
	{
		paramOpenFrac.Set(openSoundProgress);
		paramCloseFrac.Set(closeSoundProgress);

		// Each loop starts while its progress is strictly between 0 and 1 and stops at either end;
		// the flags keep Play and Stop from repeating every frame.
		if (openSoundProgress > 0 && openSoundProgress < 1)
		{
			if (!isPlayingAudDynOpen)
			{
				Audio.Play(audDynOpen, this);
				isPlayingAudDynOpen = true;
			}
		}
		else
		{
			if (isPlayingAudDynOpen)
			{
				Audio.Stop(audDynOpen, this);
				isPlayingAudDynOpen = false;
			}
		}

		if (closeSoundProgress > 0 && closeSoundProgress < 1)
		{
			if (!isPlayingAudDynClose)
			{
				Audio.Play(audDynClose, this);
				isPlayingAudDynClose = true;
			}
		}
		else
		{
			if (isPlayingAudDynClose)
			{
				Audio.Stop(audDynClose, this);
				isPlayingAudDynClose = false;
			}
		}
	}

	void OnSwitchActivated()
	{
		// Only an idle group opens here; the orb handlers and Debug methods call the state setters
		// directly.
		if (state == State.Idle)
		{
			SetOpenState();
		}
	}

	void PillarTriggerEnter(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			playerInsidePillars = true;
		}
	}

	void PillarTriggerExit(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			playerInsidePillars = false;
		}
	}

	bool AnimateBlocks()
	{
		bool allDone = true;
		int rotationIndex = -1;
		foreach (Block block in _blocks)
		{
			// Starting at -1 gives block i the vector at index i mod 12, the same pairing
			// RotateBlocks uses. An empty block list returns true.
			rotationIndex = (rotationIndex + 1) % _randomRotations.Length;
			block.Update(this, _randomRotations[rotationIndex]);
			if (!block.animationComplete)
			{
				allDone = false;
			}
		}

		return allDone;
	}

	void RotateBlocks()
	{
		for (int i = 0; i < _deltaRotations.Length; i++)
		{
			_deltaRotations[i] = Quaternion.Euler(_randomRotations[i] * (rotationSpeed * Time.deltaTime));
		}

		int rotationIndex = 0;
		foreach (Block block in _blocks)
		{
			// Blocks whose last move was Open keep spinning once started, including after they
			// finish, which is all CompleteState does.
			if (block.currentState == State.Open && block.animationTime > 0)
			{
				block.transform.localRotation = _deltaRotations[rotationIndex] * block.transform.localRotation;
			}

			rotationIndex = (rotationIndex + 1) % _deltaRotations.Length;
		}
	}

	class Block
	{
		public Transform transform;
		public Renderer renderer;
		public Material material;
		public Vector3 startPosition;
		public Vector3 direction;
		public Quaternion stateStartRotation;
		public float stateStartScale;

		public float animationTime;
		public float delay;
		public float sqrDistance;
		/// <summary>
		/// Starts true so the first Open or Close begins at once instead of being queued.
		/// </summary>
		public bool animationComplete = true;

		public State currentState;
		public State nextState;
		public float timeToNext;
		public float targetScale;
		public float nextScale;

		public void Open(DisappearingPillars pillar)
		{
			if (animationComplete)
			{
				// A negative time holds the block until its stagger delay has elapsed.
				animationTime = -delay;
				animationComplete = false;
				targetScale = pillar.scaleMin;
				currentState = State.Open;
				stateStartRotation = transform.localRotation;
				stateStartScale = transform.localScale.x;
			}
			else
			{
				// Mid-animation the request is queued; Epsilon keeps a zero delay above zero so
				// Update's check still fires. A later request overwrites an earlier queued one.
				timeToNext = Mathf.Max(delay, Mathf.Epsilon);
				nextScale = pillar.scaleMin;
				nextState = State.Open;
			}
		}

		public void Close(DisappearingPillars pillar)
		{
			if (animationComplete)
			{
				animationTime = -delay;
				animationComplete = false;
				targetScale = 1;
				currentState = State.Close;
				stateStartRotation = transform.localRotation;
				stateStartScale = transform.localScale.x;
			}
			else
			{
				timeToNext = Mathf.Max(delay, Mathf.Epsilon);
				nextScale = 1;
				nextState = State.Close;
			}
		}

		public void Update(DisappearingPillars pillar, Vector3 rotation)
		{
			if (timeToNext > 0f)
			{
				timeToNext -= Time.deltaTime;
				if (timeToNext <= 0f)
				{
					// The queued move starts from the current pose, captured here, so scale and
					// rotation continue without a jump.
					animationTime = 0;
					animationComplete = false;
					currentState = nextState;
					targetScale = nextScale;
					stateStartRotation = transform.localRotation;
					stateStartScale = transform.localScale.x;
				}
			}

			animationTime += Time.deltaTime;
			if (animationTime < 0)
			{
				return;
			}

			// Open and close both normalize by openDuration.
			float t = Mathf.Clamp01(animationTime / pillar.openDuration);
			if (currentState == State.Open)
			{
				// The opening kick spins from rotationKickSpeed down to zero as t reaches 1.
				transform.localRotation = Quaternion.Euler(rotation * (Time.deltaTime * Mathf.Lerp(pillar.rotationKickSpeed, 0, t)))
				                          * transform.localRotation;
			}

			if (currentState == State.Close)
			{
				transform.localRotation = Quaternion.Slerp(stateStartRotation, Quaternion.identity, t);
			}

			if (!animationComplete)
			{
				if (animationTime <= pillar.openDuration)
				{
					Vector3 offset = direction * (pillar.positionCurve.Evaluate(t) * pillar.positionOffset);
					transform.localPosition = startPosition + offset;
					// LerpUnclamped lets a scaleCurve that overshoots 0–1 push scale past its
					// endpoints.
					transform.localScale = Vector3.one *
					                       Mathf.LerpUnclamped(stateStartScale, targetScale, pillar.scaleCurve.Evaluate(t));
				}

				if (animationTime <= pillar.blinkDuration)
				{
					float progr = animationTime / pillar.blinkDuration;
					float value = pillar.blinkCurve.Evaluate(progr);
					// Emission is one minus the blink curve over blinkDuration, on this block's
					// own material.
					material.SetFloat(Emission, 1 - value);
				}

				// Completion waits for both openDuration and blinkDuration, then snaps position,
				// scale and emission to their final values.
				if (animationTime > pillar.openDuration && animationTime > pillar.blinkDuration)
				{
					animationComplete = true;
					transform.localPosition = startPosition;
					transform.localScale = Vector3.one * targetScale;
					material.SetFloat(Emission, 0);
				}
			}
		}
	}

	List<Block> _blocks;




	bool _cancelAnimation = false;

	public void DebugOpen()
	{
		SetOpenState();
	}

	public void DebugClose()
	{
		SetCloseState();
	}

	float amountUp = 0;

	/// <summary>
	/// True only when both progress values sit at an end, at most Epsilon or at least 0.999; for
	/// example close at 1 with open at 0.5 gives false.
	/// </summary>
	bool IsIdle()
	{
		bool isIdle = false;

		if (closeSoundProgress <= Mathf.Epsilon || closeSoundProgress >= .999f)
		{
			isIdle = true;
		}

		if (!(openSoundProgress <= Mathf.Epsilon || openSoundProgress >= .999f))
		{
			isIdle = false;
		}

		return isIdle;
	}
}
