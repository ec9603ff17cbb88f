/*
 * Plays a scripted morph once FinalChargeDeviceStructure reports completion. It freezes the
 * player, shows and animates the ancestor model, and fires timed particles, audio and an optional
 * warp animation. Update drives the player's pose and the timed cues from one timer. LateUpdate,
 * which runs after animation, blends the game camera toward an animated dummy camera and adds
 * shake and field of view offsets.
 */
using UnityEngine;

public class PlayerAncestorSequence : MonoBehaviour
{
    public CameraShake.CameraShakeAnim cameraShakeAnim;
  
    public Animator playerAncestorAnimator;
    public Animator sequenceAnimator;
    public Transform dummyCameraTransform;
    public FinalChargeDeviceStructure finalChargeDeviceStructure;
    public Transform flareBillboardTransform;
    public ParticleSystem dustParticles;
    public ParticleSystem eyeParticles;
    public ParticleSystem sparkParticles;
    public ParticleSystem camDistortParticles;
    public Light sparkLight;
    public TrailerWarpAnimation trailerWarpAnimation;

    [Header("Tweakables")]
    public AnimationCurve yRotCurve;
    public AnimationCurve lerpRotCurve;
    public AnimationCurve sparkLightIntensityCurve;

    [Header("Rumble")]
    public RumbleSettings morphRumble;

    [Header("Audio")]
    public AudioSourceController audSpaceEnding;

    public UniverseEvent evtPlayerMorphStart;

    private float _timer = 0f;
    private bool _active = false;
    private bool _eyeOpened = false;
    private bool _camDistortParticlesPlayed;
    private bool _superwarpPlayed;
    private CompositorParams _compositorParams;
    private Vector3 _cachedCameraPos;
    private Quaternion _cachedCameraRot;

    private Vector3 _playerStartPos;
    private Quaternion _playerStartRot;

    void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this, null); // No scenes are necessary so callback is not needed
    }

    void Start()
    {
        // The ancestor rig is hidden below and shown by StartSequence; keeping the animator state
        // preserves its pose through that toggle.
        playerAncestorAnimator.keepAnimatorStateOnDisable = true;
        _compositorParams = Globals.cameraScript.GetComponent<CompositorParams>();
        finalChargeDeviceStructure.OnComplete += StartSequence;
        playerAncestorAnimator.transform.parent.gameObject.SetActive(false);
        GetComponent<UnityEngine.Playables.PlayableDirector>().enabled = false;
    }

    void OnDestroy()
    {
        // Unsubscribes so the structure no longer calls into a destroyed sequence.
        finalChargeDeviceStructure.OnComplete -= StartSequence;
    }

    void StartSequence()
    {
        _active = true;
        cameraShakeAnim.time = 0f;
        // The starting field of view is the base that LateUpdate adds the shake offset to.
        cameraShakeAnim.startFov = _compositorParams.fieldOfView;
        playerAncestorAnimator.transform.parent.gameObject.SetActive(true);
        playerAncestorAnimator.Play("Morph");
        sequenceAnimator.Play("PlayerAncestorSequenceAwaken");
        Globals.player.playerAnimation.PlayAncestorMorph();
        Globals.player.Freeze();
        Globals.player.FreezePhysics();
        Globals.uiManager.IsLocked = true;
        if (morphRumble != null)
        {
            RumbleManager.Rumble(morphRumble, playerAncestorAnimator.gameObject, false);
        }
        _playerStartPos = Globals.player.transform.position;
        _playerStartRot = Globals.player.playerAnimation.transform.localRotation;
        UniverseEvent.Trigger(evtPlayerMorphStart, this, "evtPlayerMorphStart");
    }

    void Update()
    {
        if (!_active)
        {
            return;
        }

        _timer += Time.deltaTime;
        // Lerp and Slerp clamp their factor at 1, so the player is halfway to the animator's
        // position at 0.5 s and arrives at 1 s. The rotation follows lerpRotCurve toward a roll of
        // -180 degrees.
        Globals.player.transform.position = Vector3.Lerp(_playerStartPos, sequenceAnimator.transform.position, _timer);
        Globals.player.playerAnimation.transform.localRotation = Quaternion.Slerp(_playerStartRot, Quaternion.Euler(0, 0, -180), lerpRotCurve.Evaluate(_timer));
        // Perlin noise sampled quickly along x makes the spark light flicker under the curve's
        // envelope.
        sparkLight.intensity = sparkLightIntensityCurve.Evaluate(_timer) * Mathf.PerlinNoise(_timer * 50f, 0.3f);
        // Each timed cue has its own flag, so it fires once: eyes, dust and sparks at 10 s;
        // distortion and ending audio at 17.38 s; the warp, if one is assigned, at 20 s.
        if (!_eyeOpened && _timer >= 10f)
        {
            _eyeOpened = true;
            eyeParticles.Play(true);
            dustParticles.Play(true);
            sparkParticles.Play(true);
        }
        if (!_camDistortParticlesPlayed && _timer >= 17.38f)
        {
            _camDistortParticlesPlayed = true;
            camDistortParticles.Play(true);
            Audio.Play(audSpaceEnding, this);
        }

        if (trailerWarpAnimation && !_superwarpPlayed && _timer >= 20f)
        {
            _superwarpPlayed = true;
            trailerWarpAnimation.gameObject.SetActive(true);
            trailerWarpAnimation.enabled = true;
            trailerWarpAnimation.Play();
        }
    }

    void LateUpdate()
    {
        // A float driven by the sequence animator: 0 leaves the camera alone, and 1 puts it fully
        // on the dummy camera.
        float modelFraction = sequenceAnimator.GetFloat("CameraOverrideFrac");
        if (_active)
        {
            Quaternion shake = Quaternion.identity;
            float fovOffset = 0f;
            if (cameraShakeAnim != null)
            {
                cameraShakeAnim.time += Time.deltaTime;
                shake = Quaternion.Euler(cameraShakeAnim.GetRotationValues(cameraShakeAnim.time));
                fovOffset = cameraShakeAnim.GetFovValues(cameraShakeAnim.time);
            }


            if (modelFraction > 0)
            {
                // While time scale is 0, the last blended pose is reapplied instead of blending
                // again.
                if (Time.timeScale == 0f)
                {
                    Globals.cameraScript.transform.position = _cachedCameraPos;
                    Globals.cameraScript.transform.rotation = _cachedCameraRot;
                }
                else
                {
                    var dummyPosition = dummyCameraTransform.position;
                    // Before the blend, the dummy's x is pulled 7.5% back toward the camera's x;
                    // for example, a dummy x of 10 and a camera x of 0 give 9.25.
                    dummyPosition.x = Mathf.Lerp(dummyPosition.x, Globals.cameraScript.transform.position.x, 0.075f);
                    Globals.cameraScript.transform.position = Vector3.Lerp(Globals.cameraScript.transform.position, dummyPosition, modelFraction);
                    // Shake is multiplied on after the blend, on top of the blended rotation.
                    Globals.cameraScript.transform.rotation = Quaternion.Slerp(Globals.cameraScript.transform.rotation, dummyCameraTransform.rotation, modelFraction) * shake;
                    _cachedCameraPos = Globals.cameraScript.transform.position;
                    _cachedCameraRot = Globals.cameraScript.transform.rotation;
                }
            }
            _compositorParams.fieldOfView = cameraShakeAnim.startFov + fovOffset;
            // Scales are reset every frame after animation, with the pelvis held at 1.375.
            Globals.player.transform.localScale = Vector3.one;
            Globals.player.playerAnimation.GetAnimator().transform.localScale = Vector3.one;
            Globals.player.playerAnimation.pelvisTransform.localScale = Vector3.one * 1.375f;
            // Turns the flare's forward axis toward the camera.
            var flareDir = Globals.cameraScript.transform.position - flareBillboardTransform.position;
            flareBillboardTransform.transform.rotation = Quaternion.LookRotation(flareDir);
        }
    }
}
