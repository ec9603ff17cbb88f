using UnityEngine;

public class Sun_StarSeed_Indicator : MonoBehaviour
{
    /// <summary>
    /// Copied once in Start, then again every LateUpdate unless the state is inactive: the
    /// indicator takes its position and looks along its forward vector.
    /// </summary>
    public Transform followTarget;
    [Header("Indicator Orb")]
    [SerializeField] private Renderer orbIndicatorRenderer;
    [SerializeField, ColorUsage(true, true)] private Color emissionColor;
    [Header("Inactive")]
    [Space]
    [SerializeField, Min(0f)] private float inactiveDelay = 0f;
    [Header("Error")]
    [Space]
    [SerializeField, Min(0f)] private float errorDelay = 0f;
    [Space]
    [SerializeField] private float errorScale = 0.25f;
    [SerializeField] private float errorBlipScale = 1.25f;
    [SerializeField, Min(0.001f)] private float errorBlipTransitionDuration = 0.3f;
    /// <summary>
    /// Seconds between error blip toggles, run as a repeating loop; Start sums them into the loop
    /// period that GetNextErrorTime uses.
    /// </summary>
    [SerializeField] private float[] errorSequence = { 0.3f, 0.1f, 0.6f, 0.4f, 0.2f, 0.5f };
    [SerializeField] private Material errorMaterial;
    [Space]
    [SerializeField] private float errorSpin = 180f;
    [SerializeField] private Vector3 errorSpinAxis = Vector3.up;
    [Header("Correct")]
    [Space]
    [SerializeField, Min(0f)] private float correctDelay = 0f;
    [Header("Code Complete")]
    [Space]
    [SerializeField, Min(0f)] private float codeCompleteDelay = 0f;
    [Space]
    [SerializeField, Min(0f)] private float codeCompleteBlinkDelay = 0f;
    [SerializeField, Min(0f)] private float codeCompleteBlinkDuration = 3f;
    [SerializeField, Min(0f)] private float codeCompleteBlinkFrequency = 5f;
    /// <summary>
    /// Must be above zero because deltaTime is divided by it.
    /// </summary>
    [SerializeField, Min(float.Epsilon)] private float codeCompleteBlinkTransition = 0.1f;
    /// <summary>
    /// Read by AnimateOrbShake with seconds since entering correct or code complete, over the first
    /// second only; it multiplies the orb's starting scale.
    /// </summary>
    [SerializeField] private AnimationCurve orbGlareScaleCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 1f);
    /// <summary>
    /// Sets how far a blink dims: at 0.5, emission and flare alpha swing between half and full.
    /// </summary>
    [SerializeField, Range(0f, 1f)] private float codeCompleteBlinkDimming = 0.5f;
    [Header("Flare")]
    [Space]
    [SerializeField] private Renderer flare;
    [SerializeField, Min(0.001f)] private float flareTransitionDuration = 0.5f;
    /// <summary>
    /// The flicker sine is remapped into this range and written to the flare shader's
    /// _FlareProperties.w.
    /// </summary>
    [SerializeField] private Vector2 flareMinMax = new Vector2(0.8f, 1.1f);
    [SerializeField] private float flareFlickerFrequency = 10f;
    [Space]
    [SerializeField] private float flareGlareAmount = 2f;
    [SerializeField] private float flareGlareScale = 2f;
    [SerializeField] private AnimationCurve flareGlareCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 0f);
    [SerializeField] private AnimationCurve flareGlareAlphaCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 0f);
    [Header("Moons")]
    [Space]
    [SerializeField, Min(0.001f)] private float moonTransitionDuration = 0.5f;
    [SerializeField] private Moon[] moons;
    [Header("Particles")]
    [Space]
    [SerializeField] private ParticleSystem errorParticles;
    [Header("Transition")]
    [Space]
    [SerializeField, Min(0.001f)] private float orbScaleTransitionDuration = 0.5f;
    [SerializeField, Min(0.001f)] private float orbColorTransitionDuration = 0.5f;
    [SerializeField, Min(0.001f)] private float orbSpinTransitionDuration = 0.5f;
    [Header("Audio")]
    public AudioSourceController audIncorrect;
    public AudioSourceController audCorrect;

    [System.Serializable]
    private class Moon
    {
        public Transform transform;
        [System.NonSerialized] public float distance;
        [System.NonSerialized] public float angle;
        /// <summary>
        /// Added straight to the radian angle every frame, so the unit is radians per second.
        /// </summary>
        public float rotationSpeed = 25f;
        /// <summary>
        /// Overwritten in Start with the moon's authored local x scale, which is the size it grows
        /// back to.
        /// </summary>
        [System.NonSerialized] public float startScale = 0.06f;
    }

    /// <summary>
    /// Scale that hidden moons shrink to and grow from.
    /// </summary>
    private static readonly Vector3 nearZero = new Vector3(0.001f, 0.001f, 0.001f);

    /// <summary>
    /// Defaults to 0, which is State.inactive, so the indicator starts inactive without SetInactive
    /// having run.
    /// </summary>
    private State _state;
    /// <summary>
    /// State.unknown means nothing is queued.
    /// </summary>
    private State _nextState = State.unknown;
    /// <summary>
    /// Seconds since the last Set* call. On the frame a state is applied it is 0, and most helpers
    /// skip their early exit so that frame always writes values.
    /// </summary>
    private float _stateTimer;
    private float _nextStateRemaining;
    private Material _orbMaterial;
    private Material _flareMaterial;
    private Vector3 _flareScale;
    /// <summary>
    /// Random phase for the flare flicker, so separate indicators flicker out of step.
    /// </summary>
    private float _timeOffset;
    private bool _isErrorBlip;
    private float _errorScaleFrac = 0f;
    /// <summary>
    /// 1 is the orb's starting scale, 0 is errorScale.
    /// </summary>
    private float _orbScaleFrac = 1f;
    private float _errorBlipFrac = 0f;
    private int _errorSequenceIndex = 0;
    private float _errorSequenceDuration = 0;
    private float _nextErrorTime = 0;
    private Vector3 _orbStartPos;
    private Quaternion _orbStartRotation;
    private Vector3 _orbStartScale;
    private float _orbSpinFrac = 0;
    /// <summary>
    /// 1 is the material's starting base colour, 0 is black.
    /// </summary>
    private float _orbColorFrac = 1f;
    /// <summary>
    /// 0 is the starting emission colour, 1 is emissionColor.
    /// </summary>
    private float _orbEmissionFrac = 0f;
    private Color _orbStartColor;
    private Color _orbStartEmission;
    /// <summary>
    /// CodeComplete sets this to -codeCompleteBlinkDelay. It advances with random jitter, and
    /// blinking runs only while it lies between 0 and codeCompleteBlinkDuration.
    /// </summary>
    private float _correctBlinkTimer;
    private float _correctBlinkFrac;
    private float _flareFrac = 0f;
    private float _moonFrac = 0f;
    private bool _isOpen;
    private float _openTimer = 0f;

    void Start()
    {
        // Snaps into place once, because FollowTarget does nothing in the starting inactive state.
        Quaternion rotation = Quaternion.LookRotation(followTarget.forward, transform.up);
        transform.SetPositionAndRotation(followTarget.position, rotation);

        _timeOffset = UnityEngine.Random.Range(0f, 100f);

        _orbStartPos = orbIndicatorRenderer.transform.localPosition;
        _orbStartRotation = orbIndicatorRenderer.transform.localRotation;
        _orbStartScale = orbIndicatorRenderer.transform.localScale;
        // The orb gets its own copy so colour changes don't reach other renderers using the shared
        // material; OnDestroy destroys it.
        _orbMaterial = new Material(orbIndicatorRenderer.sharedMaterial);
        _orbMaterial.name += " (Instance)";
        orbIndicatorRenderer.sharedMaterial = _orbMaterial;

        _orbStartColor = _orbMaterial.GetColor(Props.BaseColor);
        _orbStartEmission = _orbMaterial.GetColor(Props.EmissionColor);

        // ----- Moons -------
        foreach (Moon moon in moons)
        {
            Vector3 pos = moon.transform.localPosition;

            // Converts local XY into radius and angle, which AnimateMoons uses to rotate the moon
            // around the local Z axis.
            moon.distance = Mathf.Sqrt(pos.x * pos.x + pos.y * pos.y);
            moon.angle = Mathf.Acos(pos.x / moon.distance);

            moon.startScale = moon.transform.localScale.x;
            // Moons start hidden and grow only when a state animates them toward 1.
            moon.transform.localScale = nearZero;
        }

        // ----- Flare -------
        _flareMaterial = new Material(flare.sharedMaterial);
        flare.sharedMaterial = _flareMaterial;

        Color flareColor = _flareMaterial.GetColor(Props.Color);
        // The flare starts fully transparent.
        flareColor.a = 0f;
        _flareMaterial.SetColor(Props.Color, flareColor);

        _flareScale = flare.transform.localScale;

        // Loop period for the error blips; with the default entries it is 2.1 seconds.
        _errorSequenceDuration = 0;
        foreach (var errorDuration in errorSequence)
        {
            _errorSequenceDuration += errorDuration;
        }
    }

    /// <summary>
    /// Destroys the material copies made in Start.
    /// </summary>
    void OnDestroy()
    {
        if (_orbMaterial != null)
        {
            Destroy(_orbMaterial);
        }

        if (_flareMaterial != null)
        {
            Destroy(_flareMaterial);
        }
    }

    /// <summary>
    /// Queues inactive after inactiveDelay. A repeat call while inactive is already pending returns
    /// early, so its delay isn't restarted. Another Show* call replaces the pending state.
    /// </summary>
    public void ShowInactive()
    {
        if (_nextState == State.inactive)
        {
            return;
        }

        _nextState = State.inactive;
        _nextStateRemaining = inactiveDelay;
    }

    /// <summary>
    /// Applies inactive: resets the state timer and orb position, clears error particles and stops
    /// both sounds. It does nothing if the indicator is already inactive.
    /// </summary>
    private void SetInactive()
    {
        if (_state == State.inactive)
        {
            return;
        }

        _stateTimer = 0f;
        _state = State.inactive;
        orbIndicatorRenderer.transform.localPosition = _orbStartPos;

        if (errorParticles != null)
        {
            errorParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }

        Audio.Stop(audCorrect, this);
        Audio.Stop(audIncorrect, this);
        
    }

    public void ShowError()
    {
        if (_nextState == State.error)
        {
            return;
        }

        _nextState = State.error;
        _nextStateRemaining = errorDelay;
    }

    /// <summary>
    /// Applies error and restarts the blip loop from the current time with the blip off. It then
    /// starts the particles and the incorrect sound.
    /// </summary>
    private void SetError()
    {
        if (_state == State.error)
        {
            return;
        }

        _stateTimer = 0f;
        _state = State.error;
        orbIndicatorRenderer.transform.localPosition = _orbStartPos;
        _errorSequenceIndex = 0;
        _nextErrorTime = GetNextErrorTime();
        _isErrorBlip = false;

        if (errorParticles != null)
        {
            errorParticles.Play(true);
        }

        Audio.Play(audIncorrect, this);
    }

    public void ShowCorrect()
    {
        if (_nextState == State.correct)
        {
            return;
        }

        _nextState = State.correct;
        _nextStateRemaining = correctDelay;
    }

    private void SetCorrect()
    {
        if (_state == State.correct)
        {
            return;
        }

        _stateTimer = 0f;
        _state = State.correct;
        orbIndicatorRenderer.transform.localPosition = _orbStartPos;

        if (errorParticles != null)
        {
            errorParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }

        Audio.Play(audCorrect, this);
    }

    /// <summary>
    /// Besides queuing code complete, it starts the blink countdown right away. That countdown runs
    /// alongside codeCompleteDelay, so blinking begins about codeCompleteBlinkDelay after this
    /// call, not after the state applies. For example, with delays of 1 and 2, the state applies at
    /// 1 s and blinking starts near 2 s.
    /// </summary>
    public void CodeComplete()
    {
        if (_nextState == State.codeComplete)
        {
            return;
        }

        _nextState = State.codeComplete;
        _nextStateRemaining = codeCompleteDelay;
        _correctBlinkTimer = -codeCompleteBlinkDelay;

    }

    private void SetCodeComplete()
    {
        if (_state == State.codeComplete)
        {
            return;
        }
        // The blink starts from full brightness.
        _correctBlinkFrac = 1f;
        _stateTimer = 0f;
        _state = State.codeComplete;
        orbIndicatorRenderer.transform.localPosition = _orbStartPos;

        if (errorParticles != null)
        {
            errorParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        }
    }

    /// <summary>
    /// Order matters: follow, count down, apply any pending state, animate, then advance the
    /// timers. This way the Update* run on the frame a state applies sees _stateTimer at 0.
    /// </summary>
    private void LateUpdate()
    {
        FollowTarget();

        _nextStateRemaining -= Time.deltaTime;
        // A state queued with errorDelay 0.5 is applied on the first frame after about half a
        // second has passed.
        if (_nextState != State.unknown && _nextStateRemaining <= 0f)
        {
            switch (_nextState)
            {
                case State.inactive:
                    SetInactive();
                    break;
                case State.error:
                    SetError();
                    break;
                case State.correct:
                    SetCorrect();
                    break;
                case State.codeComplete:
                    SetCodeComplete();
                    break;
            }

            // Clearing it makes the next Show* call of the same state queue again.
            _nextState = State.unknown;
        }

        switch (_state)
        {
            case State.inactive:
                UpdateInactive();
                break;
            case State.error:
                UpdateError();
                break;
            case State.correct:
                UpdateCorrect();
                break;
            case State.codeComplete:
                UpdateCodeComplete();
                break;
        }

        _stateTimer += Time.deltaTime;
        // Random 0.8x to 1.2x speed per frame, so blink timing drifts slightly.
        _correctBlinkTimer += Time.deltaTime * UnityEngine.Random.Range(0.8f, 1.2f);
    }

    private void UpdateInactive()
    {
        AnimateMoons(0f);
        AnimateOrbScale(1f);
        AnimateSpin(0f);
        AnimateOrbColor(1f, false);
        AnimateFlare(0f, false);
    }

    private void UpdateError()
    {
        if (_stateTimer < 0f)
        {
            return;
        }

        AnimateMoons(0f);
        // In error the moons hide, the orb shrinks to errorScale and spins, and its colour goes to
        // black before the swap to errorMaterial.
        AnimateOrbScale(0f);
        AnimateSpin(1f);
        AnimateError();
        AnimateOrbColor(0f, false);
        AnimateFlare(0f, false);
    }

    private void UpdateCorrect()
    {
        if (_stateTimer < 0f)
        {
            return;
        }

        AnimateMoons(1f);
        AnimateOrbScale(1f);
        AnimateSpin(0f);
        AnimateOrbColor(1f, true);
        // Called after AnimateOrbScale, so during the first second its scale overrides that one.
        AnimateOrbShake();
        AnimateFlare(1f, true);
    }

    private void UpdateCodeComplete()
    {
        AnimateMoons(1f);
        AnimateOrbScale(1f);
        AnimateSpin(0f);
        AnimateOrbColor(1f, true);
        AnimateOrbShake();
        // After OpenGate, the flare fades out and the blink stops.
        if (_isOpen)
        {
            _openTimer += Time.deltaTime;
            FadeOutFlare();
        }
        else
        {
            AnimateFlare(1f, true);
            AnimateCorrectBlink();
        }
        
    }
    /// <summary>
    /// Only UpdateCodeComplete reads the flag, and no shown code clears it.
    /// </summary>
    public void OpenGate()
    {
        _isOpen = true;
        _openTimer = 0f;
    }

    private void FollowTarget()
    {
        if (_state == State.inactive)
        {
            return;
        }

        Quaternion rotation = Quaternion.LookRotation(followTarget.forward, transform.up);
        transform.SetPositionAndRotation(followTarget.position, rotation);
    }

    private void AnimateMoons(float target)
    {
        // Skips the work once the moons are fully hidden and stay hidden, except on a state's
        // first frame.
        if (_stateTimer > 0f && target <= 0f && _moonFrac <= 0f)
        {
            return;
        }

        _moonFrac = Mathf.MoveTowards(_moonFrac, target, Time.deltaTime / moonTransitionDuration);
        float frac = EaseInOutCubic(_moonFrac);

        foreach (Moon moon in moons)
        {
            moon.transform.localScale = Vector3.LerpUnclamped(nearZero, Vector3.one * moon.startScale, frac);
            moon.angle += moon.rotationSpeed * Time.deltaTime;

            // Wraps the angle back into the -π..π range. For example, 3.3 becomes 3.3 % π − π ≈
            // −2.98, the same direction.
            if (moon.angle > Mathf.PI)
            {
                moon.angle = (moon.angle % Mathf.PI) - Mathf.PI;
            }
            else if (moon.angle < -Mathf.PI)
            {
                moon.angle = (moon.angle % -Mathf.PI) + Mathf.PI;
            }

            // Only x and y are rewritten, so the moon's local z stays as authored.
            Vector3 pos = moon.transform.localPosition;
            pos.x = Mathf.Cos(moon.angle) * moon.distance;
            pos.y = Mathf.Sin(moon.angle) * moon.distance;
            moon.transform.localPosition = pos;
        }
    }

    private void AnimateOrbScale(float target)
    {
        // Stops writing once the orb is settled at full scale. With target 0 it keeps writing
        // every frame, and AnimateError relies on that.
        if (_stateTimer > 0f && _orbScaleFrac >= 1f && target >= 1f)
        {
            return;
        }

        _orbScaleFrac = Mathf.MoveTowards(_orbScaleFrac, target, Time.deltaTime / orbScaleTransitionDuration);
        float frac = EaseInOutCubic(_orbScaleFrac);
        // Eased fraction 0 gives a uniform errorScale; 1 gives the starting scale.
        Vector3 pos = Vector3.LerpUnclamped(errorScale * Vector3.one, _orbStartScale, frac);
        orbIndicatorRenderer.transform.localScale = pos;
    }

    private void AnimateOrbShake()
    {
        // Runs only during the first second of the state, plus one frame so the final
        // zero-amplitude position is written.
        if (_stateTimer - Time.deltaTime > 1f)
        {
            return;
        }

        // The shake amplitude fades from 0.07 at 0 s to 0 at 1 s; at 0.5 s it is 0.035.
        float frac = Mathf.InverseLerp(1f, 0f, _stateTimer);

        Vector3 startPos = _orbStartPos;
        startPos.x += Mathf.Sin(Time.time * 47f) * 0.07f * frac;
        startPos.y += Mathf.Sin(Time.time * 63f) * 0.07f * frac;
        orbIndicatorRenderer.transform.localPosition = startPos;

        Vector3 scale = _orbStartScale * orbGlareScaleCurve.Evaluate(_stateTimer / 1f);
        orbIndicatorRenderer.transform.localScale = scale;
    }

    private void AnimateError()
    {
        // Acts only once the orb has fully shrunk, except on the state's first frame.
        if (_stateTimer > 0f && _orbScaleFrac > 0f)
        {
            return;
        }

        if (Time.time >= _nextErrorTime)
        {
            // On reaching each sequence boundary, the blip toggles and the next boundary is looked
            // up.
            _errorSequenceIndex = (_errorSequenceIndex + 1) % errorSequence.Length;
            _nextErrorTime = GetNextErrorTime();
            _isErrorBlip = !_isErrorBlip;
        }

        float frac = EaseInOutCubic(_errorBlipFrac);
        _errorBlipFrac = Mathf.MoveTowards(_errorBlipFrac, _isErrorBlip ? 1f : 0f, Time.deltaTime / errorBlipTransitionDuration);

        // Multiplies the scale that AnimateOrbScale rewrote this frame, so it doesn't build up
        // across frames. With errorBlipScale 1.25 and eased fraction 1, the orb is 1.25x
        // errorScale.
        orbIndicatorRenderer.transform.localScale *= Mathf.LerpUnclamped(1f, errorBlipScale, frac);
    }

    /// <summary>
    /// Returns early once both colour and emission have settled, except on a state's first frame.
    /// </summary>
    private void AnimateOrbColor(float target, bool isCorrect)
    {
        if (_stateTimer > 0f)
        {
            if (Mathf.Approximately(_orbColorFrac, target))
            {
                if (Mathf.Approximately(_orbEmissionFrac, isCorrect ? 1f : 0f))
                {
                    return;
                }
            }
        }

        // When leaving full black, puts the instance material back in place of errorMaterial
        // before the colour is animated.
        if (target >= 1f && _orbColorFrac <= 0f)
        {
            orbIndicatorRenderer.sharedMaterial = _orbMaterial;
        }

        _orbColorFrac = Mathf.MoveTowards(_orbColorFrac, target, Time.deltaTime / orbColorTransitionDuration);
        _orbEmissionFrac = Mathf.MoveTowards(_orbEmissionFrac, isCorrect ? 1f : 0f, Time.deltaTime / orbColorTransitionDuration);

        Color col = Color.LerpUnclamped(Color.black, _orbStartColor, EaseInOutCubic(_orbColorFrac));
        Color emissionCol = Color.LerpUnclamped(_orbStartEmission, emissionColor, EaseInOutCubic(_orbEmissionFrac));
        _orbMaterial.SetColor(Props.BaseColor, col);
        _orbMaterial.SetColor(Props.EmissionColor, emissionCol);

        // When fully black, the renderer switches to errorMaterial, so the error look uses that
        // material rather than the tinted copy.
        if (target <= 0f && _orbColorFrac <= 0f)
        {
            orbIndicatorRenderer.sharedMaterial = errorMaterial;
        }
    }

    /// <summary>
    /// With isCorrect, the flare's alpha and glare scale follow the curves over _stateTimer, and
    /// _flareFrac only tracks progress. Otherwise the alpha is the eased _flareFrac.
    /// </summary>
    private void AnimateFlare(float target, bool isCorrect)
    {
        if (_stateTimer > 0f && _flareFrac <= 0f && target <= 0f)
        {
            return;
        }

        float glareScale = isCorrect ? flareGlareCurve.Evaluate(_stateTimer) : 0f;
        // For example, a glare curve value of 0.5 with flareGlareScale 2 doubles the flare's base
        // scale.
        flare.transform.localScale = _flareScale * (1f + glareScale * flareGlareScale);

        _flareFrac = Mathf.MoveTowards(_flareFrac, target, Time.deltaTime / flareTransitionDuration);

        Color col = _flareMaterial.GetColor(Props.Color);
        col.a = isCorrect ? flareGlareAlphaCurve.Evaluate(_stateTimer) : EaseInOutCubic(_flareFrac);
        _flareMaterial.SetColor(Props.Color, col);

        float t = Mathf.Sin(Time.time * flareFlickerFrequency + _timeOffset);
        Vector4 flareProps = _flareMaterial.GetVector(Props.FlareProperties);
        // With the default range and t = 0, the value is 0.95. Glare 0.5 with flareGlareAmount 2
        // divides it by 2, giving 0.475.
        flareProps.w = Remap(t, -1f, 1f, flareMinMax.x, flareMinMax.y) / (1f + glareScale * flareGlareAmount);
        _flareMaterial.SetVector(Props.FlareProperties, flareProps);
    }

    /// <summary>
    /// Runs after AnimateOrbColor and AnimateFlare in code complete, overwriting the emission and
    /// flare alpha they set. It idles before the blink window and after it, once back at full
    /// brightness.
    /// </summary>
    private void AnimateCorrectBlink()
    {
        if (_stateTimer > 0f)
        {
            if (_correctBlinkTimer < 0f || _correctBlinkTimer > codeCompleteBlinkDuration && _correctBlinkFrac >= 1f)
            {
                return;
            }
        }

        // Inside the window, the first half of each cycle dims. At frequency 5 a cycle is 0.2 s:
        // 0.1 s dim, then 0.1 s bright.
        float blinkTarget = _correctBlinkTimer >= 0f && _correctBlinkTimer <= codeCompleteBlinkDuration
            && Mathf.Repeat(_correctBlinkTimer * codeCompleteBlinkFrequency, 1f) < 0.5f ? 0f : 1f;
        _correctBlinkFrac = Mathf.MoveTowards(_correctBlinkFrac, blinkTarget, Time.deltaTime / codeCompleteBlinkTransition);

        float frac = EaseInOutCubic(_correctBlinkFrac);
        frac = Remap(frac, 0f, 1f, 1f - codeCompleteBlinkDimming, 1f);

        Color emissionCol = Color.LerpUnclamped(_orbStartEmission, emissionColor, frac);
        _orbMaterial.SetColor(Props.EmissionColor, emissionCol);

        Color col = _flareMaterial.GetColor(Props.Color);
        col.a = frac;
        _flareMaterial.SetColor(Props.Color, col);
    }

    /// <summary>
    /// Turns the orb up to half a turn around errorSpinAxis, in errorSpin's direction, scaled by
    /// |errorSpin|/180. For example, errorSpin 90 blends halfway and ends at 90°. It has no
    /// first-frame exception; it stops once the fraction reaches its target.
    /// </summary>
    private void AnimateSpin(float targetFrac)
    {
        if (Mathf.Approximately(_orbSpinFrac, targetFrac))
        {
            return;
        }

        _orbSpinFrac = Mathf.MoveTowards(_orbSpinFrac, targetFrac, Time.deltaTime / orbSpinTransitionDuration);

        Quaternion endRotation = Quaternion.AngleAxis(180f * Mathf.Sign(errorSpin), errorSpinAxis) * _orbStartRotation;
        float dampFrac = Mathf.Abs(errorSpin / 180f);
        orbIndicatorRenderer.transform.localRotation = Quaternion.SlerpUnclamped(_orbStartRotation, endRotation, EaseInCubic(_orbSpinFrac) * dampFrac);
    }

    /// <summary>
    /// Holds the flare for 2 s after OpenGate, then fades it over 2.5 s with a slower flicker and
    /// no glare. It stops writing once the flare is gone.
    /// </summary>
    private void FadeOutFlare()
    {
        if (_flareFrac <= 0f)
        {
            return;
        }

        if (_openTimer > 2f)
        {
            _flareFrac = Mathf.MoveTowards(_flareFrac, 0f, Time.deltaTime / 2.5f);
        }
        float frac = EaseInOutCubic(_flareFrac);

        Color col = _flareMaterial.GetColor(Props.Color);
        col.a = frac;
        _flareMaterial.SetColor(Props.Color, col);

        float t = Mathf.Sin(Time.time * 3f + _timeOffset);
        Vector4 flareProps = _flareMaterial.GetVector(Props.FlareProperties);
        flareProps.w = Remap(t, -1f, 1f, flareMinMax.x, flareMinMax.y);
        _flareMaterial.SetVector(Props.FlareProperties, flareProps);
    }

    /// <summary>
    /// Returns the absolute time of the next boundary in the repeating sequence. With the defaults
    /// (period 2.1) at Time.time 5.0, the loop time is 0.8. The running totals 0.3, 0.4 and 1.0
    /// stop at 1.0, so the result is 5.0 − 0.8 + 1.0 = 5.2.
    /// </summary>
    private float GetNextErrorTime()
    {
        float relativeTime = Time.time % _errorSequenceDuration;
        float cumulativeTime = 0f;
        for (int i = 0; i < errorSequence.Length; i++)
        {
            cumulativeTime += errorSequence[i];
            if (cumulativeTime > relativeTime)
            {
                break;
            }
        }

        return Time.time - relativeTime + cumulativeTime;
    }

    /// <summary>
    /// Maps 0..1 to 0..1 along an S-curve, for example 0.25 → 0.0625 and 0.75 → 0.9375.
    /// </summary>
    private static float EaseInOutCubic(float t)
    {
        float p = (-2f * t + 2f);
        return t < 0.5f ? (4 * t * t * t) : (1f - p * p * p * 0.5f);
    }

    private static float EaseInCubic(float t)
    {
        return t * t * t;
    }

    /// <summary>
    /// Linear remap, for example Remap(0, −1, 1, 0.8, 1.1) = 0.95.
    /// </summary>
    private static float Remap(float value, float from1, float to1, float from2, float to2)
    {
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }

    /// <summary>
    /// Shader property IDs looked up once and reused by every material call.
    /// </summary>
    private static class Props
    {
        public static readonly int Color = Shader.PropertyToID("_Color");
        public static readonly int BaseColor = Shader.PropertyToID("_BaseColor");
        public static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");
        public static readonly int FlareProperties = Shader.PropertyToID("_FlareProperties");
    }

    /// <summary>
    /// unknown is used only as the "nothing queued" marker for _nextState.
    /// </summary>
    private enum State
    {
        unknown = -1,
        inactive = 0,
        error = 1,
        correct = 2,
        codeComplete = 3
    }
}
