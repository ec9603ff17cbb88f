/*
 * Passes customInteractRadius to the OrbContainer on the same object at Start; values of 0 or less
 * keep its default 2.5.
 */
using UnityEngine;

public class OrbContainerSetCustomRadius : MonoBehaviour
{
	public float customInteractRadius = 3f;

	private void Start()
	{
		OrbContainer component = GetComponent<OrbContainer>();
		if ((bool)component)
		{
			component.SetCustomContainerRadius(customInteractRadius);
		}
	}
}
