/*
 * Turns boss AI commands into Animator triggers and drives the dash-trail and drone spark effects
 * over time. Init must run first; until then Update returns at once. It caches the emission
 * modules and builds the list of LerpWeights. The Play methods set triggers and retarget those
 * weights. Update advances the weights every frame and copies their values into light intensity
 * and emission rates. Delayed callbacks are queued as state events, which Update ticks and drops
 * once they have happened. ResetTriggers clears stale triggers a few frames later.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BossTransversiumAnimator : MonoBehaviour
{
    public Animator animator;

    public Transform pelvis;
    public Transform[] wingLeft_lower;
    public Transform[] wingLeft_upper;
    public Transform[] wingRight_lower;
    public Transform[] wingRight_upper;

    [Space]
    public Transform[] wingLeft_lower_droneRefs;
    public Transform[] wingLeft_upper_droneRefs;
    public Transform[] wingRight_lower_droneRefs;
    public Transform[] wingRight_Upper_droneRefs;

    public ParticleSystem damageParticles;
    public ParticleSystem deathParticles;

    [Header("Dash Trail")]
    public ParticleSystem dashTrailBeamParticles;
    public ParticleSystem dashTrailSparkParticles;
    public Light dashTrailLight;

    /// <summary>
    /// Emission modules are Unity's struct views of a particle system, so setting fields on these
    /// cached copies changes the real systems.
    /// </summary>
    private ParticleSystem.EmissionModule _dashTrailBeamEmissionMod;
    private ParticleSystem.EmissionModule _dashTrailSparkEmissionMod;

    public AnimUtils.LerpWeight lerpWeight_dashBeamEmission;
    public AnimUtils.LerpWeight lerpWeight_dashSparkEmission;
    public AnimUtils.LerpWeight lerpWeight_dashLightIntensity;
    public AnimUtils.LerpWeight lerpWeight_droneParticleRateOverTime;
    public AnimUtils.LerpWeight lerpWeight_droneParticleRateOverDistance;

    /// <summary>
    /// Holds the five weights so Update can advance them in one loop. Init replaces the public
    /// weight fields, so any inspector values are discarded.
    /// </summary>
    List<AnimUtils.LerpWeight> _lerpWeights;

    /// <summary>
    /// Keeps the pending dash-start callback, so that a new dash or a stop can take it out of the
    /// queue before it fires.
    /// </summary>
    AnimUtils.StateEventBase _startDashVFXEvent;

    int _idle = Animator.StringToHash("_Idle");
    int _dash = Animator.StringToHash("_Dash");
    int _quickdash = Animator.StringToHash("_QuickDash");
    int _damage = Animator.StringToHash("_Damage");
    int _launchPods = Animator.StringToHash("_LaunchPods");
    int _dashGrab = Animator.StringToHash("_DashGrab");
    
    int _awaken = Animator.StringToHash("_Awaken");
    int _flyIdle = Animator.StringToHash("_FlyIdle");
    int _preFinalForm = Animator.StringToHash("_PreFinalForm");
    int _toFinalFormDronePositions = Animator.StringToHash("_ToFinalFormDronePositions");
    int _death = Animator.StringToHash("_Death");

    int _finalFormToDash = Animator.StringToHash("_FinalFormToDash");
    int _preIntroDronesAttach = Animator.StringToHash("_PreIntroDronesAttach");
    int _cancelLaunch = Animator.StringToHash("_CancelLaunch");

    readonly List<AnimUtils.StateEventBase> _stateEvents = new List<AnimUtils.StateEventBase>();

    BossTransversium _bossAI;
    float _dashBeamMultiplier;

    bool initialized;

    /// <summary>
    /// ResetTriggers sets this flag and zeroes frameCount. Update then counts 1, 2, 3 and clears
    /// the triggers on the third frame, when frameCount &gt; 2.
    /// </summary>
    bool resetTriggersNextUpdate;
    int frameCount;

    public void Init(BossTransversium boss)
    {
        _bossAI = boss;

        // The light starts dark and emission starts disabled while both systems keep playing, so
        // later enabling emission starts the trail without restarting the systems.
        dashTrailLight.intensity = 0f;

        _dashTrailBeamEmissionMod = dashTrailBeamParticles.emission;
        _dashTrailBeamEmissionMod.enabled = false;

        _dashTrailSparkEmissionMod = dashTrailSparkParticles.emission;
        _dashTrailSparkEmissionMod.enabled = false;

        dashTrailBeamParticles.Play();
        dashTrailSparkParticles.Play();

        lerpWeight_dashBeamEmission = new AnimUtils.LerpWeight(0f);
        lerpWeight_dashSparkEmission = new AnimUtils.LerpWeight(0f);
        lerpWeight_dashLightIntensity = new AnimUtils.LerpWeight(0f);
        lerpWeight_droneParticleRateOverTime = new AnimUtils.LerpWeight(0.5f);
        lerpWeight_droneParticleRateOverDistance = new AnimUtils.LerpWeight(1f);

        _lerpWeights = new List<AnimUtils.LerpWeight>();
        _lerpWeights.Add(lerpWeight_dashBeamEmission);
        _lerpWeights.Add(lerpWeight_dashSparkEmission);
        _lerpWeights.Add(lerpWeight_dashLightIntensity);
        _lerpWeights.Add(lerpWeight_droneParticleRateOverTime);
        _lerpWeights.Add(lerpWeight_droneParticleRateOverDistance);

        // Keeps the Animator's current state and parameters when the object is disabled, instead
        // of resetting them on re-enable.
        animator.keepAnimatorStateOnDisable = true;

        initialized = true;
    }

    public void ResetTriggers()
    {
        resetTriggersNextUpdate = true;
        frameCount = 0;
    }

    void StartDashVFX()
    {
        // This runs as a delayed callback queued by PlayDash, and by then the boss may have left
        // the dash state; if so, nothing starts.
        if (_bossAI.GetBossState() != BossTransversium.MyState.dash)
            return;

        // Update multiplies these targets by _dashBeamMultiplier. The 150 and 500 become beam and
        // spark emission rates, and the 80 becomes the light intensity.
        lerpWeight_dashBeamEmission.Start(150f, 1f);
        lerpWeight_dashSparkEmission.Start(500f, 1f);
        lerpWeight_dashLightIntensity.Start(80f, 1f);

        _dashTrailBeamEmissionMod.enabled = true;
        _dashTrailSparkEmissionMod.enabled = true;

        // The drone weights feed SetDroneParticles, so the drone sparks head toward a rate of 0
        // while the dash trail is on.
        lerpWeight_droneParticleRateOverTime.Start(0f, 0.5f);
        lerpWeight_droneParticleRateOverDistance.Start(0f, 0.5f);
    }

    void StopDashVFX()
    {
        // Dropping the pending event means a dash that is interrupted before its callback fires
        // never turns the trail on.
        if (_startDashVFXEvent != null && _stateEvents.Contains(_startDashVFXEvent))
            _stateEvents.Remove(_startDashVFXEvent);

        // The dash weights are sent to 0, but the emission modules stay enabled; their rates fall
        // to zero through the weights.
        lerpWeight_dashBeamEmission.Start(0f, 0.2f);
        lerpWeight_dashSparkEmission.Start(0f, 0.2f);
        lerpWeight_dashLightIntensity.Start(0f, 0.2f);
    }

    void SetDroneParticles(float rateOverTime, float rateOverDistance)
    {
        // Update calls this every frame, writing the current drone weight values into each drone's
        // cached emission module.
        for (int i = 0; i < _bossAI.drones.Length; ++i)
        {
            _bossAI.drones[i].sparkParticlesEmissionMod.rateOverTime = rateOverTime;
            _bossAI.drones[i].sparkParticlesEmissionMod.rateOverDistance = rateOverDistance;
        }
    }

    public void PlayIdle()
    {
        animator.SetTrigger(_idle);
        StopDashVFX();
    }

    /// <summary>
    /// Blends straight into the named state over 0.1 seconds instead of going through a trigger.
    /// </summary>
    public void PlayDashStop() {

        animator.CrossFadeInFixedTime("DashStopRight", .1f);
    }

    public void PlayDash()
    {
        animator.SetTrigger(_dash);

        // Replacing the old event keeps at most one dash-start callback queued, however often
        // PlayDash is called.
        if (_startDashVFXEvent != null && _stateEvents.Contains(_startDashVFXEvent))
            _stateEvents.Remove(_startDashVFXEvent);

        _startDashVFXEvent = new AnimUtils.StateEventCallFunction(60, StartDashVFX, -1);
        _stateEvents.Add(_startDashVFXEvent);

        lerpWeight_droneParticleRateOverTime.Start(0f, 0f);
        lerpWeight_droneParticleRateOverDistance.Start(0f, 0f);

    }

    public void PlayQuickDash()
    {
        animator.SetTrigger(_quickdash);
    }

    public void PlayDamage()
    {
        damageParticles.Play();

        animator.SetTrigger(_damage);

        StopDashVFX();

        // This jumps the drone weights to 5 and then sends them back to 0.5 and 1, the values Init
        // starts them at, giving a burst of sparks that settles.
        lerpWeight_droneParticleRateOverTime.SetCurrentValue(5f);
        lerpWeight_droneParticleRateOverDistance.SetCurrentValue(5f);
        lerpWeight_droneParticleRateOverTime.Start(0.5f, 1f);
        lerpWeight_droneParticleRateOverDistance.Start(1f, 1f);
    }

    public void PlayLaunchPods()
    {
        animator.SetTrigger(_launchPods);

        StopDashVFX();

        lerpWeight_droneParticleRateOverTime.SetCurrentValue(5f);
        lerpWeight_droneParticleRateOverDistance.SetCurrentValue(5f);
        lerpWeight_droneParticleRateOverTime.Start(0.5f, 1f);
        lerpWeight_droneParticleRateOverDistance.Start(1f, 1f);
    }

    public void PlayDashGrab()
    {
        animator.SetTrigger(_dashGrab);
        StopDashVFX();
    }

    public void PlayAwaken()
    {
        damageParticles.Play();
        animator.SetTrigger(_awaken);
        // Forces layer 1 into the state named "New State".
        animator.Play("New State", 1);

        lerpWeight_droneParticleRateOverTime.SetCurrentValue(5f);
        lerpWeight_droneParticleRateOverDistance.SetCurrentValue(5f);
        // This is the same spark burst as in PlayDamage, but the second argument is 3 instead of
        // 1.
        lerpWeight_droneParticleRateOverTime.Start(0.5f, 3f);
        lerpWeight_droneParticleRateOverDistance.Start(1f, 3f);
    }

    public void PlayFlyIdle()
    {
        animator.SetTrigger(_flyIdle);
    }

    public void PlayToFinalFormDronePositions()
    {
        animator.SetTrigger(_toFinalFormDronePositions);
    }

    public void PlayDeath()
    {
        damageParticles.Play();
        deathParticles.Play();
        animator.SetTrigger(_death);

        // The death callback lights the boss orb. Like every state event, it is removed by Update
        // once it has happened.
        _stateEvents.Add(new AnimUtils.StateEventCallFunction(277, () =>
        {
            _bossAI.bossOrb.burstParticleSystem.Play();
            _bossAI.bossOrb.loopParticleSystem.Play();
            _bossAI.bossOrb.SetFlareColor(Color.white * 1.5f);
            
        }, -1));
    }

    public void PlayPreFinalForm()
    {
        animator.SetTrigger(_preFinalForm);
    }

    public void PlayFinalFormToDash()
    {
        animator.SetTrigger(_finalFormToDash);
    }

    public void CancelLaunch()
    {
        animator.SetTrigger(_cancelLaunch);
    }

    public void PlayPreIntroAttach()
    {
        animator.SetTrigger(_preIntroDronesAttach);
    }

    /// <summary>
    /// For a trigger parameter, GetBool reports whether the trigger is still set, meaning no
    /// transition has used it yet.
    /// </summary>
    public bool IsIntroDronesAttachTriggerActive()
    {
        return animator.GetBool(_preIntroDronesAttach);
    }

    /// <summary>
    /// Each call with true moves the multiplier 5 × deltaTime toward 0; at 60 fps it falls from 1
    /// to 0 in about 12 calls. A call with false snaps it back to 1. Until the first call with
    /// false it holds its default of 0, so the trail, light and spark rates computed in Update stay
    /// 0.
    /// </summary>
    public void SetIsMovingTowardsEdge(bool isMovingTowardsEdge)
    {
        if (isMovingTowardsEdge)
            _dashBeamMultiplier = Mathf.MoveTowards(_dashBeamMultiplier, 0f, Time.deltaTime * 5f);
        else
            _dashBeamMultiplier = 1f;
    }

    void Update()
    {
        if (!initialized)
            return;

        for (int i = 0; i < _lerpWeights.Count; ++i)
            _lerpWeights[i].Update();

        // The loop runs backwards so that Remove does not skip entries. An event that fires is
        // removed on the following Update, not the one in which it fired.
        for (int i = _stateEvents.Count - 1; i >= 0; --i)
        {
            AnimUtils.StateEventBase e = _stateEvents[i];

            if (e.hasHappened)
                _stateEvents.Remove(e);
            else
                e.Update(Time.deltaTime);
        }

        frameCount++;
        // Only the triggers listed here are cleared. _dashGrab, _awaken, _death, _finalFormToDash
        // and _preIntroDronesAttach are left as they are.
        if (resetTriggersNextUpdate && frameCount > 2)
        {
            resetTriggersNextUpdate = false;
            animator.ResetTrigger(_idle);
            animator.ResetTrigger(_dash);
            animator.ResetTrigger(_quickdash);
            animator.ResetTrigger(_damage);
            animator.ResetTrigger(_launchPods);
            animator.ResetTrigger(_toFinalFormDronePositions);
            animator.ResetTrigger(_preFinalForm);
            animator.ResetTrigger(_flyIdle);
            animator.ResetTrigger(_cancelLaunch);
        }

        
        // Perlin noise sampled at 5× time falls roughly in 0..1. It is remapped to 0.5..1, so the
        // light flickers between about half and all of the weight's value.
        dashTrailLight.intensity = lerpWeight_dashLightIntensity.value * (Mathf.PerlinNoise(Time.time * 5, 0.234f) * 0.5f + 0.5f) * _dashBeamMultiplier;
        _dashTrailBeamEmissionMod.rateOverTime = lerpWeight_dashBeamEmission.value * _dashBeamMultiplier;
        _dashTrailSparkEmissionMod.rateOverTime = lerpWeight_dashSparkEmission.value * _dashBeamMultiplier;
        
        SetDroneParticles(lerpWeight_droneParticleRateOverTime.value, lerpWeight_droneParticleRateOverDistance.value);
    }
}
