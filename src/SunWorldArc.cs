/*
 * Occasionally blends an animator between two motions through its Blend parameter. Each time the
 * looping state on layer 0 passes cycleFraction, Update counts down a random number of cycles. It
 * then sets the blend target to 1 for one cycle before returning it to 0 and drawing a new wait.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using Gameplay;

public class SunWorldArc : MonoBehaviour
{
    void Start()
    {
        cycleCounter = UnityEngine.Random.Range(waitCyclesMin, waitCyclesMax);
    }
    
    void Update()
    {
        AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
        float normalizedTime = stateInfo.normalizedTime % 1.0f;
        
        // A crossing needs the previous frame below the fraction and this frame at or above it, so
        // each loop counts once; the modulo keeps looped times within 0–1.
        if (normalizedTime >= cycleFraction && previousNormalizedTime < cycleFraction) {
            if (cycleCounter > 0) {
                cycleCounter--;
            } else {
                if (targetBlend >= 1f) {
                    targetBlend = 0f;
                    cycleCounter = UnityEngine.Random.Range(waitCyclesMin, waitCyclesMax + 1); // +1 because Random.Range max is exclusive for ints
                } else {
                    targetBlend = 1f;
                }
            }
        }
        if (!Mathf.Approximately(currentBlend, targetBlend)) {
            currentBlend = Mathf.MoveTowards(currentBlend, targetBlend, blendSpeed * Time.deltaTime);
            animator.SetFloat(blendId, currentBlend);
        }
        previousNormalizedTime = normalizedTime;
    }
    
    
    
    private static int blendId = Animator.StringToHash("Blend");
    public Animator animator;
    public float cycleFraction = 0.7f; // Fraction of a full cycle (wait period)
    public float blendSpeed = 0.5f; // Scaling factor for blend

    public int waitCyclesMin = 2;
    public int waitCyclesMax = 4;
    
    private float previousNormalizedTime; 
    private int cycleCounter;
    private float currentBlend;
    private float targetBlend;
}
