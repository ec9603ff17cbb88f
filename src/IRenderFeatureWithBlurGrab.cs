/*
 * A scissor-capable render feature that also exposes a material and identifiers for color and
 * depth render targets.
 */
using UnityEngine;
using UnityEngine.Rendering;

public interface IRenderFeatureWithBlurGrab : IRenderFeatureWithScissor
{
    Material Material { get; }
    RenderTargetIdentifier ColorBackId { get; }
    RenderTargetIdentifier DepthBackId { get; }
}
