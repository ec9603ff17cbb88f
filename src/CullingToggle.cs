/*
 * Activates or deactivates target (its own GameObject by default) whenever the linked
 * CullingObject, found on this GameObject if unset, raises OnCullingChange; it unsubscribes on
 * destroy.
 */
using UnityEngine;

public class CullingToggle : MonoBehaviour
{
	public CullingObject cullingObject = null;
	public GameObject target = null;
	
	void Awake()
	{
		if (!target)
		{
			target = gameObject;
		}
		if (!cullingObject)
		{
			cullingObject = GetComponent<CullingObject>();
		}
		cullingObject.OnCullingChange += OnCullingChange;
	}
	
	void OnDestroy()
	{
		if (cullingObject != null)
		{
			cullingObject.OnCullingChange -= OnCullingChange;
		}
	}
	
	void OnCullingChange(bool culledIn)
	{
		if (target == null) return;
		
		target.SetActive(culledIn);
	}
}
