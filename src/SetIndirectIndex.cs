using System;
using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

[ExecuteAlways]
public class SetIndirectIndex : MonoBehaviour
{
	private Renderer[] renderers;
	private void Awake()
	{
		renderers = GetComponentsInChildren<Renderer>(includeInactive: true);
	}

	int previousIndex = -2;
	public int currentIndexDebug;
	private void LateUpdate()
	{
		int index = -1;
		if (IndirectAtlas.current)
		{
			Vector3 position = transform.position;
			float smallestBest = float.PositiveInfinity;
			IndirectChart[] charts = IndirectAtlas.current.charts;
			for (int i = 0; i < charts.Length; i++)
			{
				IndirectChart chart = charts[i];
				if (chart.gameObject.activeSelf)
				{
					var sqrSize = chart.boxSize.sqrMagnitude;
					if (sqrSize < smallestBest)
					{
						Bounds boundingBox = new Bounds(chart.boxOffset, chart.boxSize);
						Vector3 localPosition = chart.transform.InverseTransformPoint(position);
						if (boundingBox.Contains(localPosition))
						{
							index = i;
							smallestBest = sqrSize;
						}
					}
				}
			}
		}

		currentIndexDebug = index;
		if (index != previousIndex)
		{
			if (index >= 0)
			{
				Vector4 scaleOffset = new Vector4(1, 1, index + 1, 0);
				for (int i = 0, count = renderers.Length; i < count; i++)
				{
					var r = renderers[i];
					r.realtimeLightmapIndex = 0;
					r.realtimeLightmapScaleOffset = scaleOffset;
				}
			}
			else
			{
				Vector4 scaleOffset = new Vector4(1, 1, 0, 0);
				for (int i = 0, count = renderers.Length; i < count; i++)
				{
					var r = renderers[i];
					r.realtimeLightmapIndex = ushort.MaxValue;
					r.realtimeLightmapScaleOffset = scaleOffset;
				}
			}
			previousIndex = index;
		}
	}
}
