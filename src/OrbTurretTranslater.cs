/*
 * Animates the orb turret assembly emerging from below ground and retracting again. The body,
 * pedestal and stand are offset down by downDistance, and the body is also tilted -90° about X.
 * The aperture animator is scrubbed by normalized time, and a center collider is scaled in X and
 * Z. Update steps through Idle, PrepareOpen, Open, OpenIdle, Close and back to Idle. Opening
 * starts when an orb sits fully in the separate trigger orbContainer. Closing starts once
 * readyToClose is set by the pressure plate or SetReadyCloseToTrue, the turret's own container is
 * empty, and the player is far enough away. DefaultExecutionOrder(1) runs this after scripts of
 * the default order 0.
 */
using UnityEngine;
using UnityEngine.Serialization;

[DefaultExecutionOrder(1)]
public class OrbTurretTranslater : MonoBehaviour
{
    public OrbContainer orbContainer;
    public PressurePlateInteractive pressurePlate;
    public OrbTurret orbTurret;

    [Header("ANIMATION")]
    [SerializeField] private float downDistance = 5f;

    [Header("ANIMATION: OPEN")]
    [FormerlySerializedAs("moveDelay")]
    [Space] [SerializeField] private float openDelay = 5f;
    [SerializeField] private float openDuration = 2f;
    
    [Space] [SerializeField] private AnimationCurve openApertureCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    
    [Space] [SerializeField] private AnimationCurve openOrbTurretPositionCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    [SerializeField] private AnimationCurve openOrbTurretRotationCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    
    [Space] [SerializeField] private AnimationCurve openStandPositionCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    
    [Header("ANIMATION: CLOSE")]
    [Space] [SerializeField] private float closeDuration = 2f;
    
    [Space] [SerializeField] private  AnimationCurve closeApertureCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    
    [Space] [SerializeField] private AnimationCurve closeOrbTurretPositionCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    [SerializeField] private AnimationCurve closeOrbTurretRotationCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    
    [Space] [SerializeField] private AnimationCurve closeStandPositionCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

    [Header("COLLIDER")]
    [Space] public float colliderOpenDuration = 0.7f;
    [Space] public float colliderCloseDelay = 0.7f;
    public float colliderCloseDuration = 0.7f;

    [Header("CLOSE")]
    [Space] public float closeAtPlayerDistance = 6f;
    public float audioApertureCloseDelay = 1f;

    [Space] public Transform orbTurretBody;
    public Transform orbPedestal;
    public Transform stand;

    public Animator aperture;
    public Collider centerCollider;

    public bool startOpen;

    [Header("AUDIO")]
    [Space] public AudioSourceController audOpen;
    private bool hasPlayedOpenSound;

    [Space] public AudioSourceController audClose;
    private bool _hasPlayedAudClose;

    private bool readyToClose;

    /// <summary>
    /// The same clip serves open and close. Normalized time 0 is the open aperture and 1 is the
    /// closed one, as the 1 - curve scrubbing shows.
    /// </summary>
    private static readonly int actionAnim = Animator.StringToHash("Action");

    private float stateTimer;
    
    private Vector3 _colliderScaleStart;
    private Vector3 _colliderScaleTarget;

    private static readonly Quaternion turretRotation = Quaternion.Euler(-90f, 0f, 0f);
    
    private Vector3 _orbTurretStartPosition;
    private Quaternion _orbTurretStartRotation;
    
    private Vector3 _orbPedestalStartPosition;

    private Vector3 _standStartPosition;

    private void Start()
    {
        // Rest poses come from the scene placement, then the parts are moved to their hidden pose.
        // Every later pose is computed from these stored values.
        _orbTurretStartPosition = orbTurretBody.localPosition;
        _orbTurretStartRotation = orbTurretBody.localRotation;
        orbTurretBody.localPosition = _orbTurretStartPosition + Vector3.down * downDistance;
        orbTurretBody.localRotation = _orbTurretStartRotation * turretRotation;
        _orbPedestalStartPosition = orbPedestal.localPosition;
        orbPedestal.localPosition = _orbPedestalStartPosition + Vector3.down * downDistance;
        _standStartPosition = stand.localPosition;
        stand.localPosition = _standStartPosition + Vector3.down * downDistance;

        // Keeps the scrubbed aperture pose when the animator's object is disabled and re-enabled.
        aperture.keepAnimatorStateOnDisable = true;

        _colliderScaleTarget = centerCollider.transform.localScale;
        // The collider starts at a quarter of its size in X and Z but keeps its full Y.
        Vector3 startScale = Vector3.one * 0.25f;
        startScale.y = _colliderScaleTarget.y;
        _colliderScaleStart = startScale;

        // The startOpen path does not change the turret's active state or disablePutDown. Those
        // stay as set in the scene.
        if (startOpen)
        {
            orbTurretBody.localPosition = _orbTurretStartPosition;
            orbTurretBody.localRotation = _orbTurretStartRotation;
            orbPedestal.localPosition = _orbPedestalStartPosition;
            stand.localPosition = _standStartPosition;
            
            aperture.Play(actionAnim, 0, 0f);
            
            SetOpenIdleState();
        }
        else
        {
            // Aperture fully closed. The collider is hidden and shrunk until SetOpenState.
            aperture.Play(actionAnim, 0, 1f);
            centerCollider.gameObject.SetActive(false);
            centerCollider.transform.localScale = startScale;
            
            SetIdleState();
        }

        if (pressurePlate)
        {
            pressurePlate.plateDown += OnPressurePlateDown;
        }
    }

    /// <summary>
    /// Snaps the assembly to the open pose without animation. The pedestal is raised as well.
    /// </summary>
    public void LoadComplete(bool nextReadyToClose = false)
    {
        orbTurretBody.localPosition = _orbTurretStartPosition;
        orbTurretBody.localRotation = _orbTurretStartRotation;
        orbPedestal.localPosition = _orbPedestalStartPosition;
        stand.localPosition = _standStartPosition;

        // This is the only place readyToClose can be cleared. Loading with the default false
        // allows a later reopen.
        readyToClose = nextReadyToClose;

        SetOpenIdleState();
    }

    private void SetIdleState()
    {
        // The hidden turret is deactivated and refuses put-downs. The pedestal is left where the
        // last animation put it.
        orbTurret.orbContainer.disablePutDown = true;
        orbTurret.gameObject.SetActive(false);
        
        orbTurretBody.localPosition = _orbTurretStartPosition + Vector3.down * downDistance;
        orbTurretBody.localRotation = _orbTurretStartRotation * turretRotation;
        
        stand.localPosition = _standStartPosition + Vector3.down * downDistance;

        state = State.Idle;
    }

    private void IdleState()
    {
        if (orbContainer)
        {
            // Once readyToClose has been set, the assembly will not reopen unless LoadComplete
            // clears it.
            if (orbContainer.OrbFullyInPlace() && !readyToClose)
            {
                SetPrepareMoveState();
            }
        }
    }

    private void SetPrepareMoveState()
    {
        stateTimer = 0f;
        
        state = State.PrepareOpen;
    }

    private void PrepareMoveState()
    {
        stateTimer += Time.deltaTime;

        // The emerge sound starts on the first waiting frame, so the openDelay wait (default 5 s)
        // plays under it.
        PlayEmergeAudio();
        
        if (stateTimer > openDelay)
        {
            SetOpenState();
        }
    }

    private void SetOpenState()
    {
        // Both are activated before the motion, so the turret is visible and solid while it rises.
        centerCollider.gameObject.SetActive(true);
        orbTurret.gameObject.SetActive(true);
        stateTimer = 0f;
        state = State.Open;
    }

    private void OpenState()
    {
        stateTimer += Time.deltaTime;

        // f is clamped to 0–1. For example, with openDuration 2 at 1 s, f is 0.5, and the default
        // EaseInOut gives aperture time 0.5. Unclamped lerps let curves overshoot the rest pose.
        float f = Mathf.Clamp01(stateTimer / openDuration);
        aperture.Play(actionAnim, 0, 1f - openApertureCurve.Evaluate(f));
        
        Vector3 positionStart = _orbTurretStartPosition + Vector3.down * downDistance;
        Vector3 positionTarget = _orbTurretStartPosition;
        orbTurretBody.localPosition = Vector3.LerpUnclamped(positionStart, positionTarget, openOrbTurretPositionCurve.Evaluate(f));
        
        Quaternion rotationStart = _orbTurretStartRotation * turretRotation;
        Quaternion rotationTarget = _orbTurretStartRotation;
        orbTurretBody.localRotation = Quaternion.SlerpUnclamped(rotationStart, rotationTarget, openOrbTurretRotationCurve.Evaluate(f));

        // The pedestal and stand share one curve value, so they move together.
        float standFrac = openStandPositionCurve.Evaluate(f);
        Vector3 pedestalPositionStart = _orbPedestalStartPosition + Vector3.down * downDistance;
        Vector3 pedestalPositionTarget = _orbPedestalStartPosition;
        orbPedestal.localPosition = Vector3.LerpUnclamped(pedestalPositionStart, pedestalPositionTarget, standFrac);
        
        Vector3 standPositionStart = _standStartPosition + Vector3.down * downDistance;
        Vector3 standPositionTarget = _standStartPosition;
        stand.localPosition = Vector3.LerpUnclamped(standPositionStart, standPositionTarget, standFrac);

        // sf is not clamped, but Vector3.Lerp clamps it. The collider reaches full size after
        // colliderOpenDuration (0.7 s by default) and then holds.
        float sf = stateTimer / colliderOpenDuration;
        Vector3 collScale = Vector3.Lerp(_colliderScaleStart, _colliderScaleTarget, sf);
        collScale.y = _colliderScaleTarget.y;
        centerCollider.transform.localScale = collScale;

        if (stateTimer >= openDuration)
        {
            // Put-downs are allowed only once the turret has fully arrived.
            orbTurret.orbContainer.disablePutDown = false;
            SetOpenIdleState();
        }
    }

    private void SetOpenIdleState()
    {
        state = State.OpenIdle;
    }

    private void OpenIdleState()
    {
        if (readyToClose)
        {
            if (orbTurret.orbContainer.GetOrb() == null)
            {
                // Vector3Extensions.DistanceFlat is compared with closeAtPlayerDistance (default
                // 6). The turret only closes when it holds no orb.
                if (Vector3Extensions.DistanceFlat(transform.position, Globals.player.transform.position) > closeAtPlayerDistance)
                {
                    SetCloseState();
                }
            }
        }
    }

    private void SetCloseState()
    {
        // Put-downs are refused for the whole retraction.
        orbTurret.orbContainer.disablePutDown = true;

        Audio.Play(audClose, this);
        _hasPlayedAudClose = true;

        stateTimer = 0f;
        state = State.Close;
    }

    private void CloseState()
    {
        stateTimer += Time.deltaTime;

        float f = Mathf.Clamp01(stateTimer / closeDuration);
        aperture.Play(actionAnim, 0, 1f - closeApertureCurve.Evaluate(f));

        // These are the same endpoints as OpenState, so the direction comes entirely from the
        // close curves. A value of 1 is the raised pose (and aperture time 0), and 0 is the hidden
        // pose (and aperture time 1).
        Vector3 positionStart = _orbTurretStartPosition + Vector3.down * downDistance;
        Vector3 positionTarget = _orbTurretStartPosition;
        orbTurretBody.localPosition = Vector3.LerpUnclamped(positionStart, positionTarget, closeOrbTurretPositionCurve.Evaluate(f));
        
        Quaternion rotationStart = _orbTurretStartRotation * turretRotation;
        Quaternion rotationTarget = _orbTurretStartRotation;
        orbTurretBody.localRotation = Quaternion.SlerpUnclamped(rotationStart, rotationTarget, closeOrbTurretRotationCurve.Evaluate(f));

        float standFrac = closeStandPositionCurve.Evaluate(f);
        Vector3 pedestalPositionStart = _orbPedestalStartPosition + Vector3.down * downDistance;
        Vector3 pedestalPositionTarget = _orbPedestalStartPosition;
        orbPedestal.localPosition = Vector3.LerpUnclamped(pedestalPositionStart, pedestalPositionTarget, standFrac);
        
        Vector3 standPositionStart = _standStartPosition + Vector3.down * downDistance;
        Vector3 standPositionTarget = _standStartPosition;
        stand.localPosition = Vector3.LerpUnclamped(standPositionStart, standPositionTarget, standFrac);

        // For the first colliderCloseDelay seconds sf is zero or negative, so Lerp holds the full
        // scale and the check below switches the collider off from the first close frame. For
        // example, with delay and duration both 0.7, at 1.05 s sf is 0.5.
        float sf = (stateTimer - colliderCloseDelay) / colliderCloseDuration;
        Vector3 collScale = Vector3.Lerp(_colliderScaleTarget, _colliderScaleStart, sf);
        collScale.y = _colliderScaleTarget.y;
        centerCollider.transform.localScale = collScale;

        if (sf <= 0)
        {
            // close center collider early
            centerCollider.gameObject.SetActive(false);
        }

        if (stateTimer >= closeDuration)
        {
            centerCollider.gameObject.SetActive(false);
            // SetIdleState deactivates the turret and resets the body and stand to the hidden
            // pose.
            SetIdleState();
        }
    }

    private State state;
    
    private enum State
    {
        Idle,

        PrepareOpen,
        Open,
        OpenIdle,

        Close
    }

    private void Update()
    {
        switch (state)
        {
            case State.Idle:
                IdleState();
                break;

            case State.PrepareOpen:
                PrepareMoveState();
                break;
            case State.Open:
                OpenState();
                break;
            case State.OpenIdle:
                OpenIdleState();
                break;

            case State.Close:
                CloseState();
                break;
        }
    }
    
    private void PlayEmergeAudio()
    {
        // hasPlayedOpenSound is never cleared, so the emerge sound plays once per component
        // lifetime.
        if (!hasPlayedOpenSound)
        {
            Audio.Play(audOpen, this);
            hasPlayedOpenSound = true;
        }
    }

    private void OnPressurePlateDown()
    {
        // This only arms closing. OpenIdleState still waits for an empty turret and a distant
        // player.
        readyToClose = true;
    }

    public void SetReadyCloseToTrue()
    {
        readyToClose = true;
    }
}
