using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// The lighting and post settings of one region, usually a universe: its direct shadow chart, its
/// indirect light atlas, its shadow settings and its exposure, vignette and gradient. The region
/// is the unit cube of the transform. Before a camera renders, BeginCameraRendering publishes the
/// volume: the atlas and chart properties go to the shaders and the look goes to the camera's
/// CompositorParams.
/// </summary>
public class LightVolume : MonoBehaviour
{
    private static readonly List<LightVolume> volumes = new List<LightVolume>();

    public Universe universe;

    [Header("Lighting")]
    public DirectChart direct;
    /// <summary>
    /// The GameObject holding the volume's IndirectAtlas, in its lighting scene.
    /// </summary>
    public GuidReference indirect;
    public CompositorParams.ShadowSettings shadowSettings;

    [Header("Post")]
    /// <summary>
    /// In stops: the camera exposure is 2^postExposure.
    /// </summary>
    public float postExposure;
    public Color vignette = Color.clear;
    public Color gradient = Color.clear;

    /// <summary>
    /// The shadow camera setup for shadowSettings, rebuilt when they or the camera aspect change.
    /// </summary>
    [System.NonSerialized]
    public CompositorParams.ShadowCullingCache shadowCullingCache;

    private CompositorParams.ShadowSettings cachedSettings;
    private float cachedAspect = -1f;

    private void OnEnable()
    {
        if (!volumes.Contains(this))
        {
            volumes.Add(this);
        }
    }

    private void OnDisable()
    {
        volumes.Remove(this);
    }

    /// <summary>
    /// The enabled volume whose box holds position; the smallest when boxes overlap, null when none
    /// does.
    /// </summary>
    public static LightVolume GetVolume(Vector3 position)
    {
        LightVolume best = null;
        float bestSize = float.PositiveInfinity;
        for (int i = volumes.Count - 1; i >= 0; i--)
        {
            LightVolume volume = volumes[i];
            if (volume == null)
            {
                volumes.RemoveAt(i);
                continue;
            }
            if (!volume.isActiveAndEnabled || !volume.Contains(position))
            {
                continue;
            }
            Vector3 scale = volume.transform.lossyScale;
            float size = Mathf.Abs(scale.x * scale.y * scale.z);
            if (size < bestSize)
            {
                bestSize = size;
                best = volume;
            }
        }
        return best;
    }

    public bool Contains(Vector3 position)
    {
        Vector3 local = transform.InverseTransformPoint(position);
        return Mathf.Abs(local.x) <= 0.5f && Mathf.Abs(local.y) <= 0.5f && Mathf.Abs(local.z) <= 0.5f;
    }

    public void BeginCameraRendering(ScriptableRenderContext context, Camera camera)
    {
        GameObject indirectObject = indirect != null ? indirect.gameObject : null;
        IndirectAtlas atlas = indirectObject != null ? indirectObject.GetComponent<IndirectAtlas>() : null;
        if (atlas != null)
        {
            atlas.SetProperties();
        }

        if (direct != null && direct.alloced && shadowSettings.enable)
        {
            direct.SetProperties();
        }
        else
        {
            Shader.SetGlobalInt("direct_Enabled", 0);
        }

        if (camera == null)
        {
            return;
        }
        UpdateShadowCullingCache(camera.aspect);

        CompositorParams compositor = camera.GetComponent<CompositorParams>();
        if (compositor != null)
        {
            compositor.exposure = Mathf.Pow(2f, postExposure);
            compositor.vignette = vignette;
            compositor.gradient = gradient;
            compositor.volumeShadowSettings = shadowSettings;
            compositor.volumeShadowCache = shadowCullingCache;
        }
    }

    /// <summary>
    /// The shadow camera sits maxDistance away with range depth around it: maxDistance 100 and
    /// range 60 give near 70 and far 130.
    /// </summary>
    private void UpdateShadowCullingCache(float aspect)
    {
        if (aspect == cachedAspect
            && shadowSettings.fieldOfView == cachedSettings.fieldOfView
            && shadowSettings.maxDistance == cachedSettings.maxDistance
            && shadowSettings.range == cachedSettings.range)
        {
            return;
        }
        CompositorParams.ShadowCullingCache cache = new CompositorParams.ShadowCullingCache();
        cache.fieldOfView = Mathf.Clamp(shadowSettings.fieldOfView, 1f, 179f);
        cache.aspect = aspect > 0f ? aspect : 1f;
        cache.nearClipPlane = Mathf.Max(shadowSettings.maxDistance - shadowSettings.range / 2f, 0.01f);
        cache.farClipPlane = Mathf.Max(shadowSettings.maxDistance + shadowSettings.range / 2f, cache.nearClipPlane + 0.01f);
        cache.projectionMatrix = Matrix4x4.Perspective(cache.fieldOfView, cache.aspect, cache.nearClipPlane, cache.farClipPlane);
        shadowCullingCache = cache;
        cachedSettings = shadowSettings;
        cachedAspect = aspect;
    }
}
