/*
 * Moves a key from a pedestal along a chain of waypoints to a docking station wait target, and
 * then onto one engine of the Transporter instance. ActiveKey takes it from DORMANT to
 * FOLLOW_WAYPOINTS. LateUpdate then steers an invisible follow dummy toward the current waypoint
 * and drags the key after it, advancing once the player has touched that waypoint's triggers, if
 * it has any. At the final wait target it attaches once the player is on or near the transporter.
 * It glides onto the engine and, when the Dock animation reaches Docked, reparents there and sets
 * attachedAndDoneAnimating.
 */
using System;
using System.Collections.Generic;
using CameraShake;
using UnityEngine;

public class TransporterKey : MonoBehaviour
{
    public enum EngineSlot
    {
        NorthWest,
        NorthEast,
        SouthEast,
        SouthWest
    }

    public enum State
    {
        DORMANT,
        FOLLOW_WAYPOINTS,
        ATTACHING_TO_TRANSPORTER,
        IDLE_ON_TRANSPORTER,
        TRANSPORTER_FLYING,
        TRANSPORTER_LANDED
    }

    /// <summary>
    /// Runtime record per waypoint; the final one, the dock target, has no triggers, so it needs no
    /// player contact to count as reached.
    /// </summary>
    public class WayPoint
    {
        public Transform transform;

        public CollisionEvents[] triggers;

        public bool playerHasTriggered;

        public float moveSpeed = 1f;
    }

    public Animator animator;

    public AnimationCurve dynWingSoftnessCurve;

    /// <summary>
    /// A leader the key chases: it moves toward the waypoint at its own speed and the key moves
    /// toward it, which rounds off turns between waypoints.
    /// </summary>
    public Transform followDummy;

    public AnimationCurve attachToTransporterGlowCurve;

    public CameraShakeSettingsBase attachShake;

    [Header("Wing Color FX")]
    [SerializeField]
    private int materialIndex = 2;

    [SerializeField]
    private Renderer renderer;

    [Header("Scene specific")]
    public bool debug_showFollowDummy;

    public Transform keyDummyTransform;

    public List<Transform> wayPointTransforms;

    public TransporterDockingStation dockingStation;

    /// <summary>
    /// Distance from key to the final target at the moment that target became current; the far end
    /// of the range used to blend toward the final yaw.
    /// </summary>
    private float _lastWaypointDistance = 1f;

    /// <summary>
    /// Seconds before any waypoint can count as reached; it only counts down during
    /// FOLLOW_WAYPOINTS.
    /// </summary>
    private float _initialDelay = 1.5f;

    private float _finalTargetYRot = -1f;

    private readonly int _timeOffset = Shader.PropertyToID("_TimeOffset");

    private Transform _engineTargetTransform;

    private Vector3 _attachStartPos;

    private State _state;

    private float _stateTimer;

    private float _rotationTimer;

    private Quaternion _travelRotation;

    private float _startYRot;

    private float _approachFrac;

    private float _engineGlowTimer;

    private bool _didCameraShake;

    private float _dynRotationSpeedStart;

    private float _dynSensitivityStart;

    public EngineSlot transporterEngineSlot;

    /// <summary>
    /// Set true on entering IDLE_ON_TRANSPORTER and never cleared in this class.
    /// </summary>
    public bool attachedAndDoneAnimating { get; private set; }

    private List<WayPoint> _wayPoints;

    private int _currentWayPointIndex;

    /// <summary>
    /// Index is the waypoint position assigned to the trigger in Start. Only the player's collider
    /// counts, and only during FOLLOW_WAYPOINTS. A waypoint ahead of the current one can be marked
    /// early and then counts as reached as soon as the key arrives.
    /// </summary>
    private void OnWayPointTriggerEnter(Collider coll, int index)
    {
        if (_state == State.FOLLOW_WAYPOINTS && coll == Globals.player.collider)
        {
            _wayPoints[index].transform.gameObject.SetActive(value: false);
            _wayPoints[index].playerHasTriggered = true;
        }
    }

    public Material wingMaterial { get; private set; }

    private void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    private void Start()
    {
        if (Transporter.instance != null)
        {
            // The slot's enum value indexes engineAnimators directly, so the enum order must match
            // the order of that array.
            _engineTargetTransform = Transporter.instance.engineAnimators[(int)transporterEngineSlot].transform;
        }
        if (renderer != null)
        {
            // Reading renderer.materials gives this renderer its own material instances, so
            // wingMaterial is owned here and destroyed in OnDestroy.
            Material[] materials = renderer.materials;
            wingMaterial = materials[materialIndex];
            if (wingMaterial.HasProperty(_timeOffset))
            {
                // A random offset of 0 to 10 keeps several keys' wing shader animations from
                // running in step.
                wingMaterial.SetFloat(_timeOffset, UnityEngine.Random.Range(0f, 10f));
            }
        }
        if (Transporter.instance != null)
        {
            Transporter.instance.AddKey(this);
        }
        _wayPoints = new List<WayPoint>();
        // The loop runs Count + 1 times, so _wayPoints holds one more entry than
        // wayPointTransforms: the last is the docking station's wait target for this key's slot.
        for (int i = 0; i <= wayPointTransforms.Count; i++)
        {
            WayPoint waypoint = new WayPoint();
            if (i < wayPointTransforms.Count)
            {
                // The waypoint's triggers report its index, and its TransporterKeyWaypoint sets its speed.
                waypoint.transform = wayPointTransforms[i];
                waypoint.triggers = waypoint.transform.GetComponentsInChildren<CollisionEvents>();
                foreach (CollisionEvents trigger in waypoint.triggers)
                {
                    trigger.id = i;
                    trigger.OnTriggerEnterEventWithId += OnWayPointTriggerEnter;
                }
                TransporterKeyWaypoint settings = waypoint.transform.GetComponent<TransporterKeyWaypoint>();
                if (settings != null)
                {
                    waypoint.moveSpeed = settings.moveSpeed;
                }
            }
            else
            {
                // The slot chooses which of the station's four wait targets ends this key's path;
                // the default arm makes SouthWest the fallback.
                waypoint.transform = transporterEngineSlot switch
                {
                    EngineSlot.NorthWest => dockingStation.northWestTarget,
                    EngineSlot.NorthEast => dockingStation.northEastTarget,
                    EngineSlot.SouthEast => dockingStation.southEastTarget,
                    _ => dockingStation.southWestTarget,
                };
            }
            _wayPoints.Add(waypoint);
        }
        SetState(State.DORMANT);
        // The dummy is reparented and zeroed in the key's parent space; ActiveKey later moves both
        // into the pedestal's parent.
        followDummy.parent = base.transform.parent;
        followDummy.localPosition = Vector3.zero;
        followDummy.localRotation = Quaternion.identity;
        followDummy.GetComponent<MeshRenderer>().enabled = debug_showFollowDummy;
    }

    private void OnDestroy()
    {
        if (wingMaterial != null)
        {
            UnityEngine.Object.Destroy(wingMaterial);
        }
    }

    public void SetState(State newState)
    {
        // Every state change resets _stateTimer, which LateUpdate's blends use as their 0 to 1
        // progress, so each blend restarts on entry.
        _stateTimer = 0f;
        switch (newState)
        {
            case State.FOLLOW_WAYPOINTS:
                _rotationTimer = 0f;
                animator.Play("Awaken", 0, 0f);
                if (keyDummyTransform != null)
                {
                    // Travel rotation starts from the key dummy's current orientation, so the spin
                    // blends in from its resting pose.
                    _travelRotation = keyDummyTransform.rotation;
                    _startYRot = keyDummyTransform.eulerAngles.y;
                }
                break;
            case State.ATTACHING_TO_TRANSPORTER:
                // Starting point of the attach glide; with SmoothStep clamping at 1, the glide
                // lasts one second.
                _attachStartPos = base.transform.position;
                animator.CrossFadeInFixedTime("Dock", 0.3f);
                break;
            case State.DORMANT:
            case State.TRANSPORTER_FLYING:
                break;
            case State.IDLE_ON_TRANSPORTER:
                // Moved beside the engine target so the key rides with the transporter from here
                // on.
                base.transform.parent = _engineTargetTransform.parent;
                attachedAndDoneAnimating = true;
                break;
        }
        _state = newState;
    }

    private void LateUpdate()
    {
        _stateTimer += Time.deltaTime;
        switch (_state)
        {
            case State.FOLLOW_WAYPOINTS:
                {
                    _initialDelay -= Time.deltaTime;
                    float distToWayPoint = Vector3.Distance(base.transform.position, GetCurrentWayPoint().transform.position);
                    float distToDummy = Vector3.Distance(base.transform.position, followDummy.position);
                    float dummyDistToWayPoint = Vector3.Distance(followDummy.position, GetCurrentWayPoint().transform.position);
                    // Eases toward 0 at the waypoint and 1 at 4 units or more, at 1.5 per second;
                    // it scales key speed so the key slows as it arrives. At 2 units the target is
                    // 0.5.
                    _approachFrac = Mathf.MoveTowards(_approachFrac, Mathf.InverseLerp(0f, 4f, distToWayPoint), Time.deltaTime * 1.5f);
                    // The dummy moves 7 units per second, up to 14 as the key closes within 3
                    // units of it. At 1.5 units the factor is 1.5, giving 10.5 per second, so the
                    // leader pulls ahead when caught.
                    float dummyStep = Time.deltaTime * 7f * (1f + Mathf.InverseLerp(3f, 0f, distToDummy));
                    followDummy.position = Vector3.MoveTowards(followDummy.position, GetCurrentWayPoint().transform.position, dummyStep);
                    float moveSpeed = 4.5f * GetCurrentWayPoint().moveSpeed;
                    // Key speed is 4.5 times the waypoint's moveSpeed times _approachFrac;
                    // moveSpeed 2 and _approachFrac 0.5 give 4.5 units per second.
                    base.transform.position = Vector3.MoveTowards(base.transform.position, followDummy.position, Time.deltaTime * moveSpeed * _approachFrac);
                    // Reached when the waypoint has no triggers or the player touched it, the
                    // initial delay has run out, the key is within 5 units and the dummy within 1
                    // unit.
                    if ((GetCurrentWayPoint().triggers == null || GetCurrentWayPoint().triggers.Length == 0 || GetCurrentWayPoint().playerHasTriggered) && !(_initialDelay >= 0f) && !(distToWayPoint >= 5f) && !(dummyDistToWayPoint >= 1f))
                    {
                        GetCurrentWayPoint().transform.gameObject.SetActive(value: false);
                        // The index stops at the last entry, so the key stays at the wait target
                        // until the attach check below passes.
                        if (_currentWayPointIndex + 1 < _wayPoints.Count)
                        {
                            _currentWayPointIndex++;
                            if (_currentWayPointIndex == _wayPoints.Count - 1)
                            {
                                distToWayPoint = Vector3.Distance(base.transform.position, _wayPoints[_currentWayPointIndex].transform.position);
                                _lastWaypointDistance = distToWayPoint;
                                // The target yaw is kept at or above the key's yaw by adding 360;
                                // a target of 10 with the key at 350 gives 370.
                                _finalTargetYRot = ((GetCurrentWayPoint().transform.eulerAngles.y < base.transform.eulerAngles.y) ? (GetCurrentWayPoint().transform.eulerAngles.y + 360f) : GetCurrentWayPoint().transform.eulerAngles.y);
                            }
                        }
                    }
                    _rotationTimer += Time.deltaTime;
                    if (keyDummyTransform != null)
                    {
                        Quaternion to = Quaternion.identity;
                        // Travel rotation chases a yaw spinning at 40 degrees per second, and it
                        // is blended in over the state's first second.
                        _travelRotation = Quaternion.Slerp(_travelRotation, Quaternion.Euler(0f, _startYRot + _rotationTimer * 40f, 0f), Mathf.SmoothStep(0f, 1f, _stateTimer));
                        to = Quaternion.Slerp(keyDummyTransform.rotation, _travelRotation, Mathf.SmoothStep(0f, 1f, _stateTimer));
                        if (_currentWayPointIndex == _wayPoints.Count - 1)
                        {
                            // 0 while the key is as far as when this target became current, 1 at
                            // 0.4 units, so the key turns to the target's yaw as it closes in.
                            float finalApproachFrac = Mathf.InverseLerp(_lastWaypointDistance, 0.4f, distToWayPoint);
                            to = Quaternion.Slerp(to, Quaternion.Euler(0f, _finalTargetYRot, 0f), Mathf.SmoothStep(0f, 1f, finalApproachFrac));
                            if (Transporter.instance != null)
                            {
                                // Horizontal distance only; 225 is 15 squared, so near means
                                // within 15 units.
                                Vector3 playerToTransporter = Transporter.instance.transform.position - Globals.player.transform.position;
                                playerToTransporter.y = 0f;
                                bool playerIsNear = playerToTransporter.sqrMagnitude < 225f;
                                // Attaches within 1 unit of the wait target if the player is
                                // aboard, or is near and was aboard in the last 5 seconds.
                                if (distToWayPoint < 1f && (Transporter.instance.isPlayerOnTransporter || (playerIsNear && Transporter.instance.timeSincePlayerOnTransporter < 5f)))
                                {
                                    SetState(State.ATTACHING_TO_TRANSPORTER);
                                }
                            }
                        }
                        base.transform.rotation = to;
                    }
                    break;
                }
            case State.ATTACHING_TO_TRANSPORTER:
                _rotationTimer += Time.deltaTime;
                _travelRotation = Quaternion.Euler(0f, _startYRot + _rotationTimer * 40f, 0f);
                // Rotation blends from the wait target's rotation, not the key's own, to the
                // engine's over one second.
                base.transform.rotation = Quaternion.Slerp(_wayPoints[_currentWayPointIndex].transform.rotation, _engineTargetTransform.rotation, Mathf.SmoothStep(0f, 1f, _stateTimer));
                base.transform.position = Vector3.Lerp(_attachStartPos, _engineTargetTransform.position, Mathf.SmoothStep(0f, 1f, _stateTimer));
                // The shake fires once, 1.33 seconds into attaching.
                if (!_didCameraShake && _stateTimer >= 1.33f)
                {
                    _didCameraShake = true;
                    CameraShakeManager.Shake(attachShake);
                }
                // The glide ends at one second, but the state changes only when the Dock animation
                // has reached Docked.
                if (animator.GetCurrentAnimatorStateInfo(0).IsName("Docked"))
                {
                    SetState(State.IDLE_ON_TRANSPORTER);
                }
                break;
            case State.DORMANT:
            case State.IDLE_ON_TRANSPORTER:
            case State.TRANSPORTER_FLYING:
                break;
        }
        switch (_state)
        {
            case State.IDLE_ON_TRANSPORTER:
            case State.TRANSPORTER_FLYING:
                _engineGlowTimer += Time.deltaTime;
                break;
            case State.ATTACHING_TO_TRANSPORTER:
            case State.DORMANT:
            case State.FOLLOW_WAYPOINTS:
            case State.TRANSPORTER_LANDED:
                break;
        }
    }

    /// <summary>
    /// Called by the pedestal; both key and dummy move into the pedestal's parent space before
    /// following begins.
    /// </summary>
    public void ActiveKey(Transform pedestalTopTransform)
    {
        base.transform.parent = pedestalTopTransform.parent;
        followDummy.parent = pedestalTopTransform.parent;
        SetState(State.FOLLOW_WAYPOINTS);
    }

    public bool IsDormant()
    {
        return _state == State.DORMANT;
    }

    /// <summary>
    /// The index never passes the last entry, so this stays in range once Start has filled the
    /// list.
    /// </summary>
    public WayPoint GetCurrentWayPoint()
    {
        return _wayPoints[_currentWayPointIndex];
    }
}
