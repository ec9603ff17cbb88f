/*
 * Computes a time-based envelope value: an optional wait, an attack ramp from a start value to the
 * sustain value, a hold at that value, and a release ramp back. StartEnvelope arms it, and each
 * EvaluateEnvelope call advances the current stage by Time.deltaTime, so it is meant to be called
 * once per frame. Stages of zero length are passed through within the same call.
 */
using UnityEngine;

[System.Serializable]
public class AudioEnv {

    /// <summary>
    /// Seconds spent in the current stage; cleared at each timed stage change.
    /// </summary>
    private float timeCount = 0.0f;
    bool envelopeIsActive = false;
    bool envelopeComplete = false;

    private enum EnvState {
        wait,
        attack,
        sustain,
        release,
        completed
    } 

    private EnvState currentEnvState = EnvState.attack;

    [HideInInspector]
    public float currentEnvValue = 0.0f;

    [Header ("Sustain Value")]
    public float value;
    /// <summary>
    /// Start and end point of the ramps, set by StartEnvelope.
    /// </summary>
    private float initialValue = 0.0f;

    [Header ("Timing (Seconds)")]
    [Range (0, 20)] public float wait = 0.0f;
    [Range (0, 20)] public float attack;
    [Range (0, 40)] public float hold;
    [Range (0, 20)] public float release;

    /// <summary>
    /// Leaves wait unchanged.
    /// </summary>
    public void SetSettings (float a, float s, float h, float r) {
        attack = a;
        value = s;
        hold = h;
        release = r;
    }

    /// <summary>
    /// Restarts from the wait stage with the given start value; nothing advances until
    /// EvaluateEnvelope is called.
    /// </summary>
    public void StartEnvelope(float initial = 0.0f) {
        envelopeIsActive = true;
        envelopeComplete = false;
        currentEnvState = EnvState.wait;
        initialValue = initial;
    }

    public bool IsRunning() {
        return envelopeIsActive;
    }

    public bool IsComplete() {
        return envelopeComplete;
    }

    /// <summary>
    /// Returns 0 while inactive and on the frame that ends the release.
    /// </summary>
    public float EvaluateEnvelope() {
        float timePercent;
        float calcValue = 0.0f;

        if (envelopeIsActive) {
            if (currentEnvState == EnvState.wait) {
                if (wait > 0.0f) {
                    timeCount += Time.deltaTime;
                    // Time past the wait is dropped when the count resets, not carried into the
                    // attack.
                    if (timeCount > wait) {
                        currentEnvState = EnvState.attack;
                        ResetCount();
                    }
                } else {
                    currentEnvState = EnvState.attack;
                }
            }

            if (currentEnvState == EnvState.attack) {
                if (attack > 0.0f) {
                    timeCount += Time.deltaTime;
                    timePercent = timeCount / attack;
                    // Ramps from the initial value toward value: attack 2, initial 0 and value 1 gives 0.25 after 0.5 s.
                    calcValue = Mathf.Lerp(initialValue, value, timePercent);

                    // Leaving attack needs the attack time to have passed.
                    if (timePercent > 1.0f) {
                        calcValue = value;
                        currentEnvState = EnvState.sustain;
                        ResetCount();
                    }
                } else {
                    calcValue = value;
                    currentEnvState = EnvState.sustain;
                }
            }

            // Holds the value for hold seconds; with hold 0 it moves to release in the same call.
            if (currentEnvState == EnvState.sustain) {
                calcValue = value;

                if (hold > 0.0f) {
                    timeCount += Time.deltaTime;
                    if (timeCount > hold) {
                        currentEnvState = EnvState.release;
                        ResetCount();
                    }
                } else {
                    currentEnvState = EnvState.release;
                }

            }

            if (currentEnvState == EnvState.release) {
                if (release > 0.0f) {
                    timeCount += Time.deltaTime;
                    timePercent = timeCount / release;

                    // Ramps back: release 1, value 1 and initial 0 give 0.75 after 0.25 s.
                    if (timePercent < 1.0f) {
                        calcValue = Mathf.Lerp(value, initialValue, timePercent);
                    }
                    else {
                        currentEnvState = EnvState.completed;
                        calcValue = 0.0f;
                        ResetCount();
                        envelopeIsActive = false;
                        envelopeComplete = true;
                    }
                } else {
                    // With no release time the call returns the sustain value and flags completion
                    // without entering the completed state.
                    envelopeIsActive = false;
                    ResetCount();
                    envelopeComplete = true;
                }
            }
        }

        currentEnvValue = calcValue;

        return calcValue;
    }


    void ResetCount() {
        timeCount = 0.0f;
    }

}
