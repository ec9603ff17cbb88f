/*
 * Calls Init on each listed atlas during its own Awake, which can also be run from the context
 * menu. Start and OnDestroy are empty.
 */
using UnityEngine;

public class VolumeGeometryManager : MonoBehaviour
{
	public VolumeGeometryAtlas[] atlases;

	[ContextMenu("Awake")]
	private void Awake()
	{
		VolumeGeometryAtlas[] array = atlases;
		foreach (VolumeGeometryAtlas volumeGeometryAtlas in array)
		{
			volumeGeometryAtlas.Init();
		}
	}

	private void Start()
	{
	}

	private void OnDestroy()
	{
	}
}
