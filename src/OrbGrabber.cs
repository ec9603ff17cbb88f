using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Serialization;

/// <summary>
/// Grabs an orb from the player or the teleport egg and holds it until a drop AI calls StartDrop.
/// It then cools down back to idle. States run IDLE -&gt; ORB_GRABBED -&gt; COOLDOWN -&gt; IDLE.
/// </summary>
public class OrbGrabber : MonoBehaviour
{
    public OrbContainer orbContainer;
    public CollisionEvents trigger;
    public Light spotLight;

    public Renderer volumeLightRenderer;
    public GuidReference teleportOrbRef;

    public AnimationCurve grabCurve;
    public OrbEgg orbEgg;
    public Collider orbEggGrabTrigger;

    [Header("Animation")]
    public Animator animator;
    public AnimationCurve rotateWeightCurve;

    public Transform animatedOrbParent;

    public bool useCantGrabAfterGrabTimeOut;
    public Transform stackTransform;

    public bool useJJTestIdle;

    public RumbleSettings rumbleGrabOrb;

    [Header("FX")]
    [FormerlySerializedAs("releaseParticles")] public ParticleSystem dropParticles;
    
    [Header("Audio")]
    public AudioSourceController audGrabOrb;
    public AudioSourceController audReleasehOrb;
    public AudioSourceController audOrbStolen;

    public AudioSourceController audDynamicMove;
    public AudioSourceController audOrbLand;
    public float orbLandTimeLimit = 0.8f;
    private float orbDroppedTime;

    private AudioParameter paramMoveSpeed;
    private AudioParameter paramOrbGrabbed;
    private Vector3 _posLastFrame;

    public float grabAnimTime = 2;
    public float coolDownTime = 2;

    private bool _playerInsideTrigger;

    private bool _orbEggInside;

    private float _orbColliderDisabledTimer;
    private float _timeAsInteractable;

    private float _stateTimer;

    public float cantGrabAfterGrabTimeOut = 3;
    /// <summary>
    /// Starts large so the after-grab timeout does not block the first grab.
    /// </summary>
    private float timeSinceGrabbed = 1000;

    private Vector3 _orbGrabStartPOs;
    private Vector3 _grabTargetDir;
    private bool _isDropper;
    private Orb _orbGrabbed;
    private Orb _orbWithColliderDisabled;
    private Orb _teleportOrb;
    private OrbContainer _dropTargetOrbContainer;
    private AudioGlobalEvents audGlobalevents;
    private int teleportEggEventIndex;

    private Material _volumeLightMaterial;
    private Color _volumeLightColor;
    /// <summary>
    /// Grey tint shown on the volume light while an orb is held or cooling down; the original
    /// material color returns as cooldown ends.
    /// </summary>
    private readonly Color _volumeLightWhiteColor = new Color(0.4f, 0.4f, 0.4f, 1.0f);
    private static readonly int ColorProp = Shader.PropertyToID("_Color");

    private enum GrabType
    {
        PLAYER,
        TELEPORT_EGG,
        ORBBOT,
    }

    private enum State
    {
        IDLE,
        ORB_GRABBED,
        COOLDOWN,
    }

    private State _state;
    private int _animID_GrabDistance = Animator.StringToHash("GrabDistance");


    void Awake()
    {
        this.SleepUntilScenesLoaded();
    }

    void Start()
    {
        if(useJJTestIdle)
        {
            animator.Play("JJTestIdle");
        }

        trigger.OnTriggerEnterEvent += Trigger_OnTriggerEnterEvent;
        trigger.OnTriggerExitEvent += Trigger_OnTriggerExitEvent;

        // The teleport egg's orb is resolved once here; GrabOrb always takes this orb, whatever
        // the grab type.
        _teleportOrb = teleportOrbRef.gameObject.GetComponentNoAlloc<Orb>();

        // this var is used to control how fast the grab animations fly into place, they should have
        // been visible entering/exiting the frame, because of this reason it shouldn't really matter how
        // far the orb is placed in the grabber, but it does break a bit if this gets too small, so 7 should be a nice safe value
        animator.SetFloat( _animID_GrabDistance, 7);

        if (AudioGlobals.instance != null)
        {
            audGlobalevents = AudioGlobals.instance.gameObject.GetComponent<AudioGlobalEvents>();
            teleportEggEventIndex = audGlobalevents.GetIndexFromType(AudioGlobalEvents.GlobalEventType.teleportOrbPickup);
        }

        paramMoveSpeed = new AudioParameter(audDynamicMove, "speed", this);
        paramOrbGrabbed = new AudioParameter(audDynamicMove, "OrbGrabbed", this);
        Audio.Play(audDynamicMove, this);
        if (volumeLightRenderer != null)
        {
            // The material is copied so tinting this grabber's volume light does not tint every
            // renderer sharing the asset. OnDestroy frees the copy.
            _volumeLightMaterial = new Material(volumeLightRenderer.sharedMaterial);
            volumeLightRenderer.sharedMaterial = _volumeLightMaterial;
            _volumeLightColor = _volumeLightMaterial.GetColor(ColorProp);
        }
    }

    void OnDestroy()
    {
        if (_volumeLightMaterial != null)
            Destroy(_volumeLightMaterial);
    }
    
    /// <summary>
    /// Called by the drop AI once it reaches the target container. Setting _isDropper before
    /// SetState makes COOLDOWN play "DropOrb" rather than the stolen "LoseOrb".
    /// </summary>
    public void StartDrop(OrbContainer targetOrbContainer)
    {
        _isDropper = true;

        // set the real distance for the first time, we don't want it to fly like crazy at start
        // for the first frames.
        float distance = (targetOrbContainer.orbAttachPos.position - animator.transform.position).magnitude;
        animator.SetFloat( _animID_GrabDistance, distance );
        
        Audio.Play(audReleasehOrb, this);
        // OrbLanded compares against this time, so only a landing within orbLandTimeLimit of the
        // drop plays the land sound.
        orbDroppedTime = Time.time;
        targetOrbContainer.SetOrbGrabber( this );
        paramOrbGrabbed.Set(0.0f);
        if (dropParticles != null)
        {
            dropParticles.Play(true);
        }
        SetState(State.COOLDOWN);
    }

    public void OrbLanded(OrbContainer container)
    {
        // seems like there's a case where an orb can bounce back and land in here again?
        if(Time.time - orbDroppedTime <= orbLandTimeLimit)
        {
            Audio.PlayAtTransform(audOrbLand, container.transform, this);
        }
    }

    private void Trigger_OnTriggerEnterEvent(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            _playerInsideTrigger = true;
        }
        
        if(coll == orbEggGrabTrigger)
        {
            _orbEggInside = true;
        }
    }

    private void Trigger_OnTriggerExitEvent(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            _playerInsideTrigger = false;
        }
        
        if(coll == orbEggGrabTrigger)
        {
            _orbEggInside = false;
        }
    }

    public bool IsOrbGrabbed()
    {
        return _state == State.ORB_GRABBED;
    }

    public Orb GetOrb()
    {
        return _orbGrabbed;
    }

    public float GetStateTime()
    {
        return _stateTimer;
    }

    private void DisableOrbCollider(Orb _orb)
    {
        _orbWithColliderDisabled = _orb;
        _orbWithColliderDisabled.TurnOffCollider(true);
        _orbColliderDisabledTimer = 0;
    }

    /// <summary>
    /// Takes the carried orb off the player and attaches it to this grabber's container. The orb's
    /// collider is then switched off for about half a second so it does not collide on the way in.
    /// </summary>
    private void GrabOrbFromPlayer()
    {
        _orbGrabbed = Globals.player.GetCarriedOrb();
        Globals.player.RemoveOrb();

        orbContainer.AttachOrb(_orbGrabbed);
        _orbGrabbed.SetTransformToFollow(null);

        _orbGrabStartPOs = _orbGrabbed.transform.position;
        spotLight.color = Color.grey;
        // Assumes volumeLightRenderer is assigned; without it Start leaves the material null and
        // this line throws.
        _volumeLightMaterial.SetColor(ColorProp, _volumeLightWhiteColor);
        RumbleManager.Rumble(rumbleGrabOrb, gameObject, false);
        Audio.Play(audGrabOrb, this);

        paramOrbGrabbed.Set(1.0f);
        
        SetState(State.ORB_GRABBED);

        DisableOrbCollider(_orbGrabbed);
    }

    /// <summary>
    /// Takes the teleport egg's orb. It is cleared out of any container or pipe system before and
    /// after the egg is emptied, because a holder may keep a stale reference.
    /// </summary>
    private void GrabOrb(GrabType grabFromType)
    {
        _orbGrabbed = this._teleportOrb;

        // It's possible for the thing that holds the orb currently to not set it to null, so do it explicitly
        Orb orb = _orbGrabbed;

        Globals.orbHologramAbility.Teleport();

        // this for cases where the game ends and the orb hasn't been pulled out of the container yet
        if (orb.GetCurrentOrbContainer())
        {
            orb.GetCurrentOrbContainer().SetOrbToNull();
        }

        // this is for when the teleport egg in the holograph room or maze got an orb out of a pipe
        if (orb.GetCurrentPipeSystem())
        {
            // This is the reason the orb doesn't keep deleting itself constantly
            orb.GetCurrentPipeSystem().OrbGrabbedFromPipeSystem();
            orb.SetCurrentPipeSystem(null);
        }

        // wait until after removing the orb so if it has an hologram replacement the orb will be disabled
        // if we do this backwards the game crashes because the hologram overrides the orb's position
        orbEgg.GrabEggViaOrbGRabber();

        // it's possible to hook up an orb in an orb container that isn't on the egg, and is disabled, in which case,
        // we need to remove it or everything will go wrong
        if (orb.GetCurrentOrbContainer())
        {
            orb.GetCurrentOrbContainer().SetOrbToNull();
        }
        
        _orbGrabbed.transform.position = orbEgg.orbContainer.orbAttachPos.position;

        orbContainer.AttachOrb(_orbGrabbed);
        _orbGrabbed.SetTransformToFollow(null);

        _orbGrabStartPOs = _orbGrabbed.transform.position;
        spotLight.color = Color.grey;
        _volumeLightMaterial.SetColor(ColorProp, _volumeLightWhiteColor);
        Audio.Play(audGrabOrb, this);
        
        paramOrbGrabbed.Set(1.0f);

        SetState(State.ORB_GRABBED);

        DisableOrbCollider(_orbGrabbed);

        // this is a specific case for when the teleport egg steals the orb from the player container
        if(Globals.player.GetCarriedOrb() == _teleportOrb)
        {
            Globals.player.RemoveOrb();
        }

        // Only this path resets the timer, so useCantGrabAfterGrabTimeOut only delays grabs after
        // a teleport-egg grab.
        timeSinceGrabbed = 0;

        if (grabFromType == GrabType.TELEPORT_EGG)
        {
            if (audGlobalevents != null)
            {
                audGlobalevents.PlayGlobalEvent(teleportEggEventIndex, transform);
            }
        }
    }

    /// <summary>
    /// Grabs need the egg active for more than 0.5 s, which avoids grabbing in the same moment the
    /// egg appears. When both the player and the egg are inside, only the nearer one on the XZ
    /// plane is taken.
    /// </summary>
    private void UpdateIdle()
    {
        if(useCantGrabAfterGrabTimeOut && timeSinceGrabbed < cantGrabAfterGrabTimeOut)
        {
            return;
        }

        if (_playerInsideTrigger && _orbEggInside && _timeAsInteractable > 0.5f)
        {
            Vector3 diffPlayer = Globals.player.transform.position - transform.position;
            diffPlayer.y = 0;
            Vector3 distOrb = orbEgg.transform.position - transform.position;
            distOrb.y = 0;

            // grab the orb from whoever is closest to the grabber
            if(diffPlayer.sqrMagnitude < distOrb.sqrMagnitude && Globals.player.GetCarriedOrb() != null)
            {
                GrabOrbFromPlayer();
            }
            else
            {
                GrabOrb(GrabType.TELEPORT_EGG);
            }
            return;
        }
        else if (_playerInsideTrigger && Globals.player.GetCarriedOrb() != null &&
                 Globals.player.IsOrbFullyCarried()) //HACK just check for null
        {
            GrabOrbFromPlayer();
        }
        // Also runs after a player grab in the same frame. If the egg qualifies, it takes the
        // egg's orb as well, overwriting _orbGrabbed.
        if (_orbEggInside && _timeAsInteractable > 0.5f)
        {
            GrabOrb(GrabType.TELEPORT_EGG);
        }
    }

    /// <summary>
    /// Resets the state timer on every change. _state is assigned last, so the state-entry code
    /// above still sees the previous state.
    /// </summary>
    private void SetState(State newState)
    {
        _stateTimer = 0;

        switch (newState)
        {
            case State.IDLE:
            {
                _isDropper = false;
            }
                break;
            case State.ORB_GRABBED:
            {
                _grabTargetDir = (_orbGrabbed.transform.position - animator.transform.position);
                animator.CrossFadeInFixedTime("Grab", 0.1f);
            }
                break;
            case State.COOLDOWN:
            {
                paramOrbGrabbed.Set(0.0f);

                if (_isDropper)
                {
                    animator.CrossFadeInFixedTime("DropOrb", 0.1f);
                }
                else
                {
                    animator.CrossFadeInFixedTime("LoseOrb", 0.1f);
                    Audio.Play(audOrbStolen, this);
                }
            }
                break;
        }

        _state = newState;
    }

    // Update is called once per frame
    void Update()
    {
        _stateTimer += Time.deltaTime;
        timeSinceGrabbed += Time.deltaTime;
        // Speed per frame, scaled by deltaTime and by 1000, drives the "speed" audio parameter.
        // For example, 0.1 units moved at 60 fps gives about 1.67.
        paramMoveSpeed.Set( Vector3.Distance(transform.position, _posLastFrame) * Time.deltaTime * 1000);
        _posLastFrame = transform.position;

        //reenable orb collider
        if (_orbWithColliderDisabled)
        {
            _orbColliderDisabledTimer += Time.deltaTime;
            // The collider stays off for just over 0.5 s after a grab.
            if (_orbColliderDisabledTimer > 0.5f) //HACK
            {
                _orbWithColliderDisabled.TurnOnCollider();
                _orbWithColliderDisabled = null;
            }
        }

        //Add time as interactable
        if (orbEgg)
        {
            if (orbEgg.IsActive())
            {
                _timeAsInteractable += Time.deltaTime;
            }
            else
            {
                _timeAsInteractable = 0;
            }
        }

        switch (_state)
        {
            case State.IDLE:
                UpdateIdle();
                break;
            case State.ORB_GRABBED:
                break;
            case State.COOLDOWN:
            {
                // The light stays grey until the last second of cooldown, then blends to red. With
                // coolDownTime 2, the fraction is 0 at 1 s and 1 at 2 s.
                float fraction = Mathf.InverseLerp(coolDownTime - 1.0f, coolDownTime, _stateTimer);
                spotLight.color = Color.Lerp(Color.grey, Color.red, fraction);
                _volumeLightMaterial.SetColor(ColorProp, Color.Lerp(_volumeLightWhiteColor, _volumeLightColor, fraction));
                if (_stateTimer > coolDownTime)
                {
                    SetState(State.IDLE);
                }
            }
                break;
        }
    }

    void LateUpdate()
    {
        switch (_state)
        {
            case State.IDLE:
                orbContainer.orbAttachPos.position = animatedOrbParent.position;
                break;
            case State.ORB_GRABBED:
            {
                // For the first sixth of a second, the animator distance tracks the orb. After
                // that, the orb is pinned to the attach point, which follows the animated parent.
                float grabUpdateTime = 1.0f / 6.0f;

                // update the grab animator all the time except when the grab curve is running. Because the curve has
                // to update it's speed based on the curve, but we need it set to get close to the grabber after the
                // curve is done
                if (_stateTimer < grabUpdateTime)
                {
                    _grabTargetDir = (_orbGrabbed.transform.position - animator.transform.position);
                    animator.SetFloat(_animID_GrabDistance, _grabTargetDir.magnitude );
                }
                else
                {
                    _orbGrabbed.transform.position = orbContainer.orbAttachPos.position;
                }
                
                // The look rotation uses a vector perpendicular to the grab direction. It is
                // weighted by rotateWeightCurve over state time.
                Vector3 side = Vector3.Cross( _grabTargetDir, Vector3.right);

                animator.transform.rotation = Quaternion.Slerp(Quaternion.identity, Quaternion.LookRotation(side, -_grabTargetDir ), rotateWeightCurve.Evaluate(_stateTimer));
                orbContainer.orbAttachPos.position = animatedOrbParent.position;

                //HACK
                // added a null check for teleport egg, which removes the orb from the container without setting the container's orb to
                // null. Obviously we should remove this event from the orb grabber too, but this is better than nothing.
                if (orbContainer.GetOrb() == null)
                {
                    SetState(State.COOLDOWN);
                    _orbWithColliderDisabled = null;
                }
            }
                break;
            case State.COOLDOWN:
            {
                // Fast ease back to the identity rotation; with a factor of 50, at 60 fps the
                // slerp factor is about 0.83 per frame.
                animator.transform.rotation = Quaternion.Slerp(animator.transform.rotation, Quaternion.identity, Time.deltaTime * 50.0f );
                break;
            }
        }
    }
}
