/*
 * Drives the sound for the Transversium boss fight. Each frame it polls the boss and turns changes
 * into sounds played or stopped, global events and continuous parameter updates. Start creates a
 * follow transform for the drone-seek sound and collects the rotate-blob sources. Init runs lazily
 * from Update once the boss reference resolves: it attaches the boss sounds to the boss pelvis and
 * registers this component with the boss. Update compares the boss state, pooping flag and bomb
 * beetle state with the cached BossAudioState, and HandleBossStateChange maps each boss state
 * change to an AudioState that HandleAudioStateChange acts on. During the frame, drones report
 * seek fractions through SetDroneSeekFrac, and LateUpdate applies the highest one and then clears
 * the cache.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using FMODUnity;

public class AudioBossTransversium : UniverseBehaviour
{
    [Header("Boss")]
    public GuidReference bossRef;
    public float rotationSpeedScale;
    /// <summary>
    /// Upper bound used to turn boss.rotationSpeed into the 0..1 ratio sent to the Stage2 rotation
    /// parameters: a speed of 6 with a max of 12 gives 0.5, and any speed above the max gives 1.
    /// </summary>
    public float maxRotationSpeed;

    [Header("Boss Sounds")]

    public Transform      bossSounds;
    public AudioSourceController      audMusic;
    public AudioSourceController      audIntoArena;
    public AudioSourceController      audBossWakeUp;
    public AudioSourceController      audBossAttack;
    public AudioSourceController      audBossAttackStop;
    public AudioSourceController      audBossFastAttack;
    public AudioSourceController      audBossSpawn;
    public AudioSourceController      audBossQuickFlap;
    public AudioSourceController      audBossLand;
    public AudioSourceController      audBossCloseShields;
    public AudioSourceController      audLaunchDrones;
    public AudioSourceController      audExpandBlobs;
    public AudioSourceController      audExplodeNoHit;
    public AudioSourceController      audDronesRelease;
    public AudioSourceController      audPlayerCaught;
    public AudioSourceController      audCaughtTaunt;
    public AudioSourceController      audBombHitByBoss;
    public AudioSourceController      audPlayerCaugtInTrail;
    [Space()]
    public AudioSourceController      audBossDamaged01;
    public AudioSourceController      audBossDamaged02;
    public AudioSourceController      audBossDefeated;
    public AudioSourceController      audOrbImpact;

    [Header("BOB Attenuation")]
    [ParamRef]
    public string bobAttenParameterName;
    /// <summary>
    /// Resolved in Start from bobAttenParameterName; Update pushes the envelope's value into it on
    /// every frame while bobAttenEnvelope is running.
    /// </summary>
    private AudioParameterGlobal  paramBobAtten;
    public AudioEnv               bobAttenEnvelope;

    [Space()]
    public AudioSourceController      audPreDashScream;

    [Space()]
    public AudioSourceController      audDroneAttatch;
    public AudioSourceController      audDroneShatter;
    public AudioSourceController      audDroneSeek;
    /// <summary>
    /// Set by SetIsDronesSeeking; it records the last value passed in.
    /// </summary>
    private bool            _isDroneSeekPlaying;
    /// <summary>
    /// Seconds spent in flyToCenter after which the close-shields sound plays, measured by Update
    /// from the last boss state change.
    /// </summary>
    public float closeShieldsDelay = 6f;
    /// <summary>
    /// Seconds in flyToCenter after which the launch-drones sound plays; it must exceed
    /// closeShieldsDelay, or the close-shields window in Update never opens.
    /// </summary>
    public float launchDronesDelay = 7f;

    [SerializeField]
    [ReadOnly]
    private Transform       droneSeekTransform;

    private AudioParameter  paramDroneSeekFrac;

    [Space()]
    public AudioSourceController  audRotateBlob01;
    public AudioSourceController  audRotateBlob02;
    public AudioSourceController  audRotateBlob03;
    public AudioSourceController  audRotateBlob04;
    /// <summary>
    /// Filled in Start from the children of audRotateBlob01's parent; index i pairs with
    /// rotateSpeedParams[i] and, once four blobs are set, with outerBlobs[i].
    /// </summary>
    private AudioSourceController[] rotateBlobAscs;
    private AudioParameter[] rotateSpeedParams;
    public AudioSourceController  audCaughtPlayerInBlob;

    [Space()]
    public AudioSourceController  audRotateDrone;
    private AudioParameter        paramRotateIntensity;

    public AudioSourceController  audRotateScrape;
    private AudioParameter        paramRotateSpeed;

    [Space()]
    public UniverseEvent evtBossWakeUp;
    public UniverseEvent evtBossStage2;
    public UniverseEvent evtBossFightFinished;
    public UniverseEvent evtBossGrabEject;
    public UniverseEvent evtBossFlyUp;


    [Header("Environment Sounds")]
    public AudioSourceController  audBossEnv;

    /// <summary>
    /// Set to Time.time whenever Update sees a new boss state, so the flyToCenter delays count from
    /// that moment.
    /// </summary>
    private float timeLastBossStateChange = -1f;

    [Header("Anim Events")]
    public AnimEventHandler animEventHandler;

    /// <summary>
    /// Last values this component acted on; Update compares the live values against these so that
    /// each handler runs only once per change.
    /// </summary>
    private BossAudioState state;
    private AudioParameter paramCrawlSpeed;
    private BossTransversium                    boss;
    private BossTranversiumDrone[]              drones;
    private BombBeetle                          bombBeetle;
    private bool isAwake;
    private BossTransversiumTrailBlob[]         outerBlobs;
    /// <summary>
    /// Next free slot in outerBlobs; the FlyUp audio state resets it to 0 so the next four
    /// SetOuterTrailBlob calls refill the array from the start.
    /// </summary>
    private int                                 blobIndex;
    /// <summary>
    /// A value of -1 means no report this frame, so any fraction of 0 or above wins the first
    /// comparison in SetDroneSeekFrac.
    /// </summary>
    private float _highestDroneSeekFrac = -1f;
    /// <summary>
    /// Raised by SetDroneSeekFrac and cleared at the end of each LateUpdate.
    /// </summary>
    private bool  _updateDroneSeekParamThisFrame;
    private BossTranversiumDrone _leadingDrone;

    private void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this, null);
    }

    private void Start()
    {
        //
        // Create a transform that will positioned at the end of the drone pinchers
        // This is the position that our drone seek audio source will use to determine our pan and attenuation positions
        //

        droneSeekTransform = new GameObject().transform;
        droneSeekTransform.name = "DroneAudioPosition";
        // Parented under the drone-seek source so the helper object lives in the same hierarchy as
        // that source.
        droneSeekTransform.transform.parent = audDroneSeek.transform;

        // Four slots, filled in call order by SetOuterTrailBlob.
        this.outerBlobs = new BossTransversiumTrailBlob[4];

        paramBobAtten = AudioGlobals.instance.system.GetGlobalParameter(this.bobAttenParameterName);

        if(audRotateBlob01 != null)
        {
            rotateBlobAscs = new AudioSourceController[4];
            rotateSpeedParams = new AudioParameter[4];

            int i = 0;
            // Every controller under audRotateBlob01's parent is taken in child order, so the four
            // slots follow the hierarchy rather than the audRotateBlob02-04 fields.
            AudioSourceController[] controllers = audRotateBlob01.transform.parent.GetComponentsInChildren<AudioSourceController>();
            foreach(AudioSourceController asc in controllers)
            {
                rotateBlobAscs[i] = asc;
                i++;
            }
        }
        else
        {
            // Without a rotate-blob source there is nothing to build parameters for, so setup ends
            // here.
            return;
        }

        for(int i = 0; i < this.rotateSpeedParams.Length; i++)
        {
            // Each blob source gets its own frac_filtered parameter at the same index, and Update
            // sets all of them to the same speed ratio.
            rotateSpeedParams[i] = new AudioParameter(rotateBlobAscs[i], "frac_filtered", this);
        }

    }

    private void Init()
    {
        // Returns until the guid reference resolves; Update keeps calling Init every frame while
        // boss is still null.
        if(bossRef.gameObject == null)
        {
            return;
        }

        boss = bossRef.gameObject.GetComponent<BossTransversium>();
        UnityEngine.Transform pelvis = boss.bossAnimator.pelvis;
        List<AudioSourceController> bossAudioControllers = new List<AudioSourceController>(8);
        // Collects every controller under bossSounds and points them all at the pelvis, so these
        // sounds track the animated body rather than the boss root.
        bossSounds.GetComponentsInChildren(bossAudioControllers);
        for(int i = 0, count = bossAudioControllers.Count; i < count; i++)
        {
            bossAudioControllers[i].transformToFollow = pelvis;
        }

        bombBeetle = boss.bombBeetle;
        // The bomb-hit sound follows the beetle instead, overriding the pelvis if the controller
        // sits under bossSounds.
        audBombHitByBoss.SetTransformToFollow(bombBeetle.transform);

        this.paramDroneSeekFrac              = new AudioParameter(audDroneSeek, "frac", this);
        this.paramRotateIntensity            = new AudioParameter(audRotateDrone, "tra_boss_rotate_filtered", this);
        // Created after the boss resolves; Update reads paramRotateIntensity and paramRotateSpeed
        // only once boss is set, and LateUpdate reads paramDroneSeekFrac only after a drone has
        // reported.
        this.paramRotateSpeed                = new AudioParameter(audRotateScrape, "frac_filtered", this);
        
        this.boss.AssignAudioBoss(this);

        //
        // Initialize the drone seek transform position to the boss
        // (the drones all go to the same place anyway)
        this.droneSeekTransform.position = boss.transform.position;

        // Finalize behavior
        audDroneSeek.transformToFollow = droneSeekTransform;
    }

    private void Update()
    {
        // Lazy setup: the boss may resolve after Start, so Init is retried each frame until boss
        // is assigned.
        if (boss == null && bossRef.gameObject != null)
        {
            Init();
        }

        if(boss == null)
        {
            return;
        }

        BossTransversium.MyState bossState   = boss.GetBossState();

        //if we haven't woken up and we aren't sleeping, we must have woken up.
        if(!isAwake && bossState != BossTransversium.MyState.sleeping)
        {
            // This only ever latches to true; nothing shown here clears it.
            isAwake = true;
        }

        float t = Time.time;

        if (bossState != state.bossState)
        {
            // The handler runs before state.bossState is overwritten, and the bomb beetle handler
            // further down sees the new value.
            HandleBossStateChange(bossState, boss.isWakingUp);
            state.bossState = bossState;
            timeLastBossStateChange = t;
        }

        float timeSinceBossStateChange = t - timeLastBossStateChange;

        if(state.audioState == AudioBossTransversium.AudioState.Stage2)
        {
            // Example: rotationSpeed 9 with maxRotationSpeed 12 gives 0.75; a negative speed
            // clamps to 0.
            float speedRatio = Mathf.Clamp(boss.rotationSpeed, 0, this.maxRotationSpeed) / this.maxRotationSpeed;
            this.paramRotateIntensity.Set(speedRatio);
            this.paramRotateSpeed.Set(speedRatio);

            for(int i = 0; i < this.rotateSpeedParams.Length; i++)
            {
                this.rotateSpeedParams[i].Set(speedRatio);
            }
        

            // Stored for GetRotationSpeed, which returns the last Stage2 value even after Stage2
            // ends.
            state.rotationSpeed = speedRatio;
        }

        bool isPooping = boss.isPooping;
        // Only edges trigger a sound: the spawn sound plays on the rise and stops on the fall.
        if (isPooping != state.isPooping)
        {
            HandlePooping(isPooping);
            state.isPooping = isPooping;
        }

        if (bombBeetle.state != state.bombBeetleState)
        {
            HandleBombBeetleStateChange(bombBeetle.state);
            state.bombBeetleState = bombBeetle.state;
        }

        // Do these after flying attacks are processed.
        if (bossState == BossTransversium.MyState.flyToCenter)
        {
            if (timeSinceBossStateChange > launchDronesDelay)
            {
                if(state.audioState != AudioBossTransversium.AudioState.LaunchDrones)
                {
                    HandleAudioStateChange(AudioState.LaunchDrones);
                }
            }
            else if (timeSinceBossStateChange > closeShieldsDelay 
                     &&
                    timeSinceBossStateChange < launchDronesDelay)
            {
                if(state.audioState != AudioBossTransversium.AudioState.CloseShields)
                {
                    HandleAudioStateChange(AudioState.CloseShields);
                }
            }
        }

        // If our attenuation coefficient is moving, set the next value
        if(this.bobAttenEnvelope.IsRunning())
        {
            this.paramBobAtten.Set(
                this.bobAttenEnvelope.EvaluateEnvelope()
            );
        }
    }

    public float GetRotationSpeed()
    {
        // The 0..1 ratio last computed while in Stage2.
        return state.rotationSpeed;
    }

    public AudioState GetAudioState()
    {
        return state.audioState;
    }

    public BossTransversium GetBoss()
    {
        return boss;
    }

    /// <summary>
    /// Plays and stops the sounds for the entered audio state and raises its events, then records
    /// the state. Idle, IdleBomb, BossFightComplete and Unknown have no case, so they are only
    /// recorded.
    /// </summary>
    private void HandleAudioStateChange(AudioState newState)
    {
        string debugString = $"{nameof(AudioState)}: {newState,-21}";
        switch (newState)
        {
            case AudioState.Wakeup:
                Audio.Play(audBossWakeUp, this);
                UniverseEvent.Trigger(this.evtBossWakeUp, this, nameof(this.evtBossWakeUp));
                // Waking the boss silences the environment sound.
                Audio.Stop(this.audBossEnv, this);
                break;
            case AudioState.Damaged:
                Audio.Stop(audBossQuickFlap, this);
                break;
            case AudioState.Hover:
                Audio.Play(audBossQuickFlap, this);
                break;
            case AudioState.Attack:
                Audio.Stop(audBossQuickFlap, this);
                Audio.Play(audBossAttack, this);
                // A flag set by GrabEject and taken by the first Attack that follows, which raises
                // evtBossWakeUp once more and then clears it.
                if (state.ejectedReadyForNextRound)
                {
                    state.ejectedReadyForNextRound = false;
                    UniverseEvent.Trigger(this.evtBossWakeUp, this, nameof(this.evtBossWakeUp));
                }
                break;
            case AudioState.GrabEject:
                Audio.Stop(audBossQuickFlap, this);
                Audio.Stop(this.audRotateDrone, this);
                UniverseEvent.Trigger(this.evtBossGrabEject, this, nameof(this.evtBossGrabEject));
                state.ejectedReadyForNextRound = true;
                break;
            case AudioState.Drones:
                Audio.Play(audDronesRelease, this);
                Audio.Play(audDroneSeek, this);
                Audio.Play(audBossLand, this);
                Audio.Stop(audBossQuickFlap, this);

                break;
            case AudioState.FlyUp:
                UniverseEvent.Trigger(this.evtBossFlyUp, this, nameof(this.evtBossFlyUp));
                // Resets the fill position so the blobs produced after this fly-up take slots 0 to
                // 3 again.
                this.blobIndex = 0;
                break;
            case AudioBossTransversium.AudioState.CloseShields:
                Audio.Play(this.audBossCloseShields, this);
                break;
            case AudioBossTransversium.AudioState.LaunchDrones:
                Audio.Play(this.audLaunchDrones, this);
                break;
            case AudioBossTransversium.AudioState.ExpandBlobs:
                Audio.Play(this.audExpandBlobs, this);
                break;
            case AudioBossTransversium.AudioState.Stage2:
                UniverseEvent.Trigger(this.evtBossStage2, this, nameof(this.evtBossStage2));
                // Starts every rotate-blob source plus the scrape and rotate-drone sounds; Update
                // drives their parameters for as long as the audio state stays Stage2.
                for(int i = 0; i < this.rotateBlobAscs.Length; i++)
                {
                    Audio.Play(this.rotateBlobAscs[i], this);
                }
                Audio.Play(this.audRotateScrape, this);
                Audio.Play(this.audRotateDrone, this);
                break;
            case AudioBossTransversium.AudioState.Death:
                // Stops the same set of sounds that Stage2 started, then raises the fight-finished
                // event.
                Audio.Stop(this.audRotateDrone, this);
                Audio.Stop(this.audRotateScrape, this);
                for(int i = 0; i < this.rotateBlobAscs.Length; i++)
                {
                    Audio.Stop(this.rotateBlobAscs[i], this);
                }
                UniverseEvent.Trigger(this.evtBossFightFinished, this, nameof(this.evtBossFightFinished));
                break;
        }

        // Recorded after the switch for every value, so the Attack case still reads the flags as
        // they were before this change.
        state.audioState = newState;
    }

    /// <summary>
    /// Maps a boss state to an audio state. The wakeup flag splits damaged into Wakeup, for the
    /// first hit that wakes the boss, and Damaged for later hits.
    /// </summary>
    private void HandleBossStateChange(BossTransversium.MyState newState, bool wakeup)
    {
        string debugMsg = $"HandleStateChange: {newState,-21}"; 
        if (wakeup)
        {
            debugMsg += " (wakeup)";
        }
        switch (newState)
        {
            case BossTransversium.MyState.sleeping:
                HandleAudioStateChange(AudioBossTransversium.AudioState.Idle);
                break;
            case BossTransversium.MyState.damaged:
                if(wakeup)
                {
                    HandleAudioStateChange(AudioBossTransversium.AudioState.Wakeup);
                } else {
                    HandleAudioStateChange(AudioBossTransversium.AudioState.Damaged);
                }
                break;
            // Both states share the Hover audio state, so switching directly between them causes
            // no audio state change.
            case BossTransversium.MyState.spin:
            case BossTransversium.MyState.rotateForQuickDash:
                HandleAudioStateChange(AudioBossTransversium.AudioState.Hover);
                break;
            case BossTransversium.MyState.dash:
                HandleAudioStateChange(AudioBossTransversium.AudioState.Attack);
                break;
            case BossTransversium.MyState.chargeDrones:
                HandleAudioStateChange(AudioBossTransversium.AudioState.Drones);
                // Called after the Drones case has started the drone-seek sound; it snaps the seek
                // position to the boss.
                SetIsDronesSeeking(true);
                break;
            case BossTransversium.MyState.warpPlayerOut:
                HandleAudioStateChange(AudioBossTransversium.AudioState.GrabEject);
                break;
            case BossTransversium.MyState.flyToCenter:
                HandleAudioStateChange(AudioBossTransversium.AudioState.FlyUp);
                break;
            case BossTransversium.MyState.shootOutPattern:
                HandleAudioStateChange(AudioBossTransversium.AudioState.ExpandBlobs);
                break;
            case BossTransversium.MyState.rotatePatterns:
                HandleAudioStateChange(AudioBossTransversium.AudioState.Stage2);
                break;
            case BossTransversium.MyState.dying:
                HandleAudioStateChange(AudioBossTransversium.AudioState.Death);
                break;
            case BossTransversium.MyState.dead:
                HandleAudioStateChange(AudioBossTransversium.AudioState.BossFightComplete);
                break;
            case BossTransversium.MyState.finalFormPlayerCaughtPrepareForDash:
                // No AudioState is set here, so state.audioState keeps its previous value while
                // the scrape and blob sources are stopped.
                Audio.Play(audCaughtPlayerInBlob, this);
                Audio.Stop(this.audRotateScrape, this);
                for(int i = 0; i < this.rotateBlobAscs.Length; i++)
                {
                    Audio.Stop(this.rotateBlobAscs[i], this);
                }

                break;
        }
    }

    /// <summary>
    /// The parameter shadows the state field, so the cached struct is reached through this.state;
    /// Update has already stored this frame's boss state there.
    /// </summary>
    private void HandleBombBeetleStateChange(BombBeetle.MyState state)
    {
        BossTransversium.MyState bossState = this.state.bossState;
        switch (state)
        {
            case BombBeetle.MyState.inSand:
                if(bossState == BossTransversium.MyState.sleeping)
                {
                    // A beetle entering the sand switches the audio state only while the boss
                    // sleeps.
                    HandleAudioStateChange(AudioBossTransversium.AudioState.IdleBomb);
                }
                break;
            case BombBeetle.MyState.hitByBoss:
                Audio.Play(audBombHitByBoss, this);
                break;
        }
    }

    private void HandlePooping(bool isPooping)
    {
        if (isPooping)
        {
            Audio.Play(audBossSpawn, this);
        }
        else
        {
            Audio.Stop(audBossSpawn, this);
        }
    }

    /// <summary>
    /// Runs after every Update in the frame, so all drones have already reported through
    /// SetDroneSeekFrac by the time it applies the highest fraction.
    /// </summary>
    private void LateUpdate()
    {
        // Execute the last heard distance value on the boss' drone's audio
        // 
        // This prevents the drone seek audio parameter and
        // position from being updated continuously
        if (this._updateDroneSeekParamThisFrame)
        {
            this.paramDroneSeekFrac.Set(this._highestDroneSeekFrac);
            // Eases toward the leading drone rather than jumping: at 60 fps the factor is about
            // 0.17, so each frame covers about a sixth of the remaining gap.
            this.droneSeekTransform.position = Vector3.Lerp(
                this.droneSeekTransform.position,
                this._leadingDrone.transform.position,
                10f * Time.deltaTime
            );
        }

        // Clean up
        this._highestDroneSeekFrac = -1.0f;
        // Cleared every frame, so if no drone reports in the next frame the parameter and position
        // keep their last values.
        this._updateDroneSeekParamThisFrame = false;

        if (this._leadingDrone != null)
        {
            this._leadingDrone = null;
        }
    }

    public void PlayBossSound(AudioSourceController aud)
    {
        Audio.Play(aud, this);
    }
    
    public void PlayAtPos(AudioSourceController aud, Vector3 pos)
    {
        Audio.PlayAtPos(aud, pos, this);
    }

    public void StopBossSound(AudioSourceController aud)
    {
        Audio.Stop(aud, this);
    }

    /// <summary>
    /// Keeps the highest fraction reported this frame along with the drone that sent it; on a tie
    /// the drone that reported first is kept.
    /// </summary>
    public void SetDroneSeekFrac(float currentFrac, BossTranversiumDrone drone)
    {
        // Cache the fraction that we heard this frame to evaluate
        // after all of the drones have executed their behaviors
        //
        // We check this against the other drone
        // transforms to get the one closest to the 
        // player to get the best results
        if(currentFrac > this._highestDroneSeekFrac)
        {
            this._highestDroneSeekFrac = currentFrac;
            this._leadingDrone = drone;
        }

        // Flag that we want to update the audio parameter this frame
        // during the late update
        this._updateDroneSeekParamThisFrame = true;
    }

    /// <summary>
    /// The flag is stored for both values, but only true moves the position. Clearing it leaves
    /// droneSeekTransform where it was.
    /// </summary>
    public void SetIsDronesSeeking(bool isSeeking)
    {
        // Manage the position of the drone seek audio
        // when it's around the boss' layers
        this._isDroneSeekPlaying = isSeeking;
        
        // Position the drone seek transform near the boss' drone pincher
        //
        // The audio source follows it's parent
        if(isSeeking)
        {
            // Starts the seek sound from the boss, and LateUpdate then eases it toward whichever
            // drone leads.
            this.droneSeekTransform.transform.position = this.boss.transform.position;
        }
    }

    public void StartAttenuationEnvelope()
    {
        // Once the envelope is running, Update evaluates it each frame and sends the result to the
        // global bob attenuation parameter.
        this.bobAttenEnvelope.StartEnvelope(0.0f);
    }

    /// <summary>
    /// Stores blobs in call order. When the fourth one arrives, each rotate-blob source starts
    /// following the blob at the same index. blobIndex must be reset, which FlyUp does, before the
    /// next set of four.
    /// </summary>
    public void SetOuterTrailBlob(BossTransversiumTrailBlob blob)
    {
        outerBlobs[blobIndex] = blob;
        blobIndex++;

        if(blobIndex == outerBlobs.Length)
        {
            // Matches Start, which skips building rotateBlobAscs when this source is missing.
            if(this.audRotateBlob01 == null)
            {
                return;
            }

            for(int i = 0; i < this.rotateBlobAscs.Length; i++)
            {
                this.rotateBlobAscs[i].transformToFollow = this.outerBlobs[i].transform;
            }
        }


    }

    [RuntimeInfo]
    string Info()
    {
        // Exposes the cached audio state as text through the RuntimeInfo attribute.
        return state.ToDebugString();
    }

    public enum AudioState
    {
        Unknown,
        Idle,
        IdleBomb,
        Wakeup,
        Hover,
        Attack,
        GrabEject,
        Damaged,
        Drones,
        FlyUp,
        CloseShields,
        LaunchDrones,
        ExpandBlobs,
        Stage2,
        Death,
        BossFightComplete,
    }

    /// <summary>
    /// Cache of the values last handled by Update.
    /// </summary>
    private struct BossAudioState
    {
        public BossTransversium.MyState bossState;
        public AudioState audioState;
        public BombBeetle.MyState bombBeetleState;
        /// <summary>
        /// Printed one line per drone by ToDebugString when it is non-null.
        /// </summary>
        public BossTranversiumDrone.MyState[] droneStates;
        public bool isPooping;
        public bool ejectedReadyForNextRound;
        public float rotationSpeed;

        public string ToDebugString()
        {
            string s = string.Empty;
            s += $"- audioState: [{audioState}]\n" +
                 $" - bossState: [{bossState}]\n" +
                 $" - isPooping: {isPooping}\n" +
                 $" - ejectedReadyForNextRound: {ejectedReadyForNextRound}\n" +
                 $" - bombBeetleState: {bombBeetleState}\n";
            s += $" - rotationSpeed {rotationSpeed}";
            if (droneStates != null)
            {
                for(int i = 0; i < droneStates.Length; i++)
                {
                    s += $"\n{i:00}. drone: [{droneStates[i]}]";
                }
            }
            else
            {
                s += "No drones";
            }
            return s;
        }
    }
}
