/*
 * Drives a bridge animation from how many orb switches hold an orb. In FixedUpdate the Idle state
 * compares each tick's filled count with the previous tick's count, plays the half-open or closing
 * clips in either direction, and runs audio from the pillar's height. Once every switch is filled
 * it enters FoldingOut, which chains the half-open clip into the full-open one, makes the door
 * passable, then opens the switches and disables itself. The early trigger can open the switches
 * sooner while folding out, and LoadFinished jumps straight to the final pose.
 */
using System.Linq;
using UnityEngine;

public class MultiOrbBridge : MonoBehaviour
{
    /// <summary>
    /// These hashes are compared with shortNameHash of layer 0's current state, so the Animator
    /// states must carry exactly these names.
    /// </summary>
    static class Anims
    {
        public static readonly int Idle = Animator.StringToHash("Idle");
        public static readonly int OpenHalf = Animator.StringToHash("OpenHalf");
        public static readonly int OpenHalfReverse = Animator.StringToHash("OpenHalfReverse");
        public static readonly int OpenFull = Animator.StringToHash("OpenFull");
        public static readonly int Close = Animator.StringToHash("Close");
    }

    /// <summary>
    /// FixedUpdate handles only Idle and FoldingOut. Finished does nothing, and the component is
    /// disabled when that state is entered.
    /// </summary>
    enum BridgeState
    {
        Idle,
        FoldingOut,
        Finished,
    }

    public OrbSwitchForLiftAnimation[] orbSwitchesForLift;
    public Collider door;
    public Animator bridgeAnimator;
    public CollisionEvents earlyOpenSwitchesTrigger;
    [Space]
    public ParticleSystem particlesOnOpen;
    public ParticleSystem particlesOnClose;
    public ParticleSystem particlesOnOpenFull;

    BridgeState bridgeState = BridgeState.Idle;
    /// <summary>
    /// Filled-switch count from the previous idle tick. A difference from the current count is what
    /// starts a clip change.
    /// </summary>
    int _previousOrbCount;

    [Space]
    public AudioSourceController audMoveLoop;
    bool isPlayingAudMoveLoop;
    AudioParameter paramFrac;
    public AudioSourceController audUp;
    public AudioSourceController audDown;
    public AudioSourceController audActivate;
    bool hasPlayedAudActivate;
    /// <summary>
    /// Height fraction at which the splash sounds fire, where 0 is the start height and 1 is 2.66
    /// units above it.
    /// </summary>
    [Range(0, 1)]
    [Space]
    public float waterLineFrac;
    public AudioSourceController audSplashUp;
    bool hasPlayedAudSplashUp;
    public AudioSourceController audSplashDown;
    bool hasPlayedAudSplashDown;
    public AudioSourceController audSpinnerHalf;

    public Transform pillarTransform;

    public RumbleSettings openRumble;


    /// <summary>
    /// Pillar's world Y at Start. Heights in UpdateIdle are measured from it.
    /// </summary>
    float startHeight;
    /// <summary>
    /// Set once the early trigger has opened the switches, so the trigger cannot fire again and
    /// SetFinishedState does not open them a second time.
    /// </summary>
    bool didEarlyOpenSwithces;

    void Start()
    {
        earlyOpenSwitchesTrigger.OnTriggerEnterEvent += EarlyOpenSwitchesTrigger_OnTriggerEnterEvent;

        startHeight = pillarTransform.position.y;

        // So switching scenes don't make the bridge go to a different animation state
        bridgeAnimator.keepAnimatorStateOnDisable = true;
        
        // Each audio source that is assigned follows the pillar so its sound moves with it.
        // Unassigned sources are skipped.
        paramFrac = new AudioParameter(audMoveLoop, "frac", this);
        if(audMoveLoop != null) audMoveLoop.SetTransformToFollow(pillarTransform);
        if(audUp != null) audUp.SetTransformToFollow(pillarTransform);
        if(audDown != null) audDown.SetTransformToFollow(pillarTransform);
        if(audSplashDown != null) audSplashDown.SetTransformToFollow(pillarTransform);
        if(audSplashUp != null) audSplashUp.SetTransformToFollow(pillarTransform);
        if(audSpinnerHalf != null) audSpinnerHalf.SetTransformToFollow(pillarTransform);
    }

    private void EarlyOpenSwitchesTrigger_OnTriggerEnterEvent(Collider coll)
    {
        // Only the first player entry while folding out counts. An entry in Idle or Finished is
        // ignored and does not use up the one-shot flag.
        if(didEarlyOpenSwithces) return;

        if(coll == Globals.player.collider)
        {
            if(bridgeState == BridgeState.FoldingOut) {
                didEarlyOpenSwithces = true;
                OpenOrbSwitches();
            }
        }
    }

    /// <summary>
    /// Puts the bridge straight into its fully open pose for a loaded game. The door becomes a
    /// trigger, and disabling the component stops FixedUpdate, so no clips, sounds or switch
    /// changes follow.
    /// </summary>
    public void LoadFinished() {
        bridgeAnimator.Play("LoadOpenFull");
        door.isTrigger = true;
        bridgeState = BridgeState.Finished;
        enabled = false;
    }

    void UpdateIdle() {
        // Counts switches whose container reports its orb fully in place, so an orb still moving
        // in does not count yet.
        int count = orbSwitchesForLift.Count(orbSwitch => orbSwitch.orbContainer.OrbFullyInPlace());

        // Clips only change when the count moves and not every switch is filled. The all-filled
        // case is handed to SetFoldingOutState further down.
        if(count < orbSwitchesForLift.Length && count != _previousOrbCount) {
            var state = bridgeAnimator.GetCurrentAnimatorStateInfo(0);

            if(count > _previousOrbCount) {
                if(state.shortNameHash == Anims.Close) { // Switch direction
                    // Close is reversed by cross-fading into OpenHalf at the mirrored point, given
                    // in seconds. For a 2 s clip at normalized 0.25, OpenHalf starts at (1 - 0.25)
                    // * 2 = 1.5 s.
                    bridgeAnimator.CrossFadeInFixedTime(Anims.OpenHalf, 0.1f, 0, (1 - state.normalizedTime) * state.length);
                } else if(state.shortNameHash == Anims.OpenHalfReverse) { // Switch direction with -1.0 offset needed (see other comment)
                    // Mirrors the reverse clip's progress onto OpenHalf. At normalized 0.4 in
                    // OpenHalfReverse, OpenHalf resumes at 0.6.
                    bridgeAnimator.Play(Anims.OpenHalf, 0, 1 - state.normalizedTime);
                    if(particlesOnOpen != null) particlesOnOpen.Play(true);
                    if(particlesOnClose != null) particlesOnClose.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                } else { // Normal forwards animation
                    bridgeAnimator.Play(Anims.OpenHalf);
                    if(particlesOnOpen != null) particlesOnOpen.Play(true);
                    if(particlesOnClose != null) particlesOnClose.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                }
            } else {
                // When the count drops, only a bridge in OpenHalf is sent back. From any other
                // state nothing is played.
                if(state.shortNameHash == Anims.OpenHalf) { // Switch direction
                    if(state.normalizedTime >= 1) { // Animation transition failure normalized time issue: forwards animation has always normalized time 0, so everything is clear
                        bridgeAnimator.Play(Anims.Close);
                        if(particlesOnClose != null) particlesOnClose.Play(true);
                    } else { // Animation transition failure normalized time issue: -1.0 offset needed
                        // OpenHalf stopped partway, so the reverse clip starts at the mirrored
                        // point. For example, 0.3 into OpenHalf becomes 0.7 into OpenHalfReverse.
                        bridgeAnimator.Play(Anims.OpenHalfReverse, 0, 1 - state.normalizedTime);
                    }
                    if(particlesOnOpen != null) particlesOnOpen.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                }
            }
        }

        // InverseLerp turns the height above the start into a fraction over 2.66 units, clamped to
        // 0..1. A height of 1.33 units gives 0.5.
        float height = pillarTransform.position.y - startHeight;
        float heightFrac = Mathf.InverseLerp(0, 2.66f, height);

        // The move loop starts as soon as the pillar leaves either end. If it starts below half
        // height audUp plays, otherwise audDown.
        if(!isPlayingAudMoveLoop){
            if(heightFrac > 0 && heightFrac < 1){
                paramFrac.Set(heightFrac);
                Audio.Play(audMoveLoop, this);
                isPlayingAudMoveLoop = true;
                if(heightFrac < 0.5f){
                    Audio.PlayIfAvailable(audUp, this);
                }else{
                    Audio.PlayIfAvailable(audDown, this);
                }
            }
        }else{
            // Splashes alternate because each one resets the other's flag. With no orbs,
            // audSplashDown plays once at or below the water line; with one orb, audSplashUp plays
            // once at or above it.
            if(count < orbSwitchesForLift.Length){
                if(count == 0 && !hasPlayedAudSplashDown && heightFrac <= waterLineFrac){
                    Audio.Play(audSplashDown, this);
                    hasPlayedAudSplashDown = true;
                    hasPlayedAudSplashUp = false;
                }
                if(count == 1 && !hasPlayedAudSplashUp && heightFrac >= waterLineFrac){
                    Audio.Play(audSplashUp, this);
                    hasPlayedAudSplashUp = true;
                    hasPlayedAudSplashDown = false;
                }
            }
            // At either end the loop stops. Reaching the top, fraction 1, also plays the half-open
            // spinner sound.
            if(heightFrac <= 0 || heightFrac >= 1){
                paramFrac.Set(heightFrac);
                Audio.Stop(audMoveLoop, this);
                isPlayingAudMoveLoop = false;
                if(heightFrac > 0.5f){
                    Audio.Play(audSpinnerHalf, this);
                }
            }
        }

        // With every switch filled, the bridge folds out in this same tick and Idle stops running.
        // Otherwise a count change stops audDown while orbs remain, or audUp when none do.
        if(count == orbSwitchesForLift.Length) {
            SetFoldingOutState();
        } else if(count != _previousOrbCount){
            if(count > 0){
                Audio.Stop(audDown, this);
            }else{
                Audio.Stop(audUp, this);
            }
        }

        _previousOrbCount = count;
    }

    void UpdateFoldingOut() {
        var state = bridgeAnimator.GetCurrentAnimatorStateInfo(0);

        // The activation sound plays once, on the first folding-out tick.
        if(!hasPlayedAudActivate){
            Audio.Play(audActivate, this);
            hasPlayedAudActivate = true;
        }

        // OpenHalf must finish before OpenFull starts, so a bridge still half-opening completes
        // that clip first.
        if(state.shortNameHash == Anims.OpenHalf) {
            if(state.normalizedTime >= 1) {
                bridgeAnimator.Play(Anims.OpenFull);
                if(particlesOnOpenFull != null) particlesOnOpenFull.Play(true);
            }
        } else if(state.shortNameHash == Anims.OpenFull) {
            // The door becomes a trigger, letting things through, at a fixed point partway into
            // OpenFull rather than at its end. Nothing here turns it back.
            if(!door.isTrigger && state.normalizedTime >= 0.71653545f) {
                door.isTrigger = true;
            }
            // Near the end of OpenFull the bridge is treated as finished.
            if(state.normalizedTime >= 0.99f) {
                SetFinishedState();
            }
        }
    }

    /// <summary>
    /// Entered from UpdateIdle once every switch is filled, and it picks a path to the open clips.
    /// A finished OpenHalf goes straight to OpenFull. Close or OpenHalfReverse restarts OpenHalf at
    /// the mirrored point, with the time clamped to 0..1 so a finished clip maps to OpenHalf's
    /// start. Any other clip except OpenFull starts OpenHalf from the beginning, and OpenFull is
    /// left playing.
    /// </summary>
    void SetFoldingOutState() {
        bridgeState = BridgeState.FoldingOut;

        var state = bridgeAnimator.GetCurrentAnimatorStateInfo(0);
        if(state.shortNameHash == Anims.OpenHalf) {
            if(state.normalizedTime >= 1) {
                bridgeAnimator.Play(Anims.OpenFull);
                if(particlesOnOpenFull != null) particlesOnOpenFull.Play(true);
            }
        } else if(state.shortNameHash == Anims.Close || state.shortNameHash == Anims.OpenHalfReverse) {
            bridgeAnimator.Play(Anims.OpenHalf, 0, 1 - Mathf.Clamp01(state.normalizedTime));
            if(particlesOnOpen != null) particlesOnOpen.Play(true);
        } else if(state.shortNameHash != Anims.OpenFull) {
            bridgeAnimator.Play(Anims.OpenHalf);
            if(particlesOnOpen != null) particlesOnOpen.Play(true);
        }

        // The switches stay closed until SetFinishedState or the early trigger opens them.
        CloseOrbSwitches();

        if(openRumble != null) {
            RumbleManager.Rumble(openRumble, gameObject, false);
        }
    }

    void SetFinishedState() {
        bridgeState = BridgeState.Finished;
        if(!didEarlyOpenSwithces) OpenOrbSwitches();
        enabled = false;
    }

    void CloseOrbSwitches() {
        for(int i = 0; i < orbSwitchesForLift.Length; i++) {
            orbSwitchesForLift[i].Close();
        }
    }

    void OpenOrbSwitches() {
        for(int i = 0; i < orbSwitchesForLift.Length; i++) {
            orbSwitchesForLift[i].Open();
        }
    }

    void FixedUpdate()
    {
        // Runs on the physics tick. Once Finished, or once enabled is false, nothing here runs.
        switch(bridgeState) {
            case BridgeState.Idle:
                UpdateIdle();
                break;
            case BridgeState.FoldingOut:
                UpdateFoldingOut();
                break;
        }
    }
}
