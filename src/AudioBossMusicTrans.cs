/*
 * Drives music for the Transversium boss: it plays one-shot sources when the boss's audio state
 * changes and feeds a global intensity parameter. Start resolves AudioBossTransversium through
 * refAudioBoss, seeds the old position and takes the intensity lock that OnDestroy releases.
 * Update polls the audio state each frame; in Stage2 intensity follows the boss's rotation speed,
 * otherwise it follows filtered translation speed until the fight is complete.
 */
using UnityEngine;

public class AudioBossMusicTrans : UniverseBehaviour
{
    public AudioParamGlobalExclusive paramIntensity;
    public float intensityScaleStage1 = 1.8f;
    public float intensityScaleState2 = 1.0f;
    public GuidReference refAudioBoss;
    public AudioSourceController audMusic;
    public AudioSourceController audStage1;
    public AudioSourceController audFlyup;
    public AudioSourceController audStage2;
    public AudioSourceController audWaiting;
    public AudioSourceController audDamaged;
    public AudioSourceController audDeath;
    public AudioSourceController audEject;

    /// <summary>
    /// Each frame's raw speed passes through this filter before being scaled into intensity.
    /// </summary>
    FilterMedian3 speedFilter = new FilterMedian3();

    /// <summary>
    /// Starts at the enum's default value, so if the first polled state equals it no sound is
    /// played for it.
    /// </summary>
    AudioBossTransversium.AudioState audioStateLast;
    Vector3 posOld;
    AudioBossTransversium audioBoss;

    float debugSpeed;
    float debugSpeedFiltered;
    float debugRotationSpeed;

    private void Awake()
    {
        this.SleepUntilScenesLoaded();
    }

    void OnDestroy()
    {
        paramIntensity.Unlock(this);
    }

    void Start()
    {
        if (refAudioBoss.gameObject)
        {

            audioBoss = refAudioBoss.gameObject.GetComponent<AudioBossTransversium>();

            if (audioBoss.GetBoss())
            {
                posOld = audioBoss.GetBoss().transform.position;
            }

            // The lock is taken only when the boss audio resolves.
            paramIntensity.Lock(this);
        }
    }

    void Update()
    {
        // audioBoss is only assigned when refAudioBoss resolves in Start; Update returns early
        // without it.
        if (!audioBoss)
        {
            return;
        }

        BossTransversium boss = audioBoss.GetBoss();

        if (!boss)
        {
            return;
        }

        AudioBossTransversium.AudioState audioState = audioBoss.GetAudioState();

        if (audioState != audioStateLast)
        {
            HandleAudioStateChange(audioState);
            audioStateLast = audioState;
        }

        // Stage2 scales rotation speed by intensityScaleState2 without clamping and returns before
        // position tracking, so posOld keeps its last earlier value.
        if(audioState == AudioBossTransversium.AudioState.Stage2)
        {
            debugRotationSpeed = audioBoss.GetRotationSpeed();
            paramIntensity.Set(debugRotationSpeed * intensityScaleState2, this);
            return;
        }

        // Once the fight is complete, intensity is no longer written and keeps its last value.
        if (audioState != AudioBossTransversium.AudioState.BossFightComplete)
        {
            float dT = Time.deltaTime;

            if (dT > 0)
            {
                Vector3 pos = boss.transform.position;
                Vector3 velocity = pos - posOld;
                // A 0.5 unit move over a 1/60 s frame gives 0.5, then times 1.8 is 0.9 before
                // clamping.
                float speed = velocity.magnitude * (1f / 60f) / dT;
                float filteredSpeed = speedFilter.Process(speed);

                paramIntensity.Set(Mathf.Clamp01(filteredSpeed * intensityScaleStage1), this);

                posOld = pos;

                debugSpeed = speed;
                debugSpeedFiltered = filteredSpeed;
            }
        }
    }

    void HandleAudioStateChange(AudioBossTransversium.AudioState newState)
    {
        switch (newState)
        {
            // Wakeup and Attack share the stage-one source; states not listed here play nothing.
            case AudioBossTransversium.AudioState.Wakeup:
                Audio.Play(audStage1, this);
                break;
            case AudioBossTransversium.AudioState.Attack:
                Audio.Play(audStage1, this);
                break;
            case AudioBossTransversium.AudioState.GrabEject:
                Audio.Play(audEject, this);
                break;
            case AudioBossTransversium.AudioState.Damaged:
                Audio.Play(audDamaged, this);
                break;
            case AudioBossTransversium.AudioState.FlyUp:
                Audio.Play(audFlyup, this);
                break;
            case AudioBossTransversium.AudioState.CloseShields:
                Audio.Play(audStage2, this);
                break;
            case AudioBossTransversium.AudioState.Death:
                Audio.Play(audDeath, this);
                break;
        }
    }

    /// <summary>
    /// Reports the values from the latest Update for runtime inspection.
    /// </summary>
    [RuntimeInfo]
    string ToDebugString()
    {
        return $"speed: {debugSpeed}\nspeed filtered: {debugSpeedFiltered}\nrot speed: {debugRotationSpeed}";
    }
}
