/*
 * Computes screen crop rectangles and culling and oblique projection matrices for cameras used in
 * compositing. ClipMeshFast and ClipMeshFastWarped project every mesh vertex, clip each triangle
 * against the four side planes of clip space in ClipPolygonFast, and grow an NDC bound that is
 * mapped to 0..1. TryGetCameraAndCropSettings and its warped variant take camera settings from
 * TryGetParentCameraProperties, reject renderers outside the frustum, intersect the mesh bound
 * with the camera rect, and narrow a culling matrix to that rect. All calls share static scratch
 * buffers, so they must run one at a time.
 */
using UnityEngine;
using Unity.Mathematics;
using System.Collections.Generic;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Serialization;

public static class CompositingUtility
{
	/// <summary>
	/// Seven slots fit the worst case: each of the four planes can add one vertex to a triangle, 3
	/// + 4 = 7.
	/// </summary>
	static float4[] staticInputArray = new float4[7];
	static float4[] staticOutputArray = new float4[7];
	/// <summary>
	/// Reused by CalculateFrustumPlanes, which fills exactly six planes.
	/// </summary>
	static Plane[] workingPlanes = new Plane[6];

	/// <summary>
	/// Sutherland–Hodgman clipping against x = -w, x = w, y = -w and y = w, alternating between the
	/// two scratch arrays; near and far are not clipped. The perspective-divided survivors widen
	/// rect, stored as (minX, minY, maxX, maxY), and a fully clipped triangle leaves rect
	/// unchanged.
	/// </summary>
	public static float4 ClipPolygonFast(float4 input0, float4 input1, float4 input2, float4 rect)
	{
		float4[] inputVertices = staticInputArray;
		inputVertices[0] = input0;
		inputVertices[1] = input1;
		inputVertices[2] = input2;
		int inputCount = 0;

		float4[] outputVertices = staticOutputArray;

		int inputArrayOffset = 0;
		int outputArrayOffset = 0;
		int count = 3;

		// Clip left
		var prev = outputArrayOffset + count - 1;
		// Left plane: w + x is negative outside. prev starts at the last vertex, so the closing
		// edge from vertex 2 to vertex 0 is handled first.
		for (var curr = 0; curr < count; curr++)
		{
			var n = inputVertices[inputArrayOffset + prev];
			var c = inputVertices[inputArrayOffset + curr];
			var n_edge = n.w + n.x;
			var c_edge = c.w + c.x;

			// On a crossing, t = n_edge / (n_edge - c_edge) is where the edge value reaches zero,
			// e.g. n_edge 2 and c_edge -1 give t = 2/3.
			if ((n_edge >= 0.0f) != (c_edge >= 0.0f))
			{
				outputVertices[outputArrayOffset + inputCount++] = math.lerp(n, c, n_edge / (n_edge - c_edge));
			}

			// The crossing is written before the inside vertex, so the polygon keeps its winding.
			if (c_edge >= 0.0f)
			{
				outputVertices[outputArrayOffset + inputCount++] = c;
			}

			prev = curr;
		}

		// This pass's output count becomes the next pass's input; the next pass writes back into
		// inputVertices.
		count = inputCount;
		inputCount = 0;

		prev = outputArrayOffset + count - 1;
		// Right plane: w - x.
		for (var curr = 0; curr < count; curr++)
		{
			var n = outputVertices[outputArrayOffset + prev];
			var c = outputVertices[outputArrayOffset + curr];
			var n_edge = n.w - n.x;
			var c_edge = c.w - c.x;

			if ((n_edge >= 0.0f) != (c_edge >= 0.0f))
			{
				inputVertices[inputArrayOffset + inputCount++] = math.lerp(n, c, n_edge / (n_edge - c_edge));
			}

			if (c_edge >= 0.0f)
			{
				inputVertices[inputArrayOffset + inputCount++] = c;
			}

			prev = curr;
		}

		count = inputCount;
		inputCount = 0;

		// Clip bottom
		 prev = outputArrayOffset + count - 1;
		// Bottom plane: w + y.
		for (var curr = 0; curr < count; curr++)
		{
			var n = inputVertices[inputArrayOffset + prev];
			var c = inputVertices[inputArrayOffset + curr];
			var n_edge = n.w + n.y;
			var c_edge = c.w + c.y;

			if ((n_edge >= 0.0f) != (c_edge >= 0.0f))
			{
				outputVertices[outputArrayOffset + inputCount++] = math.lerp(n, c, n_edge / (n_edge - c_edge));
			}

			if (c_edge >= 0.0f)
			{
				outputVertices[outputArrayOffset + inputCount++] = c;
			}

			prev = curr;
		}

		count = inputCount;
		inputCount = 0;

		prev = outputArrayOffset + count - 1;
		// Top plane: w - y.
		for (var curr = 0; curr < count; curr++)
		{
			var n = outputVertices[outputArrayOffset + prev];
			var c = outputVertices[outputArrayOffset + curr];
			var n_edge = n.w - n.y;
			var c_edge = c.w - c.y;

			if ((n_edge >= 0.0f) != (c_edge >= 0.0f))
			{
				inputVertices[inputArrayOffset + inputCount++] = math.lerp(n, c, n_edge / (n_edge - c_edge));
			}

			if (c_edge >= 0.0f)
			{
				inputVertices[inputArrayOffset + inputCount++] = c;
			}

			prev = curr;
		}

		count = inputCount;
		inputCount = 0;

		// Min max
		for (var index = 0; index < count; index++)
		{
			var v = inputVertices[inputArrayOffset + index];
			// Perspective divide to NDC; after the x passes every survivor has w >= |x|.
			var i_W = 1.0f / v.w;

			var x = v.x * i_W;
			var y = v.y * i_W;

			// The caller's start value (1,1,-1,-1) is an inverted box, so the first vertex sets
			// both min and max.
			rect.x = Mathf.Min(rect.x, x);
			rect.y = Mathf.Min(rect.y, y);
			rect.z = Mathf.Max(rect.z, x);
			rect.w = Mathf.Max(rect.w, y);
		}

		return rect;
	}

	/// <summary>
	/// Sized for 65536 vertices; posis grows when a mesh has more vertices.
	/// </summary>
	static List<Vector3> verts = new List<Vector3>(256*256);
	static float4[] posis = new float4[256*256];
	static List<int> tris = new List<int>(256*256);

	/// <summary>
	/// Gathered by TryGetParentCameraProperties; rect is a 0..1 viewport region.
	/// </summary>
	[System.Serializable]
	public struct CameraSettings
	{
		public float fieldOfView;
		public float aspect;
		public float nearClipPlane;
		public float farClipPlane;
		public Vector3 position;
		public Quaternion rotation;
		public Matrix4x4 view;
		public Matrix4x4 projection;
		public Rect rect;
	}

	/// <summary>
	/// rect is the mesh's 0..1 screen bound after intersection with the camera rect; cull is a
	/// projection narrowed to that rect.
	/// </summary>
	[System.Serializable]
	public struct CropSettings
	{
		public Rect rect;
		public Mesh mesh;
		public Matrix4x4 model;
		public Matrix4x4 cull;
		public Matrix4x4 view;
		public Matrix4x4 projection;
		/// <summary>
		/// World-space plane as (normal, distance), in the form built by GetPlane.
		/// </summary>
		public float4 plane;
	}

	/// <summary>
	/// The NDC bound spans all submeshes and is mapped from -1..1 to 0..1, e.g. x -0.5..0.5 becomes
	/// 0.25..0.75. With nothing visible it stays inverted, yielding a rect of width -1 that callers
	/// reject.
	/// </summary>
	public static Rect ClipMeshFast(float4x4 mvp, Mesh m)
	{
		float4 NDC = math.float4(1.0f, 1.0f, -1.0f, -1.0f);

		m.GetVertices(verts);

		// posis only grows and is reused by later calls.
		if (posis.Length < verts.Count) posis = new float4[verts.Count];

		for (var i = 0; i < verts.Count; i++)
		{
			posis[i] = math.mul(mvp, math.float4(verts[i], 1.0f));
		}

		for (var submesh = 0; submesh < m.subMeshCount; submesh++)
		{
			m.GetTriangles(tris, submesh);

			// Indices are read three at a time as a triangle list.
			for (var index = 0; index < tris.Count / 3; index++)
			{
				NDC = ClipPolygonFast(
					posis[tris[index * 3 + 0]],
					posis[tris[index * 3 + 1]],
					posis[tris[index * 3 + 2]],
					NDC);
			}
		}

		return ToRect(math.saturate(NDC * 0.5f + 0.5f));
	}

	/// <summary>
	/// Same as ClipMeshFast, except every projected vertex first goes through Fish.
	/// </summary>
	public static Rect ClipMeshFastWarped(float4x4 mvp, Mesh m, float aspect, float intensity)
	{
		float4 NDC = math.float4(1.0f, 1.0f, -1.0f, -1.0f);

		m.GetVertices(verts);

		if (posis.Length < verts.Count) posis = new float4[verts.Count];

		for (var i = 0; i < verts.Count; i++)
		{
			posis[i] = Fish(math.mul(mvp, math.float4(verts[i], 1.0f)), aspect, intensity);
		}

		for (var submesh = 0; submesh < m.subMeshCount; submesh++)
		{
			m.GetTriangles(tris, submesh);

			for (var index = 0; index < tris.Count / 3; index++)
			{
				NDC = ClipPolygonFast(
					posis[tris[index * 3 + 0]],
					posis[tris[index * 3 + 1]],
					posis[tris[index * 3 + 2]],
					NDC);
			}
		}

		return ToRect(math.saturate(NDC * 0.5f + 0.5f));
	}

	/// <summary>
	/// Radial warp in NDC: divides out w, stretches x by aspect so the warp is circular, divides xy
	/// by sqrt(1 - r²·intensity), then restores aspect and w. Example: aspect 1, intensity 0.5,
	/// point (0.5,0.5) gives r² 0.5 and factor 1/sqrt(0.75) ≈ 1.155. Intensity 0 leaves points
	/// unchanged; r²·intensity must stay below 1.
	/// </summary>
	public static float4 Fish(float4 x, float aspect, float intensity)
	{
		x.xy /= x.w;
		x.x *= aspect;
		x.xy /= math.sqrt(1 - math.dot(x.xy, x.xy) * intensity);
		x.x /= aspect;
		x.xy *= x.w;

		return x;
	}

	public static float2 Fish(float2 x, float aspect, float intensity)
	{
		x.x *= aspect;
		x.xy /= math.sqrt(1 - math.dot(x.xy, x.xy) * intensity);
		x.x /= aspect;

		return x;
	}

	/// <summary>
	/// The culling mask always comes from source; position and rotation are not copied.
	/// </summary>
	public static void CopyCameraProperties(Camera source, Camera destination)
	{
		destination.fieldOfView = source.fieldOfView;
		destination.aspect = source.aspect;
		destination.nearClipPlane = source.nearClipPlane;
		destination.farClipPlane = source.farClipPlane;
		destination.projectionMatrix = source.projectionMatrix;
		destination.cullingMask = source.cullingMask;
	}

	/// <summary>
	/// Lens values come from properties, but cullingMask still comes from source.
	/// </summary>
	public static void CopyCameraProperties(Camera source, Camera destination, CameraSettings properties)
	{
		destination.fieldOfView = properties.fieldOfView;
		destination.aspect = properties.aspect;
		destination.nearClipPlane = properties.nearClipPlane;
		destination.farClipPlane = properties.farClipPlane;
		destination.projectionMatrix = properties.projection;
		destination.cullingMask = source.cullingMask;
	}

	/// <summary>
	/// Precedence is CompositorParams, then BridgeCamera, then the Scene view with a full (0,0,1,1)
	/// rect; any other camera returns false.
	/// </summary>
	public static bool TryGetParentCameraProperties(Camera camera, out CameraSettings properties)
	{
		var subCam = camera.GetComponent<CompositorParams>();
		var bridgeCam = camera.GetComponent<BridgeCamera>();

		if (subCam)
		{
			// Flipping z turns worldToLocal into the -z-forward convention of worldToCameraMatrix;
			// projection is rebuilt from the CompositorParams lens with the camera's aspect.
			properties = new CameraSettings
			{
				fieldOfView = subCam.fieldOfView,
				aspect = camera.aspect,
				nearClipPlane = subCam.nearClipPlane,
				farClipPlane = subCam.farClipPlane,
				position = camera.transform.position,
				rotation = camera.transform.rotation,
				view = Matrix4x4.Scale(new Vector3(1, 1, -1)) * camera.transform.worldToLocalMatrix,
				projection = Matrix4x4.Perspective(subCam.fieldOfView, camera.aspect, subCam.nearClipPlane, subCam.farClipPlane),
				rect = new Rect(subCam.rects.x, subCam.rects.y, subCam.rects.width, subCam.rects.height),
			};

			return true;
		}
		else if (bridgeCam)
		{
			properties = new CameraSettings
			{
				fieldOfView = camera.fieldOfView,
				aspect = camera.aspect,
				nearClipPlane = camera.nearClipPlane,
				farClipPlane = camera.farClipPlane,
				position = camera.transform.position,
				rotation = camera.transform.rotation,
				view = bridgeCam.view,
				projection = bridgeCam.projection,
				rect = new Rect(bridgeCam.crop.rect.x, bridgeCam.crop.rect.y, bridgeCam.crop.rect.width, bridgeCam.crop.rect.height),
			};

			return true;
		}
		else
		{
			// special Scene view handling
			if (camera.cameraType == CameraType.SceneView)
			{
				properties = new CameraSettings
				{
					fieldOfView = camera.fieldOfView,
					aspect = camera.aspect,
					nearClipPlane = camera.nearClipPlane,
					farClipPlane = camera.farClipPlane,
					position = camera.transform.position,
					rotation = camera.transform.rotation,
					view = camera.worldToCameraMatrix,
					projection = camera.projectionMatrix,
					rect = new Rect(0, 0, 1, 1),
				};

				return true;
			}

			properties = default;

			return false;
		}
	}


	/// <summary>
	/// Rows 0 and 1 set clip x and y and row 2 sets depth, so xy takes the cropped screen mapping
	/// while z takes the cropped depth.
	/// </summary>
	public static Matrix4x4 ToggleCropMatrix(Matrix4x4 uncropped, Matrix4x4 cropped, bool xy, bool z)
	{
		Matrix4x4 projection = uncropped;

		if (xy)
		{
			projection.SetRow(0, cropped.GetRow(0));
			projection.SetRow(1, cropped.GetRow(1));
		}

		if (z)
		{
			projection.SetRow(2, cropped.GetRow(2));
		}

		return projection;
	}

	public static bool TryGetCameraAndCropSettings(Camera camera, Renderer renderer, float4 plane, out CameraSettings settings, out CropSettings crop)
	{
		crop = default;

		// sort out camera properties
		if (TryGetParentCameraProperties(camera, out settings) == false)
		{
			return false;
		}

		crop.rect = settings.rect;

		crop.plane = plane;

		crop.view = settings.view;
		crop.projection = settings.projection;

		// Row 2 (0,0,-1,-2) with the usual fourth row (0,0,-1,0) maps view z = -1 to depth -1 and
		// approaches 1 as z goes to -infinity; it is then made oblique to plane.
		crop.cull = settings.projection;
		crop.cull.SetRow(2, math.float4(0, 0, -1, -2));
		crop.cull = CalculateObliqueMatrix(crop.cull, settings.view, crop.plane);

		// Unity's bool conversion also treats destroyed objects as absent.
		if (renderer == false)
		{
			return false;
		}

		var mf = renderer.GetComponent<MeshFilter>();

		if (mf == false)
		{
			return false;
		}

		crop.mesh = mf.sharedMesh;

		if (crop.mesh == false)
		{
			return false;
		}

		var viewProjection = settings.projection * settings.view;
		GeometryUtility.CalculateFrustumPlanes(viewProjection, workingPlanes);

		if (!GeometryUtility.TestPlanesAABB(workingPlanes, renderer.bounds))
		{
			return false;
		}

		crop.model = renderer.localToWorldMatrix;

		// Flips the mesh bound vertically and intersects it with the camera rect.
		crop.rect = Min(Flip(ClipMeshFast(math.mul(math.mul(crop.projection, crop.view), crop.model), crop.mesh)), crop.rect);

		if (crop.rect.width <= 0 || crop.rect.height <= 0)
		{
			return false;
		}

		// Flip converts back before narrowing cull to the crop.
		crop.cull = CullingMatrix(crop.cull, Flip(crop.rect));

		return true;
	}

	/// <summary>
	/// Unlike the unwarped variant, cull is not made oblique, and the frustum test uses the
	/// replaced depth row.
	/// </summary>
	public static bool TryGetCameraAndCropSettingsWarped(Camera mainCam, CompositorParams subCam, Renderer renderer, out CameraSettings settings, out CropSettings crop)
	{
		crop = default;

		// sort out camera properties
		if (TryGetParentCameraProperties(mainCam, out settings) == false)
		{
			return false;
		}

		if (renderer == false)
		{
			return false;
		}

		var mf = renderer.GetComponent<MeshFilter>();

		if (mf == false)
		{
			return false;
		}

		crop.mesh = mf.sharedMesh;
		if (crop.mesh == false)
		{
			return false;
		}

		var mainParams = mainCam.GetComponent<CompositorParams>();
		if (mainParams == false)
		{
			return false;
		}

		Matrix4x4 projection = settings.projection;
		projection.SetRow(2, math.float4(0, 0, -1, -2));

		var viewProjection = projection * settings.view;
		GeometryUtility.CalculateFrustumPlanes(viewProjection, workingPlanes);

		if (!GeometryUtility.TestPlanesAABB(workingPlanes, renderer.bounds))
		{
			return false;
		}

		crop.projection = settings.projection;
		crop.view = settings.view;
		crop.model = renderer.localToWorldMatrix;

		projection = crop.projection;
		projection.SetRow(2, math.float4(0, 0, -1, -2));

		// Warp intensity is the difference in param.x between the two cameras. mainCam has
		// CompositorParams here, as checked above.
		crop.rect = Min(Flip(ClipMeshFastWarped(math.mul(math.mul(projection, crop.view), crop.model), crop.mesh, (float)mainCam.pixelWidth/mainCam.pixelHeight, subCam.param.x - mainParams.param.x)), settings.rect);

		if (crop.rect.width <= 0 || crop.rect.height <= 0)
		{
			return false;
		}

		crop.cull = settings.projection;
		crop.cull.SetRow(2, math.float4(0, 0, -1, -2));
		crop.cull = CullingMatrix(crop.cull, Flip(crop.rect));

		return true;
	}

	/// <summary>
	/// Example: normal (0,1,0) at (0,2,0) gives (0,1,0,-2); with a unit normal, dot(plane, (p,1))
	/// is signed distance.
	/// </summary>
	public static float4 GetPlane(float3 normal, float3 position)
	{
		return math.float4(normal, -math.dot(normal, position));
	}

	/// <summary>
	/// Reflects position by twice its signed distance, e.g. plane (0,1,0,-2) sends (0,5,0) to
	/// (0,-1,0). The rotation is turned 180° about the normal and 180° about local y.
	/// </summary>
	public static void MirrorTransform(float3 position, quaternion rotation, float4 plane, out float3 mirroredPosition, out quaternion mirroredRotation)
	{
		mirroredPosition = position - plane.xyz * math.dot(plane, math.float4(position, 1f)) * 2;

		float3 normal = plane.xyz;

		mirroredRotation = math.mul(math.mul(math.quaternion(normal.x, normal.y, normal.z, 0), rotation), math.quaternion(0, 1, 0, 0));
	}

	/// <summary>
	/// Makes rect fill clip space, given fourth row (0,0,-1,0). Example: rect (0.5,0,0.5,1) doubles
	/// c0.x and adds 1 to c2.x, so NDC x' = 2x - 1 maps 0..1 to -1..1.
	/// </summary>
	public static float4x4 CullingMatrix(float4x4 projection, Rect rect)
	{
		projection.c0.x /= rect.width;
		projection.c1.y /= rect.height;

		projection.c2.x += ((rect.x * 2 - 1) / rect.width) + 1;
		projection.c2.y += ((rect.y * 2 - 1) / rect.height) + 1;

		return projection;
	}

	public static float4x4 CullingMatrix(Camera camera, float4 plane)
	{
		// Row-vector times cameraToWorld turns a world plane into the camera-space plane that
		// Camera.CalculateObliqueMatrix takes.
		return (float4x4)camera.CalculateObliqueMatrix(math.mul(plane, camera.cameraToWorldMatrix));
	}

	public static float4x4 CullingMatrix2(Camera camera, float4 plane)
	{
		return CalculateObliqueMatrix(camera.projectionMatrix, camera.worldToCameraMatrix, plane);
	}

	public static Matrix4x4 CalculateObliqueMatrix(Matrix4x4 projection, Matrix4x4 view, float4 plane)
	{
		// Converts the world plane to camera space, as in the camera-based overload.
		plane = math.mul(plane, math.inverse(view));

		// The incoming depth row is always discarded before inversion.
		projection.SetRow(2, math.float4(0, 0, -1, -2));

		// Calculate the clip-space corner point opposite the clipping plane
		// as (sgn(clipPlane.x), sgn(clipPlane.y), 1, 1) and
		// transform it into camera space by multiplying it
		// by the inverse of the projection matrix

		var q = math.mul(math.inverse(projection), math.float4(math.sign(plane.xy), 1, 1));
		// q is the clip corner opposite the plane in camera space; a zero plane.x or plane.y gives
		// sign 0.
		var c = plane / math.dot(plane, q);

		// Row 2 = 2c - row 3 puts the near plane on the clip plane.
		projection.SetRow(2, c * 2 - (float4)projection.GetRow(3));

		return projection;
	}

	public static Matrix4x4 CalculateObliqueMatrix(Matrix4x4 projection, Vector4 clipPlane, float sideSign)
	{
		Vector4 q = projection.inverse * new Vector4(
			math.sign(clipPlane.x),
			math.sign(clipPlane.y),
			1.0f,
			1.0f
		);
		// The factor 2 is folded into c here.
		Vector4 c = clipPlane * (2.0F / (Vector4.Dot(clipPlane, q)));
		// third row = clip plane - fourth row
		projection[2] = c.x + Mathf.Sign(sideSign) * projection[3];
		projection[6] = c.y + Mathf.Sign(sideSign) * projection[7];
		projection[10] = c.z + Mathf.Sign(sideSign) * projection[11];
		projection[14] = c.w + Mathf.Sign(sideSign) * projection[15];

		return projection;
	}

	/// <summary>
	/// Intersection, e.g. (0,0,0.6,1) with (0.5,0,0.5,1) gives (0.5,0,0.1,1); disjoint rects give a
	/// non-positive width.
	/// </summary>
	public static Rect Min(Rect a, Rect b)
	{
		return Rect.MinMaxRect(math.max(a.xMin, b.xMin), math.max(a.yMin, b.yMin), math.min(a.xMax, b.xMax), math.min(a.yMax, b.yMax));
	}

	/// <summary>
	/// Mirrors y in 0..1 space, e.g. y 0.1 with height 0.3 becomes y 0.6; applying it twice
	/// restores the rect.
	/// </summary>
	public static Rect Flip(Rect r)
	{
		return new Rect(r.x, 1.0f - r.height - r.y, r.width, r.height);
	}

	/// <summary>
	/// Reads v as (xMin, yMin, xMax, yMax).
	/// </summary>
	public static Rect ToRect(float4 v)
	{
		return Rect.MinMaxRect(v.x, v.y, v.z, v.w);
	}
}
