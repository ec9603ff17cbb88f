/*
 * Moves the player between nested universes with an animated camera transition: warping in enters
 * the universe held inside an orb, and warping out returns to the universe that holds the current
 * universe's orb. StartWarpIn and StartWarpOut record the starting state in fields (player and key
 * positions, camera offsets and angles, clip planes, zoom offsets), set warpingIn or warpingOut,
 * freeze the player and pause the main camera logic. Update then calls UpdateWarpIn_NewAnimated or
 * UpdateWarpOut once per frame, followed by UpdateRenderStuff. Each of those per-frame methods
 * advances warpTimer through time-scale curves and places the main, warp and render-on-top cameras
 * from the recorded values. When its normalized time reaches 1, it restores layers, cameras, scale
 * and control, changes currentUniverse and raises the matching finished event. The fish-eye
 * timers, the input-freeze timer and the time-since counters advance on every frame, whether or
 * not a warp is running.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Unity.Mathematics;
using CameraShake;
using UnityEngine.Rendering.PostProcessing;
using Welbelor.Platform;

/// <summary>
/// Awake stores this instance in Globals.warpManager, which is how the player, camera and other
/// code reach it. All warp progress lives in instance fields that the start methods write and the
/// per-frame methods read, so only one warp direction can run at a time.
/// </summary>
public class WarpManager : MonoBehaviour {
    //declear stuff

    #region EVENTS
    public event WarpManagerEvent warpedIn;
    /// <summary>
    /// Raised by StartWarpIn before any warp state is set up. Its counterpart warpedIn is raised
    /// only when UpdateWarpIn_NewAnimated reaches its end state.
    /// </summary>
    public event WarpManagerEvent warpInStarted;
    /// <summary>
    /// Raised at the end of UpdateWarpOut, after warpingOut has been cleared and currentUniverse
    /// has moved to the parent universe, so handlers already see the new state.
    /// </summary>
    public event WarpManagerEvent warpedOut;
    /// <summary>
    /// Raised by StartWarpOut only after its early false return has been passed, so a refused warp
    /// out never raises it.
    /// </summary>
    public event WarpManagerEvent warpOutStarted;
    /// <summary>
    /// Raised in both directions with the universe being left and the one being entered. On warp
    /// out, the target is the universe of the orb's container, reached through null-conditional
    /// calls, so it can be null.
    /// </summary>
    public event WarpEvent warpStarted;
    #endregion EVENTS

    #region PUBLIC FIELDS
    public delegate void WarpEvent(Universe from, Universe to);
    public delegate void WarpManagerEvent();

    public AnimationCurve fishEyeCurve;
    /// <summary>
    /// Sampled by UpdateFishEye at fishEyeTimer times nEWwARP_fishEyeSpeedScale, and the sample
    /// times fishEyeStrength becomes the lens strength of both cameras.
    /// </summary>
    public AnimationCurve newWarp_fishEyeCurve;
    public float fishEyeStrength = 1.5f;

    public AnimationCurve playerScaleCurve;
    public AnimationCurve playerScaleOutCurve;

    /// <summary>
    /// StartWarpIn sets its scale to zero and StartWarpOut sets it to 100. After that, each
    /// UpdateWarpOut frame recomputes its scale and local position from sphereStartLocalPos, the
    /// original local position recorded in Start.
    /// </summary>
    public Transform warpSphere;
    public Vector3 warpSphereWarpInScaleScaler;

    public AnimationCurve scaleScalerCurve;
    /// <summary>
    /// Sampled at the warp-in fraction, and the orb visuals are scaled to 1 + sample *
    /// newWarp_orbWarpScale. For example, a sample of 0.5 with a scale of 10 gives 6.
    /// </summary>
    public AnimationCurve warpInScaleCurve;
    /// <summary>
    /// Scales the orb visuals during warp out and sets the camera clearance radius around that orb
    /// in UpdateWarpOut.
    /// </summary>
    public float orbWarpScale = 5f;
    public float newWarp_orbWarpScale = 10f;
    /// <summary>
    /// UpdateWarpOut uses 1 minus this curve's sample as the shrinking factor for both the warp
    /// sphere and the orb visuals, so a curve running from 0 to 1 shrinks them to their base size.
    /// </summary>
    public AnimationCurve _warpOUTScaleCurve;

    public AnimationCurve warpINAlphaCurve;

    public AnimationCurve textureAnimCutoutCurve;
    public AnimationCurve warpOUT_textureAnimCutoutCurve;

    /// <summary>
    /// Only this fraction of the distance offset is added to the warp camera's depth near plane,
    /// while the fog planes get the full offset. For example, an offset of 100 moves the fog planes
    /// by 100 but the near plane by 75.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float planeOffsetFactor = 0.75f;
    /// <summary>
    /// Start multiplies this by the camera's fov_zoomScale once. UpdateWarpOut then uses it as the
    /// distance by which the warp and main cameras are pulled back along the view axis.
    /// </summary>
    public float zoomDistance = 25f;
    /// <summary>
    /// Multiplied by fov_zoomScale in Start. The warp-in camera starts twice this distance (times
    /// warpIn_orbWorldZoomScale) behind its end position and closes in as the eased time rises.
    /// </summary>
    public float newwarp_zoomDistance = 245f;
    /// <summary>
    /// Start divides this by fov_zoomScale, and UpdateWarpOut divides the whole sphere scale vector
    /// by fov_zoomScale again.
    /// </summary>
    public float sphereScaleToTarget = 45f;


    /// <summary>
    /// Remaps the clamped warp-out time for the normal warp out. The player's path in UpdateWarpOut
    /// reads this curve in both modes, and the warp out ends only once both remapped values reach
    /// 1.
    /// </summary>
    public AnimationCurve warpOutTimeCurve;
    /// <summary>
    /// Used in place of warpOutTimeCurve for the camera, sphere and orb animation while
    /// slowWarpOutActive is set.
    /// </summary>
    public AnimationCurve warpOutTimeCurve_slowmo;
    public AnimationCurve warpOutAlphaCurve;

    /// <summary>
    /// Eases the camera travel in both directions. In warp in it shapes the approach of the warp
    /// camera, and in warp out it shapes the pull-back and the zoom-offset blend.
    /// </summary>
    public AnimationCurve test_easeInCameraOutCurve;
    public AnimationCurve keyScaleCurve;

    /// <summary>
    /// Copied into newWarp_currentWarpIsFastWarp when a warp in starts, so changing it during a
    /// warp has no effect until the next one.
    /// </summary>
    public bool NewWarpIsFast;
    /// <summary>
    /// Multiplies the scaled deltaTime added to warpTimer during warp in, and also the fish-eye
    /// timer's rate.
    /// </summary>
    public float warpTimerSpeedScale = 1f;
    /// <summary>
    /// Multiplies the scaled deltaTime added to warpTimer during warp out, and also the warp-out
    /// fish-eye timer's rate.
    /// </summary>
    public float warpOUTTimerSpeedScale = 1.2f;
    /// <summary>
    /// A fast warp shifts the warp-in window and the fish-eye start earlier by this many timer
    /// units. With a start of 1.5, an end of 2.5 and an offset of 0.8, the window runs from timer
    /// 0.7 to 1.7.
    /// </summary>
    public float newWarp_fastWarpTimeOffset = 0.8f;
    /// <summary>
    /// warpTimer values between this and newWarp_EndTime map to a warp-in fraction from 0 to 1.
    /// Below the start, the fraction stays 0 and the warp and on-top cameras are not yet shown.
    /// </summary>
    public float newWarp_startTime = 1.5f;
    public float newWarp_EndTime = 2.5f;
    /// <summary>
    /// The warp camera's field of view runs linearly from this value to 20 as the warp-in fraction
    /// goes from 0 to 1.
    /// </summary>
    public float newWarp_warpCameraFOVStart = 35f;
    public float newWarp_startFishEyeTime = 1.8f;

    /// <summary>
    /// Evaluated at the current warpTimer to scale Time.deltaTime, so the warp-in clock's speed
    /// depends on how far it has already run. A value of 0 would stall the warp.
    /// </summary>
    public AnimationCurve globalTimeScaleCurve;
    public AnimationCurve globalOUTTimeScaleCurve;

    /// <summary>
    /// Both counters start high so that queries made before any warp report a long time since the
    /// last one. StartWarpIn or StartWarpOut resets the matching counter to 0, and Update adds
    /// deltaTime to both every frame.
    /// </summary>
    private float timeSinceWarpOut = 1000f;
    private float timeSinceWarpIn = 1000f;


    private const float SwitchZoomDistance = 160.0f;
    private const float SwitchNewWarpZoomDistance = 180.0f;

    /// <summary>
    /// When true, UpdateRenderStuff gives the main and warp cameras the smaller of their field of
    /// view, lens strength and motion blur, disables the render-on-top camera and lets both cameras
    /// draw the on-top layers themselves.
    /// </summary>
    public bool useMinimumFovOfMainAndSubToMatch;

    /// <summary>
    /// The lens settings of the main camera and the warp camera. The fish-eye updates write the
    /// main one and copy its strength and blur to the warp one.
    /// </summary>
    private CompositorParams mainCamFishEye;
    private CompositorParams warpCamFishEye;

    /// <summary>
    /// Layer indices resolved by name in Awake. NameToLayer returns -1 when a layer name is not
    /// defined.
    /// </summary>
    private int renderOnTopLayer;
    private int playerLayer;
    private int orbLayer;

    /// <summary>
    /// Collected once in Start from every renderer under the player. Warp start and end switch
    /// exactly these objects between the on-top layer and the player layer, so renderers added
    /// later are not switched.
    /// </summary>
    private GameObject[] playerRenderersObj;

    /// <summary>
    /// Set to true by StartWarpOut. While true, UpdateWarpOut offsets the camera, sphere and
    /// landing point along lookDirWhenWarpOut instead of the fixed backward offset.
    /// </summary>
    private bool useLookDirAsWarpOutDir = true;

    public float camTransTestScale = 1f;

    /// <summary>
    /// Scales the warp-out pull-back distance of the warp camera. warpIn_orbWorldZoomScale does the
    /// same for warp in.
    /// </summary>
    public float orbWorldZoomScale = 1f;
    public float warpIn_orbWorldZoomScale = 1f;
    public float temp_warpOutSphereFinalTransScale = 1.3f;
    public AnimationCurve slowWarpOutCurve;
    /// <summary>
    /// Stays 1 except during a slow warp out, where slowWarpOutCurve drives it. It multiplies the
    /// warp-out clock and both fish-eye clocks, and the end of warp out resets it to 1.
    /// </summary>
    float localSlowDownTimeScale = 1f;

    /// <summary>
    /// Starts at 100 so the fish-eye curve is sampled far along its time axis until a transition
    /// begins. StartFishEyeTransition resets it to 0.
    /// </summary>
    float fishEyeTimer = 100f;
    public float fishEyeSpeedScale = 0.36f;
    public float nEWwARP_fishEyeSpeedScale = 0.4f;

    /// <summary>
    /// Same scheme as fishEyeTimer, for the warp-out lens effect. StartWarpOut resets it through
    /// StartFishEyeOUTTransition.
    /// </summary>
    float fishEyeTimerOUT = 100f;
    public float fishEyeOUTSpeedScale = 0.46f;
    public AnimationCurve fishEyeOUTCurve;
    public float fishEyeOUTStrength = 0.5f;

    public float motionBlurScale = 1f;
    public float newWarp_motionBlurScale = 1f;
    #endregion PUBLIC FIELDS

    #region PRIVATE FIELDS
    /// <summary>
    /// The universe the player is in. It changes only at the end of a warp in (to the entered orb's
    /// universe), at the end of a warp out (to the parent universe), or through the setters.
    /// </summary>
    Universe currentUniverse;

    /// <summary>
    /// FreezeInput sets these. UpdateInputFrozen counts the first up to the second, then releases
    /// PlayerInput.
    /// </summary>
    float inputFrozenTimer = 100f;
    float timeToUnfreezeInput = 100f;

    /// <summary>
    /// At most one of these is true during a warp. Update chooses the per-frame method from them,
    /// and each end state clears its own flag.
    /// </summary>
    bool warpingIn;
    bool warpingOut;

    /// <summary>
    /// The orb whose universe is being left. GetOrbBeingWarped returns it whenever no warp in is
    /// active, including after the warp out has finished.
    /// </summary>
    Orb orbWarpingOutOf;

    Orb orbWarpingInto;

    /// <summary>
    /// Captured at warp start. On warp out, it is where the player's path begins before being
    /// blended toward the orb.
    /// </summary>
    Vector3 playerPosAtWarpStart;
    Vector3 cameraTargetPosAtWarpStartIn;
    float playerZRotWhenWarpStart;
    Vector3 sphereStartLocalPos;

    /// <summary>
    /// The camera's lerp position when warp out begins. The warp camera's end position and the
    /// planetCentrePos_Step1 reference are built from it.
    /// </summary>
    Vector3 camLerpPosWhenWarpingOut;
    Vector3 playerCamOffsetWhenWarpOutStart;
    Vector3 lookDirWhenWarpOut;

    /// <summary>
    /// Read by GetWarpFrac, which keeps using this value after the warp in ends.
    /// </summary>
    bool newWarp_currentWarpIsFastWarp;
    Key keyWhenWarping;
    /// <summary>
    /// Recorded on warp out. The key's later rotation is set through its own overrides rather than
    /// from this value.
    /// </summary>
    Vector3 keyRotWhenWarpStart;

    WarpPedestal warpPedestal;

    WarpPoint warpPoint;

    /// <summary>
    /// The main camera's offset and x-angle difference from dummyWarpInCamera at warp-in start.
    /// This difference fades to zero as warpTimer goes from 0 to 1.8.
    /// </summary>
    float newWarp_camDiffStartAngle;
    Vector3 newWarp_camDiffPos;

    float startWarpInCameraToOrbSurfaceDistance;
    /// <summary>
    /// Lens clip values read from the main camera at warp start. SetClipPlanes adds a distance
    /// offset to them each frame for the warp camera.
    /// </summary>
    float startWarpInCameraDepthNearClipPlane;

    float startWarpInCameraNearClipPlane;
    float startWarpInCameraFarClipPlane;

    /// <summary>
    /// Bounds and offset for the main camera near plane in SetClipPlanesMain. The two thresholds
    /// decide below which camera-to-orb distance the main camera is switched off during warp in and
    /// warp out.
    /// </summary>
    public float mainCameraNearMin;
    public float mainCameraNearMax;
    public float mainCameraNearOffset;
    public float mainCameraOffThresholdIn;
    public float mainCameraOffThresholdOut;

    /// <summary>
    /// Written by SetClipPlanesMain with the last measured main-camera-to-orb distance.
    /// </summary>
    public float debugDistance;

    /// <summary>
    /// Zoom offsets of the starting area (pedestal) and the destination area (warp point). Camera
    /// distances use the factor 1 + offset * 0.2, so an offset of 1 adds 20 percent.
    /// </summary>
    float pedestalZoomOffset;
    float warppointZoomOffset;

    Vector3 keyStartScale;
    Vector3 keyStartPos;

    // TIME vars
    float warpTimer = 0.0f;
    #endregion PRIVATE FIELDS

    /// <summary>
    /// Becomes true on the first warp-in frame with a positive fraction. The render-on-top camera's
    /// start values are captured then, and this flag stops them being captured again.
    /// </summary>
    bool newWarp_onTopActive;

    /// <summary>
    /// Start values and differences for the render-on-top camera during warp in. Each frame it is
    /// set to start + diff * fraction, so at fraction 1 it reaches the target position, the angle
    /// 50 + the warp point's offset, and a field of view of 20.
    /// </summary>
    Vector3 newWarp_onTopCam_posStart;
    Vector3 newWarp_onTopCam_posDiff;
    float newWarp_onTopCam_angleStart;
    float newWarp_onTopCam_angleDiff;
    float newWarp_onTopCam_fovStart;
    float newWarp_onTopCam_fovDiff;

    /// <summary>
    /// Update resets this to 0 while the move input is longer than 0.53 and otherwise adds seconds.
    /// StartWarpOut snaps the exit direction to straight forward or backward when it exceeds 0.65.
    /// </summary>
    float timeSinceStickOverHalfSqr = 10000f;

    /// <summary>
    /// Tracks only this component's own freeze. UpdateInputFrozen releases PlayerInput only while
    /// both this and PlayerInput.inputFrozen are set.
    /// </summary>
    bool inputFrozen;

    /// <summary>
    /// Set by StartWarpOut from warpWithIntro. It selects the slow-motion curves and fixes the exit
    /// direction to (-1, 0, -1).
    /// </summary>
    bool slowWarpOutActive;

    /// <summary>
    /// Taken from the pedestal container, or from the player when the orb has no container. Most of
    /// the warp-out camera math reads its customCameraBlendBoxActiveAfterWarp, so that box must be
    /// set.
    /// </summary>
    WarpOutSettings warpOutSettings;
    /// <summary>
    /// True when the orb being left is the one the player carries. The orb is then moved into
    /// orbContainerForSelfWarp for the warp, and the end of warp out makes that container start a
    /// pick-up.
    /// </summary>
    bool isSelfWarp;
    public OrbContainer orbContainerForSelfWarp;
    /// <summary>
    /// StartWarpIn moves this to 0.9 units below the orb being entered.
    /// </summary>
    public Transform warpAnimationsTransform;



    #region AWAKE AND START
    /// <summary>
    /// Activates the warp and render-on-top cameras here, and Start deactivates them again, so both
    /// are active during the Awake phase and inactive once the scene starts running.
    /// </summary>
    void Awake() {
        Globals.warpManager = this;

        renderOnTopLayer = LayerMask.NameToLayer("RenderOnTop");
        playerLayer = LayerMask.NameToLayer("Player");
        orbLayer = LayerMask.NameToLayer("Orb");

        warpCamera.gameObject.SetActive(true);
        renderOnTopCamera.gameObject.SetActive(true);
    }

    void Start() {
        warpCamera.gameObject.SetActive(false);
        renderOnTopCamera.gameObject.SetActive(false);

        // Caches the player's renderer objects, because the warp start and end states switch their
        // layers in one pass each.
        Renderer[] renderers = Globals.player.GetComponentsInChildren<Renderer>();
        playerRenderersObj = new GameObject[renderers.Length];
        for (int i = 0; i < renderers.Length; i++) {
            playerRenderersObj[i] = renderers[i].gameObject;
        }

        sphereStartLocalPos = warpSphere.localPosition;

        mainCamFishEye = Globals.cameraScript.GetComponent<CompositorParams>();
        // The fish-eye updates write this component every frame without a null check, so a missing
        // component would fail there.
        Debug.Assert(mainCamFishEye != null);

        warpCamFishEye = warpCamera.GetComponent<CompositorParams>();

        // Applied once here. For example, a fov_zoomScale of 2 makes zoomDistance 50,
        // newwarp_zoomDistance 490 and sphereScaleToTarget 22.5.
        zoomDistance *= Globals.cameraScript.fov_zoomScale;
        newwarp_zoomDistance *= Globals.cameraScript.fov_zoomScale;
        sphereScaleToTarget *= (1f / Globals.cameraScript.fov_zoomScale);

    }

    void OnDestroy() {


    }
    #endregion AWAKE AND START

    #region UNIVERSE QUERIES
    /// <summary>
    /// Sets the starting universe without a warp. Neither this nor SetCurrentUniverse raises events
    /// or touches cameras.
    /// </summary>
    public void SetInitialUniverse(Universe universe) {
        currentUniverse = universe;
    }

    public bool IsWarpINActive() {
        return warpingIn;
    }
    public bool IsWarpOUTActive() {
        return warpingOut;
    }
    public bool IsWarpActive() {
        return (warpingIn || warpingOut);
    }
    public bool IsSlowWarpActive() {
        return slowWarpOutActive;
    }

    /// <summary>
    /// While warping in, returns the entered orb's universe. Otherwise, returns the parent of the
    /// current universe's orb, which is the warp-out target, and that needs currentUniverse and its
    /// orb to be set.
    /// </summary>
    public Universe GetWarpTargetUniverse() {
        if (warpingIn) {
            return orbWarpingInto.GetUniverse();
        }
        else {
            return currentUniverse.GetOrb().GetParentUniverse();
        }
    }

    public Universe GetCurrentUniverse() {
        return currentUniverse;
    }

    public void SetCurrentUniverse(Universe universe) {
        currentUniverse = universe;
    }

    /// <summary>
    /// During warp out, returns warpTimer clamped to [0, 1]. Otherwise, returns the position of
    /// warpTimer in the warp-in window (shifted for a fast warp). For example, a timer of 2.0 with
    /// a window of 1.5 to 2.5 gives 0.5.
    /// </summary>
    public float GetWarpFrac() {
        if (warpingOut) {
            return Mathf.InverseLerp(0.0f, 1.0f, warpTimer);
        }

        if (newWarp_currentWarpIsFastWarp) {
            return Mathf.InverseLerp(newWarp_startTime - newWarp_fastWarpTimeOffset, newWarp_EndTime - newWarp_fastWarpTimeOffset, this.warpTimer);
        }
        else {
            return Mathf.InverseLerp(newWarp_startTime, newWarp_EndTime, this.warpTimer);
        }
    }
    #endregion UNIVERSE QUERIES

    #region WARPIN
    /// <summary>
    /// Begins a warp into the orb's universe. A second call while warpingIn is set does nothing.
    /// The orb must sit in a container with a WarpPedestal whose settings have a blend box, and its
    /// universe must have a current warp point.
    /// </summary>
    public void StartWarpIn(Orb orb) {
        if (warpingIn) {
            return;
        }

        // Change light bar color
        PlatformManager.Instance.ChangeLightBarColor(orb.GetUniverse().type);

        // Stompables are cleared, the light bar color changes, and both start events are raised
        // before any warp state is written, so handlers still see the old universe and flags.
        Globals.player.ClearAllStompables();

        if (warpInStarted != null) {
            warpInStarted();
        }
        if (warpStarted != null) {
            warpStarted(this.currentUniverse, orb?.GetUniverse());
        }

        OrbContainer orbCont = orb.GetCurrentOrbContainer();
        warpPedestal = orbCont.GetComponentNoAlloc<WarpPedestal>();

        WarpPoint wp = orb.GetUniverse().GetCurrentWarpPoint();
        this.warpPoint = wp;

        // Resets the clock and marks the warp in as active. From here, Update drives the animation
        // every frame.
        warpTimer = 0.0f;
        warpingIn = true;

        newWarp_currentWarpIsFastWarp = NewWarpIsFast;

        startWarpInCameraToOrbSurfaceDistance = Vector3.Distance(Globals.cameraScript.transform.position, orb.transform.position);
        // Captures the main camera's fog and depth planes as the base that SetClipPlanes offsets
        // for the warp camera.
        startWarpInCameraNearClipPlane = Globals.cameraScript.GetComponent<CompositorParams>().fogNearClipPlane;
        startWarpInCameraFarClipPlane = Globals.cameraScript.GetComponent<CompositorParams>().fogFarClipPlane;
        startWarpInCameraDepthNearClipPlane = Globals.cameraScript.GetComponent<CompositorParams>().nearClipPlane;

        warpAnimationsTransform.transform.position = orb.transform.position + Vector3.down * 0.9f;

        newWarpTest.StartWarpIn(newWarp_currentWarpIsFastWarp, this.warpPedestal, this.warpPoint);

        // The main camera's offset from the dummy warp-in camera is measured after
        // newWarpTest.StartWarpIn, so later frames can blend from the real camera to the dummy's
        // animated pose.
        newWarp_camDiffPos = Globals.cameraScript.transform.position - dummyWarpInCamera.transform.position;
        newWarp_camDiffStartAngle = Globals.cameraScript.transform.eulerAngles.x - dummyWarpInCamera.transform.eulerAngles.x;

        // Clears the active camera box and then activates the warp point's box, so the
        // destination's camera area takes over after the warp.
        CameraBlendBox.ClearActiveCameraBox();

        if (warpPoint.customCameraBlendBoxActiveAfterWarp != null) {
            warpPoint.customCameraBlendBoxActiveAfterWarp.PlayerEnteredArea();
        }

        // Updates the pedestal's box at the pedestal position before reading its targetZoomOffset
        // into pedestalZoomOffset.
        warpPedestal.warpOutSettings.customCameraBlendBoxActiveAfterWarp.DoUpdate(warpPedestal.transform.position);

        this.warppointZoomOffset = warpPoint.zoomAtWarppoint;
        this.pedestalZoomOffset = warpPedestal.warpOutSettings.customCameraBlendBoxActiveAfterWarp.targetZoomOffset;

        this.timeSinceWarpIn = 0f;

        // The destination warp point is told to keep the player inside before the player is moved
        // there at the end state.
        warpPoint.SetForcePlayerInside();

        this.cameraTargetPosAtWarpStartIn = warpPedestal.customCameraTarget.position;

        this.orbWarpingInto = orb;

        this.playerPosAtWarpStart = Globals.player.transform.position;
        this.playerZRotWhenWarpStart = Globals.player.gfx.localRotation.eulerAngles.z;

        this.warpSphere.localPosition = this.sphereStartLocalPos;
        this.warpSphere.localScale = Vector3.zero;
        // Places the warp camera at the destination: a point above the warp point, plus a unit
        // vector (0, sin a, -cos a) times camDistance times the zoom factor. For example, a = 50
        // degrees gives about (0, 0.766, -0.643), and a zoom offset of 1 scales that by 1.2.
        Vector3 lerpPos = warpPoint.transform.position + Vector3.up * warpPoint.playerAtCenterYOffset;
        float angle = Globals.cameraScript.defaultAngle + warpPoint.angleOffsetAtWarppoint;
        Vector3 warpCamLocalPos = new Vector3(0f, Mathf.Sin(angle * Mathf.Deg2Rad), -Mathf.Cos(angle * Mathf.Deg2Rad));


        lerpPos += warpCamLocalPos * Globals.cameraScript.camDistance * (1f + (warppointZoomOffset * 0.2f));

        warpCamera.transform.position = lerpPos;

        warpCamera.transform.localRotation = Globals.cameraScript.transform.localRotation;

        distance = Vector3.Distance(warpPoint.transform.position, warpCamera.transform.position);

        // The key following the player is stored so its scale and position can be captured when
        // the on-top camera starts and it can be notified at the end.
        this.keyWhenWarping = Globals.player.GetKeyFollowingPlayer();

        // Main camera logic is paused and the player and its physics are frozen for the whole warp
        // in. The end state resumes and unfreezes them.
        Globals.cameraScript.PauseCameraLogic();

        Globals.player.Freeze();
        Globals.player.FreezePhysics();

        // Sets the destination zoom and angle right away, so the camera lands on the warp point
        // framing when its logic resumes.
        Globals.cameraScript.SetZoomOffset(warppointZoomOffset, true);
        Globals.cameraScript.SetTargetAngleOffset(orb.GetUniverse().GetCurrentWarpPoint().angleOffsetAtWarppoint, true);

        this.newWarp_onTopActive = false;

        // Runs one animation step immediately, so cameras and layers are set on the same frame the
        // warp starts. This also advances warpTimer by one scaled frame.
        UpdateWarpIn_NewAnimated();

        UpdateRenderStuff();
    }

    /// <summary>
    /// Offsets the warp camera's fog planes by the full distance and its depth near plane by
    /// planeOffsetFactor of it, both from the values captured at warp start, then updates the main
    /// camera's planes.
    /// </summary>
    void SetClipPlanes(float offset) {
        warpCamera.GetComponent<CompositorParams>().defaultFogNearClipPlane = startWarpInCameraNearClipPlane + offset;
        warpCamera.GetComponent<CompositorParams>().defaultFogFarClipPlane = startWarpInCameraFarClipPlane + offset;
        warpCamera.GetComponent<CompositorParams>().nearClipPlane = startWarpInCameraDepthNearClipPlane + (offset * planeOffsetFactor);
        SetClipPlanesMain();
    }

    /// <summary>
    /// Sets the main camera near plane to the camera-to-orb distance plus mainCameraNearOffset,
    /// clamped to [min, max], and turns the main camera off when it is closer to the orb than the
    /// threshold for the current direction. For example, a distance of 3, an offset of -1 and a
    /// range of 0.3 to 5 give 2.
    /// </summary>
    void SetClipPlanesMain() {
        Vector3 camPos = Globals.cameraScript.transform.position;
        Vector3 orbPos = GetOrbBeingWarped().transform.position;
        float newD = Vector3.Distance(camPos, orbPos);

        debugDistance = newD;

        Globals.cameraScript.GetComponent<CompositorParams>().nearClipPlane = Mathf.Clamp(newD + mainCameraNearOffset, mainCameraNearMin, mainCameraNearMax);

        Globals.cameraScript.cameraComponent.enabled = newD > (IsWarpINActive() ? mainCameraOffThresholdIn : mainCameraOffThresholdOut);
    }

    /// <summary>
    /// Returns the entered orb during warp in and the orb being left at every other time, so
    /// between warps it returns the last warp-out orb, or null if there never was one.
    /// </summary>
    public Orb GetOrbBeingWarped() {
        if (warpingIn) {
            return orbWarpingInto;
        }
        else {
            return orbWarpingOutOf;
        }
    }

    /// <summary>
    /// Distance from the warp point to the warp camera, refreshed at warp start and on every frame
    /// of both directions.
    /// </summary>
    public float distance;

    public float nearOffset;
    public float nearMinimum;
    public float nearMaximum;
    public float farOffset;
    public float farMinimum;
    public float farMaximum;

    public Camera warpCamera;
    public Camera renderOnTopCamera;

    /// <summary>
    /// Advances warp in by one frame. The warp camera flies from far back to its end position at
    /// the destination. The main camera follows the animated dummy camera and is kept outside the
    /// growing orb. The render-on-top camera carries the player's layer to the destination framing.
    /// Lights blend between universes, and at fraction 1 the end state hands control back.
    /// </summary>
    void UpdateWarpIn_NewAnimated() {
        #region INIT
        // The clock step is Time.deltaTime scaled by the time-scale curve at the current timer,
        // then by warpTimerSpeedScale.
        float deltaTime = Time.deltaTime * globalTimeScaleCurve.Evaluate(warpTimer);
        this.warpTimer += deltaTime * this.warpTimerSpeedScale;

        // Same zoom factor as in StartWarpIn plus 0.08. For example, a zoom offset of 1 gives
        // 1.28, so the end framing sits slightly farther back than the start placement.
        float warppointZoomAdd = 1f + (warppointZoomOffset * 0.2f);
        warppointZoomAdd += 0.08f;

        // The volume light fades over the first 30 percent of the normal window. This is computed
        // before the fast-warp shift, so a fast warp still fades on the unshifted window.
        float warpTime = Mathf.InverseLerp(newWarp_startTime, newWarp_EndTime, this.warpTimer);
        orbWarpingInto.GetOrbVisuals().SetVolumeLightColorScaleInOrbSwitch(1f - Mathf.InverseLerp(0.0f, 0.3f, warpTime));

        if (newWarp_currentWarpIsFastWarp) {
            warpTime = Mathf.InverseLerp(newWarp_startTime - newWarp_fastWarpTimeOffset, newWarp_EndTime - newWarp_fastWarpTimeOffset, this.warpTimer);
        }

        //zooms in
        warpCamera.fieldOfView = Mathf.Lerp(newWarp_warpCameraFOVStart, 20f, warpTime);
        // The warp camera is turned on only once the fraction is positive, so it stays hidden
        // while the timer is before the window start.
        if (!warpCamera.gameObject.activeSelf) {
            if (warpTime > 0f) {
                warpCamera.gameObject.SetActive(true);
            }
        }


        // The warp camera's pitch is recomputed every frame from the default angle plus the warp
        // point offset. warpCamLocalPos is the backward-and-up unit vector along that pitch.
        float angle = Globals.cameraScript.defaultAngle + warpPoint.angleOffsetAtWarppoint;
        Vector3 warpCamLocalPos = new Vector3(0f, Mathf.Sin(angle * Mathf.Deg2Rad), -Mathf.Cos(angle * Mathf.Deg2Rad));
        Quaternion rot = Quaternion.Euler(angle, 0f, 0f);
        warpCamera.transform.localRotation = rot;
        #endregion INIT

        #region FISH EYE STUFF

        // Starts the fish-eye once the timer passes its start time (shifted earlier for a fast
        // warp). The fishEyeTimer > 2 test stops the transition from being restarted every frame
        // once it has begun.
        if (!newWarp_currentWarpIsFastWarp) {
            if (this.warpTimer > newWarp_startFishEyeTime && this.fishEyeTimer > 2f) {
                StartFishEyeTransition();
            }
        }
        else {
            if (this.warpTimer > newWarp_startFishEyeTime - newWarp_fastWarpTimeOffset && this.fishEyeTimer > 2f) {
                StartFishEyeTransition();
            }
        }

        #endregion FISH EYE STUFF

        #region RENDER ON TOP CAMERA
        // One-time setup on the first frame with a positive fraction. The on-top camera starts as
        // a copy of the main camera's pose and field of view, and the differences toward the
        // destination framing are stored.
        if (!this.newWarp_onTopActive) {
            if (warpTime > 0f) {
                newWarp_onTopActive = true;

                // The key is notified here and its scale and position captured, so key handling
                // during warp in starts with the visible part of the warp.
                if (keyWhenWarping) {
                    keyWhenWarping.OnWarpStarted();
                    keyStartScale = keyWhenWarping.transform.localScale;
                    keyStartPos = keyWhenWarping.transform.position;
                }

                renderOnTopCamera.gameObject.SetActive(true);

                renderOnTopCamera.transform.position = Globals.cameraScript.transform.position;
                renderOnTopCamera.fieldOfView = Globals.cameraScript.cameraComponent.fieldOfView;
                renderOnTopCamera.transform.localRotation = Globals.cameraScript.transform.localRotation;

                newWarp_onTopCam_posStart = renderOnTopCamera.transform.position;

                // The target position is measured from newWarpTest's position, not from the warp
                // point, with the same up offset and camera-back vector used elsewhere.
                Vector3 renderOnTopPos = this.newWarpTest.transform.position + Vector3.up * warpPoint.playerAtCenterYOffset;
                renderOnTopPos += warpCamLocalPos * Globals.cameraScript.camDistance * warppointZoomAdd;
                this.newWarp_onTopCam_posDiff = renderOnTopPos - this.renderOnTopCamera.transform.position;

                this.newWarp_onTopCam_angleStart = renderOnTopCamera.transform.eulerAngles.x;
                // The target pitch is 50 plus the warp point's offset. The fixed 50 here stands
                // where other placements use cameraScript.defaultAngle.
                this.newWarp_onTopCam_angleDiff = 50f + warpPoint.angleOffsetAtWarppoint - renderOnTopCamera.transform.eulerAngles.x;

                newWarp_onTopCam_fovStart = renderOnTopCamera.fieldOfView;
                newWarp_onTopCam_fovDiff = 20f - renderOnTopCamera.fieldOfView;

                // Puts every player renderer on the RenderOnTop layer, which the main and warp
                // cameras exclude when the on-top camera is enabled.
                for (int i = 0; i < playerRenderersObj.Length; i++) {
                    playerRenderersObj[i].layer = renderOnTopLayer;
                }
                if (Globals.player.GetCarriedOrb()) {
                    OrbVisuals ov = Globals.player.GetCarriedOrb().GetOrbVisuals();
                    if (ov) {
                        Renderer[] renderersOrb = ov.GetRenderers();
                    }
                }
            }
        }

        #region ACTIVE ON TOP CAMERA
        // Moves the on-top camera linearly with the fraction. The fraction is clamped to [0, 1],
        // so it stops exactly at the target values.
        if (warpTime > 0f) {
            this.renderOnTopCamera.transform.position = this.newWarp_onTopCam_posStart + (newWarp_onTopCam_posDiff * warpTime);
            this.renderOnTopCamera.transform.eulerAngles = new Vector3(this.newWarp_onTopCam_angleStart + this.newWarp_onTopCam_angleDiff * warpTime, 0f, 0f);
            this.renderOnTopCamera.fieldOfView = this.newWarp_onTopCam_fovStart + (this.newWarp_onTopCam_fovDiff * warpTime);
        }
        #endregion ACTIVE ON TOP CAMERA
        #endregion RENDER ON TOP CAMERA

        #region ORB INTERIOR STUFF
        // Grows the entered orb's visuals with the warp-in scale curve. They are reset to scale 1
        // in the end state.
        float warpInScale = this.warpInScaleCurve.Evaluate(warpTime);
        orbWarpingInto.GetOrbVisuals().transform.localScale = Vector3.one + (Vector3.one * warpInScale * this.newWarp_orbWarpScale);

        float camWarpInTime = warpTime;

        camWarpInTime = this.test_easeInCameraOutCurve.Evaluate(camWarpInTime);

        //animates cam to final position
        float warpCamTranslateFrac = 1f - Mathf.InverseLerp(0f, 1.8f, this.warpTimer);
        // The main camera follows dummyWarpInCamera, plus its starting offset times a factor that
        // falls from 1 to 0 as the raw warpTimer runs from 0 to 1.8. For example, a timer of 0.9
        // leaves half the offset, and the same factor scales the pitch difference.
        Globals.cameraScript.transform.position = dummyWarpInCamera.transform.position + newWarp_camDiffPos * warpCamTranslateFrac;
        Vector3 cam_angle = dummyWarpInCamera.transform.eulerAngles;
        cam_angle.x = dummyWarpInCamera.transform.eulerAngles.x + newWarp_camDiffStartAngle * warpCamTranslateFrac;
        Globals.cameraScript.transform.eulerAngles = cam_angle;

        // The main camera takes the dummy camera's field of view every frame, so the dummy's
        // animation drives the zoom.
        Globals.cameraScript.cameraComponent.fieldOfView = dummyWarpInCamera.fieldOfView;

        //make warp camera not clip with orb
        float sphere_radious = 1.45f * ((1f) + (newWarp_orbWarpScale * warpInScale) + 0.2f) * 0.5f;
        // If the main camera is inside the orb's radius, or the orb is behind it along the dummy's
        // view direction, it is put one radius back from the orb center along that view. With no
        // growth, the radius is 1.45 * 1.2 * 0.5 = 0.87, and with a growth of 5 it is 4.495.
        if ((Globals.cameraScript.transform.position - orbWarpingInto.transform.position).sqrMagnitude < sphere_radious * sphere_radious || Vector3.Dot((orbWarpingInto.transform.position - Globals.cameraScript.transform.position).normalized, -dummyWarpInCamera.transform.forward) > 0f) {
            Globals.cameraScript.transform.position = orbWarpingInto.transform.position - dummyWarpInCamera.transform.forward * sphere_radious;
        }

        // The last two terms cancel, so this reference point equals the warp camera's end
        // position: warp point + up offset + camera-back vector * camDistance * zoom factor.
        Vector3 planetCentrePos_Step1 = warpPoint.transform.position + Vector3.up * warpPoint.playerAtCenterYOffset + (warpCamLocalPos * Globals.cameraScript.camDistance * warppointZoomAdd) + ((warpCamLocalPos * newwarp_zoomDistance * 2f * warpIn_orbWorldZoomScale)) - (warpCamLocalPos * newwarp_zoomDistance * 1f * 2f * warpIn_orbWorldZoomScale);

        Vector3 lerpPos = warpPoint.transform.position + Vector3.up * warpPoint.playerAtCenterYOffset;

        // The warp camera starts twice newwarp_zoomDistance (times its scale) behind the end
        // position and closes in as the eased time rises. At an eased time of 1, it sits exactly
        // at the end position.
        lerpPos += (warpCamLocalPos * Globals.cameraScript.camDistance * warppointZoomAdd) + ((warpCamLocalPos * newwarp_zoomDistance * 2f * warpIn_orbWorldZoomScale));

        this.warpCamera.transform.position = lerpPos - (((warpCamLocalPos * newwarp_zoomDistance) * camWarpInTime) * 2f * warpIn_orbWorldZoomScale);

        // The remaining distance to the end position pushes the warp camera's fog and near planes
        // out by the same amount, so those planes stay fixed relative to the destination while the
        // camera is still far back.
        float dist = Vector3.Distance(planetCentrePos_Step1, warpCamera.transform.position);
        SetClipPlanes(dist);

        this.distance = Vector3.Distance(warpPoint.transform.position, warpCamera.transform.position);

        #endregion INTERIOR STUFF

        #region RENDER STUFF
        //blend light values
        float blendLights = Mathf.InverseLerp(0.1f, 1.0f, warpTimer);
        // Light and ambient color blend on the raw timer from 0.1 to 1.0, independent of the
        // warp-in window.
        Globals.instance.BlendSunLights(currentUniverse, orbWarpingInto.GetUniverse(), blendLights);
        RenderSettings.ambientLight = Color.Lerp(currentUniverse.sceneAmbientLightColor, orbWarpingInto.GetUniverse().sceneAmbientLightColor, blendLights);

        // Orb transparency is sqrt(2t - t^2) for fraction t. For example, t = 0.5 gives about 0.87
        // and t = 1 gives 1, rising fast early and flattening at the end.
        orbWarpingInto.GetComponentInChildren<OrbGraphics>(false).transparent = Mathf.Sqrt(Mathf.Clamp01(warpTime * 2f - warpTime * warpTime));
        // The warp camera's compositor masks the image with the entered orb's graphics and the
        // main camera's parameters every frame.
        warpCamera.GetComponent<CompositorParams>().maskOrb = orbWarpingInto.GetComponentInChildren<OrbGraphics>(false);
        warpCamera.GetComponent<CompositorParams>().maskCamera = Globals.cameraScript.cameraComponent.GetComponent<CompositorParams>();

        #endregion RENDER STUFF

        #region END STATE
        // The end state runs once, on the first frame the fraction reaches 1. warpingIn is cleared
        // inside it, so Update stops calling this method.
        if (warpTime >= 1.0f) {
            CameraShakeManager.Shake(warpInImpact_shake);

            if (keyWhenWarping) {
                keyWhenWarping.OnWarpFinished();
            }
            this.newWarpTest.StopWarpInToOrb();
            this.orbWarpingInto.GetOrbVisuals().transform.localScale = Vector3.one;

            // Player renderers return to the player layer, and the carried orb's renderers are put
            // on the orb layer.
            for (int i = 0; i < playerRenderersObj.Length; i++) {
                playerRenderersObj[i].layer = playerLayer;
            }
            if (Globals.player.GetCarriedOrb()) {
                OrbVisuals ov = Globals.player.GetCarriedOrb().GetOrbVisuals();
                if (ov) {
                    Renderer[] renderersOrb = ov.GetRenderers();
                    foreach (Renderer r in renderersOrb) {
                        r.gameObject.layer = orbLayer;
                    }
                }
            }

            this.renderOnTopCamera.gameObject.SetActive(false);

            this.warpingIn = false;
            warpCamera.gameObject.SetActive(false);

            // Restores the main camera near plane to its maximum and re-enables the main camera,
            // undoing what SetClipPlanesMain did during the warp.
            Globals.cameraScript.GetComponent<CompositorParams>().nearClipPlane = mainCameraNearMax;
            Globals.cameraScript.cameraComponent.enabled = true;

            //keep positions

            Vector3 initKeyPosOffset = Vector3.zero;
            // The key's offset from the player is read before the player is moved, so the key
            // keeps the same relative position after the jump.
            if (Globals.player.GetKeyFollowingPlayer() != null) {
                initKeyPosOffset = Globals.player.GetKeyFollowingPlayer().transform.position - Globals.player.transform.position;
            }

            // The player is reset to scale 1.1 and placed above the destination warp point, facing
            // backward along -z.
            Globals.player.transform.localScale = Vector3.one * 1.1f;
            if (Globals.player.GetCarriedOrb()) {
                Globals.player.GetCarriedOrb().SetScale(1f);
            }
            Globals.player.transform.position = this.orbWarpingInto.GetUniverse().GetCurrentWarpPoint().transform.position + Vector3.up * warpPoint.playerAtCenterYOffset;
            Globals.player.SetDesiredLookAt(Globals.player.transform.position + Vector3.back);

            // Recomputes the destination camera point with the same formula as the warp camera's
            // end position, and puts the main camera's world and lerp positions there, with the
            // field of view set to 20 to match the warp camera's final value.
            float angle_warp = Globals.cameraScript.defaultAngle + this.orbWarpingInto.GetUniverse().GetCurrentWarpPoint().angleOffsetAtWarppoint;
            Vector3 warpCamLocalPos_warp = new Vector3(0f, Mathf.Sin(angle_warp * Mathf.Deg2Rad), -Mathf.Cos(angle_warp * Mathf.Deg2Rad));
            Vector3 lerpPos_warp = this.orbWarpingInto.GetUniverse().GetCurrentWarpPoint().transform.position + Vector3.up * warpPoint.playerAtCenterYOffset;

            lerpPos_warp += warpCamLocalPos_warp * Globals.cameraScript.camDistance * warppointZoomAdd;

            Globals.cameraScript.cameraComponent.fieldOfView = 20f;

            Globals.cameraScript.SetCameraWorldPosAndLerpPos(lerpPos_warp);

            if (Globals.player.GetKeyFollowingPlayer()) {
                Globals.player.GetKeyFollowingPlayer().transform.position = Globals.player.transform.position + initKeyPosOffset;

                Globals.player.GetKeyFollowingPlayer().SetParentUniverse(orbWarpingInto.GetUniverse());
            }

            if (Globals.player.GetCarriedOrb()) {
                Globals.player.GetCarriedOrb().SetParentUniverse(orbWarpingInto.GetUniverse());
            }


            // The current universe changes only here for warp in, after the key and carried orb
            // have been reassigned.
            this.currentUniverse = orbWarpingInto.GetUniverse();

            if (Globals.player.GetCarriedOrb()) {
                Globals.player.GetCarriedOrb().SetParentUniverse(currentUniverse);
            }

            // Camera logic and player control come back, with input held for a further 0.35
            // seconds.
            Globals.cameraScript.ResumeCameraLogic();

            Globals.player.UnFreeze();
            Globals.player.UnFreezePhysics();
            FreezeInput(0.35f);

            if (warpPoint.customCameraBlendBoxActiveAfterWarp) {
                warpPoint.customCameraBlendBoxActiveAfterWarp.ForcePlayerInside(true);
            }

            // warpedIn is raised after all state is restored. The orb's transparency is reset only
            // after the handlers return.
            if (warpedIn != null) {
                warpedIn();
            }



            orbWarpingInto.GetComponentInChildren<OrbGraphics>(false).transparent = 0f;
        }
        #endregion END STATE
    }
    #endregion WARPIN

    #region WARPOUT
    /// <summary>
    /// Starts a warp out of the current universe toward its parent, with an optional intro (slow)
    /// mode or boss throw-out mode, and returns whether it began. Fields written before the early
    /// return keep their new values even when it returns false.
    /// </summary>
    public bool StartWarpOut(WarpPoint warpPoint, bool warpWithIntro = false, bool isBossThrowOut = false) {
        Universe oldUni = currentUniverse;

        Globals.player.ClearAllStompables();
        this.warpPoint = warpPoint;
        this.warpWithIntro = warpWithIntro;
        this.isBossThrowOut = isBossThrowOut;
        warpStartLocalRot = Globals.player.gfx.localRotation;

        if (warpWithIntro) {
            this.slowWarpOutActive = true;
        }
        else {
            this.slowWarpOutActive = false;
        }

        bool debugwait = (warpPoint == null);


        // With no current universe, falls back to the universe of the orb that holds the warp
        // point.
        if (currentUniverse == null) {
            currentUniverse = warpPoint.GetOrbContaingMe().GetUniverse();
        }
        // Change light bar color
        PlatformManager.Instance.ChangeLightBarColor(GetWarpTargetUniverse().type);
        this.orbWarpingOutOf = currentUniverse.GetOrb();

        OrbContainer orbrOutOfPedestral = this.orbWarpingOutOf.GetCurrentOrbContainer();



        // For an orb with no container, or one in the dummy universe, an existing orb refuses the
        // warp out unless the player carries an orb.
        if (orbWarpingOutOf.GetCurrentOrbContainer() == null || orbWarpingOutOf.GetCurrentOrbContainer().GetUniverse() == Globals.instance.dummyUniverse) {
            if (!orbWarpingOutOf == (bool)Globals.player.GetCarriedOrb()) {
                return false;
            }
        }

        if (warpStarted != null) {
            warpStarted(oldUni, orbWarpingOutOf?.GetCurrentOrbContainer()?.GetUniverse());
        }

        if (warpOutStarted != null) {
            warpOutStarted();
        }

        #region Setup warp pedestral
        // Self warp: the carried orb is being left. The spare container is moved so its attach
        // point lands on the orb, then takes the orb from the player. For example, an attach
        // offset of (0, 1, 0) and an orb at (5, 2, 0) put the container at (5, 1, 0).
        if (this.orbWarpingOutOf == Globals.player.GetCarriedOrb()) {
            this.isSelfWarp = true;

            Vector3 offset = orbContainerForSelfWarp.orbAttachPos.position - orbContainerForSelfWarp.transform.position;
            orbContainerForSelfWarp.SetSelfWarpUniverse(this.currentUniverse);
            orbContainerForSelfWarp.transform.position = orbWarpingOutOf.transform.position - offset;

            orbContainerForSelfWarp.AttachOrb(this.orbWarpingOutOf);

            this.orbWarpingOutOf.SetTransformToFollow(this.orbContainerForSelfWarp.orbAttachPos);
            Globals.player.RemoveOrb();

            orbrOutOfPedestral = null;
        }
        else {
            this.isSelfWarp = false;
        }



        // With no pedestal container, the player's own WarpOutSettings is used, and it takes the
        // currently active camera box as its after-warp box.
        if (orbrOutOfPedestral != null) {
            this.warpPedestal = orbrOutOfPedestral.GetComponent<WarpPedestal>();
        }
        else {
            this.warpPedestal = null;
        }

        if (orbrOutOfPedestral != null) {
            this.warpOutSettings = orbrOutOfPedestral.GetComponent<WarpOutSettings>();
        }
        else {
            this.warpOutSettings = Globals.player.GetComponent<WarpOutSettings>();
            this.warpOutSettings.customCameraBlendBoxActiveAfterWarp = CameraBlendBox.GetActiveCameraBlendBox();
        }

        //APPLY CAMERA ZOOM ZONES
        if (warpPoint.customCameraBlendBoxActiveAfterWarp != null) {
            warppointZoomOffset = warpPoint.customCameraBlendBoxActiveAfterWarp.targetZoomOffset;
        }
        else {
            warppointZoomOffset = warpPoint.zoomAtWarppoint;
        }

        // A boss throw-out keeps the camera's current zoom instead of the destination zoom.
        if (isBossThrowOut) {
            warppointZoomOffset = Globals.cameraScript.GetZoomOffset();
        }

        // Clears the active box, enters and updates the settings box at the orb position, then
        // reads its zoom. This box must exist, because its offsets are read here and in every
        // UpdateWarpOut frame.
        CameraBlendBox.ClearActiveCameraBox();

        if (warpOutSettings.customCameraBlendBoxActiveAfterWarp) {
            warpOutSettings.customCameraBlendBoxActiveAfterWarp.PlayerEnteredArea();
        }

        if (warpOutSettings.customCameraBlendBoxActiveAfterWarp) {
            warpOutSettings.customCameraBlendBoxActiveAfterWarp.DoUpdate(orbWarpingOutOf.transform.position);
        }

        pedestalZoomOffset = warpOutSettings.customCameraBlendBoxActiveAfterWarp.targetZoomOffset;


        //this is in here to fix pivot errors at startup
        float angle_pedestalComp = Globals.cameraScript.defaultAngle + warpOutSettings.customCameraBlendBoxActiveAfterWarp.targetAngleOffset;
        // Sets the main camera's pitch to the default angle plus the box angle right away, before
        // the warp camera's angle is computed.
        Quaternion rot_pedestalComp = Quaternion.Euler(angle_pedestalComp, 0f, 0f);
        Globals.cameraScript.transform.localRotation = rot_pedestalComp;


        float angle = 0f;
        if (warpPoint.customCameraBlendBoxActiveAfterWarp != null) {
            angle = warpPoint.customCameraBlendBoxActiveAfterWarp.targetAngleOffset;
        }
        else {
            angle = warpPoint.angleOffsetAtWarppoint;
        }

        if (isBossThrowOut) {
            angle = Globals.cameraScript.GetCurrentAngleOffset();
            // A boss throw-out keeps the camera's current angle offset, and UpdateWarpOut reuses
            // the stored value every frame.
            fixedBossCamAngle = angle;
        }

        // The warp camera looks down at the default angle plus the destination angle offset, and
        // warpCamLocalPos is the matching backward-and-up unit vector.
        angle_pedestalComp = Globals.cameraScript.defaultAngle + angle;
        Vector3 warpCamLocalPos = new Vector3(0f, Mathf.Sin(angle_pedestalComp * Mathf.Deg2Rad), -Mathf.Cos(angle_pedestalComp * Mathf.Deg2Rad));
        rot_pedestalComp = Quaternion.Euler(angle_pedestalComp, 0f, 0f);
        warpCamera.transform.localRotation = rot_pedestalComp;
        #endregion Setup warp pedestral

        // In intro mode no player animation trigger fires here. Otherwise, the thrown-by-boss or
        // the warp-out animation is played.
        if (!this.warpWithIntro) {
            if (this.isBossThrowOut) {
                Globals.player.playerAnimation.PlayPlayerThrownByBoss();
            }
            else {
                Globals.player.playerAnimation.SetWarpOutTrigger();
            }
        }


        timeSinceWarpOut = 0f;

        // The warp sphere starts at its original local position and scale 100. UpdateWarpOut
        // rescales it from the first frame on.
        this.warpSphere.localPosition = this.sphereStartLocalPos;
        this.warpSphere.localScale = Vector3.one * 100f;

        warpCamera.gameObject.SetActive(true);

        StartFishEyeOUTTransition();

        // Builds the exit direction from the look direction and keeps z at least 0.5 away from 0.
        // For example, (1, 0, 0.05) becomes (1, 0, -0.5), then about (0.894, 0, -0.447) after
        // normalizing.
        this.lookDirWhenWarpOut = Globals.player.GetLookDir();

        if (slowWarpOutActive || isBossThrowOut) {
            this.lookDirWhenWarpOut = new Vector3(-1, 0f, -1);
        }

        if (this.lookDirWhenWarpOut.z > 0.1) {
            this.lookDirWhenWarpOut.z = Mathf.Max(0.5f, this.lookDirWhenWarpOut.z);
        }
        else {
            this.lookDirWhenWarpOut.z = Mathf.Min(-0.5f, this.lookDirWhenWarpOut.z);
        }
        this.lookDirWhenWarpOut.Normalize();


        warpTimer = 0.0f;

        warpingOut = true;

        camLerpPosWhenWarpingOut = Globals.cameraScript.GetCurrentLerpPos();


        // The key keeps its offset from the player when the player is moved below. Its position
        // and rotation overrides are cleared, and its start scale is recorded for the scale curve.
        Vector3 initKeyPosOffset = Vector3.zero;
        this.keyWhenWarping = Globals.player.GetKeyFollowingPlayer();
        if (keyWhenWarping != null) {
            initKeyPosOffset = keyWhenWarping.transform.position - Globals.player.transform.position;

            this.keyRotWhenWarpStart = this.keyWhenWarping.transform.localRotation.eulerAngles;
            this.keyStartScale = this.keyWhenWarping.transform.localScale;

            keyWhenWarping.OnWarpStarted();
            keyWhenWarping.isWarpingIn = false;
            keyWhenWarping.SetPositionOverride(Vector3.zero, 0f);
            keyWhenWarping.SetRotationOverride(Quaternion.identity, 0f);
        }

        playerCamOffsetWhenWarpOutStart = Globals.cameraScript.GetCurrentPosToTargetOffset();

        this.useLookDirAsWarpOutDir = true;

        // If the stick has not been pushed past half for over 0.65 seconds, and this is not a slow
        // warp out, the exit direction snaps to straight +z or -z.
        if (this.timeSinceStickOverHalfSqr > 0.65f && !slowWarpOutActive) {
            if (this.lookDirWhenWarpOut.z > 0.1f) {
                this.lookDirWhenWarpOut = new Vector3(0f, 0f, 1f).normalized;
            }
            else {
                this.lookDirWhenWarpOut = new Vector3(0f, 0f, -1f).normalized;
            }
        }

        // The player is moved to the orb plus the camera's current target offset, and this becomes
        // the start of the player's path in UpdateWarpOut.
        Globals.player.transform.position = orbWarpingOutOf.transform.position + playerCamOffsetWhenWarpOutStart;
        this.playerPosAtWarpStart = Globals.player.transform.position;
        this.playerZRotWhenWarpStart = Globals.player.gfx.localRotation.eulerAngles.z;

        if (this.keyWhenWarping) {
            this.keyWhenWarping.transform.position = Globals.player.transform.position + initKeyPosOffset;
            this.keyStartPos = this.keyWhenWarping.transform.position;
        }

        // Captures the main camera's lens planes as the base for SetClipPlanes during warp out,
        // replacing the warp-in values.
        startWarpInCameraNearClipPlane = Globals.cameraScript.GetComponent<CompositorParams>().fogNearClipPlane;
        startWarpInCameraFarClipPlane = Globals.cameraScript.GetComponent<CompositorParams>().fogFarClipPlane;
        startWarpInCameraDepthNearClipPlane = Globals.cameraScript.GetComponent<CompositorParams>().nearClipPlane;

        // The camera takes the pedestal zoom and angle, targets the orb, and pauses, so
        // UpdateWarpOut fully controls its position.
        Globals.cameraScript.SetZoomOffset(pedestalZoomOffset, true);
        Globals.cameraScript.SetTargetAngleOffset(warpOutSettings.customCameraBlendBoxActiveAfterWarp.targetAngleOffset, true);

        Globals.cameraScript.SetCameraTargetAndNewPosition(orbWarpingOutOf.transform);
        Globals.cameraScript.PauseCameraLogic();

        //render on top

        renderOnTopCamera.gameObject.SetActive(true);
        // The render-on-top camera starts above and behind the orb along the destination angle, at
        // the destination zoom distance.
        float angle_renderOnTop = Globals.cameraScript.defaultAngle + angle;
        Vector3 warpCamLocalPos_renderOnTop = new Vector3(0f, Mathf.Sin(angle_renderOnTop * Mathf.Deg2Rad), -Mathf.Cos(angle_renderOnTop * Mathf.Deg2Rad));
        Quaternion rot_renderOnTop = Quaternion.Euler(angle_renderOnTop, 0f, 0f);
        renderOnTopCamera.transform.localRotation = rot_renderOnTop;
        renderOnTopCamera.transform.position = orbWarpingOutOf.transform.position + warpCamLocalPos_renderOnTop * Globals.cameraScript.camDistance * (1f + warppointZoomOffset * 0.2f);

        // Player renderers move to the on-top layer for the rest of the warp out, and the end
        // state restores them.
        for (int i = 0; i < playerRenderersObj.Length; i++) {
            playerRenderersObj[i].layer = renderOnTopLayer;
        }
        if (Globals.player.GetCarriedOrb()) {
            OrbVisuals ov = Globals.player.GetCarriedOrb().GetOrbVisuals();
            if (ov) {
                Renderer[] renderersOrb = ov.GetRenderers();
            }
        }

        // The warp camera starts at the camera lerp position plus the destination back vector
        // times the zoom distance. UpdateWarpOut then adds the pull-back on top.
        warpCamera.transform.position = this.camLerpPosWhenWarpingOut + warpCamLocalPos * Globals.cameraScript.camDistance * (1f + warppointZoomOffset * 0.2f);

        distance = Vector3.Distance(warpPoint.transform.position, warpCamera.transform.position);

        Globals.player.Freeze();
        Globals.player.FreezePhysics();

        // The warp interrupt trigger fires only when a warp point was given.
        if (!debugwait) {
            Globals.player.playerAnimation.SetWarpInteruptTrigger();
        }

        Globals.player.SetCanStompUnfreeze(false);

        // Runs one animation step immediately, which also advances warpTimer by one scaled frame
        // before the first Update.
        UpdateWarpOut();

        UpdateRenderStuff();

        return true;
    }

    /// <summary>
    /// Advances warp out by one frame. It computes a clamped raw time and a curve-mapped time from
    /// warpTimer. The mapped time drives cameras, sphere and orb scale, while the raw time drives
    /// rotation and scale. When both remapped curves reach 1, the end state restores control in the
    /// parent universe.
    /// </summary>
    void UpdateWarpOut() {
        // In slow mode, the slow curve, sampled at the clamped timer, also scales the clock and
        // both fish-eye clocks through localSlowDownTimeScale.
        if (slowWarpOutActive) {
            localSlowDownTimeScale = slowWarpOutCurve.Evaluate(Mathf.InverseLerp(0f, 1f, warpTimer));
        }

        // The clock step is deltaTime times the out time-scale curve at the current timer, times
        // the slow-down scale, times warpOUTTimerSpeedScale.
        float deltaTime = Time.deltaTime * globalOUTTimeScaleCurve.Evaluate(warpTimer) * localSlowDownTimeScale;
        this.warpTimer += deltaTime * this.warpOUTTimerSpeedScale;

        // warpOutCurveTime keeps the clamped raw time for rotation and scale, while warpTime is
        // remapped by the normal or slow-motion curve.
        float warpTime = Mathf.InverseLerp(0f, 1.0f, this.warpTimer);
        float warpOutCurveTime = warpTime;
        if (!this.slowWarpOutActive) {
            warpTime = this.warpOutTimeCurve.Evaluate(warpTime);
        }
        else {
            warpTime = this.warpOutTimeCurve_slowmo.Evaluate(warpTime);
        }



        // The volume light returns over the last 30 percent of the mapped time.
        orbWarpingOutOf.GetOrbVisuals().SetVolumeLightColorScaleInOrbSwitch(Mathf.InverseLerp(0.7f, 1.0f, warpTime));

        #region FIX ANGLE COMP
        //fix comp angle since camera renders later
        float angle_pedestalComp = Globals.cameraScript.defaultAngle + warpOutSettings.customCameraBlendBoxActiveAfterWarp.targetAngleOffset;
        // The main camera's pitch is set every frame from the settings box angle, and its back
        // vector is used to place the camera below.
        Vector3 warpCamLocalPos_pedestalComp = new Vector3(0f, Mathf.Sin(angle_pedestalComp * Mathf.Deg2Rad), -Mathf.Cos(angle_pedestalComp * Mathf.Deg2Rad));
        Quaternion rot_pedestalComp = Quaternion.Euler(angle_pedestalComp, 0f, 0f);
        Globals.cameraScript.transform.localRotation = rot_pedestalComp;
        #endregion FIX ANGLE COMP

        float angle = 0f;
        if (warpPoint.customCameraBlendBoxActiveAfterWarp != null) {
            angle = warpPoint.customCameraBlendBoxActiveAfterWarp.targetAngleOffset;
        }
        else {
            angle = warpPoint.angleOffsetAtWarppoint;
        }

        // A boss throw-out uses the angle fixed at start, not the warp point's angle.
        if (isBossThrowOut) {
            angle = fixedBossCamAngle;
        }

        float angle_warp = Globals.cameraScript.defaultAngle + angle;
        Vector3 warpCamLocalPos_warp = new Vector3(0f, Mathf.Sin(angle_warp * Mathf.Deg2Rad), -Mathf.Cos(angle_warp * Mathf.Deg2Rad));
        Quaternion rot_warp = Quaternion.Euler(angle_warp, 0f, 0f);
        warpCamera.transform.localRotation = rot_warp;

        // The on-top camera's angle offset blends from the box angle to the destination angle with
        // the mapped time. For example, 0 to 10 at 0.5 gives 5.
        float fraction_for_screen_blend = Mathf.Lerp(warpOutSettings.customCameraBlendBoxActiveAfterWarp.targetAngleOffset, angle, warpTime);
        float angle_lerp = Globals.cameraScript.defaultAngle + fraction_for_screen_blend;
        Vector3 warpCamLocalPos_lerp = new Vector3(0f, Mathf.Sin(angle_lerp * Mathf.Deg2Rad), -Mathf.Cos(angle_lerp * Mathf.Deg2Rad));
        Quaternion rot_lerp = Quaternion.Euler(angle_lerp, 0f, 0f);


        #region RENDER ON TOP CAMERA
        renderOnTopCamera.transform.localRotation = rot_lerp;
        #endregion RENDER ON TOP CAMERA

        #region ORB INTERIOR
        // Sphere scale is 0.75 / (1 + 0.2 * pedestal zoom) plus the shrinking factor times
        // sphereScaleToTarget, all divided by fov_zoomScale. For example, with offset 0, factor 1,
        // target 45 and scale 1, it is 45.75.
        float orbWarpOutScale = 1f - this._warpOUTScaleCurve.Evaluate(warpTime);

        Vector3 warpSphereScaleVec = Vector3.one * 0.75f / (1f + pedestalZoomOffset * 0.2f);
        warpSphereScaleVec += Vector3.one * orbWarpOutScale * sphereScaleToTarget;
        warpSphereScaleVec *= 1f / Globals.cameraScript.fov_zoomScale;

        warpSphere.localScale = warpSphereScaleVec;


        // The orb visuals grow only when the orb being left is not the orb of the warp point's
        // universe, and otherwise stay at scale 1.
        if (orbWarpingOutOf != warpPoint.GetUniverse().GetOrb()) {
            orbWarpingOutOf.GetOrbVisuals().transform.localScale = Vector3.one + (Vector3.one * orbWarpOutScale * orbWarpScale);
        }
        else {
            orbWarpingOutOf.GetOrbVisuals().transform.localScale = Vector3.one;
        }

        // The look-direction offset starts only after half the mapped time. The pull-back uses the
        // eased full range.
        float warpOutCamTime = Mathf.InverseLerp(0.5f, 1f, warpTime);

        float warpOutCamAngleTime = Mathf.InverseLerp(0f, 1f, warpTime);

        warpOutCamAngleTime = this.test_easeInCameraOutCurve.Evaluate(warpOutCamAngleTime);

        // Extra push along z for exits toward -z: 0 at z = 0 up to 0.8 at z = -1, halved when no
        // orb is carried.
        float up_LookDirOffsetFactor = Mathf.InverseLerp(0f, -1f, lookDirWhenWarpOut.z) * 0.8f;
        if (Globals.player.GetCarriedOrb() == null) {
            up_LookDirOffsetFactor *= 0.5f;
        }

        Vector3 dir_lookAtOffset = new Vector3(0f, 0f, -0.5f);
        if (this.useLookDirAsWarpOutDir) {
            dir_lookAtOffset = new Vector3(0.5f * lookDirWhenWarpOut.x, 0f, 0.5f * lookDirWhenWarpOut.z);
        }

        dir_lookAtOffset.x *= 1.12f;
        dir_lookAtOffset.z *= 1.12f;

        // The main camera sits above the orb at the pedestal framing, shifted by the look offset,
        // and pulled back by zoomDistance times one minus the eased time, so it reaches the
        // pedestal framing at time 1.
        Globals.cameraScript.transform.position = orbWarpingOutOf.transform.position + (dir_lookAtOffset * warpOutCamTime) + warpCamLocalPos_pedestalComp * Globals.cameraScript.camDistance * (1f + pedestalZoomOffset * 0.2f) - warpCamLocalPos_pedestalComp * zoomDistance * (1f - warpOutCamAngleTime);

        // Keeps the main camera outside the orb. The radius includes the orb growth unless the orb
        // stays unscaled, and the camera is pushed out along the back vector when it is inside the
        // radius or the orb is on the camera's back side.
        float sphere_radious = 1.45f * ((1f) + orbWarpScale + 0.2f) * 0.5f;
        if (this.orbWarpingOutOf == warpPoint.GetUniverse().GetOrb()) {
            sphere_radious = 1.45f * ((1f) + 0f + 0.2f) * 0.5f;
        }
        if ((Globals.cameraScript.transform.position - orbWarpingOutOf.transform.position).sqrMagnitude < sphere_radious * sphere_radious || Vector3.Dot((orbWarpingOutOf.transform.position - Globals.cameraScript.transform.position).normalized, warpCamLocalPos_pedestalComp) > 0f) {
            Globals.cameraScript.transform.position = orbWarpingOutOf.transform.position + warpCamLocalPos_pedestalComp * sphere_radious;
        }

        // The zoom offset moves from the destination value to the box value as the eased time
        // rises.
        float lerpZoomOffset = Mathf.Lerp(warpOutSettings.customCameraBlendBoxActiveAfterWarp.targetZoomOffset, warppointZoomOffset, 1f - warpOutCamAngleTime);

        renderOnTopCamera.transform.position = orbWarpingOutOf.transform.position + (dir_lookAtOffset * warpOutCamTime) + warpCamLocalPos_lerp * Globals.cameraScript.camDistance * (1f + lerpZoomOffset * 0.2f);

        // The pull-back terms cancel, so this is the warp camera's end position. The camera itself
        // starts twice zoomDistance behind it and closes in with the eased time.
        Vector3 planetCentrePos_Step1 = camLerpPosWhenWarpingOut + (warpCamLocalPos_warp * Globals.cameraScript.camDistance * (1f + warppointZoomOffset * 0.2f)) + (warpCamLocalPos_warp * zoomDistance * 2f * orbWorldZoomScale) - (warpCamLocalPos_warp * zoomDistance * 1f * 2f * orbWorldZoomScale);

        Vector3 lerpPos = camLerpPosWhenWarpingOut;
        lerpPos += warpCamLocalPos_warp * Globals.cameraScript.camDistance * (1.0f + warppointZoomOffset * 0.2f) + (warpCamLocalPos_warp * zoomDistance * 2f * orbWorldZoomScale);

        this.warpCamera.transform.position = lerpPos - (warpCamLocalPos_warp * zoomDistance * (1f - warpOutCamAngleTime) * 2f * orbWorldZoomScale);

        // The remaining pull-back distance offsets the warp camera's clip planes, the same way as
        // in warp in.
        float dist = Vector3.Distance(planetCentrePos_Step1, warpCamera.transform.position);
        SetClipPlanes(dist);

        this.distance = Vector3.Distance(warpPoint.transform.position, warpCamera.transform.position);

        Vector3 warpSphereOffset = sphereStartLocalPos;

        // The sphere drifts from its start position as the look offset grows. With a look
        // direction, the drift follows its x and z instead, with a smaller vertical factor for
        // exits toward -z.
        this.warpSphere.localPosition = warpSphereOffset + new Vector3(0, 0.1f, 0) * (1f - pedestalZoomOffset * 0.2f) * warpOutCamTime * 1.12f / Globals.cameraScript.fov_zoomScale;
        if (this.useLookDirAsWarpOutDir) {
            if (lookDirWhenWarpOut.z > 0f) {
                this.warpSphere.localPosition = warpSphereOffset + new Vector3(-0.26f * lookDirWhenWarpOut.x, -0.3f * lookDirWhenWarpOut.z + 0.05f) * warpOutCamTime * 1.12f * (1f - pedestalZoomOffset * 0.2f) / Globals.cameraScript.fov_zoomScale;
            }
            else {
                this.warpSphere.localPosition = warpSphereOffset + new Vector3(-0.26f * lookDirWhenWarpOut.x, -0.1f * lookDirWhenWarpOut.z + 0.05f) * warpOutCamTime * 1.12f * (1f - pedestalZoomOffset * 0.2f) / Globals.cameraScript.fov_zoomScale;
            }
        }
        #endregion ORB INTERIOR

        #region SETUP SCREEN
        // The player's path always uses the normal curve on the raw time, even in slow mode.
        float warpOutTime = warpOutTimeCurve.Evaluate(Mathf.InverseLerp(0f, 1f, warpTimer));
        // The landing offset from the orb defaults to (0, -0.85, -1.3), follows the exit direction
        // when one is used, and takes a custom ground distance for y when one is set.
        Vector3 loop1 = new Vector3(0f, -0.85f, -1.3f);
        if (this.useLookDirAsWarpOutDir) {
            loop1 = new Vector3(1.3f * lookDirWhenWarpOut.x, -0.85f, (1.3f + 0.5f * up_LookDirOffsetFactor) * lookDirWhenWarpOut.z);
        }
        if (Mathf.Abs(warpOutSettings.customYDistanceToGround) > 1e-11f) {
            loop1.y = -warpOutSettings.customYDistanceToGround;
        }

        loop1.x *= 1.12f;
        loop1.z *= 1.12f;

        Vector3 playerClippingOffset = Vector3.zero;
        // The player moves in a straight blend from the captured start to the orb plus the landing
        // offset.
        Globals.player.transform.position = Vector3.Lerp(playerPosAtWarpStart, orbWarpingOutOf.transform.position + loop1 + playerClippingOffset, warpOutTime);

        if (this.keyWhenWarping) {
            // The key blends toward a point three quarters of the way to the player, raised 2 and
            // moved 1 back along -z.
            this.keyWhenWarping.transform.position = Vector3.Lerp(this.keyStartPos, 0.25f * this.keyStartPos + 0.75f * Globals.player.transform.position + (Vector3.up * 2f) - (Vector3.forward * 1f), warpTime);
        }

        // Without an intro, a boss throw-out slerps the player's graphics back to the start z
        // angle, and a normal warp out spins them one full turn over the raw time.
        if (!this.warpWithIntro) {
            if (isBossThrowOut) {
                Quaternion endRot = Quaternion.Euler(0f, 0f, this.playerZRotWhenWarpStart);
                Globals.player.gfx.localRotation = Quaternion.Slerp(warpStartLocalRot, endRot, warpOutCurveTime);
            }
            else {
                Vector3 endRot = new Vector3(0f, 0f, (this.playerZRotWhenWarpStart - (360f) * warpOutCurveTime));
                Globals.player.gfx.localRotation = Quaternion.Euler(endRot);
            }
        }

        // Player, carried orb and key scale follow curves on the raw time, and the end state
        // resets the player to 1.1 and the orb to 1.
        Globals.player.transform.localScale = Vector3.one * 1.1f * this.playerScaleOutCurve.Evaluate(warpOutCurveTime);

        if (Globals.player.GetCarriedOrb()) {
            Globals.player.GetCarriedOrb().SetScale(this.playerScaleOutCurve.Evaluate(warpOutCurveTime));
        }

        if (this.keyWhenWarping) {
            this.keyWhenWarping.transform.localScale = this.keyStartScale * this.keyScaleCurve.Evaluate(warpOutCurveTime);
        }
        #endregion SETUP SCREEN

        #region RENDER
        float blendLights = Mathf.InverseLerp(0.15f, 0.5f, warpTimer);
        Globals.instance.BlendSunLights(orbWarpingOutOf.GetUniverse(), orbWarpingOutOf.GetParentUniverse(), blendLights);
        RenderSettings.ambientLight = Color.Lerp(orbWarpingOutOf.GetUniverse().sceneAmbientLightColor, orbWarpingOutOf.GetParentUniverse().sceneAmbientLightColor, blendLights);

        orbWarpingOutOf.GetComponentInChildren<OrbGraphics>(false).transparent = Mathf.Sqrt(Mathf.Clamp01(1f - warpTime * warpTime));
        warpCamera.GetComponent<CompositorParams>().maskOrb = orbWarpingOutOf.GetComponentInChildren<OrbGraphics>(false);
        warpCamera.GetComponent<CompositorParams>().maskCamera = Globals.cameraScript.cameraComponent.GetComponent<CompositorParams>();
        #endregion RENDER

        #region END WARP OUT
        // Ends only when both the mapped time and the player path time reach 1, so both curves
        // must reach 1 for the warp out to finish.
        if (warpTime >= 1.0f && warpOutTime >= 1f) {
            localSlowDownTimeScale = 1f;

            if (this.keyWhenWarping) {
                this.keyWhenWarping.OnWarpFinished();
            }
            this.orbWarpingOutOf.GetOrbVisuals().transform.localScale = Vector3.one;

            // In a self warp, the container starts picking the orb back up, with its horizontal
            // distance to the player.
            if (this.isSelfWarp) {
                Vector3 offset = this.orbContainerForSelfWarp.transform.position - Globals.player.transform.position;
                offset.y = 0f;
                float distDelta = offset.magnitude;
                this.orbContainerForSelfWarp.StartPickUpOrb(distDelta);
            }

            // The main camera's lerp position is set to where it ended up, so resumed camera logic
            // starts from there.
            Globals.cameraScript.SetCameraWorldPosAndLerpPos(Globals.cameraScript.transform.position);

            // The current universe becomes the parent of the left orb, and the carried orb and key
            // are reassigned to it.
            orbWarpingOutOf.SetCharge(1f);
            currentUniverse = currentUniverse.GetOrb().GetParentUniverse();
            if (Globals.player.GetCarriedOrb()) {
                Globals.player.GetCarriedOrb().SetParentUniverse(currentUniverse);
            }
            if (Globals.player.GetKeyFollowingPlayer()) {
                Globals.player.GetKeyFollowingPlayer().SetParentUniverse(GetCurrentUniverse());
            }
            if (Globals.player.GetCarriedOrb()) {
                Globals.player.GetCarriedOrb().SetParentUniverse(GetCurrentUniverse());
            }

            warpCamera.gameObject.SetActive(false);
            // With a pedestal, the pedestal takes over the after-warp camera focus. Otherwise, the
            // camera target is cleared.
            if (warpPedestal)
                warpPedestal.StartAfterWarpOutFocus();
            else
                Globals.cameraScript.SetCameraTarget(null);

            Globals.cameraScript.ResumeCameraLogic();
            Globals.cameraScript.SlowDownLerpSpeed();

            for (int i = 0; i < playerRenderersObj.Length; i++) {
                playerRenderersObj[i].layer = playerLayer;
            }
            if (Globals.player.GetCarriedOrb()) {
                OrbVisuals ov = Globals.player.GetCarriedOrb().GetOrbVisuals();
                if (ov) {
                    Renderer[] renderersOrb = ov.GetRenderers();
                    foreach (Renderer r in renderersOrb) {
                        r.gameObject.layer = orbLayer;
                    }
                }
            }
            this.renderOnTopCamera.gameObject.SetActive(false);

            Globals.cameraScript.GetComponent<CompositorParams>().nearClipPlane = mainCameraNearMax;
            Globals.cameraScript.cameraComponent.enabled = true;

            // The player is unfrozen but stunned for 0.5 seconds, and input is frozen for 0.35
            // seconds.
            Globals.player.UnFreeze();
            Globals.player.UnFreezePhysics();

            Globals.player.Stun(0.5f);
            Globals.player.SetCanStompUnfreeze(true);

            Globals.player.transform.localScale = Vector3.one * 1.1f;
            if (Globals.player.GetCarriedOrb()) {
                Globals.player.GetCarriedOrb().SetScale(1f);
            }
            FreezeInput(0.35f);

            if (warpOutSettings.customCameraBlendBoxActiveAfterWarp) {
                warpOutSettings.customCameraBlendBoxActiveAfterWarp.ForcePlayerInside(true);
            }
            // Culling is refreshed for the new current universe before warpingOut is cleared and
            // warpedOut is raised.
            Globals.cullingManager.ForceUpdateCullingCurrentUniverse();

            this.warpingOut = false;


            if (warpedOut != null) {
                warpedOut();
            }


            orbWarpingOutOf.GetComponentInChildren<OrbGraphics>(false).transparent = 0f;

        }
        #endregion END WARP OUT
    }

    public float GetTimeSinceWarpedOut() {
        return this.timeSinceWarpOut;
    }

    public float GetTimeSinceWarpedIn() {
        return this.timeSinceWarpIn;
    }
    #endregion WARPOUT

    #region FISH EYE SHIT

    public void StartFishEyeTransition() {
        this.fishEyeTimer = 0f;
    }

    /// <summary>
    /// Runs every frame, warp or not, so the curve's value at large timer values is what applies
    /// between warps. Strength is the curve sample times fishEyeStrength, and motion blur is its
    /// absolute value times newWarp_motionBlurScale.
    /// </summary>
    void UpdateFishEye() {
        this.fishEyeTimer += Time.deltaTime * warpTimerSpeedScale * localSlowDownTimeScale;
        float frac = this.newWarp_fishEyeCurve.Evaluate(this.fishEyeTimer * nEWwARP_fishEyeSpeedScale);

        this.mainCamFishEye.strength = this.fishEyeStrength * frac;
        this.mainCamFishEye.motionBlur = Mathf.Abs(this.mainCamFishEye.strength * newWarp_motionBlurScale);

        this.warpCamFishEye.strength = this.mainCamFishEye.strength;
        this.warpCamFishEye.motionBlur = this.mainCamFishEye.motionBlur;
    }

    public void StartFishEyeOUTTransition() {
        this.fishEyeTimerOUT = 0f;
    }

    /// <summary>
    /// Writes the lens values only while its timer is below the warp-in fish-eye timer. Because it
    /// runs after UpdateFishEye, the transition started more recently decides the strength.
    /// </summary>
    void UpdateFishEyeOUT() {
        this.fishEyeTimerOUT += Time.deltaTime * warpOUTTimerSpeedScale * localSlowDownTimeScale;
        float frac = this.fishEyeOUTCurve.Evaluate(this.fishEyeTimerOUT * fishEyeOUTSpeedScale);

        if (this.fishEyeTimerOUT < fishEyeTimer) {
            this.mainCamFishEye.strength = this.fishEyeOUTStrength * frac;
            this.mainCamFishEye.motionBlur = Mathf.Abs(this.mainCamFishEye.strength * newWarp_motionBlurScale);
            //set warpCamFish to mainCam
            this.warpCamFishEye.strength = this.mainCamFishEye.strength;
            this.warpCamFishEye.motionBlur = this.mainCamFishEye.motionBlur;
        }
    }
    #endregion FISH EYE SHIT

    #region INPUT FREEZED

    /// <summary>
    /// Freezes PlayerInput for the given number of seconds. A second call restarts the count with
    /// the new length.
    /// </summary>
    void FreezeInput(float time) {
        this.inputFrozenTimer = 0f;
        this.timeToUnfreezeInput = time;

        PlayerInput.inputFrozen = true;
        this.inputFrozen = true;
    }

    /// <summary>
    /// Releases input after the set time, but only if PlayerInput is still frozen. If other code
    /// cleared it first, this flag stays set and keeps counting.
    /// </summary>
    void UpdateInputFrozen() {
        if (this.inputFrozen) {
            this.inputFrozenTimer += Time.deltaTime;
            if (PlayerInput.inputFrozen && this.inputFrozenTimer > this.timeToUnfreezeInput) {
                PlayerInput.inputFrozen = false;
                this.inputFrozen = false;
            }
        }
    }
    #endregion INPUT FREEZED

    /// <summary>
    /// Order per frame: stick timer, then the active warp step and render sync, then both fish-eye
    /// updates, the input timer and the time-since counters.
    /// </summary>
    void Update() {
        // Compares squared lengths: 0.53 * 0.53 is about 0.28.
        if (PlayerInput.GetMoveInput().sqrMagnitude > 0.53f * 0.53f) {
            timeSinceStickOverHalfSqr = 0f;
        }
        else {
            timeSinceStickOverHalfSqr += Time.deltaTime;
        }

        if (warpingIn) {
            UpdateWarpIn_NewAnimated();
            UpdateRenderStuff();
        }
        else if (warpingOut) {
            UpdateWarpOut();
            UpdateRenderStuff();
        }

        UpdateFishEye();
        UpdateFishEyeOUT();
        UpdateInputFrozen();

        this.timeSinceWarpOut += Time.deltaTime;
        this.timeSinceWarpIn += Time.deltaTime;
    }

    /// <summary>
    /// Copies each camera's field of view into its compositor parameters every warp frame, then
    /// either merges the main and warp values or lets the on-top camera draw the on-top layers
    /// alone.
    /// </summary>
    private void UpdateRenderStuff() {
        Globals.cameraScript.GetComponent<CompositorParams>().fieldOfView = Globals.cameraScript.cameraComponent.fieldOfView;
        warpCamera.GetComponent<CompositorParams>().fieldOfView = warpCamera.fieldOfView;

        renderOnTopCamera.GetComponent<CompositorParams>().fieldOfView = renderOnTopCamera.fieldOfView;

        // Merge mode: both cameras use the smaller field of view, strength and blur, and they draw
        // the on-top layers themselves with the on-top camera off.
        if (useMinimumFovOfMainAndSubToMatch) {
            float minFOV = Mathf.Min(Globals.cameraScript.cameraComponent.fieldOfView, warpCamera.fieldOfView);
            float minStren = Mathf.Min(Globals.cameraScript.GetComponent<CompositorParams>().strength, warpCamera.GetComponent<CompositorParams>().strength);
            float minMotionBlur = Mathf.Min(Globals.cameraScript.GetComponent<CompositorParams>().motionBlur, warpCamera.GetComponent<CompositorParams>().motionBlur);
            Globals.cameraScript.GetComponent<CompositorParams>().fieldOfView = minFOV;
            Globals.cameraScript.GetComponent<CompositorParams>().strength = minStren;
            Globals.cameraScript.GetComponent<CompositorParams>().motionBlur = minMotionBlur;
            warpCamera.GetComponent<CompositorParams>().fieldOfView = minFOV;
            warpCamera.GetComponent<CompositorParams>().strength = minStren;
            warpCamera.GetComponent<CompositorParams>().motionBlur = minMotionBlur;

            renderOnTopCamera.enabled = false;

            Globals.cameraScript.cameraComponent.cullingMask |= LayerMask.GetMask("RenderOnTop", "TransparentFXOnTop");
            warpCamera.cullingMask |= LayerMask.GetMask("RenderOnTop", "TransparentFXOnTop");
        }
        else {
            renderOnTopCamera.enabled = true;

            // Otherwise, the on-top layers are removed from both cameras' culling masks so only
            // the render-on-top camera draws them.
            Globals.cameraScript.cameraComponent.cullingMask &= ~LayerMask.GetMask("RenderOnTop", "TransparentFXOnTop");
            warpCamera.cullingMask &= ~LayerMask.GetMask("RenderOnTop", "TransparentFXOnTop");
        }
    }

    public CameraShake.CameraShakeSettingsImpulse warpInImpact_shake;
    /// <summary>
    /// Started from StartWarpIn with the fast flag, pedestal and warp point, and stopped at the
    /// warp-in end state. Its position is the on-top camera's target.
    /// </summary>
    public NewWarpTest newWarpTest;
    public Animator dummyWarpInCamAnimator;
    /// <summary>
    /// Its pose and field of view drive the main camera during warp in.
    /// </summary>
    public Camera dummyWarpInCamera;

    /// <summary>
    /// Set by StartWarpOut. Intro mode skips the animation trigger and the graphics rotation, and a
    /// boss throw-out keeps the current zoom and angle.
    /// </summary>
    private bool warpWithIntro;
    private bool isBossThrowOut;
    private Quaternion warpStartLocalRot;
    private float fixedBossCamAngle;

    public Light warpOrbLight;

}
