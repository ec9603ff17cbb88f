/*
 * Drives a plateau through a closed, charging state and a one-way opening transition. While it is
 * closed, Update spins the arcs and their debris and makes the sphere scale breathe. As SetCharge
 * raises the charge, the sphere shrinks, and both the scale and the charge feed audio parameters.
 * Open switches to the open state, where the pop animation's normalized time and a state timer
 * schedule each step: enabling objects, the scale-up, the shared material fade, arc rotation and
 * scaling, debris spin, and one camera shake. LoadOpened jumps straight to that end result.
 * _stateTimer and _prevStateTimer together detect the single frame on which a timed threshold is
 * crossed.
 */
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class BulletLiftPlateau : MonoBehaviour {
    public delegate void Notification();

    private enum State {
        Closed,
        Open
    }

    /// <summary>
    /// Full-path hashes, compared with fullPathHash of layer 0's current state info to tell whether
    /// the pop state is the one playing.
    /// </summary>
    private static class AnimState {
        public static readonly int staticSpin_Anim = Animator.StringToHash("Base Layer.staticSpin_Anim");
        public static readonly int blackMass_pop_anim = Animator.StringToHash("Base Layer.blackMass_pop_anim");
    }

    [System.Serializable]
    private class Arc {
        public Transform transform;
        /// <summary>
        /// Euler degrees per second added on each closed-state frame, scaled by the charge
        /// multiplier from SetCharge.
        /// </summary>
        public Vector3 rotationSpeed;

        [Tooltip("The final local rotation when the plateau is open.")]
        public Vector3 finalRotation;

        /// <summary>
        /// Captured in SetStateOpen, so the open transition slerps from wherever the spinning left
        /// the arc.
        /// </summary>
        [System.NonSerialized] public Quaternion startRotation;
    }

    [System.Serializable]
    private class Debris {
        public Transform transform;
        public float timer;
        public Vector3 axis1;
        public Vector3 axis2;
        /// <summary>
        /// Per-piece speed factor between 0.8 and 1.25, so the pieces do not rotate in lockstep.
        /// </summary>
        public float rand { get; private set; }

        public Debris(Transform transform) {
            this.transform = transform;

            rand = Random.Range(0.8f, 1.25f);
            // Two random unit axes that ContinuousDebrisRotation uses to tumble the piece.
            axis1 = Random.onUnitSphere;
            axis2 = Random.onUnitSphere;
        }
    }

    /// <summary>
    /// Raised when objectsToEnable are switched on, either partway through the pop animation or in
    /// LoadOpened.
    /// </summary>
    public event Notification OnEnableObjects;
    [Header("REFERENCES")] [SerializeField]
    private GameObject shell;

    [SerializeField] private Animator plateauAnimator;

    [Space] [SerializeField] private GameObject[] objectsToEnable;

    [SerializeField] private GameObject[] objectsToDisablePostTransition;

    [Space] [SerializeField] private Arc[] arcs;

    [SerializeField] private Transform debris;

    [SerializeField] private Renderer[] renderers;

    [Space]
    [SerializeField]
    private Vector3 arcDebrisRotationSpeed;

    [SerializeField] private Vector3 debrisTurnSpeed;

    [Space] [SerializeField] private CameraShake.CameraShakeSettingsBase cameraShake;

    [SerializeField] private float cameraShakeTime;

    private State _state;

    [HeaderAttribute("MATERIAL ANIMATION")] [Space] [SerializeField] [Min(0f)]
    private float materialTransitionDelay = 1.5f;

    [SerializeField] [Min(0f)] private float materialTransitionTime = 1.5f;
    [Space]
    [SerializeField]
    private AnimationCurve roughnessCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

    [SerializeField] private AnimationCurve specularCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    [SerializeField] private AnimationCurve fresnelCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

    [Header("SETTINGS")]
    [Space]
    [SerializeField]
    private AnimationCurve scaleUpCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

    [SerializeField]
    [Tooltip("Time it takes for the arc to move into the final rotation")]
    private float arcTransitionDuration = 1f;

    [SerializeField]
    [Tooltip("Scale of the arcs/debris during the length of the black mass animation")]
    private AnimationCurve arcSuckInAndBlastCurve = AnimationCurve.Constant(0, 1, 1);

    [Space] [SerializeField] [Range(0f, 1f)]
    private float debrisTurnChance = 0.1f;

    [SerializeField] [Min(0.001f)] private float debrisTurnDuration = 1f;

    [SerializeField] private float debrisContinuousRotationSpeed = 65f;

    /// <summary>
    /// Set by SetCharge; 1 is the uncharged speed.
    /// </summary>
    private float _arcRotationMultiplier = 1f;
    private float _debrisRotationMultiplier = 1f;
    private readonly System.Random _random = new System.Random();

    [Header("Audio")] public AudioSourceController audIdle;
    private AudioParameter paramSize;
    public AudioSourceController audCharge;
    private AudioParameter paramCharge;
    private bool isAudChargePlaying;
    public AudioSourceController audOpen;
    private bool hasAudOpenPlayed;

    public UniverseEvent evtOpen;

    /// <summary>
    /// Seconds since the current state began. _prevStateTimer holds last frame's value, so one-shot
    /// steps fire only on the frame a threshold is crossed.
    /// </summary>
    private float _stateTimer;
    private float _prevStateTimer;

    private Debris[] _arcDebris;
    private Debris[] _debris;

    /// <summary>
    /// Fraction of the pop animation after which objectsToEnable are activated.
    /// </summary>
    private const float _normalizedTimeToEnableObjects = 0.1f;

    private bool _isShellActive, _isObjectsEnabled;
    private bool _hasSetMaterial;
    private bool _hasScaledArcs;

    private static readonly int Roughness = Shader.PropertyToID("_Roughness");
    private static readonly int Specular = Shader.PropertyToID("_Specular");
    private static readonly int FresnelRim = Shader.PropertyToID("_FresnelRim");
    private static readonly int FresnelCore = Shader.PropertyToID("_FresnelCore");
    private static readonly int MainColorFresnel = Shader.PropertyToID("_MainColorFresnel");
    private Material _blackMaterial;

    /// <summary>
    /// Values the shared material is reset to in Start. The matching End fields are read from the
    /// authored material and are reached during the open transition.
    /// </summary>
    private readonly Color _specularStart = Color.black;
    private readonly Color _fresnelRimStart = Color.black;
    private readonly Color _fresnesCoreStart = Color.black;
    private const float _roughnessStart = 1;
    private const float _mainColorFresnelStart = 0;
    private float _roughnessEnd;
    private Color _specularEnd;
    private Color _fresnelRimEnd;
    private Color _fresnelCoreEnd;
    private float _mainColorFresnelEnd;

    /// <summary>
    /// Uniform sphere scale at full charge; scaleUpTime is the number of seconds the open scale-up
    /// takes.
    /// </summary>
    private const float chargeScale = 0.57f;
    private const float scaleUpTime = 0.7f;
    private float _chargeAmount = 0f;
    private Vector3 _openStartScale;
    private Vector3 _closedScale;
    private bool _hasScaled;
    private Vector3 cachedSphereScale;

    private void Awake() {
        SceneActivator.SleepUntilScenesLoaded(this, null);
    }

    private void Start() {
        // Keeps the animator's state if the object is disabled, so the pop pose is not lost.
        plateauAnimator.keepAnimatorStateOnDisable = true;

        // Copies the first renderer's material and records its authored values as transition
        // targets. It then resets the copy to the dark start values and assigns that one instance
        // to every renderer, so they all fade together.
        if (renderers.Length > 0) {
            _blackMaterial = new Material(renderers[0].sharedMaterial);
            _roughnessEnd = _blackMaterial.GetFloat(Roughness);
            _specularEnd = _blackMaterial.GetColor(Specular);
            _fresnelRimEnd = _blackMaterial.GetColor(FresnelRim);
            _fresnelCoreEnd = _blackMaterial.GetColor(FresnelCore);
            _fresnelCoreEnd = _blackMaterial.GetColor(FresnelCore);
            _mainColorFresnelEnd = _blackMaterial.GetFloat(MainColorFresnel);

            _blackMaterial.SetFloat(Roughness, _roughnessStart);
            _blackMaterial.SetColor(Specular, _specularStart);
            _blackMaterial.SetColor(FresnelRim, _fresnelRimStart);
            _blackMaterial.SetColor(FresnelCore, _fresnelRimStart);
            _blackMaterial.SetFloat(MainColorFresnel, _mainColorFresnelStart);

            foreach (Renderer r in renderers) {
                r.sharedMaterial = _blackMaterial;
            }
        }

        // The debris arrays must exist before Update runs, because every state iterates them.
        InitializeDebris();

        SetStateClosed();

        paramSize = new AudioParameter(audIdle, "intensity", this);
        paramCharge = new AudioParameter(audCharge, "intensity", this);

        if (audIdle) {
            audIdle.transformToFollow = transform;
        }

        if (audCharge) {
            audCharge.transformToFollow = transform;
        }
    }

    /// <summary>
    /// Jumps straight to the finished open state. Both timers are pinned at 100, so every
    /// time-based step counts as done. The camera shake and the final arc snap each need the
    /// previous timer below their threshold, so they do not fire.
    /// </summary>
    public void LoadOpened() {
        SetStateOpen();
        _prevStateTimer = 100f;
        _stateTimer = 100f;

        _isShellActive = true;
        shell.SetActive(false);

        // Samples the pop state at its end and applies it with a zero-length update before
        // disabling the animator, which leaves the final pose in place.
        plateauAnimator.Play(AnimState.blackMass_pop_anim, 0, 1f);
        plateauAnimator.Update(0f);
        plateauAnimator.enabled = false;

        foreach (GameObject obj in objectsToDisablePostTransition)
        {
            obj.SetActive(false);
        }

        // Uses the curve's end value, so the arcs and debris match where the live transition
        // stops.
        float scale = arcSuckInAndBlastCurve.Evaluate(1f);
        var zeroVector = new Vector3(scale, scale, scale);
        foreach (var arc in arcs) {
            arc.transform.localScale = zeroVector;
            arc.transform.localRotation = Quaternion.Euler(arc.finalRotation);
        }

        debris.localScale = zeroVector;
        // These flags make UpdateStateOpen skip arc scaling and object enabling. The sphere
        // scale-up still runs for one frame, sampling scaleUpCurve well past its end, and then
        // stops because the timer already exceeds scaleUpTime.
        _hasScaledArcs = true;

        foreach (GameObject obj in objectsToEnable)
        {
            obj.SetActive(true);
        }

        OnEnableObjects?.Invoke();
        _isObjectsEnabled = true;
    }

    private void OnDestroy() {
        // The instance was made with new Material in Start, so it is destroyed with this
        // component.
        if (_blackMaterial != null) {
            Destroy(_blackMaterial);
        }
    }

    private void Update() {
        _stateTimer += Time.deltaTime;

        switch (_state) {
            case State.Closed:
                UpdateStateClosed();
                break;
            case State.Open:
                UpdateStateOpen();
                break;
        }

        // Runs in every state, on top of the state-specific debris motion.
        ContinuousDebrisRotation();

        // Stored after the state update, so the next frame can detect threshold crossings.
        _prevStateTimer = _stateTimer;
    }

    private void SetStateClosed() {
        _state = State.Closed;
        _stateTimer = 0f;

        shell.SetActive(false);
        foreach (GameObject obj in objectsToEnable)
        {
            obj.SetActive(false);
        }
    }

    private void UpdateStateClosed() {
        RotateArcs();

        // Each axis oscillates between 0.88 and 0.92 at its own frequency, which makes the
        // breathing uneven.
        float angle = Time.time * Mathf.PI * 2;
        _closedScale = new Vector3(
            Mathf.Sin(angle * scaleUpTime + 0.2f) * 0.02f + 0.9f,
            Mathf.Sin(angle * 0.83f + 0.4f) * 0.02f + 0.9f,
            Mathf.Sin(angle * 0.73f + 0.6f) * 0.02f + 0.9f
        );

        // Charge pulls all three axes toward 0.57 with a cubic ease; at charge 1 the breathing is
        // fully replaced.
        cachedSphereScale = Vector3.Lerp(_closedScale, new Vector3(chargeScale, chargeScale, chargeScale), FEasing.EaseInOutCubic(0, 1, _chargeAmount, 1));
        plateauAnimator.transform.localScale = cachedSphereScale;

        // The product of the axes is mapped to 0..1. At rest, 0.9³ = 0.729 gives about 0.49; the
        // breathing extremes 0.88³ and 0.92³ give about 0 and 1; full charge, 0.57³ ≈ 0.185,
        // clamps to 0.
        float totalScale = cachedSphereScale.x * cachedSphereScale.y * cachedSphereScale.z;
        float intensity = Mathf.InverseLerp(0.682f, 0.7785f, totalScale);
        paramSize.Set(intensity);

        // The charge sound starts on the first frame the charge is above zero and stops once it
        // drops back to zero or below. The flag keeps Play and Stop from repeating every frame.
        if (isAudChargePlaying == false) {
            if (_chargeAmount > 0f) {
                paramCharge.Set(_chargeAmount);
                Audio.Play(audCharge, this);
                isAudChargePlaying = true;
            }
        } else {
            paramCharge.Set(_chargeAmount);
            if (_chargeAmount <= 0f) {
                Audio.Stop(audCharge, this);
                isAudChargePlaying = false;
            }
        }
    }

    private void SetStateOpen() {
        _state = State.Open;
        _prevStateTimer = 0f;
        _stateTimer = 0f;
        _openStartScale = plateauAnimator.transform.localScale;

        // Stops the closed-state audio. The open sound and the event fire at most once per
        // component instance.
        Audio.Stop(audIdle, this);
        Audio.Stop(audCharge, this);
        if (hasAudOpenPlayed == false) {
            Audio.Play(audOpen, this);
            UniverseEvent.Trigger(evtOpen, this, "evtOpen");
            hasAudOpenPlayed = true;
        }
        isAudChargePlaying = false;

        // Starts the pop state and seeds the timer from how far into it the animator already is,
        // so the timed steps line up with the animation. Exceptions are swallowed, so the arc
        // start rotations below are still captured.
        if (plateauAnimator != null) {
            try {
                plateauAnimator.Play(AnimState.blackMass_pop_anim);
                plateauAnimator.Update(0f);
                AnimatorStateInfo baseLayerInfo = plateauAnimator.GetCurrentAnimatorStateInfo(0);
                _stateTimer = baseLayerInfo.normalizedTime * baseLayerInfo.length;
            } catch (System.Exception) {
            }
        }

        foreach (Arc arc in arcs)
        {
            arc.startRotation = arc.transform.localRotation;
        }
    }

    private void UpdateStateOpen() {
        AnimatorStateInfo baseLayerInfo = plateauAnimator.GetCurrentAnimatorStateInfo(0);

        // Objects are enabled once, after 10% of the pop animation; the hash check ignores frames
        // where another state is current.
        if (!_isObjectsEnabled && baseLayerInfo.fullPathHash == AnimState.blackMass_pop_anim)
        {
            if (baseLayerInfo.normalizedTime >= _normalizedTimeToEnableObjects)
            {
                foreach (GameObject obj in objectsToEnable)
                {
                    obj.SetActive(true);
                }

                OnEnableObjects?.Invoke();
                _isObjectsEnabled = true;
            }
        }

        // Grows the sphere from its scale at opening to one over scaleUpTime seconds.
        // LerpUnclamped lets a curve that overshoots 1 overshoot the scale too.
        if (!_hasScaled) {
            plateauAnimator.transform.localScale = Vector3.LerpUnclamped(_openStartScale, Vector3.one,
                scaleUpCurve.Evaluate(_stateTimer / scaleUpTime));
            _hasScaled = _stateTimer > scaleUpTime;
        }

        // When the pop animation ends, the animator is turned off, which freezes its last pose,
        // and the post-transition objects are hidden once.
        if (!_isShellActive && baseLayerInfo.fullPathHash == AnimState.blackMass_pop_anim) {
            if (baseLayerInfo.normalizedTime >= 1.0f) {
                plateauAnimator.enabled = false;
                foreach (GameObject obj in objectsToDisablePostTransition)
                {
                    obj.SetActive(false);
                }
                _isShellActive = true;
            }
        }

        // Fades the shared material toward the authored values, starting materialTransitionDelay
        // seconds after opening. With a delay of 1.5 and a time of 1.5, a timer of 2.25 gives prog
        // 0.5. Roughness uses LerpUnclamped, so its curve may overshoot, while the colors clamp.
        if (!_hasSetMaterial) {
            if (_stateTimer > materialTransitionDelay) {
                float prog = Mathf.InverseLerp(materialTransitionDelay,
                    materialTransitionDelay + materialTransitionTime, _stateTimer);
                _blackMaterial.SetFloat(Roughness,
                    Mathf.LerpUnclamped(_roughnessStart, _roughnessEnd, roughnessCurve.Evaluate(prog)));
                _blackMaterial.SetColor(Specular,
                    Color.Lerp(_specularStart, _specularEnd, specularCurve.Evaluate(prog)));
                float fresnelValue = fresnelCurve.Evaluate(prog);
                _blackMaterial.SetColor(FresnelRim, Color.Lerp(_fresnelRimStart, _fresnelRimEnd, fresnelValue));
                _blackMaterial.SetColor(FresnelCore, Color.Lerp(_fresnesCoreStart, _fresnelCoreEnd, fresnelValue));
                _blackMaterial.SetFloat(MainColorFresnel,
                    Mathf.Lerp(_mainColorFresnelStart, _mainColorFresnelEnd, fresnelValue));
                // The frame that reaches the end still applies prog 1 before the fade stops.
                if (_stateTimer >= materialTransitionDelay + materialTransitionTime) {
                    _hasSetMaterial = true;
                }
            }
        }

        // Eased slerp from each arc's captured rotation to its final one over
        // arcTransitionDuration. The branch below snaps exactly to the final rotation on the one
        // frame the timer passes the duration, closing the gap left by the last eased frame.
        if (_stateTimer < arcTransitionDuration) {
            float timeFrac = FEasing.EaseInOutCubic(0f, 1f, _stateTimer / arcTransitionDuration, 1f);
            foreach (Arc arc in arcs)
            {
                arc.transform.localRotation =
                    Quaternion.Slerp(arc.startRotation, Quaternion.Euler(arc.finalRotation), timeFrac);
            }
        } else if (_prevStateTimer < arcTransitionDuration) {
            foreach (Arc arc in arcs)
            {
                arc.transform.localRotation = Quaternion.Euler(arc.finalRotation);
            }
        }

        // Scales the arcs and the debris parent by the curve sampled at the pop animation's
        // normalized time, until that time reaches 1.
        if (!_hasScaledArcs && baseLayerInfo.fullPathHash == AnimState.blackMass_pop_anim) {
            float scale = arcSuckInAndBlastCurve.Evaluate(baseLayerInfo.normalizedTime);
            var arcScale = new Vector3(scale, scale, scale);

            foreach (var arc in arcs) {
                arc.transform.localScale = arcScale;
            }

            debris.localScale = arcScale;
            if (baseLayerInfo.normalizedTime >= 1f) {
                _hasScaledArcs = true;
            }
        }

        // For the first four seconds every debris piece spins by debrisTurnSpeed, fading linearly,
        // so at 2 s the rate is half. After that, pieces turn only in occasional random bursts.
        if (_stateTimer < 4f) {
            float rotationMultiplier = 1 - _stateTimer / 4;
            var rot = Quaternion.Euler(debrisTurnSpeed * (rotationMultiplier * Time.deltaTime));
            void Spin(Debris d) {
                d.transform.localRotation = d.transform.localRotation * rot;
            }

            foreach (Debris d in _arcDebris)
            {
                Spin(d);
            }
            foreach (Debris d in _debris)
            {
                Spin(d);
            }
        } else {
            foreach (Debris d in _arcDebris)
            {
                TurnDebris(d);
            }
            foreach (Debris d in _debris)
            {
                TurnDebris(d);
            }
        }

        // Fires the shake once, on the frame the timer crosses cameraShakeTime.
        if (_stateTimer >= cameraShakeTime && _prevStateTimer < cameraShakeTime && cameraShake != null) {
            CameraShake.CameraShakeManager.Shake(cameraShake);
        }
    }

    private void InitializeDebris() {
        // Flattens the direct children of every arc into _arcDebris and the children of debris
        // into _debris; grandchildren are not included.
        int arcCount = arcs.Sum(arc => arc.transform.childCount);
        _arcDebris = new Debris[arcCount];
        int arcIndex = 0;
        foreach (Arc arc in arcs)
        {
            for (int i = 0; i < arc.transform.childCount; i++)
            {
                _arcDebris[arcIndex++] = new Debris(arc.transform.GetChild(i));
            }
        }

        _debris = new Debris[debris.childCount];
        for (int i = 0; i < debris.childCount; i++)
        {
            _debris[i] = new Debris(debris.GetChild(i));
        }
    }

    /// <summary>
    /// Closed-state motion: each arc turns at its own speed and the arc debris at the shared speed,
    /// scaled by the charge multipliers and, for debris, by each piece's factor.
    /// </summary>
    private void RotateArcs() {
        foreach (Arc arc in arcs)
        {
            arc.transform.localRotation *= Quaternion.Euler(arc.rotationSpeed * (_arcRotationMultiplier * Time.deltaTime));
        }

        foreach (Debris d in _arcDebris)
        {
            d.transform.localRotation *=
                Quaternion.Euler(arcDebrisRotationSpeed * (_debrisRotationMultiplier * d.rand * Time.deltaTime));
        }
    }

    private void TurnDebris(Debris d) {
        // Each frame a piece starts a turn with probability debrisTurnChance × deltaTime ÷
        // debrisTurnDuration, about debrisTurnChance ÷ debrisTurnDuration turns per second; a new
        // hit restarts the timer.
        if (debrisTurnChance * Time.deltaTime / debrisTurnDuration > _random.NextDouble()) {
            d.timer = debrisTurnDuration;
        }

        if (d.timer > 0) {
            // The turn speed fades linearly from full to zero as the timer runs down over
            // debrisTurnDuration.
            float rotationMultiplier = d.timer / debrisTurnDuration;
            d.transform.localRotation *=
                Quaternion.Euler(debrisTurnSpeed * (rotationMultiplier * d.rand * Time.deltaTime));
            d.timer -= Time.deltaTime;
        }
    }

    private void ContinuousDebrisRotation() {
        foreach (Debris d in _debris)
        {
            // Tumbles each piece under debris around its two random axes, the second by 0.73 of
            // the first angle, at debrisContinuousRotationSpeed degrees per second scaled by rand.
            float angle1 = debrisContinuousRotationSpeed * d.rand * Time.deltaTime;
            float angle2 = angle1 * 0.73f;

            d.transform.localRotation = d.transform.localRotation * Quaternion.AngleAxis(angle1, d.axis1) *
                                        Quaternion.AngleAxis(angle2, d.axis2);
        }
    }

    public void Open() {
        SetStateOpen();
    }

    public void SetCharge(float charge) {
        // At charge 1 the arcs turn 6× as fast and the arc debris 11× as fast. The same value
        // drives the closed-state shrink and the charge audio.
        _arcRotationMultiplier = 1 + charge * 5;
        _debrisRotationMultiplier = 1 + charge * 10;
        _chargeAmount = charge;
    }
}
