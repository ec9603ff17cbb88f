/*
 * Performs the same list toggle as a local trigger, but listens to a CollisionEvents component on
 * an object found through a GUID reference, so the trigger can sit in another scene. It sleeps
 * until scenes load, subscribes in Start if the reference resolves, and unsubscribes on destroy.
 */
using System.Collections.Generic;
using UnityEngine;

public class DisableGameObjectsTriggerInOtherScene : MonoBehaviour
{
	public GuidReference triggerInOtherScene_ref;
	public List<GameObject> targetGameObjectsToDisable;
	public List<GameObject> targetGameObjectsToEnable;
	public bool onlyToggleOnce;

	bool hasToggledOnce;
	CollisionEvents subscribedEvents;

	void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this);
	}

	void Start()
	{
		// If the reference does not resolve by Start, nothing is subscribed, and only direct
		// DoTheToggle calls have any effect.
		if (triggerInOtherScene_ref.gameObject)
		{
			subscribedEvents = triggerInOtherScene_ref.gameObject.GetComponentNoAlloc<CollisionEvents>();
			subscribedEvents.OnTriggerEnterEvent +=
				DisableGameObjectsTriggerInOtherScene_OnTriggerEnterEvent;
		}
	}

	void  DisableGameObjectsTriggerInOtherScene_OnTriggerEnterEvent(Collider coll)
	{
		if (onlyToggleOnce && hasToggledOnce)
			return;
		if (coll == Globals.player.collider)
		{
			DoTheToggle();
		}
	}

	void OnDestroy()
	{
		if (subscribedEvents != null)
		{
			subscribedEvents.OnTriggerEnterEvent -= DisableGameObjectsTriggerInOtherScene_OnTriggerEnterEvent;
		}
	}

	void OnTriggerEnter(Collider other)
	{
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
