/*
 * Drives the player character's Animator from gameplay calls and from per-frame state. The public
 * Play and Set methods crossfade into named states, and most pick an orb-carrying variant when the
 * player holds an orb. Update feeds continuous parameters such as speed, slope, run scale, the orb
 * arm layer and deep water. Delayed or timed changes, like restoring the wings or fading the super
 * jump trails, are carried by a StateEventManager and a list of LerpWeight values, which Update
 * ticks first. Update also picks a look-at target and moves a dummy toward it; LateUpdate then
 * overrides the animated head rotation, sets the wings override layer weight, toggles the trail
 * renderers and snaps the model onto the ground below. Start must run before Update and
 * LateUpdate, because it builds the lists, buffers and weights they use.
 */
using AnimUtils;
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerAnimation : MonoBehaviour
{
    /// <summary>
    /// Head pitch in degrees that LateUpdate subtracts from the animated head pitch before
    /// evaluating the pitch bleed curve, so a head resting at this pitch counts as zero bleed.
    /// </summary>
    public float lookAtNeutralPitch = 5f;

    /// <summary>
    /// Hashes are computed once per instance so the per-frame SetFloat and CrossFade calls skip
    /// string hashing; each name must match a parameter or state name in the Animator controller.
    /// </summary>
    int _animID_idle                        = Animator.StringToHash("Idle");
    int _animID_idleBoss                    = Animator.StringToHash("IdleBoss");
    int _animID_speedHash                   = Animator.StringToHash("_speed");
    int _animID_slopeHash                   = Animator.StringToHash("_slope");
    int _animID_runSpeedScale               = Animator.StringToHash("_runSpeedScale");
    int _animID_runVsWalkScale              = Animator.StringToHash("_runVsWalkScale");
    int _animID_chargeFrac                  = Animator.StringToHash("_chargeFrac");
    int _animID_chargeSpeedMultiplier       = Animator.StringToHash("_chargeSpeedMultiplier");
    int _animID_isCharging                  = Animator.StringToHash("_isCharging");
    int _animID_cancelCutscene              = Animator.StringToHash("_cancelCutscene");
    int _animID_cutSceneStandingOnBugBlendFrac  = Animator.StringToHash("_cutSceneStandingOnBugBlendFrac");
    int _animID_Land                        = Animator.StringToHash("_land");
    int _animID_cloakLiftLand               = Animator.StringToHash("_cloakLiftLand");
    /// <summary>
    /// Despite the field name, this hashes the "_cloakLiftSmall" parameter; SetCloakLift writes the
    /// normalized lift height into it.
    /// </summary>
    int _animID_cloakLiftHeight             = Animator.StringToHash("_cloakLiftSmall");
    int _animID_stompHover                  = Animator.StringToHash("StompHover");
    int _animID_stompHoverCloseToOrb        = Animator.StringToHash("StompHoverCloseToOrb");
    int _animID_closeToOrb                  = Animator.StringToHash("CloseToOrb");
    int _animID_orbLayerFrac                = Animator.StringToHash("_orbLayerFrac");
    int _animID_chainedFrac                 = Animator.StringToHash("_chainedFrac");
    int _animID_jetPackIdle                 = Animator.StringToHash("JetPackIdle");
    int _animID_jetPackAttack               = Animator.StringToHash("JetPackAttack");
    int _animID_jetPackAttackCharge         = Animator.StringToHash("JetPackAttackCharge");
    int _animID_jetPackLand                 = Animator.StringToHash("JetPackLand");
    int _animID_jetPackBlendRight           = Animator.StringToHash("_jetPack_Right");
    int _animID_jetPackBlendForward         = Animator.StringToHash("_jetPack_Forward");
    int _animID_jetPackBlendHit             = Animator.StringToHash("_jetPack_Hit");
    int _animID_deepWaterBlend              = Animator.StringToHash("_deepWater");
    int _animID_warpOutIntro                = Animator.StringToHash("WarpOutIntro");

    /// <summary>
    /// Random source used only by Shuffle; the idle wait times come from UnityEngine.Random
    /// instead.
    /// </summary>
    System.Random systemRandom = new System.Random();

    [SerializeField]
    Player _player = null;
    public Transform[] attachPoints;
    public Transform playerAnimateAttachToOrbPos;

    public Transform pelvisTransform;
    /// <summary>
    /// LateUpdate reads this bone's animated rotation and then overwrites it; Update places the
    /// look-at dummy starting from its position and forward.
    /// </summary>
    public Transform headTransform;

    [SerializeField]
    Animator _animator = null;

    /// <summary>
    /// Start moves this dummy under the player's parent; from then on Update sets its world
    /// position, lerping it toward the chosen look-at point.
    /// </summary>
    [SerializeField]
    GameObject _lookAtDummy = null;

    [HideInInspector]
    [SerializeField]
    AnimationCurve _lookAtLerpCurve;

    [HideInInspector]
    [SerializeField]
    AnimationCurve _lookAngleMax;

    /// <summary>
    /// Maps the absolute animated head yaw, in degrees from body forward, to extra yaw added on top
    /// of the look-at yaw; LateUpdate reapplies the original sign.
    /// </summary>
    public AnimationCurve lookAtAnimationYawBleed;

    /// <summary>
    /// Maps the absolute animated head pitch, measured from lookAtNeutralPitch, to extra pitch,
    /// with the sign reapplied the same way as for yaw.
    /// </summary>
    public AnimationCurve lookAtAnimationPitchBleed;

    /// <summary>
    /// LateUpdate checks element 0 to decide whether to toggle all trails, so this list must hold
    /// at least one renderer.
    /// </summary>
    public List<TrailRenderer> superJumpTrails;
    /// <summary>
    /// A single property block, reused for every trail each frame.
    /// </summary>
    MaterialPropertyBlock _superJumpTrailsPropertyBlock;

    /// <summary>
    /// Hashes of IdleVariation0 and IdleVariation1, shuffled in place once per cycle; an index of
    /// -1 means no cycle has started yet.
    /// </summary>
    List<int> _animID_IdleVariations;
    int _idleVariationIndex = -1;
    /// <summary>
    /// Range in seconds for the random wait before an idle variation plays: x is the minimum, y the
    /// maximum.
    /// </summary>
    Vector2 _randomIdleWaitTimeRange = new Vector2(6f, 12f);
    float _randomIdleTimer;
    float _randomIdleWaitTime;

    /// <summary>
    /// Queue of delayed events, ticked with Time.deltaTime at the start of each Update.
    /// </summary>
    StateEventManager _stateEventManager;
    int _wingsOverrideLayerIndex;
    public int wingOverrideLayerIndex => _wingsOverrideLayerIndex;

    float _playerSpeed;
    float _groundangle;
    float _deepWaterValue;
    bool _playerHasOrbPrevFrame;
    /// <summary>
    /// Squared distance, compared against 3.25 and 5 in Update; the large start value keeps
    /// _closeToOrb false until SetDistToOrbSqr reports a real distance.
    /// </summary>
    float _distToOrbSqr = 1000f;

    /// <summary>
    /// Short-name hashes, compared against AnimatorStateInfo.shortNameHash and also used as
    /// crossfade targets.
    /// </summary>
    static class States
    {
        public static readonly int Idle = Animator.StringToHash("Idle");
        public static readonly int Idle_Orb = Animator.StringToHash("Idle_Orb");
        public static readonly int Run = Animator.StringToHash("Run");
        public static readonly int Run_Orb = Animator.StringToHash("Run_Orb");
        public static readonly int OrbShoot = Animator.StringToHash("OrbShoot");
        public static readonly int OrbShootCharge = Animator.StringToHash("OrbShootCharge");
        public static readonly int OrbShootChargeLoop = Animator.StringToHash("OrbShootChargeLoop");
    }

    /// <summary>
    /// Full-path hashes of the form "BulletLift.Takeoff", which Play and CrossFadeInFixedTime
    /// accept in place of short names.
    /// </summary>
    public static class BulletLiftAnim
    {
        public static readonly int Takeoff = Animator.StringToHash($"BulletLift.{nameof(Takeoff)}");
        public static readonly int FlyIn = Animator.StringToHash($"BulletLift.{nameof(FlyIn)}");
        public static readonly int Fly = Animator.StringToHash($"BulletLift.{nameof(Fly)}");
        public static readonly int Rise = Animator.StringToHash($"BulletLift.{nameof(Rise)}");
        public static readonly int OrbShootBulletLift = Animator.StringToHash($"BulletLift.{nameof(OrbShootBulletLift)}");
    }

    /// <summary>
    /// While true, Update does not crossfade into OrbGrab or OrbRelease when the carried orb
    /// changes. Lifts, boss moves, jet pack attacks, the crane and cutscenes set it. It is cleared
    /// by their matching end calls, by queued events, or by Update once _playerSpeed exceeds 0.1.
    /// </summary>
    bool _skipOrbGrabAndRelease = false;

    int _animID_newOrbWarpFast = Animator.StringToHash("NewOrbWarpFast");
    int _animID_newOrbWarp = Animator.StringToHash("NewOrbWarp");
    int _animID_newOrbWarpFast_Orb = Animator.StringToHash("NewOrbWarpFast_Orb");
    int _animID_newOrbWarp_Orb = Animator.StringToHash("NewOrbWarp_Orb");

    void Awake()
    {
        // Created in Awake rather than Start so that AddLookAt calls arriving after this Awake
        // already find a list.
        _lookAts = new List<LookAt>();
        
        // Ordering of Awake steps: the list is created before the scene-loading call, so it exists
        // regardless of what that call does.
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    void Start()
    {
        // Fixed buffer for the ground raycast in LateUpdate; RaycastNonAlloc drops any hits beyond
        // 40.
        hits = new RaycastHit[40];
        // The controller must have a layer named WingsOverride; EvaluateWingsOverrideState and
        // LateUpdate both address it by this index.
        _wingsOverrideLayerIndex = _animator.GetLayerIndex("WingsOverride");
        _animID_IdleVariations = new List<int>();

        // Builds IdleVariation0 and IdleVariation1; the loop count must match the number of such
        // states in the controller.
        for (var i = 0; i < 2; i++)
        {
            _animID_IdleVariations.Add(Animator.StringToHash("IdleVariation" + i));
        }
        // First wait before an idle variation, between 6 and 12 seconds.
        _randomIdleWaitTime = UnityEngine.Random.Range(_randomIdleWaitTimeRange.x, _randomIdleWaitTimeRange.y);

        _lookAtDummy.transform.parent = _player.transform.parent;
        _lookAtEnabled = true;
        _dronesCanBeAttached = true;

        _stateEventManager = new StateEventManager();
        // Keeps the current state and parameters when the object is disabled, so re-enabling
        // resumes where it left off instead of resetting to defaults.
        _animator.keepAnimatorStateOnDisable = true;

        _superJumpTrailsPropertyBlock = new MaterialPropertyBlock();

        // The wings weight starts at 1 and the trail weight at 0. Update ticks both. LateUpdate
        // multiplies the wings value into the override layer weight and uses the trail value to
        // tint and toggle the trails.
        _lerpWeights = new List<LerpWeight>();
        _lerpWeight_wings = new LerpWeight(1f);
        _lerpWeight_wingTrails = new LerpWeight(0f);

        _lerpWeights.Add(_lerpWeight_wings);
        _lerpWeights.Add(_lerpWeight_wingTrails);
    }

    public void SetPlayerSpeed(float speed)
    {
        _playerSpeed = speed;
    }

    /// <summary>
    /// An angle that exactly mirrors the stored one and is larger than 1 degree in size is treated
    /// as a ground flip, and the smoothed angle is pulled toward zero instead of sweeping across.
    /// Example: stored 30 and new -30, so a currentGroundAngle of 30 becomes 7.5, and Update then
    /// moves it from 7.5 toward -30 rather than from 30.
    /// </summary>
    public void SetGroundAngle(float angle)
    {
        // When virtually flipping ground state e.g. underside walking due to warping, need to snap to new slope value to avoid exaggerated animations
        if (angle == -_groundangle && Mathf.Abs(angle) > 1f) // edge case where it might be actually be sloped, so don't set the angle to (almost) 0
        {
            _groundangle = angle;
            currentGroundAngle *= 0.25f;
        }
        else
        {
            _groundangle = angle;
        }
    }
    
    /// <summary>
    /// Chooses one of four warp-in states by fast and orb, and plays it on layer 0 at once with no
    /// blend.
    /// </summary>
    public void PlayWarpIn(bool fast)
    {
        int warpInState;

        if (Globals.player.GetCarriedOrb() == null)
        {
            warpInState = fast ? _animID_newOrbWarpFast : _animID_newOrbWarp;
        }
        else
        {
            warpInState = fast ? _animID_newOrbWarpFast_Orb : _animID_newOrbWarp_Orb;
        }

        _animator.Play(warpInState, 0);

        //force hide the wings 
        _lerpWeight_wings.Start(0f, 0.0f);
        // Queues a delayed event on the wings weight; its last argument, 0, matches the id that
        // SetWarpOutTrigger and SetStopWarpCharge pass to Cancel.
        _stateEventManager.Add(new StateEventLerpWeight(60, 1f, 1f, _lerpWeight_wings, 0), false);
    }

    public void PlayWarpOutIntro()
    {
        _animator.CrossFadeInFixedTime(_animID_warpOutIntro, 0.15f);
    }

    public bool IsPlayingWarpOutIntro()
    {
        return _animator.IsPlayingOrTransitioningToState(_animID_warpOutIntro);
    }

    /// <summary>
    /// Only clears the charging flag and the Animator bool; it starts no state.
    /// </summary>
    public void SetWarpTrigger()
    {
        _isCharging = false;
        _animator.SetBool(_animID_isCharging, false);
    }

    /// <summary>
    /// Starts the normal warp out animation, same as called from warp proper.
    /// </summary>
    public void SetWarpOutTrigger()
    {
        if (_player.GetCarriedOrb() == null)
        {
            _animator.CrossFadeInFixedTime("WarpOut", 0.15f);
        }
        else
        {
            _animator.CrossFadeInFixedTime("WarpOut_Orb", 0.15f);
        }

        _stateEventManager.Cancel(0); // cancel any pending state events from stop warp charge
        // Starts the wings weight back toward 1, which raises the wings override layer in
        // LateUpdate.
        _lerpWeight_wings.Start(1f, 0.5f);
        _animator.SetBool("_boss", false); // disable boss loop anim
    }

    public void PlayPlayerThrownByBoss()
    {
        _animator.CrossFadeInFixedTime("ThrownByBoss", 0.15f);
        _animator.SetBool("_boss", false); // disable boss loop anim
        
        _skipOrbGrabAndRelease = true;
        // Queues a callback that clears the skip flag after 30 on the StateEventManager's clock,
        // so the orb is not animated as grabbed or released while the throw plays.
        _stateEventManager.Add(new StateEventCallFunction(30, () => _skipOrbGrabAndRelease = false), false);
    }

    public void SetDistToOrbSqr(float dist)
    {
        _distToOrbSqr = dist;
    }
    
    public void SetCutSceneStandOnBug()
    {
        _animator.CrossFadeInFixedTime("CutsceneStandingOnBug", 0.25f);
    }

    public void SetCutSceneStandOnBug_Frac(float angleFrac)
    {
        _animator.SetFloat(_animID_cutSceneStandingOnBugBlendFrac, angleFrac);
    }

    public void SetCutScenePullCrane_Begin()
    {
        _animator.CrossFadeInFixedTime("CutsceneCraneLiftBegin", 0.25f);
        // Skipping stays on until SetCutScenePullCrane_Land, unless the player moves faster than
        // 0.1 first.
        _skipOrbGrabAndRelease = true;
    }

    public void SetCutScenePullCrane_Release()
    {
        _animator.CrossFadeInFixedTime("CutsceneCraneLiftRelease", 0.25f);
    }

    public void SetCutScenePullCrane_Land()
    {
        // Play switches immediately with no crossfade, and clears the skip flag set by the crane
        // begin.
        _animator.Play("CutsceneCraneLiftLand");
        _skipOrbGrabAndRelease = false;
    }

    public void SetCutsceneAmberExplode()
    {
        _animator.CrossFadeInFixedTime("CutsceneAmberExplode", 0.025f);
    }

    public void SetCutsceneAmberExplodeWithOrb()
    {
        _animator.CrossFadeInFixedTime("CutsceneAmberExplodeWithOrb", 0.025f);
    }
    
    public void SetCutSceneCaughtInTransversium()
    {
        _animator.CrossFadeInFixedTime("CutsceneCaugthInTransversium", 0.05f);
    }
    
    public void PlayBulletBossDash()
    {
        _animator.CrossFadeInFixedTime("BulletBossDash", 0.05f);
    }

    public void PlayBulletBossDashCharge()
    {
        _animator.CrossFadeInFixedTime("BulletBossDashCharge", 0.05f);
    }
    
    public void PlayBulletBossDashFall()
    {
        _animator.CrossFadeInFixedTime("Fall_Orb", 0.2f);
    }

    public void PlayBulletBossDashCaught()
    {
        _animator.CrossFadeInFixedTime("BulletBossDashCaught", 0.05f);
    }

    public void PlayBulletBossDashCrash()
    {
        _animator.CrossFadeInFixedTime("BulletBossDashCrash", 0.05f);
    }

    public void PlayBulletBossDashArenaThrow()
    {
        _animator.CrossFadeInFixedTime("BulletBossDashArenaThrow", 0.1f);
    }

    /// <summary>
    /// Picks one of four states by small and orb, and sets the skip flag, which PlayLiftJumpLand
    /// clears.
    /// </summary>
    public void PlayLiftJump(bool small = false)
    {
        if (_player.GetCarriedOrb() == null)
        {
            _animator.CrossFadeInFixedTime(small ? "LiftJumpSmall" : "LiftJump", 0.05f);
        }
        else
        {
            _animator.CrossFadeInFixedTime(small ? "LiftJumpWithOrbSmall" : "LiftJumpWithOrb", 0.05f);
        }

        _skipOrbGrabAndRelease = true;
    }
    
    public void PlayLiftJumpLand(bool small = false)
    {
        if (_player.GetCarriedOrb() == null)
        {
            _animator.CrossFadeInFixedTime(small ? "LiftJumpSmall_Land" : "LiftJump_Land", 0.05f);
        }
        else
        {
            _animator.CrossFadeInFixedTime(small ? "LiftJumpWithOrbSmall_Land" : "LiftJumpWithOrb_Land", 0.05f);
        }

        // Small landings use the player's small-jump rumble asset; all others use the normal
        // jump-land rumble.
        if (small)
        {
            RumbleManager.Rumble(_player.rumbleSmallJumpLand, _player.gameObject);
        }
        else
        {
            RumbleManager.Rumble(_player.rumbleJumpLand, _player.gameObject);
        }

        _skipOrbGrabAndRelease = false;
    }
    
    public void PlayBulletBossLaunch(bool shortVersion)
    {
        _animator.CrossFadeInFixedTime(shortVersion ? "BulletBossLaunchChargeShort" : "BulletBossLaunchCharge", 0.1f);
        _skipOrbGrabAndRelease = true;
    }
    
    public void PlayGrabbedByBoss()
    {
        _animator.Play("GrabbedByBoss");
        _skipOrbGrabAndRelease = true;
    }
    
    /// <summary>
    /// Starts no state. Skipping stays on now and a queued reset clears it after 10, so the orb
    /// change at release is not animated.
    /// </summary>
    public void PlayReleasedByBoss()
    {
        _stateEventManager.Add(new StateEventCallFunction(10, ResetSkipOrbGrabAndRelease), false);
        
        _skipOrbGrabAndRelease = true;
    }

    /// <summary>
    /// A zero or negative duration switches instantly through Play; FlyIn and Fly always crossfade,
    /// even with a zero duration.
    /// </summary>
    public void PlayBulletLiftTakeoff(float transitionDuration = 0.1f)
    {
        if (transitionDuration > 0f)
        {
            _animator.CrossFadeInFixedTime(BulletLiftAnim.Takeoff, transitionDuration);
        }
        else
        {
            _animator.Play(BulletLiftAnim.Takeoff);
        }
    }

    public void PlayBulletLiftFlyIn(float transitionDuration = 0.1f)
    {
        _animator.CrossFadeInFixedTime(BulletLiftAnim.FlyIn, transitionDuration);
    }

    public void PlayBulletLiftFly(float transitionDuration = 0.1f)
    {
        _animator.CrossFadeInFixedTime(BulletLiftAnim.Fly, transitionDuration);
    }

    public void PlayBulletLiftRise(float transitionDuration = 0.1f)
    {
        if (transitionDuration > 0f)
        {
            _animator.CrossFadeInFixedTime(BulletLiftAnim.Rise, transitionDuration);
        }
        else
        {
            _animator.Play(BulletLiftAnim.Rise);
        }
    }

    public void PlaySuperJumpCharge()
    {
        // The _WithOrb variants are chosen by IsOrbFullyCarried, not GetCarriedOrb. Charging is
        // also flagged, which stops the close-to-orb wings state in Update.
        _animator.CrossFadeInFixedTime(Globals.player.IsOrbFullyCarried() ? "SuperJumpCharge_WithOrb" : "SuperJumpCharge", 0.25f);
        _animator.SetBool(_animID_isCharging, true);
        _isCharging = true;
    }

    public void PlaySuperJumpFly()
    {
        _animator.CrossFadeInFixedTime(Globals.player.IsOrbFullyCarried() ? "TransitionSuperJumpFly_WithOrb" : "TransitionSuperJumpFly", 0.15f);
    }

    public void PlaySuperJumpBoost(float trailOpacityMultiplier = -1f)
    {
        _animator.CrossFadeInFixedTime(Globals.player.IsOrbFullyCarried() ? "SuperJumpBoost_WithOrb" : "SuperJumpBoost", 0.05f);
        
        // -1 is the sentinel for leaving the trail weight untouched; any other value starts the
        // trail weight toward that value.
        if (trailOpacityMultiplier != -1f)
        {
            _lerpWeight_wingTrails.Start(trailOpacityMultiplier, 0f);
        }
    }

    public void PlaySuperJumpFall()
    {
        _animator.CrossFadeInFixedTime(Globals.player.IsOrbFullyCarried() ? "SuperJumpFall_WithOrb" : "SuperJumpFall", 0.05f);
        // Queues a trail weight event delayed by 45, after which the trails can fade; LateUpdate
        // disables them once the weight reaches 0.
        _stateEventManager.Add(new StateEventLerpWeight(45, 2f, 0f,_lerpWeight_wingTrails), false);
    }

    static readonly int ChargeDeviceUnlock = Animator.StringToHash("ChargeDeviceUnlock");
    static readonly int ChargeDeviceUnlockWithOrb = Animator.StringToHash("ChargeDeviceUnlockWithOrb");
    
    public void PlaySuperJumpLand()
    {
        _animator.CrossFadeInFixedTime(Globals.player.IsOrbFullyCarried() ? "SuperJumpLand_WithOrb" : "SuperJumpLand", 0.05f);
        
        // Stops trail emission on landing; the renderers stay enabled until LateUpdate sees the
        // trail weight at 0.
        for (var i = 0; i < superJumpTrails.Count; i++)
        { 
            superJumpTrails[i].emitting = false;
        }
    }

    public void PlayChargeDeviceUnlock()
    {
        _animator.CrossFadeInFixedTime(Globals.player.IsOrbFullyCarried() ? ChargeDeviceUnlockWithOrb : ChargeDeviceUnlock, 0.05f);
    }

    void ResetSkipOrbGrabAndRelease()
    {
        _skipOrbGrabAndRelease = false;
    }

    public void SetCloakLift(bool up, float cloakLiftHeight, float cloakSpeedScale)
    {
        // Maps the lift height linearly onto 0..1 between 5 and 20, clamped at both ends. For
        // example, 12.5 gives 0.5, and anything at 20 or above gives 1.
        _cloakLiftHeightFrac = Mathf.InverseLerp(5, 20, cloakLiftHeight);
        _animator.SetFloat(_animID_cloakLiftHeight, _cloakLiftHeightFrac);
        // Triggers persist until consumed, so a land trigger left over from an earlier lift is
        // cleared here so it cannot end this lift early.
        _animator.ResetTrigger(_animID_cloakLiftLand);
        if (_player.GetCarriedOrb() == null)
        {
            if (up)
            {
                _animator.CrossFadeInFixedTime("CloakLiftUp", 0.05f);
            }
            else
            {
                _animator.CrossFadeInFixedTime("CloakLiftDown", 0.05f);
            }
        }
        else
        {
            if (up)
            {
                _animator.CrossFadeInFixedTime("CloakLiftUpWithOrb", 0.05f);
            }
            else
            {
                _animator.CrossFadeInFixedTime("CloakLiftDownWithOrb", 0.05f);
            }
        }

        // Heights above 40 add a tall rumble. Speed scales above 1.1 add the fast rumble; anything
        // else adds the slow rumble.
        if (cloakLiftHeight > 40)
        {
            RumbleManager.Rumble(_player.rumbleCloakLiftPlayerTall, gameObject);
        }

        if (cloakSpeedScale > 1.1f)
        {
            RumbleManager.Rumble(_player.rumbleCloakLiftPlayerFast, gameObject);
        }
        else
        {
            RumbleManager.Rumble(_player.rumbleCloakLiftPlayerSlow, gameObject);
        }

        // These drive the z-scale stretch in Update. The timer restarts here, and Update ends the
        // stretch once it reaches 2.
        _isCloakLiftMovingUp = up;
        _isCloakLiftMoving = true;
        _cloakLiftTimer = 0.0f;
    }

    public void SetCloakLiftLand()
    {
        _animator.SetTrigger(_animID_cloakLiftLand);
        // Setting the timer to 1 makes Update feed 1 into the scale curve once _cloakLiftFrac has
        // reached 1. That leaves one more second before the stretch ends at 2.
        _cloakLiftTimer = 1;
    }

    public void SetCloakLiftFrac(float value)
    {
        _cloakLiftFrac = value;
    }

    public void CancelCutScene()
    {
        _animator.SetTrigger(_animID_cancelCutscene);
    }

    public void PickUpIdle()
    {

    }

    public void PlayStopAnim()
    {
        if (_player.GetCarriedOrb() == null)
        {
            _animator.CrossFadeInFixedTime("Stop", 0.1f);
        }
        else
        {
            _animator.CrossFadeInFixedTime("Stop_Orb", 0.1f);
        }
    }

    public void SetChargeFrac(float f)
    {
        _animator.SetFloat(_animID_chargeFrac, f);
        // The clip speed follows the charge linearly from 0.75 to 1.5. For example, f = 0.5 gives
        // 1.125.
        _animator.SetFloat(_animID_chargeSpeedMultiplier, Mathf.Lerp(0.75f, 1.5f, f));
    }

    public void SetStartWarpCharge()
    {
        // The bool is set before the crossfade so the charge states' transitions read it as
        // charging; the wings weight is lowered so the wings hide during the charge.
        _animator.SetBool(_animID_isCharging, true);
        if (_player.GetCarriedOrb() == null)
        {
            _animator.CrossFadeInFixedTime("StartCharge", 0.1f);
        }
        else
        {
            _animator.CrossFadeInFixedTime("StartCharge_Orb", 0.1f);
        }
        _isCharging = true;
        _lerpWeight_wings.Start(0f, 0.125f);
    }

    public bool IsCharging()
    {
        return _isCharging;
    }

    public void SetStopWarpCharge()
    {
        // Calls Stun(0.3) on the player, clears charging, and drops queued events tagged 0 so a
        // pending wings restore does not fight the Start(1, 0.5) below.
        Globals.player.Stun(0.3f);
        _animator.SetBool(_animID_isCharging, false);
        _isCharging = false;
        _stateEventManager.Cancel(0); // cancel any pending state events from stop warp charge
        _lerpWeight_wings.Start(1f, 0.5f);
    }

    public void SetWarpInteruptTrigger()
    {

    }

    public enum StompType
    {
        standard,
        fast
    }

    /// <summary>
    /// Fixed values per stomp type: 0.888 total with the event at 0.4 for fast, and 1.11 with the
    /// event at 0.5 for standard. They are not read from the clips.
    /// </summary>
    public float GetStompTotalTime(StompType stompType)
    {
        if (stompType == StompType.fast)
        {
            return 0.888f;
        }

        return 1.11f;
    }

    public float GetStompEventTime(StompType stompType)
    {

        if (stompType == StompType.fast)
        {
            return 0.4f;
        }
        
        return 0.5f;
    }

    public void SetStompTrigger(StompType stompType)
    {
        int animID;

        if (Globals.player.GetCarriedOrb() == null)
        {
            // These hashes are computed on every call, unlike the cached fields above.
            animID = stompType == StompType.standard ? Animator.StringToHash("Stomp") : Animator.StringToHash("FastStomp");
        }
        else
        {
            animID = stompType == StompType.standard ? Animator.StringToHash("StompWithOrb") : Animator.StringToHash("FastStompWithOrb");
        }

        _animator.CrossFadeInFixedTime(animID, 0.1f);

        //force hide the wings 
        _lerpWeight_wings.Start(0f, 0.1f);
        // Same delayed wings restore as in PlayWarpIn, with the same id 0.
        _stateEventManager.Add(new StateEventLerpWeight(60, 1f, 1f, _lerpWeight_wings, 0), false);

        // Blocks the crossfade in SetDronesAttached until Update sees a stomp event active or
        // SetDronesDetached runs.
        _dronesCanBeAttached = false;
    }

    public void PlayOrbTeleport()
    {
        _animator.CrossFadeInFixedTime("OrbTeleport", 0.05f);
    }

    public bool isSunLiftBullet { get; set; }

    public void BulletOrbStartCharge()
    {
        //If this action wasn't triggered by FlyState adjust player animation
        if (isSunLiftBullet)
        {
            return;
        }

        //Skip if player is not holding a compass
        if (Globals.player.GetCarriedOrb() == null)
        {
            return;
        }

        // Short-name hash of the current state on layer 0; a blend from OrbShoot gets a slower 0.5
        // crossfade, any other state 0.1.
        var stateIndex = _animator.GetCurrentAnimatorStateInfo(0).shortNameHash;

        //Slow transition to OrbShootCharge state if already in OrbShoot state
        _animator.CrossFadeInFixedTime(PlayerAnimation.States.OrbShootCharge,
            stateIndex == PlayerAnimation.States.OrbShoot ? 0.5f : 0.1f);
    }

    public void BulletOrbCancelCharge()
    {
        //If this action wasn't triggered by FlyState adjust player animation
        if (isSunLiftBullet)
        {
            return;
        }

        var stateIndex = _animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
        // The next state is checked too, so a cancel that arrives mid-transition into a charge
        // state still returns to idle or run.
        var stateIndexNext = _animator.GetNextAnimatorStateInfo(0).shortNameHash;

        //Reset player animation to idle/run if they are in the OrbShootChargeLoop state and now stopping charge action
        if (stateIndex == PlayerAnimation.States.OrbShootCharge || stateIndex == PlayerAnimation.States.OrbShootChargeLoop
            || stateIndexNext == PlayerAnimation.States.OrbShootCharge || stateIndexNext == PlayerAnimation.States.OrbShootChargeLoop)
        {
            if (Globals.player.GetCarriedOrb() == null)
            {
                // A speed under 0.01 counts as standing still and picks Idle; anything else picks
                // Run. The same split applies to the orb variants.
                _animator.CrossFadeInFixedTime(_playerSpeed < 0.01f ? PlayerAnimation.States.Idle : PlayerAnimation.States.Run, 0.05f);
            }
            else
            {
                _animator.CrossFadeInFixedTime(_playerSpeed < 0.01f ? PlayerAnimation.States.Idle_Orb : PlayerAnimation.States.Run_Orb, 0.05f);
            }
        }
    }

    public void SetShootTrigger()
    {
        // With no orb, shooting plays the Stomp state; with an orb, a sun lift bullet picks the
        // BulletLift shoot state.
        if (Globals.player.GetCarriedOrb() == null)
        {
            _animator.CrossFadeInFixedTime("Stomp", 0.1f);
        }
        else
        {
            if (this.isSunLiftBullet)
            {
                _animator.CrossFadeInFixedTime(PlayerAnimation.BulletLiftAnim.OrbShootBulletLift, 0.05f);
            }
            else
            {
                _animator.CrossFadeInFixedTime("OrbShoot", 0.05f);
            }
        }
    }

    public bool GetIsInHover()
    {
        return _hoverStomp;
    }

    public void SetHoverStomp(bool b)
    {
        _hoverStomp = b;
    }

    /// <summary>
    /// Counts the active flags, 0 to 2, and crossfades the wings override layer only when the count
    /// changes. A count of 0 starts no state; LateUpdate fades that layer's weight to 0 instead.
    /// The -1 start values make the first call register a change.
    /// </summary>
    public void EvaluateWingsOverrideState()
    {
        _wingsOverrideState = 0;

        if (_hoverStomp)
        {
            _wingsOverrideState++;
        }

        if (_closeToOrb)
        {
            _wingsOverrideState++;
        }

        if (_wingsOverrideState != _prevWingsOverrideState)
        {
            if (_hoverStomp)
            {
                if (_closeToOrb)
                {
                    _animator.CrossFadeInFixedTime(_animID_stompHoverCloseToOrb, 0.25f, _wingsOverrideLayerIndex);
                }
                else
                {
                    _animator.CrossFadeInFixedTime(_animID_stompHover, 0.25f, _wingsOverrideLayerIndex);
                }
            }
            else
            {
                if (_closeToOrb)
                {
                    _animator.CrossFadeInFixedTime(_animID_closeToOrb, 0.25f, _wingsOverrideLayerIndex);
                }
            }
        }

        _prevWingsOverrideState = _wingsOverrideState;
    }

    public void SetTargetChainedPullFrac(float t)
    {
        targetChainedPullFrac = t;
    }

    public void SetDronesAttached()
    {
        // _dronesAttached is set before the early return, so the drone run-speed blend in Update
        // ramps up even when the crossfade is blocked.
        _dronesAttached = true;
        bool wantsMove = _player.InputIsOverMoveThreshold();

        bool carryingOrb = _player.GetCarriedOrb() != null;

        if (!_dronesCanBeAttached)
            return;

        if (wantsMove)
        {
            if (carryingOrb)
            {
                _animator.CrossFadeInFixedTime("Run_CrystalBomb", 0.2f);
                return;
            }
            _animator.CrossFadeInFixedTime("Run_Crystal", 0.2f);
        }
        else
        {
            if (carryingOrb)
            {
                _animator.CrossFadeInFixedTime("Idle_CrystalBomb", 0.2f);
                return;
            }
            _animator.CrossFadeInFixedTime("Idle_Crystal", 0.2f);
        }
    }

    public void SetDronesDetached()
    {
        _dronesAttached = false;
        _dronesCanBeAttached = true;
    }

    public void SetJetPackAttached()
    {
        _animator.CrossFadeInFixedTime(_animID_jetPackIdle, 0.1f);
    }
    public void SetJetPackDetached()
    {
        _skipOrbGrabAndRelease = false;
        // Play on layer 0 switches to the landing state at once, and clears the skip flag set by
        // the jet pack attacks.
        _animator.Play(_animID_jetPackLand, 0); //force immediate state
    }

    public void PlayJetPackAttack()
    {
        _skipOrbGrabAndRelease = true;
        _animator.CrossFadeInFixedTime(_animID_jetPackAttack, 0.1f);
    }

    public void PlayJetPackAttackCharge()
    {
        _skipOrbGrabAndRelease = true;
        _animator.CrossFadeInFixedTime(_animID_jetPackAttackCharge, 0.1f);
    }

    public void SetJetPackMovementValues(float right, float forward, float hit)
    {
        // The three values are passed straight to the jet pack blend parameters, with no
        // smoothing.
        _animator.SetFloat(_animID_jetPackBlendRight, right);
        _animator.SetFloat(_animID_jetPackBlendForward, forward);
        _animator.SetFloat(_animID_jetPackBlendHit, hit);
    }


    public void SetDeepWater(bool deepWater, float waterSpeedScale)
    {
        // Only stored here; Update applies the deep water blend and overrides the run speed from
        // these values.
        _isInDeepWater = deepWater;
        _deepWaterSpeedScale = waterSpeedScale;
    }

    public void BossModeStart()
    {
        // Only an exact Idle state is swapped for IdleBoss; other states rely on the _boss bool in
        // the controller.
        if (_animator.GetCurrentAnimatorStateInfo(0).shortNameHash == _animID_idle)
        {
            _animator.CrossFadeInFixedTime("IdleBoss", 0.1f);
        }

        _animator.SetBool("_boss", true);
    }

    public void BossModeEnd()
    {
        if (_animator.GetCurrentAnimatorStateInfo(0).shortNameHash == _animID_idleBoss)
        {
            _animator.CrossFadeInFixedTime("Stop", 0.1f);
        }

        _animator.SetBool("_boss", false);
    }

    public void PlayFall(float crossFadeDuration = 0.05f)
    {
        if (Globals.player.GetCarriedOrb() == null)
        {
            _animator.CrossFadeInFixedTime("Fall", crossFadeDuration);
        }
        else
        {
            _animator.CrossFadeInFixedTime("Fall_Orb", crossFadeDuration);
        }
    }

    public void PlayFallSunLift()
    {
        if (Globals.player.GetCarriedOrb() == null)
        {
            _animator.CrossFadeInFixedTime("Fall_SunLift", 0.05f);
        }
        else
        {
            _animator.CrossFadeInFixedTime("FallWithOrb_SunLift", 0.05f);
        }
    }

    public void SetTripped(bool state)
    {
        if (state)
        {
            _animator.CrossFadeInFixedTime("Trip", 0.05f);
        }
        else
        {
            _animator.CrossFadeInFixedTime("TripTransitionOut", 0.05f);
        }
    }

    /// <summary>
    /// The default duration of 0 makes the crossfade effectively instant.
    /// </summary>
    public void PlayLand(float crossFadeDuration = 0f)
    {
        if (Globals.player.GetCarriedOrb() == null)
        {
            _animator.CrossFadeInFixedTime("Land", crossFadeDuration);
        }
        else
        {
            _animator.CrossFadeInFixedTime("Land_Orb", crossFadeDuration);
        }
    }

    public void PlayLandSunLift()
    {
        if (Globals.player.GetCarriedOrb() == null)
        {
            _animator.Play("Land_SunLift");
        }
        else
        {
            _animator.Play("LandWithOrb_SunLift");
        }

        // Pushing the weight to -3 keeps the wings layer off for about a second. LateUpdate moves
        // the weight 3 per second, and SmoothStep clamps negative inputs to 0.
        _wingsOverrideLayerWeight = -3f;
    }

    public void PlayBirth()
    {
        _animator.Play("Birth");
    }

    public void PlayTrailerReceiveSignal()
    {
        _animator.CrossFadeInFixedTime("TrailerReceiveSignal", 0.1f);
    }

    public void PlayTrailerOrbGrabCutscene()
    {
        _animator.Play("OrbGrabCutscene");
        // Update(0) evaluates the Animator now, so the new pose is applied this frame instead of
        // waiting for the next animation step.
        _animator.Update(0f);
        _skipOrbGrabAndRelease = true;
    }
    
    
    
    /// <summary>
    /// Counts Update calls until the second one, when a carried orb gets its OrbGrab crossfade
    /// once.
    /// </summary>
    int frameCount = 0;
    bool secondFrameHit = false;
    
    public void PlayAncestorMorph()
    {
        _animator.Play("AncestorMorph");
    }

    public void PlayTransporterIn()
    {
        _animator.CrossFadeInFixedTime("TransporterIdleIn", 0.2f);
    }

    public void PlayTransporterOut()
    {
        _animator.CrossFadeInFixedTime("TransporterIdleOut", 0.2f);
    }

    /// <summary>
    /// Order matters in Update. Events and weights tick first, parameters follow, and
    /// _playerHasOrbPrevFrame is written last so the next frame can detect orb changes.
    /// </summary>
    void Update()
    {
        // add an extra frame delay for the orb grab animation in case the player isn't loaded yet on the 1st frame
        if (!secondFrameHit)
        {
            frameCount += 1;

            if (frameCount == 2)
            {
                // This runs only on the second Update. The carried orb is tested as a bool, so a
                // missing orb starts no grab.
                if (_player.GetCarriedOrb())
                {
                    _animator.CrossFadeInFixedTime("OrbGrab", 0.1f);
                }

                secondFrameHit = true;
            }
        }
        
        
        
        // Ticking here, before LateUpdate, means weights changed by events this frame are already
        // applied to the layer weight and trails.
        _stateEventManager.Update(Time.deltaTime);
        for (int i = 0; i < _lerpWeights.Count; i++)
        {
            _lerpWeights[i].Update();
        }

        // An active stomp event re-enables the drone crossfade that SetStompTrigger blocked.
        if (Globals.player.GetStompEventActive())
        {
            _dronesCanBeAttached = true;
        }

        // Moves at 10 per second, so a full change from 0 to 1 takes 0.1 seconds.
        currentChainedPullFrac = Mathf.MoveTowards(currentChainedPullFrac, targetChainedPullFrac, Time.deltaTime * 10f);
        _animator.SetFloat(_animID_chainedFrac, currentChainedPullFrac);

        // Slow down running animation a bit if player is being pulled by rope or is drone attached
        var pullbackSlowFrac = 1f - 0.3f * currentChainedPullFrac;

        bool closeToOrbPrev = _closeToOrb;
        // Hysteresis: the player counts as close below 3.25 and as away at 5 or more, and keeps
        // the old value in between. Charging forces it off.
        if (_distToOrbSqr < 3.25f && !_isCharging)
        {
            _closeToOrb = true;
        }
        else if (_distToOrbSqr >= 5 || _isCharging)
        {
            _closeToOrb = false;
        }

        EvaluateWingsOverrideState();

        // Clamp sounds play only on the frame the close state flips.
        if (closeToOrbPrev && !_closeToOrb)
        {
            _player.PlayClampsRetractSound();
        }
        else if (!closeToOrbPrev && _closeToOrb)
        {
            _player.PlayClampsOpenSound();
        }

        var runningVsWalkFrac = _player.GetRunningVsWalkFrac();
        // Walking plays at 0.67 and full running at 1. Attached drones pull the value toward 0.5.
        float runSpeedScale = Mathf.Lerp(0.67f, 1f, runningVsWalkFrac);
        runSpeedScale = Mathf.Lerp(runSpeedScale, 0.5f, _dronesAttachedFrac);

        // Make sure run animation corresponds to current player speed
        var groundSpeedRunScale = 0.5f + 0.5f * (Globals.player.moveSpeed / 8.2f);
        // Example: full running, no drones, no rope pull and a moveSpeed of 4.1 give 1 × 1 × (0.5
        // + 0.5 × 0.5) = 0.75.
        _animator.SetFloat(_animID_runSpeedScale, runSpeedScale * pullbackSlowFrac * groundSpeedRunScale);

        // Different anim override if deep in fluid
        if (_isInDeepWater)
        {
            // This overwrites the value just set, so deep water ignores the run, drone, rope and
            // speed scaling.
            _animator.SetFloat(_animID_runSpeedScale, _deepWaterSpeedScale);
        }

        _animator.SetFloat(_animID_runVsWalkScale, runningVsWalkFrac);

        // Used to reset walking->running blend
        bool isPlayerWalking;
        // With the refactored input, any non-zero stick counts as walking. The other path needs a
        // squared magnitude above 0.1, about 0.32 of full tilt.
        if (Globals.player.useRefactoredInput)
        {
            if (Globals.player.IsForcedStickActive())
            {
                isPlayerWalking = Globals.player.GetForcedStickDir().magnitude > 0f;
            }
            else
            {
                isPlayerWalking = PlayerInput.GetMoveInput().magnitude > 0f;
            }
        }
        else
        {
            Vector2 dir;

            // First check if player is being forced in a direction, like from a caclub, so movevestick input won't be used
            if (Globals.player.IsForcedStickActive())
            {
                dir = Globals.player.GetForcedStickDir();
            }
            else
            {
                dir = new Vector2(PlayerInput.GetMoveInputX(), PlayerInput.GetMoveInputY());
            }

            isPlayerWalking = dir.sqrMagnitude > 0.1f;
        }

        // Slope Anim Values
        // override ground angle to make it zero since it makes our run animation cool. (not being flat looks weird)
        // -- if not walking move slope to 0 degrees faster. Don't need new animation when it snaps back to flat
        var maxSlopeBlendSpeed = 110f;
        // Near-flat targets blend at 90 degrees per second, and all others at 110.
        if (Mathf.Abs(_groundangle) < 1f)
        {
            maxSlopeBlendSpeed = 90f;
        }
        
        // Speed up lerping between slopes if there's a huge change (like from going from wall->ground) so you don't lag behind on sliding speed messages
        var currentDeltaFromTarget = Mathf.Abs(currentGroundAngle - _groundangle);
        // The blend speeds up from 1× at no gap to 1.75× at a gap of 20 degrees or more. For
        // example, a gap of 10 gives 1.375, so 110 × 1.375 = 151.25 degrees per second.
        var groundAngleMoveSpeedScale = Mathf.Lerp(1f, 1.75f, Mathf.InverseLerp(0f, 20f, currentDeltaFromTarget));
        currentGroundAngle = Mathf.MoveTowards(currentGroundAngle, _groundangle, Time.deltaTime * maxSlopeBlendSpeed * groundAngleMoveSpeedScale);

        _animator.SetFloat(_animID_speedHash, _playerSpeed);
        _animator.SetFloat(_animID_slopeHash, currentGroundAngle);

        /// CHECK ORB GRAB + RELEASE
        if (!_skipOrbGrabAndRelease)
        {
            // Edge detection against the previous frame. _playerHasOrbPrevFrame is updated even
            // while skipping, so a change made during a skip is never animated later.
            if (_playerHasOrbPrevFrame && _player.GetCarriedOrb() == null)
            {
                //just released the orb
                _animator.CrossFadeInFixedTime("OrbRelease", 0.1f);
            }
            else if (!_playerHasOrbPrevFrame && _player.GetCarriedOrb() != null)
            {
                //just picked up the orb
                _animator.CrossFadeInFixedTime("OrbGrab", 0.1f);
            }
        }

        // Drive layer that raises and lowers arm if player has orb
        if (_player.GetCarriedOrb() == null)
        {
            // The arm layer lowers at 2 per second, taking 0.5 seconds, and raises at 5 per
            // second, taking 0.2 seconds.
            orbLayerFrac = Mathf.MoveTowards(orbLayerFrac, 0f, Time.deltaTime * 2f);
        }
        else
        {
            orbLayerFrac = Mathf.MoveTowards(orbLayerFrac, 1f, Time.deltaTime * 5f);
        }

        _animator.SetFloat(_animID_orbLayerFrac, orbLayerFrac);

        if (_dronesAttached)
        {
            // Ramps in over 0.25 seconds and out in about 0.07 seconds.
            _dronesAttachedFrac = Mathf.MoveTowards(_dronesAttachedFrac, 1f, Time.deltaTime * 4f);
        }
        else
        {
            _dronesAttachedFrac = Mathf.MoveTowards(_dronesAttachedFrac, 0f, Time.deltaTime * 15f);
        }

        /// IDLE
        var idleTimerScale = 1f;
        if (_player.GetCarriedOrb())
        {
            idleTimerScale = 1.05f; // make him wait longer to go into idle in orb mode since it's a bit less dynamic
        }

        if (!isPlayerWalking)
        {
            // With no walking input and a squared velocity under 0.1, Stun is called every frame:
            // with 0.15, or 0.1575 when an orb is carried.
            if (_player.GetVelocity().sqrMagnitude < 0.1f)
            {
                Globals.player.Stun(0.15f * idleTimerScale);
            }
        }
        
        // Fades in at 3 per second, about 0.33 seconds, and out at 0.4 per second, about 2.5
        // seconds.
        _deepWaterValue = Mathf.MoveTowards(_deepWaterValue, _isInDeepWater ? 1f : 0f, _isInDeepWater ? Time.deltaTime * 3 : Time.deltaTime * 0.4f);
        _animator.SetFloat(_animID_deepWaterBlend, _deepWaterValue);

        if (_isCloakLiftMoving)
        {
            // _cloakLiftFrac drives the curve until it reaches 1, then the timer takes over.
            // Example: a curve value of 1.2 and a height fraction of 0.5 give 0.2 × 0.65 = 0.13, a
            // z scale of 1.13.
            float liftFrac = (_cloakLiftFrac < 1f) ? _cloakLiftFrac : _cloakLiftTimer;
            float liftFracScalar = _isCloakLiftMovingUp ? _player.liftPlayerUpScaleCurve.Evaluate(liftFrac) : _player.liftPlayerDownScaleCurve.Evaluate(liftFrac);
            liftFracScalar -= 1;
            liftFracScalar *= Mathf.Lerp(0.3f, 1f, _cloakLiftHeightFrac);

            transform.localScale = new Vector3(1, 1, 1 + liftFracScalar);

            _cloakLiftTimer += Time.deltaTime;

            // 2 seconds is when the cloak state gets cancelled so end it here
            if (_cloakLiftTimer >= 2)
            {
                _isCloakLiftMoving = false;
                transform.localScale = Vector3.one;
            }
        }

        // Cancel skipping orb grab flag, but not until player has actually started to move
        if (_playerSpeed > 0.1f)
        {
            _skipOrbGrabAndRelease = false;
        }

        // The random idle timer runs only while layer 0 is exactly in Idle and no orb is carried;
        // any other state resets it.
        if (_animator.GetCurrentAnimatorStateInfo(0).shortNameHash == _animID_idle)
        {
            _randomIdleTimer += Time.deltaTime;
            if (_randomIdleTimer > _randomIdleWaitTime && _player.GetCarriedOrb() == null)
            {
                _randomIdleTimer = 0f;
                _randomIdleWaitTime = UnityEngine.Random.Range(_randomIdleWaitTimeRange.x, _randomIdleWaitTimeRange.y);

                // Reshuffles at the start and whenever every variation has played. With two
                // variations, each plays once per shuffled cycle.
                if(_idleVariationIndex == -1 || _idleVariationIndex == _animID_IdleVariations.Count)
                {
                    _animID_IdleVariations = Shuffle(_animID_IdleVariations);
                    _idleVariationIndex = 0;
                }

                _animator.CrossFadeInFixedTime(_animID_IdleVariations[_idleVariationIndex], 0.1f);
                // Moves to the next shuffled entry; when it reaches Count, the next pick
                // reshuffles.
                _idleVariationIndex += 1; //blend it
            }
        }
        else
        {
            //if leave idle state, reset the timer
            _randomIdleTimer = 0f;
        }

        // LookAt initialization
        _currentLookAt = GetBestLookAt();
        // On a target change, the dummy is pulled to a point along the head's forward at its
        // current distance, capped at 15. Example: a dummy 40 away lands 15 ahead of the head, and
        // the lerp toward the new target starts from there.
        if (_prevTransformToLookAt != _currentLookAt)
        {
            float dummyDistToHead = (_lookAtDummy.transform.position - headTransform.position).magnitude;
            _lookAtDummy.transform.position = headTransform.position + (headTransform.forward * Mathf.Min(15f, dummyDistToHead));

            _lookAtDummyStartPos = _lookAtDummy.transform.position;
            _lookAtMovetimer = 0f;
        }

        if (_player.InputIsOverMoveThreshold())
        {
            _timeSinceMoveInput = 0f;
        }
        else
        {
            _timeSinceMoveInput += Time.deltaTime;
        }

        /// LOOK AT
        bool isWalking = _player.InputIsOverMoveThreshold();
        // SmoothStep clamps the timer to 0..1. At 6 per second while walking, the move takes about
        // 0.17 seconds; idle, it takes 1 second.
        var targethermite = Mathf.SmoothStep(0, 1, _lookAtMovetimer);

        if (_currentLookAt)
        {
            _lookAtDummy.transform.position = Vector3.Lerp(_lookAtDummyStartPos, _currentLookAt.GetLookAtPosition(), targethermite);
        }

        _lookAtMovetimer += Time.deltaTime * (isWalking ? 6f : 1f);

        // Must stay last in Update so the orb check near the top compares this frame against the
        // previous one.
        _playerHasOrbPrevFrame = (_player.GetCarriedOrb() != null);
    }

    /// <summary>
    /// Smoothed head angles and their velocities, kept between frames for SmoothDampAngle.
    /// </summary>
    float currentHeadYaw, headYawVelocity, currentHeadPitch, headPitchVelocity;

    /// <summary>
    /// Runs after the Animator has posed the skeleton, so the head, layer weight and position
    /// changes here override this frame's animation.
    /// </summary>
    void LateUpdate()
    {
        /// CLOAK TRAILS
        if (_lerpWeight_wingTrails.value > 0f)
        {
            // Renderers are toggled only on a change, judged by the first trail; the tint is
            // refreshed every frame while the weight is above 0.
            if (!superJumpTrails[0].enabled)
            {
                for (int i = 0; i < superJumpTrails.Count; i++)
                {
                    superJumpTrails[i].enabled = true;
                    superJumpTrails[i].emitting = true;
                }
            }
            
            for (int i = 0; i < superJumpTrails.Count; i++)
            {
                // Multiplying a Color scales alpha too, so the trails fade with the weight.
                _superJumpTrailsPropertyBlock.SetColor("_BaseColor", Color.white * _lerpWeight_wingTrails.value);
                superJumpTrails[i].SetPropertyBlock(_superJumpTrailsPropertyBlock);
            }
        }
        else
        {
            if (superJumpTrails[0].enabled)
            {
                for (int i = 0; i < superJumpTrails.Count; i++)
                {
                    superJumpTrails[i].enabled = false;
                    superJumpTrails[i].emitting = false;
                }
            }
        }
        
        
        // Hide Wings
        if (_hoverStomp || _closeToOrb)
        {
            _wingsOverrideLayerWeight = Mathf.MoveTowards(_wingsOverrideLayerWeight, 1f, Time.deltaTime * 3f);
        }
        else
        {
            _wingsOverrideLayerWeight = Mathf.MoveTowards(_wingsOverrideLayerWeight, 0f, Time.deltaTime * 3f);
        }

        // SmoothStep caps the layer at 0.8. For example, an internal weight of 0.5 gives 0.4. The
        // wings lerp weight then scales this, so a wings value of 0 hides the layer entirely.
        var targetWingsOverrideLayerWeight = Mathf.SmoothStep(0f, 0.8f, _wingsOverrideLayerWeight);
        _animator.SetLayerWeight(_wingsOverrideLayerIndex, targetWingsOverrideLayerWeight * _lerpWeight_wings.value);

        // Determine the yaw and pitch angles from character to look point
        float targetLookAtYawAngle = 0; 
        float targetLookAtPitchCorrection = 0;

        var walking = _player.InputIsOverMoveThreshold();
        // Head tracking is suppressed while charging, during a warp, for 1 second after warping
        // out, and while stomping.
        var isChargingOrBusy = _isCharging ||
                               Globals.warpManager.IsWarpActive() ||
                               Globals.warpManager.GetTimeSinceWarpedOut() < 1.0f ||
                               _player.IsStomping();

        Vector3 characterForward = _animator.transform.forward.Flattened();

        float animConformBlendTime;

        if (_currentLookAt && !isChargingOrBusy)
        {
            // Eye height is 1.2 above the player root, the same point GetBestLookAt measures from.
            Vector3 characterEyePosition = _player.transform.position + Vector3.up * 1.2f;
            var headLookAt = _currentLookAt.GetLookAtPosition() - characterEyePosition;

            var flattenedLookAtDir = headLookAt.Flattened();
            targetLookAtYawAngle = Vector3.SignedAngle(characterForward, flattenedLookAtDir, Vector3.up);
            // Yaw is clamped to 60 degrees either side of the body's forward.
            targetLookAtYawAngle = Mathf.Clamp(targetLookAtYawAngle, -60, 60);

            // The sign of the height is folded into the axis. A target above the eyes then gives a
            // negative pitch, and one below gives a positive pitch, matching Euler x where
            // positive tilts the head down.
            var perpendicularAxis = Vector3.Cross(headLookAt, flattenedLookAtDir) * -Mathf.Sign(headLookAt.y);
            targetLookAtPitchCorrection = Vector3.SignedAngle(headLookAt, flattenedLookAtDir, perpendicularAxis);
            targetLookAtPitchCorrection = Mathf.Clamp(targetLookAtPitchCorrection, -60, 30);

            // Downward looks are halved after clamping, so a target 40 degrees below ends at 30,
            // then 15.
            if (targetLookAtPitchCorrection > 0)
            {
                targetLookAtPitchCorrection *= 0.5f;
            }

            animConformBlendTime = walking ? 0.1f : 0.2f;
            // While tracking, the animation weight drops at 2 per second, so the override takes
            // over within 0.5 seconds.
            currentLookAtAnimationWeight = Mathf.MoveTowards(currentLookAtAnimationWeight, 0f, 2f * Time.deltaTime);
        }
        else
        {
            //Bias towards keeping eyes looking down a bit on cutscenes/warping
            if (isChargingOrBusy)
            {
                animConformBlendTime = 0.15f;
            }
            else
            {
                animConformBlendTime = walking ? 0.2f : 0.35f;
            }
            
            // Without a target, the animated head returns at 0.35 per second, taking about 2.9
            // seconds to reach 1.
            currentLookAtAnimationWeight = Mathf.MoveTowards(currentLookAtAnimationWeight, 1f, 0.35f * Time.deltaTime);
        }

        // SmoothDampAngle handles wrap-around at 360 degrees, so the head takes the short way
        // round.
        currentHeadYaw = Mathf.SmoothDampAngle(currentHeadYaw, targetLookAtYawAngle, ref headYawVelocity, animConformBlendTime);
        currentHeadPitch = Mathf.SmoothDampAngle(currentHeadPitch, targetLookAtPitchCorrection, ref headPitchVelocity, animConformBlendTime);

        // Bleed animation yaw and pitch so you never see his head turn too far when you turn around
        if (currentLookAtAnimationWeight < 1f)
        {
            //Unapply head rotation from the animated rotation and reapply it here
            Quaternion baseYaw = Quaternion.LookRotation(characterForward, Vector3.up);
            
            // Yaw is measured from the body's forward to the animated head's flattened forward,
            // then run through the bleed curve so part of the animated turn survives the override.
            float headAnimYaw = Vector3.SignedAngle(characterForward, headTransform.forward.Flattened(), Vector3.up);
            float yawBleed = lookAtAnimationYawBleed.Evaluate(Mathf.Abs(headAnimYaw)) * Mathf.Sign(headAnimYaw);

            // DeltaAngle maps Euler x into -180..180 before the neutral pitch is removed, so a
            // head tilted up near 350 reads as -10, not 350.
            float headAnimPitch = Mathf.DeltaAngle(0f, headTransform.eulerAngles.x) - lookAtNeutralPitch;
            float pitchBleed = lookAtAnimationPitchBleed.Evaluate(Mathf.Abs(headAnimPitch)) * Mathf.Sign(headAnimPitch);

            Vector3 eulerWithYaw = baseYaw.eulerAngles;
            eulerWithYaw.x += currentHeadPitch + pitchBleed;
            eulerWithYaw.y += currentHeadYaw + yawBleed;

            Quaternion overridenHeadRot = Quaternion.Euler(eulerWithYaw);            
            // A weight of 1 keeps the animated rotation and 0 applies the override fully; this
            // block is skipped at 1.
            headTransform.rotation = Quaternion.Slerp(overridenHeadRot, headTransform.rotation, currentLookAtAnimationWeight);
        }

        var lerpSpeed = _player.InputIsOverMoveThreshold() ? 2 : 1;

        if (_lookAts.Count > 0 && _lookAtEnabled && _currentLookAt)
        {
            // The look rotation weight climbs to 1, or falls to 0, at 1 per second idle or 2 per
            // second while moving.
            _lookRotationWeight += Time.deltaTime * lerpSpeed;
            _lookRotationWeight = Mathf.Min(1.0f, _lookRotationWeight);
        }
        else
        {
            _lookRotationWeight -= Time.deltaTime * lerpSpeed;
            _lookRotationWeight = Mathf.Max(0.0f, _lookRotationWeight);
        }
        _prevTransformToLookAt = _currentLookAt;
        
        // Resetting the local position every frame keeps the ground snap below from building up
        // across frames.
        transform.localPosition = Vector3.zero;

        if (Globals.player.GetCurrentMovingGround() == null)
        {
            // The ray starts 0.75 above and reaches 0.775 below this object, or only 0.35 below
            // while jumping.
            Ray ray = new Ray(transform.position + Vector3.up * .75f, Vector3.down);
            float length = 1.5f + 0.025f;
            if (Globals.player.PlayerIsJumping)
            {
                length = 1.1f;
            }

            int hitCount = Physics.RaycastNonAlloc(ray, hits, length, Globals.player.groundLayerMask, QueryTriggerInteraction.Ignore);

            float closestHitDist = float.MaxValue;
            bool foundClosestHit = false;
            Vector3 hitPos = Vector3.zero;

            for (int i = 0; i < hitCount; i++)
            {
                RaycastHit hit = hits[i];

                // Only surfaces whose normal is within about 66 degrees of up count as ground; of
                // those, the nearest hit wins.
                if (Vector3.Dot(hit.normal, Vector3.up) > 0.4f)
                {
                    if (hit.distance < closestHitDist)
                    {
                        hitPos = hit.point;
                        foundClosestHit = true;
                        closestHitDist = hit.distance;
                    }
                }
            }

            // Only the height is snapped, and only when grounded, not jumping and not
            // physics-frozen; otherwise the reset position stands.
            if (Globals.player.IsOnGround && !Globals.player.PlayerIsJumping && !Globals.player.IsPhysicsFrozen())
            {
                if (foundClosestHit)
                {
                    Vector3 newpos = transform.position;
                    newpos.y = hitPos.y;
                    transform.position = newpos;
                }
            }
        }
    }

    List<LookAt> _lookAts;
    LookAt _currentLookAt;
    LookAt _prevTransformToLookAt;

    float _lookAtMovetimer;
    Vector3 _lookAtDummyStartPos;
    float currentLookAtAnimationWeight;
    float _timeSinceMoveInput;

    float _lookRotationWeight;
    bool _lookAtEnabled;

    public void AddLookAt(LookAt lookAt)
    {
        _lookAts.Add(lookAt);
    }

    public void RemoveLookAt(LookAt lookAt)
    {
        _lookAts.Remove(lookAt);
    }

    /// <summary>
    /// Returns the active look-at with the highest priority, and among equal priorities the nearest
    /// to the eyes. Returns null when none qualifies.
    /// </summary>
    LookAt GetBestLookAt()
    {
        int closestLookAt = -1;
        float closestDistSqr = float.MaxValue;
        int bestLookAtPriority = int.MinValue;
        bool hasInitializedLookAt = false;

        Vector3 characterEyePosition = _player.transform.position + Vector3.up * 1.2f;
        Vector3 characterForward = _animator.transform.forward.Flattened();

        // Remove null lookAts from the list
        for (int i = _lookAts.Count - 1; i >= 0; i--)
        {
            // The loop runs from the end, so RemoveAt does not shift entries not yet visited.
            LookAt lookAt = _lookAts[i];
            if (lookAt == null || lookAt._transformToLookAt == null)
            {
                _lookAts.RemoveAt(i);
            }
        }

        for (int i = 0; i < _lookAts.Count; ++i)
        {
            LookAt lookAt = _lookAts[i];
            // Every remaining entry is updated with the eye position and forward before its active
            // state is read, even if it does not win.
            lookAt.UpdateLookAt(characterEyePosition, characterForward);

            if (lookAt.IsActive())
            {
                if (!lookAt.onlyWhenPlayerIsIdle || _timeSinceMoveInput >= 0.3f)
                {
                    // For 3 seconds after warping in, every entry is skipped, so the result is
                    // null.
                    if (Globals.warpManager.GetTimeSinceWarpedIn() < 3.0f)
                        continue;

                    // A higher priority resets the nearest distance, so closer lower-priority
                    // picks are discarded. Example: A at priority 1 and squared distance 4, then B
                    // at priority 2 and 100, gives B.
                    if (!hasInitializedLookAt)
                    {
                        hasInitializedLookAt = true;
                        bestLookAtPriority = lookAt.priority;
                    }
                    else if (lookAt.priority > bestLookAtPriority)
                    {
                        bestLookAtPriority = lookAt.priority;
                        closestDistSqr = float.MaxValue;
                    }

                    if (lookAt.priority >= bestLookAtPriority)
                    {
                        var toTarget = lookAt.GetLookAtPosition() - characterEyePosition;
                        float distSqr = toTarget.sqrMagnitude;

                        if (distSqr < closestDistSqr)
                        {
                            closestDistSqr = distSqr;
                            closestLookAt = i;
                        }
                    }
                }
            }
        }

        if (closestLookAt != -1)
        {
            return _lookAts[closestLookAt];
        }
        return null;
    }

    List<LerpWeight> _lerpWeights;
    LerpWeight _lerpWeight_wings;
    LerpWeight _lerpWeight_wingTrails;
    
    /// <summary>
    /// Filled by Start, and sized there to 40.
    /// </summary>
    RaycastHit[] hits;

    bool _isCloakLiftMoving;
    bool _isCloakLiftMovingUp;

    float _cloakLiftTimer;
    float _cloakLiftFrac;
    float _cloakLiftHeightFrac;
    bool _isCharging;

    float orbLayerFrac;

    float currentGroundAngle;

    bool _dronesCanBeAttached;
    bool _hoverStomp;
    bool _closeToOrb;

    float _wingsOverrideLayerWeight;
    /// <summary>
    /// Both start at -1, so the first EvaluateWingsOverrideState always sees a change.
    /// </summary>
    int _wingsOverrideState = -1;
    int _prevWingsOverrideState = -1;

    float targetChainedPullFrac;
    float currentChainedPullFrac;

    bool _dronesAttached;
    float _dronesAttachedFrac;

    bool _isInDeepWater;
    float _deepWaterSpeedScale;

    /// <summary>
    /// Fisher–Yates shuffle in place; the list passed in is also the one returned.
    /// </summary>
    public List<T> Shuffle<T>(List<T> aList)
    {
        int n = aList.Count;
        for (int i = 0; i < n; i++)
        {
            // NextDouble is below 1, so r falls in i to n - 1. For n = 2 and i = 0, r is 0 or 1.
            int r = i + (int)(systemRandom.NextDouble() * (n - i));
            T t = aList[r];
            aList[r] = aList[i];
            aList[i] = t;
        }

        return aList;
    }

    public bool IsPlayingOrTransitioningToState(string name)
    {
        // Hashes the name on every call; the cached hashes above avoid this cost.
        int hashId = Animator.StringToHash(name);

        return _animator.IsPlayingOrTransitioningToState(hashId);
    }

    public Animator GetAnimator()
    {
        return _animator;
    }

    public float GetWingsOverrideWeight()
    {
        return _wingsOverrideLayerWeight;
    }

    public void SetWingsOverrideWeight(float weight)
    {
        // Clamped to 0..1, unlike the -3 that PlayLandSunLift writes directly.
        _wingsOverrideLayerWeight = Mathf.Clamp01(weight);
    }
}
