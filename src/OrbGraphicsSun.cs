/*
 * Feeds the sun orb's transform to shaders each frame. One shared block gives every child renderer
 * and indicator the orb matrices. Each volume light gets its own volume matrix, scaled by
 * volumeLightRadius, together with its array index. Start builds the blocks and the renderer list;
 * OnDisable clears the overrides and unsubscribes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteAlways]
public class OrbGraphicsSun : MonoBehaviour
{
	public List<MeshRenderer> indicators;

	public float volumeLightRadius;
	public MeshRenderer[] volumeLights;

	private static readonly int orbToWorldSunID = Shader.PropertyToID("_OrbToWorldSun");
	private static readonly int worldToOrbSunId = Shader.PropertyToID("_WorldToOrbSun");

	private static readonly int volumeToWorldId = Shader.PropertyToID("_VolumeToWorld");
	private static readonly int worldToVolumeId = Shader.PropertyToID("_WorldToVolume");

	private static readonly int indexId = Shader.PropertyToID("_Index");
	private static readonly int comp2Id = Shader.PropertyToID("_Comp2");

	private MaterialPropertyBlock propertyBlock;
	private MaterialPropertyBlock volumeLightPropertyBlock;

	private Renderer[] renderers;

	private void OnEnable()
	{
		RenderPipelineManager.beginFrameRendering += BeginFrameRendering;
	}

	private void Start()
	{
		propertyBlock = new MaterialPropertyBlock();
		volumeLightPropertyBlock = new MaterialPropertyBlock();
		SetupRenderers();
	}

	private void OnDisable()
	{
		if (renderers != null)
		{
			// An empty block removes the overrides, so the materials show their own values again.
			MaterialPropertyBlock block = new MaterialPropertyBlock();
			for (int i = 0, count = renderers.Length; i < count; ++i)
			{
				renderers[i].SetPropertyBlock(block);
			}
		}
		RenderPipelineManager.beginFrameRendering -= BeginFrameRendering;
	}

	private void SetupRenderers()
	{
		Renderer[] rs = GetComponentsInChildren<Renderer>();
		int rCount = rs.Length;

		// The indicators go after the child renderers and receive the same sun matrices.
		renderers = new Renderer[rCount + indicators.Count];

		for (int i = 0, count = rCount; i < count; ++i)
		{
			renderers[i] = rs[i];
		}

		for (int i = 0, count = indicators.Count; i < count; ++i)
		{
			renderers[rCount + i] = indicators[i];
		}
	}

	private void BeginFrameRendering(ScriptableRenderContext context, Camera[] cameras)
	{
		//rekkærer
		{
			// Uses the same half scale as OrbGraphics, so sun orb space lines up with the other
			// orbs.
			Matrix4x4 orbToWorldMatrix = transform.localToWorldMatrix * Matrix4x4.Scale(Vector3.one / 2f);
			Matrix4x4 worldToOrbMatrix = orbToWorldMatrix.inverse;

			propertyBlock.SetMatrix(orbToWorldSunID, orbToWorldMatrix);
			propertyBlock.SetMatrix(worldToOrbSunId, worldToOrbMatrix);

			//obs: ingen comp2, da den skal stages varia per redner
			for (int i = 0, count = renderers.Length; i < count; ++i)
			{
				renderers[i].SetPropertyBlock(propertyBlock);
			}
		}

		//sollys
		{
			// Here one unit of volume space maps to volumeLightRadius local units. With a radius
			// of 3, a point at 1 lands 3 units out.
			Matrix4x4 orbToWorldMatrix = transform.localToWorldMatrix * Matrix4x4.Scale(Vector3.one * volumeLightRadius);
			Matrix4x4 worldToOrbMatrix = orbToWorldMatrix.inverse;

			volumeLightPropertyBlock.SetMatrix(volumeToWorldId, orbToWorldMatrix);
			volumeLightPropertyBlock.SetMatrix(worldToVolumeId, worldToOrbMatrix);

			for (int i = 0, count = volumeLights.Length; i < count; ++i)
			{
				MeshRenderer vl = volumeLights[i];

				// The block is shared, so _Index is set again before each light takes it. The
				// third light gets 2.
				volumeLightPropertyBlock.SetInt(indexId, i);
				vl.SetPropertyBlock(volumeLightPropertyBlock);
			}
		}
	}
}
