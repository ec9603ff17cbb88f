/*
 * Drives the shared game camera during the sun boss fight, writing its position, rotation and
 * field of view in LateUpdate once InitiateBattle has set initialized. Setup must run first,
 * because it stores the player and fetches the camera script and its CompositorParams, which
 * nearly every other method uses; CacheCameraPlacement stores the values that Respawn and
 * ResetFarClipPlane later restore. Each frame a pivot point chases a spot near the player on the
 * side facing away from the lock-on target, shifted by player velocity, stage pivot offsets and
 * the charge effect. The camera is then placed behind that pivot and blended against its current
 * transform by a timed blend factor, while EnterStage and the setters supply targets that
 * LateUpdate eases toward.
 */
using UnityEngine;
using DG.Tweening;

namespace Gameplay.Bosses.Sun {
    public class SunBossCamera : MonoBehaviour {

		public bool showGizmos;
		[Space]
		public float farClipPlane = 185f;
		public float nearClipPlane = 5f;
		public float fieldOfView = 45f;
		public float cameraAlignSpeed = 1.1f;
		[Space]
		public float alignSpeedFactorMin = 1f;
		public float alignSpeedFactorMax = 2f;
		[Space]
		public float velocityOffsetAmount = 3;
		public float velocitOffsetAdjustSpeed = 3;
		public float velocityOffsetForwardMax = 13;
		public float velocityOffsetForwardMin = -13;
		public float velocityOffsetRightMax = 13;
		[Space]
		public float heightDistanceOffsetFactor = 0.2F;
		/// <summary>
		/// Together with cameraAlignDistanceMin, maps the pivot's distance from its target point to
		/// a 0..1 chase fraction; when both are zero or less the fraction is fixed at 1.
		/// </summary>
		public float cameraAlignDistanceMax = 10.0f;
		[Space]
		public float fovHeightOffset = 0.07f;
		[Space]
		public float cameraPitch = 23f;
		public float cameraPitchMax = 89f;
		public float cameraPitchMin = -89f;
		public float cameraPitchFraction = 0.5f;
		[Space]
		public bool useAlignCurve;
		public AnimationCurve cameraAlignSpeedCurve;
		[Space]
		public Vector3 cameraPivotOffset;
		/// <summary>
		/// Moves toward targetCameraPivotOffset, which EnterStage sets, at 1.5 units per second.
		/// </summary>
		private Vector3 currentCameraPivotOffset;
		private Vector3 targetCameraPivotOffset;
		[Space]
		public Vector3 cameraLocalOffset;
		[Space]
		public float cameraAlignDistanceMin;
		public float cameraPitchOffset;
		public AnimationCurve cameraHeightPitchCurve;
		[Space]
		public AnimationCurve cameraBlendCurve;
		[Header("---- Intro Sequence ----")]
		public float introFieldOfView = 55f;
		public float introPitch = -6f;
		public float introDistance = 40f;
		public float introBlendDuration = 6f;
		/// <summary>
		/// Sampled with the Charge-state timer to give the field of view offset that the charge
		/// effect moves toward.
		/// </summary>
		public AnimationCurve chargeEffectPov;
		[Header("---- Charge Effect ----")]
		public float chargeEffectShootDuration = 2f;
		/// <summary>
		/// Idle eases all charge offsets back to zero, Charge pushes them toward the stage's charge
		/// targets, and Fade holds them for 0.2 seconds, then eases them out and returns to Idle
		/// after chargeEffectShootDuration.
		/// </summary>
		public enum ChargeEffectState {
			Idle,
			Charge,
			Fade,
		}
		private float cameraAlignFraction;
		/// <summary>
		/// Smoothed pivot point near the player; the real camera sits currentDistance behind it
		/// along the pitched look direction.
		/// </summary>
		private Vector3 cameraPos;
		private Vector3 cameraPosBeforeOffset;
		private SunBossPlayerMovement player;
		private bool initialized;
		private float originalFov;
		private float originalNearClip;
		private float originalFarClip;
		private Vector3 originalEulerAngles;
		[Space]
		[ReadOnly]
		[SerializeField]
		private float currentCameraDistance;
		[ReadOnly]
		[SerializeField]
		private float currentFieldOfView;
		[ReadOnly]
		[SerializeField]
		private float currentPitch;
		[ReadOnly]
		[SerializeField]
		private float currentFovHeightOffset;
		[ReadOnly]
		[SerializeField]
		private float currentPitchFraction;
		[ReadOnly]
		[SerializeField]
		private float currentPitchHeightFraction;
		private float targetCameraDistance;
		private Vector3 cameraTargetPos;
		private Vector3 velocityOffset;
		private Vector3 velocityOffsetWorld;
		private CompositorParams compositorParams;
		private bool lockOnForward;
		private ChargeEffectState chargeEffectState = ChargeEffectState.Idle;
		private float chargeEffectTimer;
		private float targetChargeHeightOffset;
		private float targetChargeAngleOffset;
		private float chargeFovOffset;
		private float chargePitchOffset;
		private float chargeDistanceOffset;
		private float chargeHeightOffset;
		private float chargeOffsetAngle;
		private float chargeOffsetSign;
		/// <summary>
		/// 0 leaves the camera transform as it is, 1 snaps it to the computed pose every frame; it
		/// also blends the field of view away from originalFov.
		/// </summary>
		private float cameraBlendFactor;
		private float blendTimer;
		private float currentBlendDuration;
		private float blendStart;
		private float blendTarget;
		/// <summary>
		/// Last frame's velocity-driven yaw offset in degrees, before the charge angle is added;
		/// its sign picks the side the charge swing goes to.
		/// </summary>
		private float previousAngle;
		[HideInInspector]
		public Vector3 overridePosition;
		[HideInInspector]
		public Quaternion overrideRotation;
		public bool overrideActive;
		private CameraScript cameraScript;

        /// <summary>
        /// Must be called before any other method, since they all go through cameraScript or
        /// compositorParams.
        /// </summary>
        public void Setup (SunBossPlayerMovement playerSet) {
			player = playerSet;
			cameraScript = Globals.cameraScript;
			compositorParams = cameraScript.GetComponent<CompositorParams>();
		}

		/// <summary>
		/// Field of view is read from CompositorParams, while the clip planes come straight from
		/// the camera component.
		/// </summary>
		public void CacheCameraPlacement () {
			originalFov = compositorParams.fieldOfView;
			originalFarClip = cameraScript.cameraComponent.farClipPlane;
			originalNearClip = cameraScript.cameraComponent.nearClipPlane;
			originalEulerAngles = cameraScript.transform.eulerAngles;
		}

		/// <summary>
		/// Setting the duration to 0 stops LateUpdate's blend step at once, because a timer of 0 is
		/// not less than 0, leaving blendValue in place.
		/// </summary>
		public void SkipCameraTransition (float blendValue) {
			currentCameraDistance = targetCameraDistance;
			blendTimer = 0;
			currentBlendDuration = 0;
			cameraBlendFactor = blendValue;
			blendStart = blendValue;
		}

		/// <summary>
		/// Shifting both the pivot and its target by the same amount keeps the chase lerp from
		/// seeing a jump, so the camera follows a teleport without swooping.
		/// </summary>
		public void TeleportCamera (Vector3 diff) {
			cameraTargetPos += diff;
			cameraPos += diff;
		}

		/// <summary>
		/// Blends from the current blend factor up to 1 over the given duration; currentFieldOfView
		/// is applied as it stands, so SetFarClipPlane or SetFieldOfView should have set it
		/// beforehand.
		/// </summary>
		public void InitiateBattle (float cameraBlendDuration = 2f) {
			cameraPos = player.GetPlayerPosition();
			cameraTargetPos = cameraPos;
			currentCameraDistance = 23;
			SetChargeEffectState(ChargeEffectState.Idle);

			StartBlend(1, cameraBlendDuration);
			
			currentCameraPivotOffset = cameraPivotOffset;
			velocityOffset = Vector3.zero;
			compositorParams.fieldOfView = currentFieldOfView;

			initialized = true;
		}

		/// <summary>
		/// Restores cached settings, releases the camera script's target and clears initialized so
		/// LateUpdate stops driving the camera.
		/// </summary>
		public void Respawn () {
			compositorParams.fieldOfView = originalFov;
			compositorParams.farClipPlane = originalFarClip;
			compositorParams.farClipPlaneInfinity = true;
			cameraScript.transform.eulerAngles = originalEulerAngles;

			cameraScript.SetCameraTargetAndNewPosition(null);
			cameraScript.cameraComponent.fieldOfView = originalFov;
			initialized = false;
		}

		/// <summary>
		/// Also resets currentFieldOfView to the inspector fieldOfView, discarding any value set
		/// through SetFieldOfView.
		/// </summary>
		public void SetFarClipPlane () {
			cameraScript.cameraComponent.nearClipPlane = nearClipPlane;
			compositorParams.farClipPlane = farClipPlane;
			compositorParams.farClipPlaneInfinity = false;
			currentFieldOfView = fieldOfView;
			cameraScript.cameraComponent.fieldOfView = currentFieldOfView;
		}

		public void ResetFarClipPlane () {
			cameraScript.cameraComponent.nearClipPlane = originalNearClip;
			compositorParams.farClipPlane = originalFarClip;
			compositorParams.farClipPlaneInfinity = true;
			cameraScript.cameraComponent.fieldOfView = originalFov;
		}

		/* Camera Placement and Rotation States */
		private void LateUpdate () {
			if (!initialized) { 
				return; 
			}

			// Under the orbit experiment the override pose is applied verbatim and all follow
			// logic, including the charge effect, is skipped.
			if (SunBossArenaHandler.Instance.orbitExperiment) {
				cameraScript.transform.position = overridePosition;
				cameraScript.transform.rotation = overrideRotation;
				return;
			}

			UpdateChargeEffect();

			/* Blend Camera */
			if (blendTimer < currentBlendDuration) {
				blendTimer += Time.deltaTime;
				float blendFraction = blendTimer / currentBlendDuration;
				float timeMult = cameraBlendCurve.Evaluate(blendFraction);
				cameraBlendFactor = Mathf.Lerp(blendStart, blendTarget, timeMult);
			}

			/* Get Player and Boss Positions */
			Vector3 playerPos = player.GetPlayerPosition();
			Vector3 lockOnPos = player.GetLockOnPosition();

			if (overrideActive)
            {
				playerPos = overridePosition;
			}

			/* Aim Directions */
			Vector3 forward = (lockOnPos - playerPos).Flattened().normalized;
			Vector3 right = Vector3.Cross(Vector3.up, forward).normalized;

			if (showGizmos) {
				Debug.DrawLine(playerPos, playerPos + (forward *3), Color.blue);
				Debug.DrawLine(playerPos, playerPos + (right * 3), Color.red);
				Debug.DrawLine(playerPos, playerPos + (Vector3.up * 3), Color.green);	
			}

			/* ---- Calculate Direction Vector ---- */
			Vector3 playerVelocity = player.GetVelocityHorizontal();

			Vector3 desiredMoveDirection = playerVelocity.normalized;
			float playerSpeedFraction = playerVelocity.magnitude / player.moveState.maxMoveSpeed;
			// Gives 0 below 35% of max move speed and 1 above 90%; at 60% it is (0.6-0.35)/0.55,
			// about 0.45.
			float isMovingFraction = Mathf.InverseLerp(0.35f, 0.9f, playerSpeedFraction);


			Vector3 playerVelocityOffset = Vector3.zero;
			float dotProdForward = Vector3.Dot(desiredMoveDirection, forward);
			// Projection magnitudes signed by the dot products give signed forward (z) and
			// sideways (x) speed components in the target-facing frame.
			playerVelocityOffset.z = Vector3.Project(playerVelocity, forward).magnitude * Mathf.Sign(dotProdForward);
			float dotProdSides = Vector3.Dot(desiredMoveDirection, right);
			playerVelocityOffset.x = Vector3.Project(playerVelocity, right).magnitude * Mathf.Sign(dotProdSides);
			
			Vector3 desiredVelocityOffset = playerVelocityOffset * velocityOffsetAmount;
			desiredVelocityOffset.x = Mathf.Clamp(desiredVelocityOffset.x, -velocityOffsetRightMax, velocityOffsetRightMax);
			desiredVelocityOffset.z = Mathf.Clamp(desiredVelocityOffset.z, velocityOffsetForwardMin, velocityOffsetForwardMax);

			// When the player is nearly still, the offset keeps its last value instead of relaxing
			// toward zero.
			if (isMovingFraction > 0) {
				velocityOffset = Vector3.Lerp(velocityOffset, desiredVelocityOffset, isMovingFraction * velocitOffsetAdjustSpeed * Time.deltaTime);
			}

			/* ---- Calculate Target Camera Position ---- */
			float distFromPlayerToTarget = (lockOnPos - playerPos).Flattened().magnitude;
			// Circumference of the circle around the lock-on target through the player, so the
			// next lines turn a sideways offset into degrees of arc; with distance 10 the
			// circumference is about 62.8, and an offset of 6.28 gives 36 degrees.
			float cameraAngle = (2 * distFromPlayerToTarget) * Mathf.PI;

			float angleOffset = velocityOffset.x / cameraAngle;
			angleOffset *= 360;

			previousAngle = angleOffset;

			angleOffset += chargeOffsetAngle;

			Vector3 cameraDirection = -forward;
			cameraDirection = Quaternion.AngleAxis(-angleOffset, Vector3.up) * cameraDirection;
			// Rotating the backward direction about the lock-on target keeps the point on that
			// circle; with a zero angle it lands level with the player, so the offset is zero
			// sideways.
			Vector3 playerImmediateRange = (lockOnPos + (cameraDirection * distFromPlayerToTarget)) - playerPos;
			
			velocityOffsetWorld = (forward * velocityOffset.z) + playerImmediateRange;
			cameraTargetPos = playerPos + velocityOffsetWorld;
			// Target height follows the player exactly, ignoring the vertical part of the arc
			// offset.
			cameraTargetPos.y = playerPos.y;

			if (cameraAlignDistanceMin <= 0 && cameraAlignDistanceMax <= 0) {
				cameraAlignFraction = 1;
			}
			else {
				float distanceToCameraTarget = Vector3.Distance(cameraPos, cameraTargetPos);
				// Example: min 0, max 10 and a pivot 5 units from its target give a chase fraction
				// of 0.5; beyond 10 it is 1.
				cameraAlignFraction = Mathf.InverseLerp(cameraAlignDistanceMin, cameraAlignDistanceMax, distanceToCameraTarget);
			}

			/*smoothly chase the target point and account for camera pivot */
			currentCameraPivotOffset = Vector3.MoveTowards(currentCameraPivotOffset, targetCameraPivotOffset, 1.5f * Time.deltaTime);	/* right vector */
			cameraTargetPos += (right * currentCameraPivotOffset.x);	
			cameraTargetPos.y = playerPos.y + currentCameraPivotOffset.y;									/* up vector */
			cameraTargetPos += (forward * currentCameraPivotOffset.z);									/* forward vector */
			
			/* Move Camera Towards Target Point */
			cameraPos = Vector3.Lerp(cameraPos, cameraTargetPos, cameraAlignFraction * cameraAlignSpeed * Mathf.Lerp(alignSpeedFactorMin, alignSpeedFactorMax, isMovingFraction) * Time.deltaTime);

			// The curve maps remaining distance to an extra lerp weight and overwrites
			// cameraAlignFraction for this frame.
			if (useAlignCurve) {
				float dist = Vector3.Distance(cameraPos, cameraTargetPos);
				cameraAlignFraction = cameraAlignSpeedCurve.Evaluate(dist);
				cameraPos = Vector3.Lerp(cameraPos, cameraTargetPos, cameraAlignFraction);
			}

			// Height is not smoothed; the pivot snaps to the target's height every frame.
			cameraPos.y = cameraTargetPos.y;

			/* ---- Charge Height Offset ---- */
			cameraPos.y += chargeHeightOffset;

			/* ---- Compute Camera Rotation ---- */
			Vector3 desiredLookDirection = (lockOnPos - cameraPos).normalized;

			// Keeps the camera's current forward so the view stops turning toward the lock-on
			// target.
			if (lockOnForward) {
				desiredLookDirection = cameraScript.transform.forward;
			}

			Vector3 lookDir = desiredLookDirection.Flattened().normalized;
			Vector3 lookDirRight = Vector3.Cross(Vector3.up, lookDir).normalized;

			// Player height feeds the pitch curve, the distance and the field of view, but counts
			// as zero whenever the player is below the lock-on point.
			float heightDifference = player.GetPlayerHeight();
			
			if (playerPos.y < lockOnPos.y) {
				heightDifference = 0;
			}
			
			float currentCameraPitch = currentPitch;

			// Angle between the level and the true direction to the target, that is its vertical
			// angle, scaled by currentPitchFraction.
			float playerWorldLookPitch = Vector3.SignedAngle(lookDir, desiredLookDirection, lookDirRight);
			playerWorldLookPitch *= currentPitchFraction;

			/* Clamp Desired Angles */
			float desiredXPitch = currentCameraPitch + playerWorldLookPitch + chargePitchOffset + (cameraHeightPitchCurve.Evaluate(heightDifference) * currentPitchHeightFraction);
			desiredXPitch = Mathf.Clamp(desiredXPitch, cameraPitchMin, cameraPitchMax);

			Vector3 cameraLookDir = -lookDir;
			// Tilts the backward direction about the level right axis by the clamped pitch; the
			// camera is placed along this vector.
			cameraLookDir = Quaternion.AngleAxis(desiredXPitch, lookDirRight) * cameraLookDir;

			/* Camera Distance */
			currentCameraDistance = Mathf.MoveTowards(currentCameraDistance, targetCameraDistance, 3 * Time.deltaTime);
			
			float currentDistance = currentCameraDistance + (heightDifference * heightDistanceOffsetFactor);
			
			currentDistance += chargeDistanceOffset;

			cameraPosBeforeOffset = cameraPos + (cameraLookDir * currentDistance);

			/* ----- Compute Camera Offset Vectors ----- */
			Vector3 desiredCameraForward = -cameraLookDir;
			Vector3 desiredCameraRight = lookDirRight;
			// Completes an orthonormal camera frame so cameraLocalOffset can be applied along the
			// camera's own axes.
			Vector3 desiredCameraUp = Vector3.Cross(desiredCameraForward, desiredCameraRight).normalized;

			if (showGizmos) {
				Debug.DrawLine(cameraPosBeforeOffset, cameraPosBeforeOffset + (desiredCameraForward * 3), Color.blue);
				Debug.DrawLine(cameraPosBeforeOffset, cameraPosBeforeOffset + (desiredCameraRight * 3), Color.red);
				Debug.DrawLine(cameraPosBeforeOffset, cameraPosBeforeOffset + (desiredCameraUp * 3), Color.green);	
			}

			/* ----- Compute Desired Final Camera Position ----- */
			Vector3 desiredCameraPosition = cameraPosBeforeOffset;
			desiredCameraPosition += (cameraLocalOffset.x * desiredCameraRight);
			desiredCameraPosition += (cameraLocalOffset.y * desiredCameraUp);
			desiredCameraPosition += (cameraLocalOffset.z * desiredCameraForward);

			/* Move Camera */
			cameraScript.transform.position = Vector3.Lerp(cameraScript.transform.position, desiredCameraPosition, cameraBlendFactor);

			/* ----- Compute Desired Final Camera Rotation ----- */
			Quaternion desiredRotation = Quaternion.LookRotation(-cameraLookDir, desiredCameraUp);
			// Extra tilt about the local x axis after aiming, changing where the view points
			// without moving the camera.
			desiredRotation *= Quaternion.Euler(cameraPitchOffset, 0, 0);
			cameraScript.transform.rotation = Quaternion.Slerp(cameraScript.transform.rotation, desiredRotation, cameraBlendFactor);

			/* Apply FOV */
			float desiredFov = currentFieldOfView + (heightDifference * currentFovHeightOffset);
			float finalFov = Mathf.Lerp(originalFov, desiredFov, cameraBlendFactor);
			finalFov += chargeFovOffset;
			compositorParams.fieldOfView = finalFov;
		}

		/// <summary>
		/// Repeat calls for the current state are ignored so its timer is not restarted; entering
		/// Charge fixes the swing side, with Mathf.Sign treating 0 as positive.
		/// </summary>
		public void SetChargeEffectState (ChargeEffectState state) {
			if (state == chargeEffectState) {
				return;
			}

			if (state == ChargeEffectState.Charge) {
				chargeOffsetSign = Mathf.Sign(previousAngle);
			}

			chargeEffectState = state;
			chargeEffectTimer = 0;
		}

		private void UpdateChargeEffect () {
			switch (chargeEffectState) {
				case ChargeEffectState.Idle:
					chargeFovOffset = Mathf.Lerp(chargeFovOffset, 0, 2.25f * Time.deltaTime);
					chargePitchOffset = Mathf.Lerp(chargePitchOffset, 0, 1.0f * Time.deltaTime);
					chargeDistanceOffset = Mathf.Lerp(chargeDistanceOffset, 0, 1.0f * Time.deltaTime);
					chargeHeightOffset = Mathf.Lerp(chargeHeightOffset, 0, 2.5f * Time.deltaTime);
					chargeOffsetAngle = Mathf.Lerp(chargeOffsetAngle, 0, 2.0f * Time.deltaTime);
					break;
				case ChargeEffectState.Charge:
					float degree = chargeEffectPov.Evaluate(chargeEffectTimer);
					chargeFovOffset = Mathf.MoveTowards(chargeFovOffset, degree, 6.0f * Time.deltaTime);
					chargePitchOffset = Mathf.Lerp(chargePitchOffset, -8, 1.0f * Time.deltaTime);
					chargeDistanceOffset = Mathf.Lerp(chargeDistanceOffset, -8, 1.0f * Time.deltaTime);
					chargeHeightOffset = Mathf.Lerp(chargeHeightOffset, targetChargeHeightOffset, 1.2f * Time.deltaTime);

					// LateUpdate adds this angle to the velocity angle, so subtracting
					// previousAngle makes the sum approach the stage target; target 30 and
					// previous 10 give 20, reached at 3.5 degrees per second.
					float newChargeAngleOffset = targetChargeAngleOffset * chargeOffsetSign - previousAngle;
					chargeOffsetAngle = Mathf.MoveTowards(chargeOffsetAngle, newChargeAngleOffset, 3.5f * Time.deltaTime);

					chargeEffectTimer += Time.deltaTime;
					break;
				case ChargeEffectState.Fade:
					chargeEffectTimer += Time.deltaTime;

					// For the first 0.2 seconds of Fade the charge offsets are held at their peak.
					if (chargeEffectTimer > 0.2f) {
						chargeFovOffset = Mathf.Lerp(chargeFovOffset, 0, 2.25f * Time.deltaTime);
						chargePitchOffset = Mathf.Lerp(chargePitchOffset, 0, 1.0f * Time.deltaTime);
						chargeDistanceOffset = Mathf.Lerp(chargeDistanceOffset, 0, 1.0f * Time.deltaTime);
						chargeHeightOffset = Mathf.Lerp(chargeHeightOffset, 0, 2.5f * Time.deltaTime);
						chargeOffsetAngle = Mathf.Lerp(chargeOffsetAngle, 0, 2.0f * Time.deltaTime);
					}

					if (chargeEffectTimer > chargeEffectShootDuration) {
						SetChargeEffectState(ChargeEffectState.Idle);
					}
					break;
            }
		}

		/// <summary>
		/// Distance and pivot targets are eased toward in LateUpdate; the charge targets only
		/// matter while the Charge state runs.
		/// </summary>
		public void EnterStage (SunBossStage stage) {
			targetCameraDistance = stage.cameraDistance;
			targetCameraPivotOffset = stage.cameraPivotOffset;
			
			targetChargeHeightOffset = stage.cameraChargeHeightOffset;
			targetChargeAngleOffset = stage.cameraChargeAngleOffset;
        }

		public void SetLockOnForward (bool value) {
			lockOnForward = value;
		}

		/* Getters and Setters */
		public Vector3 GetCameraPos () {
			return cameraPos;
		}

		public bool GetLockOnForward () {
			return lockOnForward;
		}

		public void SetFieldOfView (float value) {
			currentFieldOfView = value;
		}

		public void SetPitch (float value) {
			currentPitch = value;
		}

		public void SetDistanceTarget (float value) {
			targetCameraDistance = value;
		}

		public void SetDistance (float value) {
			currentCameraDistance = value;
		}

		public void SetFovHeightOffset (float value) {
			currentFovHeightOffset = value;
		}

		public void SetPitchFraction (float value) {
			currentPitchFraction = value;
		}

		public void SetPitchHeightFraction (float value) {
			currentPitchHeightFraction = value;
		}

		/// <summary>
		/// Starting from the current factor lets a new blend take over mid-blend without a jump.
		/// </summary>
		public void StartBlend (float target, float duration) {
			blendTarget = target;
			currentBlendDuration = duration;
			blendStart = cameraBlendFactor;
			blendTimer = 0;
		}

		/* Gizmos */
		private void OnDrawGizmos() {
			if (!showGizmos || !Application.isPlaying) {
				return;
			}

			Vector3 cameraToUse = cameraScript.transform.position;

			Gizmos.color = Color.magenta;
			Gizmos.DrawSphere(cameraPos, 0.5f);

			Gizmos.color = Color.yellow;
			Gizmos.DrawSphere(cameraPosBeforeOffset, 0.5f);
			Gizmos.DrawLine(cameraPos, cameraPosBeforeOffset);

			Gizmos.color = Color.red;
			Gizmos.DrawSphere(cameraToUse, 0.5f);
			Gizmos.DrawLine(cameraPosBeforeOffset, cameraToUse);

			Gizmos.color = Color.blue;
			Gizmos.DrawSphere(cameraTargetPos, 0.3f);

			Color alignCircleColor = Color.red;
			alignCircleColor.a = 0.1f;
			Gizmos.color = alignCircleColor;
			Gizmos.DrawSphere(cameraTargetPos, cameraAlignDistanceMin);

			alignCircleColor = Color.green;
			alignCircleColor.a = 0.1f;
			Gizmos.color = alignCircleColor;
			Gizmos.DrawSphere(cameraTargetPos, cameraAlignDistanceMax);
		}

		/// <summary>
		/// Returns the advanced label position so callers can stack further labels; the height
		/// shown is the absolute vertical gap, not GetPlayerHeight.
		/// </summary>
		public Vector2 DrawGUI (Vector2 guiPos) {
			if (!showGizmos) {
				return guiPos;
			}

			guiPos.y += 30;
			Vector3 playerPos = player.GetPlayerPosition();
			Vector3 lockOnPos = player.GetLockOnPosition();
			guiPos = SunBossArenaHandler.DrawLabel("---- Sun Boss Camera ----", guiPos);
			float height = Mathf.Abs(playerPos.y - lockOnPos.y);
			guiPos = SunBossArenaHandler.DrawLabel("Height " + height.ToString(), guiPos);
			float fov = compositorParams.fieldOfView;
			guiPos = SunBossArenaHandler.DrawLabel("Fov " + fov.ToString(), guiPos);
			guiPos = SunBossArenaHandler.DrawLabel("Charge Effect State " + chargeEffectState.ToString(), guiPos);
			guiPos = SunBossArenaHandler.DrawLabel("Charge Effect Timer " + chargeEffectTimer.ToString(), guiPos);
			guiPos = SunBossArenaHandler.DrawLabel("Charge Effect Height " + targetChargeHeightOffset.ToString(), guiPos);
        
			return guiPos;
		}
    }
}
