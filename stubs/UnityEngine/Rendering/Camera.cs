// Stand-in for UnityEngine.Camera and GeometryUtility: stored settings; projectionMatrix from
// fov/aspect/near/far (or the orthographic size) unless set, worldToCameraMatrix from the transform unless
// set, cullingMatrix their product unless set; points and rays go through those matrices; Camera.main is the
// first enabled camera tagged "MainCamera" (cameras register as they are enabled); the pre-cull/render
// callbacks are kept but never raised; Render is a no-op. GeometryUtility computes frustum planes and
// plane/box tests for real.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		internal Camera() { } // reached by reflection (AddComponent)

		public delegate void CameraCallback(Camera cam);
		public static CameraCallback onPreCull;
		public static CameraCallback onPreRender;
		public static CameraCallback onPostRender;

		float m_Aspect = -1f;
		bool m_HasProjection, m_HasWorldToCamera, m_HasCulling;
		Matrix4x4 m_Projection, m_WorldToCamera, m_Culling;
		Dictionary<CameraEvent, List<CommandBuffer>> m_CommandBuffers;

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public int cullingMask { get; set; } = -1;
		public RenderTexture targetTexture { get; set; }
		public DepthTextureMode depthTextureMode { get; set; }
		public bool allowHDR { get; set; } = true;
		public bool allowMSAA { get; set; } = true;
		public CameraType cameraType { get; set; } = CameraType.Game;

		// Pixel size: the target texture's, else the screen's.
		public int pixelWidth => targetTexture != null ? targetTexture.width : Math.Max(1, Screen.width);
		public int pixelHeight => targetTexture != null ? targetTexture.height : Math.Max(1, Screen.height);

		public float aspect {
			get => m_Aspect > 0f ? m_Aspect : (float)pixelWidth / pixelHeight;
			set => m_Aspect = value;
		}
		public void ResetAspect() { m_Aspect = -1f; }

		public Matrix4x4 projectionMatrix {
			get {
				if (m_HasProjection) return m_Projection;
				if (orthographic) {
					float h = orthographicSize, w = h * aspect;
					return Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane);
				}
				return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
			}
			set { m_Projection = value; m_HasProjection = true; }
		}
		public void ResetProjectionMatrix() { m_HasProjection = false; }

		// Camera space looks down -z (OpenGL convention), scale ignored.
		public Matrix4x4 worldToCameraMatrix {
			get => m_HasWorldToCamera ? m_WorldToCamera
				: Matrix4x4.Scale(new Vector3(1, 1, -1)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
			set { m_WorldToCamera = value; m_HasWorldToCamera = true; }
		}
		public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;
		public void ResetWorldToCameraMatrix() { m_HasWorldToCamera = false; }

		public Matrix4x4 cullingMatrix {
			get => m_HasCulling ? m_Culling : projectionMatrix * worldToCameraMatrix;
			set { m_Culling = value; m_HasCulling = true; }
		}
		public void ResetCullingMatrix() { m_HasCulling = false; }

		// Oblique near plane (clip plane in camera space) folded into the projection matrix.
		public Matrix4x4 CalculateObliqueMatrix(Vector4 clipPlane) {
			var p = projectionMatrix;
			var q = p.inverse * new Vector4(Mathf.Sign(clipPlane.x), Mathf.Sign(clipPlane.y), 1f, 1f);
			var c = clipPlane * (2f / Vector4.Dot(clipPlane, q));
			p.m20 = c.x - p.m30;
			p.m21 = c.y - p.m31;
			p.m22 = c.z - p.m32;
			p.m23 = c.w - p.m33;
			return p;
		}

		// Points: world <-> viewport (0..1, z = distance in front of the camera) <-> screen (pixels).
		public Vector3 WorldToViewportPoint(Vector3 position) {
			var view = worldToCameraMatrix.MultiplyPoint(position);
			var clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
			float w = clip.w != 0f ? clip.w : 1f;
			return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -view.z);
		}
		internal Vector3 WorldToScreenPoint(Vector3 position) {
			var v = WorldToViewportPoint(position);
			return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
		}
		internal Vector3 ViewportToWorldPoint(Vector3 position) {
			// A point on the near plane in camera space, then moved along its ray to depth z.
			var near = projectionMatrix.inverse * new Vector4(position.x * 2f - 1f, position.y * 2f - 1f, -1f, 1f);
			Vector3 p = new Vector3(near.x, near.y, near.z) / (near.w != 0f ? near.w : 1f);
			Vector3 camPoint = orthographic ? new Vector3(p.x, p.y, -position.z) : p * (position.z / (-p.z != 0f ? -p.z : 1f));
			return cameraToWorldMatrix.MultiplyPoint(camPoint);
		}
		internal Ray ViewportPointToRay(Vector3 position) {
			var near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			var far = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
			return new Ray(near, (far - near).normalized);
		}
		public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));

		// Live cameras: the enabled ones on active objects, in the order they were enabled.
		static readonly List<Camera> s_Enabled = new List<Camera>();
		internal override void OnEngineEnable() { if (!s_Enabled.Contains(this)) s_Enabled.Add(this); }
		internal override void OnEngineDisable() { s_Enabled.Remove(this); }
		internal override void OnEngineDestroy() { s_Enabled.Remove(this); }
		internal static void ResetRegistry() { s_Enabled.Clear(); current = null; }

		public static Camera main {
			get {
				foreach (var c in s_Enabled)
					if (c != null && c.gameObject.tag == "MainCamera") return c;
				return null;
			}
		}
		public static Camera current { get; internal set; }

		public void Render() { }

		// Command buffers are kept per event; nothing executes them.
		public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer) {
			m_CommandBuffers ??= new Dictionary<CameraEvent, List<CommandBuffer>>();
			if (!m_CommandBuffers.TryGetValue(evt, out var list)) m_CommandBuffers[evt] = list = new List<CommandBuffer>();
			list.Add(buffer);
		}
		public void RemoveCommandBuffers(CameraEvent evt) { m_CommandBuffers?.Remove(evt); }

		public bool TryGetCullingParameters(bool stereoAware, out ScriptableCullingParameters cullingParameters) {
			cullingParameters = new ScriptableCullingParameters();
			return true;
		}
	}

	// Frustum planes and plane/box tests, as Unity computes them (planes point inwards).
	public static class GeometryUtility
	{
		public static Plane[] CalculateFrustumPlanes(Camera camera) => CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix);
		public static void CalculateFrustumPlanes(Camera camera, Plane[] planes) => CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix, planes);
		public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix) {
			var planes = new Plane[6];
			CalculateFrustumPlanes(worldToProjectionMatrix, planes);
			return planes;
		}
		public static void CalculateFrustumPlanes(Matrix4x4 m, Plane[] planes) {
			if (planes.Length != 6) throw new ArgumentException();
			var r0 = m.GetRow(0); var r1 = m.GetRow(1); var r2 = m.GetRow(2); var r3 = m.GetRow(3);
			planes[0] = Make(r3 + r0); // left
			planes[1] = Make(r3 - r0); // right
			planes[2] = Make(r3 + r1); // bottom
			planes[3] = Make(r3 - r1); // top
			planes[4] = Make(r3 + r2); // near
			planes[5] = Make(r3 - r2); // far
		}
		static Plane Make(Vector4 v) {
			var n = new Vector3(v.x, v.y, v.z);
			float len = n.magnitude;
			if (len <= 0f) return new Plane(Vector3.up, 0f);
			return new Plane(n / len, v.w / len);
		}

		// True if the box is inside or crosses every plane.
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds) {
			Vector3 c = bounds.center, e = bounds.extents;
			foreach (var p in planes) {
				var n = p.normal;
				float r = e.x * Mathf.Abs(n.x) + e.y * Mathf.Abs(n.y) + e.z * Mathf.Abs(n.z);
				if (Vector3.Dot(n, c) + p.distance + r < 0f) return false;
			}
			return true;
		}
	}
}
