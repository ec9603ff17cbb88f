// Stand-in for the Universal Render Pipeline (UnityEngine.Rendering.Universal): passes keep their event, and
// Configure/Execute/OnCameraCleanup are virtual for src to override, but nothing calls them (nothing renders);
// renderer features and data keep their lists; camera data and the pipeline asset are stored values;
// RenderSingleCamera is a no-op.
using System.Collections.Generic;

namespace UnityEngine.Rendering.Universal
{
	public enum RenderPassEvent
	{
		BeforeRendering = 0, BeforeRenderingShadows = 50, AfterRenderingShadows = 100, BeforeRenderingPrePasses = 150,
		AfterRenderingPrePasses = 200, BeforeRenderingOpaques = 250, AfterRenderingOpaques = 300, BeforeRenderingSkybox = 350,
		AfterRenderingSkybox = 400, BeforeRenderingTransparents = 450, AfterRenderingTransparents = 500,
		BeforeRenderingPostProcessing = 550, AfterRenderingPostProcessing = 600, AfterRendering = 1000,
	}

	public enum CameraOverrideOption { Off = 0, On = 1, UsePipelineSettings = 2 }

	public abstract class ScriptableRenderPass
	{
		public RenderPassEvent renderPassEvent { get; set; }

		// Nothing renders, so the targets a pass asks for are not kept.
		public void ConfigureTarget(RenderTargetIdentifier colorAttachment, RenderTargetIdentifier depthAttachment) { }
		public void ConfigureTarget(RenderTargetIdentifier[] colorAttachments, RenderTargetIdentifier depthAttachment) { }
		public void ConfigureDepthStoreAction(RenderBufferStoreAction storeAction) { }

		public virtual void Configure(CommandBuffer cmd, RenderTextureDescriptor cameraTextureDescriptor) { }
		public abstract void Execute(ScriptableRenderContext context, ref RenderingData renderingData);
		public virtual void OnCameraCleanup(CommandBuffer cmd) { }
	}

	public abstract class ScriptableRenderer
	{
		internal ScriptableRenderer() { }
	}

	public abstract class ScriptableRendererFeature : ScriptableObject
	{
		public bool isActive { get; private set; } = true;
		public void SetActive(bool active) { isActive = active; }
		public abstract void Create();
		public abstract void AddRenderPasses(ScriptableRenderer renderer, ref RenderingData renderingData);
	}

	public abstract class ScriptableRendererData : ScriptableObject
	{
		internal ScriptableRendererData() { }

		public List<ScriptableRendererFeature> rendererFeatures { get; } = new List<ScriptableRendererFeature>();
	}

	public struct CameraData
	{
		public Camera camera;
	}

	public struct RenderingData
	{
		public CameraData cameraData;
	}

	public class UniversalAdditionalCameraData : MonoBehaviour
	{
		internal UniversalAdditionalCameraData() { } // reached by reflection (AddComponent)

		public bool renderShadows { get; set; } = true;
		public CameraOverrideOption requiresDepthOption { get; set; } = CameraOverrideOption.UsePipelineSettings;
		public CameraOverrideOption requiresColorOption { get; set; } = CameraOverrideOption.UsePipelineSettings;
	}

	public class UniversalRenderPipelineAsset : RenderPipelineAsset
	{
		// As in URP: the renderer data list is private (code reads it by reflection).
		ScriptableRendererData[] m_RendererDataList = new ScriptableRendererData[0];

		internal UniversalRenderPipelineAsset() { } // reached by reflection (CreateInstance, Addressables placeholders)

		public int mainLightShadowmapResolution { get; set; } = 2048;
	}

	public static class UniversalRenderPipeline
	{
		// The active pipeline asset (GraphicsSettings.currentRenderPipeline).
		public static UniversalRenderPipelineAsset asset => GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
		public static void RenderSingleCamera(ScriptableRenderContext context, Camera camera) { }
	}
}
