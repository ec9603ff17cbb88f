/*
 * Component storing which shadow mode applies to this object's direct and indirect lighting.
 */
using UnityEngine;

public class StaticShadowTag : MonoBehaviour
{
	public enum Mode
	{
		StaticOnly,
		DynamicOnly,
		Both,
	}

	public Mode directMode;
	public Mode indirectMode;

	[HideInInspector]
	public bool before = false;
}
