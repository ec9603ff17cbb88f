/*
 * Poses the Animation component in edit and play mode. The first state is set to time with weight
 * 1 - blend, and every later state to time2 with weight blend. Sample then applies the blended
 * pose.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AnimationSampling : MonoBehaviour {

    public float time = 0f;
    public float time2 = 0f;
    public float blend = 0f;

	void Update () {
        GetComponent<Animation>().Play();
        var i = 0;
        foreach (AnimationState state in GetComponent<Animation>()) {
            if (i == 0) {
                state.enabled = true;
                state.normalizedTime = time;
                state.weight = 1 - blend;
            }
            else {
                state.enabled = true;
                state.normalizedTime = time2;
                state.weight = blend;
            }
            i++;
        }
        GetComponent<Animation>().Sample();
	}
}
