/*
 * Positions and pitches the game camera every Update. It follows a target transform, which
 * defaults to the player, plus an offset, and smooths zoom and angle offsets toward the values
 * other scripts set. It places itself along a direction given by the pitch angle, at a distance
 * scaled by zoom. currentLerpPos, the smoothed follow point, is the central state, and getters
 * expose it and the logical camera position. Pausing stops the transform writes while the
 * smoothing continues. HideMovement sends the smoothing into hiddenPos instead. Awake registers
 * the instance as Globals.cameraScript.
 */
using System;
using UnityEngine;

public class CameraScript : UniverseBehaviour
{
	public Transform target;

	public Camera cameraComponent;

	public bool enableTestEffects;

	/// <summary>
	/// Base pitch in degrees; the angle offsets are added to it.
	/// </summary>
	public float defaultAngle = 57.5f;

	public float playFieldHeight = 16f;

	public Vector2 tilt;

	public Vector2 shift;

	public Vector2 pan;

	public float lookAheadTime = 8f;

	public float lookAheadShift;

	public float lookAheadPan;

	private Vector3 currentOffset = Vector3.zero;

	private Vector3 target_currentOffset = Vector3.zero;

	private float startFOV;

	public Vector3 camPosDir = new Vector3(0f, 1f, -0.33f);

	public float camDistance = 100f;

	/// <summary>
	/// The distance before fov_zoomScale is applied. UpdateCameraPos multiplies it by the current
	/// fov_zoomScale each frame, while camDistance keeps the value scaled once in Start.
	/// </summary>
	private float preFOVScaledCamDistance;

	private float zoomOffset;

	private float target_zoomOffset;

	private float currentCamAngleOffset;

	private float targetAngleOffset;

	private bool isWarpCharging;

	private float lerpSpeedScale = 1f;

	private float debugZoomOffset;

	private Vector3 debugPosOffset = Vector3.zero;

	private bool cameraPaused;

	/// <summary>
	/// Starts high so the follow speed is full at once. SlowDownLerpSpeed resets it to 0, and at
	/// 2.5 per second the speed then ramps from zero back to full over 0.4 seconds.
	/// </summary>
	private float slowDownTimer = 100f;

	private bool hideMovement;

	private Vector3 hiddenPos;

	/// <summary>
	/// Decays toward 0 by 1 per second. While it is positive the follow lerp speeds up, by 1.2
	/// times at a value of 1.
	/// </summary>
	private float chargeFrac;

	private Vector3 currentLerpPos;

	public float fov_zoomScale = 0.82f;

	public bool useTrailerCamSettings;

	public Vector3 test_trailer_offset;

	public float test_trailer_angle = -10f;

	public float test_trailer_zoom = 1f;

	private Vector2 lookAhead;

	private Vector3 prevPos;

	private void Awake()
	{
		Globals.cameraScript = this;
		Cursor.visible = false;
	}

	public void SetTargetOffset(Vector3 offset, bool setValueHard)
	{
		target_currentOffset = offset;
		if (setValueHard)
		{
			currentOffset = target_currentOffset;
		}
	}

	public Vector3 GetTargetOffset()
	{
		return currentOffset;
	}

	private void Start()
	{
		cameraComponent = GetComponent<Camera>();
		startFOV = GetComponent<CompositorParams>().fieldOfView;
		if (target == null)
		{
			target = Globals.player.transform;
		}
		camPosDir.Normalize();
		UpdateCameraPos(doNotLerp: true);
		preFOVScaledCamDistance = camDistance;
		camDistance *= fov_zoomScale;
		cameraComponent.enabled = false;
	}

	private void Update()
	{
		UpdateCameraPos();
	}

	public void SetZoomOffset(float zoom, bool setValueHard)
	{
		target_zoomOffset = zoom;
		if (setValueHard)
		{
			zoomOffset = target_zoomOffset;
		}
	}

	public float GetTargetZoomOffset()
	{
		return target_zoomOffset;
	}

	public float GetZoomOffset()
	{
		return zoomOffset;
	}

	public void SetTargetAngleOffset(float t, bool setValueHard)
	{
		targetAngleOffset = t;
		if (setValueHard)
		{
			currentCamAngleOffset = targetAngleOffset;
		}
	}

	public void SetCameraTargetAndNewPosition(Transform t)
	{
		target = t;
		if (target == null)
		{
			target = Globals.player.transform;
		}
		UpdateCameraPos(doNotLerp: true);
	}

	public void SetCameraTarget(Transform t)
	{
		target = t;
		if (target == null)
		{
			target = Globals.player.transform;
		}
	}

	public float GetStartFOV()
	{
		return startFOV;
	}

	public void SetIsWarpCharging(bool value)
	{
		isWarpCharging = value;
	}

	public void SetLerpSpeedScale(float lSpeedScale)
	{
		lerpSpeedScale = lSpeedScale;
	}

	public Vector3 GetCurrentPosToTargetOffset()
	{
		// currentLerpPos tracks target plus currentOffset plus the debug offset. At rest this
		// returns the negative of those offsets.
		return target.position - currentLerpPos;
	}

	public void SetCameraWorldPosAndLerpPos(Vector3 pos)
	{
		base.transform.position = pos;
		float camAngle = defaultAngle + currentCamAngleOffset;
		// Unit vector tilted camAngle degrees above horizontal and pointing back along -z; at 57.5
		// degrees it is about (0, 0.843, -0.537). Subtracting it reverses the placement done in
		// UpdateCameraPos, matching it as long as fov_zoomScale has not changed since Start.
		Vector3 camDir = new Vector3(0f, Mathf.Sin(camAngle * ((float)Math.PI / 180f)), 0f - Mathf.Cos(camAngle * ((float)Math.PI / 180f)));
		currentLerpPos = base.transform.position - camDir * camDistance * (1f + zoomOffset * 0.2f);
	}

	private Vector3 GetCurrentCameraTranformLerpToTarget()
	{
		return target.position + currentOffset + debugPosOffset;
	}

	private void UpdateCameraDebug()
	{
		if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.LeftControl))
		{
			return;
		}
		if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.W))
		{
			debugPosOffset.z += Time.deltaTime * 6f;
		}
		if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.S))
		{
			debugPosOffset.z += (0f - Time.deltaTime) * 6f;
		}
		if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.A))
		{
			debugPosOffset.x += (0f - Time.deltaTime) * 6f;
		}
		if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.D))
		{
			debugPosOffset.x += Time.deltaTime * 6f;
		}
		if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.Q))
		{
			debugZoomOffset += 0.5f * Time.deltaTime * 4f;
		}
		if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.E))
		{
			debugZoomOffset -= 0.5f * Time.deltaTime * 4f;
		}
		if (Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.R))
		{
			debugPosOffset = Vector3.zero;
			debugZoomOffset = 0f;
		}
	}

	public void PauseCameraLogic()
	{
		cameraPaused = true;
	}

	public void ResumeCameraLogic()
	{
		cameraPaused = false;
	}

	public bool IsPaused()
	{
		return cameraPaused;
	}

	public void HideMovement()
	{
		hideMovement = true;
		hiddenPos = base.transform.position;
	}

	public void StopHideMovement()
	{
		hideMovement = false;
	}

	public Vector3 GetHiddenPos()
	{
		return hiddenPos;
	}

	public void SlowDownLerpSpeed()
	{
		slowDownTimer = 0f;
	}

	public void SetChargeFrac(float f)
	{
		chargeFrac = f;
	}

	public Vector3 GetCurrentLerpPos()
	{
		return currentLerpPos;
	}

	private void UpdateCameraPos(bool doNotLerp = false)
	{
		if (Cheat.cheatsEnabled)
		{
			UpdateCameraDebug();
		}
		// Unlike zoom and angle, the offset is copied straight across with no smoothing, so offset
		// changes take effect in one frame.
		currentOffset = target_currentOffset;
		// Frame-rate based easing. At 60 fps with a speed scale of 1, each frame closes about 9
		// percent of the remaining gap.
		zoomOffset = Mathf.Lerp(zoomOffset, target_zoomOffset + debugZoomOffset, Time.deltaTime * 5.5f * lerpSpeedScale);
		currentCamAngleOffset = Mathf.Lerp(currentCamAngleOffset, targetAngleOffset, 5.25f * Time.deltaTime * lerpSpeedScale);
		// These overwrite the smoothed state itself, so turning trailer settings off eases back
		// from the trailer values.
		if (useTrailerCamSettings)
		{
			currentOffset = test_trailer_offset;
			zoomOffset = test_trailer_zoom;
			currentCamAngleOffset = test_trailer_angle;
		}
		// Rotation is left as it is while paused or while time is stopped.
		if (!cameraPaused && Time.timeScale > 0f)
		{
			base.transform.eulerAngles = new Vector3(defaultAngle + currentCamAngleOffset, 0f, 0f);
		}
		slowDownTimer += Time.deltaTime * 2.5f;
		chargeFrac = Mathf.MoveTowards(chargeFrac, 0f, Time.deltaTime);
		float slowDownScale = Mathf.InverseLerp(0f, 1f, slowDownTimer);
		float chargeSpeedScale = 1f + chargeFrac * 0.2f;
		Vector3 currentCameraTranformLerpToTarget = GetCurrentCameraTranformLerpToTarget();
		// While hidden, currentLerpPos stays frozen and hiddenPos follows the target at the same
		// rate, starting from the camera position recorded by HideMovement.
		if (hideMovement)
		{
			hiddenPos = Vector3.Lerp(hiddenPos, currentCameraTranformLerpToTarget, Time.deltaTime * 5f * slowDownScale * chargeSpeedScale);
		}
		else if (!doNotLerp)
		{
			currentLerpPos = Vector3.Lerp(currentLerpPos, currentCameraTranformLerpToTarget, Time.deltaTime * 5f * slowDownScale * chargeSpeedScale);
		}
		else
		{
			currentLerpPos = currentCameraTranformLerpToTarget;
		}
		float camAngle = defaultAngle + currentCamAngleOffset;
		Vector3 camDir = new Vector3(0f, Mathf.Sin(camAngle * ((float)Math.PI / 180f)), 0f - Mathf.Cos(camAngle * ((float)Math.PI / 180f)));
		if (!cameraPaused)
		{
			// Each unit of zoomOffset changes the distance by 20 percent. With camDistance 100 and
			// fov_zoomScale 0.82 the base distance is 82, and zoomOffset -1.25 gives 61.5.
			base.transform.position = currentLerpPos + camDir * (preFOVScaledCamDistance * fov_zoomScale) * (1f + zoomOffset * 0.2f);
		}
	}

	public Vector3 GetCurrentCameraLogicWorldPos()
	{
		float camAngle = defaultAngle + currentCamAngleOffset;
		Vector3 camDir = new Vector3(0f, Mathf.Sin(camAngle * ((float)Math.PI / 180f)), 0f - Mathf.Cos(camAngle * ((float)Math.PI / 180f)));
		// The same formula as UpdateCameraPos without writing the transform, so it gives the
		// logical position even while paused or hidden.
		return currentLerpPos + camDir * (preFOVScaledCamDistance * fov_zoomScale) * (1f + zoomOffset * 0.2f);
	}

	public float GetCurrentAngle()
	{
		return defaultAngle + currentCamAngleOffset;
	}

	public float GetCurrentAngleOffset()
	{
		return currentCamAngleOffset;
	}

	private void OnPreCull()
	{
		// Reset on every cull so the matrix edits below start fresh instead of compounding frame
		// after frame.
		cameraComponent.ResetProjectionMatrix();
		if (enableTestEffects)
		{
			float z = cameraComponent.WorldToViewportPoint(currentLerpPos).z;
			// Chooses the FOV so that a band playFieldHeight tall fills the vertical view at the
			// follow point's depth. With height 16 and depth 82 this gives about 11.1 degrees.
			cameraComponent.fieldOfView = Mathf.Atan(playFieldHeight * 0.5f / z) * 57.29578f * 2f;
			Matrix4x4 projectionMatrix = cameraComponent.projectionMatrix;
			projectionMatrix.m02 += shift.x + pan.x;
			projectionMatrix.m12 += shift.y + pan.y;
			projectionMatrix.m03 += pan.x * z;
			projectionMatrix.m13 += pan.y * z;
			projectionMatrix.m20 += tilt.x * Mathf.Abs(projectionMatrix.m22);
			projectionMatrix.m21 += tilt.y * Mathf.Abs(projectionMatrix.m22);
			projectionMatrix.m30 += tilt.x;
			projectionMatrix.m31 += tilt.y;
			Vector3 targetDelta = GetCurrentCameraTranformLerpToTarget() - prevPos;
			// Steps toward plus or minus 1 by the follow point's frame movement divided by
			// lookAheadTime, scaled by the remaining headroom so it eases toward the limit. From
			// 0, moving 0.8 with time 8 adds 0.05.
			lookAhead.x = Mathf.Clamp(lookAhead.x + targetDelta.x / lookAheadTime * ((targetDelta.x > 0f) ? (0.5f - lookAhead.x * 0.5f) : (0.5f + lookAhead.x * 0.5f)), -1f, 1f);
			lookAhead.y = Mathf.Clamp(lookAhead.y + targetDelta.z / lookAheadTime * ((targetDelta.z > 0f) ? (0.5f - lookAhead.y * 0.5f) : (0.5f + lookAhead.y * 0.5f)), -1f, 1f);
			projectionMatrix.m02 += lookAhead.x * lookAheadShift + lookAhead.x * lookAheadPan;
			projectionMatrix.m12 += lookAhead.y * lookAheadShift;
			projectionMatrix.m03 += lookAhead.x * camDistance * lookAheadPan;
			cameraComponent.projectionMatrix = projectionMatrix;
		}
		// Updated even when the effects are off, so turning them on does not see a large one-frame
		// jump.
		prevPos = GetCurrentCameraTranformLerpToTarget();
	}
}
