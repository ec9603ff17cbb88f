/*
 * Before each frame renders, sorts every registered orb by world z and gives each its place in
 * that order, then runs all indicator passes in a second loop. The hook exists only while this
 * component is enabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteAlways]
public class OrbGraphicsManager : MonoBehaviour
{
	public static List<OrbGraphics> allOrbs = new List<OrbGraphics>();

	private void OnEnable()
	{
		RenderPipelineManager.beginFrameRendering += BeginFrameRendering;
	}

	private void OnDisable()
	{
		RenderPipelineManager.beginFrameRendering -= BeginFrameRendering;
	}

	private void BeginFrameRendering(ScriptableRenderContext context, Camera[] cameras)
	{
		//sortér fra bagved og frem.
		allOrbs.Sort((x, y) =>
		{
			// y is compared against x, so the order is descending z: the largest z gets index 0
			// and the lowest sorting band.
			return y.transform.position.z.CompareTo(x.transform.position.z);
		});

		for (int i = 0, count = allOrbs.Count; i < count; ++i)
		{
			allOrbs[i].BeginFrameRenderingCustom(i);
		}

		for (int i = 0, count = allOrbs.Count; i < count; ++i)
		{
			allOrbs[i].BeginFrameRenderingIndicators();
		}
	}
}
