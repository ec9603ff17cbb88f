/*
 * Each call to EnableObjects sets every GameObject in objectsToEnable active, or inactive when
 * disableInstead is set.
 */
using System.Collections.Generic;
using UnityEngine;
using Welbelor.Achievements;

public class VerticalSliceEnableGameObjects : MonoBehaviour {
	public List<GameObject> objectsToEnable;
	public bool disableInstead;

	void Start () {
		
	}

	public void EnableObjects() {
		for (int i = 0; i < objectsToEnable.Count; ++i) {
			objectsToEnable[i].gameObject.SetActive(!disableInstead); 
		}
	} // EnableObjects()

	void Update () {
		
	}
}
