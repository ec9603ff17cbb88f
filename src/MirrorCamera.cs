/*
 * Configures the hidden companion camera that a MirrorReflection renders manually. On enable it
 * hides its GameObject from the hierarchy and from saving. It caches the camera, URP camera data
 * and skybox. It then switches off the camera, MSAA, HDR and the colour and depth texture
 * requirements, so the camera renders only when driven explicitly. It supplies its crop rectangle
 * to ICropRectProvider.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

[ExecuteAlways]
[RequireComponent(typeof(Camera))]
[RequireComponent(typeof(UniversalAdditionalCameraData))]
[RequireComponent(typeof(Skybox))]
public class MirrorCamera : MonoBehaviour, ICropRectProvider {
    public bool visible;
    public CompositingUtility.CropSettings crop;
    public MirrorReflection parent;
    /// <summary>
    /// These clip values are overwritten by MirrorReflection before each reflection render.
    /// </summary>
    public float nearClipPlane = 1000;
    public float farClipPlane = 1000;
    public bool farClipPlaneInfinity = true;

    public new Camera camera;
    public UniversalAdditionalCameraData data;
    public Skybox sky;

    public Rect CropRect => crop.rect;

    void OnEnable()
    {
        gameObject.hideFlags = HideFlags.HideAndDontSave;
        camera = GetComponent<Camera>();
        camera.enabled = false;
        camera.allowMSAA = false;
        camera.allowHDR = false;
        data = GetComponent<UniversalAdditionalCameraData>();
        data.requiresColorOption = CameraOverrideOption.Off;
        data.requiresDepthOption = CameraOverrideOption.Off;
        sky = GetComponent<Skybox>();
    }
}
