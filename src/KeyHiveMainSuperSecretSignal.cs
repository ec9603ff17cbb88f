/*
 * Plays a staged beam effect through a small state machine. Appear scales the object up from zero
 * at a given position. StartBeam widens the beam particles and fades a flare in over
 * beamStartDuration, then moves on by itself to a steady beam. StopBeam narrows the beam, halts
 * emission and ends in Complete. Only the Appearing, StartBeam and StopBeam states have per-frame
 * work; the others just wait for the next public call.
 */
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Runs after scripts with lower execution order in each frame.
/// </summary>
[DefaultExecutionOrder(11)]
public class KeyHiveMainSuperSecretSignal : MonoBehaviour
{
    private enum State
    {
        Idle,
        Appearing,
        StartBeam,
        Beam,
        StopBeam,
        Complete,
    }

    [SerializeField] 
    private Renderer flare;
    [SerializeField] 
    private ParticleSystem flareParticles;
    [SerializeField] 
    private ParticleSystem beamParticles;

    [Space]
    [SerializeField] 
    private float appearDuration = 0.5f;
    [SerializeField] 
    private AnimationCurve appearCurve = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);

    [Space]
    [SerializeField] 
    private float beamStartDuration = 1.0f;
    [SerializeField] 
    private AnimationCurve beamStartCurve = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);
    /// <summary>
    /// Used in StartBeam to blend the flare from black toward its stored color.
    /// </summary>
    [SerializeField] 
    private AnimationCurve flareCurve = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 0.0f);

    [Space]
    [SerializeField] 
    private float beamStopDuration = 0.25f;
    [SerializeField] 
    private AnimationCurve beamStopCurve = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);

    private static readonly int _Color = Shader.PropertyToID("_Color");
    
    private State _state;
    private float _stateTime;

    private Vector3 _startScale;

    private Material _flareMaterial;
    private Color _flareStartColor;

    private void Start()
    {
        _startScale = transform.localScale;
        
        // Create flare material instance
        _flareMaterial = new Material(flare.sharedMaterial);
        _flareMaterial.name += " (Instance)";
        flare.sharedMaterial = _flareMaterial;
        _flareStartColor = _flareMaterial.GetColor(_Color);
        // The flare starts black, and its authored color is kept for the StartBeam fade.
        _flareMaterial.SetColor(_Color, Color.black);
        
        // Clear flare
        flare.gameObject.SetActive(false);
        
        // Deactivates the object, so nothing shows or updates until Appear is called.
        SetIdle();
    }

    private void OnDestroy()
    {
        if (_flareMaterial != null) { Destroy(_flareMaterial); }
    }

    private void Update()
    {
        // The elapsed time also counts up in Idle, Beam and Complete, but nothing in those states
        // reads it.
        _stateTime += Time.deltaTime;
        
        switch (_state)
        {
            case State.Appearing:
                UpdateAppearing();
                break;
            case State.StartBeam:
                UpdateStartBeam();
                break;
            case State.StopBeam:
                UpdateStopBeam();
                break;
        }
    }

    private void SetIdle()
    {
        transform.localScale = _startScale * 0.001f;
        
        gameObject.SetActive(false);
        
        _stateTime = 0.0f;
        _state = State.Idle;
    }

    private void SetAppearing()
    {
        gameObject.SetActive(true);
        transform.localScale = _startScale * 0.001f;
        
        if (flareParticles != null)
        {
            flareParticles.Play(true);
        }
        
        _stateTime = 0.0f;
        _state = State.Appearing;
    }

    private void UpdateAppearing()
    {
        float frac = Mathf.Clamp01(_stateTime / appearDuration);
        // This scales from zero even though SetAppearing leaves it at 0.001 of the start scale.
        // Appearing does not advance on its own; it holds full scale until StartBeam.
        transform.localScale = Vector3.Lerp(Vector3.zero, _startScale, appearCurve.Evaluate(frac));
    }

    private void SetStartBeam()
    {
        transform.localScale = _startScale;
        
        beamParticles.Play(true);
        var scale = beamParticles.transform.localScale;
        // Only x and z are narrowed, so the beam keeps its length and widens from a sliver.
        scale.x = scale.z = 0.001f;
        beamParticles.transform.localScale = scale;
        
        flare.gameObject.SetActive(true);

        _stateTime = 0.0f;
        _state = State.StartBeam;
    }

    private void UpdateStartBeam()
    {
        if (_stateTime > beamStartDuration)
        {
            SetBeam();
            return;
        }

        float frac = Mathf.Clamp01(_stateTime / beamStartDuration);
        float scaleCurveFrac = beamStartCurve.Evaluate(frac);
        
        var scale = beamParticles.transform.localScale;
        // Mathf.Max keeps the width above zero even when the curve evaluates to 0 or below.
        scale.x = scale.z = Mathf.Max(float.Epsilon, Mathf.LerpUnclamped(0f, 1, scaleCurveFrac));
        beamParticles.transform.localScale = scale;

        _flareMaterial.SetColor(_Color, Color.Lerp(Color.black, _flareStartColor, flareCurve.Evaluate(frac)));
    }

    private void SetBeam()
    {
        // The flare is shown only during the start phase. The steady beam has no update and lasts
        // until StopBeam.
        flare.gameObject.SetActive(false);
        beamParticles.transform.localScale = Vector3.one;
        
        _stateTime = 0.0f;
        _state = State.Beam;
    }

    private void SetStopBeam()
    {
        _stateTime = 0.0f;
        _state = State.StopBeam;
    }

    private void UpdateStopBeam()
    {
        // This is true only on the frame where the elapsed time crosses half the duration, so
        // emission stops once. With the default 0.25 s, that happens at 0.125 s.
        if ((_stateTime - Time.deltaTime) < (beamStopDuration / 2.0f) && (_stateTime >= (beamStopDuration / 2.0f)))
        {
            // Stop emitting new beam particles when we are halfway into the stop duration.
            beamParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }
        
        if (_stateTime > beamStopDuration)
        {
            SetComplete();
            return;
        }

        float frac = Mathf.Clamp01(_stateTime / beamStopDuration);
        float scaleCurveFrac = beamStopCurve.Evaluate(frac);
        
        var scale = beamParticles.transform.localScale;
        // The width goes from 1 toward 0 along beamStopCurve. It is clamped above zero, just as it
        // is when the beam starts.
        scale.x = scale.z = Mathf.Max(float.Epsilon, Mathf.LerpUnclamped(1f, 0, scaleCurveFrac));
        beamParticles.transform.localScale = scale;
    }

    private void SetComplete()
    {
        // Emission is stopped again here, and the flare particles are stopped too. Particles
        // already emitted can still finish.
        beamParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        if (flareParticles != null)
        {
            flareParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }
        
        _stateTime = 0.0f;
        _state = State.Complete;
    }

    /// <summary>
    /// The public calls switch states directly without checking the current state.
    /// </summary>
    public void Appear(Vector3 position)
    {
        transform.position = position;
        SetAppearing();
    }

    public void StartBeam()
    {
        SetStartBeam();
    }

    public void StopBeam()
    {
        SetStopBeam();
    }
}
