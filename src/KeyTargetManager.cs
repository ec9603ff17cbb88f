/*
 * Moves a shared customTarget transform from a start position toward a destination, driven either
 * by elapsed time shaped by an animation curve or by a fraction supplied through SetDistanceFrac.
 * SetCurrentTarget records the blend and marks the custom target as set. Update then repositions
 * customTarget every frame until a blend toward a null destination completes and clears it.
 * GetCustomTransform hands the transform out only while it is set, and the trigger callbacks
 * record whether the player is inside and which universe the trigger reports.
 */
using UnityEngine;

public class KeyTargetManager : MonoBehaviour {
    public Transform customTarget;
    float blendTime = 3.5f;
    public AnimationCurve moveTargetFracCurve;
    bool currentKeyPointerBlink;
    bool customTargetSet;
    Vector3 customPosAtTargetSet;
    Key targetKey;
    bool useTimer;
    Vector3 fromTargetPos;
    Transform toTarget;
    bool disableCustomTargetAfterBlend;
    float timeSinceTargetSet;
    float distanceFrac;
    bool insideTrigger;
    Universe customTargetUniverse;

    void Awake() {
        Globals.keyTargetManager = this;
    }

    /// <summary>
    /// A null newCustomTargetUniverse keeps the previous universe. A null to makes the key's main
    /// target end position the destination, and the custom target is cleared once that blend
    /// completes.
    /// </summary>
    public void SetCurrentTarget(Transform from, Transform to, Key key, bool useBlendTimer, Universe newCustomTargetUniverse, float blendTime, bool keyPointerBlink) {
        if (newCustomTargetUniverse != null) {
            customTargetUniverse = newCustomTargetUniverse;
        }
        this.blendTime = blendTime;
        targetKey = key;
        useTimer = useBlendTimer;
        disableCustomTargetAfterBlend = false;

        Transform tempTransform = null;
        if (to == null) {
            tempTransform = null;
            disableCustomTargetAfterBlend = true;

        } else {
            tempTransform = to.transform;
        }
        
        // Without the timer, the blend start is re-read on every call, falling back to the key's
        // main target end position when from is null.
        if (useBlendTimer == false) {
            if (from == null) {
                fromTargetPos = key.GetCurrentMainTargetEndPos();
            } else {
                fromTargetPos = from.position;
            }
        }

        // The timed blend restarts only when the destination changes, so a repeated call with the
        // same to lets the running blend continue. Starting from customTarget's current position
        // keeps a retarget from jumping.
        if (useBlendTimer && tempTransform != toTarget) {
            // With the key inactive, the blend collapses onto the destination at once. A null to
            // collapses onto the key's main target end position.
            if (key.gameObject.activeSelf == false) {
                Vector3 destPos = to != null ? to.position : key.GetCurrentMainTargetEndPos();
                customTarget.position = destPos;
                fromTargetPos = destPos;
            } else if (customTargetSet) {
                fromTargetPos = customTarget.position;
            } else {
                fromTargetPos = key.GetCurrentMainTargetEndPos();
            }
            timeSinceTargetSet = 0;
        }

        toTarget = tempTransform;
        currentKeyPointerBlink = keyPointerBlink;

        customTargetSet = true;
    }

    public Transform GetCustomTransform() {
        if (customTargetSet) {
            return customTarget;
        }
        return null;
    }

    public bool GetAllowKeyPointerBlink() {
        return currentKeyPointerBlink;
    }

    public void SetDistanceFrac(float f) {
        distanceFrac = f;
    }

    public Universe GetCustomTargetUniverse() {
        return customTargetUniverse;
    }

    public void TriggerEntered(SetKeyTargetTrigger trigger) {
        insideTrigger = true;
        customTargetUniverse = trigger.GetUniverse();
    }

    public void TriggerExited(SetKeyTargetTrigger trigger) {
        insideTrigger = false;
    }

    public void ClearCustomTarget() {
        customTargetSet = false;
    }

    /// <summary>
    /// With blendTime 3.5 and 1.75 s elapsed, InverseLerp gives 0.5 before the curve reshapes it.
    /// Past blendTime InverseLerp clamps to 1, and for a blendTime of 0 it returns 0.
    /// </summary>
    void Update() {
        if (customTargetSet) {
            timeSinceTargetSet += Time.deltaTime;
            float frac = 0;
            if (useTimer) {
                frac = Mathf.InverseLerp(0, blendTime, timeSinceTargetSet);
                frac = moveTargetFracCurve.Evaluate(frac);
            } else {
                frac = distanceFrac;
            }

            Vector3 toPos;
            if (toTarget != null) {
                toPos = toTarget.position;
            } else {
                toPos = targetKey.GetCurrentMainTargetEndPos();
            }

            customTarget.position = Vector3.Lerp(fromTargetPos, toPos, frac);

            // Clearing needs a completed blend, a null destination, and either timer mode or the
            // player being outside the trigger, so a distance-driven blend stays set while the
            // player remains inside.
            if (frac >= 1f) {
                if (insideTrigger == false || useTimer) {
                    if (disableCustomTargetAfterBlend) {
                        customTargetSet = false;
                    }
                }
            }
        }
    }
}
