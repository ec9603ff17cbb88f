/*
 * Rebuilds the camera values of the CameraBlendBox on the same GameObject on every DoUpdate call.
 * Each call starts from the target offset, zoom, angle and post exposure the box held at Start,
 * then adds contributions. Up to three optional pivots each add their translate, angle and zoom
 * offsets, scaled by how far the player lies along a chosen local axis of that pivot. Registered
 * ExternalCameraBlendBoxModifiers are added next, then the two inspector-set external groups.
 * Modifiers can register from Awake onward, but DoUpdate needs Start to have captured the
 * baseline.
 */
using UnityEngine;

public class CameraBlendBoxTranslateFromPivot : MonoBehaviour
{
	public enum BlendAxis
	{
		localX,
		localY,
		localZ
	}

	[Header("--- Border 1 ---")]
	public Transform pivot;

	public float angleOffset;

	public float zoomOffset;

	public float distance;

	public BlendAxis blendAxis;

	public Vector3 translateOffset = Vector3.zero;

	[Header("--- Border 2 ---")]
	public Transform pivot2;

	public float angleOffset2;

	public float zoomOffset2;

	public float distance2;

	public BlendAxis blendAxis2;

	public Vector3 translateOffset2 = Vector3.zero;

	[Header("--- Border 3 ---")]
	public Transform pivot3;

	public float angleOffset3;

	public float zoomOffset3;

	public float distance3;

	public BlendAxis blendAxis3;

	public Vector3 translateOffset3 = Vector3.zero;

	[Header("--- External ---")]
	public Vector3 externalOffset;

	public float externalZoom;

	public float externalAngle;

	public Vector3 externalOffset2;

	public float externalZoom2;

	public float externalAngle2;

	/// <summary>
	/// Eight fixed slots filled in registration order; modifiersCounter is the number in use, so at
	/// most eight modifiers can be registered.
	/// </summary>
	private ExternalCameraBlendBoxModifier[] externals;

	private CameraBlendBox blendBox;

	/// <summary>
	/// Baseline captured in Start. DoUpdate restores these before adding anything, so the
	/// contributions do not pile up from one call to the next.
	/// </summary>
	private Vector3 blendBoxStartoffset;

	private float zoomStartOffset;

	private float angleStartOffset;

	private float startPostExposure;

	private Universe universe;

	private int modifiersCounter;

	private void Awake()
	{
		// Allocated in Awake rather than Start so other components can register from their own
		// Start, whatever order Start methods run in.
		externals = new ExternalCameraBlendBoxModifier[8];
	}

	private void Start()
	{
		universe = Universe.GetUniverseInParent(this);
		blendBox = GetComponent<CameraBlendBox>();
		blendBoxStartoffset = blendBox.targetOffset;
		zoomStartOffset = blendBox.targetZoomOffset;
		angleStartOffset = blendBox.targetAngleOffset;
		startPostExposure = blendBox.targetPostExposure;
	}

	public void AddExternalModifier(ExternalCameraBlendBoxModifier modifier)
	{
		externals[modifiersCounter] = modifier;
		modifiersCounter++;
	}

	public void DoUpdate(Vector3 playerPos)
	{
		// Without this reset each call would add its offsets on top of the previous result, and
		// the camera would drift further every frame.
		blendBox.targetOffset = blendBoxStartoffset;
		blendBox.targetZoomOffset = zoomStartOffset;
		blendBox.targetAngleOffset = angleStartOffset;
		// Only the modifier loop changes post exposure; the pivots and the inspector externals
		// leave it at the baseline.
		blendBox.targetPostExposure = startPostExposure;
		float pivotBlend = 0f;
		Vector3 localPlayerPos = Vector3.zero;
		if ((bool)pivot)
		{
			// Local space means the pivot's rotation and scale decide which world direction counts
			// as the blend axis.
			localPlayerPos = pivot.worldToLocalMatrix.MultiplyPoint(playerPos);
			// InverseLerp returns 0 when distance is 0, so such a pivot adds nothing. A negative
			// distance blends toward the negative side: with distance -4 and local value -1 the
			// blend is 0.25.
			switch (blendAxis)
			{
			case BlendAxis.localX:
				// Clamped 0..1: zero at or behind the pivot, full at distance. With distance 4 and
				// local x 1, pivotBlend is 0.25 and a translateOffset of (0,0,8) adds (0,0,2).
				pivotBlend = Mathf.InverseLerp(0f, distance, localPlayerPos.x);
				break;
			case BlendAxis.localY:
				pivotBlend = Mathf.InverseLerp(0f, distance, localPlayerPos.y);
				break;
			case BlendAxis.localZ:
				pivotBlend = Mathf.InverseLerp(0f, distance, localPlayerPos.z);
				break;
			}
			blendBox.targetOffset += translateOffset * pivotBlend;
			blendBox.targetAngleOffset += angleOffset * pivotBlend;
			blendBox.targetZoomOffset += zoomOffset * pivotBlend;
		}
		if ((bool)pivot2)
		{
			// Cleared so that an axis value outside the three cases adds nothing instead of
			// reusing the previous pivot's blend.
			pivotBlend = 0f;
			localPlayerPos = pivot2.worldToLocalMatrix.MultiplyPoint(playerPos);
			switch (blendAxis2)
			{
			case BlendAxis.localX:
				pivotBlend = Mathf.InverseLerp(0f, distance2, localPlayerPos.x);
				break;
			case BlendAxis.localY:
				pivotBlend = Mathf.InverseLerp(0f, distance2, localPlayerPos.y);
				break;
			case BlendAxis.localZ:
				pivotBlend = Mathf.InverseLerp(0f, distance2, localPlayerPos.z);
				break;
			}
			blendBox.targetOffset += translateOffset2 * pivotBlend;
			blendBox.targetAngleOffset += angleOffset2 * pivotBlend;
			blendBox.targetZoomOffset += zoomOffset2 * pivotBlend;
		}
		if ((bool)pivot3)
		{
			pivotBlend = 0f;
			localPlayerPos = pivot3.worldToLocalMatrix.MultiplyPoint(playerPos);
			switch (blendAxis3)
			{
			case BlendAxis.localX:
				pivotBlend = Mathf.InverseLerp(0f, distance3, localPlayerPos.x);
				break;
			case BlendAxis.localY:
				pivotBlend = Mathf.InverseLerp(0f, distance3, localPlayerPos.y);
				break;
			case BlendAxis.localZ:
				pivotBlend = Mathf.InverseLerp(0f, distance3, localPlayerPos.z);
				break;
			}
			blendBox.targetOffset += translateOffset3 * pivotBlend;
			blendBox.targetAngleOffset += angleOffset3 * pivotBlend;
			blendBox.targetZoomOffset += zoomOffset3 * pivotBlend;
		}
		// Modifier values are added unscaled. Only the post exposure of modifiers reaches the
		// blend box.
		for (int i = 0; i < modifiersCounter; i++)
		{
			blendBox.targetOffset += externals[i].externalOffset;
			blendBox.targetZoomOffset += externals[i].externalZoom;
			blendBox.targetAngleOffset += externals[i].externalAngle;
			blendBox.targetPostExposure += externals[i].postExposure;
		}
		// These public fields can be written by other scripts, for example the trailer setup that
		// sets externalZoom, and they always apply at full strength.
		blendBox.targetOffset += externalOffset;
		blendBox.targetZoomOffset += externalZoom;
		blendBox.targetAngleOffset += externalAngle;
		blendBox.targetOffset += externalOffset2;
		blendBox.targetZoomOffset += externalZoom2;
		blendBox.targetAngleOffset += externalAngle2;
	}
}
