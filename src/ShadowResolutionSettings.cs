/*
 * Asset holding shadow map resolution and sparse texture loading options for each runtime
 * platform. GetPlatformSettings returns the first entry whose platform matches, or null when the
 * array is unset or nothing matches.
 */
using RangeAttribute = UnityEngine.RangeAttribute;
using Unity.Mathematics;
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "Universe/ShadowResolutionSettings", order = 111)]
public class ShadowResolutionSettings : ScriptableObject
{
	public PlatformShadowResolutionSettings[] perPlatformResolutionFactor;
	
	public PlatformShadowResolutionSettings GetPlatformSettings(RuntimePlatform platform)
	{
		if (perPlatformResolutionFactor == null)
			return null;
		
		// Duplicate entries for one platform are allowed, but only the first is ever returned.
		foreach (var setting in perPlatformResolutionFactor)
			if (setting.platform == platform)
				return setting;
		return null;
	}
}

/// <summary>
/// Serializable so the array of entries is stored inside the settings asset and edited in its
/// inspector.
/// </summary>
[Serializable]
public class PlatformShadowResolutionSettings
{
	public RuntimePlatform platform;
	public bool keepStaticMapsLoaded;

	// Downsize on the shadowmaps resolution before sparse texture loading in
	public bool scaleDownStatic;
	[Range(1, 8)]
	public int scaleDownFactor;
	
	// Do not compress shadowmaps smaller than these values if they are not
	// scaled down anyway
	public int minResolutionStatic;
	/// <summary>
	/// Shadowmap resolution settings for dynamic maps, alongside the static ones above.
	/// </summary>
	public bool scaleDownDynamic;
	public int minResolutionDynamic;
	
	public string mippedMapPath;
	
	[Header("Sparse texture")]
	public SparseTextureLoadStrategy strategy
		= SparseTextureLoadStrategy.RegionsLoadFromFile;
	[Tooltip("Max number of tiles uploaded per frame to the GPU.")]
	public int maxTilesPerFrame = 40;
	[Tooltip("For \"FollowPlayer\" strategies, " +
	         "the size of the visible window.")]
	public int2 loadedTilesAroundPlayer = math.int2(19, 19);
}
