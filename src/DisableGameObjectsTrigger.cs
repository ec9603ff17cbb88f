/*
 * Deactivates one list of objects and activates another when the player enters this trigger or
 * when DoTheToggle is called directly.
 */
using System.Collections.Generic;
using UnityEngine;

public class DisableGameObjectsTrigger : MonoBehaviour
{
	public List<GameObject> targetGameObjectsToDisable;
	public List<GameObject> targetGameObjectsToEnable;
	public bool onlyToggleOnce;

	bool hasToggledOnce;

	void OnTriggerEnter (Collider other)
	{
		// With onlyToggleOnce, any earlier toggle, including a direct DoTheToggle call, blocks
		// later trigger entries, but direct calls are never blocked.
		if (onlyToggleOnce && hasToggledOnce)
			return;

		if (other == Globals.player.collider)
		{
			DoTheToggle();
		}
	}

	public void DoTheToggle()
	{
		hasToggledOnce = true;
		for (int x = 0; x < targetGameObjectsToDisable.Count; x++)
		{
			targetGameObjectsToDisable[x].SetActive(false);
		}
		for (int x = 0; x < targetGameObjectsToEnable.Count; x++)
		{
			targetGameObjectsToEnable[x].SetActive(true);
		}
	}
}
