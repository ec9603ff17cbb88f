/*
 * Drives a shootable switch through a state machine: hidden, revealing, off, on, awaiting
 * destruction, destroyed, and a morph into a black mass that flies toward a target. Bullet impacts
 * reach OnBulletHit from one or two bullet targets, and it raises the activation events and picks
 * the next state. ChangeState resets the state timer and hands off to the Set methods, which swap
 * renderers, colliders, aura particles and animations. Update runs timed transitions and the
 * key-barrier descent, and LateUpdate moves the extra target ahead of motion and steps the morph.
 * Setup must run before any state change, and once the switch is morphing most transitions return
 * early.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

using Random = UnityEngine.Random;

namespace Gameplay
{
	public class BulletSwitch : MonoBehaviour
	{
		/// <summary>
		/// Applied at the end of Setup, after colliders and the aura renderer are cached.
		/// </summary>
		[SerializeField] private State initialState = State.SwitchedOff;
		/// <summary>
		/// When set, Update returns a SwitchedOn switch to SwitchedOff one second after it turned
		/// on.
		/// </summary>
		public bool autoUnlock;
		/// <summary>
		/// Sends a successful hit to AwaitingDestruction instead of SwitchedOn, and makes
		/// UnlockSwitch do nothing unless the switch is Inactive.
		/// </summary>
		[FormerlySerializedAs("moveDownWhenHit")] public bool destroyedOnHit;
		/// <summary>
		/// Seconds spent in AwaitingDestruction before Update moves the switch to Destroyed.
		/// </summary>
		public float destroyDelay;
		/// <summary>
		/// When set, SetSwitchedOff leaves the aura particles alone.
		/// </summary>
		public bool externalAuraControl;
		[Space]
		public KeyBarrierCluster keyBarrierClusterToMoveDownWith;
		public BulletAbilityBulletTarget bulletAbilityBulletTarget;
		public BulletAbilityBulletTarget bulletAbilityBulletTargetExtra;
		/// <summary>
		/// Per-axis factor applied to the switch's velocity in units per second, which places the
		/// extra bullet target ahead of motion in LateUpdate.
		/// </summary>
		public Vector3 colliderAheadAmount;

		[Header("Visuals")]
		public ParticleSystem auraParticles;
		public ParticleSystem cageDestroyAuraParticles;
		public Renderer shellActiveRenderer, shellInactiveRenderer;
		public Animator mainAnimator, coreAnimator;
		public Material auraActiveMaterial, auraInactiveMaterial;
		public GameObject shellDestroyLinesParent;

		[Space]
		public Animator blackMassAnimator;
		public GameObject blackMass;
		public GameObject blackMassGeo;

		[Space]
		public Transform blackMassTailHead;
		public Transform[] blackMassTailJoints;
		/// <summary>
		/// One entry per tail joint, allocated in Setup only when blackMass is assigned. Each entry
		/// holds the smoothed pose its joint is drawn toward during the morph.
		/// </summary>
		private Ghost[] _tailGhost;

		[Header("Audio")]
		public AudioSourceController audAppear, audDisappear;
		public bool isToggleRoomSwitch;

		/// <summary>
		/// Raised from OnBulletHit when a hit lands on a switch that is not on, before the state
		/// changes.
		/// </summary>
		public event BulletSwitchEvent switchActivated;
		/// <summary>
		/// Raised when a hit lands on a switch that is already SwitchedOn.
		/// </summary>
		public event BulletSwitchEvent switchActivated_alreadyActive;

		/// <summary>
		/// Starts true and is changed only by SetReveal and SetHidden.
		/// </summary>
		public bool isHidden { get; private set; } = true;

		/// <summary>
		/// World position captured in Setup. The key-barrier descent is measured from it.
		/// </summary>
		private Vector3 _startPos;
		[HideInInspector] public Renderer auraParticlesRenderer;
		
		/// <summary>
		/// Seconds since the last ChangeState. SetMorphToBlackMass and the reveal-to-on path also
		/// reset it directly.
		/// </summary>
		private float _stateTimer;
		private float _moveDownTimer;
		private bool _keyBarrierMoveDownActive;

		private bool _hasPlayedDestroyParticles;
		/// <summary>
		/// Position recorded by the previous LateUpdate, used for the morph displacement and the
		/// extra target's lead.
		/// </summary>
		private Vector3 previousPos;

		// Black Mass
		[Header("Black Mass (for Sun Lift)")]
		public float blackMassTransitionDuration = 3f;
		/// <summary>
		/// Added to the target movement's speedMultiplier each second while morphing.
		/// </summary>
		public float orbitAcceleration = 5f;
		public AnimationCurve blackMassScaleCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
		[Space] public float tailFollowSpeed = 10f;
		public float tailTurnSpeed = 5f;
		/// <summary>
		/// Stretch, in units, at which a tail joint narrows fully to its tailCurve width.
		/// </summary>
		public float tailScaleDistance = 5f;
		public AnimationCurve tailCurve = AnimationCurve.Linear(0.2f, 1f, 1f, 0.2f);

		/// <summary>
		/// Displacement per frame measured in Update, not a velocity per second. It aims the tail
		/// head.
		/// </summary>
		private Vector3 _morphVelocity;
		private float _morphTimer;
		private bool _morphTailFollow;
		private Transform _morphFollowTarget;
		/// <summary>
		/// Zero means not measured yet. The first morph frame past the hide time records the
		/// distance to the target.
		/// </summary>
		private float _morphInitialDistanceToTarget;
		private SunLiftTargetMovement _targetMovement;

		public bool rotationLocked = true;
		private bool _isRevealed;

		/// <summary>
		/// Makes Setup run only once, whether it is called from Start or earlier by another
		/// component.
		/// </summary>
		private bool setupComplete;

		/// <summary>
		/// Set by Reveal. Decides whether a finished reveal lands in SwitchedOn or SwitchedOff.
		/// </summary>
		private bool _revealToSwitchedOn;

		/// <summary>
		/// Full-path hashes compared against AnimatorStateInfo.fullPathHash, so the layer prefix
		/// must match the controller.
		/// </summary>
		private static class Anims
		{
			public static readonly int Idle              = Animator.StringToHash("Base Layer.Idle");
			public static readonly int Return            = Animator.StringToHash("Base Layer.Return");
			public static readonly int Impact            = Animator.StringToHash("Base Layer.Impact");
			public static readonly int Destroy           = Animator.StringToHash("Base Layer.Destroy");
			public static readonly int Reveal            = Animator.StringToHash("Base Layer.Reveal");
			public static readonly int RevealReverse     = Animator.StringToHash("Base Layer.RevealReverse");
			public static readonly int MorphToBlackMass     = Animator.StringToHash("Base Layer.MorphToBlackMass");
		}

		public delegate void BulletSwitchEvent();

		/// <summary>
		/// Smoothed pose of one tail joint. localOffset is the joint's rest offset from its parent,
		/// and distance is its rest gap to the previous joint.
		/// </summary>
		private struct Ghost
		{
			public Vector3 position;
			public Quaternion rotation;
			public Vector3 localOffset;
			public float distance;
		}

		/// <summary>
		/// Values are explicit because Unity serializes enum fields such as initialState as
		/// integers.
		/// </summary>
		public enum State
		{
			Hidden = 0,
			Inactive = 1,
			SwitchedOff = 2,
			SwitchedOn = 3,
			Reveal = 4,
			Hiding = 5,
			AwaitingDestruction = 6,
			Destroyed = 7,
			MorphToBlackMass = 8,
		}

		private State _state;

		private Collider myCollider, myColliderExtra;

		private void Start()
		{
			Setup();
		}

		/// <summary>
		/// Can be called before Start. If no bullet target is assigned it falls back to one on this
		/// object, then caches the collider of each target and subscribes OnBulletHit to its
		/// impacts.
		/// </summary>
		public void Setup()
		{
			if (setupComplete)
				return;
			setupComplete = true;
			_startPos = transform.position;

			if (!bulletAbilityBulletTarget)
			{
				TryGetComponent(out bulletAbilityBulletTarget);
			}

			myCollider = bulletAbilityBulletTarget.GetComponent<Collider>();
			if (bulletAbilityBulletTargetExtra) myColliderExtra = bulletAbilityBulletTargetExtra.GetComponent<Collider>();

			bulletAbilityBulletTarget.OnBulletImpact += OnBulletHit;
			if (bulletAbilityBulletTargetExtra) bulletAbilityBulletTargetExtra.OnBulletImpact += OnBulletHit;

			if (keyBarrierClusterToMoveDownWith)
			{
				keyBarrierClusterToMoveDownWith.moveDownStartedEvent += KeyBarrierMoveDownStarted;
			}

			auraParticlesRenderer = auraParticles.GetComponent<ParticleSystemRenderer>();

			// add Annotation for shellDestroyLinesParent
			if (Application.isEditor)
			{
				var annotation = shellDestroyLinesParent.AddComponent<Annotation>();
				annotation.type = Annotation.Type.Yellow;
			}

			shellDestroyLinesParent.SetActive(false);
			// Keeps these animators in their current state when their objects are disabled and
			// re-enabled, as SetReveal does to the core.
			mainAnimator.keepAnimatorStateOnDisable = true;
			coreAnimator.keepAnimatorStateOnDisable = true;

			if (blackMassAnimator)
			{
				blackMassAnimator.keepAnimatorStateOnDisable = true;
			}

			if (blackMass != null)
			{
				blackMass.SetActive(false);
				_tailGhost = new Ghost[blackMassTailJoints.Length];
			}

			// Runs last so the Set methods find the colliders and the aura renderer already
			// cached.
			ChangeState(initialState);
		}

		private void KeyBarrierMoveDownStarted()
		{
			// From then on Update lowers the switch and OnBulletHit ignores hits.
			_keyBarrierMoveDownActive = true;
		}

		public bool IsSwitchOn() => _state == State.SwitchedOn;
		public bool IsSwitchDestroyed() => _state == State.Destroyed;

		public void UnlockSwitch()
		{
			// A destroy-on-hit switch can only be unlocked from Inactive. A switch without
			// destroyedOnHit goes to SwitchedOff from any state.
			if (_state != State.Inactive && destroyedOnHit)
				return;

			ChangeState(State.SwitchedOff);
		}

		/// <summary>
		/// MorphToBlackMass has no case here, so that state is entered only through
		/// SetMorphToBlackMass.
		/// </summary>
		private void ChangeState(State newState)
		{
			_stateTimer = 0;
			switch (newState)
			{
				case State.Inactive:
					SetInactive();
					break;
				case State.SwitchedOff:
					SetSwitchedOff();
					break;
				case State.SwitchedOn:
				case State.AwaitingDestruction:
					SetSwitchedOn(newState);
					break;
				case State.Reveal:
					SetReveal();
					break;
				case State.Hiding:
					SetHiding();
					break;
				case State.Hidden:
					SetHidden();
					break;
				case State.Destroyed:
					SetDestroyed();
					break;
			}

			// Restores unit scale for these four states.
			if (newState is State.Inactive or State.SwitchedOff or State.SwitchedOn or State.Reveal)
				transform.localScale = Vector3.one;
		}

		private void SetInactive()
		{
			// Every Set method except SetHidden returns early while morphing, so other transitions
			// cannot interrupt the morph.
			if (_state == State.MorphToBlackMass)
				return;
			
			_state = State.Inactive;
		}

		private void SetSwitchedOff()
		{
			// Overriden by MorphFX
			if (_state == State.MorphToBlackMass)
				return;

			shellInactiveRenderer.enabled = true;
			shellActiveRenderer.enabled = false;
			if (!externalAuraControl)
				SetAuraOn(auraInactiveMaterial, 1.0f);

			coreAnimator.gameObject.SetActive(true);
			shellDestroyLinesParent.SetActive(false);
			// Coming from Inactive, as an unlock does, the shell keeps its pose. From any other
			// state it plays Return.
			if (_state != State.Inactive)
				mainAnimator.Play(Anims.Return);
			_isRevealed = true;
			myCollider.enabled = true;
			if (myColliderExtra) myColliderExtra.enabled = true;

			_state = State.SwitchedOff;
		}

		private void SetReveal()
		{
			// Overriden by MorphFX
			if (_state == State.MorphToBlackMass)
				return;
			
			AnimatorStateInfo currentState = mainAnimator.GetCurrentAnimatorStateInfo(0);
			// Reversing mid-hide: if RevealReverse is at 0.3, Reveal starts at 0.7 so the shell
			// carries on from the same pose.
			if (currentState.fullPathHash == Anims.RevealReverse)
				mainAnimator.Play(Anims.Reveal, 0, 1f - Mathf.Clamp01(currentState.normalizedTime));
			else
				mainAnimator.Play(Anims.Reveal, 0, 0f);
			
			shellDestroyLinesParent.SetActive(true);
			shellInactiveRenderer.enabled = true;
			coreAnimator.gameObject.SetActive(false);
			if (blackMass != null) blackMass.SetActive(false);
			if (blackMassGeo != null) blackMassGeo.SetActive(false);
			isHidden = false;

			// A reveal straight to on shows the active shell and aura material now.
			// UpdateRevealAndHide finishes it with SetSwitchedOn and no impact animation.
			if (_revealToSwitchedOn)
			{
				var main = auraParticles.main;
				main.simulationSpeed = 1.25f;
				shellActiveRenderer.enabled = true;
				auraParticlesRenderer.material = auraActiveMaterial;
				shellInactiveRenderer.enabled = false;
			}
			else
			{
				shellActiveRenderer.enabled = false;
			}

			if (audAppear) Audio.Play(audAppear, this);

			_state = State.Reveal;
		}

		private void SetHiding()
		{
			// Overriden by MorphFX
			if (_state == State.MorphToBlackMass)
				return;

			AnimatorStateInfo currentState = mainAnimator.GetCurrentAnimatorStateInfo(0);
			// Mirrors SetReveal: a reveal at 0.8 turns into a hide starting at 0.2.
			if (currentState.fullPathHash == Anims.Reveal)
				mainAnimator.Play(Anims.RevealReverse, 0, 1f - currentState.normalizedTime);
			else
				mainAnimator.Play(Anims.RevealReverse, 0, 0f);
			shellDestroyLinesParent.SetActive(true);

			_state = State.Hiding;
		}

		private void SetHidden()
		{
			myCollider.enabled = false;
			if (myColliderExtra) myColliderExtra.enabled = false;
			shellActiveRenderer.enabled = false;
			shellInactiveRenderer.enabled = false;
			shellDestroyLinesParent.SetActive(false);
			// StopEmittingAndClear removes live particles at once, unlike the StopEmitting used
			// elsewhere.
			auraParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
			auraParticles.gameObject.SetActive(false);
			if (blackMass != null) blackMass.SetActive(false);
			if (blackMassGeo != null) blackMassGeo.SetActive(false);
			isHidden = true;

			_state = State.Hidden;
		}

		/// <summary>
		/// Serves both SwitchedOn and AwaitingDestruction. playImpact is false only when a reveal
		/// lands directly in SwitchedOn.
		/// </summary>
		private void SetSwitchedOn(State newState, bool playImpact = true)
		{
			if (_state == State.MorphToBlackMass)
				return;

			shellInactiveRenderer.enabled = false;
			shellActiveRenderer.enabled = true;
			SetAuraOn(auraActiveMaterial, 1.25f);

			coreAnimator.gameObject.SetActive(true);
			shellDestroyLinesParent.SetActive(false);
			if (playImpact)
				mainAnimator.Play(Anims.Impact);
			else
				mainAnimator.Play(Anims.Idle);
			_isRevealed = true;
			myCollider.enabled = true;
			if (myColliderExtra) myColliderExtra.enabled = true;

			_state = newState;
		}

		private void SetDestroyed()
		{
			if (_state == State.MorphToBlackMass)
				return;

			shellDestroyLinesParent.SetActive(true);
			shellActiveRenderer.enabled = false;
			// Both animators restart the destroy clip from time 0.
			mainAnimator.Play(Anims.Destroy, 0, 0f);
			coreAnimator.Play(Anims.Destroy, 0, 0f);
			myCollider.enabled = false;
			if (myColliderExtra) myColliderExtra.enabled = false;
			var main = auraParticles.main;
			// Update stops the aura emitting half a second later.
			main.simulationSpeed = 2.25f;

			if (audDisappear) Audio.PlayAtPos(audDisappear, transform.position, this);

			_state = State.Destroyed;
		}

		/// <summary>
		/// Returns without effect if any black mass reference is missing. Otherwise it stores the
		/// target and its movement, shows the black mass and crossfades both animators into the
		/// morph.
		/// </summary>
		public void SetMorphToBlackMass(Transform followTarget, SunLiftTargetMovement targetMovement)
		{
			if (blackMassAnimator == null || blackMass == null || blackMassGeo == null)
				return;

			_morphFollowTarget = followTarget;
			_targetMovement = targetMovement;

			_targetMovement.SetRotationTransform(_morphFollowTarget);

			blackMass.SetActive(true);
			
			UpdateBlackMassTransform();
			mainAnimator.CrossFadeInFixedTime(Anims.MorphToBlackMass, 0.1f);
			// Update(0) applies the crossfade immediately, so the animator reports the new state
			// this frame.
			mainAnimator.Update(0);
			blackMassAnimator.CrossFadeInFixedTime(Anims.MorphToBlackMass, 0.1f);
			blackMassAnimator.Update(0);

			auraParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
			cageDestroyAuraParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);

			// Joint 0 is at full scale only while the rest offsets and gaps are measured, then it
			// collapses to zero.
			blackMassTailJoints[0].localScale = Vector3.one;
			for (int i = 0; i < _tailGhost.Length; i++)
			{
				_tailGhost[i].localOffset = blackMassTailJoints[i].localPosition;
				_tailGhost[i].position = blackMassTailJoints[i].position;
				if (i > 0)
					_tailGhost[i].distance = Vector3.Distance(_tailGhost[i].position, _tailGhost[i - 1].position);
			}
			blackMassTailJoints[0].localScale = Vector3.zero;

			// The morph timers and tail follow restart each time the morph begins.
			_stateTimer = 0f;
			_morphTimer = 0;
			_morphTailFollow = false;
			_morphInitialDistanceToTarget = 0;
			_state = State.MorphToBlackMass;
		}

		/// <summary>
		/// Copies the main animator's local transform onto the black mass so the two stay aligned.
		/// </summary>
		private void UpdateBlackMassTransform()
		{
			var bm = blackMass.transform;
			var m = mainAnimator.transform;
			bm.localPosition = m.localPosition;
			bm.localRotation = m.localRotation;
			bm.localScale = m.localScale;
		}

		private void Update()
		{
			_stateTimer += Time.deltaTime;

			switch (_state)
			{
				case State.Reveal:
				case State.Hiding:
					UpdateRevealAndHide();
					break;
				case State.SwitchedOn when autoUnlock && _stateTimer >= 1.0f:
					UnlockSwitch();
					break;
				case State.AwaitingDestruction when _stateTimer >= destroyDelay:
					ChangeState(State.Destroyed);
					break;
				case State.Destroyed:
				{
					// Half a second into Destroyed the aura stops emitting. playOnAwake is cleared
					// so that re-enabling the aura does not restart it.
					if (auraParticles.isPlaying && _stateTimer >= 0.5f)
					{
						var main = auraParticles.main;
						main.playOnAwake = false;
						auraParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
					}

					// At 0.75 seconds the cage destroy particles play once.
					if (!_hasPlayedDestroyParticles && _stateTimer >= 0.75f)
					{
						cageDestroyAuraParticles.Play();
						_hasPlayedDestroyParticles = true;
					}
					break;
				}
				case State.MorphToBlackMass:
					// previousPos still holds the last LateUpdate's position here, so this is the
					// previous frame's displacement.
					_morphVelocity = transform.position - previousPos;
					break;
				case State.Hidden:
					break;
				case State.Inactive:
					break;
				case State.SwitchedOff:
					break;
			}

			if (_keyBarrierMoveDownActive)
			{
				_moveDownTimer += Time.deltaTime;
				// SmoothStep eases a four-second descent of two units. At two seconds t is 0.5 and
				// the switch sits one unit below its start, and after four seconds it stays two
				// units down.
				var t = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0f, 4f, _moveDownTimer));
				var newPos = _startPos + Vector3.down * 2f * t;
				transform.position = newPos;
			}

			// The switch faces world forward every frame except while Inactive.
			if (rotationLocked && _state != State.Inactive)
				transform.forward = Vector3.forward;
		}

		/// <summary>
		/// Runs from LateUpdate while morphing. Shell and core hide at frame 27 of the morph clip,
		/// then the switch closes on the follow target with its tail trailing, until it shrinks
		/// away.
		/// </summary>
		private void UpdateMorphToBlackMass()
		{
			UpdateBlackMassTransform();

			float nextMorphTimer = _morphTimer + Time.deltaTime;
			AnimatorStateInfo morphState = mainAnimator.GetCurrentAnimatorStateInfo(0);

			var morphStateTimeHash = morphState.fullPathHash;
			var morphStateTime = morphState.normalizedTime * morphState.length;

			var morphClips = mainAnimator.GetCurrentAnimatorClipInfo(0);
			// Falls back to 30 frames per second when no clip is playing. At 30 the hide time is
			// 27 / 30 = 0.9 seconds.
			float morphFrameRate = morphClips.Length > 0 ? morphClips[0].clip.frameRate : 30;
			float morphAnimFrame = 27;
			float morphHideTime = morphAnimFrame / morphFrameRate;

			if (morphStateTimeHash == Anims.MorphToBlackMass)
			{
				// frameDelta converts between this timer and clip time. The test passes only on
				// the frame where clip time moves from below the hide time to at or above it.
				float frameDelta = nextMorphTimer - morphStateTime;
				if (nextMorphTimer - frameDelta >= morphHideTime && _morphTimer - frameDelta < morphHideTime)
				{
					shellActiveRenderer.enabled = false;
					shellInactiveRenderer.enabled = false;
					shellDestroyLinesParent.SetActive(false);
					coreAnimator.gameObject.SetActive(false);
					for (int i = 0; i < _tailGhost.Length; i++)
					{
						_tailGhost[i].position = blackMassTailJoints[i].position;
						_tailGhost[i].rotation = blackMassTailJoints[i].rotation;
					}

					blackMassGeo.SetActive(false);
					_morphTailFollow = true;
				}
			}

			// The target keeps speeding up, and the tail follow rates below scale with it.
			_targetMovement.speedMultiplier += Time.deltaTime * orbitAcceleration;
			if (!_morphVelocity.Equals(Vector3.zero))
			{
				blackMassTailHead.rotation = Quaternion.LookRotation(_morphVelocity.normalized);
			}

			if (nextMorphTimer > morphHideTime)
			{
				if (_morphInitialDistanceToTarget == 0)
				{
					_morphInitialDistanceToTarget = Vector3.Distance(transform.position, _morphFollowTarget.position);
				}

				Vector3 targetPos = _morphFollowTarget.transform.position;
				// startPos lies along the current direction at the first measured distance, and t
				// = (timer / duration)^2. With a duration of 3 and a timer of 1.5, t is 0.25.
				// Vector3.Lerp clamps t, so past the duration the switch sits on the target.
				Vector3 startPos = targetPos + (Vector3.Normalize(transform.position - targetPos) * _morphInitialDistanceToTarget);
				transform.position = Vector3.Lerp(startPos, targetPos, Mathf.Pow(nextMorphTimer / blackMassTransitionDuration, 2));
			}

			// Scale follows the curve over the transition, but the tail branch below overrides it
			// once tail follow starts.
			transform.localScale = Vector3.one * blackMassScaleCurve.Evaluate(nextMorphTimer / blackMassTransitionDuration);

			if (_morphTailFollow)
			{
				Vector3 targetPos = _morphFollowTarget.position;
				// Scale falls with distance to the target: 1 unit gives 0.4, and 0.2 units or less
				// gives 0.
				float scale = Mathf.Clamp01(Vector3.Distance(transform.position, targetPos) / 2f - 0.1f);
				transform.localScale = new Vector3(scale, scale, scale);

				for (int i = 0; i < _tailGhost.Length; i++)
				{
					if (i > 0)
					{
						// Each later joint chases its predecessor's smoothed position plus its own
						// rest offset, rotated by the predecessor's transform.
						var followTarget = new Ghost
						{
							position = _tailGhost[i - 1].position + blackMassTailJoints[i - 1].TransformDirection(_tailGhost[i].localOffset),
							rotation = _tailGhost[i - 1].rotation,
						};
						_tailGhost[i].position = Vector3.Lerp(_tailGhost[i].position, followTarget.position,
							tailFollowSpeed * _targetMovement.speedMultiplier * Time.deltaTime);
						_tailGhost[i].rotation = Quaternion.Slerp(_tailGhost[i].rotation, followTarget.rotation,
							tailTurnSpeed * _targetMovement.speedMultiplier * Time.deltaTime);
						blackMassTailJoints[i].position = _tailGhost[i].position;
						// Scaling the local position pulls the tail in as the switch shrinks.
						blackMassTailJoints[i].localPosition *= scale;
						blackMassTailJoints[i].rotation = _tailGhost[i].rotation;

						// Stretch beyond the rest gap narrows the joint toward tailCurve at its
						// index. Mathf.Lerp clamps t, so no stretch keeps width 1, and a stretch
						// of 2.5 with tailScaleDistance 5 lands halfway.
						float currentDistance = Vector3.Distance(_tailGhost[i].position, _tailGhost[i - 1].position) - _tailGhost[i].distance;
						float tailScale = Mathf.Lerp(1.0f, tailCurve.Evaluate(i), currentDistance / tailScaleDistance);
						blackMassTailJoints[i].localScale = new Vector3(tailScale, tailScale, 1);
					}
					else
					{
						// Joint 0 copies its animated transform and anchors the chain.
						_tailGhost[i].position = blackMassTailJoints[i].position;
						_tailGhost[i].rotation = blackMassTailJoints[i].rotation;
					}
				}

				// Once the switch has shrunk to nothing it hides and disables its GameObject.
				if (scale < 0.001f)
				{
					SetHidden();
					gameObject.SetActive(false);
				}
			}
			
			_morphTimer = nextMorphTimer;
		}

		/// <summary>
		/// Runs after Update, so Update's displacement reads the position stored here on the
		/// previous frame.
		/// </summary>
		private void LateUpdate()
		{
			var current = transform.position;

			if (bulletAbilityBulletTargetExtra)
			{
				var vel = Vector3.zero;
				// Skipped when deltaTime is zero to avoid dividing by it, which leaves the target
				// on the switch.
				if (Time.deltaTime > 0.0f)
				{
					vel = (current - previousPos) / Time.deltaTime;
					// With a velocity of (10, 0, 0) and colliderAheadAmount (0.1, 0, 0), the
					// target leads by one unit on x.
					vel.Scale(colliderAheadAmount);
				}
				bulletAbilityBulletTargetExtra.transform.position = current + vel;
			}
			
			if (_state == State.MorphToBlackMass)
			{
				UpdateMorphToBlackMass();
			}
			
			previousPos = current;
		}

		/// <summary>
		/// Cloak preparation and the bullet's impact audio run for every hit, before any state
		/// check.
		/// </summary>
		public void OnBulletHit(Bullet bullet)
		{
			if (isToggleRoomSwitch && AudioGlobals.instance != null)
			{
				AudioGlobals.instance.globalCloak.PrepareForToggleRoomSwitchHit();
			}

			if (bullet) bullet.OnAudioImpact(_state, destroyedOnHit);

			// Without autoUnlock, a hit on a switch that is already on only raises the
			// already-active event.
			if (_state == State.SwitchedOn && autoUnlock == false)
			{
				switchActivated_alreadyActive?.Invoke();
				return;
			}
			
			if (_state is State.Hidden or State.Destroyed)
			{
				return;
			}

			if (_keyBarrierMoveDownActive)
				return;

			if (_state != State.SwitchedOn)
			{
				switchActivated?.Invoke();

				// A hit during AwaitingDestruction raises switchActivated again but changes
				// nothing else.
				if (_state != State.AwaitingDestruction)
				{
					if (destroyedOnHit)
					{
						ChangeState(State.AwaitingDestruction);
						return;
					}
				
					ChangeState(State.SwitchedOn);
					return;
				}
			}
			else
			{
				switchActivated_alreadyActive?.Invoke();
			}
		}

		/// <summary>
		/// Starts the destroy delay from any state except the morph, without needing a hit.
		/// </summary>
		public void StartDestroy()
		{
			ChangeState(State.AwaitingDestruction);
		}

		/// <summary>
		/// While Reveal or Hiding, reads reveal progress from the animator to toggle colliders,
		/// aura and core, and ends the transition at either end.
		/// </summary>
		private void UpdateRevealAndHide()
		{
			AnimatorStateInfo currentState = mainAnimator.GetCurrentAnimatorStateInfo(0);

			bool doingReveal = currentState.fullPathHash == Anims.Reveal;
			bool doingHide = currentState.fullPathHash == Anims.RevealReverse;

			if (doingReveal || doingHide)
			{
				float revealNormTime = Mathf.Clamp01(currentState.normalizedTime);
				// Progress runs from 0 to 1 for both clips, with the hide measured backward.
				float relevantReveal = (doingReveal ? revealNormTime : 1f - revealNormTime);
			
				// The collider turns on earlier in the reveal than the aura and core.
				bool colliderShouldBeOn = relevantReveal >= 0.45454545454545453f;
				myCollider.enabled = colliderShouldBeOn;
				if (myColliderExtra) myColliderExtra.enabled = colliderShouldBeOn;

				bool auraShouldBeOn = relevantReveal >= 0.56818181818181823f;
				if (auraParticles.gameObject.activeSelf != auraShouldBeOn)
				{
					auraParticles.gameObject.SetActive(auraShouldBeOn);
					if (auraShouldBeOn)
					{
						var main = auraParticles.main;
						main.playOnAwake = true;
						auraParticles.Play(true);
					}
					else
					{
						auraParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
					}
				}

				bool coreShouldBeOn = relevantReveal >= 0.56818181818181823f;
				if (coreAnimator.gameObject.activeSelf != coreShouldBeOn)
				{
					coreAnimator.gameObject.SetActive(coreShouldBeOn);
				}
			
				if (_state == State.Reveal && relevantReveal >= 1)
				{
					_isRevealed = true;
					shellDestroyLinesParent.SetActive(false);
					mainAnimator.Play(Anims.Idle, 0, 0f);

					if (_revealToSwitchedOn)
					{
						// SetSwitchedOn bypasses ChangeState, so the timer is reset here for
						// autoUnlock.
						_stateTimer = 0;
						SetSwitchedOn(State.SwitchedOn, false);
					}
					else
					{
						ChangeState(State.SwitchedOff);
					}

					_revealToSwitchedOn = false;
				}
				else
				{
					_isRevealed = false;
				}

				if (_state == State.Hiding && relevantReveal <= 0)
				{
					ChangeState(State.Hidden);
				}
			}
		}
		
		/// <summary>
		/// playOnAwake lets the aura restart when a reveal reactivates its object.
		/// </summary>
		public void SetAuraOn(Material nextAuraMaterial, float simulationSpeed)
		{
			auraParticles.gameObject.SetActive(true);
			auraParticlesRenderer.material = nextAuraMaterial;
			auraParticles.Play(true);
			var main = auraParticles.main;
			main.playOnAwake = true;
			main.simulationSpeed = simulationSpeed;
		}

		public void TurnOff()
		{
			if (IsSwitchOn())
				ChangeState(State.SwitchedOff);
		}

		public void Reveal(bool toSwitchedOn = false)
		{
			if (_state == State.MorphToBlackMass)
				return;

			// Ignored when the switch is already visible or revealing. Otherwise the colliders are
			// enabled now, and UpdateRevealAndHide then sets them from progress on each frame.
			if (_state is (State.SwitchedOff or State.SwitchedOn or State.Reveal) or State.MorphToBlackMass)
				return;
			
			_revealToSwitchedOn = toSwitchedOn;
			if (_state != State.Reveal)
			{
				ChangeState(State.Reveal);
			}
			
			myCollider.enabled = true;
			if (myColliderExtra) myColliderExtra.enabled = true;
		}

		public void Hide()
		{
			if (_state == State.MorphToBlackMass)
				return;
			
			// A hide already under way or finished is left alone.
			if (_state is not (State.Hiding or State.Hidden))
				ChangeState(State.Hiding);
		}

		public State GetState() => _state;
	}
}
