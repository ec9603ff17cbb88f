using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Renderer feature that sets up the light volume of each camera: before a camera renders, the
/// volume at the camera's position is published for it (LightVolume.BeginCameraRendering).
/// Cameras outside every volume render without direct shadows. The feature hooks the pipeline's
/// per-camera callback; cameras rendered by hand (mirrors, bridges) call BeginCameraRendering
/// themselves.
/// </summary>
public class LightVolumeRendererFeature : ScriptableRendererFeature
{
    public override void Create()
    {
        // Removed first so re-creating the feature does not hook the callback twice.
        RenderPipelineManager.beginCameraRendering -= BeginCameraRendering;
        RenderPipelineManager.beginCameraRendering += BeginCameraRendering;
    }

    /// <summary>
    /// The setup is done in the camera callback; no pass is needed.
    /// </summary>
    public override void AddRenderPasses(ScriptableRenderer renderer, ref RenderingData renderingData)
    {
    }

    private void OnDisable()
    {
        RenderPipelineManager.beginCameraRendering -= BeginCameraRendering;
    }

    public static void BeginCameraRendering(ScriptableRenderContext context, Camera camera)
    {
        if (camera == null)
        {
            return;
        }
        LightVolume volume = LightVolume.GetVolume(camera.transform.position);
        if (volume != null)
        {
            volume.BeginCameraRendering(context, camera);
        }
        else
        {
            Shader.SetGlobalInt("direct_Enabled", 0);
        }
    }
}
