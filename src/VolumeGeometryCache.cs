using UnityEngine;

/// <summary>
/// A baked signed-distance volume of a chart's geometry, copied into the geometry atlas.
/// </summary>
public class VolumeGeometryCache : ScriptableObject
{
    public Texture3D sdf;
}
