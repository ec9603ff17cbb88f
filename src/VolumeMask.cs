/*
 * Holds an inner and an outer radius, with no logic of its own.
 */
using UnityEngine;

[ExecuteInEditMode]
public class VolumeMask : MonoBehaviour
{
	public float innerRadius;

	public float outerRadius;
}
