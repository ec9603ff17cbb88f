/*
 * Drives arm and gill animation speeds from cloakifyLogic.cloakify each frame. It fires particle
 * and gill-start events when that value crosses thresholds.
 */
using UnityEngine;

public class CloakBatteryAnimBehaviour : MonoBehaviour
{
    private static readonly int _speed = Animator.StringToHash("_speed");
    private static readonly int _speedGills = Animator.StringToHash("_gillsSpeed");
    private static readonly int _isParticles = Animator.StringToHash("_isParticles");

    public Animator breathingAnimator;
    public Animator animator;
    public CloakifyNew cloakifyLogic;
    public CloakPumpFx cloakPumpFx;
    public float slowSpeedArms = .5f;
    public float fastSpeedArms = 1.5f;
    public float slowSpeedGills = .5f;
    public float fastSpeedGills = 1.5f;
    public float toSlowSpeed = 2;
    public float toFastSpeed = 1;

    public UniverseEvent evtParticlify;
    public UniverseEvent evtStartGills;

    float currentGillsSpeed;
    bool fastTargetSet = false;
    float prevCloakify;

    private void Update()
    {
        if (cloakifyLogic == null) return;

        // Arm speed maps cloakify 0..0.45 linearly onto slow..fast and clamps beyond that range.
        // With the defaults, 0.225 gives 1.0.
        var armSpeed = Mathf.Lerp(slowSpeedArms, fastSpeedArms, Mathf.InverseLerp(0f, 0.45f, cloakifyLogic.cloakify));
        animator.SetFloat(_speed, armSpeed);

        // Comparing with last frame's value fires only when cloakify rises past 0.05. prevCloakify
        // starts at 0, so a first value above 0.05 also fires.
        if (cloakifyLogic.cloakify > 0.05f && prevCloakify <= 0.05f)
        {
            breathingAnimator.SetTrigger(_isParticles);
            UniverseEvent.Trigger(evtParticlify, this, "evtParticlify");
        }

        //BREATHING START
        if (!fastTargetSet && cloakifyLogic.cloakify < 0.40)
        {
            // evtStartGills fires once each time cloakify drops below 0.40. It rearms only after
            // the value goes above 0.40, and exactly 0.40 changes nothing.
            fastTargetSet = true;
            UniverseEvent.Trigger(evtStartGills, this, "evtStartGills");
        }
        else if (fastTargetSet && cloakifyLogic.cloakify > 0.40f)
        {
            fastTargetSet = false;
        }

        if (fastTargetSet)
        {
            // Gill speed starts at 0 and moves toward its target at toFastSpeed or toSlowSpeed
            // units per second.
            currentGillsSpeed = Mathf.MoveTowards(currentGillsSpeed, fastSpeedGills, Time.deltaTime * toFastSpeed);
        }
        else
        {
            currentGillsSpeed = Mathf.MoveTowards(currentGillsSpeed, slowSpeedGills, Time.deltaTime * toSlowSpeed);
        }

        animator.SetFloat(_speedGills, currentGillsSpeed);

        prevCloakify = cloakifyLogic.cloakify;
    }
}
