/*
 * Fills two reduced-resolution render targets, named for blurry opaque color and depth, with one
 * procedural draw, then exposes both as global shader textures for later passes. Configure must
 * run before Execute for each camera: it computes the scaled and full-resolution viewports,
 * allocates both temporary targets at the blurScale size, and binds them as this pass's
 * attachments. Execute sets the scaled viewport, optionally scissors to the behavior's crop
 * rectangle, and draws with pass 4 of the feature's material. OnCameraCleanup releases both
 * targets.
 */
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using RenmeVia;

public class BlurGrabRenderPass : ScriptableRenderPass
{
	/// <summary>
	/// Supplies the material, the Scissor flag and the back color/depth targets that Execute
	/// switches to when scissoring.
	/// </summary>
	private readonly IRenderFeatureWithBlurGrab feature;
	/// <summary>
	/// CropRect is read as fractions of the viewport; while this is null no scissor is set.
	/// </summary>
	public ICropRectProvider behavior;

	/// <summary>
	/// Pixel viewport at blurScale, matching the temporary targets; unscaledViewportRect is the
	/// same viewport at scale 1.
	/// </summary>
	private Rect viewportRect;
	private Rect unscaledViewportRect;

	/// <summary>
	/// Scale passed to DynamicResolutionSystem for both the target size and viewportRect.
	/// </summary>
	public float blurScale = .5f;

	/// <summary>
	/// Both temporary targets are bound together as color attachments through ConfigureTarget.
	/// </summary>
	private RenderTargetIdentifier[] targetIdentifiers = new RenderTargetIdentifier[2];

	public BlurGrabRenderPass(IRenderFeatureWithBlurGrab feature, RenderPassEvent renderPassEvent)
	{
		this.feature = feature;
		this.renderPassEvent = renderPassEvent;
	}

	public override void Configure(CommandBuffer commandBuffer, RenderTextureDescriptor renderTextureDescriptor)
	{
		int2 size = DynamicResolutionSystem.GetSizeForBuffer(renderTextureDescriptor, blurScale);

		viewportRect = DynamicResolutionSystem.GetViewportForBuffer(renderTextureDescriptor, blurScale);
		unscaledViewportRect = DynamicResolutionSystem.GetViewportForBuffer(renderTextureDescriptor, 1);

		targetIdentifiers[0] = Shader.PropertyToID("_CameraOpaqueBlurry");
		targetIdentifiers[1] = Shader.PropertyToID("_CameraDepthBlurry");

		commandBuffer.GetTemporaryRT(Shader.PropertyToID("_CameraOpaqueBlurry"), new RenderTextureDescriptor()
		{
			dimension = TextureDimension.Tex2D,
			width = size.x,
			height = size.y,
			volumeDepth = 1,
			graphicsFormat = GraphicsFormat.B10G11R11_UFloatPack32,
			depthBufferBits = 0,
			msaaSamples = 1,
		});

		commandBuffer.GetTemporaryRT(Shader.PropertyToID("_CameraDepthBlurry"), new RenderTextureDescriptor()
		{
			dimension = TextureDimension.Tex2D,
			width = size.x,
			height = size.y,
			volumeDepth = 1,
			graphicsFormat = GraphicsFormat.R16_UNorm,
			depthBufferBits = 0,
			msaaSamples = 1,
		});


		// The depth-named target is also passed as the depth attachment, so neither allocation
		// carries depth bits.
		ConfigureTarget(targetIdentifiers, Shader.PropertyToID("_CameraDepthBlurry"));
	}

	public override void Execute(ScriptableRenderContext context, ref RenderingData renderingData)
	{
		// Returns before a command buffer is taken, so nothing needs releasing on this path.
		if (feature.Material == null)
		{
			return;
		}

		CommandBuffer commandBuffer = CommandBufferPool.Get("BlitRenderPass BlurGrab");

		commandBuffer.SetViewport(viewportRect);

		if (behavior != null && feature.Scissor)
		{
			// Maps CropRect into viewport pixels, e.g. viewport (0,0,960,540) and CropRect
			// (0.25,0.5,0.5,0.5) give a scissor of (240,270,480,270).
			Rect scissor = new Rect(
				viewportRect.x + behavior.CropRect.x * viewportRect.width,
				viewportRect.y + behavior.CropRect.y * viewportRect.height,
				behavior.CropRect.width * viewportRect.width,
				behavior.CropRect.height * viewportRect.height
			);

			commandBuffer.EnableScissorRect(scissor);
		}

		// Three vertices with no mesh make one triangle, so its positions must come from the
		// material's vertex stage.
		commandBuffer.DrawProcedural(Matrix4x4.identity, feature.Material, 4, MeshTopology.Triangles, 3);

		if (behavior != null && feature.Scissor)
		{
			// After the draw, binds the feature's back targets and rebuilds the same crop at full
			// resolution, because viewportRect is scaled and does not match these targets.
			commandBuffer.SetRenderTarget(feature.ColorBackId, feature.DepthBackId);

			Rect scissor = new Rect(
				unscaledViewportRect.x + behavior.CropRect.x * unscaledViewportRect.width,
				unscaledViewportRect.y + behavior.CropRect.y * unscaledViewportRect.height,
				behavior.CropRect.width * unscaledViewportRect.width,
				behavior.CropRect.height * unscaledViewportRect.height
			);

			commandBuffer.EnableScissorRect(scissor);
		}

		commandBuffer.SetGlobalTexture("_CameraOpaqueBlurry", Shader.PropertyToID("_CameraOpaqueBlurry"));
		commandBuffer.SetGlobalTexture("_CameraDepthBlurry", Shader.PropertyToID("_CameraDepthBlurry"));

		context.ExecuteCommandBuffer(commandBuffer);

		// Returned to the pool only after the context has queued its commands.
		CommandBufferPool.Release(commandBuffer);
	}

	public override void OnCameraCleanup(CommandBuffer cmd)
	{
		// Frees the two IDs allocated in Configure.
		cmd.ReleaseTemporaryRT(Shader.PropertyToID("_CameraOpaqueBlurry"));
		cmd.ReleaseTemporaryRT(Shader.PropertyToID("_CameraDepthBlurry"));
	}
}
