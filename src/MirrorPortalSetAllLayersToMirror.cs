/*
 * Puts this object and all of its descendants, depth-first, onto the layer named "Mirror" once at
 * startup.
 */
using Welbelor;
using UnityEngine;

public class MirrorPortalSetAllLayersToMirror : MonoBehaviour 
{
	int mirrorLayer;
	// Use this for initialization
	void Start () 
	{
		mirrorLayer = LayerMask.NameToLayer("Mirror");
		SetMirror(transform);
	}
	
	void SetMirror(Transform t)
	{
		t.gameObject.layer = mirrorLayer;
		for (int i = 0; i < t.childCount; i++)
			SetMirror(t.GetChild(i));
	}
}
