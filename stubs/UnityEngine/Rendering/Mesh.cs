// Stand-in for UnityEngine.Mesh, MeshFilter and BoneWeight: the mesh keeps its arrays (vertices, normals,
// tangents, uv..uv4, colours, sub-mesh indices, bone weights, blend shapes); bounds follow the vertices and
// indices as set; RecalculateNormals/Bounds compute for real; uploading is a no-op.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public struct BoneWeight
	{
		public float weight0, weight1, weight2, weight3;
		public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
	}

	public sealed class Mesh : Object
	{
		sealed class SubMesh { public int[] indices = new int[0]; public MeshTopology topology = MeshTopology.Triangles; }
		sealed class BlendShapeFrame { public float weight; public Vector3[] dv, dn, dt; }
		sealed class BlendShape { public string name; public List<BlendShapeFrame> frames = new List<BlendShapeFrame>(); }

		// Arrays are replaced, never written in place, so getters can hand out copies cheaply.
		Vector3[] m_Vertices = new Vector3[0];
		Vector3[] m_Normals = new Vector3[0];
		Vector4[] m_Tangents = new Vector4[0];
		Color[] m_Colors = new Color[0];
		Vector4[][] m_UVs = new Vector4[4][];
		List<SubMesh> m_SubMeshes = new List<SubMesh> { new SubMesh() };
		BoneWeight[] m_BoneWeights = new BoneWeight[0];
		List<BlendShape> m_BlendShapes = new List<BlendShape>();
		Bounds m_Bounds;

		public Mesh() { name = string.Empty; }

		// A copy with containers of its own (MeshFilter.mesh).
		internal Mesh Duplicate() {
			var m = new Mesh {
				m_Vertices = m_Vertices, m_Normals = m_Normals, m_Tangents = m_Tangents, m_Colors = m_Colors,
				m_UVs = (Vector4[][])m_UVs.Clone(), m_BoneWeights = m_BoneWeights, m_Bounds = m_Bounds,
				m_BlendShapes = new List<BlendShape>(m_BlendShapes), indexFormat = indexFormat, name = name,
				m_SubMeshes = new List<SubMesh>(),
			};
			foreach (var s in m_SubMeshes) m.m_SubMeshes.Add(new SubMesh { indices = s.indices, topology = s.topology });
			return m;
		}

		public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
		public int vertexCount => m_Vertices.Length;
		public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }

		public int subMeshCount {
			get => m_SubMeshes.Count;
			set {
				if (value < 0) throw new ArgumentException();
				while (m_SubMeshes.Count < value) m_SubMeshes.Add(new SubMesh());
				if (m_SubMeshes.Count > value) m_SubMeshes.RemoveRange(value, m_SubMeshes.Count - value);
			}
		}

		static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

		/// <summary>
		/// No vertex limit is checked here. With the 16-bit index format, Unity refuses a vertex
		/// array too large for 16-bit indices and logs an error; here any count is kept.
		/// </summary>
		public Vector3[] vertices { get => Copy(m_Vertices); set { m_Vertices = Copy(value); RecalculateBounds(); } }
		/// <summary>
		/// An array of any length is kept here. Unity logs an error and refuses normals, colours,
		/// UVs or bone weights whose length does not match the vertex count.
		/// </summary>
		public Vector3[] normals { get => Copy(m_Normals); set => m_Normals = Copy(value); }
		public Color[] colors { get => Copy(m_Colors); set => m_Colors = Copy(value); }
		public BoneWeight[] boneWeights { get => Copy(m_BoneWeights); set => m_BoneWeights = Copy(value); }
		public Vector2[] uv { get => GetUV2(0); set => SetUV2(0, value); }
		public Vector2[] uv2 { get => GetUV2(1); set => SetUV2(1, value); }
		public Vector2[] uv3 { get => GetUV2(2); set => SetUV2(2, value); }
		public Vector2[] uv4 { get => GetUV2(3); set => SetUV2(3, value); }

		Vector2[] GetUV2(int ch) {
			var src = m_UVs[ch] ?? new Vector4[0];
			var r = new Vector2[src.Length];
			for (int i = 0; i < r.Length; i++) r[i] = new Vector2(src[i].x, src[i].y);
			return r;
		}
		void SetUV2(int ch, Vector2[] v) {
			var r = new Vector4[v?.Length ?? 0];
			for (int i = 0; i < r.Length; i++) r[i] = new Vector4(v[i].x, v[i].y, 0, 0);
			m_UVs[ch] = r;
		}

		// All triangle indices of all triangle sub-meshes; setting makes one sub-mesh.
		public int[] triangles {
			get {
				var all = new List<int>();
				foreach (var s in m_SubMeshes) if (s.topology == MeshTopology.Triangles) all.AddRange(s.indices);
				return all.ToArray();
			}
			set {
				subMeshCount = 1;
				// Indices are not checked against vertexCount here, and the count is not checked
				// to be a multiple of three. Unity refuses such arrays with an error, but here an
				// out-of-range index only shows up later, for example as an exception in
				// RecalculateNormals.
				m_SubMeshes[0] = new SubMesh { indices = Copy(value) };
				RecalculateBounds();
			}
		}

		public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
		public void SetVertices(List<Vector3> inVertices) => vertices = inVertices?.ToArray();
		public void GetVertices(List<Vector3> outVertices) { outVertices.Clear(); outVertices.AddRange(m_Vertices); }
		public void SetNormals(Vector3[] inNormals) => normals = inNormals;
		public void SetNormals(List<Vector3> inNormals) => normals = inNormals?.ToArray();
		public void GetNormals(List<Vector3> outNormals) { outNormals.Clear(); outNormals.AddRange(m_Normals); }
		public void SetTangents(Vector4[] inTangents) => m_Tangents = Copy(inTangents);
		public void SetTangents(List<Vector4> inTangents) => m_Tangents = Copy(inTangents?.ToArray());
		public void GetTangents(List<Vector4> outTangents) { outTangents.Clear(); outTangents.AddRange(m_Tangents); }
		public void SetColors(Color[] inColors) => colors = inColors;
		public void SetColors(List<Color> inColors) => colors = inColors?.ToArray();
		public void GetColors(List<Color> outColors) { outColors.Clear(); outColors.AddRange(m_Colors); }
		public void GetBoneWeights(List<BoneWeight> outWeights) { outWeights.Clear(); outWeights.AddRange(m_BoneWeights); }

		// UV channels 0..3 keep four components whatever was set.
		public void SetUVs(int channel, List<Vector2> uvs) => SetUVs(channel, uvs?.ConvertAll(v => new Vector4(v.x, v.y, 0, 0)));
		public void SetUVs(int channel, List<Vector3> uvs) => SetUVs(channel, uvs?.ConvertAll(v => new Vector4(v.x, v.y, v.z, 0)));
		public void SetUVs(int channel, List<Vector4> uvs) => m_UVs[channel] = uvs?.ToArray() ?? new Vector4[0];
		public void GetUVs(int channel, List<Vector2> uvs) { uvs.Clear(); foreach (var v in m_UVs[channel] ?? new Vector4[0]) uvs.Add(new Vector2(v.x, v.y)); }
		public void GetUVs(int channel, List<Vector3> uvs) { uvs.Clear(); foreach (var v in m_UVs[channel] ?? new Vector4[0]) uvs.Add(new Vector3(v.x, v.y, v.z)); }
		public void GetUVs(int channel, List<Vector4> uvs) { uvs.Clear(); uvs.AddRange(m_UVs[channel] ?? new Vector4[0]); }

		// As Unity: an out-of-range sub-mesh logs an error; setters then do nothing, getters return nothing.
		SubMesh Sub(int submesh) {
			if (submesh >= 0 && submesh < m_SubMeshes.Count) return m_SubMeshes[submesh];
			Debug.LogError("Mesh: submesh index " + submesh + " is out of bounds (subMeshCount " + m_SubMeshes.Count + ").");
			return null;
		}
		public void SetTriangles(int[] triangles, int submesh, bool calculateBounds = true) => SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds);
		public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds = true) => SetIndices(triangles?.ToArray(), MeshTopology.Triangles, submesh, calculateBounds);
		public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds = true) {
			if (Sub(submesh) == null) return;
			m_SubMeshes[submesh] = new SubMesh { indices = Copy(indices), topology = topology };
			if (calculateBounds) RecalculateBounds();
		}
		public int[] GetTriangles(int submesh) {
			var s = Sub(submesh);
			return s != null && s.topology == MeshTopology.Triangles ? Copy(s.indices) : new int[0];
		}
		public void GetTriangles(List<int> triangles, int submesh) { triangles.Clear(); triangles.AddRange(GetTriangles(submesh)); }

		// Blend shapes.
		public int blendShapeCount => m_BlendShapes.Count;
		public void ClearBlendShapes() { m_BlendShapes = new List<BlendShape>(); }
		public string GetBlendShapeName(int shapeIndex) => m_BlendShapes[shapeIndex].name;
		public int GetBlendShapeFrameCount(int shapeIndex) => m_BlendShapes[shapeIndex].frames.Count;
		public float GetBlendShapeFrameWeight(int shapeIndex, int frameIndex) => m_BlendShapes[shapeIndex].frames[frameIndex].weight;
		public void GetBlendShapeFrameVertices(int shapeIndex, int frameIndex, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents) {
			var f = m_BlendShapes[shapeIndex].frames[frameIndex];
			if (deltaVertices != null && f.dv != null) Array.Copy(f.dv, deltaVertices, Math.Min(f.dv.Length, deltaVertices.Length));
			if (deltaNormals != null && f.dn != null) Array.Copy(f.dn, deltaNormals, Math.Min(f.dn.Length, deltaNormals.Length));
			if (deltaTangents != null && f.dt != null) Array.Copy(f.dt, deltaTangents, Math.Min(f.dt.Length, deltaTangents.Length));
		}
		public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents) {
			var list = new List<BlendShape>(m_BlendShapes);
			int i = list.FindIndex(b => b.name == shapeName);
			var shape = new BlendShape { name = shapeName };
			if (i >= 0) { shape.frames.AddRange(list[i].frames); list[i] = shape; } else list.Add(shape);
			shape.frames.Add(new BlendShapeFrame {
				weight = frameWeight,
				dv = (Vector3[])deltaVertices?.Clone(), dn = (Vector3[])deltaNormals?.Clone(), dt = (Vector3[])deltaTangents?.Clone(),
			});
			m_BlendShapes = list;
		}

		internal void RecalculateBounds() {
			if (m_Vertices.Length == 0) { m_Bounds = default; return; }
			Vector3 min = m_Vertices[0], max = m_Vertices[0];
			foreach (var v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
			m_Bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		// Area-weighted face normals summed per vertex.
		public void RecalculateNormals() {
			var n = new Vector3[m_Vertices.Length];
			foreach (var s in m_SubMeshes) {
				if (s.topology != MeshTopology.Triangles) continue;
				var t = s.indices;
				for (int i = 0; i + 2 < t.Length; i += 3) {
					Vector3 a = m_Vertices[t[i]], b = m_Vertices[t[i + 1]], c = m_Vertices[t[i + 2]];
					var f = Vector3.Cross(b - a, c - a);
					n[t[i]] += f; n[t[i + 1]] += f; n[t[i + 2]] += f;
				}
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			m_Normals = n;
		}

		/// <summary>
		/// The flag is ignored and the mesh stays readable. In Unity, passing true frees the
		/// CPU-side copy, so later reads of the mesh's arrays fail.
		/// </summary>
		public void UploadMeshData(bool markNoLongerReadable) { }
	}

	public sealed class MeshFilter : Component
	{
		internal MeshFilter() { } // reached by reflection (AddComponent)

		Mesh m_SharedMesh;
		bool m_Instanced;

		public Mesh sharedMesh { get => m_SharedMesh; set { m_SharedMesh = value; m_Instanced = false; } }

		// A per-filter copy of the shared mesh, made on first access (as Unity does).
		public Mesh mesh {
			get {
				if (!m_Instanced) {
					if (m_SharedMesh != null) {
						var copy = m_SharedMesh.Duplicate();
						copy.name = m_SharedMesh.name + " Instance";
						m_SharedMesh = copy;
					} else {
						m_SharedMesh = new Mesh();
					}
					m_Instanced = true;
				}
				return m_SharedMesh;
			}
			set { m_SharedMesh = value; m_Instanced = true; }
		}
	}
}
