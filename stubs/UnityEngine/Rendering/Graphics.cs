// Stand-in for UnityEngine.Graphics, GL, ComputeBuffer and ShaderVariantCollection: there is no GPU, so draws,
// blits and render-target changes do nothing; GL.GetGPUProjectionMatrix returns its input; ComputeBuffer keeps
// its size and the data set into it; ShaderVariantCollection.WarmUp does nothing.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public static class Graphics
	{
		public static RenderBuffer activeColorBuffer => default;

		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties) { }
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties,
			ShadowCastingMode castShadows, bool receiveShadows, Transform probeAnchor, bool useLightProbes) { }
		public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, List<Matrix4x4> matrices, MaterialPropertyBlock properties,
			ShadowCastingMode castShadows, bool receiveShadows, int layer, Camera camera, LightProbeUsage lightProbeUsage) { }
		public static void DrawProcedural(Material material, Bounds bounds, MeshTopology topology, int vertexCount, int instanceCount, Camera camera,
			MaterialPropertyBlock properties, ShadowCastingMode castShadows, bool receiveShadows) { }
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat) { }
		public static void ExecuteCommandBuffer(CommandBuffer buffer) { }
		public static void SetRenderTarget(RenderTargetSetup setup) { }
	}

	public static class GL
	{
		// No graphics API to adapt to: the projection is returned as given.
		public static Matrix4x4 GetGPUProjectionMatrix(Matrix4x4 proj, bool renderIntoTexture) => proj;
	}

	// Keeps the data set into it, as bytes.
	public sealed class ComputeBuffer : IDisposable
	{
		readonly byte[] m_Data;

		public ComputeBuffer(int count, int stride) {
			if (count <= 0 || stride <= 0) throw new ArgumentException();
			m_Data = new byte[count * stride];
		}

		public void Dispose() { }
		public void SetData<T>(T[] data) where T : struct => Write<T>(data);
		public void SetData<T>(List<T> data) where T : struct => Write<T>(data.ToArray());
		void Write<T>(ReadOnlySpan<T> data) where T : struct {
			var bytes = MemoryMarshal.AsBytes(data);
			bytes.Slice(0, Math.Min(bytes.Length, m_Data.Length)).CopyTo(m_Data);
		}
	}

	public sealed class ShaderVariantCollection : Object
	{
		internal ShaderVariantCollection() { } // reached by reflection (CreateInstance, Addressables placeholders)
		public void WarmUp() { }
	}
}
