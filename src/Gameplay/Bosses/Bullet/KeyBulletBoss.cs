/*
 * Animates one flying key of a boss fight by polling flags each frame: blink and speak effects run
 * first, then the active movement phases (flying to a circle slot, orbiting it, docking into a key
 * receiver), then the legs are placed relative to the camera and the real velocity is measured for
 * the animator. Other code drives the sequence through the public Start and Stop methods and reads
 * hasMovedToActivationPlatform and hasMovedToKeyReceiver to learn when a phase ended. Circle
 * angle, radius, speed and key count live in keyBulletBossData, which several keys share.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;

namespace Gameplay.Bosses.Bullet {
	public class KeyBulletBoss : MonoBehaviour {
		/// <summary>
		/// Shared circle state: keysInCircle hands out slots, and circleAngle and circleRadius
		/// place them. FormerlySerializedAs keeps values saved under the old field name.
		/// </summary>
		[FormerlySerializedAs("keyBulletBossHandler")]
		[SerializeField] private KeyBulletBossData keyBulletBossData;

		[SerializeField] private Animator animator;
		[Serializable]
		private class Leg {
			private static readonly Quaternion lookRotation = Quaternion.Euler(60, 0, 180);

			public Renderer quad;
			public Transform target;

			public void LookAt(Transform camera) {
				if (!quad.isVisible) {
					return;
				}

				Vector3 targetPos = target.transform.position;
				Vector3 facingDir = Vector3.Normalize(camera.position - targetPos);

				Transform quadTransform = quad.transform;

				quadTransform.position = targetPos + facingDir * 0.25f;
				quadTransform.rotation = lookRotation;
			}
		}

		[SerializeField] private Leg[] legs;

		[Space]

		public AudioSourceController audKeyInPlace;
		private bool hasKeyInPlaceAudPlayed;

		[Space]

		[SerializeField] private Renderer bodyRenderer;

		[SerializeField] private Material bodyDarkMaterial;

		/// <summary>
		/// Per-instance clone of the body material, made by VerifyMaterials and freed in OnDestroy,
		/// so recoloring does not touch the shared asset.
		/// </summary>
		private Material _bodyDefaultMaterial;

		private bool _initializedMaterials;

		private static class Anims {
			public static readonly int Alert              = Animator.StringToHash("Alert");
			public static readonly int AmberBreak         = Animator.StringToHash("AmberBreak");
			public static readonly int IdleFlyBlendTree   = Animator.StringToHash("IdleFlyBlendTree");
		}

		private static class AnimProps {
			public static readonly int _foldAntennaeIn = Animator.StringToHash("_foldAntennaeIn");
			public static readonly int _rotFrac        = Animator.StringToHash("_rotFrac");
		}

		private static class MatProps {
			public static readonly int BaseColor     = Shader.PropertyToID("_BaseColor");
			public static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");
		}

		private const float MaxVelocity = 10.0f;

		/// <summary>
		/// Also sets the braking speed sqrt(2·Acceleration·distance), the speed from which the key
		/// can stop right at its target.
		/// </summary>
		private const float Acceleration = 15.0f;

		private Transform _transform;

		private Vector3 _previousPosition;

		/// <summary>
		/// Measured from the real position change, whatever moved the key; _velocity is the one the
		/// flying phases integrate.
		/// </summary>
		private Vector3 _readVelocity;

		private Vector3 _velocity;

		// Blink
		private bool  _isBlinking;
		private float _nextBlinkTime;

		private const float BlinkDuration = 0.5f;

		// Speak
		private bool  _isSpeaking;
		private bool  _isSpeakingAnimated;
		private float _nextSpeakTime;
		private float _endSpeakTime;

		// Move to Activation Platform
		public  bool hasMovedToActivationPlatform { get; private set; }
		private bool _isMovingToActivationPlatform;

		// Move to Key Receiver
		public  BossBulletWakeUpTarget.KeyReceiver keyReceiver       { get; private set; }
		public  bool                               hasMovedToKeyReceiver { get; private set; }
		private bool                               _isMovingToKeyReceiver;
		private bool                               _hasMovedInFrontOfKeyReceiver;

		/// <summary>
		/// Seconds since reaching the spot in front of the keyhole: rotate until 1 s, slide and
		/// shrink from 1 to 1.5 s, then 1.4 s of light blinking.
		/// </summary>
		private float _moveToKeyTime;

		private Vector3 _initialScale;
		private Vector3 _finalScale = new(0.37f, 0.37f, 0.37f);

		private bool  _isKeyLightActive;
		private float _keyLightTimer;

		// Move In Circle
		private const float CircleSpeed      = 3.0f;
		/// <summary>
		/// MoveInCircle also uses this value as the 4-second blend from free flight onto the slot.
		/// </summary>
		private const float CircleSpeedSmall = 4.0f;
		private const float CircleTurnSpeed  = 360.0f; // Degrees per second
		private const float CircleSmallRadius = 1.0f;

		private bool  _isMovingInCircle;
		private int   _circleIndex;
		private float _circleUpDownFrequency = 1.0f;

		private float   _moveInCircleTime;
		private float   _moveInCircleY;
		private Vector3 _circleCenter;
		private Vector3 _circleGhostPosition;

		private readonly System.Random _rand = new System.Random();

		private AudioBulletBossKeys audioKeys;

		private void Awake() {
			_transform = transform;

			SceneActivator.SleepUntilScenesLoaded(this);
		}

		private void Start() {
			VerifyMaterials();

			_initialScale = _transform.localScale;
		}

		/// <summary>
		/// Movement runs before OrientToCamera so the legs follow this frame's position, and
		/// UpdateVelocity comes last to measure the whole frame's movement.
		/// </summary>
		private void Update() {
			Blink();
			Speak();

			MoveToActivationPlatform();
			MoveInCircle();
			MoveToKeyReceiver();

			OrientToCamera();
			UpdateVelocity();
		}

		private void OnDestroy() {
			keyBulletBossData.keysInCircle--;
			if (_bodyDefaultMaterial != null) {
				Destroy(_bodyDefaultMaterial);
			}
		}

		/// <summary>
		/// Clones the shared material so SetColor does not change the asset. If the renderer or its
		/// material is missing, the flag is still set and _bodyDefaultMaterial stays null.
		/// </summary>
		private void VerifyMaterials() {
			if (_initializedMaterials) {
				return;
			}

			if (bodyRenderer != null && bodyRenderer.sharedMaterial != null) {
				_bodyDefaultMaterial = new Material(bodyRenderer.sharedMaterial);
				bodyRenderer.sharedMaterial = _bodyDefaultMaterial;
			}

			_initializedMaterials = true;
		}

		/// <summary>
		/// Every 0.5 s swaps the body material and flips each leg. StartBlink leaves the legs on
		/// with the default material, so both toggle in step: dark with legs hidden, then back.
		/// </summary>
		private void Blink() {
			if (!_isBlinking) {
				return;
			}

			if (Time.time < _nextBlinkTime) {
				return;
			}

			VerifyMaterials();

			bodyRenderer.sharedMaterial = bodyRenderer.sharedMaterial == _bodyDefaultMaterial
				? bodyDarkMaterial
				: _bodyDefaultMaterial;

			foreach (Leg leg in legs) {
				leg.quad.enabled = !leg.quad.enabled;
			}

			_nextBlinkTime = Time.time + BlinkDuration;
		}

		/// <summary>
		/// Once Time.time reaches _nextSpeakTime the Alert animation plays and each leg has a 2%
		/// chance per frame to flip. A burst ending at 10 s schedules the next to start between 11
		/// and 13 s and last 0.5 to 2 s. Both times start at zero, so the first call opens and
		/// closes a burst in the same frame.
		/// </summary>
		private void Speak() {
			if (!_isSpeaking) {
				return;
			}

			if (Time.time < _nextSpeakTime) {
				return;
			}

			foreach (Leg leg in legs) {
				if (_rand.NextDouble() < 0.02f) {
					leg.quad.enabled = !leg.quad.enabled;
				}
			}

			VerifyMaterials();

			if (!_isSpeakingAnimated) {
				bodyRenderer.sharedMaterial = _bodyDefaultMaterial;
				animator.CrossFadeInFixedTime(Anims.Alert, 0.2f);
				_isSpeakingAnimated = true;
			}

			if (Time.time > _endSpeakTime) {
				_nextSpeakTime = Time.time + UnityEngine.Random.Range(1f, 3f);
				_endSpeakTime = _nextSpeakTime + UnityEngine.Random.Range(0.5f, 2);

				bodyRenderer.sharedMaterial = bodyDarkMaterial;
				animator.CrossFadeInFixedTime(Anims.IdleFlyBlendTree, 0.2f);
				_isSpeakingAnimated = false;

				foreach (Leg leg in legs) {
					leg.quad.enabled = false;
				}
			}
		}

		/// <summary>
		/// Velocity turns toward the slot at Acceleration, capped by MaxVelocity and by the braking
		/// speed: 0.3 units away gives sqrt(2·15·0.3) = 3 units per second. The phase ends within
		/// twice circleRadius of the slot; orbiting waits for StartMoveInCircle.
		/// </summary>
		private void MoveToActivationPlatform() {
			if (!_isMovingToActivationPlatform) {
				return;
			}

			Vector3 position = _transform.position;
			Vector3 circleTarget = GetCircleTarget();

			float distance = Vector3.Distance(position, circleTarget);
			float deceleratingSpeed = Mathf.Sqrt(2 * Acceleration * distance);
			Vector3 direction = Vector3.Normalize(circleTarget - position);
			float sqrDirSpeed = direction.sqrMagnitude;

			_velocity = Vector3.MoveTowards(_velocity, direction * MaxVelocity, Acceleration * Time.deltaTime);
			_velocity = Vector3.ClampMagnitude(_velocity, Mathf.Min(deceleratingSpeed, MaxVelocity));

			position += _velocity * Time.deltaTime;
			_transform.position = position;

			float angle = CircleTurnSpeed * Time.deltaTime;
			_transform.rotation = Quaternion.RotateTowards(
				_transform.rotation, Quaternion.LookRotation(new Vector3(direction.x, 0, direction.z)), angle);

			if (distance < keyBulletBossData.circleRadius * 2.0f) {
				hasMovedToActivationPlatform = true;
				_isMovingToActivationPlatform = false;
			}
		}

		/// <summary>
		/// For the first 4 s the key flies freely as _circleGhostPosition and is shown lerped onto
		/// the slot with a SmoothStep weight, 0.5 at 2 s; after that it sits on the slot.
		/// </summary>
		private void MoveInCircle() {
			if (!_isMovingInCircle) {
				return;
			}

			// With all four slots filled the ring tightens: radius moves toward 1 at 0.5 units per
			// second and circleSpeed toward 4 divided by the radius.
			if (keyBulletBossData.keysInCircle == 4) {
				float deltaRadPerSec = Time.deltaTime * 0.5f;
				keyBulletBossData.circleRadius =
					Mathf.MoveTowards(keyBulletBossData.circleRadius, CircleSmallRadius, deltaRadPerSec);
				keyBulletBossData.circleSpeed =
					Mathf.MoveTowards(keyBulletBossData.circleSpeed, CircleSpeedSmall / keyBulletBossData.circleRadius, deltaRadPerSec);
			}

			Vector3 circleTarget = GetCircleTarget();
			Vector3 position = _transform.position;

			Vector3 direction = Vector3.Normalize(
				circleTarget - position);

			float sqrDirSpeed = direction.sqrMagnitude;

			_moveInCircleTime += Time.deltaTime;

			if (_moveInCircleTime >= CircleSpeedSmall) {
				if (Time.deltaTime > 0) {
					// Keeps _velocity matching the slot's motion; a zero deltaTime, as when
					// paused, would divide by zero.
					_velocity = (circleTarget - position) / Time.deltaTime;
				}
				else {
					_velocity = Vector3.zero;
				}
				position = circleTarget;
			}
			else {
				_velocity += direction * (Acceleration * Time.deltaTime);

				// Damped, not clamped: at 60 frames per second the velocity is scaled by 1 − 15/60
				// = 0.75.
				if (_velocity.magnitude > MaxVelocity) {
					_velocity *= 1 - Acceleration * Time.deltaTime;
				}

				_circleGhostPosition += _velocity * Time.deltaTime;
				position = Vector3.Lerp(
					_circleGhostPosition,
					circleTarget,
					Mathf.SmoothStep(0, 1, _moveInCircleTime / CircleSpeedSmall));
			}

			// The position above is worked out without the bob, so the sine bob of ±0.5 is added
			// on top of it each frame.
			_moveInCircleY = 0.5f * Mathf.Sin(_moveInCircleTime * 2 * Mathf.PI * _circleUpDownFrequency);
			position.y += _moveInCircleY;

			_transform.position = position;

			float angle = CircleTurnSpeed * Time.deltaTime;
			_transform.rotation = Quaternion.RotateTowards(
				_transform.rotation, Quaternion.LookRotation(new Vector3(direction.x, 0, direction.z)), angle);
		}

		/// <summary>
		/// Slot i sits at circleAngle + i·90° on a ring of radius 2·circleRadius around
		/// _circleCenter in the XZ plane; angle 0, slot 2, radius 1 gives center + (−2, 0, 0).
		/// </summary>
		private Vector3 GetCircleTarget() {
			float angle = keyBulletBossData.circleAngle + _circleIndex * Mathf.PI / 2;

			return new Vector3(
				Mathf.Cos(angle),
				0,
				Mathf.Sin(angle)
			) * (keyBulletBossData.circleRadius * 2.0f) + _circleCenter;
		}

		/// <summary>
		/// First flies, braking as in MoveToActivationPlatform, to 2.5 units along the keyhole's up
		/// axis and triggers the antennae fold within 0.05 units; the timed docking then starts in
		/// that same frame.
		/// </summary>
		private void MoveToKeyReceiver() {
			bool IsBetweenTimes(float m, float n) {
				return _moveToKeyTime >= m && _moveToKeyTime < n;
			}

			// True only in the frame whose step crosses time, e.g. 0.99 to 1.01 for 1.0.
			bool DidPassTime(float time) {
				return _moveToKeyTime - Time.deltaTime < time && _moveToKeyTime > time;
			}

			if (!_isMovingToKeyReceiver) {
				return;
			}

			if (!_hasMovedInFrontOfKeyReceiver) {
				Vector3 circleTarget = keyReceiver.keyHoleObject.transform.position +
				                       keyReceiver.keyHoleObject.transform.up * 2.5f;
				Vector3 position = _transform.position;

				float distance = Vector3.Distance(position, circleTarget);
				float deceleratingSpeed = Mathf.Sqrt(2 * Acceleration * distance);
				Vector3 direction = Vector3.Normalize(circleTarget - position);
				float sqrDirSpeed = direction.sqrMagnitude;

				_velocity = Vector3.MoveTowards(_velocity, direction * MaxVelocity, Acceleration * Time.deltaTime);
				_velocity = Vector3.ClampMagnitude(_velocity, Mathf.Min(deceleratingSpeed, MaxVelocity));

				position += _velocity * Time.deltaTime;
				_transform.position = position;

				float angle = 180 * Time.deltaTime;
				_transform.rotation = Quaternion.RotateTowards(
					_transform.rotation, Quaternion.LookRotation(new Vector3(direction.x, 0, direction.z)), angle);

				if (distance < 0.05f) {
					_hasMovedInFrontOfKeyReceiver = true;
					animator.SetTrigger(AnimProps._foldAntennaeIn);
				}
			}

			if (_hasMovedInFrontOfKeyReceiver) {
				_moveToKeyTime += Time.deltaTime;

				if (IsBetweenTimes(0, 1)) {
					float lerp = Mathf.InverseLerp(0, 1, _moveToKeyTime);
					// Eases in; each frame slerps from the current rotation, so it closes faster
					// than the weight alone, and at 1 s the rotation is snapped exactly.
					lerp *= lerp;
					_transform.rotation = Quaternion.Slerp(
						_transform.rotation,
						keyReceiver.keyHoleObject.transform.rotation,
						lerp
					);
				}

				if (DidPassTime(1.0f)) {
					_transform.rotation = keyReceiver.keyHoleObject.transform.rotation;

					StopBlink();
				}

				// At 1.25 s the smoothed weight is 0.5: the key is 1.25 units out, at a scale
				// halfway to 0.37.
				if (_moveToKeyTime > 1.0f) {
					float lerp = Mathf.InverseLerp(1.0f, 1.5f, _moveToKeyTime);
					lerp = Mathf.SmoothStep(0, 1, lerp);

					Vector3 keyPosition = keyReceiver.keyHoleObject.transform.position;
					Vector3 startPos = keyPosition +
					                   keyReceiver.keyHoleObject.transform.up * 2.5f;

					_transform.position = Vector3.Lerp(startPos, keyPosition, lerp);
					_transform.rotation = keyReceiver.keyHoleObject.transform.rotation;

					_transform.localScale = Vector3.Lerp(_initialScale, _finalScale, lerp);

					if (!audioKeys.hasPlayedIntoRecieversAud) {
						audioKeys.PlayIntoRecieversAud(transform);
					}

					if (!hasKeyInPlaceAudPlayed && lerp >= 0.8) {
						Audio.Play(audKeyInPlace, this);
						hasKeyInPlaceAudPlayed = true;
					}

					// The light rod is colored on the first frame, while the timer is still zero,
					// then the light blinks for 1.4 s before the phase ends.
					if (lerp >= 1) {
						if (_keyLightTimer == 0) {
							keyReceiver.lightRodMaterial.SetColor(MatProps.BaseColor, keyReceiver.lightRodColor);
							keyReceiver.lightRodMaterial.SetColor(MatProps.EmissionColor,
								keyReceiver.lightRodEmissionColor);
						}

						_keyLightTimer += Time.deltaTime;

						if (_keyLightTimer < 1.4f) {
							// Every 0.4 seconds, the light will toggle to and from active (0.2 on, 0.2 off)
							bool newLightActive = _keyLightTimer % 0.4f < 0.2f;

							// Colors are written only on a switch; at 0.5 s, 0.5 % 0.4 = 0.1 puts
							// the light on.
							if (newLightActive != _isKeyLightActive) {
								_isKeyLightActive = newLightActive;

								if (keyReceiver != null) {
									if (_isKeyLightActive) {
										SetKeyHoleColor(keyReceiver.blinkColor, keyReceiver.blinkColor);
									}
									else {
										SetKeyHoleColor(keyReceiver.baseColor, keyReceiver.emissionColor);
									}
								}
							}
						}
						else {
							if (keyReceiver != null) {
								SetKeyHoleColor(keyReceiver.blinkColor, keyReceiver.blinkColor);
							}

							hasMovedToKeyReceiver = true;
							_isMovingToKeyReceiver = false;
						}
					}
				}
			}
		}

		private void OrientToCamera() {
			foreach (Leg leg in legs) {
				leg.LookAt(Globals.cameraScript.transform);
			}
		}

		/// <summary>
		/// Counts motion from any phase or parent. The animator gets it capped at 1: 0.4 units per
		/// second gives 0.4, anything from 1 up gives 1.
		/// </summary>
		private void UpdateVelocity() {
			Vector3 position = _transform.position;

			if (Time.deltaTime > 0) {
				_readVelocity = (position - _previousPosition) / Time.deltaTime;
			}
			else {
				_readVelocity = Vector3.zero;
			}

			_previousPosition = position;

			animator.SetFloat(AnimProps._rotFrac, Mathf.Min(1, _readVelocity.magnitude));
		}

		public void AttachToKeyHole(Transform keyhole) {
			_transform.SetParent(keyhole, true);
		}

		/// <summary>
		/// A random offset of up to 0.5 s keeps keys started together out of step.
		/// </summary>
		public void StartBlink() {
			_isBlinking = true;
			_nextBlinkTime = Time.time + UnityEngine.Random.Range(0, BlinkDuration);

			foreach (Leg leg in legs) {
				leg.quad.enabled = true;
			}

			VerifyMaterials();
			bodyRenderer.sharedMaterial = _bodyDefaultMaterial;
		}

		public void StopBlink() {
			_isBlinking = false;

			foreach (Leg leg in legs) {
				leg.quad.enabled = false;
			}

			VerifyMaterials();
			bodyRenderer.sharedMaterial = _bodyDefaultMaterial;
		}

		public void StartSpeak() {
			_isSpeaking = true;
		}

		public void StopSpeak() {
			_isSpeaking = false;
			animator.CrossFadeInFixedTime(Anims.IdleFlyBlendTree, 0.2f);

			VerifyMaterials();
			bodyRenderer.sharedMaterial = _bodyDefaultMaterial;

			foreach (Leg leg in legs) {
				leg.quad.enabled = false;
			}
		}

		/// <summary>
		/// Slots fill as 0, 2, 1, 3, so the first two keys sit opposite and the next two fill the
		/// gaps; a fifth key gets slot 0. The fourth key sets the small radius at once, and
		/// circleSpeed is CircleSpeed over the radius, e.g. 2 at radius 1.5.
		/// </summary>
		public void StartMoveToActivationPlatform(Vector3 velocity, Vector3 target) {
			_velocity = Vector3.ClampMagnitude(velocity, MaxVelocity);
			_transform.position += _velocity * Time.deltaTime;

			animator.Play(Anims.AmberBreak);

			_isMovingToActivationPlatform = true;
			_circleIndex = keyBulletBossData.keysInCircle switch {
				0 => 0,
				1 => 2,
				2 => 1,
				3 => 3,
				_ => 0
			};
			keyBulletBossData.keysInCircle++;

			if (keyBulletBossData.keysInCircle == 4) {
				keyBulletBossData.circleRadius = CircleSmallRadius;
			}

			_circleCenter = target;

			keyBulletBossData.circleSpeed = CircleSpeed / keyBulletBossData.circleRadius;
		}

		public void StartMoveInCircle() {
			_isMovingInCircle = true;
			_circleUpDownFrequency = UnityEngine.Random.Range(0.2f, 0.6f);
			_circleGhostPosition = _transform.position;
		}

		public void StopMoveInCircle() {
			_isMovingInCircle = false;
		}

		/// <summary>
		/// Continues from the measured velocity. Orbiting is stopped separately with
		/// StopMoveInCircle; while both flags are set, MoveToKeyReceiver runs later in Update and
		/// its position wins.
		/// </summary>
		public void StartMoveToKeyReceiver(BossBulletWakeUpTarget.KeyReceiver receiver) {
			keyReceiver = receiver;
			_isMovingToKeyReceiver = true;

			_velocity = _readVelocity;
		}

		/// <summary>
		/// Switches to the default material first so the colors land on the clone, then mirrors
		/// them on the receiver's light material.
		/// </summary>
		private void SetKeyHoleColor(Color baseColor, Color emissionColor) {
			VerifyMaterials();

			bodyRenderer.sharedMaterial = _bodyDefaultMaterial;

			bodyRenderer.sharedMaterial.SetColor(MatProps.BaseColor, baseColor);
			bodyRenderer.sharedMaterial.SetColor(MatProps.EmissionColor, emissionColor);

			if (keyReceiver != null) {
				keyReceiver.lightMaterial.SetColor(MatProps.BaseColor, baseColor);
				keyReceiver.lightMaterial.SetColor(MatProps.EmissionColor, emissionColor);
			}
		}

		public void SetKeyAudio(AudioBulletBossKeys ak) {
			audioKeys = ak;
		}
	}
}
