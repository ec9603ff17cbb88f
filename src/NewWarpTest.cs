/*
 * Animates the player, and any key following them, into a warp at this object's position.
 * StartWarpIn freezes the player, records their angle, flat distance and height relative to this
 * centre, and fires the camera, key and player animations. Update then moves the player along
 * curves sampled at _timer: one full orbit in slow mode, or a straight move in fast mode, while
 * squashing the pelvis. A following key is steered through a dummy transform until its warping
 * time passes, which also stops the sequence. StopWarpInToOrb ends only the player motion.
 */
using UnityEngine;

public class NewWarpTest : MonoBehaviour
{
    public Animator cameraAnimator;

    public Transform dummyKeyTransform;

    private Animator _playerAnimator;

    private Transform _playerTransform;

    private Transform _playerRotateTransform;

    private Transform _scaleTransform;

    private Transform _enterTransform;

    private Transform _exitTransform;

    private Transform _cameraTransform;

    private Transform _onTopCameraTransform;

    [Header("Slow")]
    public AnimationCurve distanceCurve;

    public AnimationCurve rotationCurve;

    public AnimationCurve yPosCurve;

    public AnimationCurve yScaleCurve;

    [Space]
    public AnimationCurve key_distanceCurve;

    public AnimationCurve key_yPosCurve;

    public AnimationCurve key_rotationCurve;

    public AnimationCurve key_swirlLerpCurve;

    public AnimationCurve key_swirlDistanceCurve;

    public AnimationCurve key_lerpToTargetCurve;

    public AnimationCurve key_OverrideWeightCurve;

    [Header("Fast")]
    public AnimationCurve distanceCurveFast;

    public AnimationCurve lerpYRotationCurveFast;

    public AnimationCurve yPosCurveFast;

    public AnimationCurve yScaleCurveFast;

    [Space]
    public AnimationCurve key_distanceCurveFast;

    public AnimationCurve key_yPosCurveFast;

    public AnimationCurve key_rotationCurveFast;

    public AnimationCurve key_swirlLerpCurveFast;

    public AnimationCurve key_swirlDistanceCurveFast;

    public AnimationCurve key_lerpToTargetCurveFast;

    public AnimationCurve key_OverrideWeightCurveFast;

    private Key _key;

    private bool _fastWarp;

    private bool _started;

    private bool _finished;

    private Quaternion _startRot;

    /// <summary>
    /// The angle is in radians, measured from +Z toward +X, so Sin gives the x part and Cos gives
    /// the z part when a position is rebuilt.
    /// </summary>
    private float _startAngle;

    private float _startDistance;

    /// <summary>
    /// Height above the centre that the player eases to over the first second.
    /// </summary>
    private float _endPosY;

    /// <summary>
    /// Seconds after which the key's warp ends in slow mode; _keyWarpingTimeFast is the fast
    /// counterpart.
    /// </summary>
    public float _keyWarpingTime = 2.5f;

    public float _keyWarpingTimeFast = 1.5f;

    private Vector3 _keyStartPos;

    private float _keyStartPosY;

    private Quaternion _keyStartRot;

    private float _keyStartYRot;

    private float _keyStartAngle;

    private float _keyStartDistance;

    private Vector3 _keyFollowPlayerOffset;

    /// <summary>
    /// Seconds since StartWarpIn; every curve in this class is sampled at this value.
    /// </summary>
    private float _timer;

    private float _debugAngle;

    /// <summary>
    /// Trigger hashes are computed once, so SetTrigger avoids string lookups.
    /// </summary>
    private int _WarpInCamTrigger = Animator.StringToHash("_WarpInCam");

    private int _WarpInCamFastTrigger = Animator.StringToHash("_WarpInCamFast");

    private int _WarpInCamReset = Animator.StringToHash("_Reset");

    /// <summary>
    /// Layer indices are looked up in Start and are -1 when the animator lacks the layer.
    /// </summary>
    private int _warpLayer;

    private int _warpWithOrbLayer;

    private void Start()
    {
        // Caches the player, rig and camera transforms. Update reads _playerTransform every frame,
        // so this must run first.
        this._playerTransform = Globals.player.transform;
        this._playerAnimator = Globals.player.playerAnimation.transform.GetComponentInChildren<Animator>();
        this._scaleTransform = this._playerAnimator.transform.Find("PlayerRig:Player_Pelvis_bone");
        this._playerRotateTransform = Globals.player.playerAnimation.transform;
        this._cameraTransform = Globals.cameraScript.transform;
        this._onTopCameraTransform = Globals.warpManager.renderOnTopCamera.transform;
        this._warpLayer = this._playerAnimator.GetLayerIndex("WarpLayer");
        this._warpWithOrbLayer = this._playerAnimator.GetLayerIndex("WarpWithOrbLayer");
    }

    public void StartWarpIn(bool fast, WarpPedestal warpPedestal, WarpPoint warpPoint)
    {
        // Resets the run state, so a new warp restarts from time zero.
        this._started = true;
        this._finished = false;
        this._timer = 0f;
        Globals.player.Freeze();
        Globals.player.FreezePhysics();
        Vector3 playerPosition = this._playerTransform.position;
        this._startRot = this._playerRotateTransform.localRotation;
        // For example, a player 2 units along +X from the centre gives Atan2(2, 0) = pi/2.
        this._startAngle = Mathf.Atan2(playerPosition.x - base.transform.position.x, playerPosition.z - base.transform.position.z);
        this._endPosY = warpPoint.playerAtCenterYOffset;
        // Distance is measured on the XZ plane only, so a height difference does not widen the
        // orbit.
        Vector3 flatOffset = this._playerTransform.position - base.transform.position;
        flatOffset.y = 0f;
        this._startDistance = flatOffset.magnitude;
        this._key = Globals.player.GetKeyFollowingPlayer();
        if (this._key)
        {
            Transform keyTransform = this._key.transform;
            // The pedestal is the key's swirl centre during the warp, and the warp point is its
            // centre after StopWarpInToOrb.
            this._enterTransform = warpPedestal.transform;
            this._exitTransform = warpPoint.transform;
            this._keyStartPos = keyTransform.position;
            this._keyStartRot = keyTransform.localRotation;
            this._keyStartYRot = keyTransform.localEulerAngles.y;
            this._keyStartAngle = Mathf.Atan2(this._keyStartPos.x - base.transform.position.x, this._keyStartPos.z - base.transform.position.z);
            flatOffset = keyTransform.position - base.transform.position;
            flatOffset.y = 0f;
            this._keyStartDistance = flatOffset.magnitude;
            this._keyStartPosY = keyTransform.position.y - this._enterTransform.position.y;
            this._keyFollowPlayerOffset = Vector3.zero;
            // While this flag is set, Update keeps steering the key.
            this._key.isWarpingIn = true;
            this._key.animator.SetTrigger(fast ? "_warpFast" : "_warp");
        }
        this._fastWarp = fast;
        if (this._fastWarp)
        {
            this.cameraAnimator.SetTrigger(this._WarpInCamFastTrigger);
        }
        else
        {
            this.cameraAnimator.SetTrigger(this._WarpInCamTrigger);
        }
        
        Globals.player.playerAnimation.PlayWarpIn(this._fastWarp);
    }

    public void StopWarpInToOrb()
    {
        // Update stops moving the player but keeps steering a warping key, now around the exit
        // transform.
        this._finished = true;
        // Scale is reset on both the rig bone and the pelvisTransform, so no squash remains.
        this._scaleTransform.localScale = Vector3.one;
        this._playerAnimator.gameObject.SetActive(true);
        Globals.player.playerAnimation.pelvisTransform.localScale = Vector3.one;
        this.cameraAnimator.SetTrigger(this._WarpInCamReset);
    }

    private void Update()
    {
        // Nothing runs until StartWarpIn. _started is cleared only when a key finishes warping.
        if (this._started)
        {
            Vector3 center = base.transform.position;
            if (!this._finished)
            {
                if (this._fastWarp)
                {
                    // In fast mode the player keeps the starting angle and moves along that line
                    // as distanceCurveFast scales the start distance.
                    Vector3 playerPosition = center + new Vector3(Mathf.Sin(this._startAngle), 0f, Mathf.Cos(this._startAngle)) * (this._startDistance * this.distanceCurveFast.Evaluate(this._timer));
                    // Height is the centre height, plus a SmoothStep from 0 to _endPosY over the
                    // first second, plus the curve offset; at _timer 0.5 with _endPosY 2, the
                    // SmoothStep part is 1.
                    playerPosition.y = base.transform.position.y + Mathf.SmoothStep(0f, this._endPosY, Mathf.Min(1f, this._timer)) + this.yPosCurveFast.Evaluate(this._timer);
                    // Turns the rig toward a -180 degree roll about Z, by the curve's weight.
                    this._playerRotateTransform.localRotation = Quaternion.Slerp(this._startRot, Quaternion.Euler(0f, 0f, -180f), this.lerpYRotationCurveFast.Evaluate(this._timer));
                    this._playerTransform.position = playerPosition;
                    float t = yScaleCurveFast.Evaluate(this._timer);
                    // Stretches Y by t and narrows X and Z by a quarter of t; t = 0.4 gives (0.9,
                    // 1.4, 0.9).
                    Globals.player.playerAnimation.pelvisTransform.localScale = new Vector3(1f - t * 0.25f, 1f + t, 1f - t * 0.25f);
                }
                else
                {
                    // The angle sweeps one full turn (2 pi) as rotationCurve goes from 0 to 1, so
                    // the player orbits the centre once.
                    float orbitAngle = Mathf.Lerp(this._startAngle, this._startAngle + 6.28318548f, this.rotationCurve.Evaluate(this._timer));
                    Vector3 playerPosition = center + new Vector3(Mathf.Sin(orbitAngle), 0f, Mathf.Cos(orbitAngle)) * (this._startDistance * this.distanceCurve.Evaluate(this._timer));
                    playerPosition.y = base.transform.position.y + Mathf.SmoothStep(0f, this._endPosY, Mathf.Min(1f, this._timer)) + this.yPosCurve.Evaluate(this._timer);
                    // Unlike fast mode, the roll follows time linearly and completes after one
                    // second.
                    this._playerRotateTransform.localRotation = Quaternion.Slerp(this._startRot, Quaternion.Euler(0f, 0f, -180f), Mathf.Clamp01(this._timer));
                    this._playerTransform.position = playerPosition;
                    float t = yScaleCurve.Evaluate(this._timer);
                    Globals.player.playerAnimation.pelvisTransform.localScale = new Vector3(1f - t * 0.25f, 1f + t, 1f - t * 0.25f);
                }
            }
            if (this._key && this._key.isWarpingIn)
            {
                Transform swirlCenter = this._finished ? this._exitTransform : this._enterTransform;
                // The key heads toward the on-top camera while it is active, and toward the main
                // camera otherwise.
                Transform activeCamera = this._onTopCameraTransform.gameObject.activeInHierarchy ? this._onTopCameraTransform : this._cameraTransform;
                if (this._fastWarp)
                {
                    // The key path is built in stages: lerp from the swirl centre toward the
                    // camera, blend toward a point circling the centre, blend from the key's start
                    // position toward that result, then add height.
                    this.dummyKeyTransform.position = Vector3.Lerp(swirlCenter.position, activeCamera.position, this.key_distanceCurveFast.Evaluate(this._timer));
                    // The rotation curve is in degrees and is converted to radians here.
                    float swirlAngle = this.key_rotationCurveFast.Evaluate(this._timer) * Mathf.Deg2Rad;
                    this.dummyKeyTransform.position = Vector3.Lerp(this.dummyKeyTransform.position, swirlCenter.position + new Vector3(Mathf.Sin(swirlAngle), 0f, Mathf.Cos(swirlAngle)) * this.key_swirlDistanceCurveFast.Evaluate(this._timer), this.key_swirlLerpCurveFast.Evaluate(this._timer));
                    this.dummyKeyTransform.position = Vector3.Lerp(this._keyStartPos, this.dummyKeyTransform.position, this.key_lerpToTargetCurveFast.Evaluate(this._timer));
                    this.dummyKeyTransform.position += Vector3.up * this.key_yPosCurveFast.Evaluate(this._timer);
                    this._key.SetPositionOverride(dummyKeyTransform.position, key_OverrideWeightCurveFast.Evaluate(_timer));
                    Vector3 toPlayer = _playerTransform.position - _key.transform.position;
                    toPlayer.y = 0f;
                    Quaternion lookRotation = Quaternion.LookRotation(toPlayer, Vector3.up);
                    // The rotation weight grows with time at 0.1 per second, giving 0.15 at 1.5 s.
                    this._key.SetRotationOverride(lookRotation, this._timer * 0.1f);
                    // At the end both overrides are set with weight 0, and the whole sequence
                    // stops.
                    if (this._timer >= this._keyWarpingTimeFast)
                    {
                        this._key.isWarpingIn = false;
                        this._started = false;
                        this._key.SetPositionOverride(this.dummyKeyTransform.position, 0f);
                        this._key.SetRotationOverride(lookRotation, 0f);
                    }
                }
                else
                {
                    // This is the same staged path as the fast branch, using the slow curves and
                    // _keyWarpingTime.
                    this.dummyKeyTransform.position = Vector3.Lerp(swirlCenter.position, activeCamera.position, this.key_distanceCurve.Evaluate(this._timer));
                    float swirlAngle = this.key_rotationCurve.Evaluate(this._timer) * Mathf.Deg2Rad;
                    this.dummyKeyTransform.position = Vector3.Lerp(this.dummyKeyTransform.position, swirlCenter.position + new Vector3(Mathf.Sin(swirlAngle), 0f, Mathf.Cos(swirlAngle)) * this.key_swirlDistanceCurve.Evaluate(this._timer), this.key_swirlLerpCurve.Evaluate(this._timer));
                    this.dummyKeyTransform.position = Vector3.Lerp(this._keyStartPos, this.dummyKeyTransform.position, this.key_lerpToTargetCurve.Evaluate(this._timer));
                    this.dummyKeyTransform.position += Vector3.up * this.key_yPosCurve.Evaluate(this._timer);
                    this._key.SetPositionOverride(dummyKeyTransform.position, key_OverrideWeightCurve.Evaluate(_timer));
                    Vector3 toPlayer = _playerTransform.position - _key.transform.position;
                    toPlayer.y = 0f;
                    Quaternion lookRotation = Quaternion.LookRotation(toPlayer, Vector3.up);
                    this._key.SetRotationOverride(lookRotation, this._timer * 0.1f);
                    if (this._timer >= this._keyWarpingTime)
                    {
                        this._key.isWarpingIn = false;
                        this._started = false;
                        this._key.SetPositionOverride(this.dummyKeyTransform.position, 0f);
                        this._key.SetRotationOverride(lookRotation, 0f);
                    }
                }
            }
            // The timer advances after all sampling, so the first frame samples every curve at 0.
            this._timer += Time.deltaTime;
        }
        // Angle from the player to the centre in degrees (57.29578 is 180/pi); it is updated every
        // frame, even when idle.
        this._debugAngle = Mathf.Atan2(base.transform.position.x - this._playerTransform.position.x, base.transform.position.z - this._playerTransform.position.z) * 57.29578f;
    }
}
