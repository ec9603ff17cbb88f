/*
 * A trigger component whose Start and trigger enter and exit callbacks all have empty bodies.
 */
using UnityEngine;

public class OrbRevealZTestToggleTrigger : MonoBehaviour {
    
	void Start () {
		
	}
    
    void OnTriggerEnter(Collider coll) {
    }

    void OnTriggerExit(Collider coll) {
    }
}
