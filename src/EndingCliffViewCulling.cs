/*
 * Keeps target inactive while the object resolved from twoLiftsScene at Start exists, and
 * activates it once that object is missing or has been destroyed.
 */
using UnityEngine;

public class EndingCliffViewCulling : MonoBehaviour
{
	public GuidReference twoLiftsScene;
	public GameObject target;
	private bool twoLiftsLoaded;
	private GameObject twoLiftsObj;

	private void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this, null);
	}

	private void Start()
	{
		twoLiftsObj = twoLiftsScene.gameObject;
		// Unity's bool conversion is false for a null or destroyed object.
		twoLiftsLoaded = (bool)twoLiftsObj;
	}

	private void Update()
	{
		if (twoLiftsLoaded && !twoLiftsObj)
		{
			twoLiftsLoaded = false;
		}
		bool showTarget = !twoLiftsLoaded;
		if (showTarget != target.activeSelf)
		{
			target.SetActive(showTarget);
		}
	}
}
