/*
 * Holds a temporary speed boost that a segment applies while the orb's travel fraction lies
 * between startFrac and endFrac.
 */
using UnityEngine;

[System.Serializable]
public class PipeBooster {
    [Range(0f, 5f)]
    public float boost;
    [Range(0f, 1f)]
    public float startFrac = 0.25f;
    [Range(0f, 1f)]
    public float endFrac = 0.75f;

    public void UpdateBoost (Pipe pipe, float frac) {
        // A boost of 0 turns it off. Inside the window, the call repeats every frame. The frac
        // passed in has already been mirrored by the caller.
        if (boost != 0 &&
            frac >= startFrac && frac <= endFrac &&
            pipe.GetOrbInsidePipe()) {

            pipe.GetOrbInsidePipe().GetCurrentPipeSystem().SetTemporarySpeedScale(boost);
        }
    }
}
