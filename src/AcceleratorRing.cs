/*
 * Runs a boost ring that starts hidden, plays an appear animation on request or when the player
 * nears its pivot, and switches to a boost animation once the player comes within range on the
 * pivot's up side. Update runs the distance checks and activation, and hands the boost to the jump
 * buttons and player animation once. LateUpdate adds procedural spin and per-element wobble on top
 * of the Animator, and returns from the Appear or Boost state to Idle when that clip ends.
 * Particles start by player distance when a pivot exists and by a delay after appearing when it
 * does not. Start builds the element list and caches the particle force values that the later
 * methods read.
 */
using System;
using UnityEngine;

public class AcceleratorRing : MonoBehaviour
{
	/// <summary>
	/// Hashed once so Play calls and state comparisons use ints instead of string lookups.
	/// </summary>
	private static class Anims
	{
		public static readonly int Idle = Animator.StringToHash("Idle");

		public static readonly int Hidden = Animator.StringToHash("Hidden");

		public static readonly int Appear = Animator.StringToHash("Appear");

		public static readonly int Boost = Animator.StringToHash("Boost");
	}

	/// <summary>
	/// Per-renderer wobble data. The random timeOffset sets each element's phase, and LateUpdate
	/// recomputes position and rotation every frame.
	/// </summary>
	private class Element
	{
		public Transform transform;

		public float timeOffset;

		public Vector3 position = Vector3.zero;

		public Quaternion rotation = Quaternion.identity;

		public Vector3 scale = Vector3.one;
	}

	/// <summary>
	/// Unknown is the default value, and Start takes it to mean the ring should begin Hidden.
	/// </summary>
	private enum AnimState
	{
		Unknown,
		Idle,
		Hidden,
		Appear,
		Boost
	}

	public SuperJumpButton superJumpButton;

	public SunBossJumpButton sunBossJumpButton;

	public bool skipPlayerAnimation;

	[SerializeField]
	[Space]
	private Transform activatePivot;

	[SerializeField]
	[Space]
	private bool appearByDistance;

	[SerializeField]
	private float appearDistance = 20f;

	[SerializeField]
	[Min(0f)]
	private float playerSpeedBoostDelay;

	[SerializeField]
	private float playerSpeedBoost = 2f;

	[Space]
	public Renderer[] renderers;

	[Space]
	public bool syncToPath;

	public SmoothPath path;

	[Range(0f, 1f)]
	public float pathFraction;

	public float lookAheadFraction;

	[Header("MAIN ANIMATION")]
	[Space]
	[SerializeField]
	private Animator animator;

	[SerializeField]
	private float idleSpinSpeed;

	[SerializeField]
	[Space]
	private float boostSpeed = 20f;

	[SerializeField]
	private AnimationCurve boostCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);

	[Header("ELEMENTS ANIMATION")]
	[SerializeField]
	[Space]
	private float idleMoveXY = 0.1f;

	[SerializeField]
	private float idleMoveZ = 0.5f;

	[SerializeField]
	private float idleMoveXYFreq = 1f;

	[SerializeField]
	private float idleMoveZFreq = 1f;

	[SerializeField]
	[Space]
	private float idleRotation = 1f;

	[SerializeField]
	private float idleRotationFreq = 1f;

	[Header("PARTICLES")]
	[Space]
	[SerializeField]
	private ParticleSystem[] particles;

	[SerializeField]
	private float particleDelay;

	[SerializeField]
	private float particleEnableDistance = 60f;

	[SerializeField]
	[Min(0f)]
	private float particleBoostMultiplier = 0.5f;

	/// <summary>
	/// Baseline external-force multipliers, one per entry of particles at the same index, read in
	/// Start. The boost only raises a multiplier above its baseline.
	/// </summary>
	private float[] _particleExternalForces = Array.Empty<float>();

	[Header("RUMBLE")]
	[Space]
	[SerializeField]
	private RumbleSettings boostRumble;

	private bool _activated;

	private bool _appeared;

	private bool _particleEnabled;

	private Material _materialInstance;

	private float activeTime;

	/// <summary>
	/// Never cleared, so one ring delivers at most one speed boost in its lifetime.
	/// </summary>
	private bool _boostFired;

	private float _appearedTime;

	[Header("----- Audio -----")]
	public AudioSourceController audAppear;

	public AudioSourceController audBoost;

	public AudioSourceController audMistLoop;

	[SerializeField]
	[ReadOnly]
	private AnimState _animState;

	private Element[] _elements;

	/// <summary>
	/// Trigger radius around the pivot: the ring-to-pivot distance, floored at 2. A pivot 1.5 units
	/// away gives 2, and one 3.4 units away gives 3.4.
	/// </summary>
	private float boostActivationDistance
	{
		get
		{
			if (!(activatePivot == null))
			{
				return Mathf.Max(2f, Vector3.Distance(base.transform.position, activatePivot.position));
			}
			return 2f;
		}
	}

	private void Start()
	{
		if (renderers.Length != 0)
		{
			_elements = new Element[renderers.Length];
			// Reading material creates a per-object copy. Assigning it as sharedMaterial to every
			// renderer makes all elements share that single copy, which OnDestroy frees.
			_materialInstance = renderers[0].material;
			int i = 0;
			for (int count = renderers.Length; i < count; i++)
			{
				renderers[i].sharedMaterial = _materialInstance;
				_elements[i] = new Element
				{
					transform = renderers[i].transform,
					timeOffset = UnityEngine.Random.Range(0f, 10f)
				};
			}
		}
		else
		{
			_elements = Array.Empty<Element>();
		}
		// Particles start stopped and cleared, and their multipliers are saved before
		// BoostAnimation changes them.
		_particleExternalForces = new float[particles.Length];
		for (int j = 0; j < particles.Length; j++)
		{
			ParticleSystem particleSystem = particles[j];
			particleSystem.Stop(withChildren: true, ParticleSystemStopBehavior.StopEmittingAndClear);
			ParticleSystem.ExternalForcesModule externalForces = particleSystem.externalForces;
			_particleExternalForces[j] = externalForces.multiplier;
		}
		_particleEnabled = false;
		// Keeps the Animator's current state when the object is disabled, so a ring that has
		// appeared does not fall back to its default clip on re-enable.
		animator.keepAnimatorStateOnDisable = true;
		if (_animState == AnimState.Unknown)
		{
			SetHiddenAnimState();
		}
	}

	private void OnEnable()
	{
		// Replays particles that were marked as playing. On the first enable this runs before
		// Start, while the flag is still false.
		if (_particleEnabled)
		{
			PlayParticles();
		}
	}

	private void OnDestroy()
	{
		if ((bool)_materialInstance)
		{
			UnityEngine.Object.Destroy(_materialInstance);
		}
	}

	public void Appear()
	{
		// The guard keeps repeated calls from restarting the appear sequence and its sounds.
		if (_animState != AnimState.Appear)
		{
			SetAppearAnimState();
		}
	}

	public void Activate()
	{
		// Every call restarts the boost animation. Update calls it only while _activated is false,
		// so from Update it fires once.
		SetBoostAnimState();
		_activated = true;
	}

	private void Update()
	{
		if (activatePivot != null)
		{
			if (appearByDistance && _animState == AnimState.Hidden)
			{
				Vector3 playerPosition = Globals.player.transform.position;
				Vector3 pivotPosition = activatePivot.position;
				// Compares squared lengths to avoid a square root, so a distance of 20 is tested
				// as 400.
				if (Vector3.SqrMagnitude(playerPosition - pivotPosition) < appearDistance * appearDistance)
				{
					Appear();
				}
			}
			if (!_activated)
			{
				Vector3 playerPosition = Globals.player.transform.position;
				Vector3 pivotPosition = activatePivot.position;
				Vector3 toPlayer = playerPosition - pivotPosition;
				// Requires both closeness and being on the side the pivot's up axis points to, so
				// approaching from behind does not trigger it.
				if (Vector3.Magnitude(toPlayer) < boostActivationDistance && Vector3.Dot(toPlayer, activatePivot.up) > 0f)
				{
					Activate();
				}
			}
			if (_appeared && !_particleEnabled)
			{
				Vector3 playerPosition = Globals.player.transform.position;
				Vector3 pivotPosition = activatePivot.position;
				if (Vector3.SqrMagnitude(playerPosition - pivotPosition) < particleEnableDistance * particleEnableDistance)
				{
					PlayParticles();
				}
			}
		}
		if (_activated)
		{
			// activeTime counts from activation, so a delay of 0.5 hands over the boost on the
			// first frame at least 0.5 s after the ring fired.
			activeTime += Time.deltaTime;
			// Fires on exactly one frame, the first frame activeTime reaches the delay. A delay of 0
			// fires on the first frame.
			if (!_boostFired && activeTime >= playerSpeedBoostDelay)
			{
				_boostFired = true;
				if (superJumpButton != null)
				{
					superJumpButton.AcceleratorRingActivated(playerSpeedBoost);
				}
				if (sunBossJumpButton != null)
				{
					sunBossJumpButton.AcceleratorRingActivated(playerSpeedBoost);
				}
				if (!skipPlayerAnimation)
				{
					Globals.player.playerAnimation.PlaySuperJumpBoost();
				}
			}
		}
		// Without a pivot there is no distance check, so particles start particleDelay seconds
		// after the ring appeared. SetAppearAnimState resets this timer.
		if (_appeared && !_particleEnabled && activatePivot == null)
		{
			_appearedTime += Time.deltaTime;
			if (_appearedTime >= particleDelay)
			{
				PlayParticles();
			}
		}
	}

	private void LateUpdate()
	{
		switch (_animState)
		{
		case AnimState.Idle:
			IdleAnimation();
			break;
		case AnimState.Appear:
		{
			IdleAnimation();
			// Appear hands over to Idle only once the Appear clip itself reports normalizedTime of
			// 1 or more. A crossfade still reporting another clip keeps the ring in Appear.
			AnimatorStateInfo currentAnimatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
			if (currentAnimatorStateInfo.shortNameHash == Anims.Appear && currentAnimatorStateInfo.normalizedTime >= 1f)
			{
				SetIdleAnimState();
			}
			break;
		}
		case AnimState.Boost:
		{
			IdleAnimation();
			BoostAnimation();
			AnimatorStateInfo currentAnimatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
			if (currentAnimatorStateInfo.shortNameHash == Anims.Boost && currentAnimatorStateInfo.normalizedTime >= 1f)
			{
				// Particles stop emitting when the boost clip ends, and StopEmitting lets live
				// particles finish.
				StopParticles();
				SetIdleAnimState();
			}
			break;
		}
		}
	}

	private void SetIdleAnimState()
	{
		animator.Play(Anims.Idle);
		_animState = AnimState.Idle;
	}

	private void SetHiddenAnimState()
	{
		animator.Play(Anims.Hidden);
		// Evaluates the Hidden pose immediately instead of waiting for the Animator's next update.
		animator.Update(0f);
		StopParticles();
		_appeared = false;
		_animState = AnimState.Hidden;
	}

	private void SetAppearAnimState()
	{
		// The Appear clip and its sounds play only from the Hidden clip. From any other clip just
		// the flags and timer change.
		if (animator.GetCurrentAnimatorStateInfo(0).shortNameHash == Anims.Hidden)
		{
			animator.Play(Anims.Appear);
			Audio.Play(audAppear, this);
			Audio.Play(audMistLoop, this);
		}
		_appeared = true;
		_appearedTime = 0f;
		_animState = AnimState.Appear;
	}

	private void SetBoostAnimState()
	{
		// From Idle the boost starts at once. From any other clip it blends in over 0.1 s so the
		// pose does not jump.
		if (animator.GetCurrentAnimatorStateInfo(0).shortNameHash == Anims.Idle)
		{
			animator.Play(Anims.Boost);
		}
		else
		{
			animator.CrossFadeInFixedTime(Anims.Boost, 0.1f);
		}
		_animState = AnimState.Boost;
		if (boostRumble != null)
		{
			RumbleManager.Rumble(boostRumble, base.gameObject);
		}
		Audio.Play(audBoost, this);
		Audio.Stop(audMistLoop, this);
	}

	private void IdleAnimation()
	{
		// Spin speed is in degrees per second around local Z. This is applied in every non-Hidden
		// state.
		animator.transform.localRotation *= Quaternion.Euler(0f, 0f, idleSpinSpeed * Time.deltaTime);
		Element[] elements = _elements;
		foreach (Element element in elements)
		{
			// The X and Y waves use different frequencies and phase offsets, so each element
			// traces a drifting loop instead of a straight line.
			element.position.x = Mathf.Sin(Time.time * idleMoveXYFreq + element.timeOffset + 0.25f) * idleMoveXY;
			element.position.y = Mathf.Sin(Time.time * idleMoveXYFreq * 0.7f + element.timeOffset + 0.75f) * idleMoveXY;
			element.position.z = Mathf.Sin(Time.time * idleMoveZFreq + element.timeOffset) * idleMoveZ;
			element.rotation = Quaternion.Euler(Mathf.Sin(Time.time * idleRotationFreq + element.timeOffset) * idleRotation, 0f, 0f);
			element.transform.localPosition += element.position;
			element.transform.localRotation *= element.rotation;
			Vector3 localScale = element.transform.localScale;
			localScale = new Vector3(localScale.x * element.scale.x, localScale.y * element.scale.y, localScale.z * element.scale.z);
			element.transform.localScale = localScale;
		}
	}

	private void BoostAnimation()
	{
		AnimatorStateInfo currentAnimatorStateInfo = animator.GetCurrentAnimatorStateInfo(0);
		if (currentAnimatorStateInfo.shortNameHash == Anims.Boost)
		{
			// The curve is sampled at the clip's normalized time, so its shape over 0 to 1 scales
			// both spin and particle force across the boost.
			float boostStrength = boostCurve.Evaluate(currentAnimatorStateInfo.normalizedTime);
			animator.transform.localRotation *= Quaternion.Euler(0f, 0f, boostSpeed * boostStrength * Time.deltaTime);
			for (int i = 0; i < particles.Length; i++)
			{
				ParticleSystem.ExternalForcesModule externalForces = particles[i].externalForces;
				// With a baseline of 0.2, strength 1 and multiplier 0.5, this gives max(0.2, 0.5)
				// = 0.5.
				externalForces.multiplier = Mathf.Max(_particleExternalForces[i], boostStrength * particleBoostMultiplier);
			}
		}
	}

	private void PlayParticles()
	{
		foreach (ParticleSystem particleSystem in particles)
		{
			particleSystem.Play(withChildren: false);
		}
		_particleEnabled = true;
	}

	private void StopParticles()
	{
		foreach (ParticleSystem particleSystem in particles)
		{
			particleSystem.Stop(withChildren: true, ParticleSystemStopBehavior.StopEmitting);
		}
		_particleEnabled = false;
	}

	private void OnDrawGizmos()
	{
		if (activatePivot != null)
		{
			Gizmos.color = new Color(0f, 0.75f, 0.5f);
			// Gizmos are drawn in the pivot's local space, so the pivot's scale also scales the
			// spheres.
			Gizmos.matrix = activatePivot.localToWorldMatrix;
			Gizmos.DrawWireSphere(Vector3.zero, boostActivationDistance);
			if (appearByDistance)
			{
				Gizmos.color = new Color(1f, 0.9f, 0.2f);
				Gizmos.DrawWireSphere(Vector3.zero, appearDistance);
			}
			Gizmos.matrix = Matrix4x4.identity;
		}
		// Editor-only placement: snaps the ring onto the sampled path at pathFraction.
		if (!syncToPath || path == null || !path.hasSampledPathEditor)
		{
			return;
		}
		Vector3 position = path.GetPosition(pathFraction);
		base.transform.position = position;
		// A negative lookAheadFraction leaves rotation untouched, zero faces the path tangent, and
		// a positive value faces a later point.
		if (!(lookAheadFraction < 0f))
		{
			if (lookAheadFraction <= 0f)
			{
				Vector3 direction = path.GetDirection(pathFraction);
				base.transform.forward = direction;
				return;
			}
			// The look-ahead is in hundredths of the path fraction, so pathFraction 0.3 and
			// lookAheadFraction 2 aims at fraction 0.32.
			Vector3 toLookAhead = path.GetPosition(pathFraction + lookAheadFraction / 100f) - position;
			base.transform.forward = toLookAhead.normalized;
		}
	}
}
