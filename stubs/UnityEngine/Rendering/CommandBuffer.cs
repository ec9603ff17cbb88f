// Stand-in for UnityEngine.Rendering.CommandBuffer(+Pool), RenderTargetIdentifier/Binding, RenderTargetSetup,
// RenderBuffer, ScriptableRenderContext, culling results, RenderPipelineManager and AsyncGPUReadback: command
// buffers record nothing and nothing executes them; the render pipeline events are kept but never raised;
// culling succeeds with empty results (no lights or shadow casters, so shadow queries report false); GPU
// readbacks finish at once and leave their output as it was.
using System;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
	public struct RenderBuffer { }

	public struct RenderTargetSetup
	{
		public RenderBuffer[] color;
		public RenderBuffer depth;
		public int mipLevel;
		public CubemapFace cubemapFace;
		public int depthSlice;
		public Rendering.RenderBufferLoadAction[] colorLoad;
		public Rendering.RenderBufferStoreAction[] colorStore;
		public Rendering.RenderBufferLoadAction depthLoad;
		public Rendering.RenderBufferStoreAction depthStore;
	}
}

namespace UnityEngine.Rendering
{
	public struct RenderTargetIdentifier
	{
		readonly BuiltinRenderTextureType m_Type;
		readonly int m_NameID;
		readonly Texture m_Texture;

		internal RenderTargetIdentifier(BuiltinRenderTextureType type) { m_Type = type; m_NameID = -1; m_Texture = null; }
		internal RenderTargetIdentifier(int nameID) { m_Type = BuiltinRenderTextureType.None; m_NameID = nameID; m_Texture = null; }
		internal RenderTargetIdentifier(Texture tex) { m_Type = BuiltinRenderTextureType.None; m_NameID = -1; m_Texture = tex; }

		public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier(type);
		public static implicit operator RenderTargetIdentifier(int nameID) => new RenderTargetIdentifier(nameID);
		public static implicit operator RenderTargetIdentifier(Texture tex) => new RenderTargetIdentifier(tex);

		public override string ToString() => $"Type {m_Type} NameID {m_NameID} Texture {m_Texture}";
	}

	// Nothing renders, so a binding keeps none of its targets.
	public struct RenderTargetBinding
	{
		public RenderTargetBinding(RenderTargetIdentifier[] colorRenderTargets, RenderBufferLoadAction[] colorLoadActions, RenderBufferStoreAction[] colorStoreActions,
			RenderTargetIdentifier depthRenderTarget, RenderBufferLoadAction depthLoadAction, RenderBufferStoreAction depthStoreAction) { }
	}

	/// <summary>
	/// Every command method here has an empty body and records nothing, unlike Unity, where the
	/// buffer queues the commands for later execution.
	/// </summary>
	public class CommandBuffer
	{
		public void Clear() { }
		public void Release() { }

		public void SetRenderTarget(RenderTargetIdentifier rt) { }
		public void SetRenderTarget(RenderTargetIdentifier color, RenderTargetIdentifier depth) { }
		public void SetRenderTarget(RenderTargetIdentifier rt, int mipLevel, CubemapFace cubemapFace) { }
		public void SetRenderTarget(RenderTargetIdentifier rt, int mipLevel, CubemapFace cubemapFace, int depthSlice) { }
		public void SetRenderTarget(RenderTargetIdentifier[] colors, RenderTargetIdentifier depth, int mipLevel, CubemapFace cubemapFace, int depthSlice) { }
		public void SetRenderTarget(RenderTargetBinding binding, int mipLevel, CubemapFace cubemapFace, int depthSlice) { }
		public void ClearRenderTarget(bool clearDepth, bool clearColor, Color backgroundColor, float depth) { }
		public void GetTemporaryRT(int nameID, RenderTextureDescriptor desc) { }
		public void ReleaseTemporaryRT(int nameID) { }

		public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) { }
		public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat, int pass) { }
		public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass) { }
		public void DrawRenderer(Renderer renderer, Material material, int submeshIndex = 0, int shaderPass = -1) { }
		public void DrawProcedural(Matrix4x4 matrix, Material material, int shaderPass, MeshTopology topology, int vertexCount, int instanceCount = 1) { }

		public void SetGlobalInt(string name, int value) { }
		public void SetGlobalInt(int nameID, int value) { }
		public void SetGlobalVector(string name, Vector4 value) { }
		public void SetGlobalVector(int nameID, Vector4 value) { }
		public void SetGlobalMatrix(string name, Matrix4x4 value) { }
		public void SetGlobalMatrix(int nameID, Matrix4x4 value) { }
		public void SetGlobalTexture(string name, RenderTargetIdentifier value) { }
		public void SetGlobalTexture(int nameID, RenderTargetIdentifier value) { }

		public void SetViewport(Rect pixelRect) { }
		public void EnableScissorRect(Rect scissor) { }
		public void SetViewMatrix(Matrix4x4 view) { }
		public void SetProjectionMatrix(Matrix4x4 proj) { }
		public void SetViewProjectionMatrices(Matrix4x4 view, Matrix4x4 proj) { }
		public void SetInstanceMultiplier(uint multiplier) { }
	}

	public static class CommandBufferPool
	{
		static readonly Stack<CommandBuffer> s_Pool = new Stack<CommandBuffer>();
		/// <summary>
		/// The name argument is ignored here, while Unity's pool names the buffer it hands out.
		/// </summary>
		public static CommandBuffer Get(string name) => s_Pool.Count > 0 ? s_Pool.Pop() : new CommandBuffer();
		public static void Release(CommandBuffer buffer) { if (buffer == null) return; buffer.Clear(); s_Pool.Push(buffer); }
	}

	public struct ShadowSplitData
	{
		public Vector4 cullingSphere { get; set; }
	}

	public struct ScriptableCullingParameters { }

	// Culling sees no lights or shadow casters here.
	public struct CullingResults
	{
		public bool ComputeDirectionalShadowMatricesAndCullingPrimitives(int activeLightIndex, int splitIndex, int splitCount, Vector3 splitRatio,
			int shadowResolution, float shadowNearPlaneOffset, out Matrix4x4 viewMatrix, out Matrix4x4 projMatrix, out ShadowSplitData shadowSplitData) {
			viewMatrix = Matrix4x4.identity; projMatrix = Matrix4x4.identity; shadowSplitData = default;
			// Always fails here with identity matrices; Unity computes real shadow matrices for a
			// visible light.
			return false;
		}
	}

	public struct ScriptableRenderContext
	{
		public CullingResults Cull(ref ScriptableCullingParameters parameters) => default;
		/// <summary>
		/// Does nothing here; Unity schedules the buffer's commands on the context.
		/// </summary>
		public void ExecuteCommandBuffer(CommandBuffer commandBuffer) { }
	}

	// Render pipeline events: kept for the code that subscribes, never raised (nothing renders).
	public static class RenderPipelineManager
	{
		public static event Action<ScriptableRenderContext, Camera[]> beginFrameRendering;
		public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;
	}

	public abstract class RenderPipelineAsset : ScriptableObject
	{
		internal RenderPipelineAsset() { }
	}

	public struct AsyncGPUReadbackRequest { }

	public static class AsyncGPUReadback
	{
		public static void WaitAllRequests() { }
		public static AsyncGPUReadbackRequest RequestIntoNativeArray<T>(ref NativeArray<T> output, Texture src, int mipIndex, int x, int width, int y, int height, int z, int depth,
			GraphicsFormat dstFormat, Action<AsyncGPUReadbackRequest> callback = null) where T : struct {
			var r = default(AsyncGPUReadbackRequest);
			// The callback runs synchronously before this returns and the output array is never
			// written, unlike Unity, which fills it and calls back once the GPU data arrives.
			callback?.Invoke(r);
			return r;
		}
	}
}
