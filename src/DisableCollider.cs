/*
 * Turns off this object's collider in Awake, if it has one.
 */
using UnityEngine;

public class DisableCollider : MonoBehaviour
{
	void Awake ()
	{
		Collider coll = GetComponent<Collider>();
		if (coll != null) coll.enabled = false;
	}
}
