/*
 * Blends the camera's offset, zoom and angle, plus post exposure, as the player crosses a box
 * along one local axis. Start resolves the box to blend from through a GUID reference and caches
 * the universe light volume's starting exposure. Each Update, while the player counts as inside,
 * DoUpdate maps the player's local position through blendCurve and lerps from the source box's
 * targets, or from zero, to this box's targets. A static field holds the box entered last, and
 * entering another box makes the previous one leave.
 */
using UnityEngine;

public class CameraBlendBox : MonoBehaviour
{
	public enum BlendAxis
	{
		localX,
		localY,
		localZ
	}

	public BlendAxis blendAxis;

	public bool defaultBlend;

	public GuidReference blendFromThisBoxRef;

	public AnimationCurve blendCurve;

	public Vector3 targetOffset;

	public float targetAngleOffset;

	public float targetZoomOffset;

	public bool disableExit;

	public float targetPostExposure;

	private CameraBlendBox blendFromThisBox;

	private CameraBlendBoxTranslateFromPivot camPivot;

	public bool enabledUntilNextTriggerIsHit;

	/// <summary>
	/// Box the player entered last; entering a different box makes this one leave first, so only
	/// one box is tracked here at a time.
	/// </summary>
	private static CameraBlendBox blendBoxUntilNewTriggerHit;

	private LightVolume universeLightVolume;

	/// <summary>
	/// Light volume exposure read at Start; DoUpdate adds the blended offset to this value instead
	/// of accumulating frame after frame.
	/// </summary>
	private float universeStartPostExposure;

	private float overrideBlendWeight;

	/// <summary>
	/// Once SetOverrideBlendWeight has been called, the override stays in effect, since nothing
	/// here clears it.
	/// </summary>
	private bool blendWeightOverrideActive;

	private bool playerInsideTrigger;

	private void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this);
	}

	private void Start()
	{
		if (!defaultBlend)
		{
			// Default boxes blend from zero. Other boxes resolve their source box through the GUID
			// reference callback and also blend from zero until it arrives.
			blendFromThisBoxRef.FetchGameObject(HandleFromThisBoxFetched);
		}
		universeLightVolume = Universe.GetUniverseInParent(base.gameObject).lightVolume;
		universeStartPostExposure = universeLightVolume.postExposure;
		camPivot = base.gameObject.GetComponentNoAlloc<CameraBlendBoxTranslateFromPivot>();
	}

	private void HandleFromThisBoxFetched(GameObject obj)
	{
		blendFromThisBox = obj.GetComponentNoAlloc<CameraBlendBox>();
	}

	public CameraBlendBoxTranslateFromPivot GetCameraPivot()
	{
		return camPivot;
	}

	public void ForcePlayerInside(bool forceInside)
	{
		if (forceInside)
		{
			PlayerEnteredArea();
		}
		else
		{
			PlayerLeftArea();
		}
	}

	/// <summary>
	/// Maps the player into the box's local space, where the unit box spans -0.5 to 0.5, so a local
	/// x of 0.25 gives 0.75 on localX. Positions beyond the faces clamp to 0 or 1.
	/// </summary>
	public float GetBlendWeight()
	{
		if (blendWeightOverrideActive)
		{
			return overrideBlendWeight;
		}
		Vector3 localPlayerPos = base.transform.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position);
		float weight = 0f;
		if (blendAxis == BlendAxis.localX)
		{
			weight = Mathf.InverseLerp(-0.5f, 0.5f, localPlayerPos.x);
		}
		else if (blendAxis == BlendAxis.localY)
		{
			weight = Mathf.InverseLerp(-0.5f, 0.5f, localPlayerPos.y);
		}
		else if (blendAxis == BlendAxis.localZ)
		{
			weight = Mathf.InverseLerp(-0.5f, 0.5f, localPlayerPos.z);
		}
		return weight;
	}

	/// <summary>
	/// Without a source box, exposure scales up from 0, so a target of 2 at _frac 0.5 gives 1; with
	/// one, it lerps between the two boxes' targets.
	/// </summary>
	public float GetExposure(float _frac)
	{
		if (blendFromThisBox == null)
		{
			return targetPostExposure * _frac;
		}
		return Mathf.Lerp(blendFromThisBox.targetPostExposure, targetPostExposure, _frac);
	}

	public void SetOverrideBlendWeight(float _overrideBlendWeight)
	{
		overrideBlendWeight = _overrideBlendWeight;
		blendWeightOverrideActive = true;
	}

	public void DoUpdate(Vector3 playerPos)
	{
		if (!playerInsideTrigger)
		{
			return;
		}
		if ((bool)camPivot)
		{
			camPivot.DoUpdate(playerPos);
		}
		if (blendFromThisBox != null && (bool)blendFromThisBox.GetCameraPivot())
		{
			blendFromThisBox.GetCameraPivot().DoUpdate(playerPos);
		}
		float t = GetBlendWeight();
		// During a warp the full target is applied wherever the player stands.
		if (Globals.warpManager.IsWarpActive())
		{
			t = 1f;
		}
		// The curve reshapes the weight, and the result drives offset, zoom, angle and exposure
		// alike.
		t = blendCurve.Evaluate(t);
		Vector3 targetOffset = Vector3.zero;
		if (blendFromThisBox == null)
		{
			targetOffset = this.targetOffset * t;
		}
		else
		{
			targetOffset = Vector3.Lerp(blendFromThisBox.targetOffset, this.targetOffset, t);
		}
		float zoomOffset = 0f;
		if (blendFromThisBox == null)
		{
			zoomOffset = targetZoomOffset * t;
		}
		else
		{
			zoomOffset = Mathf.Lerp(blendFromThisBox.targetZoomOffset, targetZoomOffset, t);
		}
		float targetAngleOffset = 0f;
		if (blendFromThisBox == null)
		{
			targetAngleOffset = this.targetAngleOffset * t;
		}
		else
		{
			targetAngleOffset = Mathf.Lerp(blendFromThisBox.targetAngleOffset, this.targetAngleOffset, t);
		}
		Globals.cameraScript.SetTargetOffset(targetOffset, false);
		Globals.cameraScript.SetZoomOffset(zoomOffset, false);
		Globals.cameraScript.SetTargetAngleOffset(targetAngleOffset, false);
		float exposure = GetExposure(t);
		// Exposure is set relative to the Start value each frame; after the player leaves,
		// DoUpdate returns early, so the last applied value remains.
		universeLightVolume.postExposure = universeStartPostExposure + exposure;
	}

	private void Update()
	{
		DoUpdate(Globals.player.transform.position);
	}

	private void OnTriggerEnter(Collider collider)
	{
		if (!(collider != Globals.player.collider))
		{
			PlayerEnteredArea();
		}
	}

	public void PlayerLeftArea()
	{
		playerInsideTrigger = false;
	}

	public bool IsPlayerInside()
	{
		return playerInsideTrigger;
	}

	public static CameraBlendBox GetActiveCameraBlendBox()
	{
		return blendBoxUntilNewTriggerHit;
	}

	public static void ClearActiveCameraBox()
	{
		if (blendBoxUntilNewTriggerHit != null)
		{
			blendBoxUntilNewTriggerHit.PlayerLeftArea();
			blendBoxUntilNewTriggerHit = null;
		}
	}

	/// <summary>
	/// Calls made while already inside do nothing. Otherwise the previously tracked box is told it
	/// was left before this box takes its place.
	/// </summary>
	public void PlayerEnteredArea()
	{
		if (!playerInsideTrigger)
		{
			playerInsideTrigger = true;
			if (blendBoxUntilNewTriggerHit != null && blendBoxUntilNewTriggerHit != this)
			{
				blendBoxUntilNewTriggerHit.PlayerLeftArea();
				blendBoxUntilNewTriggerHit = null;
			}
			blendBoxUntilNewTriggerHit = this;
		}
	}

	public void VerifyBlendBox()
	{
		if (defaultBlend)
		{
			return;
		}
		Annotation annotation = GetComponent<Annotation>();
		bool isTriggerBoundary = (bool)annotation && annotation.type == Annotation.Type.CameraBlendBoxTriggerBoundary;
		if (!blendFromThisBoxRef.gameObject)
		{
			_ = "#CameraSystem# " + base.gameObject.scene.name + " : " + base.gameObject.name + " blendFromThisBoxRef (GuidReference) is null, default blend until object is fetched.";
		}
		else if (!blendFromThisBox)
		{
			_ = "#CameraSystem# " + base.gameObject.scene.name + " : " + base.gameObject.name + " blendFromThisBox (CameraBlendBox) is null, default blend until object is fetched.";
		}
	}

	/// <summary>
	/// The exit is ignored when disableExit or enabledUntilNextTriggerIsHit is set, so such a box
	/// stays active until another box or a disable trigger makes it leave.
	/// </summary>
	private void OnTriggerExit(Collider collider)
	{
		if (!disableExit && !enabledUntilNextTriggerIsHit && !(collider != Globals.player.collider))
		{
			PlayerLeftArea();
		}
	}
}
