/*
 * While enabled, hooks every camera's pre- and post-render callbacks. Before a camera renders, it
 * binds the active color buffer with a default RenderBuffer as depth and attaches a new command
 * buffer at BeforeForwardAlpha; after rendering, it removes the buffers at that event.
 */
using UnityEngine;
using UnityEngine.Rendering;
[ExecuteInEditMode]
public class MSAADepth : MonoBehaviour
{
    public Material mat;
    RenderTexture temp;
    void OnEnable()
    {
        Camera.onPreRender += PreRender;
        Camera.onPostRender += PostRender;
    }

    private void OnDisable()
    {
        Camera.onPreRender -= PreRender;
        Camera.onPostRender -= PostRender;
    }
    void PreRender(Camera cam)
    {
        CommandBuffer cmnd = new CommandBuffer();
        RenderTargetSetup setup = new RenderTargetSetup
        {
            color = new RenderBuffer[] { Graphics.activeColorBuffer },
            depth = new RenderBuffer(),
            mipLevel = 0,
            depthSlice = 0,
            cubemapFace = CubemapFace.Unknown,
            colorLoad = new RenderBufferLoadAction[] { RenderBufferLoadAction.DontCare },
            colorStore = new RenderBufferStoreAction[] { RenderBufferStoreAction.DontCare },
            depthLoad = RenderBufferLoadAction.DontCare,
            depthStore = RenderBufferStoreAction.DontCare
        };
        Graphics.SetRenderTarget(setup);
        cam.AddCommandBuffer(CameraEvent.BeforeForwardAlpha, cmnd);
    }
    void PostRender(Camera cam)
    {
        // This removes every command buffer at BeforeForwardAlpha on this camera, including any
        // added by other code.
        cam.RemoveCommandBuffers(CameraEvent.BeforeForwardAlpha);
    }
}
