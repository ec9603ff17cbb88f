/*
 * Enabled boxes, in edit mode too, register in a static list. The static getters fold over that
 * list in order, and each box with a positive override lerps the running value toward it by its
 * blend, so later boxes win where they overlap. For example, a current field of view of 60 and one
 * box at 40 with blend 0.5 gives 50.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Mathematics;
using static Unity.Mathematics.math;

[ExecuteInEditMode]
public class FogBlendBox : MonoBehaviour {
	
	[Header("Fog Settings")]
	public float fogFieldOfView    = -1;
	public float fogNearClipPlane  = -1;
	public float fogFarClipPlane   = -1;
	
	public float innerRadius;
	public float outerRadius;
	
	public Vector3 lp;
	public float d;
	public float t;

	public static List<FogBlendBox> boxes = new List<FogBlendBox>();
	private void OnEnable() => boxes.Add(this);
	private void OnDisable() => boxes.Remove(this);
	
	// unsigned distance to a box
	private float udBox(float3 p, float3 b) {
		// Zero anywhere inside the box, otherwise the Euclidean distance to its surface.
		return length(max(abs(p)-b, 0));
	}

	public static float GetFieldOfView (float current, float3 position) {
		float fov = current;
		foreach (var box in boxes) {
			float blend = box.GetBlend(position);
			if (box.fogFieldOfView > 0)
				fov = lerp(fov, box.fogFieldOfView, blend);
		}
		return fov;
	}

	public static float GetNearClipPlane (float current, float3 position) {
		float nearClipPlane = current;
		foreach (var box in boxes) {
			float blend = box.GetBlend(position);
			if (box.fogNearClipPlane > 0)
				nearClipPlane = lerp(nearClipPlane, box.fogNearClipPlane, blend);
		}
		return nearClipPlane;
	}
	
	public static float GetFarClipPlane (float current, float3 position) {
		float farClipPlane = current;
		foreach (var box in boxes) {
			float blend = box.GetBlend(position);
			if (box.fogFarClipPlane > 0)
				farClipPlane = lerp(farClipPlane, box.fogFarClipPlane, blend);
		}
		return farClipPlane;
	}

	public float GetBlend(Vector3 pos) {
		// 0: no fog
		// 1: fog!
		
		Matrix4x4 m = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
		Vector3 p = m.MultiplyPoint3x4(pos);
		
		float d = udBox(p, transform.localScale / 2f);

		// With outerRadius above innerRadius, the blend is 1 within innerRadius of the box and 0
		// beyond outerRadius.
		float t = smoothstep(outerRadius, innerRadius, d);
		
		lp = p;
		this.d = d;
		this.t = t;
		
		return t;
	}
}
