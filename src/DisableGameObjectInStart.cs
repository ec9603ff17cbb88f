/*
 * Sets an active state of enableInstead at one of three moments: Awake (on this object itself),
 * Start, or the first Update (on gameObjectToDisable), then disables this component. Unless
 * avoidSleeping is set, it first sleeps until scenes load.
 */
using UnityEngine;

public class DisableGameObjectInStart : MonoBehaviour
{
	public GameObject gameObjectToDisable;
	public bool disableInFirstUpdate;
	public bool disableInAwake;
	public bool enableInstead;
	public bool avoidSleeping;

	void Awake()
	{
		if (disableInAwake)
			gameObject.SetActive(enableInstead);

		if (!avoidSleeping)
			SceneActivator.SleepUntilScenesLoaded(this);
	}

	void Start ()
	{
		if (disableInAwake)
			return;

		if (!disableInFirstUpdate)
		{
			gameObjectToDisable.SetActive(enableInstead);
			this.enabled = false;
		}
	}

	bool firstUpdate = true;
	void Update ()
	{
		if (disableInAwake)
			return;

		if (firstUpdate)
		{
			firstUpdate = false;

			if (disableInFirstUpdate)
			{
				gameObjectToDisable.SetActive(enableInstead);
				this.enabled = false;
			}
		}
	}
}
