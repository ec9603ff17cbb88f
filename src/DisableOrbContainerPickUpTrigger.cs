/*
 * Any collider entering blocks pickup from the orb container, and any collider leaving allows it
 * again.
 */
using UnityEngine;

public class DisableOrbContainerPickUpTrigger : MonoBehaviour
{
	public OrbContainer orbContainer;

	void OnTriggerEnter (Collider other)
	{
		orbContainer.disablePickUp = true;
	}
	void OnTriggerExit (Collider other)
	{
		orbContainer.disablePickUp = false;
	}
}
