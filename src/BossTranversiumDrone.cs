/*
 * Controls one drone of the boss. It rides on a wing pod, is launched to fly out and home onto a
 * player attach bone, and sticks there until a stomp or warp knocks it off; it can also trail the
 * boss's final pose or act as its final eye. Update advances stateTimer and runs the current
 * state's logic, then LateUpdate overrides the transform so the placement wins over the animator.
 * The boss calls Init, then LaunchDrone, FollowFinalForm, Respawn and the removal methods to
 * change state. The drone reports back through DroneAttachedToPlayer and DroneRemovedFromPlayer,
 * and as an iStompable it can be stomped off by the player.
 */
using BitCode;
using UnityEngine;

public class BossTranversiumDrone : MonoBehaviour, iStompable
{
    public BossTransversium     bossTransversium;
    public Animator             droneAnimator;
    public ParticleSystem       droneShatterFx;
    public ParticleSystem       sparkParticles;
    public ParticleSystem       impactParticles;
    public Transform            groundTransformReference;
    public AnimationCurve       flyOutCurve;
    public AnimationCurve       seekCurve;
    public BossTransversiumFlyOut bossFlyOut;
    public GameObject           eye;
    public GameObject[]         arms;
    public MeshFilter           crystalMeshFilter;
    public Mesh[]               crystalMeshes;
    public SkinnedMeshRenderer  skinnedMesh;
    public Mesh[]               skinnedMeshes;
    public float                targetScale = 5.0f;
    public int                  meshIndex;
    public bool                 isExtraDrone;
    /// <summary>
    /// Only the master drone registers itself as a stompable while seeking.
    /// </summary>
    bool                        iStompable_master;
    /// <summary>
    /// Set by the first PlayAttachedAnimation and never cleared here, so the intro attach trigger
    /// fires once per drone.
    /// </summary>
    bool                        _IntroAttachTriggerSet;
    /// <summary>
    /// Copied from sparkParticles in Init, so it is only valid after Init.
    /// </summary>
    [HideInInspector] public    ParticleSystem.EmissionModule sparkParticlesEmissionMod;

    public enum MyState
    {
        inWing,             // attached to the wing
        seekPlayer,         // fly/seeking towards player
        finalForm,          // following bosses last pose
        attachedToPlayer,   // attached to the player
        removed,            // removed for some reason - using another power
        finalFormEye,       // final phase eye
        preIntro,
    }

    private MyState     myState = MyState.preIntro;
    /// <summary>
    /// Own local x scale times the boss's, captured in Start; seeking grows from it to targetScale,
    /// and attaching shrinks it.
    /// </summary>
    private float       startScale;
    private Transform   wingPodTransform;
    private Transform   droneFlyRef;
    private Vector3     spawnPos;
    private int         boneId;
    /// <summary>
    /// Shortens the seek: the lerp onto the bone ends at 2.55 s minus this value.
    /// </summary>
    private float       timeOffset;
    private Vector3     forwardDirAtLaunch;
    private bool        flyStarted;
    private float       stateTimer;
    private float       finalFormOffsetScale;
    static int          _Launch         = Animator.StringToHash("_Launch");
    static int          _Fly            = Animator.StringToHash("_Fly");
    static int          _Respawn        = Animator.StringToHash("_Respawn");
    static int          _Idle           = Animator.StringToHash("_Idle");
    static int          _Remove         = Animator.StringToHash("_Remove");
    static int          _Attached       = Animator.StringToHash("_Attached");
    static int          _IdleOffset     = Animator.StringToHash("_IdleOffset");
    /// <summary>
    /// Placeholder indices replaced in Start by lookups of the HideArms and HideEyes layers.
    /// </summary>
    private int         HideArmsLayer   = 1;
    private int         HideEyesLayer   = 2;

    private void OnDisable()
    {
        droneAnimator.transform.localScale = Vector3.one * 3.399052f;
    }

    private void Start()
    {
        myState     = MyState.preIntro;
        // meshIndex picks matching crystal and skinned mesh variants, so it must lie within both
        // arrays when they are non-empty.
        startScale  = transform.localScale.x * bossTransversium.transform.localScale.x;

        if (crystalMeshes.Length > 0 && crystalMeshFilter != null)
        {
            crystalMeshFilter.mesh = crystalMeshes[meshIndex];
        }

        if (skinnedMesh != null && skinnedMeshes.Length > 0)
        {
            skinnedMesh.sharedMesh = skinnedMeshes[meshIndex];
        }
        
        // Keeps animator state when the drone is deactivated; a random _IdleOffset desynchronises
        // idle animation between drones.
        droneAnimator.keepAnimatorStateOnDisable = true;
        droneAnimator.SetFloat(_IdleOffset, Random.Range(0.0f, 1.0f));
        HideArmsLayer = droneAnimator.GetLayerIndex("HideArms");
        HideEyesLayer = droneAnimator.GetLayerIndex("HideEyes");
    }

    /// <summary>
    /// Must run before LaunchDrone and before LateUpdate's wing states, which read wingPodTransform
    /// and droneFlyRef.
    /// </summary>
    public void Init(Transform wingPodTransform, Transform droneFlyRef)
    {
        this.wingPodTransform   = wingPodTransform;
        this.droneFlyRef        = droneFlyRef;
        ToggleArms(true);
        ToggleEyes(true);
        // Extra drones are sent to the removed animation right away, so they stay hidden in the
        // wing.
        if (isExtraDrone)
            droneAnimator.SetTrigger(_Remove);
        sparkParticlesEmissionMod = sparkParticles.emission;
    }

    public void SetInWing()
    {
        myState = MyState.inWing;
    }

    public void PlayAttachedAnimation()
    {
        if (!_IntroAttachTriggerSet)
        {
            _IntroAttachTriggerSet = true;
            droneAnimator.SetTrigger(_Attached);
        }
    }

    public bool ShowHover()
    {
        return myState == MyState.attachedToPlayer;
    }

    /// <summary>
    /// Stompable at all times, with the fast stomp type.
    /// </summary>
    public bool IsStompEnabled()
    {
        return true;
    }

    public bool AlwaysAllowForwardJumpingStomp()
    {
        return true;
    }

    public PlayerAnimation.StompType GetStompType()
    {
        return PlayerAnimation.StompType.fast;
    }


    public void IStartedAStomp()
    {
       
    }
    
    private float   droneFlyHeightScale = 1.0f;

    /// <summary>
    /// Places the drone on its wing pod facing the pod's forward, picks the attach bone and fires
    /// _Launch. A normal launch enters seekPlayer with timers at zero. A final-form launch keeps
    /// the current state and stores the current stateTimer as finalFormTimeOffset, so later timings
    /// count from this moment.
    /// </summary>
    public void LaunchDrone(int boneId, float timeOffset, bool isFinalForm, bool isMaster)
    {
        iStompable_master = isMaster;
        ToggleArms(true);
        ToggleEyes(true);
        
        this.boneId         = boneId;
        this.timeOffset     = timeOffset;
        spawnPos            = wingPodTransform.position;
        transform.rotation  = Quaternion.LookRotation(wingPodTransform.forward);
        transform.position  = spawnPos;
        forwardDirAtLaunch  = wingPodTransform.forward;
        
        if (isFinalForm == false)
        {
            myState     = MyState.seekPlayer;
            stateTimer  = 0.0f;
            finalFormTimeOffset = 0.0f;
        }
        else
        {
            finalFormTimeOffset = stateTimer;
        }
        
        // Spawn z from -5 to 11 units relative to the arena centre maps to 1.0 down to 0.5.
        // Example: 3 units gives 0.5 through InverseLerp, so the scale is 0.75, keeping the flight
        // height a quarter of the way back toward the spawn height.
        droneFlyHeightScale = 1.0f - (0.5f * Mathf.InverseLerp(-5, 11, (spawnPos.z - bossTransversium.arenaCenter.position.z)));
        
        droneAnimator.SetTrigger(_Launch);
        flyStarted      = false;
        gameObject.SetActive(true);
    }

    public void FollowFinalForm()
    {
        myState     = MyState.finalForm;
        stateTimer  = 0.0f;
    }

    void UpdateInWing()
    {
    }
    
    private float finalFormTimeOffset = 0.0f;
    /// <summary>
    /// Eases finalFormOffsetScale to 1 over 2 s once a final-form launch has set the offset, and
    /// plays impact particles on the single frame stateTimer crosses 7.4 s.
    /// </summary>
    void UpdateFinalForm()
    {
        if (finalFormTimeOffset > 0.0f)
        {
            finalFormOffsetScale = Mathf.InverseLerp(0.0f, 2.0f, stateTimer - finalFormTimeOffset);
        }

        if (stateTimer - Time.deltaTime < 7.4f && stateTimer >= 7.4f)
        {
            if (impactParticles != null)
                impactParticles.Play(true);
        }
    }

    private Vector3 prevFlyRefPos;
    /// <summary>
    /// Timeline after launch, counted from finalFormTimeOffset: from 0 to 0.7 s the heading bends
    /// from the launch direction toward the bone; from 0.45 to 0.85 s the rotation blends from the
    /// fly reference to that heading; from 0 to 1.4 s the scale grows to targetScale. The seek lerp
    /// toward the bone starts at 1.15 s and ends at 2.55 s minus timeOffset, shaped by seekCurve.
    /// </summary>
    void UpdateSeekPlayer()
    {
        float finalFormSeekFrac  = Mathf.InverseLerp(0.0f, 0.7f, stateTimer - finalFormTimeOffset);
        float seekFrac           = Mathf.InverseLerp(0.3f, 1.7f - timeOffset, stateTimer - 0.85f - finalFormTimeOffset);
        seekFrac                = seekCurve.Evaluate(seekFrac);
        Vector3 seekForward     = Globals.player.playerAnimation.attachPoints[boneId].transform.position - transform.position;
        seekForward.Normalize();

        float rotateFrac        = Mathf.InverseLerp(0.45f, 0.85f, stateTimer - finalFormTimeOffset);
        
        Quaternion targetRot    = Quaternion.LookRotation(Vector3.Slerp(forwardDirAtLaunch, seekForward, finalFormSeekFrac));
        targetRot               = Quaternion.Slerp(droneFlyRef.rotation, targetRot, rotateFrac);
        transform.rotation      = Quaternion.RotateTowards(transform.rotation, targetRot, Time.deltaTime * 1000.0f);
        
        Vector3 targetPos = droneFlyRef.position;
        // After 1.25 s the fly reference is no longer followed, so the path is pinned to its last
        // sampled position.
        if (stateTimer - finalFormTimeOffset > 1.25f)
        {
            targetPos = prevFlyRefPos;
        }

        // Blends the height back toward the spawn y by 1 - droneFlyHeightScale.
        targetPos.y = (1 - droneFlyHeightScale) * spawnPos.y + (droneFlyHeightScale * targetPos.y);
        if (!flyStarted && seekFrac > 0)
        {
            flyStarted = true;
            droneAnimator.SetTrigger(_Fly);
        }
        float scaleFrac         = Mathf.InverseLerp(0.0f, 1.4f, stateTimer - finalFormTimeOffset);
        transform.localScale    = Vector3.Lerp(Vector3.one * startScale, Vector3.one * targetScale, scaleFrac);
        targetPos               = Vector3.Lerp(targetPos, Globals.player.playerAnimation.attachPoints[boneId].transform.position, seekFrac);
        
        transform.position      = targetPos;
        bossTransversium.SetAudioDroneSeekFrac(seekFrac, this);
        
        // Because of the else-if, the master drone attaches only on a frame after it is already on
        // the stompable list. Attaching needs seekCurve to reach 1.
        if (iStompable_master && seekFrac > 0.7f && Globals.player.IsStompableOnList(this) == false)
        {
            Globals.player.AddInsideStompable(this);
        }
        else if (seekFrac >= 1.0f)
        {
            myState         = MyState.attachedToPlayer;
            stateTimer      = 0.0f;
            droneAnimator.SetTrigger(_Attached);
            bossTransversium.DroneAttachedToPlayer();

            // Bones 3 and 5 take the bone's rotation; other bones get a random tilt a third of the
            // way toward a random rotation.
            if (boneId != 3 && boneId != 5)
                transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(Random.Range(0.0f, 360.0f), Random.Range(0.0f, 360.0f), Random.Range(0.0f, 360.0f)), 0.33f);
            else
                transform.rotation = Globals.player.playerAnimation.attachPoints[boneId].transform.rotation;

            ToggleArms(false);
            ToggleEyes(false);
            if (boneId != 3)
                transform.localScale    = Vector3.one * (startScale * 0.9f);
            else
                transform.localScale    = Vector3.one * (startScale * 0.65f);
            
            // Stores a point one unit in front of the drone in bone space, so
            // UpdateAttachedToPlayer can keep this heading as the bone moves.
            localForwardAttached = Globals.player.playerAnimation.attachPoints[boneId].transform.worldToLocalMatrix.MultiplyPoint(transform.position + transform.forward);
        }

        if (Globals.warpManager.IsWarpActive())
        {
            DestroyDrone();
        }
        // Sampled up to 1.25 s, so the pinned position above is the last one reached.
        if (stateTimer <= 1.25f)
            prevFlyRefPos = droneFlyRef.position;
    }

    public MyState state
    {
        get { return myState; }
    }

    Vector3 localForwardAttached;
    void UpdateAttachedToPlayer()
    {
        Vector3 worldForward    = Globals.player.playerAnimation.attachPoints[boneId].transform.localToWorldMatrix.MultiplyPoint(localForwardAttached);
        transform.LookAt(worldForward);

        // A stomp or a warp knocks the drone off. It is unregistered, the boss is told, and the
        // player's speed scale is restored; the boss then destroys all drones.
        if (Globals.player.GetStompEventActive() || Globals.warpManager.IsWarpActive())
        {
            Globals.player.RemoveStompable(this);
            bossTransversium.DroneRemovedFromPlayer();
            RumbleManager.Rumble(bossTransversium.rumbleDetachDrone, bossTransversium.gameObject, false);
            Globals.player.SetCustomSpeedScale(1, 0);
            stateTimer = 0.0f;
            droneAnimator.SetTrigger(_Remove);
            myState     = MyState.removed;
            stateTimer  = 0.0f;
            bossTransversium.DestroyDrones();
        }
    }

    /// <summary>
    /// Returns true only for a seeking or attached drone within explodeDistance of the blast,
    /// compared using squared distances. Returns false while the boss reports the first drone
    /// spawned but not all.
    /// </summary>
    public bool BombExploded(Vector3 explodePos)
    {
        if (bossTransversium.IsFirstDroneSpawnedButNotAll())
            return false;
        
        if (myState == MyState.seekPlayer || myState == MyState.attachedToPlayer)
        {
            if ((explodePos - transform.position).sqrMagnitude < bossTransversium.explodeDistance * bossTransversium.explodeDistance)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Seeking or attached drones get the full removal and the shatter effect; sparks are stopped
    /// and cleared in every state.
    /// </summary>
    public void DestroyDrone()
    {
        if (myState == MyState.attachedToPlayer || myState == MyState.seekPlayer)
        {
            Globals.player.RemoveStompable(this);
            Globals.player.SetCustomSpeedScale(1, 0);
            bossTransversium.DroneRemovedFromPlayer();
            droneAnimator.SetTrigger(_Remove);
            myState = MyState.removed;
            droneShatterFx.Play();
        }
        sparkParticles.Stop(false);
        sparkParticles.Clear(false);
    }

    public void FollowPattern()
    {
        
    }

    /// <summary>
    /// Plays the removal and marks the drone removed without touching the player's stompable list
    /// or the boss counters.
    /// </summary>
    public void RemoveDrone()
    {
        droneAnimator.SetTrigger(_Remove);
        myState = MyState.removed;
    }

    /// <summary>
    /// Brings a removed drone back to the wing at its start scale; extra drones replay _Remove so
    /// they stay hidden. A final-form eye returns to the wing without animation, and other states
    /// are left alone.
    /// </summary>
    public void Respawn()
    {
        if (myState == MyState.removed)
        {
            if (isExtraDrone)
            {
                droneAnimator.SetTrigger(_Remove);
            }
            else
            {
                droneAnimator.SetTrigger(_Respawn);       
            }
            myState = MyState.inWing;
            ToggleEyes(true);
            transform.localScale = Vector3.one * startScale;
        }
        else if (myState == MyState.finalFormEye)
        {
            myState     = MyState.inWing;
        }
    }

    /// <summary>
    /// Like Respawn, but the drone comes back as the final-form eye, which LateUpdate pins to the
    /// pod facing backwards.
    /// </summary>
    public void RespawnFinalEye()
    {
        if (myState == MyState.removed)
        {
            if (isExtraDrone)
            {
                droneAnimator.SetTrigger(_Remove);
            }
            else
            {
                droneAnimator.SetTrigger(_Respawn);       
            }
            myState = MyState.finalFormEye;
            ToggleEyes(true);
            transform.localScale = Vector3.one * startScale;
        }
    }

    void UpdateFinalFormEye()
    {
        
    }
    
    void Update()
    {
        stateTimer += Time.deltaTime;

        switch (myState)
        {
            case MyState.inWing:
                UpdateInWing();
                break;
            case MyState.seekPlayer:
                UpdateSeekPlayer();
                break;
            case MyState.finalForm:
                UpdateFinalForm();
                break;
            case MyState.attachedToPlayer:
                UpdateAttachedToPlayer();
                break;
            case MyState.finalFormEye:
                UpdateFinalFormEye();
                break;
            case MyState.removed:
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Runs after animation, so these placements override the animator each frame.
    /// </summary>
    void LateUpdate()
    {
        if (myState == MyState.attachedToPlayer)
            transform.position  = Globals.player.playerAnimation.attachPoints[boneId].transform.position;

        if (myState == MyState.inWing)
        {
            transform.position  = wingPodTransform.position;
            transform.LookAt(wingPodTransform.position + wingPodTransform.forward);
            // Restarts sparks that DestroyDrone stopped.
            if (!sparkParticles.isPlaying)
                sparkParticles.Play(false);
        }

        if (myState == MyState.finalFormEye)
        {
            transform.position  = wingPodTransform.position;
            transform.LookAt(wingPodTransform.position - wingPodTransform.forward);
        }

        if (myState == MyState.finalForm)
        {
            Vector3 position    = droneFlyRef.position + Vector3.up * (0.1f * finalFormOffsetScale);
            Vector3 diff        = position - bossTransversium.arenaCenter.position;
            diff.y              = 0;
            // With no final-form offset it always follows; after a final-form launch it stops
            // following 2.5 s later and stays where it was.
            if (finalFormTimeOffset <= 0.0f || stateTimer - finalFormTimeOffset < 2.5f)
            {
                // Pulls the drone horizontally toward the arena centre by (boss scale - 1) *
                // offset scale; for example, a boss scale of 1.5 at full offset halves its
                // horizontal distance.
                position            -= diff * ((bossTransversium.transform.localScale.x - 1.0f) * finalFormOffsetScale);
                transform.position  = position;
                Quaternion rot      = droneFlyRef.rotation;
                transform.rotation  = rot;
            }
        }

        if (myState == MyState.preIntro)
        {
            if (droneFlyRef)
            {
                transform.position  = droneFlyRef.transform.position;
                transform.rotation  = droneFlyRef.transform.rotation;
            }
        }
    }

    /// <summary>
    /// Shows or hides the arm objects and sets the HideArms layer weight to 0 when shown and 1 when
    /// hidden; ToggleEyes does the same for the eye.
    /// </summary>
    void ToggleArms(bool enable)
    {
        foreach (var arm in arms)
        {
            arm.SetActive(enable);
        }
        droneAnimator.SetLayerWeight(HideArmsLayer, enable ? 0.0f : 1.0f);        
    }

    void ToggleEyes(bool enable)
    {
        if (eye != null)    
            eye.SetActive(enable);
        droneAnimator.SetLayerWeight(HideEyesLayer, enable ? 0.0f : 1.0f);        
    }

}
