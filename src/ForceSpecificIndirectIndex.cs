/*
 * Each LateUpdate, forces every child renderer, inactive ones included, onto realtime lightmap 0
 * with scale-offset (1, 1, index + 1, 0). For example, index 2 gives z = 3.
 */
using UnityEngine;

[ExecuteAlways]
public class ForceSpecificIndirectIndex : MonoBehaviour
{
	private Renderer[] renderers;
	public int index;
	
	void Awake()
	{
		renderers = this.GetComponentsInChildren<Renderer>(true);
	}
	
	void LateUpdate()
	{
		Vector4 scaleOffset = new Vector4(1f, 1f, index + 1, 0f);
		for (int i = 0, count = renderers.Length; i < count; i++)
		{
			Renderer renderer = renderers[i];
			renderer.realtimeLightmapIndex = 0;
			renderer.realtimeLightmapScaleOffset = scaleOffset;
		}
	}
}
