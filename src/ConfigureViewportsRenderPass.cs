/*
 * URP render pass that binds the color and depth targets returned by a callback, applying the
 * given depth store action, then sets the viewport from DynamicResolutionSystem for the current
 * camera. Targets are fetched each time Configure runs rather than stored, so the callback may
 * return different buffers over time.
 */
#nullable enable
using System;
using RenmeVia;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class ConfigureViewportsRenderPass : ScriptableRenderPass
{
	private readonly RenderBufferStoreAction depthStoreAction;
	private readonly Func<(RenderTargetIdentifier color, RenderTargetIdentifier depth)> getBuffers;
	private readonly Func<float>? getScale;

	public ConfigureViewportsRenderPass(RenderPassEvent renderPassEvent, RenderBufferStoreAction depthStoreAction,
		Func<(RenderTargetIdentifier, RenderTargetIdentifier)> getBuffers, Func<float>? getScale = null) {
		this.renderPassEvent = renderPassEvent;
		this.depthStoreAction = depthStoreAction;
		this.getBuffers = getBuffers;
		this.getScale = getScale;
	}

	public override void Configure(CommandBuffer commandBuffer, RenderTextureDescriptor renderTextureDescriptor) {
		var (colorBuffer, depthBuffer) = getBuffers();
		ConfigureTarget(colorBuffer, depthBuffer);
		this.ConfigureDepthStoreAction(depthStoreAction);
	}

	public override void Execute(ScriptableRenderContext context, ref RenderingData renderingData) {
		// Without a scale callback the factor passed is 1.
		var rect = DynamicResolutionSystem.GetViewportForBuffer(renderingData.cameraData.camera, getScale?.Invoke() ?? 1f);
		var commandBuffer = CommandBufferPool.Get("Configure Viewports");
		commandBuffer.SetViewport(rect);
		context.ExecuteCommandBuffer(commandBuffer);
		CommandBufferPool.Release(commandBuffer);
	}
}
