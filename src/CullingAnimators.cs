/*
 * Holds Inspector references to a culling object and animators; Awake is empty.
 */
using UnityEngine;

public class CullingAnimators : MonoBehaviour {
    public CullingObject cullingObject;
    public Animator[] animators;

	void Awake() {
	}
}
