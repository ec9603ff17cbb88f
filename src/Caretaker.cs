/*
 * Moves a hovering caretaker between a set of chamber transforms on random curved paths, pausing a
 * random time at each. Start copies the chamber positions, snaps to the nearest chamber and clones
 * the renderer's material. Each Update then either counts down the stay timer and starts a move,
 * or advances the current move. After that it refreshes hover and emission and finally applies the
 * transform. Caretakers listed in otherCaretakers read each other's isMoving and currentChamber,
 * so a caretaker waits while another one moves and does not pick a chamber another one is at.
 */
using UnityEngine;

public class Caretaker : MonoBehaviour
{
    #region movement

    [Space]
    [SerializeField, Min(float.Epsilon)] float moveSpeed = 2;
    [SerializeField, Min(0)] float turnSpeed = 20;
    [SerializeField, Min(0)] float tilt = 45;
    [SerializeField] AnimationCurve tiltCurve = AnimationCurve.EaseInOut(0, 1, 1, 1);
    [SerializeField, Range(0, 90)] float pathMaxCurvature = 30;

    #endregion

    #region Chambers

    [Space]
    [SerializeField] Transform[] recuperationChambers;
    [Space]
    [SerializeField] Vector3 chamberOffset = new Vector3(0, 5, 0);
    [SerializeField, Min(0)] float minTimeAtChamber = 7;
    [SerializeField, Min(0)] float maxTimeAtChamber = 15;
    /// <summary>
    /// Built in Start from recuperationChambers in the same order. The Chamber objects are shared
    /// with _chambersSorted, so a distance written through one array shows in both, while only
    /// _chambersSorted gets reordered.
    /// </summary>
    Chamber[] _chambers = System.Array.Empty<Chamber>();

    [SerializeField] Caretaker[] otherCaretakers;

    #endregion

    #region Hover

    [Space]
    [SerializeField] float hoverAmount;
    [SerializeField] float hoverFrequency = 1;

    #endregion

    #region Animation

    static readonly int floatToNurseryAnim = Animator.StringToHash("floatToNursery");
    static readonly int nurseryToFloatAnim = Animator.StringToHash("nurseryToFloat");

    [Space]
    [SerializeField] Animator animator;

    #endregion

    #region Emission

    [SerializeField] Renderer renderer;
    [Space]
    [SerializeField, Min(0)] float emission = 1;
    [SerializeField, Min(0)] float emissionFrequency = 5;
    static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");
    #endregion

    Chamber[] _chambersSorted = System.Array.Empty<Chamber>();
    /// <summary>
    /// Swap slot used by the sort in FindNearbyChamber.
    /// </summary>
    Chamber _tempChamber;
    
    public AudioSourceController audMoveVoice;
    public AudioSourceController audTweak;

    Chamber currentChamber { get; set; }
    /// <summary>
    /// Other caretakers read this to hold off their own departure while this one travels.
    /// </summary>
    public bool isMoving { get; private set; }

    float _moveDuration;
    float _moveTime;
    float _timeRemainingAtChamber;

    Vector3 _caretakerBasePosition;
    Vector3 _caretakerHoverPosition;
    
    Vector3 _currentChamberPosition;
    Vector3 _nextChamberPosition;
    Vector3 _currentChamberControlPoint;
    Vector3 _nextChamberControlPoint;

    /// <summary>
    /// Combined as buoy * forward * tilt in ApplyCaretakerTransform. Forward keeps the last travel
    /// heading after arrival, while tilt goes back to identity.
    /// </summary>
    Quaternion _caretakerForwardRotation = Quaternion.identity;
    Quaternion _caretakerTiltRotation = Quaternion.identity;
    Quaternion _caretakerBuoyRotation;

    Material _caretakerMaterial;
    Color _caretakerEmissionColor;
    /// <summary>
    /// Current emission boost in 0..1. It eases toward a pulse while resting and toward 0 while
    /// moving.
    /// </summary>
    float _caretakerMaterialFrac;

    void Start()
    {
        // Keeps the current animator state across disable and enable instead of resetting it.
        animator.keepAnimatorStateOnDisable = true;

        _chambers = new Chamber[recuperationChambers.Length];
        _chambersSorted = new Chamber[recuperationChambers.Length];

        for (var i = 0; i < recuperationChambers.Length; i++)
        {
            Chamber chamber = new()
            {
                transform = recuperationChambers[i],
                position = recuperationChambers[i].position,
            };
            
            _chambers[i] = chamber;
            _chambersSorted[i] = chamber;
        }

        // With no chambers, currentChamber stays null.
        if (_chambers.Length > 0)
            currentChamber = _chambers[0];

        // The animator transform's placement is the reference point for finding the nearest
        // chamber. It is replaced right after by that chamber's position plus chamberOffset.
        _caretakerBasePosition = animator.transform.position;
        var closestChamberPosition = FindClosestChamberPosition();
        // Both ends of the path start at the same chamber, so the first move begins from here.
        _currentChamberPosition = _nextChamberPosition = closestChamberPosition;
        _caretakerBasePosition = closestChamberPosition + chamberOffset;

        // A per-instance copy keeps emission changes away from other renderers that use the
        // original material. OnDestroy destroys this copy.
        _caretakerMaterial = new Material(renderer.sharedMaterial);
        renderer.sharedMaterial = _caretakerMaterial;
        _caretakerEmissionColor = _caretakerMaterial.GetColor(EmissionColor);
    }

    void OnDestroy()
    {
        if (_caretakerMaterial != null) Destroy(_caretakerMaterial);
    }
    
    void Update()
    {
        // With time paused, nothing advances, including the stay timer and the material pulse.
        if (Time.deltaTime <= 0) return;
        
        if (!isMoving)
        {
            // _timeRemainingAtChamber starts at 0, so the first frame already tries to leave.
            _timeRemainingAtChamber -= Time.deltaTime;
            if (_timeRemainingAtChamber <= 0)
            {
                // Departure waits while any other listed caretaker is moving. The timer stays at
                // or below zero, so the check repeats every frame until they stop.
                var canMove = true;
                foreach (var caretaker in otherCaretakers)
                {
                    if (caretaker == this) continue;
                    
                    if (caretaker.isMoving)
                    {
                        canMove = false;
                        break;
                    }
                }
                
                if (canMove) BeginMoveToNextChamber();
            }
        }
        else
        {
            MoveToNextChamber();
        }
        
        UpdateHover();
        UpdateEmission();
        ApplyCaretakerTransform();
    }

    void BeginMoveToNextChamber()
    {
        // Picks one of up to four chambers ranked just after the closest one.
        var nextChamber = FindNearbyChamber(4);
        
        foreach (var caretaker in otherCaretakers)
        {
            if (caretaker == this) continue;
            if (nextChamber.transform == caretaker.currentChamber.transform)
            {
                // Another caretaker occupies that chamber, wait a random time and stay still
                _timeRemainingAtChamber = Random.Range(minTimeAtChamber, maxTimeAtChamber);
                return;
            }
        }

        // currentChamber is set to the destination at departure, so other caretakers treat that
        // chamber as taken for the whole trip.
        currentChamber = nextChamber;
        
        _currentChamberPosition = _nextChamberPosition;
        _nextChamberPosition = nextChamber.position;

        // Each control point sits halfway along the straight chord, turned about the vertical axis
        // by its own random angle within ±pathMaxCurvature. Example: from (0,0,0) to (10,0,0) with
        // both angles 0, both control points land on (5,0,0) and the path is straight. Non-zero
        // angles bend it sideways.
        var chamberDelta = 0.5f * (_nextChamberPosition - _currentChamberPosition);
        
        _currentChamberControlPoint = Quaternion.Euler(0, Random.Range(-pathMaxCurvature, pathMaxCurvature), 0) * chamberDelta;
        _currentChamberControlPoint += _currentChamberPosition;
        
        _nextChamberControlPoint = Quaternion.Euler(0, Random.Range(-pathMaxCurvature, pathMaxCurvature), 0) * -chamberDelta;
        _nextChamberControlPoint += _nextChamberPosition;
        
        // Approximate path length
        var distance = 0f;
        var p = GetCubicBezierPoint(0, _currentChamberPosition, _currentChamberControlPoint, _nextChamberControlPoint, _nextChamberPosition);
        // Sums ten chord lengths between samples at t = 0, 0.1, …, 1. Chords never exceed the arc,
        // so this slightly underestimates the curve's length.
        for (var i = 1; i <= 10; i++)
        {
            var n = GetCubicBezierPoint(i / 10f, _currentChamberPosition, _currentChamberControlPoint, _nextChamberControlPoint, _nextChamberPosition);
            distance += Vector3.Distance(p, n);
            p = n;
        }

        // A 10-unit path at the default moveSpeed of 2 takes 5 seconds.
        _moveDuration = distance / moveSpeed;
        _moveTime = 0;
        
        animator.CrossFadeInFixedTime(nurseryToFloatAnim, 0.3f);
        
        isMoving = true;
        if (audMoveVoice) Audio.Stop(audTweak, this);
        Audio.Play(audMoveVoice, this);
    }

    void MoveToNextChamber()
    {
        _moveTime += Time.deltaTime;
        // Eased progress: a time fraction of 0.25 gives 0.0625 along the curve and 0.75 gives
        // 0.9375, so the caretaker starts and stops slowly.
        var frac = EaseInOutCubic(_moveTime / _moveDuration);
        var nextPosition = GetCubicBezierPoint(frac, _currentChamberPosition, _currentChamberControlPoint, _nextChamberControlPoint, _nextChamberPosition);

        _caretakerBasePosition = nextPosition + chamberOffset;

        if (frac < 1)
        {
            // The heading points toward a sample a little further along the curve, offset in curve
            // parameter by this frame's deltaTime. Tilt follows tiltCurve over progress.
            var forward = GetCubicBezierPoint(frac + Time.deltaTime, _currentChamberPosition, _currentChamberControlPoint, _nextChamberControlPoint, _nextChamberPosition) - nextPosition;
            _caretakerForwardRotation = Quaternion.LookRotation(forward);
            _caretakerTiltRotation = Quaternion.AngleAxis(tilt * tiltCurve.Evaluate(frac), Vector3.left);
        }
        else _caretakerTiltRotation = Quaternion.identity;

        // Arrival restarts the stay timer with a new random time, switches back to the nursery
        // animation and plays audTweak.
        if (_moveTime >= _moveDuration)
        {
            animator.CrossFadeInFixedTime(floatToNurseryAnim, 0.3f);
            
            _timeRemainingAtChamber = Random.Range(minTimeAtChamber, maxTimeAtChamber);
            isMoving = false;
            Audio.Play(audTweak, this);
        }
    }

    void UpdateHover()
    {
        // The vertical offset swings between 0 and hoverAmount. The buoy rotation wobbles by up to
        // 7 degrees around x and z at two different rates.
        _caretakerHoverPosition.y = (Mathf.Sin(Time.time * hoverFrequency) * 0.5f + 0.5f) * hoverAmount;
        
        var xAngle = Mathf.Sin(Time.time * 2.2f) * 7;
        var zAngle = Mathf.Cos(Time.time * 1.7f) * 7;
        _caretakerBuoyRotation = Quaternion.Euler(xAngle, 0, zAngle);
    }

    void UpdateEmission()
    {
        // While moving, the material is left untouched once the boost has faded to 0.
        if (isMoving && _caretakerMaterialFrac <= 0) return;
        var targetFrac = isMoving ? 0 : Mathf.Sin(Time.time * emissionFrequency) * 0.5f + 0.5f;
        // The boost changes by emissionFrequency per second, so with the default of 5 it can cross
        // the full 0..1 range in 0.2 s. The colour ranges from the base emission up to (1 +
        // emission) times it, which is twice the base at emission 1.
        _caretakerMaterialFrac = Mathf.MoveTowards(_caretakerMaterialFrac, targetFrac, Time.deltaTime * emissionFrequency);
        _caretakerMaterial.SetColor(EmissionColor, _caretakerEmissionColor * (1 + emission * _caretakerMaterialFrac));
    }
    
    void ApplyCaretakerTransform()
    {
        var caretakerTransform = animator.transform;
        caretakerTransform.position = _caretakerBasePosition + _caretakerHoverPosition;
        // Rotation eases toward the target instead of snapping. With turnSpeed 20 at 60 fps, the
        // blend factor is about 0.33 per frame.
        caretakerTransform.rotation = Quaternion.Slerp(caretakerTransform.rotation, _caretakerBuoyRotation * _caretakerForwardRotation * _caretakerTiltRotation, Time.deltaTime * turnSpeed);
    }

    /// <summary>
    /// Also sets currentChamber to the nearest chamber. With one chamber or none, it returns the
    /// reference point unchanged and leaves currentChamber as it was.
    /// </summary>
    Vector3 FindClosestChamberPosition()
    {
        if (_chambers.Length <= 1) return _caretakerBasePosition;
        
        var chamberPosition = _caretakerBasePosition;
        var nearestDistance = float.MaxValue;
        var nearestChamber = currentChamber;
        foreach (var chamber in _chambers)
        {
            // Squared distance is enough for comparing, and ties keep the earlier chamber.
            var distance = Vector3.SqrMagnitude(chamber.position - _caretakerBasePosition);
            if (distance >= nearestDistance) continue;

            nearestDistance = distance;
            chamberPosition = chamber.position;
            nearestChamber = chamber;
        }

        currentChamber = nearestChamber;
        return chamberPosition;
    }

    Chamber FindNearbyChamber(int randMax = 4)
    {
        // With one chamber or none, the current chamber is returned.
        if (_chambersSorted.Length <= 1) return currentChamber;
        
        // Distances are measured from the base position, which includes chamberOffset.
        foreach (var chamber in _chambersSorted) chamber.distance = Vector3.Distance(chamber.position, _caretakerBasePosition);

        // Bubble sort, ascending by distance. The flag records whether a pass swapped anything,
        // and the passes stop once one pass swaps nothing.
        var sorted = true;
        for (var i = 1; i <= _chambersSorted.Length - 1 && sorted; i++)
        {
            sorted = false;
            for (var j = 0; j < _chambersSorted.Length - 1; j++)
            {
                if (_chambersSorted[j + 1].distance > _chambersSorted[j].distance) continue;

                _tempChamber = _chambersSorted[j];
                _chambersSorted[j] = _chambersSorted[j + 1];
                _chambersSorted[j + 1] = _tempChamber;
                sorted = true;
            }
        }

        // Index 0 is the nearest chamber, normally the one the caretaker is at, so the draw starts
        // at 1, and the integer Range excludes its upper bound. With 10 chambers and randMax 4 it
        // picks index 1 to 4; with 3 chambers it picks index 1 or 2.
        var index = Random.Range(1, System.Math.Min(_chambersSorted.Length, 1 + randMax));
        return _chambersSorted[index];
    }

    /// <summary>
    /// distance is scratch data, filled by FindNearbyChamber just before sorting.
    /// </summary>
    class Chamber
    {
        public Transform transform;
        public Vector3 position;
        public float distance;
    }
    
    /// <summary>
    /// Cubic Bezier in Bernstein form: (1−t)³p0 + 3(1−t)²t p1 + 3(1−t)t² p2 + t³p3. t = 0 gives p0
    /// and t = 1 gives p3.
    /// </summary>
    static Vector3 GetCubicBezierPoint(float t, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        var otm = 1 - t;
        var ttt = t * t;
        var otmStm = otm * otm;

        return otmStm * otm * p0
               + 3 * otmStm * t * p1
               + 3 * otm * ttt * p2
               + ttt * t * p3;
    }

    /// <summary>
    /// Clamps the input to 0..1, then uses a cubic ease-in on the first half and its mirror image
    /// on the second half. The two halves meet at 0.5 when x = 0.5.
    /// </summary>
    static float EaseInOutCubic(float x)
    {
        if (x <= 0) return 0;
        if (x >= 1) return 1;
        
        return x < 0.5f ? 4 * x * x * x : 1 - Mathf.Pow(-2 * x + 2, 3) / 2;
    }
}
