/*
 * Fades a set of spot lights per camera: before each camera renders, each light's intensity
 * becomes its value captured on enable times a smoothstep of the camera's local z. Disabling
 * unsubscribes and restores the captured values.
 */
using UnityEngine;
using Unity.Mathematics;
using UnityEngine.Rendering;

using static Unity.Mathematics.math;

public class SpotLightFade : MonoBehaviour
{
	public Light[] spots;
	private float[] startIntensities;

	void OnEnable()
	{
		RenderPipelineManager.beginCameraRendering += BeginCameraRendering;

		if (spots == null)
			return;
		startIntensities = new float[spots.Length];
		for (int i = 0; i < spots.Length; i++)
		{
			startIntensities[i] = spots[i].intensity;
		}
	}

	private void OnDisable()
    {
		RenderPipelineManager.beginCameraRendering -= BeginCameraRendering;

		if (spots == null)
			return;
		for (int i = 0; i < spots.Length; i++)
		{
			spots[i].intensity = startIntensities[i];
		}
	}

	private void BeginCameraRendering(ScriptableRenderContext context, Camera camera)
    {
		// Skips when the lights were never captured or the array length changed since enable.
		if (spots == null || startIntensities == null || startIntensities.Length != spots.Length)
			return;
		// Local z from -0.5 to 0.5 spans the unit cube drawn by the gizmo; a camera at -0.5 or
		// below gets 0, at 0.5 or above full strength, at 0 half.
		var val = smoothstep(-.5f, .5f, transform.InverseTransformPoint(camera.transform.position).z);
		for (int i = 0; i < spots.Length; i++)
		{
			spots[i].intensity = val * startIntensities[i];
		}
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
	}
}
