/*
 * Watches the flag poles of a KeyHiveWithAmber for a multi-round activation password and, once
 * every round is entered correctly, plays a timed unlock sequence. Start subscribes to each pole
 * and to the hive's reset event, and hands every signal its pole and placement angle.
 * OnFlagPoleActivated collects one full pass over the poles and checks it with CheckInput against
 * the current round. When the last round passes, UnlockSecret saves the secret, plans the signal
 * targets and switches to the Playing state. From then on Update drives UpdateSequence's timeline
 * and a list of per-frame lighting actions that share _currentSunIntensity, until SetComplete ends
 * the sequence once the environment is bright again.
 */
using Welbelor.Save;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs before KeyHiveSuperSecretSignal (order 12), so this Start assigns each signal's owner, pole
/// and rotation before the signals' own Start reads them.
/// </summary>
[DefaultExecutionOrder(10)]
public class KeyHiveSuperSecret : MonoBehaviour
{
    public KeyHiveWithAmber keyHiveWithAmber;
    public AudioSourceController audSecretEntered;
    public AudioSourceController audSecretCompleted;
    /// <summary>
    /// Limits the completion sound to one play for the life of this component; nothing here clears
    /// it.
    /// </summary>
    private bool hasPlayedAudSecretCompleted;

    /// <summary>
    /// One entry per round; when the round index reaches this length, the secret unlocks.
    /// </summary>
    public SuperSecretPasswords[] passwordsArray;
    /// <summary>
    /// When set, a round also matches if the poles are activated in the exact reverse of its
    /// activationOrder.
    /// </summary>
    public bool acceptReverseOrder;
    public bool confirmRounds;
    public LoadGameStateSystem.GameSecrets secretType;

    /// <summary>
    /// Number of poles recorded in the current pass, which is also the next write slot in
    /// _passwordInput.
    /// </summary>
    private int _flagPolesActivated;
    private bool _passwordCompleted;
    /// <summary>
    /// Index of the round being entered; a wrong pass sends it back to 0.
    /// </summary>
    private int _superSecretRound;
    private bool _doingSecretSequence;
    private bool _doingNextRoundBlink;
    private float _timer;

    [Space(5)]
    [Header("SUPER SECRET UNLOCK")]
    [Space(20)]
    public KeyHiveMainSuperSecretSignal mainSignal;
    public List<KeyHiveSuperSecretSignal> signals;
    [Space]
    [SerializeField, Min(0)] public float signalSphereRadius = 4;
    [Space]
    [SerializeField, Min(float.Epsilon)] private float darkenDuration = 3;
    [SerializeField, Range(0, 1)] private float darkenAmount = 0.75f;
    [Space]
    [SerializeField, Min(0)] private float signalMoveUpDelay = 1.5f;
    [SerializeField, Min(0)] private float signalMoveToSphereDelay = 1f;
    [SerializeField, Min(0)] private float signalShrinkDelay = 2f;
    [SerializeField, Min(0)] private float signalBeamStartDelay = 0.5f;
    [SerializeField, Min(0)] private float signalBeamStopDelay = 1f;
    [Space]
    [SerializeField, Min(0)] private float signalBrightenEnvironmentDelay = 0.2f;
    [SerializeField, Min(float.Epsilon)] private float brightenDuration = 1f;
    [Space]
    [SerializeField, Min(0)] private float signalFlashAmount = 2f;
    [SerializeField, Min(0)] private float signalFlashDuration = 0.5f;
    [SerializeField] private AnimationCurve signalFlashCurve = AnimationCurve.Linear(0, 0, 1, 0);

    [Space(5)]
    [Header("CAMERA SHAKE")]
    [Space(20)]
    [SerializeField] private CameraShake.CameraShakeSettingsBase beamStartShake;

    [Space(5)]
    [Header("PARTICLES")]
    [Space(20)]
    [SerializeField] private ParticleSystem shrinkToDotParticles;

    [Space(5)]
    [Header("DEBUG")]
    [Space(20)]
    [SerializeField] private bool debugMessages;
    [SerializeField] private bool debugAlwaysCorrect;

    private float _sunLightStartIntensity;

    /// <summary>
    /// Per-frame actions run by Update while Playing; each returns true when finished and is then
    /// removed.
    /// </summary>
    private List<Func<bool>> _sequenceActions = new List<Func<bool>>();
    private Universe _universe;
    /// <summary>
    /// Poles in the order they were activated during the current pass, one slot per flag pole.
    /// </summary>
    private KeyHiveFlagPole[] _passwordInput;

    private enum State
    {
        Idle,
        Playing,
        Complete
    }
    private State _sequenceState;
    private float _sequenceTime;
    private Vector3 _signalCenter;
    private bool _completeOnNextUpdate;
    /// <summary>
    /// Written by the lighting actions and copied to the sun light at the end of each Playing
    /// frame; if actions overlap, the one later in the list writes last and wins.
    /// </summary>
    private float _currentSunIntensity;

    private void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    private void Start()
    {
        _universe = Universe.GetUniverseInParent(this);
        keyHiveWithAmber.onReset += ResetPassword;

        // Heading of each pole's forward direction in the XZ plane, in radians measured from +X.
        float[] poleAngles = new float[keyHiveWithAmber.flagPoles.Count];
        for (int i = 0; i < poleAngles.Length; i++)
        {
            Vector3 d = Vector3.Normalize(keyHiveWithAmber.flagPoles[i].transform.forward);
            poleAngles[i] = Mathf.Atan2(d.z, d.x);

            keyHiveWithAmber.flagPoles[i].poleActivated += OnFlagPoleActivated;
        }
        // Signals are dealt to poles round-robin, and p counts completed passes over the poles,
        // cycling through three 120-degree offsets that are all shifted by 60 degrees. With 3
        // poles and 6 signals, signals 0-2 sit at their pole's heading +60 degrees and signals 3-5
        // at +180 degrees.
        int p = 0;
        for (int i = 0, f = 0; i < signals.Count; i++)
        {
            signals[i].keyHiveSuperSecret = this;
            signals[i].flagPole = keyHiveWithAmber.flagPoles[f];
            signals[i].flagPoleRotation = poleAngles[f] + p * (Mathf.PI * 2f / 3f) + Mathf.PI / 3f;
            f = (f + 1) % keyHiveWithAmber.flagPoles.Count;
            if (f == 0) p = (p + 1) % 3;
        }

        _passwordInput = new KeyHiveFlagPole[keyHiveWithAmber.flagPoles.Count];
    }

    private void OnDestroy()
    {
        keyHiveWithAmber.onReset -= ResetPassword;

        foreach (KeyHiveFlagPole pole in keyHiveWithAmber.flagPoles)
            pole.poleActivated -= OnFlagPoleActivated;
    }

    private void OnFlagPoleActivated(KeyHiveFlagPole currentFlagPole)
    {
        // After the unlock, further activations are ignored.
        if (_passwordCompleted) return;

        // Records poles in arrival order; the same pole activated twice fills two slots.
        _passwordInput[_flagPolesActivated] = currentFlagPole;

        _flagPolesActivated++;
        // Waits until a whole pass, one entry per pole, has been collected.
        if (_flagPolesActivated < keyHiveWithAmber.flagPoles.Count) return;

        // The counter restarts for the next pass whether or not this one is correct.
        _flagPolesActivated = 0;

        if (CheckInput(_superSecretRound))
        {
            _superSecretRound++;
            if (_superSecretRound == passwordsArray.Length)
            {
                UnlockSecret();
            }
            else
            {
                NextRound();
            }
        }
        else
        {
            // A wrong pass restarts the whole password from the first round, not just the current
            // round.
            _superSecretRound = 0;
        }
    }

    /// <summary>
    /// Compares the pass with the round's activationOrder, which holds indices into flagPoles and
    /// needs at least one entry per pole. With order {0, 2, 1}, the pass 0, 2, 1 always matches,
    /// and 1, 2, 0 also matches when acceptReverseOrder is set.
    /// </summary>
    private bool CheckInput(int roundIndex)
    {
        if (acceptReverseOrder)
        {
            bool reverseCorrectInput = true;
            int length = _passwordInput.Length;
            for (int i = 0; i < length; i++)
            {
                // Reads the order from its end, so slot i is checked against the mirrored entry.
                int activateIndex = passwordsArray[roundIndex].activationOrder[(length - i - 1)];
                KeyHiveFlagPole activateObject = keyHiveWithAmber.flagPoles[activateIndex];

                if (_passwordInput[i] != activateObject)
                {
                    reverseCorrectInput = false;
                    break;
                }
            }

            // A failed reverse check falls through to the normal-order check.
            if (reverseCorrectInput) return true;
        }

        int normalLength = _passwordInput.Length;
        for (int i = 0; i < normalLength; i++)
        {
            int activateIndex = passwordsArray[roundIndex].activationOrder[i];
            KeyHiveFlagPole activateObject = keyHiveWithAmber.flagPoles[activateIndex];

            if (_passwordInput[i] != activateObject)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Drops a partly entered pass but keeps the round index; it is subscribed to the hive's
    /// onReset in Start.
    /// </summary>
    public void ResetPassword()
    {
        _flagPolesActivated = 0;
    }

    /// <summary>
    /// Intermediate rounds only give feedback: the confirm sound plays when confirmRounds is set.
    /// </summary>
    private void NextRound()
    {
        if (confirmRounds)
            Audio.Play(audSecretEntered, this);
    }


    /// <summary>
    /// Locks the hive's reset, plans the signal flight, records the sun intensity that the lighting
    /// actions ease from and back to, and starts the timeline at time 0. Setting _passwordCompleted
    /// here makes OnFlagPoleActivated ignore input during and after the sequence.
    /// </summary>
    private void UnlockSecret()
    {
        keyHiveWithAmber.SetResetActive(false);
        SetSignalsTargetPosition();
        _sunLightStartIntensity = _universe.sunLight.intensity;
        _sequenceState = State.Playing;
        _sequenceTime = 0;

        _passwordCompleted = true;

        // Records the secret of the configured type with the save system.
        SaveSystem.Instance.TriggerSavePoint(secretType);
    }

    /// <summary>
    /// Gives each signal a rise target, the shared centre and its own direction on the sphere.
    /// </summary>
    private void SetSignalsTargetPosition()
    {
        float[] heights = new float[signals.Count];
        float minHeight = float.MaxValue;
        float maxHeight = float.MinValue;
        for (int i = 0; i < heights.Length; i++)
        {
            heights[i] = UnityEngine.Random.Range(-1.5f, 1.5f);
            if (heights[i] < minHeight)
            {
                minHeight = heights[i];
            }
            if (heights[i] > maxHeight)
            {
                maxHeight = heights[i];
            }
        }

        // The random offsets are stretched so the lowest and highest always span the full -1.5 to
        // 1.5. For draws 0.2, -0.4 and 1.0, the value 0.2 maps to (0.6 / 1.4) * 3 - 1.5 = -0.21,
        // then to 4.79 after the lift of 5.
        for (int i = 0; i < heights.Length; i++)
        {
            heights[i] = Remap(heights[i], minHeight, maxHeight, -1.5f, 1.5f);
            heights[i] += 5f;
        }

        // The centre is the mean pole position, raised 5 units.
        _signalCenter = Vector3.zero;
        foreach (KeyHiveFlagPole pole in keyHiveWithAmber.flagPoles)
        {
            _signalCenter += pole.transform.position;
        }
        _signalCenter /= keyHiveWithAmber.flagPoles.Count;
        _signalCenter.y += 5;

        Vector3[] spherePoints = GetFibonacciPointsOnSphere(signals.Count);

        for (int i = 0; i < signals.Count; i++)
        {
            signals[i].targetPosition = new Vector3(signals[i].startPosition.x, signals[i].startPosition.y + heights[i], signals[i].startPosition.z);
            signals[i].centerPosition = _signalCenter;
            signals[i].sphereDirection = spherePoints[i];
        }
    }

    /// <summary>
    /// Linear map of value from [from1, to1] onto [from2, to2]; for example, 0 in [-1, 1] maps to
    /// 0.5 in [0, 1].
    /// </summary>
    private static float Remap(float value, float from1, float to1, float from2, float to2)
    {
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }

    private void Update()
    {
        // Test shortcut: the O key runs the unlock directly, but only when cheats and debug
        // messages are both on.
        if (Cheat.cheatsEnabled && debugMessages && UnityEngine.Input.GetKeyUp(KeyCode.O))
        {
            UnlockSecret();
        }

        if (_completeOnNextUpdate)
        {
            SetPasswordComplete();
            return;
        }

        if (_sequenceState == State.Playing)
        {
            UpdateSequence();

            // Stepping i back after a removal keeps the following action from being skipped.
            for (int i = 0; i < _sequenceActions.Count; i++)
            {
                bool complete = _sequenceActions[i]();
                if (complete)
                {
                    _sequenceActions.RemoveAt(i);
                    i--;
                }
            }

            // Only written while Playing, so after SetComplete the sun keeps its last value, which
            // BrightenEnvironment leaves at the recorded start intensity.
            _universe.sunLight.intensity = _currentSunIntensity;
        }
    }

    /// <summary>
    /// Puts every pole in its finished state with its code light on.
    /// </summary>
    void SetPasswordComplete()
    {
        _passwordCompleted = true;
        for (int i = 0; i < keyHiveWithAmber.flagPoles.Count; i++)
        {
            keyHiveWithAmber.flagPoles[i].SetLoad_Finished();
            keyHiveWithAmber.flagPoles[i].TurnOnCodeLight();
        }
    }

    /// <summary>
    /// Eases the sun from its recorded start to the fixed level 1 - darkenAmount (0.25 with the
    /// default 0.75) over darkenDuration. The curve reads _sequenceTime, which matches this
    /// action's own clock because the action is added and first run on the timeline's first frame.
    /// </summary>
    private void DarkenEnvironment()
    {
        float time = 0;
        float duration = darkenDuration;
        Func<bool> action = () =>
        {
            time += Time.deltaTime;
            float t = EaseInOutCubic(Mathf.Clamp01(_sequenceTime / darkenDuration));
            _currentSunIntensity = Mathf.Lerp(_sunLightStartIntensity, 1 - darkenAmount, t);
            if (time >= duration) return true; else return false;
        };
        _sequenceActions.Add(action);
    }

    /// <summary>
    /// Starts from whatever intensity the sun has when the flash begins and blends toward
    /// signalFlashAmount times the start intensity, weighted by signalFlashCurve. The default curve
    /// stays at 0, so no flash shows until the curve is edited.
    /// </summary>
    private void FlashEnvironment()
    {
        float time = 0;
        float duration = signalFlashDuration;
        float sunIntensity = _currentSunIntensity;
        float sunNewIntensity = _sunLightStartIntensity * signalFlashAmount;
        Func<bool> action = () =>
        {
            time += Time.deltaTime;
            float t = signalFlashCurve.Evaluate(time / duration);
            _currentSunIntensity = Mathf.Lerp(sunIntensity, sunNewIntensity, t);
            if (time >= duration) return true; else return false;
        };
        _sequenceActions.Add(action);
    }

    /// <summary>
    /// Runs the darken curve backwards, from 1 - darkenAmount up to the recorded start intensity,
    /// then finishes the sequence through SetComplete.
    /// </summary>
    private void BrightenEnvironment()
    {
        float time = 0;
        float duration = brightenDuration;
        Func<bool> action = () =>
        {
            time += Time.deltaTime;
            float t = 1f - EaseInOutCubic(Mathf.Clamp01(time / duration));
            _currentSunIntensity = Mathf.Lerp(_sunLightStartIntensity, 1 - darkenAmount, t);
            if (time >= duration)
            {
                SetComplete();
                return true;
            }
            return false;
        };
        _sequenceActions.Add(action);
    }

    /// <summary>
    /// Advances the sequence clock and fires each step once, on the frame its cumulative time is
    /// crossed. With the default delays the steps are: darken at 0 s, rise at 1.5 s, move to sphere
    /// at 2.5 s, shrink at 4.5 s, beam on at 5.0 s, beam off at 6.0 s and brighten at 6.2 s.
    /// </summary>
    private void UpdateSequence()
    {
        _sequenceTime += Time.deltaTime;

        // True only on the frame where the previous clock was at or below time and the current one
        // is above it; for example, a frame going from 1.4 to 1.6 crosses 1.5. Zero delays make
        // several steps fire in the same frame, in the order listed.
        bool PassedTime(float time)
        {
            return _sequenceTime - Time.deltaTime <= time && _sequenceTime > time;
        }

        if (PassedTime(0))
        {
            DarkenEnvironment();
        }

        float delay = signalMoveUpDelay;
        if (PassedTime(delay))
        {
            if (!hasPlayedAudSecretCompleted)
            {
                Audio.Play(audSecretCompleted, this);
                hasPlayedAudSecretCompleted = true;
            }

            for (int i = 0; i < signals.Count; i++)
                signals[i].MoveUp(UnityEngine.Random.Range(0, 0.6f));
        }

        delay += signalMoveToSphereDelay;
        if (PassedTime(delay))
        {
            for (int i = 0; i < signals.Count; i++)
                signals[i].MoveToSphere(UnityEngine.Random.Range(0, 0.3f));
        }

        delay += signalShrinkDelay;
        if (PassedTime(delay))
        {
            // Shrinks every signal's sphere to radius 0.1 over 0.05 s, staggered by up to 0.4 s.
            foreach (KeyHiveSuperSecretSignal signal in signals)
                signal.ShrinkSphere(0.1f, 0.05f, UnityEngine.Random.Range(0f, 0.4f));

            if (shrinkToDotParticles != null)
            {
                shrinkToDotParticles.transform.position = _signalCenter;
                shrinkToDotParticles.Play();
            }
        }

        delay += signalBeamStartDelay;
        if (PassedTime(delay))
        {
            mainSignal.Appear(_signalCenter);
            mainSignal.StartBeam();
            FlashEnvironment();

            if (beamStartShake != null)
                CameraShake.CameraShakeManager.Shake(beamStartShake);

            // The individual signals are hidden once the main signal's beam takes over.
            foreach (KeyHiveSuperSecretSignal signal in signals)
                signal.gameObject.SetActive(false);
        }

        delay += signalBeamStopDelay;
        if (PassedTime(delay))
        {
            mainSignal.StopBeam();
        }

        delay += signalBrightenEnvironmentDelay;
        if (PassedTime(delay))
        {
            BrightenEnvironment();
        }
    }

    /// <summary>
    /// Hands control back to the hive and stops the Playing updates.
    /// </summary>
    private void SetComplete()
    {
        keyHiveWithAmber.SetResetActive(true);
        keyHiveWithAmber.Reset();
        _sequenceState = State.Complete;
    }

    #region Easing Functions
    private static float EaseOutQuad(float x) => 1 - (1 - x) * (1 - x);
    private static float EaseOutCubic(float x) => 1 - (1 - x) * (1 - x) * (1 - x);
    /// <summary>
    /// EaseInOutCubic maps 0.25 to 0.0625 and 0.75 to 0.9375.
    /// </summary>
    private static float EaseInOutCubic(float x) => x < 0.5f ? 4 * x * x * x : 1 - ((-2 * x + 2) * (-2 * x + 2) * (-2 * x + 2)) / 2;
    private static float EaseOutQuart(float x) => 1 - ((1 - x) * (1 - x) * (1 - x) * (1 - x));
    #endregion

    /// <summary>
    /// Spreads samples unit vectors over a sphere. The y value steps evenly from 1 down to -1, and
    /// each point turns by a fixed angle around the vertical axis, with t as the ring radius at
    /// that height so every vector has length 1. For three samples the first and last points are
    /// (0, 1, 0) and (0, -1, 0).
    /// </summary>
    private static Vector3[] GetFibonacciPointsOnSphere(int samples)
    {
        float max = samples - 1;
        Vector3[] points = new Vector3[samples];

        for (int i = 0; i < samples; i++)
        {
            float z = 1f - (i / max) * 2f;
            float t = Mathf.Sqrt(1f - z * z);
            float a = 3.883222f * i;
            points[i] = new Vector3(Mathf.Cos(a) * t, z, Mathf.Sin(a) * t);
        }

        return points;
    }

    /// <summary>
    /// Password of one round: indices into keyHiveWithAmber.flagPoles in the required activation
    /// order.
    /// </summary>
    [Serializable]
    public struct SuperSecretPasswords
    {
        public int[] activationOrder;
    }
}
