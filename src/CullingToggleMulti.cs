/*
 * Keeps target, its own GameObject by default, active while at least one of the listed
 * CullingObjects is culled in.
 */
using UnityEngine;

public class CullingToggleMulti : MonoBehaviour
{
	public CullingObject[] cullingObjects = null;
	public GameObject target = null;
	
	void Awake()
	{
		if (!target)
		{
			target = gameObject;
		}
		
		int cullN = cullingObjects.Length;
		for (int i = 0; i < cullN; i++)
		{
			cullingObjects[i].OnCullingChange += OnCullingChange;
		}
	}
	
	void OnDestroy()
	{
		int cullN = cullingObjects.Length;
		for (int i = 0; i < cullN; i++)
		{
			cullingObjects[i].OnCullingChange -= OnCullingChange;
		}
	}
	
	void OnCullingChange(bool culledIn)
	{
		// Each change rescans every listed object instead of using the argument, since one leaving
		// does not mean all have; SetActive runs only on a real change.
		bool shouldToggleObj = false;
		
		int cullN = cullingObjects.Length;
		for (int i = 0; i < cullN; i++)
		{
			if (cullingObjects[i].GetCulledIn())
			{
				shouldToggleObj = true;
				break;
			}
		}

		if (shouldToggleObj != target.activeSelf)
		{
			target.SetActive(shouldToggleObj);
		}
	}
}
