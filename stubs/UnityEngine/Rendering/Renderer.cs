// Stand-in for UnityEngine.Renderer and its kinds (MeshRenderer, SkinnedMeshRenderer, LineRenderer,
// TrailRenderer, ParticleSystemRenderer): stored values; material(s) is a per-renderer copy of the shared
// material made on first access; property blocks are copied in and out; bounds come from the mesh bounds
// through the transform unless set; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Renderer : Component
	{
		internal Renderer() { }

		Material[] m_Materials = new Material[0];
		bool[] m_Instanced = new bool[0];
		MaterialPropertyBlock m_Block;
		Dictionary<int, MaterialPropertyBlock> m_BlocksPerMaterial;
		bool m_HasBounds, m_HasLocalBounds;
		Bounds m_Bounds, m_LocalBounds;

		public bool enabled { get; set; } = true;
		public bool forceRenderingOff { get; set; }
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public int realtimeLightmapIndex { get; set; } = -1;
		public Vector4 realtimeLightmapScaleOffset { get; set; } = new Vector4(1, 1, 0, 0);
		public int sortingOrder { get; set; }

		// No camera draws anything, so "visible" means it would be drawn: enabled on an active object.
		public bool isVisible => enabled && !forceRenderingOff && gameObject != null && gameObject.activeInHierarchy;

		public Matrix4x4 localToWorldMatrix => transform.localToWorldMatrix;

		// World bounds: a stored value if set, else the local bounds (the mesh's) through the transform.
		public Bounds bounds {
			get => m_HasBounds ? m_Bounds : TransformBounds(localBounds, BoundsMatrix);
			set { m_Bounds = value; m_HasBounds = true; }
		}
		public Bounds localBounds {
			get => m_HasLocalBounds ? m_LocalBounds : DefaultLocalBounds();
			set { m_LocalBounds = value; m_HasLocalBounds = true; }
		}

		internal virtual Matrix4x4 BoundsMatrix => localToWorldMatrix;
		internal virtual Bounds DefaultLocalBounds() {
			var filter = GetComponent<MeshFilter>();
			var mesh = filter != null ? filter.sharedMesh : null;
			return mesh != null ? mesh.bounds : default;
		}

		static Bounds TransformBounds(Bounds b, Matrix4x4 m) {
			Vector3 c = m.MultiplyPoint3x4(b.center), e = b.extents;
			var ext = new Vector3(
				Mathf.Abs(m.m00) * e.x + Mathf.Abs(m.m01) * e.y + Mathf.Abs(m.m02) * e.z,
				Mathf.Abs(m.m10) * e.x + Mathf.Abs(m.m11) * e.y + Mathf.Abs(m.m12) * e.z,
				Mathf.Abs(m.m20) * e.x + Mathf.Abs(m.m21) * e.y + Mathf.Abs(m.m22) * e.z);
			return new Bounds(c, ext * 2f);
		}

		// Materials: the shared ones, and per-renderer copies made on first access of material(s).
		public Material sharedMaterial {
			get => m_Materials.Length > 0 ? m_Materials[0] : null;
			set => SetSlot(0, value, false);
		}
		public Material[] sharedMaterials {
			get => (Material[])m_Materials.Clone();
			set => SetAll(value, false);
		}
		public Material material {
			get {
				if (m_Materials.Length == 0) SetSlot(0, null, false);
				Instance(0);
				return m_Materials[0];
			}
			set => SetSlot(0, value, true);
		}
		public Material[] materials {
			get {
				for (int i = 0; i < m_Materials.Length; i++) Instance(i);
				return (Material[])m_Materials.Clone();
			}
			set => SetAll(value, true);
		}

		void Instance(int i) {
			if (m_Instanced[i]) return;
			var src = m_Materials[i];
			var copy = src != null ? new Material(src) : new Material((Shader)null);
			copy.name = (src != null ? src.name : "Default-Material") + " (Instance)";
			m_Materials[i] = copy;
			m_Instanced[i] = true;
		}
		void SetSlot(int i, Material m, bool instanced) {
			if (m_Materials.Length <= i) SetAll(m_Materials, false, i + 1);
			m_Materials[i] = m; m_Instanced[i] = instanced;
		}
		void SetAll(Material[] src, bool instanced, int minLength = 0) {
			int n = Math.Max(src?.Length ?? 0, minLength);
			var mats = new Material[n]; var inst = new bool[n];
			for (int i = 0; src != null && i < src.Length; i++) {
				mats[i] = src[i];
				inst[i] = instanced || (src == m_Materials && m_Instanced[i]);
			}
			m_Materials = mats; m_Instanced = inst;
		}

		// Property blocks: copied in on Set, out on Get (cleared when none was set).
		public void SetPropertyBlock(MaterialPropertyBlock properties) {
			if (properties == null) { m_Block = null; return; }
			m_Block = new MaterialPropertyBlock();
			m_Block.store.CopyFrom(properties.store);
		}
		public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) {
			m_BlocksPerMaterial ??= new Dictionary<int, MaterialPropertyBlock>();
			if (properties == null) { m_BlocksPerMaterial.Remove(materialIndex); return; }
			var b = new MaterialPropertyBlock();
			b.store.CopyFrom(properties.store);
			m_BlocksPerMaterial[materialIndex] = b;
		}
		public void GetPropertyBlock(MaterialPropertyBlock dest) {
			if (m_Block != null) dest.store.CopyFrom(m_Block.store); else dest.Clear();
		}
		public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex) {
			if (m_BlocksPerMaterial != null && m_BlocksPerMaterial.TryGetValue(materialIndex, out var b)) dest.store.CopyFrom(b.store); else dest.Clear();
		}
	}

	public class MeshRenderer : Renderer
	{
		internal MeshRenderer() { } // reached by reflection (AddComponent)

		public Mesh additionalVertexStreams { get; set; }
	}

	public class SkinnedMeshRenderer : Renderer
	{
		internal SkinnedMeshRenderer() { } // reached by reflection (AddComponent)

		float[] m_BlendShapeWeights = new float[0];

		public Mesh sharedMesh { get; set; }
		public Transform rootBone { get; set; }

		// Local bounds are the mesh's, relative to the root bone when there is one.
		internal override Bounds DefaultLocalBounds() => sharedMesh != null ? sharedMesh.bounds : default;
		internal override Matrix4x4 BoundsMatrix => rootBone != null ? rootBone.localToWorldMatrix : localToWorldMatrix;

		public void SetBlendShapeWeight(int index, float value) {
			if (index < 0) throw new ArgumentOutOfRangeException(nameof(index));
			if (m_BlendShapeWeights.Length <= index) Array.Resize(ref m_BlendShapeWeights, index + 1);
			m_BlendShapeWeights[index] = value;
		}
	}

	public class LineRenderer : Renderer
	{
		internal LineRenderer() { } // reached by reflection (AddComponent)

		Vector3[] m_Positions = new Vector3[0];

		public int positionCount { get => m_Positions.Length; set => Array.Resize(ref m_Positions, Math.Max(0, value)); }
		public bool useWorldSpace { get; set; } = true;
		public float widthMultiplier { get; set; } = 1f;

		public void SetPosition(int index, Vector3 position) {
			if (index < 0 || index >= m_Positions.Length) throw new ArgumentOutOfRangeException(nameof(index));
			m_Positions[index] = position;
		}
		public void SetPositions(Vector3[] positions) => Array.Copy(positions, m_Positions, Math.Min(m_Positions.Length, positions.Length));
	}

	public class TrailRenderer : Renderer
	{
		internal TrailRenderer() { } // reached by reflection (AddComponent)

		public float time { get; set; } = 5f;
		public bool emitting { get; set; } = true;
		public void Clear() { }
	}

	public class ParticleSystemRenderer : Renderer
	{
		internal ParticleSystemRenderer() { } // reached by reflection (AddComponent)
	}
}
