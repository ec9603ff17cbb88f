/*
 * Raises and lowers an object by scaling its height between full size and 1% while shifting its
 * position by translateDownVector. The trigger handlers (pressure plate, interactive plate, orb
 * switch, bullet switch) only choose a direction, set isMoving and start animator cross-fades.
 * Update then moves moveFrac each frame, derives scale and position from it, and swaps the
 * collider sets, door collider and nav mesh obstacle at a 0.9 threshold. The light fade,
 * particles, delayed camera shake and dynamic audio read the same moveFrac, moveUp and animator
 * state. Start records startPos and subscribes the handlers, and OnDestroy removes them.
 */
using UnityEngine;
using Gameplay;
using UnityEngine.Serialization;

public class SlopeScaler : MonoBehaviour
{
    /// <summary>
    /// Cached shader property id, used to tint the shared light material and read its starting
    /// emission.
    /// </summary>
    private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");

    [SerializeField]
    public PressurePlateInteractive pressurePlateInteractve;

    [SerializeField]
    public PressurePlate pressurePlate;

    [SerializeField]
    public bool startUp;

    [SerializeField]
    public OrbSwitch orbSwitch;

    [SerializeField]
    public Collider doorCollider;

    [SerializeField]
    public Collider extra_doorCollider;

    [SerializeField]
    public BulletSwitch bulletSwitch;

    [SerializeField]
    public UnityEngine.AI.NavMeshObstacle navMeshObstacle;

    /// <summary>
    /// Offset added to startPos in proportion to how flat the object is: none at full height, the
    /// whole vector when fully down.
    /// </summary>
    [SerializeField]
    public Vector3 translateDownVector;

    /// <summary>
    /// collidersWhenUp are enabled while moveFrac is above 0.9, and collidersWhenDown are enabled
    /// otherwise.
    /// </summary>
    [FormerlySerializedAs("wallsToToggle")]
    [SerializeField]
    public Collider[] collidersWhenUp;

    public Collider[] collidersWhenDown;

    /// <summary>
    /// moveFrac changes by speedScale per second, so 1.0 takes one second for a full trip and 0.5
    /// takes two.
    /// </summary>
    public float speedScale = 1.0f;

    [HelpBox("Only triggered by PressurePlateInteractive.", HelpBoxMessageType.Info)]
    [Header("CAMERA SHAKE")]
    [Space]
    [SerializeField]
    private CameraShake.CameraShakeSettingsBase cameraShake;

    [SerializeField]
    private CameraShake.CameraShakeSettingsBase cameraShakeDelayed;

    [SerializeField]
    private float cameraShakeDelay;

    /// <summary>
    /// True means no delayed shake is pending. OnPlateDown sets it false when a delay is
    /// configured, and Update fires the shake once Activate has run that long.
    /// </summary>
    private bool _didShakeDelayed = true;

    /// <summary>
    /// Set in Start to (1, 0.01, 1): fully down squashes Y to 1% and keeps X and Z.
    /// </summary>
    private Vector3 downScaleVector;
    private Vector3 startPos;
    public  Animator animator;

    // Visuals
    [Header("VISUALS")]
    [Space]
    [SerializeField]
    private Color lightOnColor = new Color(0.4033464f, 0.8301887f, 0.4613969f);

    [SerializeField]
    private Renderer[] lights;

    // Particles
    [Header("PARTICLES")]
    [Space]
    [SerializeField]
    private ParticleSystem particlesOnOpen;

    [SerializeField]
    private float          particlesOnOpenDelay;

    [Space]
    [SerializeField]
    private ParticleSystem particlesOnClose;

    [SerializeField]
    private float          particlesOnCloseDelay;

    // Audio
    [Header("Audio Oneshot")]
    public AudioSourceController startAud;

    [Header("Audio Dynamic")]
    [Space]
    public bool isDynamic;

    /// <summary>
    /// How far moveFrac must travel from its starting end before a stop sound is allowed.
    /// HandleDynamicImpacts turns this into currentImpactThreshold.
    /// </summary>
    [Range(0.0f, 0.5f)]
    public float audioImpactReplayThreshold;

    /// <summary>
    /// A stop sound plays once moveFrac is this close to the destination end; for example, 0.1
    /// plays it at 0.9 when moving up.
    /// </summary>
    [Range(0.0f, 0.5f)]
    public float audioImpactThreshold;

    /// <summary>
    /// Set only by HandleDynamicImpacts, so stop sounds never play unless isDynamic is on.
    /// hasImpactSoundPlayed limits them to one per trip, and OnImpactAudio clears it on arrival.
    /// </summary>
    private bool allowDynamicAudioImpacts;
    private float currentImpactThreshold = 0.0f;
    private bool hasImpactSoundPlayed;

    public AudioSourceController audStartObstructed;
    public AudioSourceController audStartWalkable;
    public AudioSourceController audStopObstructed;
    public AudioSourceController audStopWalkable;
    public AudioSourceController audLoop;
    public AudioSourceController audDirectionChange;

    // Rumble
    [Space]
    public RumbleSettings rumbleMoving;
    public GameObject     rumbleTarget;

    private bool _hasStartAudPlayed;

    private Color     _lightInitialColor;
    private Material  _lightMaterialInstance;

    private bool previouslyMoveUp;
    private bool moveUp = true;
    /// <summary>
    /// 0 means fully down and 1 means fully up. moveUp is the direction Update moves it.
    /// </summary>
    public float moveFrac = 1.0f;

    private bool isMoving;
    /// <summary>
    /// Compared with isMoving in HandleDynamicImpacts to find the first frame of a trip.
    /// </summary>
    private bool previouslyMoving;

    private void Start()
    {
        downScaleVector = new Vector3(1.0f, 0.01f, 1.0f);
        startPos = transform.position;

        // Keeps the animator state when the object is disabled instead of returning it to the
        // default state.
        if (animator)
            animator.keepAnimatorStateOnDisable = true;

        // The door collider starts enabled either way. Update turns it off once height passes 0.9
        // while moving, and LoadCompleted turns it off directly.
        doorCollider.enabled = true;

        if (extra_doorCollider != null)
            extra_doorCollider.enabled = true;

        // Objects that do not start up begin fully down: moveFrac 0, flattened, obstacle on, and
        // the down colliders active in place of the up colliders.
        if (!startUp)
        {
            moveFrac = 0.0f;
            moveUp = false;

            transform.localScale = downScaleVector;

            if (navMeshObstacle)
                navMeshObstacle.enabled = true;

            for (int i = 0; i < collidersWhenUp.Length; i++)
            {
                collidersWhenUp[i].enabled = false;
            }

            for (int i = 0; i < collidersWhenDown.Length; i++)
            {
                collidersWhenDown[i].enabled = true;
            }
        }

        if (pressurePlate)
        {
            pressurePlate.plateDown += OnMove;
            pressurePlate.plateUp += OnMoveBack;
        }

        if (pressurePlateInteractve)
            pressurePlateInteractve.plateDown += OnPlateDown;

        if (orbSwitch)
        {
            orbSwitch.orbAttached += OnMove;
            orbSwitch.orbDetached += OnMoveBack;
        }

        if (bulletSwitch)
            bulletSwitch.switchActivated += OnSwitchHit;

        // Copies the first light's material once and gives that copy to every light. One SetColor
        // then tints them all without changing the asset, and the copy's emission becomes the
        // fade's starting color.
        if (lights.Length > 0)
        {
            _lightMaterialInstance = new Material(lights[0].sharedMaterial);
            _lightInitialColor = _lightMaterialInstance.GetColor(EmissionColor);
            foreach (Renderer r in lights)
            {
                r.sharedMaterial = _lightMaterialInstance;
            }
        }
    }

    private void OnDestroy()
    {
        if (pressurePlate)
        {
            pressurePlate.plateDown -= OnMove;
            pressurePlate.plateUp -= OnMoveBack;
        }

        if (pressurePlateInteractve)
            pressurePlateInteractve.plateDown -= OnPlateDown;

        if (orbSwitch)
        {
            orbSwitch.orbAttached -= OnMove;
            orbSwitch.orbDetached -= OnMoveBack;
        }

        if (bulletSwitch)
            bulletSwitch.switchActivated -= OnSwitchHit;

        if (_lightMaterialInstance != null)
            Destroy(_lightMaterialInstance);
    }

    /// <summary>
    /// Snaps straight to the fully raised state. Activate is played at normalized time 1, its end,
    /// and the up colliders, door, obstacle, scale and light color are all set to match. isMoving
    /// is left unchanged, and marking the delayed shake as done keeps a pending one from firing
    /// later.
    /// </summary>
    public void LoadCompleted()
    {
        moveUp = true;
        if (animator != null)
            animator.Play(Anims.Activate, 0, 1.0f);

        for (int i = 0, l = collidersWhenUp.Length; i < l; i++)
        {
            collidersWhenUp[i].enabled = true;
        }

        for (int i = 0, len = collidersWhenDown.Length; i < len; i++)
        {
            collidersWhenDown[i].enabled = false;
        }

        doorCollider.enabled = false;

        if (extra_doorCollider != null)
            extra_doorCollider.enabled = false;

        if (navMeshObstacle)
            navMeshObstacle.enabled = false;

        moveFrac = 1.0f;
        transform.localScale = Vector3.one;

        _didShakeDelayed = true;

        if (_lightMaterialInstance != null)
            _lightMaterialInstance.SetColor(EmissionColor, lightOnColor);
    }

    /// <summary>
    /// Each hit flips the direction. Only Update's movement follows; no animator, rumble, audio or
    /// light change happens here.
    /// </summary>
    private void OnSwitchHit()
    {
        moveUp = !moveUp;
        isMoving = true;
    }

    private void OnPlateDown()
    {
        if (cameraShake != null)
            CameraShake.CameraShakeManager.Shake(cameraShake);

        // With no delay the delayed shake plays at once. With a delay it is left pending for
        // Update, and with no delayed settings nothing is pending.
        if (cameraShakeDelay <= 0.0f && cameraShakeDelayed != null)
        {
            CameraShake.CameraShakeManager.Shake(cameraShakeDelayed);
            _didShakeDelayed = true;
        }
        else if (cameraShakeDelayed != null)
        {
            _didShakeDelayed = false;
        }
        else
        {
            _didShakeDelayed = true;
        }

        OnMove();
    }

    /// <summary>
    /// 0 shows the initial emission and 1 shows lightOnColor. _fadeLights stays true while Update
    /// moves between them.
    /// </summary>
    private float _lightFrac = 0f;
    private bool _fadeLights;

    public void OnMove()
    {
        // Moves toward the opposite of the starting state: startUp objects go down and others go
        // up.
        if (startUp)
            moveUp = false;
        else
            moveUp = true;

        isMoving = true;

        if (animator != null)
        {
            var stateInfo = animator.GetCurrentAnimatorStateInfo(0);
            var nextInfo = animator.GetNextAnimatorStateInfo(0);

            bool IsAnim(int hash) =>
                stateInfo.shortNameHash == hash ||
                nextInfo.shortNameHash == hash;

            // While a transition is in progress, the next state's hash is nonzero and its timing
            // is used; otherwise the current state's timing is used.
            var anyInfo = nextInfo.shortNameHash == 0 ? stateInfo : nextInfo;

            // Reverses a running Deactivate by cross-fading into DeactivateReverse, starting at
            // the remaining time minus the 0.2 s fade. For example, a 2 s clip at normalizedTime
            // 0.25 starts at 0.75 × 2 − 0.2 = 1.3 s.
            if (animator.HasState(0, Anims.DeactivateReverse) && IsAnim(Anims.Deactivate))
            {
                animator.CrossFadeInFixedTime(Anims.DeactivateReverse, 0.2f, 0,
                    (1.0f - anyInfo.normalizedTime) * anyInfo.length - 0.2f);

                if (rumbleMoving != null && rumbleTarget != null)
                {
                    RumbleManager.StopRumble(rumbleMoving, rumbleTarget);
                }
            }
            else if (animator.HasState(0, Anims.ActivateReverse) && IsAnim(Anims.ActivateReverse))
            {
                animator.CrossFadeInFixedTime(Anims.Activate, 0.2f, 0,
                    (1.0f - anyInfo.normalizedTime) * anyInfo.length - 0.2f);

                if (rumbleMoving != null && rumbleTarget != null)
                {
                    RumbleManager.StopRumble(rumbleMoving, rumbleTarget);
                }
            }
            else if (IsAnim(Anims.Deactivate))
            {
                animator.CrossFadeInFixedTime(Anims.Activate, 0.3f, 0,
                    (1.0f - anyInfo.normalizedTime) * anyInfo.length);

                if (rumbleMoving != null && rumbleTarget != null)
                {
                    RumbleManager.StopRumble(rumbleMoving, rumbleTarget);
                }
            }
            else
            {
                // Only a fresh start from idle restarts Activate and begins the rumble. The
                // reversing branches above stop it instead.
                animator.Play(Anims.Activate);

                if (rumbleMoving != null && rumbleTarget != null)
                {
                    RumbleManager.Rumble(rumbleMoving, rumbleTarget, false);
                }
            }
        }

        // _hasStartAudPlayed is never cleared, so the start sound plays once per component
        // lifetime.
        if (!_hasStartAudPlayed)
        {
            Audio.Play(startAud, this);
            _hasStartAudPlayed = true;
        }

        if (_lightMaterialInstance != null)
            _fadeLights = true;
    }

    public void OnMoveBack()
    {
        // True only on the frame where time first reaches target. For example, with target 0.5 and
        // deltaTime 0.02, a time of 0.51 passes (0.49 < 0.5), but 0.53 on the next frame does not.
        bool PassedTime(float time, float target) =>
            time >= target && time - Time.deltaTime < target;

        // Mirror of OnMove: startUp objects return up and others go down. No rumble is started or
        // stopped here.
        if (startUp)
            moveUp = true;
        else
            moveUp = false;

        isMoving = true;

        if (animator != null)
        {
            var stateInfo = animator.GetCurrentAnimatorStateInfo(0);
            var nextInfo = animator.GetNextAnimatorStateInfo(0);

            bool IsAnim(int hash) =>
                stateInfo.shortNameHash == hash ||
                nextInfo.shortNameHash == hash;

            var anyInfo = nextInfo.shortNameHash == 0 ? stateInfo : nextInfo;

            if (animator.HasState(0, Anims.ActivateReverse) && IsAnim(Anims.Activate))
            {
                animator.CrossFadeInFixedTime(Anims.ActivateReverse, 0.2f, 0,
                    (1.0f - anyInfo.normalizedTime) * anyInfo.length - 0.2f);
            }
            else if (animator.HasState(0, Anims.DeactivateReverse) && IsAnim(Anims.DeactivateReverse))
            {
                animator.CrossFadeInFixedTime(Anims.Deactivate, 0.2f, 0,
                    (1.0f - anyInfo.normalizedTime) * anyInfo.length - 0.2f);
            }
            else if (IsAnim(Anims.Activate))
            {
                animator.CrossFadeInFixedTime(Anims.Deactivate, 0.3f, 0,
                    (1.0f - anyInfo.normalizedTime) * anyInfo.length);
            }
            else
            {
                animator.Play(Anims.Deactivate);
            }

            // Uses the timing sampled before the cross-fade on this event frame. Update performs
            // the same check on every following frame.
            if (PassedTime(anyInfo.normalizedTime * anyInfo.length, particlesOnCloseDelay) &&
                particlesOnClose != null)
            {
                particlesOnClose.Play(true);
            }
        }

        if (_lightMaterialInstance != null)
            _fadeLights = true;
    }

    private void Update()
    {
        bool PassedTime(float time, float target) =>
            time >= target && time - Time.deltaTime < target;

        if (_fadeLights)
        {
            // The lights head to the on color only for a non-startUp object moving up; otherwise
            // they head back to the initial color. At 10 per second a full fade takes 0.1 s.
            if (moveUp && !startUp)
                _lightFrac = Mathf.MoveTowards(_lightFrac, 1.0f, Time.deltaTime * 10.0f);
            else
                _lightFrac = Mathf.MoveTowards(_lightFrac, 0.0f, Time.deltaTime * 10.0f);

            if (_lightFrac <= 0.0f ||
                _lightFrac >= 1.0f)
            {
                _fadeLights = false;
            }

            if (_lightMaterialInstance != null)
                _lightMaterialInstance.SetColor(EmissionColor,
                    Color.Lerp(_lightInitialColor, lightOnColor, _lightFrac));
        }

        if (isDynamic)
            HandleDynamicImpacts();

        // Elapsed seconds are normalizedTime × length; for example, 0.3 of a 2 s clip is 0.6 s.
        // Opening states play the open particles at their delay, and closing states play the close
        // particles at theirs.
        if (animator != null)
        {
            var info = animator.GetCurrentAnimatorStateInfo(0);
            if (info.shortNameHash != Anims.LockedIdle &&
                info.shortNameHash != Anims.UnlockedIdle)
            {
                if (info.shortNameHash == Anims.Activate ||
                    info.shortNameHash == Anims.DeactivateReverse)
                {
                    if (PassedTime(info.normalizedTime * info.length, particlesOnOpenDelay) &&
                        particlesOnOpen != null)
                    {
                        particlesOnOpen.Play(true);
                    }
                }

                if (info.shortNameHash == Anims.Deactivate ||
                    info.shortNameHash == Anims.ActivateReverse)
                {
                    if (PassedTime(info.normalizedTime * info.length, particlesOnCloseDelay) &&
                        particlesOnClose != null)
                    {
                        particlesOnClose.Play(true);
                    }
                }
            }
        }

        if (isMoving)
        {
            if (moveUp)
            {
                moveFrac = Mathf.MoveTowards(moveFrac, 1.0f, Time.deltaTime * speedScale);
                // Moving up, the walkable stop sound plays once, near the top.
                if (moveFrac >= 1.0f - audioImpactThreshold &&
                    !hasImpactSoundPlayed &&
                    allowDynamicAudioImpacts == true) // if moving up
                {
                    Audio.Play(audStopWalkable, this);
                    hasImpactSoundPlayed = true;
                }

                // On arrival movement stops, and OnImpactAudio stops the loop and re-arms the stop
                // sound.
                if (moveFrac >= 1.0f)
                {
                    isMoving = false;
                    OnImpactAudio();
                }
            }
            else
            {
                moveFrac = Mathf.MoveTowards(moveFrac, 0.0f, Time.deltaTime * speedScale);

                // Moving down, the obstructed stop sound plays once, near the bottom.
                if (moveFrac <= audioImpactThreshold &&
                    hasImpactSoundPlayed == false &&
                    allowDynamicAudioImpacts == true) // if moving down
                {
                    Audio.Play(audStopObstructed, this);
                    hasImpactSoundPlayed = true;
                }

                if (moveFrac <= 0.0f)
                {
                    isMoving = false;
                    OnImpactAudio();
                }
            }

            // previouslyMoveUp is only updated while moving, so a flip is detected against the
            // direction of the last moving frame.
            if (isDynamic && moveUp != previouslyMoveUp)
            {
                Audio.Play(audDirectionChange, this);
            }

            // Height follows moveFrac linearly; for example, moveFrac 0.5 gives y = 0.01 + 0.5 ×
            // 0.99 = 0.505.
            transform.localScale = Vector3.Lerp(downScaleVector, Vector3.one, moveFrac);

            // A set is toggled only when its first collider is in the wrong state, so each
            // crossing touches the set once. This relies on each set being switched as a whole.
            if (moveFrac > 0.9f)
            {
                if (collidersWhenUp.Length > 0)
                {
                    if (!collidersWhenUp[0].enabled)
                    {
                        foreach (Collider coll in collidersWhenUp)
                        {
                            coll.enabled = true;
                        }
                    }
                }

                if (collidersWhenDown.Length > 0)
                {
                    if (collidersWhenDown[0].enabled)
                    {
                        foreach (Collider coll in collidersWhenDown)
                        {
                            coll.enabled = false;
                        }
                    }
                }
            }
            else
            {
                if (collidersWhenUp.Length > 0)
                {
                    if (collidersWhenUp[0].enabled)
                    {
                        foreach (Collider coll in collidersWhenUp)
                        {
                            coll.enabled = false;
                        }
                    }
                }

                if (collidersWhenDown.Length > 0)
                {
                    if (!collidersWhenDown[0].enabled)
                    {
                        foreach (Collider coll in collidersWhenDown)
                        {
                            coll.enabled = true;
                        }
                    }
                }
            }

            // InverseLerp(1, 0.01, y) is 0 at full height and 1 when flat; y = 0.505 gives 0.5, so
            // the object sits half of translateDownVector below startPos. This must follow the
            // scale assignment above.
            transform.position =
                startPos + translateDownVector *
                Mathf.InverseLerp(1, downScaleVector.y, transform.localScale.y);

            // Goes by scale rather than moveFrac. A scale of 0.9 is reached at moveFrac ≈ 0.899,
            // just before the collider sets swap at 0.9. At exactly 0.9 neither test changes
            // anything.
            if (doorCollider.enabled && transform.localScale.y > 0.9f)
            {
                doorCollider.enabled = false;

                if (extra_doorCollider != null)
                    extra_doorCollider.enabled = false;

                if (navMeshObstacle)
                    navMeshObstacle.enabled = false;
            }

            if (!doorCollider.enabled && transform.localScale.y < 0.9f)
            {
                doorCollider.enabled = true;

                if (extra_doorCollider != null)
                    extra_doorCollider.enabled = true;

                if (navMeshObstacle)
                    navMeshObstacle.enabled = true;
            }

            if (animator != null)
            {
                var currentAnimInfo = animator.GetCurrentAnimatorStateInfo(0);
                // Fires the pending shake on the first frame Activate has run cameraShakeDelay
                // seconds. This check only runs while isMoving is true.
                if (!_didShakeDelayed &&
                    currentAnimInfo.shortNameHash == Anims.Activate &&
                    cameraShakeDelay <= currentAnimInfo.normalizedTime * currentAnimInfo.length)
                {
                    if (cameraShakeDelayed != null)
                        CameraShake.CameraShakeManager.Shake(cameraShakeDelayed);

                    _didShakeDelayed = true;
                }
            }

            // Stored for the next frame's start-of-trip and direction-change checks.
            previouslyMoving = isMoving;
            previouslyMoveUp = moveUp;
        }
    }

    /// <summary>
    /// On the first moving frame, the half moveFrac sits in picks the start sound and sets the
    /// point a stop sound is allowed from. For example, with a replay threshold of 0.2, a trip from
    /// the bottom allows impacts above 0.2, and a trip from the top allows them below 1 − 0.2 =
    /// 0.8. The loop sound is also started there.
    /// </summary>
    private void HandleDynamicImpacts()
    {
        if (isMoving == true && previouslyMoving == false)
        {
            allowDynamicAudioImpacts = false;
            if (moveFrac < 0.5f)
            {
                currentImpactThreshold = audioImpactReplayThreshold;
                Audio.Play(audStartObstructed, this);
            }
            else
            {
                currentImpactThreshold = (audioImpactReplayThreshold * (-1)) + 1;
                Audio.Play(audStartWalkable, this);
            }

            if (audLoop)
                Audio.Play(audLoop, this);
        }

        if (isMoving == true)
        {
            if (currentImpactThreshold < 0.5)
            {
                if (moveFrac > currentImpactThreshold)
                    allowDynamicAudioImpacts = true;
            }
            else
            {
                if (moveFrac < currentImpactThreshold)
                    allowDynamicAudioImpacts = true;
            }
        }
    }

    /// <summary>
    /// Runs on arrival: stops the loop and re-arms the one-per-trip stop sound. It does nothing
    /// unless isDynamic is on.
    /// </summary>
    private void OnImpactAudio()
    {
        if (!isDynamic)
        {
            return;
        }

        if (audLoop && audLoop.isPlaying())
        {
            Audio.Stop(audLoop, this);
        }

        hasImpactSoundPlayed = false;
    }

    /// <summary>
    /// Hashes are computed once and compared with shortNameHash on layer 0, so they must match the
    /// state names in the controller.
    /// </summary>
    private static class Anims
    {
        public static readonly int Activate = Animator.StringToHash("Activate");
        public static readonly int ActivateReverse = Animator.StringToHash("ActivateReverse");
        public static readonly int Deactivate = Animator.StringToHash("Deactivate");
        public static readonly int DeactivateReverse = Animator.StringToHash("DeactivateReverse");
        public static readonly int LockedIdle = Animator.StringToHash("LockedIdle");
        public static readonly int UnlockedIdle = Animator.StringToHash("UnlockedIdle");
    }
}
