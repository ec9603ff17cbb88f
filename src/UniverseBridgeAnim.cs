/*
 * Drives a bridge's open and close sequences. PlayOpen restarts "Open" clips on six animators and
 * queues timed events (portal display, line particles, shakes) in a StateEventManager that Update
 * advances by frame time, while FixedUpdate slides two frame colliders into place. LateUpdate
 * watches the main animator and calls FinishedOpening or FinishedClosing at the clip's end; these
 * disable the animators and this component. Called with fromLoad, they jump straight to the end
 * pose without playing. PlayClose re-enables the component and plays "Close" the same way.
 */
using CameraShake;
using System;
using UnityEngine;

public class UniverseBridgeAnim : MonoBehaviour
{    
    [SerializeField] private Animator _mainAnimator;
    [SerializeField] private Animator _shellLeftAnimator;
    [SerializeField] private Animator _shellRightAnimator;
    [SerializeField] private Animator _blackLineLeftAnimator;
    [SerializeField] private Animator _blackLineRightAnimator;
    [SerializeField] private Animator _explosionAnimator;

    [SerializeField] private CameraShakeSettingsBase cameraShake_Activate;
    [SerializeField] private CameraShakeSettingsBase cameraShake_ActivateOpen;
    [SerializeField] private CameraShakeSettingsBase cameraShake_ActivateLine;
    [SerializeField] private CameraShakeSettingsBase cameraShake_ShowPortal;
    [SerializeField] private CameraShakeSettingsBase cameraShake_Close;

    [SerializeField] private ParticleSystem[] lineExplodeParticles;
    [SerializeField] private ParticleSystem closeParticles;
    [SerializeField] private Renderer[] _blackLineMirrorRenderers;

    public BridgeRenderer bridgeRenderer;
    public GameObject bridgeSpotLight;

    public Transform frameColliderLeft;
    public Transform frameColliderRight;
    private Vector3 frameColliderLeftStart;
    private Vector3 frameColliderLeftTarget;
    private Vector3 frameColliderRightStart;
    private Vector3 frameColliderRightTarget;

    private AnimUtils.StateEventManager _stateEventManager;

    public Action OnFinishedOpening;

    [Header("---- Rumble ----")]
    public RumbleSettings rumble;
    public RumbleSettings rumbleClose;

    [Header("---- Audio ----")]
    public AudioSourceController audOpening;
    public AudioSourceController audClosing;

    public UniverseEvent evtOpening;

    /// <summary>
    /// Mirror renderers start hidden until ShowPortal. keepAnimatorStateOnDisable lets each
    /// animator keep its state when its GameObject is deactivated, as FinishedClosing does to the
    /// black-line objects.
    /// </summary>
    void Start()
    {
        _stateEventManager = new AnimUtils.StateEventManager();

        for (int a = 0; a < _blackLineMirrorRenderers.Length; a++)
        {
            _blackLineMirrorRenderers[a].enabled = false;
        }

        _mainAnimator.keepAnimatorStateOnDisable = true;
        _shellLeftAnimator.keepAnimatorStateOnDisable = true;
        _shellRightAnimator.keepAnimatorStateOnDisable = true;
        _blackLineLeftAnimator.keepAnimatorStateOnDisable = true;
        _blackLineRightAnimator.keepAnimatorStateOnDisable = true;
        _explosionAnimator.keepAnimatorStateOnDisable = true;

        // The authored local positions become the targets, and each collider starts 2.5 units back
        // and 2.5 units outward. Example: a left target of (1, 0, 0) gives a start of (-1.5, 0,
        // -2.5).
        frameColliderLeftTarget = frameColliderLeft.localPosition;
        frameColliderLeftStart = frameColliderLeftTarget + Vector3.back * 2.5f + Vector3.left * 2.5f;
        frameColliderLeft.localPosition = frameColliderLeftStart;

        frameColliderRightTarget = frameColliderRight.localPosition;
        frameColliderRightStart = frameColliderRightTarget + Vector3.back * 2.5f + Vector3.right * 2.5f;
        frameColliderRight.localPosition = frameColliderRightStart;

        if (bridgeSpotLight)
        {
            bridgeSpotLight.SetActive(false);
        }
    }

    public void PlayOpen()
    {
        for (int a = 0; a < _blackLineMirrorRenderers.Length; a++)
        {
            _blackLineMirrorRenderers[a].enabled = false;
        }

        // Playing from normalized time 0 restarts each clip even if it is already in that state.
        _mainAnimator.Play("Open", 0, 0);
        _shellLeftAnimator.Play("Open", 0, 0);
        _shellRightAnimator.Play("Open", 0, 0);
        _blackLineLeftAnimator.Play("Open", 0, 0);
        _blackLineRightAnimator.Play("Open", 0, 0);
        _explosionAnimator.Play("Open", 0, 0);

        // The portal appears and the line particles start at the same value, 530, and the
        // particles stop at 542.
        _stateEventManager.Add(new AnimUtils.StateEventCallFunction(530, ShowPortal), false);
        _stateEventManager.Add(new AnimUtils.StateEventCallFunction(530, StartExplosionLineParticles), false);
        _stateEventManager.Add(new AnimUtils.StateEventCallFunction(542, StopExplosionLineParticles), false);

        // The first shake fires now; the open and line shakes are queued for 120 and 390.
        CameraShakeManager.Shake(cameraShake_Activate);
        _stateEventManager.Add(new AnimUtils.StateEventShake(120, cameraShake_ActivateOpen), false);
        _stateEventManager.Add(new AnimUtils.StateEventShake(390, cameraShake_ActivateLine), false);

        if (rumble != null)
        {
            RumbleManager.Rumble(rumble, gameObject, false);
        }

        // Starts the timed collider slide in FixedUpdate.
        moveColliders = true;

        Audio.Play(audOpening, this);

        UniverseEvent.Trigger(evtOpening, this, nameof(evtOpening));
    }

    private void ShowPortal()
    {
        for (int a = 0; a < _blackLineMirrorRenderers.Length; a++)
        {
            _blackLineMirrorRenderers[a].enabled = true;
        }

        CameraShakeManager.Shake(cameraShake_ShowPortal);
    }
    private void HidePortal()
    {
        for (int a = 0; a < _blackLineMirrorRenderers.Length; a++)
        {
            _blackLineMirrorRenderers[a].enabled = false;
        }

        CameraShakeManager.Shake(cameraShake_Close);
    }
    private void StartExplosionLineParticles()
    {
        for (int a = 0; a < lineExplodeParticles.Length; a++)
        {
            lineExplodeParticles[a].Play();
        }
    }
    private void StopExplosionLineParticles()
    {
        for (int a = 0; a < lineExplodeParticles.Length; a++)
        {
            lineExplodeParticles[a].Stop();
        }
    }

    private void StartCloseParticles()
    {
        closeParticles.Play(true);
    }
    private void StopCloseParticles()
    {
        closeParticles.Stop(true);
    }

    public void PlayClose()
    {
        // FinishedOpening disabled this component and the main and shell animators, so all of them
        // must be re-enabled for the close to run. The explosion animator gets no Close clip.
        enabled = true;

        Audio.Play(audClosing, this);

        if (rumbleClose != null)
        {
            RumbleManager.Rumble(rumbleClose, gameObject, false);
        }

        _mainAnimator.enabled = true;
        _shellLeftAnimator.enabled = true;
        _shellRightAnimator.enabled = true;

        _mainAnimator.Play("Close", 0, 0);
        _blackLineLeftAnimator.Play("Close", 0, 0);
        _blackLineRightAnimator.Play("Close", 0, 0);
        _shellLeftAnimator.Play("Close", 0, 0);
        _shellRightAnimator.Play("Close", 0, 0);

        // The portal hides and the close particles start together at 40, and the particles stop at
        // 60.
        _stateEventManager.Add(new AnimUtils.StateEventCallFunction(40, HidePortal), false);
        _stateEventManager.Add(new AnimUtils.StateEventCallFunction(40, StartCloseParticles), false);
        _stateEventManager.Add(new AnimUtils.StateEventCallFunction(60, StopCloseParticles), false);

        // Frame colliders are removed as soon as closing starts, not when it finishes.
        frameColliderLeft.gameObject.SetActive(false);
        frameColliderRight.gameObject.SetActive(false);
    }

    private bool moveColliders;
    private float moveCollidersTimer;

    private void FixedUpdate()
    {
        if (moveColliders)
        {
            // In FixedUpdate, Time.deltaTime returns the fixed step, so the timer counts physics
            // time since PlayOpen. InverseLerp clamps to 0..1: the colliders hold their start
            // positions until 8.7, then slide over half a second, and at 8.95 they are halfway.
            moveCollidersTimer += Time.deltaTime;
            float lerp = Mathf.InverseLerp(8.7f, 9.2f, moveCollidersTimer);

            frameColliderLeft.localPosition = Vector3.Lerp(frameColliderLeftStart, frameColliderLeftTarget, lerp);
            frameColliderRight.localPosition = Vector3.Lerp(frameColliderRightStart, frameColliderRightTarget, lerp);

            // The spot light switches on at 8.85, partway through the slide.
            if (moveCollidersTimer > 8.7f + 0.15f)
            {
                if (bridgeSpotLight)
                {
                    if (bridgeSpotLight.activeSelf == false)
                    {
                        bridgeSpotLight.SetActive(true);
                    }
                }
            }

            // Stops once the colliders reach their targets.
            if (lerp >= 1)
            {
                moveColliders = false;
            }
        }
    }

    void Update()
    {
        // Queued events don't advance while the component is disabled, since Update isn't called
        // then.
        _stateEventManager.Update(Time.deltaTime);
    }

    void LateUpdate()
    {
        // Only layer 0 of the main animator decides when a sequence is done. FinishedOpening
        // disables this component, so it runs once per open.
        AnimatorStateInfo asi = _mainAnimator.GetCurrentAnimatorStateInfo(0);
        if (asi.IsName("Open") && asi.normalizedTime >= 1.0f)
        {
            FinishedOpening(false);
        }
        else if (asi.IsName("Close"))
        {
            // The spot light turns off once 20% of the close clip has played.
            if (asi.normalizedTime >= 0.2f)
            {
                if (bridgeSpotLight && bridgeSpotLight.activeSelf)
                {
                    bridgeSpotLight.SetActive(false);
                }
            }

            if (asi.normalizedTime >= 1.0f)
            {
                FinishedClosing(false);
            }
        }
    }

    /// <summary>
    /// With fromLoad, each clip jumps to its last frame, and Update(0) applies that pose at once,
    /// before the animators are disabled and stop evaluating; the black lines go to OpenIdle, and
    /// the portal and spot light show. Either way the colliders snap to their targets,
    /// OnFinishedOpening is raised, and the component disables itself.
    /// </summary>
    public void FinishedOpening(bool fromLoad)
    {
        if (fromLoad)
        {
            _mainAnimator.Play("Open", 0, 1.0f);
            _shellLeftAnimator.Play("Open", 0, 1.0f);
            _shellRightAnimator.Play("Open", 0, 1.0f);
            _blackLineLeftAnimator.Play("OpenIdle");
            _blackLineRightAnimator.Play("OpenIdle");

            _mainAnimator.Update(0);
            _shellLeftAnimator.Update(0);
            _shellRightAnimator.Update(0);

            for (int a = 0; a < _blackLineMirrorRenderers.Length; a++)
            {
                _blackLineMirrorRenderers[a].enabled = true;
            }
            if (bridgeSpotLight)
            {
                bridgeSpotLight.SetActive(true);
            }
        }

        _mainAnimator.enabled = false;
        _shellLeftAnimator.enabled = false;
        _shellRightAnimator.enabled = false;
        _explosionAnimator.enabled = false;

        frameColliderLeft.localPosition = frameColliderLeftTarget;
        frameColliderRight.localPosition = frameColliderRightTarget;

        OnFinishedOpening?.Invoke();

        enabled = false;
    }
    /// <summary>
    /// Mirrors FinishedOpening for the closed state but raises no callback. It also deactivates the
    /// black-line objects, the frame colliders and the bridge renderer.
    /// </summary>
    public void FinishedClosing(bool fromLoad)
    {
        if (fromLoad)
        {
            _mainAnimator.Play("Close", 0, 1.0f);
            _shellLeftAnimator.Play("Close", 0, 1.0f);
            _shellRightAnimator.Play("Close", 0, 1.0f);

            _mainAnimator.Update(0);
            _shellLeftAnimator.Update(0);
            _shellRightAnimator.Update(0);

            if (bridgeSpotLight)
            {
                bridgeSpotLight.SetActive(false);
            }
        }

        _mainAnimator.enabled = false;
        _shellLeftAnimator.enabled = false;
        _shellRightAnimator.enabled = false;
        _explosionAnimator.enabled = false;

        _blackLineLeftAnimator.gameObject.SetActive(false);
        _blackLineRightAnimator.gameObject.SetActive(false);

        frameColliderLeft.gameObject.SetActive(false);
        frameColliderRight.gameObject.SetActive(false);

        bridgeRenderer.gameObject.SetActive(false);

        enabled = false;
    }
}
