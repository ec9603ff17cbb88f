/*
 * Per-camera parameter component that, when BeginCameraRendering runs for its own Camera, rebuilds
 * shadowCullingCache whenever the shadow field of view, max distance, range or pixel resolution
 * changes. CalculateShadowCullingCache builds a perspective frustum spanning maxDistance ± range/2
 * and writes it onto the camera. It may then stretch the far plane, and it asks URP culling for
 * the directional shadow culling sphere to get shadowmap texels per meter. Static helpers convert
 * between field of view and frustum height, and a bitwise search probes far clip planes against
 * the culling sphere.
 */
using DG.Tweening;
using RenmeVia;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

[ExecuteAlways]
public class CompositorParams : MonoBehaviour, ICropRectProvider
{
	#region Variables
	public bool staticShadowGroundPlaneFix = true;
	public ShadowSettings shadowSettings = new() {
		enable = false, fieldOfView = 20f, maxDistance = 100f, range = 60f, offsetFraction = 1f };
	/// <summary>
	/// Holds the shadow values the cache was last built from; only fieldOfView, maxDistance and
	/// range are copied and compared, so changing enable, offsetFraction or shadowTarget alone does
	/// not trigger a rebuild.
	/// </summary>
	private ShadowSettings prevShadowSettings = new() {
		enable = false, fieldOfView = 20f, maxDistance = 100f, range = 60f, offsetFraction = 1f };

	// Optics
	[Header("Optics"), Range(1f, 179f)]
	public float fieldOfView = 20f;
	public float nearClipPlane = 1000f;
	public float farClipPlane = 1000f;
	public bool farClipPlaneInfinity = true;

	// Fog
	[Header("Fog Default")]
	public float defaultFogFieldOfView = -1f;
	public float defaultFogNearClipPlane = -1f;
	public float defaultFogFarClipPlane = -1f;
	[Header("Fog Debug")]
	public float m_fogFieldOfView = -1f;
	public float m_fogNearClipPlane = -1f;
	public float m_fogFarClipPlane = -1f;

	/// <summary>
	/// Each fog getter passes its Default field and this object's position to FogBlendBox and
	/// writes the result into the matching m_ field, so Fog Debug shows the last value read; the
	/// getter never reads that field back.
	/// </summary>
	public float fogFieldOfView {
		get {
			m_fogFieldOfView = FogBlendBox.GetFieldOfView(defaultFogFieldOfView, transform.position);
			return m_fogFieldOfView;
		}
	}
	public float fogNearClipPlane {
		get {
			m_fogNearClipPlane = FogBlendBox.GetNearClipPlane(defaultFogNearClipPlane, transform.position);
			return m_fogNearClipPlane;
		}
	}
	public float fogFarClipPlane {
		get {
			m_fogFarClipPlane = FogBlendBox.GetFarClipPlane(defaultFogFarClipPlane, transform.position);
			return m_fogFarClipPlane;
		}
	}

	// Crop
	public CompositingUtility.CropSettings crop;
	public Matrix4x4 view;
	public Matrix4x4 projection;
	public float safety;
	public bool useOffset;
	public bool useCrop;
	public bool useFarClipPlaneExtension;

	// Precalculated shadow parameter cache.
	public ShadowCullingCache volumeShadowCache;
	public ShadowSettings volumeShadowSettings;
	/// <summary>
	/// Set to (-1, -1) in OnEnable so the first BeginCameraRendering after enabling always
	/// rebuilds, since pixel sizes are never negative.
	/// </summary>
	private int2 prevResolution;
	public bool useNewShadowSettings;
	public bool useVolumeShadowCache;
	public ShadowCullingCache shadowCullingCache;

	// Debug.
	public float debugSize;

	public Rect CropRect => rects;
	#endregion // Variables
	#region Functions
	#region Math Functions
	[System.Serializable]
	public struct ProjectionSettings
	{
		public bool enable;
		[Range(1f, 179f)]
		public float fieldOfView;
		public float aspect;
		public float nearClipPlane;
		public float farClipPlane;
		public bool farClipPlaneInfinity;
	}
	[System.Serializable]
	public struct FogSettings
	{
		public bool enable;
		[Range(1f, 179f)]
		public float fieldOfView;
		public float aspect;
		public float nearClipPlane;
		public float farClipPlane;
		public bool farClipPlaneInfinity;
	}
	[System.Serializable]
	public struct ShadowSettings
	{
		public bool enable;
		[Range(1f, 179f)]
		public float fieldOfView;
		public float maxDistance;
		public float range;
		[Range(0f, 1f)]
		public float offsetFraction;
		public Transform shadowTarget;
	}
	[System.Serializable]
	public struct ShadowCullingCache
	{
		public float fieldOfView;
		public float aspect;
		public float nearClipPlane;
		public float farClipPlane;
		public float resolutionPerMeter;
		public Matrix4x4 projectionMatrix;
	}
	[Range(-1f, 1f), Header("Warp")]
	public float strength;

	[Range(0f, 1f)]
	public float motionBlur;

	public OrbGraphics maskOrb;
	public CompositorParams maskCamera;
	[HideInInspector]
	public float exposure;
	[HideInInspector]
	public Color filter;
	[HideInInspector]
	public Color vignette;
	[HideInInspector]
	public Color gradient;
	[HideInInspector]
	public Vector4 param;

	public Rect rects;

	/// <summary>
	/// Binary search over the float's bit pattern: for non-negative floats, integer order matches
	/// numeric order, so trying to clear each bit from 30 down narrows the value. A cleared bit is
	/// kept when the candidate is skipped (infinite, NaN or above safety) or when the culling
	/// sphere contains the reference point; otherwise it is restored. farClipPlane is changed
	/// during the search and restored before returning.
	/// </summary>
	public static float binarySearchFarClipPlane(ScriptableRenderContext context, Camera camera, float safety,
		out float sphereSize)
	{
		sphereSize = 0f;

		var farClipPlane = camera.farClipPlane;

		// The reference point is NDC (1, 1, 1) mapped back through the view-projection at entry, a
		// corner of the starting frustum's far plane; it stays fixed while candidates change.
		var inverseCameraMatrix
			= (Matrix4x4.Perspective(camera.fieldOfView, camera.aspect, camera.nearClipPlane, camera.farClipPlane)
			* camera.worldToCameraMatrix).inverse;
		var cameraPosition = inverseCameraMatrix.MultiplyPoint(Vector3.one);

		// Every bit below the sign is set, so the sign stays clear and each candidate is
		// non-negative.
		uint decimalBit = uint.MaxValue / 2;
		for (int i = 30; i >= 0; --i) {
			uint nextDecimalBit = 1u << i;

			decimalBit ^= nextDecimalBit;
			float candidate = math.asfloat(decimalBit);
			// Bypass if the value is NaN or infinity, or larger than the safety threshold.
			if (math.isinf(candidate) || math.isnan(candidate) || candidate > safety) continue;

			camera.farClipPlane = candidate;
			if (camera.TryGetCullingParameters(false, out var cullingParameters)
				&& context.Cull(ref cullingParameters).ComputeDirectionalShadowMatricesAndCullingPrimitives(0, 0, 1,
				Vector3.zero, 0, 0f, out _, out _, out var shadowSplitData)
			) {
				// Determine whether the split sphere covers the camera position.
				var cullingSphere = shadowSplitData.cullingSphere;
				// Containing the point, or a NaN radius, keeps the smaller value; otherwise the
				// bit is restored and the radius recorded, so sphereSize ends as the radius of the
				// last candidate that failed to contain the point, or 0 if none did.
				if (math.isnan(cullingSphere.w) || Vector3.Distance(cameraPosition, cullingSphere) < cullingSphere.w) continue;
				decimalBit ^= nextDecimalBit;
				sphereSize = cullingSphere.w;
			} else {
				// A failed cull or shadow setup restores the bit like an uncovered point but
				// leaves sphereSize unchanged.
				decimalBit ^= nextDecimalBit;
			}
		}

		camera.farClipPlane = farClipPlane;

		return math.asfloat(decimalBit);
	}

	#region Field of view + moving backward = Effects (combine to get best of both)
	/// <summary>
	/// Calculates the height given the field of view and distance.
	/// </summary>
	/// <param name="fieldOfView">FOV in Degrees</param>
	/// <param name="distance"></param>
	/// <returns></returns>
	public static float height(float fieldOfView, float distance)
	{
		// Example: 90 degrees at distance 1 gives 2 * tan(45°) = 2.
		return 2f * distance * math.tan(fieldOfView / 2f * Mathf.Deg2Rad);
	}

	/// <summary>
	/// Calculates the angle given the height and distance.
	/// </summary>
	/// <param name="height"></param>
	/// <param name="distance"></param>
	/// <returns>Angle in Degrees</returns>
	public static float angle(float height, float distance)
	{
		// Inverse of height: height 2 at distance 1 gives 2 * atan(1) = 90 degrees.
		return 2f * math.atan(height / 2f / distance) * Mathf.Rad2Deg;
	}

	public static Matrix4x4 offsetMatrix(float maxDistance, float range, float offsetFraction)
	{
		// Shifts along -z by (1 - offsetFraction) of the shadow near distance maxDistance -
		// range/2; with 100 and 60 that is 70, so offsetFraction 1 gives no shift and 0 gives -70.
		return Matrix4x4.Translate(new Vector3(0f, 0f, -(1f - offsetFraction) * (maxDistance - range / 2f)));
	}

	public static Matrix4x4 offsetMatrix2(float nearClipPlane, float offsetFraction)
	{
		return Matrix4x4.Translate(new Vector3(0f, 0f, -(1f - offsetFraction) * nearClipPlane));
	}

	public static float croppedFov(float fieldOfView, float maxDistance, float range, float offsetFraction)
	{
		// Since angle(height(fov, k), 1) = 2 atan(k tan(fov/2)), this scales the half-angle
		// tangent by k = (far - shift) / far, with far = maxDistance + range/2 and shift as in
		// offsetMatrix. Example: fov 20, 100, 60, offsetFraction 0 gives k = 60/130 and about 9.3
		// degrees; offsetFraction 1 keeps 20.
		return angle(height(fieldOfView, (maxDistance + range / 2f - (1f - offsetFraction) * (maxDistance - range / 2f))
			/ (maxDistance + range / 2f)), 1f);
	}

	public static Matrix4x4 croppedMatrix2(float fieldOfView, float aspect, float nearClipPlane, float farClipPlane,
		float offsetFraction)
	{
		// Same narrowing with the clip planes given directly, using the offsetMatrix2 shift; the
		// clip planes of the result are unchanged.
		return Matrix4x4.Perspective(angle(height(fieldOfView,
			(farClipPlane - (1f - offsetFraction) * nearClipPlane) / farClipPlane), 1f), aspect, nearClipPlane, farClipPlane);
	}
	#endregion // Field of view + moving backward = Effects (combine to get best of both)

	public static bool tryGetShadowSplitData(ScriptableRenderContext context, Camera camera,
		out ShadowSplitData shadowSplitData)
	{
		// Culls with the camera's current parameters and requests split 0 of one cascade for light
		// index 0; any failure returns false with a default split.
		if (camera.TryGetCullingParameters(false, out var cullingParameters)) {
			if (context.Cull(ref cullingParameters).ComputeDirectionalShadowMatricesAndCullingPrimitives(0, 0, 1,
				Vector3.zero, 0, 0f, out _, out _, out shadowSplitData)
			) {
				return true;
			}
		}
		shadowSplitData = default;
		return false;
	}
	#endregion // Math Functions
	#region Monobehaviour Functions
	private void OnEnable()
	{
		prevResolution = -1;
	}
	private void OnDisable()
	{
	}
	#endregion // Monobehaviour Functions
	#region Render Functions
	public void BeginCameraRendering(ScriptableRenderContext context, Camera camera)
	{
		if (camera != GetComponent<Camera>()) return;

		var resolution = math.int2(camera.pixelWidth, camera.pixelHeight);
		if (shadowSettings.fieldOfView != prevShadowSettings.fieldOfView
			|| shadowSettings.maxDistance != prevShadowSettings.maxDistance
			|| shadowSettings.range != prevShadowSettings.range
			|| prevResolution.x != resolution.x || prevResolution.y != resolution.y
		) {
			// Force aspect for same reference between UniversalRenderPipeline.cs and here.
			camera.aspect = resolution.x / (float)resolution.y;
			// Aspect is set first because CalculateShadowCullingCache reads camera.aspect; that
			// call also leaves the camera's field of view, clip planes and projection matrix
			// rewritten.
			shadowCullingCache = CalculateShadowCullingCache(shadowSettings, useFarClipPlaneExtension, useOffset, useCrop,
				context, camera);

			prevShadowSettings.fieldOfView = shadowSettings.fieldOfView;
			prevShadowSettings.maxDistance = shadowSettings.maxDistance;
			prevShadowSettings.range = shadowSettings.range;
			prevResolution = resolution;
		}
	}
	public static ShadowCullingCache CalculateShadowCullingCache(ShadowSettings shadowSettings,
		bool useFarClipPlaneExtension, bool useOffset, bool useCrop,
		ScriptableRenderContext context, Camera camera)
	{
		var shadowCache = new ShadowCullingCache();
		shadowCache.fieldOfView = shadowSettings.fieldOfView;
		shadowCache.aspect = camera.aspect;
		shadowCache.nearClipPlane = shadowSettings.maxDistance - shadowSettings.range / 2f;
		shadowCache.farClipPlane = shadowSettings.maxDistance + shadowSettings.range / 2f;
		shadowCache.projectionMatrix = Matrix4x4.Perspective(shadowCache.fieldOfView, shadowCache.aspect,
			shadowCache.nearClipPlane, shadowCache.farClipPlane);

		// "ortho size" is for calculating the far clip plane extension.
		// Theoretically, width and height of near, middle and far panes should be same because of perspective.
		// If the front is forced to be larger than the back, things will flip around weirdly.
		var orthoSize = 1f / math.abs(math.float2(shadowCache.projectionMatrix.m00, shadowCache.projectionMatrix.m11));

		// Assigning projectionMatrix makes the camera use it as a custom projection, so the cull
		// below sees the shadow frustum.
		camera.fieldOfView = shadowCache.fieldOfView;
		camera.aspect = shadowCache.aspect;
		camera.nearClipPlane = shadowCache.nearClipPlane;
		camera.farClipPlane = shadowCache.farClipPlane;
		camera.projectionMatrix = shadowCache.projectionMatrix;

		// Whether the far plane is extended is read from the CompositorParams component found on
		// the camera.
		var compositorParams = camera.GetComponent<CompositorParams>();
		if (compositorParams && compositorParams.useFarClipPlaneExtension) {
			// orthoSize is half-width and half-height at distance 1. Example: fov 20, aspect 1
			// gives tan 10° ≈ 0.176, length(0.353, 0.353, 1) ≈ 1.118, scale ≈ 1.059, so far
			// becomes 70 + 60 * 1.059 ≈ 133.5.
			var scale = math.length(math.float3(orthoSize * 2f, 1f)) * 0.5f + 0.5f;
			var farClipPlaneWithRange = shadowCache.nearClipPlane + shadowSettings.range * scale;
			shadowCache.farClipPlane = farClipPlaneWithRange;
			camera.farClipPlane = shadowCache.farClipPlane;
		}

		// The diameter of the shadow culling sphere is spread across the shadowmap resolution.
		var sphereRadius = tryGetShadowSplitData(context, camera, out var shadowSplitData)
			? shadowSplitData.cullingSphere.w : 0f;
		// With no split data the radius is 0 and the float division yields infinity. Example: a
		// 2048 shadowmap over radius 50 gives 20.48 texels per meter.
		shadowCache.resolutionPerMeter = UniversalRenderPipeline.asset.mainLightShadowmapResolution /
			(sphereRadius * 2f);
		return shadowCache;
	}
	#endregion // Render Functions
	/// <summary>
	/// Draws the 12 edges of the cube [-1, 1]^3 mapped through mat; corner i takes x, y, z from
	/// bits 0, 1, 2 of i, and each line joins corners differing in one bit.
	/// </summary>
	void Wires(Matrix4x4 mat)
	{
		var points = new Vector3[8];
		for (int i = 0; i < 8; ++i) {
			points[i] = mat.MultiplyPoint(math.float3(i / math.int3(1, 2, 4) % 2) * 2f - 1f);
		}
		Debug.DrawLine(points[0], points[1]);
		Debug.DrawLine(points[0], points[2]);
		Debug.DrawLine(points[1], points[3]);
		Debug.DrawLine(points[2], points[3]);
		Debug.DrawLine(points[0], points[4]);
		Debug.DrawLine(points[1], points[5]);
		Debug.DrawLine(points[2], points[6]);
		Debug.DrawLine(points[3], points[7]);
		Debug.DrawLine(points[4], points[5]);
		Debug.DrawLine(points[4], points[6]);
		Debug.DrawLine(points[5], points[7]);
		Debug.DrawLine(points[6], points[7]);
	}

	/// <summary>
	/// x and y are first placed inside rec, in 0..1 units, before the map to -1..1, so only the
	/// rectangle's part of the box is drawn, across full depth.
	/// </summary>
	void Wires2(Matrix4x4 mat, Rect rec)
	{
		var points = new Vector3[8];
		for (int i = 0; i < 8; ++i) {
			var worldPoints = math.float3(i / math.int3(1, 2, 4) % 2);
			worldPoints.xy = math.lerp((float2)rec.min, (float2)rec.max, worldPoints.xy);
			points[i] = mat.MultiplyPoint(worldPoints * 2f - 1f);
		}
		Debug.DrawLine(points[0], points[1]);
		Debug.DrawLine(points[0], points[2]);
		Debug.DrawLine(points[1], points[3]);
		Debug.DrawLine(points[2], points[3]);
		Debug.DrawLine(points[0], points[4]);
		Debug.DrawLine(points[1], points[5]);
		Debug.DrawLine(points[2], points[6]);
		Debug.DrawLine(points[3], points[7]);
		Debug.DrawLine(points[4], points[5]);
		Debug.DrawLine(points[4], points[6]);
		Debug.DrawLine(points[5], points[7]);
		Debug.DrawLine(points[6], points[7]);
	}

	void OnDrawGizmosSelected()
	{
		Wires(BlitRendererFeature.debugMatrixA.inverse);
		Wires(BlitRendererFeature.debugMatrixB.inverse);
		Wires2(BlitRendererFeature.debugMatrixB.inverse, BlitRendererFeature.debugRectA);
		Wires2(BlitRendererFeature.debugMatrixB.inverse, BlitRendererFeature.debugRectB);
	}
	#endregion // Functions
}
