/*
 * Drives the cloak boss's Animator and effects from gameplay calls and keeps timed side effects in
 * step with each animation. Each public Play method starts or cross-fades an animator state and
 * queues state events (shakes, cage show/hide, pod launches, water splashes, tentacle collision
 * toggles) that Update advances every frame and drops once they have fired. Update also copies
 * animator float parameters onto the tail and tentacle components and runs either the cloak
 * transition or the death dissolve. Gameplay hears about pod launches and splashes through the
 * onLaunchPod and onWaterSplash delegates, and PlayDeath ends by deactivating the object after the
 * orb's ground explosion finishes.
 */
using System;
using System.Collections.Generic;
using CameraShake;
using FIMSpace.FTail;
using UnityEngine;
using AnimUtils;
using Gameplay.Bosses.Cloak;

public class CloakBossAnimInterface : MonoBehaviour
{
    public enum WateredState
    {
        LOOPING,
        OPEN,
        CLOSE
    }

    /// <summary>
    /// Parameter and state names are hashed once, so per-frame GetFloat and the Play/CrossFade
    /// calls pass ints instead of strings.
    /// </summary>
    private static int PARAM_DYN_TENTACLE_LEFT_ID = Animator.StringToHash("fbx_dynTentacleLeftWeight");
    private static int PARAM_DYN_TENTACLE_RIGHT_ID = Animator.StringToHash("fbx_dynTentacleRightWeight");
    private static int PARAM_DYN_TENTACLE_TOP_ID = Animator.StringToHash("fbx_dynTentacleTopWeight");
    private static int PARAM_DYN_TAIL_ID = Animator.StringToHash("fbx_dynTailWeight");
    private static int PARAM_WATERED_ID = Animator.StringToHash("Watered");

    private static int STATE_DORMANT_ID = Animator.StringToHash("Dormant");
    private static int STATE_AWAKEN_ID = Animator.StringToHash("Awaken");
    private static int STATE_IDLE_ID = Animator.StringToHash("Idle");
    private static int STATE_DASH_ID = Animator.StringToHash("Dash");
    private static int STATE_DASHPREPARE_ID = Animator.StringToHash("DashPrepare");
    private static int STATE_DASHSTRAFE_L_ID = Animator.StringToHash("DashStrafe_L");
    private static int STATE_DASHSTRAFE_R_ID = Animator.StringToHash("DashStrafe_R");
    private static int STATE_DASHGRAB_ID = Animator.StringToHash("DashGrab");
    private static int STATE_VORTEX_ID = Animator.StringToHash("Vortex");
    private static int STATE_VULNERABLE01_ID = Animator.StringToHash("ToVulnerable01");
    private static int STATE_VULNERABLEEXIT01_ID = Animator.StringToHash("VulnerableExit01");
    private static int STATE_DAMAGED01_ID = Animator.StringToHash("Damaged01");
    private static int STATE_LAUNCHPODS01_ID = Animator.StringToHash("LaunchPods01");
    private static int STATE_LAUNCHPODS03_ID = Animator.StringToHash("LaunchPods03");
    private static int STATE_LAUNCHPODSWITHDIVE_ID = Animator.StringToHash("LaunchPodsWithDive");
    private static int STATE_TOSHURIKEN_ID = Animator.StringToHash("ToShuriken");
    private static int STATE_SHURIKEN_ID = Animator.StringToHash("Shuriken");
    private static int STATE_SHURIKENGRAB_ID = Animator.StringToHash("ShurikenGrab");
    private static int STATE_DIVE_ID = Animator.StringToHash("Dive");
    private static int STATE_ASCEND_ID = Animator.StringToHash("Ascend");
    private static int STATE_PHASE2INTRO_ID = Animator.StringToHash("Phase2Intro");
    private static int STATE_DEATH_ID = Animator.StringToHash("Death");
    private static int STATE_ANCESTORROOMDORMANT_ID = Animator.StringToHash("AncestorRoomDormant");
    private static int STATE_ANCESTORROOMAWAKEN_ID = Animator.StringToHash("AncestorRoomAwaken");

    public BossCloak bossCloak;

    public Transform playerHolderTransform;

    public Renderer[] cageRenderers;

    public Animator animator;

    public FTail_AnimatorBlending dynTentacleLeft;
    public FTail_AnimatorBlending dynTentacleRight;
    public FTail_AnimatorBlending dynTentacleTop;
    public TailAnimator2 dynTail;

    public BossOrb bossOrb;

    [Header("Cloak")]

    public AnimationCurve cloakifyAmountCurve;
    public AnimationCurve cloakifyAmplitudeCurve;
    public Renderer rendererThatNeedsDeathMaterials;
    public Cloakify cloakifyDeath;
    public CloakifyRealtime cloakifyNew;

    [Space]

    public AnimationCurve deathAmountCurve;
    public AnimationCurve deathVacuumCurve;

    [Space]

    public AnimationCurve wateredCurveOpen;
    public AnimationCurve wateredCurveClose;
    public AnimationCurve wateredCurveLoop;

    [Header("Camera Shakes")]
    public CameraShakeSettingsBase shake_Awaken01;
    public CameraShakeSettingsBase shake_Awaken02;
    public CameraShakeSettingsBase shake_Awaken03;
    public CameraShakeSettingsBase shake_Dash;
    public CameraShakeSettingsBase shake_Vulnerable01Land;
    public CameraShakeSettingsBase shake_Damaged01;
    public CameraShakeSettingsBase shake_DeathOrbSmash;
    public CameraShakeSettingsBase shake_GrabPlayer;

    public ParticleSystem damageParticles;
    public ParticleSystem deathParticles;

    public ParticleSystem dripParticles;

    /// <summary>
    /// Pending timed events for the current animation, each with a frame value and a hasHappened
    /// flag; Play methods append to it and Update advances and removes entries.
    /// </summary>
    private readonly List<AnimUtils.StateEventBase> _stateEvents = new List<AnimUtils.StateEventBase>();

    private bool _isCloaked;
    private bool _isDying;

    /// <summary>
    /// Runs from 0 to 1 through the cloak transition and is used as the time input of the cloakify
    /// curves.
    /// </summary>
    private float _cloakTransitionTimer;
    private float _deathTimer;

    /// <summary>
    /// Count of true flags from the last EvaluateWateredState call; -1 matches no possible count (0
    /// to 2), so the first call always reaches the animator.
    /// </summary>
    private int _prevWateredState = -1;

    /// <summary>
    /// Picks the Dormant animator states over the Vulnerable01 ones in EvaluateWateredState;
    /// PlayDormant sets it and PlayAwaken clears it.
    /// </summary>
    private bool _isDormant;

    /// <summary>
    /// Replayed on OnEnable; PlayIdle and PlayDormant store themselves here, so re-enabling the
    /// object restarts whichever of the two ran last.
    /// </summary>
    private Action _onEnableFunction;
    public Action<int> onLaunchPod;
    public Action onWaterSplash;

    /// <summary>
    /// Set by the death event that smashes the orb; Update then waits for the ground explosion
    /// particles to end before deactivating the object.
    /// </summary>
    private bool waitForOrbGroundExplodeParticlestoFinish;

    private void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this, null);
    }

    private void OnEnable()
    {
        _onEnableFunction?.Invoke();
    }

    private void CageShow()
    {
        for (var i = 0; i < cageRenderers.Length; i++)
        {
            cageRenderers[i].enabled = true;
        }
    }

    private void CageHide()
    {
        for (var i = 0; i < cageRenderers.Length; i++)
        {
            cageRenderers[i].enabled = false;
        }
    }

    private void Update()
    {
        // Animator weights are inverted for the FTail blend: a left tentacle weight of 0.25 gives
        // BlendToOriginal 0.75. The tail amount is copied as it is.
        dynTentacleLeft.BlendToOriginal = 1.0f - animator.GetFloat(PARAM_DYN_TENTACLE_LEFT_ID);
        dynTentacleRight.BlendToOriginal = 1.0f - animator.GetFloat(PARAM_DYN_TENTACLE_RIGHT_ID);
        dynTentacleTop.BlendToOriginal = 1.0f - animator.GetFloat(PARAM_DYN_TENTACLE_TOP_ID);
        dynTail.TailAnimatorAmount = animator.GetFloat(PARAM_DYN_TAIL_ID);

        if (_isDying)
        {
            // Time since PlayDeath reset the timer, used as the input of both death curves.
            _deathTimer += Time.deltaTime;

            // Hide realtime cloakify
            cloakifyNew.enabled = false;

            // Enable old cloak effect
            cloakifyDeath.enabled = true;

            var cloakify = deathAmountCurve.Evaluate(_deathTimer);
            var vacuum = deathVacuumCurve.Evaluate(_deathTimer);

            cloakifyDeath.cloakify = cloakify;
            cloakifyDeath.vacuum = vacuum;

            // The object is deactivated only once the flag is set and the particle system is no
            // longer alive, which also stops this Update.
            if (waitForOrbGroundExplodeParticlestoFinish)
            {
                if (!bossOrb.groundExplodeParticleSystem.IsAlive())
                {
                    gameObject.SetActive(false);
                }
            }
        }
        else
        {
            // Moves toward 1 while cloaked and toward 0 otherwise at one unit per second, clamped
            // to 0..1: cloaked for 0.5 s from 0 gives 0.5, and it stays at 1 from 1 s on.
            _cloakTransitionTimer = Mathf.Clamp01(_cloakTransitionTimer += Time.deltaTime * (_isCloaked ? 1.0f : -1.0f));
            cloakifyNew.cloakify = cloakifyAmountCurve.Evaluate(_cloakTransitionTimer);
            cloakifyNew.amplitude = cloakifyAmplitudeCurve.Evaluate(_cloakTransitionTimer);
        }

        // Walks backwards so removing an entry does not shift the ones still to be visited. An
        // event that fires during Update stays in the list until the next frame, when its
        // hasHappened flag removes it.
        for (var i = _stateEvents.Count - 1; i >= 0; i--)
        {
            var stateEvent = _stateEvents[i];
            if (stateEvent.hasHappened)
            {
                _stateEvents.Remove(stateEvent);
            }
            else
            {
                stateEvent.Update(Time.deltaTime);
            }
        }

        // The orb is updated from here, so it stops updating whenever this component is disabled
        // or the object is deactivated.
        bossOrb.OnUpdate();
    }

    /// <summary>
    /// Chooses a watered or vulnerable cross-fade from the two flags, using the Dormant family
    /// while _isDormant is set and the Vulnerable01 family otherwise. Watered plus able to attack
    /// opens; watered alone holds the watered pose; not watered returns to the base pose, or plays
    /// the close animation if the open vulnerable pose is current on layer 0.
    /// </summary>
    public void EvaluateWateredState(bool canAttack, bool isBeingWatered)
    {
        var evaluatedState = 0;

        if (isBeingWatered) evaluatedState++;
        if (canAttack) evaluatedState++;

        // Only the count of true flags is compared with the previous call; when the count is
        // unchanged the call returns without touching the animator.
        if (evaluatedState == _prevWateredState) return;

        if (_isDormant)
        {
            if (isBeingWatered)
            {
                if (canAttack)
                {
                    animator.CrossFadeInFixedTime("Dormant_To_DormantVulnerable", 0.1f);
                }
                else
                {
                    animator.CrossFadeInFixedTime("DormantWatered", 0.1f);
                }
            }
            else
            {
                // If currently in the "DormantVulnerable" state, then we should play the "DormantVulnerable_To_Dormant" animation
                if (animator.GetCurrentAnimatorStateInfo(0).IsName("DormantVulnerable"))
                {
                    animator.CrossFadeInFixedTime("DormantVulnerable_To_Dormant", 0.1f);
                }
                else
                {
                    animator.CrossFadeInFixedTime("Dormant", 0.5f);
                }
            }
        }
        else
        {
            if (isBeingWatered)
            {
                if (canAttack)
                {
                    animator.CrossFadeInFixedTime("Vulnerable01_Open", 0.1f);
                }
                else
                {
                    animator.CrossFadeInFixedTime("Vulnerable01_Watered", 0.75f);
                }
            }
            else
            {
                // If currenlty in the "Vulnerable01_Vulnerable" state, then we should play the "Vulnerable01_Close" animation
                if (animator.GetCurrentAnimatorStateInfo(0).IsName("Vulnerable01_Vulnerable"))
                {
                    animator.CrossFadeInFixedTime("Vulnerable01_Close", 0.1f);
                }
                else
                {
                    animator.CrossFadeInFixedTime("Vulnerable01", 0.5f);
                }
            }
        }

        _prevWateredState = evaluatedState;
    }

    /// <summary>
    /// Setting 0 means a later call with neither flag set returns early, while any call with a flag
    /// set still cross-fades.
    /// </summary>
    public void ResetWateredState()
    {
        _prevWateredState = 0;
    }

    public void PlayIdle()
    {
        animator.Play(STATE_IDLE_ID);
        _onEnableFunction = PlayIdle;
    }

    public void PlayDormant()
    {
        animator.Play(STATE_DORMANT_ID);
        _onEnableFunction = PlayDormant;

        _isDormant = true;

        // Frame 0 makes the cage show on the next Update pass instead of waiting on the animation.
        _stateEvents.Add(new StateEventCallFunction(0, CageShow));
    }

    public void PlayAwaken()
    {
        _isDormant = false;
        animator.Play(STATE_AWAKEN_ID);

        // Three shakes and a splash at frames 0, 145 and 210 match the awaken animation; the cage
        // hides at frame 20.
        _stateEvents.Add(new StateEventShake(0, shake_Awaken01));
        _stateEvents.Add(new StateEventShake(145, shake_Awaken02));
        _stateEvents.Add(new StateEventShake(210, shake_Awaken03));

        dripParticles.Play();
        damageParticles.Play();

        _stateEvents.Add(new StateEventCallFunction(20, CageHide));

        _stateEvents.Add(new StateEventMakeWaterSplash(145, this));
    }

    public void PlayDashPrepare()
    {
        Audio.Play(bossCloak.audChargePre, bossCloak);

        animator.CrossFadeInFixedTime(STATE_DASHPREPARE_ID, 0.1f);
    }

    public void PlayDash()
    {
        Audio.Play(bossCloak.audCharge, bossCloak);

        animator.CrossFadeInFixedTime(STATE_DASH_ID, 0.07f);

        _stateEvents.Add(new StateEventShake(0, shake_Dash));
    }

    /// <summary>
    /// Clears every pending event first, so shakes, pod launches and collider re-enables queued by
    /// an earlier animation are dropped. The grab variant depends on whether layer 0 is currently
    /// in the Shuriken state.
    /// </summary>
    public void PlayGrab()
    {
        _stateEvents.Clear();

        if (animator.GetCurrentAnimatorStateInfo(0).shortNameHash == STATE_SHURIKEN_ID)
        {
            animator.CrossFadeInFixedTime(STATE_SHURIKENGRAB_ID, 0.05f);
        }
        else
        {
            animator.CrossFadeInFixedTime(STATE_DASHGRAB_ID, 0.05f);
        }

        _stateEvents.Add(new StateEventShake(0, shake_GrabPlayer));
    }

    public void PlayDashStrafeLeft()
    {
        Audio.Play(bossCloak.audSideDash, bossCloak);

        animator.Play(STATE_DASHSTRAFE_L_ID);
    }

    public void PlayDashStrafeRight()
    {
        Audio.Play(bossCloak.audSideDash, bossCloak);

        animator.Play(STATE_DASHSTRAFE_R_ID);
    }

    public void PlayVortex()
    {
        animator.Play(STATE_VORTEX_ID);
    }

    public void PlayShuriken()
    {
        animator.Play(STATE_TOSHURIKEN_ID);
    }

    public void PlayVulnerable01()
    {
        Audio.Play(bossCloak.audGridRetract, bossCloak);

        animator.CrossFadeInFixedTime(STATE_VULNERABLE01_ID, 0.1f);

        // The landing shake waits until frame 120, while the cage shows at once.
        _stateEvents.Add(new StateEventShake(120, shake_Vulnerable01Land));
        _stateEvents.Add(new StateEventCallFunction(0, CageShow));
    }

    public void PlayVulnerableExit01()
    {
        animator.CrossFadeInFixedTime(STATE_VULNERABLEEXIT01_ID, 0.15f);
        _stateEvents.Add(new StateEventCallFunction(70, CageHide));
    }

    /// <summary>
    /// Leaving the three-pod launch is the same as a normal dive, splash and drip stop included.
    /// </summary>
    public void PlayLaunchPodsExit03()
    {
        PlayDive();
    }

    public void PlayDamaged01()
    {
        animator.Play(STATE_DAMAGED01_ID);

        _stateEvents.Add(new StateEventShake(0, shake_Damaged01));

        // Collision is turned off on all three tentacles at frame 0 and back on at frame 260, with
        // a splash at frame 243 between them.
        _stateEvents.Add(new StateEventSetTentacleColliderState(0, dynTentacleTop, false));
        _stateEvents.Add(new StateEventSetTentacleColliderState(0, dynTentacleLeft, false));
        _stateEvents.Add(new StateEventSetTentacleColliderState(0, dynTentacleRight, false));
        _stateEvents.Add(new StateEventSetTentacleColliderState(260, dynTentacleTop, true));
        _stateEvents.Add(new StateEventSetTentacleColliderState(260, dynTentacleLeft, true));
        _stateEvents.Add(new StateEventSetTentacleColliderState(260, dynTentacleRight, true));

        _stateEvents.Add(new StateEventCallFunction(0, CageHide));
        _stateEvents.Add(new StateEventMakeWaterSplash(243, this));

        damageParticles.Play();
    }

    public void PlayLaunchPods01()
    {
        animator.Play(STATE_LAUNCHPODS01_ID);

        // Pods 0, 1 and 2 go out five frames apart; gameplay gets each index through onLaunchPod.
        _stateEvents.Add(new StateEventLaunchPod(40, 0, this));
        _stateEvents.Add(new StateEventLaunchPod(45, 1, this));
        _stateEvents.Add(new StateEventLaunchPod(50, 2, this));
        _stateEvents.Add(new StateEventShake(310, shake_Vulnerable01Land));
        _stateEvents.Add(new StateEventCallFunction(310, CageShow));
        _stateEvents.Add(new StateEventMakeWaterSplash(13, this));
    }

    public void PlayLaunchPodsWithDive()
    {
        animator.Play(STATE_LAUNCHPODSWITHDIVE_ID);

        // Uses pod indices 3 to 5, unlike PlayLaunchPods01, and splashes twice, at frames 10 and
        // 130.
        _stateEvents.Add(new StateEventLaunchPod(40, 3, this));
        _stateEvents.Add(new StateEventLaunchPod(45, 4, this));
        _stateEvents.Add(new StateEventLaunchPod(50, 5, this));
        _stateEvents.Add(new StateEventMakeWaterSplash(10, this));
        _stateEvents.Add(new StateEventMakeWaterSplash(130, this));
    }

    public void PlayLaunchPods03()
    {
        animator.Play(STATE_LAUNCHPODS03_ID);

        // Five pods, indices 0 to 4, ten frames apart; tentacle collision comes back at frame 200,
        // the same frame as the last pod.
        _stateEvents.Add(new StateEventLaunchPod(160, 0, this));
        _stateEvents.Add(new StateEventLaunchPod(170, 1, this));
        _stateEvents.Add(new StateEventLaunchPod(180, 2, this));
        _stateEvents.Add(new StateEventLaunchPod(190, 3, this));
        _stateEvents.Add(new StateEventLaunchPod(200, 4, this));

        _stateEvents.Add(new StateEventSetTentacleColliderState(0, dynTentacleTop, false));
        _stateEvents.Add(new StateEventSetTentacleColliderState(0, dynTentacleLeft, false));
        _stateEvents.Add(new StateEventSetTentacleColliderState(0, dynTentacleRight, false));
        _stateEvents.Add(new StateEventSetTentacleColliderState(200, dynTentacleTop, true));
        _stateEvents.Add(new StateEventSetTentacleColliderState(200, dynTentacleLeft, true));
        _stateEvents.Add(new StateEventSetTentacleColliderState(200, dynTentacleRight, true));

        _stateEvents.Add(new StateEventMakeWaterSplash(13, this));

    }

    public void PlayDive()
    {
        animator.CrossFadeInFixedTime(STATE_DIVE_ID, 0.2f);
        _stateEvents.Add(new StateEventMakeWaterSplash(40, this));


        // Drips stop as the boss goes under; PlayAscend and PlayAwaken start them again.
        dripParticles.Stop();

    }

    public void ResetToSubmerged()
    {
        // Starts Dive on layer 0 already 1 second in, and queues no splash event, so the boss
        // resets under water without the entry splash.
        animator.CrossFadeInFixedTime(STATE_DIVE_ID, 0.2f, 0, 1f);
        dripParticles.Stop();
    }

    public void PlayAscend()
    {
        Audio.Play(bossCloak.audPlungeAscent, bossCloak);

        animator.Play(STATE_ASCEND_ID);
        _stateEvents.Add(new StateEventMakeWaterSplash(10, this));

        dripParticles.Play();
    }

    public void PlayPhase2Intro()
    {
        animator.Play(STATE_PHASE2INTRO_ID);
    }

    public void PlayDeath()
    {
        // The timer is reset before _isDying is set, so the death curves start from 0 on the next
        // Update.
        _deathTimer = 0;
        animator.Play(STATE_DEATH_ID);

        _stateEvents.Add(new StateEventSetTentacleColliderState(0, dynTentacleTop, false));
        _stateEvents.Add(new StateEventSetTentacleColliderState(0, dynTentacleLeft, false));
        _stateEvents.Add(new StateEventSetTentacleColliderState(0, dynTentacleRight, false));


        _stateEvents.Add(new StateEventShake(0, shake_Damaged01));

        // At frame 345 the orb bursts and loops its particles and switches to a brighter billboard
        // flare.
        _stateEvents.Add(new StateEventCallFunction(345, delegate
        {
            bossOrb.burstParticleSystem.Play(true);
            bossOrb.loopParticleSystem.Play(true);
            bossOrb.SetFlareColor(Color.white * 1.5f);
            bossOrb.flareIsBillboard = true;
        }));

        // At frame 610 the orb smashes: camera shake, ground explosion, orb hidden, and the wait
        // for the explosion to end begins.
        _stateEvents.Add(new StateEventCallFunction(610, delegate
        {
            CameraShakeManager.Shake(shake_DeathOrbSmash);
            bossOrb.groundExplodeParticleSystem.Play(true);
            bossOrb.HideOrb(true);

            waitForOrbGroundExplodeParticlestoFinish = true;
        }));

        _stateEvents.Add(new StateEventCallFunction(0, CageHide));

        _isDying = true;

        damageParticles.Play();
        deathParticles.Play();
    }

    public void PlayAncestorRoomDormant()
    {
        animator.Play(STATE_ANCESTORROOMDORMANT_ID);

        _stateEvents.Add(new StateEventCallFunction(0, CageHide));
    }

    public void PlayAncestorRoomAwaken()
    {
        animator.Play(STATE_ANCESTORROOMAWAKEN_ID);

        _stateEvents.Add(new StateEventCallFunction(0, CageHide));
    }

    /// <summary>
    /// Resets the opposite trigger so a pending DeCloak cannot fire after Cloak. The transition
    /// timer restarts from 0.
    /// </summary>
    public void Cloak()
    {
        dripParticles.Stop();
        animator.SetTrigger("Cloak");
        animator.ResetTrigger("DeCloak");
        _cloakTransitionTimer = 0;
        _isCloaked = true;
    }

    /// <summary>
    /// Unlike Cloak, the timer is not reset, so uncloaking ramps down from wherever the cloak
    /// transition got to.
    /// </summary>
    public void DeCloak()
    {
        animator.ResetTrigger("Cloak");
        animator.SetTrigger("DeCloak");
        _isCloaked = false;
    }

    /// <summary>
    /// Tells gameplay to launch one pod, by index, when its frame is reached.
    /// </summary>
    private class StateEventLaunchPod : StateEventBase
    {
        private readonly int _podIndex;
        private CloakBossAnimInterface _cloakBossAnimInterface;

        public StateEventLaunchPod(int frameTime, int podIndex, CloakBossAnimInterface cloakBossAnimInterface)
        {
            _podIndex = podIndex;
            _cloakBossAnimInterface = cloakBossAnimInterface;
            
            this.frame = frameTime;
            this.hasHappened = false;
        }

        public override void InvokeEvent()
        {
            _cloakBossAnimInterface.onLaunchPod?.Invoke(_podIndex);

            base.InvokeEvent();
        }
    }

    /// <summary>
    /// Switches collision on one FTail tentacle on or off when its frame is reached, keeping the
    /// tentacles from colliding during damage, pod and death animations.
    /// </summary>
    private class StateEventSetTentacleColliderState : StateEventBase
    {
        private readonly int _tentacleIndex;
        private readonly bool _state;
        
        private FTail_AnimatorBlending _fTail;

        public StateEventSetTentacleColliderState(int frameTime, FTail_AnimatorBlending fTail, bool state)
        {
            _state = state;
            
            this.frame = frameTime;
            this._fTail = fTail;
            this.hasHappened = false;
        }

        public override void InvokeEvent()
        {
            _fTail.UseCollision = _state;
            
            base.InvokeEvent();
        }
    }

    /// <summary>
    /// Raises onWaterSplash when its frame is reached; the interface itself spawns nothing.
    /// </summary>
    private class StateEventMakeWaterSplash : StateEventBase
    {
        private readonly int _podIndex;
        private CloakBossAnimInterface _cloakBossAnimInterface;

        public StateEventMakeWaterSplash(int frameTime, CloakBossAnimInterface cloakBossAnimInterface)
        {
            this.frame = frameTime;
            this.hasHappened = false;
            this._cloakBossAnimInterface = cloakBossAnimInterface;
        }

        public override void InvokeEvent()
        {
            _cloakBossAnimInterface.onWaterSplash?.Invoke();
            
            base.InvokeEvent();
        }
    }
}
