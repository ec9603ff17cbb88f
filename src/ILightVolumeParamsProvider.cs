using UnityEngine;

/// <summary>
/// Provides the scene component with the Sun light, plus other important lights.
/// This is required to apply dynamic lighting to the lab props. 
/// </summary>
public interface ILightVolumeParamsProvider 
{
    /// <summary>
    /// The light component that provides the main scene directional lighting (the direction).
    /// </summary>
    Light SunLight { get; }

    /// <summary>
    /// Point light component that provides a warm light.
    /// </summary>
    Light LightWarm { get; }

    /// <summary>
    /// Point light component that provides a blue-ish rim light.
    /// </summary>
    Light LightRim { get; }

    /// <summary>
    /// The ambient color of the scene.
    /// </summary>
    Color SceneAmbientLightColor { get; }
}
