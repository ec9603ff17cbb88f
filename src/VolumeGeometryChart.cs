/*
 * Holds per-chart data read by the atlas: box placement and size, atlas region, scenes and cached
 * SDF.
 */
using Welbelor;
using Unity.Mathematics;
using UnityEngine;

public class VolumeGeometryChart : MonoBehaviour
{
	public Vector3 boxSize;

	public Vector3 boxOffset;

	public int3 resolution;

	public int3 viewport;

	public GuidReference[] scenes;

	public VolumeGeometryCache cache;
}
