/*
 * Carries an orb from a start container to an end container through an animated pipe. Update
 * watches the start container; once an orb sits fully in place, it takes the orb, plays the travel
 * animation, resets the per-trip state and seeds the spring rig. LateUpdate then pins the orb to
 * orbTargetTransform, starts each ring's pass animation as that target nears it, and turns the orb
 * toward the trailing spring body. Animation events switch on the end scale curve and the final
 * glide, which docks the orb in the end container and clears _inProgress so a new trip can start.
 */
using UnityEngine;

public class PeristalticPipe : MonoBehaviour {
    public Animator pipeAnimator;
    public Transform orbTargetTransform;
    public Transform ringParentTransform;
    public OrbContainer orbContainerStart;
    public OrbContainer orbContainerEnd;
    public AnimationCurve orbScaleCurveStart;
    public AnimationCurve orbScaleCurveEnd;
    public Animator pipeEntranceCloser;
    public string travelAnimationOverride;
    public Transform followTransformForPhysicsRotation;
    /// <summary>
    /// Handed to the spring rig once in Start; changing it later has no effect.
    /// </summary>
    public Vector3 springAnchor = new Vector3(0, 0, 2.5f);
    public AudioSourceController travelAud;
    public LookAt lookAt;

    int _closePipe = Animator.StringToHash("_ClosePipe");
    Orb _orb;
    Animator[] _ringAnimators;
    Vector3[] _ringPositions;
    bool[] _ringsStarted;
    /// <summary>
    /// True from pickup until the orb docks in the end container; while set, no new orb is taken.
    /// </summary>
    bool _inProgress;
    bool _scaleUp;
    bool _goingToEndPoint;
    float _timer;
    float _scaleUpTimer;
    float _goingToEndPointTimer;
    /// <summary>
    /// Orb speed in units per second, measured while it follows the animated target and reused to
    /// drive the final glide.
    /// </summary>
    float _prevOrbVelocity;

    OrbPipeSpringPhysics orbPipeSpringPhysics;

    int _animID_Pass = Animator.StringToHash("Pass");

    void Start() {
        if (lookAt)
            lookAt.DeactivateLookAt();

        _ringAnimators = ringParentTransform.GetComponentsInChildren<Animator>();
        _ringPositions = new Vector3[_ringAnimators.Length];
        _ringsStarted = new bool[_ringAnimators.Length];
        var hash = Animator.StringToHash("offset");
        // Staggers the rings. With four rings, (1 - i/4) * 2 gives 2, 1.5, 1 and 0.5, which wrap
        // into offsets 0, 0.5, 0 and 0.5.
        for (int i = 0; i < _ringAnimators.Length; i++) {
            _ringPositions[i] = _ringAnimators[i].transform.position;
            var frac = i / (float)_ringAnimators.Length;
            _ringAnimators[i].SetFloat(hash, Mathf.Repeat((1f - frac) * 2f, 1f));

            _ringAnimators[i].keepAnimatorStateOnDisable = true;
        }
        // The rig is added at runtime, so Start must have run before Update can pass it an orb.
        orbPipeSpringPhysics = gameObject.AddComponent<OrbPipeSpringPhysics>();
        orbPipeSpringPhysics.CreateSpringPhysicsObjects(springAnchor);

        // Helper transform: its rotation is worked out each frame and copied onto the orb.
        var lookAtGo = new GameObject();
        followTransformForPhysicsRotation = lookAtGo.transform;
        followTransformForPhysicsRotation.name = "followTransformForPhysicsRotation";
        lookAtGo.transform.parent = transform;
        if (pipeEntranceCloser)
            pipeEntranceCloser.keepAnimatorStateOnDisable = true;

        pipeAnimator.keepAnimatorStateOnDisable = true;
    }

    /// <summary>
    /// Restores an already used pipe: the closer shows its closed idle pose, and the start
    /// container refuses put-downs.
    /// </summary>
    public void LoadClosed() {
        if (pipeEntranceCloser) {
            pipeEntranceCloser.Play("PipeClosed_Idle");
        }
        orbContainerStart.disablePutDown = true;
    }

    /// <summary>
    /// Raised by the travel animation. From here LateUpdate stops pinning the orb to
    /// orbTargetTransform and glides it to the end container.
    /// </summary>
    public void AnimEvent_OrbEndTransition() {
        _goingToEndPoint = true;
        _goingToEndPointTimer = 0f;
    }

    public void AnimEvent_OrbScaleUp() {
        _scaleUp = true;
    }

    void Update() {

        if (!_inProgress && orbContainerStart.OrbFullyInPlace()) {

            // An empty override falls back to the "Travel" state.
            var travelAnimation = string.IsNullOrEmpty(travelAnimationOverride) ? "Travel" : travelAnimationOverride;
            pipeAnimator.Play(travelAnimation, 0, 0f);

            for (int i = 0; i < _ringAnimators.Length; i++) {
                _ringsStarted[i] = false;
            }
            _inProgress = true;
            _orb = orbContainerStart.GetOrb();
            // Unfollowing before release keeps the container from driving the orb. From now on
            // LateUpdate sets its position directly.
            _orb.SetTransformToFollow(null);
            orbContainerStart.ReleaseOrb();

            _timer = 0f;
            _scaleUpTimer = 0f;
            _scaleUp = false;
            _goingToEndPoint = false;

            orbPipeSpringPhysics.OrbEnteredPipe(_orb);
            followTransformForPhysicsRotation.LookAt(orbPipeSpringPhysics.GetSpringTransform().position);
            travelAud.transformToFollow = _orb.transform;
            Audio.Play(travelAud, this);
            if (lookAt) {
                lookAt.ActivateLookAt();
            }
            // Remembers that the look-at was switched on for this trip, so LateUpdate keeps
            // feeding it the orb position.
            lookAtActive = lookAt != null;

            if (pipeEntranceCloser) {
                pipeEntranceCloser.SetTrigger(_closePipe);
                orbContainerStart.disablePutDown = true;
            }
        }

    }

    bool lookAtActive;
    void LateUpdate() {
        // Once the player holds an orb, the look-at is switched off for the rest of the trip.
        if (lookAt != null && lookAtActive && Globals.player.GetCarriedOrb() != null) {
            lookAt.DeactivateLookAt();
            lookAtActive = false;
        }

        if (_inProgress) {

            // Position before this frame's move, used below to measure speed.
            var prevPos = _orb.transform.position;

            for (int i = 0; i < _ringAnimators.Length; i++) {
                if (!_ringsStarted[i]) {
                    var distSqr = (orbTargetTransform.position - _ringPositions[i]).sqrMagnitude;
                    // A ring starts when the target comes within 2 units. Squared distances are
                    // compared, and each ring fires only once per trip.
                    if (distSqr <= 2f * 2f) {
                        _ringAnimators[i].CrossFadeInFixedTime(_animID_Pass, 0.2f);
                        _ringsStarted[i] = true;
                    }
                }
            }

            if (_scaleUp) {
                _orb.SetScaleMultiplier(orbScaleCurveEnd.Evaluate(_scaleUpTimer));
                _scaleUpTimer += Time.deltaTime;
            }
            if (_goingToEndPoint) {
                // Starts at the measured speed and eases to 20% of it over the first third of a
                // second, then stays there. E.g. 6 units/s ends at 1.2 units/s.
                var t = _prevOrbVelocity * Mathf.SmoothStep(1f, 0.2f, _goingToEndPointTimer * 3f) * Time.deltaTime;
                _orb.transform.position = Vector3.MoveTowards(_orb.transform.position, orbContainerEnd.orbAttachPos.position, t);
                // Docks when within 0.01 units: it then follows the end attach point, the trip
                // ends and the scale returns to 1.
                if ((_orb.transform.position - orbContainerEnd.orbAttachPos.position).sqrMagnitude <= 0.0001f) {
                    orbContainerEnd.AttachOrb(_orb);
                    _orb.SetTransformToFollow(orbContainerEnd.orbAttachPos);
                    _inProgress = false;
                    _orb.SetScaleMultiplier(1f);
                }
                _goingToEndPointTimer += Time.deltaTime;

            } else {
                _orb.SetScaleMultiplier(orbScaleCurveStart.Evaluate(_timer));
                _orb.transform.position = orbTargetTransform.position;
                // On a zero-length frame the last measured speed is kept instead of dividing by
                // zero.
                if (Time.deltaTime > 0) {
                    _prevOrbVelocity = (_orb.transform.position - prevPos).magnitude / Time.deltaTime;
                }
            }

            followTransformForPhysicsRotation.transform.position = _orb.transform.position;
            // The kinematic end moves before the LookAt, so the direction points at the spring
            // body's lagging position.
            orbPipeSpringPhysics.UpdateSprings();
            followTransformForPhysicsRotation.LookAt(orbPipeSpringPhysics.GetSpringTransform().position);
            var rot = followTransformForPhysicsRotation.localRotation.eulerAngles;
            // Copies pitch into roll, so the orb banks as much as it pitches toward the spring
            // body.
            rot.z = rot.x * 1f;
            followTransformForPhysicsRotation.localRotation = Quaternion.Euler(rot);
            _orb.transform.rotation = followTransformForPhysicsRotation.rotation;
            // Drives orbScaleCurveStart and starts from zero on each trip.
            _timer += Time.deltaTime;

            if (lookAtActive) {
                lookAt._transformToLookAt.position = _orb.transform.position;
            }
        }
    }
}
