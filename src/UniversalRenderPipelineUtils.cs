using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Runtime access to the renderer features of the active URP asset: the asset keeps its renderer
/// data list private, so it is read by reflection. Features are found by type name.
/// </summary>
public static class UniversalRenderPipelineUtils
{
    private const BindingFlags anyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// The renderer data of the active pipeline asset, or null when URP is not active.
    /// </summary>
    public static ScriptableRendererData[] GetRendererDataList()
    {
        UniversalRenderPipelineAsset asset = GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
        if (asset == null)
        {
            return null;
        }
        FieldInfo field = typeof(UniversalRenderPipelineAsset).GetField("m_RendererDataList", anyInstance);
        if (field != null)
        {
            return field.GetValue(asset) as ScriptableRendererData[];
        }
        PropertyInfo property = typeof(UniversalRenderPipelineAsset).GetProperty("rendererDataList", anyInstance);
        return property != null ? property.GetValue(asset) as ScriptableRendererData[] : null;
    }

    /// <summary>
    /// True when a feature of that type name is active, on data or else on any renderer.
    /// </summary>
    public static bool IsRendererFeatureActive(string featureName, ScriptableRendererData data = null)
    {
        foreach (ScriptableRendererFeature feature in GetFeatures(featureName, data))
        {
            if (feature.isActive)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Switches every feature of that type name, on data or else on all renderers.
    /// </summary>
    public static void SetRendererFeatureActive(string featureName, bool active, ScriptableRendererData data = null)
    {
        foreach (ScriptableRendererFeature feature in GetFeatures(featureName, data))
        {
            feature.SetActive(active);
        }
    }

    private static List<ScriptableRendererFeature> GetFeatures(string featureName, ScriptableRendererData data)
    {
        List<ScriptableRendererFeature> result = new List<ScriptableRendererFeature>();
        ScriptableRendererData[] list = data != null ? new ScriptableRendererData[] { data } : GetRendererDataList();
        if (list == null)
        {
            return result;
        }
        foreach (ScriptableRendererData rendererData in list)
        {
            if (rendererData == null)
            {
                continue;
            }
            foreach (ScriptableRendererFeature feature in rendererData.rendererFeatures)
            {
                if (feature != null && feature.GetType().Name == featureName)
                {
                    result.Add(feature);
                }
            }
        }
        return result;
    }
}
