/*
 * Animates two stars orbiting this object's origin and drives their flare shader through a state
 * machine. Start gives each star its own material copy, records the starting flare properties and
 * orbit radius, and enters Idle. Idle circles the stars at a fixed speed while their flare shrinks
 * away. SetMerge speeds them up and pulls them inward as the flare grows to its final look, and
 * SetBurst fades the flare out over a tenth of a second before switching to Hidden, which does
 * nothing. Each Set method resets _stateTimer.
 */
using UnityEngine;

public class SpaceOrb_BinarySystem : MonoBehaviour
{
    [System.Serializable]
    public enum State
    {
        Idle,
        Merge,
        Burst,
        Hidden
    }
    
    [SerializeField] private Transform camera;

    [Space]
    [SerializeField] private float orbitSpeed = 10f;
    [SerializeField] [Min(0f)] private float finalOrbitSpeed = 2000f;
    [Space]
    [SerializeField] private Transform star1;
    [SerializeField] private Renderer starGfx1;
    [Space]
    [SerializeField] private Transform star2;
    [SerializeField] private Renderer starGfx2;

    [Space]
    [SerializeField] private Vector4 finalFlareProperties = new Vector4(0.55f, 0.55f, 0.2f, 2.0f);
    [SerializeField] private float minimumSize = 0.05f;
    [SerializeField] private float finalSize = 2.0f;
    [SerializeField] private AnimationCurve flareScaleDistanceCurve = AnimationCurve.Linear(0f, 1f, 200f, 0.2f);
    
    [SerializeField] private AnimationCurve flareCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    /// <summary>
    /// Serialized, but Start always sets it to Idle through SetIdle.
    /// </summary>
    [SerializeField] [HideInInspector] private State _state;
    private float _stateTimer;
    /// <summary>
    /// Merge length in seconds, replaced on every SetMerge call.
    /// </summary>
    private float _mergeDuration = 2f;
    
    private Vector3 _orbitAxis;
    private Quaternion _orbitTilt;
    private float _currentOrbitSpeed;
    private float _currentAngle;
    private float _initialOrbitDistance;
    
    private Material _starMaterial1;
    private Material _starMaterial2;

    private Vector4 _initialFlareProperties1;
    private Vector4 _initialFlareProperties2;

    private static readonly int _FlareProperties = Shader.PropertyToID("_FlareProperties");
    private static readonly int _Size = Shader.PropertyToID("_Size");

    private void Start()
    {
        // Per-star copies let each flare change without altering the shared asset; OnDestroy
        // destroys them.
        _starMaterial1 = new Material(starGfx1.sharedMaterial);
        _starMaterial2 = new Material(starGfx2.sharedMaterial);
        _starMaterial1.name += " (Instance)";
        _starMaterial2.name += " (Instance)";
        starGfx1.sharedMaterial = _starMaterial1;
        starGfx2.sharedMaterial = _starMaterial2;
        _initialFlareProperties1 = _starMaterial1.GetVector(_FlareProperties);
        _initialFlareProperties2 = _starMaterial2.GetVector(_FlareProperties);

        _initialOrbitDistance = star1.localPosition.magnitude;
        // The orbit axis is perpendicular to both the line between the stars and the local forward
        // direction, and _orbitTilt turns the XY circle used below so its normal lies along that
        // axis.
        _orbitAxis = Vector3.Cross(star1.localPosition - star2.localPosition, transform.InverseTransformDirection(transform.forward));
        _orbitTilt = Quaternion.LookRotation(_orbitAxis);
        _currentOrbitSpeed = orbitSpeed;
        
        SetIdle();
    }

    private void OnDestroy()
    {
        if (_starMaterial1 != null) Destroy(_starMaterial1);
        if (_starMaterial2 != null) Destroy(_starMaterial2);
    }

    private void Update()
    {
        _stateTimer += Time.deltaTime;
        
        switch (_state)
        {
            case State.Idle:
                Idle();
                break;
            case State.Merge:
                Merge();
                break;
            case State.Burst:
                Burst();
                break;
            case State.Hidden:
                Hidden();
                break;
            default:
                return;
        }
    }

    public void SetIdle()
    {
        _currentOrbitSpeed = orbitSpeed;
        _starMaterial1.SetVector(_FlareProperties, _initialFlareProperties1);
        _starMaterial1.SetFloat(_Size, 0f);
        _starMaterial2.SetVector(_FlareProperties, _initialFlareProperties2);
        _starMaterial2.SetFloat(_Size, 0f);
        _stateTimer = 0f;
        _state = State.Idle;
    }

    private void Idle()
    {
        _currentAngle += _currentOrbitSpeed * Time.deltaTime;
        // Angles are in radians, so orbitSpeed is radians per second; star2 sits opposite star1,
        // so both circle the origin at the same radius.
        Vector3 pos = _orbitTilt * new Vector3(Mathf.Cos(_currentAngle), Mathf.Sin(_currentAngle), 0f) * _initialOrbitDistance;
        star1.localPosition = pos;
        star2.localPosition = -pos;

        const float flareFadeInDuration = 0.7f;
        // This runs one more frame after 0.7 seconds so the clamped t reaches 1 and the flare ends
        // at size zero; at 0.35 seconds the size multiplier is 0.5.
        if (_stateTimer - Time.deltaTime <= flareFadeInDuration)
        {
            float t = Mathf.Clamp01(_stateTimer / flareFadeInDuration);
            SetFlareSize(1f - t);
        }
    }

    public void SetMerge(float duration)
    {
        _mergeDuration = duration;
        _stateTimer = 0f;
        _state = State.Merge;
    }

    private void Merge()
    {
        float t = Mathf.Clamp01(_stateTimer / _mergeDuration);

        // early exit if _stateTimer was already outside expected range before this update
        if ((_stateTimer - Time.deltaTime) > _mergeDuration) return;
        
        // Example: with a 2 second merge, at 1 second t is 0.5, the speed is 10 + 1990 × 0.5 =
        // 1005 and the radius is half the starting one; at t = 1 the stars meet at the origin.
        _currentOrbitSpeed = Mathf.LerpUnclamped(orbitSpeed, finalOrbitSpeed, t);
        _currentAngle += _currentOrbitSpeed * Time.deltaTime;
        float pDistance = _initialOrbitDistance * (1f - t);
        Vector3 pos = _orbitTilt * new Vector3(Mathf.Cos(_currentAngle), Mathf.Sin(_currentAngle), 0f) * pDistance;
        star1.localPosition = pos;
        star2.localPosition = -pos;

        // flareCurve reshapes progress for the flare only, while speed and radius follow the
        // linear t.
        float flareT = flareCurve.Evaluate(t);
        _starMaterial1.SetVector(_FlareProperties, Vector4.LerpUnclamped(_initialFlareProperties1, finalFlareProperties, flareT));
        _starMaterial2.SetVector(_FlareProperties, Vector4.LerpUnclamped(_initialFlareProperties2, finalFlareProperties, flareT));
        SetFlareSize(flareT);
    }

    public void SetBurst()
    {
        _stateTimer = 0f;
        _state = State.Burst;
    }

    private void Burst()
    {
        const float flareFadeOutDuration = 0.1f;
        
        // InverseLerp clamps to 0..1; at 0.05 seconds the flare is halfway back to its starting
        // properties and at half size, and once t reaches 1 the state becomes Hidden.
        float t = Mathf.InverseLerp(0f, flareFadeOutDuration, _stateTimer);
        _starMaterial1.SetVector(_FlareProperties, Vector4.LerpUnclamped(finalFlareProperties, _initialFlareProperties1, t));
        _starMaterial2.SetVector(_FlareProperties, Vector4.LerpUnclamped(finalFlareProperties, _initialFlareProperties2, t));
        SetFlareSize(1f - t);
        
        if (t >= 1f) SetHidden();
    }

    public void SetHidden()
    {
        _stateTimer = 0f;
        _state = State.Hidden;
    }

    private void Hidden()
    {
        
    }
    
    private void SetFlareSize(float multiplier)
    {
        // Size depends on camera distance: with the default curve, distance 0 gives scale 1 and
        // size 2.0, while distance 200 gives scale 0.2 and 0.05 + 0.2 × 1.95 = 0.44, before the
        // multiplier.
        float distance = Vector3.Distance(camera.position, transform.position);
        float scale = flareScaleDistanceCurve.Evaluate(distance);
        float s1 = Remap(scale, 0f, 1f, minimumSize, finalSize);
        float s2 = Remap(scale, 0f, 1f, minimumSize, finalSize);
        _starMaterial1.SetFloat(_Size, s1 * multiplier);
        _starMaterial2.SetFloat(_Size, s2 * multiplier);
    }

    private static float Remap(float value, float from1, float to1, float from2, float to2)
    {
        // Maps value linearly from from1..to1 onto from2..to2, without clamping.
        return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
    }
}
