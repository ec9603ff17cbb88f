/*
 * Shifts a point's height toward floor and ceiling planes, weighted by how close the point lies to
 * each enabled box. Boxes add themselves to a shared static list while enabled, GetPosition walks
 * that list in order, and each box's GetBlend turns the distance to its rotated, scaled box into a
 * weight.
 */
using System.Collections.Generic;
using UnityEngine;
using Unity.Mathematics;

using static Unity.Mathematics.math;

// blends out the lightmaps on the top and/or bottom edges

[ExecuteInEditMode]
public class ShadowBlendBox : MonoBehaviour
{
	public float innerRadius, outerRadius;

	[Header("Shadow Settings")]
	public Transform floor;
	public Transform ceiling;

	public Vector3 lp;
	public float d;
	public float t;

	public static List<ShadowBlendBox> boxes = new List<ShadowBlendBox>();

	private void OnEnable()
	{
		boxes.Add(this);
	}

	private void OnDisable()
	{
		boxes.Remove(this);
	}

	/// <summary>
	/// Returns the height of plane n (normal xyz, offset w) at p's x and z: the p.y terms cancel,
	/// leaving only the plane's y there.
	/// </summary>
	static float rayPlane(float3 p, float4 n)
	{
		return p.y - (dot(n.xyz, p) + n.w) / n.y;
	}

	static float udBox(float3 p, float3 b)
	{
		return length(max(abs(p) - b, 0));
	}

	public static float3 GetPosition(float3 position)
	{
		foreach (var box in boxes)
		{
			// Starting from the current height means a missing floor or ceiling leaves it
			// unchanged; max raises a point below the floor and min lowers one above the ceiling.
			float offsetY = position.y;

            if (box.floor)
                offsetY = max(offsetY, rayPlane(position, float4(box.floor.forward, -dot(box.floor.forward, box.floor.position))));

            if (box.ceiling)
				offsetY = min(offsetY, rayPlane(position, float4(box.ceiling.forward, -dot(box.ceiling.forward, box.ceiling.position))));

			// Each box works on the position already moved by earlier boxes in the list.
			position.y = lerp(position.y, offsetY, box.GetBlend(position));
		}

		return position;
	}

	public float GetBlend(Vector3 pos)
    {
		Matrix4x4 posMatrixInverse = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
		Vector3 localPos = posMatrixInverse.MultiplyPoint3x4(pos);
		// Position and rotation are removed but scale is not, so half the local scale is the box's
		// half-extent; udBox is 0 inside and the distance to the surface outside.
		float d = udBox(localPos, transform.localScale / 2);
		// Outer before inner gives 1 at distance inner or less and 0 at outer or more; inner 0,
		// outer 2, d 1 gives 0.5.
		float t = smoothstep(outerRadius, innerRadius, d);
		lp = localPos;
		this.d = d;
		this.t = t;
		return t;
    }
}
