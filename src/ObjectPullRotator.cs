/*
 * Turns this object about its local Y by a share of angleRange, given by the PullRotater's pull
 * fraction. It also hides two sets of objects at the ends of the fraction: one at 0 or below, the
 * other at 1 or above. Start turns both sets on, and each frame the flags make SetActive run only
 * when a set's state changes.
 */
using UnityEngine;

//Needs to be attached to an object with a PullRotator component
public class ObjectPullRotator : MonoBehaviour {
    public PullRotater      pullRotater;
    public float            angleRange = 90;
    public GameObject[]     objectsToDisableWhenPullFrac0;
    public GameObject[]     objectsToDisableWhenPullFrac1;
    Vector3                 startRotEuler;

    bool                    objectsPullFrac0Enabled = true;
    bool                    objectsPullFrac1Enabled = true;

    void Start() {
        startRotEuler = transform.localRotation.eulerAngles;
        for(int i = 0; i < objectsToDisableWhenPullFrac0.Length; i++) {
            objectsToDisableWhenPullFrac0[i].SetActive(true);
        }
        for(int i = 0; i < objectsToDisableWhenPullFrac1.Length; i++) {
            objectsToDisableWhenPullFrac1[i].SetActive(true);
        }
    }

    void Update() {
        // Only Y is offset from the start Euler angles. angleRange 90 at fraction 0.5 adds 45
        // degrees.
        transform.localRotation = Quaternion.Euler(new Vector3(startRotEuler.x, startRotEuler.y + angleRange * pullRotater.GetPullFracValue(), startRotEuler.z));

        // Any fraction above 0 turns the first set back on, so both sets are visible anywhere
        // strictly between 0 and 1.
        if(objectsPullFrac0Enabled && pullRotater.GetPullFracValue() <= 0) {
            objectsPullFrac0Enabled = false;
            for(int i = 0; i < objectsToDisableWhenPullFrac0.Length; i++) {
                objectsToDisableWhenPullFrac0[i].SetActive(false);
            }
        }else if(!objectsPullFrac0Enabled && pullRotater.GetPullFracValue() > 0){
            objectsPullFrac0Enabled = true;
            for(int i = 0; i < objectsToDisableWhenPullFrac0.Length; i++) {
                objectsToDisableWhenPullFrac0[i].SetActive(true);
            }
        }
        // Mirrors the first set's check at the top end, switching at exactly 1.
        if(objectsPullFrac1Enabled && pullRotater.GetPullFracValue() >= 1) {
            objectsPullFrac1Enabled = false;
            for(int i = 0; i < objectsToDisableWhenPullFrac1.Length; i++) {
                objectsToDisableWhenPullFrac1[i].SetActive(false);
            }
        }else if(!objectsPullFrac1Enabled && pullRotater.GetPullFracValue() < 1){
            objectsPullFrac1Enabled = true;
            for(int i = 0; i < objectsToDisableWhenPullFrac1.Length; i++) {
                objectsToDisableWhenPullFrac1[i].SetActive(true);
            }
        }
    }
}
