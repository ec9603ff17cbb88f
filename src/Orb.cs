/*
 * Manages a pickup orb in the scene. Awake shows the one graphics variant chosen by gfxStyle.
 * Start attaches the orb to an orb container, either the one referenced or, for the Pull style,
 * one found by a downward sphere cast; it also registers the orb with the player and hooks its
 * trigger events. Each frame, Update turns the decaying charge into graphics opacity, blends the
 * pipe fade, eases the scale toward a rolling or resting size, and applies gyro leveling.
 * LateUpdate then snaps the position to the followed transform. Outside code steers the orb
 * through setters such as SetTransformToFollow, SetCurrentPipeSystem and SetCharge.
 */
using System;
using FMODUnity;
using Gameplay;
using UnityEngine;

public class Orb : MonoBehaviour
{
    public GuidReference universeReference;
    
    public CollisionEvents trigger;
    
    public Color color = Color.white;

    public Light pointLight;

    public AnimationCurve blinkAnim;

    public OrbAbility.OrbAbilityTypes orbAbility;
    public OrbAbility orbAbilityComponent;
    
    /// <summary>
    /// Passes this orb's configured ability type to the OrbAbility component, along with the cheat
    /// flag.
    /// </summary>
    public void UnlockAbility(bool cheat=false) => orbAbilityComponent.Unlock(orbAbility, cheat);

    public Collider avoidCollider;

    public Gameplay.BulletAbilityBulletTarget bulletSeekTarget;

    public bool autoUnlockAbility = true;

    public bool blinkOnPickUp = true;

    public Transform transformToFollow;

    /// <summary>
    /// Rotation of transformToFollow as seen last frame; Update composes the change since then onto
    /// the orb, so the orb turns with its attach point.
    /// </summary>
    private Quaternion transformToFollowPrevRot = Quaternion.identity;

    [Range(0.0f, 100.0f)]
    public float yRotationLerpSpeed = 20;
    /// <summary>
    /// Yaw from the last applied gyro step; because it starts at -1, the first step eases from -1
    /// degrees toward the actual yaw.
    /// </summary>
    private float yRotationOld = -1;

    /// <summary>
    /// transformToFollow must be set here, since its current rotation becomes the new baseline.
    /// Without that, the first frame would apply the whole rotation change accumulated while gyro
    /// was off. Gyro sleep is cleared as well.
    /// </summary>
    public void EnableGyroRotation()
    {
        disableOrbGyroRotation = false;
        isGyroSleeping = false;
        transformToFollowPrevRot = transformToFollow.rotation;
    }

    public void DisableGyroRotation()
    {
        disableOrbGyroRotation = true;
    }

    private bool disableOrbGyroRotation = false;

    private CloakToggleObject cloakToggleObject;

    private bool isChained = false;
    private SphereCollider mycollider;
    private bool playerInside;
    private Player player;
    private Universe universe;

    public GameObject HUBWorldGFX = null;

    public GameObject InvisibilityWorldGFX = null;
    public GameObject PulseWorldGFX = null;
    public GameObject HologramWorldGFX = null;
    public GameObject PullOrbGFX = null;
    public GameObject BulletOrbGFX = null;
    public GameObject SunOrbGFX = null;
    public GameObject CustomGFX = null;

    public enum GfxStyles {None = 0, HUB = 1, Transversium = 2, Cloak = 3, Hologram = 4, Pull = 6, Bullet = 7, Sun = 8};
    public GfxStyles gfxStyle = GfxStyles.None;

    public GuidReference orbContainer_ref;

    public Transform orbWithinOrbs_oneTransforms;

    public Transform orbWithinOrbs_twoTransforms;
    public Transform orbWithinOrbs_threeTransforms;
    private OrbVisuals usedOrbVisuals;

    private Vector3 startSize = Vector3.one;
    private bool findOrbContainer = false;
    private OrbGraphics orbGraphicsController;
    private float pointLightStartIntensity;
    private PortalClone portalClone;

    private float chargefrac = 0f;
    private OrbContainer currentOrbContainer = null;
    private Universe parentUniverse = null;

    private bool orbIsPlaced = false;
    private bool orbIsRolling = false;
    private float _scaleMultiplier = 1.0f;

    private PipeSystem currentPipeSystem;
    private float fadeIntoPipeFrac = 0.0f;
    private bool doFadeIntoPipe = false;
    
    private const float temp_orbRollingScale = 0.87f;
    
    private BombBeetle bombbeetleToAlsoFollow = null;
    private bool pipeIsEnding = false;
    
    private bool energyIsOn = true;
    private bool isGyroSleeping = false;
    
    private Vector3 prevCamPos = Vector3.zero;

    private void Awake()
    {
        startSize = transform.localScale;
        if (InvisibilityWorldGFX)
        {
            InvisibilityWorldGFX.gameObject.SetActive(false);
        }

        if (PulseWorldGFX)
        {
            PulseWorldGFX.gameObject.SetActive(false);
        }

        if (HologramWorldGFX)
        {
            HologramWorldGFX.SetActive(false);
        }

        if (PullOrbGFX)
        {
            PullOrbGFX.SetActive(false);
        }

        if (BulletOrbGFX)
        {
            BulletOrbGFX.SetActive(false);
        }

        cloakToggleObject = GetComponent<CloakToggleObject>();

        // Awake has already hidden most variants; here the one matching gfxStyle is activated and
        // its OrbVisuals cached. The chosen variant's reference must be assigned or activation
        // throws. None, HUB and Custom have no branch, so usedOrbVisuals stays null for them.
        if (gfxStyle != GfxStyles.None)
        {
            if (gfxStyle == GfxStyles.Transversium)
            {
                InvisibilityWorldGFX.SetActive(true);
                usedOrbVisuals = InvisibilityWorldGFX.GetComponent<OrbVisuals>();
            }

            if (gfxStyle == GfxStyles.Cloak)
            {
                PulseWorldGFX.SetActive(true);
                usedOrbVisuals = PulseWorldGFX.GetComponent<OrbVisuals>();
            }

            if (gfxStyle == GfxStyles.Hologram)
            {
                HologramWorldGFX.SetActive(true);
                usedOrbVisuals = HologramWorldGFX.GetComponent<OrbVisuals>();
            }

            if (gfxStyle == GfxStyles.Pull)
            {
                PullOrbGFX.SetActive(true);
                usedOrbVisuals = PullOrbGFX.GetComponent<OrbVisuals>();
                if (pointLight) pointLight.enabled = false;

                // Start runs the sphere-cast search only when this flag is set and no container
                // reference is assigned.
                findOrbContainer = true;
            }

            if (gfxStyle == GfxStyles.Bullet)
            {
                BulletOrbGFX.SetActive(true);
                usedOrbVisuals = BulletOrbGFX.GetComponent<OrbVisuals>();
            }

            if (gfxStyle == GfxStyles.Sun)
            {
                SunOrbGFX.SetActive(true);
                usedOrbVisuals = SunOrbGFX.GetComponent<OrbVisuals>();
            }
        }
        SceneActivator.SleepUntilScenesLoaded(this, null);
    }

    /// <summary>
    /// Casts a sphere of radius 0.5 downward from 5 units above the orb, with no length limit. The
    /// first hit in the returned array that carries an OrbContainer becomes the start container and
    /// the follow target; later hits are ignored.
    /// </summary>
    private void FindOrbContainer()
    {
        // Sphere cast down to find orb container.
        RaycastHit[] all = Physics.SphereCastAll(transform.position + (Vector3.up*5.0f), 0.5f, Vector3.down);
        bool foundOrbContainer = false;
        for (int i = 0; i < all.Length; i++)
        {
            OrbContainer o = all[i].collider.GetComponent<OrbContainer>();
            if (o)
            {
                o.SetStartOrb(this);
                SetTransformToFollow(o.orbAttachPos);
                foundOrbContainer = true;
                break;
            }
        }
    }
    
    public bool IsCloaked()
    {
        if (cloakToggleObject == null)
        {
            return false;
        }

        return cloakToggleObject.IsCloaked();
    }

    public float GetCloakedFrac()
    {
        if (cloakToggleObject == null)
        {
            return 0.0f;
        }

        return cloakToggleObject.GetCloakedFrac();
    }

    public bool IsChained()
    {
        return isChained;
    }

    public void SetIsChained(bool b)
    {
        isChained = b;
    }

    public Universe GetUniverse()
    {
        return universe;
    }

    public Vector3 GetStartSize()
    {
        return startSize;
    }

    public OrbVisuals GetOrbVisuals()
    {
        return usedOrbVisuals;
    }

    public float GetPointLightStartIntensity()
    {
        return pointLightStartIntensity;
    }

    public OrbGraphics GetOrbGraphicsController()
    {
        return orbGraphicsController;
    }

    void Start()
    {
        portalClone = GetComponent<PortalClone>();
        
        // The search runs only when no container is referenced, so an assigned reference always
        // wins.
        if (orbContainer_ref.gameObject == null && findOrbContainer)
        {
            FindOrbContainer();
        }

        orbGraphicsController = GetComponentInChildren<OrbGraphics>();

        // Attach the orb to the orb container. This will cause the orb to 
        // go to the orb attach point, and it will get the parent universe of the container.
        if (orbContainer_ref.gameObject != null)
        {
            OrbContainer orbContainer = orbContainer_ref.gameObject.GetComponent<OrbContainer>();
            orbContainer.AttachOrb(this);
            SetParentUniverse(Universe.GetUniverseInParent(orbContainer));
            // Snaps the position now, so the orb starts at the attach point instead of waiting for
            // LateUpdate.
            UpdateOrbTransform(orbContainer.orbAttachPos, false);
            SetTransformToFollow(orbContainer.orbAttachPos);
        }

        if (universeReference.gameObject != null)
        {
            universe = universeReference.gameObject.GetComponentNoAlloc<Universe>();
        }

        player = Globals.player;
        player.AddOrbToList(this);
        // An orb without a point light keeps a start intensity of 0.
        pointLightStartIntensity = pointLight ? pointLight.intensity : 0f;

        if (pointLight)
        {
            pointLight.color = color;

            // Assumes the light's first child has a Light component, which gets the same tint.
            if (pointLight.transform.childCount > 0)
            {
                pointLight.transform.GetChild(0).GetComponent<Light>().color = color;
            }
        }

        mycollider = GetComponent<SphereCollider>();
        trigger.OnTriggerEnterEvent += new CollisionEvents.TriggerEvent(Trigger_Enter);
        trigger.OnTriggerExitEvent += new CollisionEvents.TriggerEvent(Trigger_Exit);
        
        // Unlocks with cheat set to true whenever autoUnlockAbility is on and the ability type is
        // not None.
        AutoAbilityUnlockIfEditor();
    }

    void OnDestroy()
    {
        // player is assigned only in Start, so an orb destroyed before Start skips deregistration.
        if (player != null)
        {
            player.RemoveOrbFromList(this);
        }
    }

    public Color GetChargedColor()
    {
        return Color.cyan;
    }

    /// <summary>
    /// Scales relative to the size captured in Awake; for example, s = 0.5 with startSize (2,2,2)
    /// gives (1,1,1). When the orb is not rolling and no warp is active, Update's resting blend
    /// moves toward Vector3.one * _scaleMultiplier instead.
    /// </summary>
    public void SetScale(float s)
    {
        transform.localScale = (s * startSize);
    }

    /// <summary>
    /// This is used to combine with whatever scale it was already to (without setting the charge).
    /// Setting this first is an ordering dependency.
    /// </summary>
    public void SetScaleMultiplier(float s)
    {
        _scaleMultiplier = s;
    }

    /// <summary>
    /// Charge only ratchets upward here, and Update drains it at 1 per second, so callers must keep
    /// raising it to hold it. Example: SetCharge(0.6) followed by 0.2 s of draining leaves 0.4, and
    /// a SetCharge(0.3) at that point is ignored.
    /// </summary>
    public void SetCharge(float c)
    {
        if (c < chargefrac)
            return;

        chargefrac = c;
    }

    public void SetCurrentOrbContainer(OrbContainer container)
    {
        currentOrbContainer = container;

        // Detaching from a container also stops following its attach point; a non-null container
        // does not set the follow target here.
        if (container == null)
        {
            SetTransformToFollow(null);
        }
    }

    public OrbContainer GetCurrentOrbContainer()
    {
        return currentOrbContainer;
    }

    public void SetParentUniverse(Universe u)
    {
        parentUniverse = u;
    }

    public Universe GetParentUniverse()
    {
        return parentUniverse;
    }

    /// <summary>
    /// Counts nesting depth by walking parent universes. An orb with no parent universe returns 0;
    /// one whose parent universe's orb has no parent returns 1. Each parent universe must return a
    /// non-null orb from GetOrb.
    /// </summary>
    public int GetParentCount()
    {
        int count = 0;
        if (parentUniverse == null)
        {
            return count;
        }

        return 1 + parentUniverse.GetOrb().GetParentCount();
    }

    public bool IsAbilityUnlocked()
    {
        return orbAbilityComponent.IsAbilityUnlocked();
    }

    public void SetOrbIsCarried()
    {
        // As a trigger the carried orb no longer collides physically but still raises trigger
        // events; placement is cleared at the same time.
        mycollider.isTrigger = true;
        orbIsPlaced = false;
    }

    public bool OrbIsPlaced { get => orbIsPlaced; }

    public void SetOrbIsPlaced()
    {
        orbIsPlaced = true;
    }

    public void SetTransformToFollow(Transform t)
    {
        // The baseline resets only when the target actually changes, so the next Update sees zero
        // rotation difference rather than the jump between the old and new targets.
        if (transformToFollow != t)
        {
            this.transformToFollow = t;
            if (t != null)
                transformToFollowPrevRot = t.rotation;
            else
                transformToFollowPrevRot = Quaternion.identity;
        }
    }

    /// <summary>
    /// Entering a pipe starts the rolling shrink in Update. Leaving also clears the ending flag, so
    /// the next pipe starts fresh.
    /// </summary>
    public void SetCurrentPipeSystem(PipeSystem pipeSystem)
    {
        if (pipeSystem == null)
        {
            orbIsRolling = false;
            currentPipeSystem = null;
            pipeIsEnding = false;
        }
        else
        {
            orbIsRolling = true;
            currentPipeSystem = pipeSystem;
        }
    }

    public PipeSystem GetCurrentPipeSystem()
    {
        return currentPipeSystem;
    }

    public bool GetIsRolling()
    {
        return orbIsRolling;
    }

    public void TurnOnCollider()
    {
        mycollider.isTrigger = false;
        mycollider.enabled = true;
        if (bulletSeekTarget)
        {
            bulletSeekTarget.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Both paths hide the bullet seek target; setToTrigger false disables the collider entirely
    /// and leaves isTrigger unchanged.
    /// </summary>
    public void TurnOffCollider(bool setToTrigger = true)
    {
        if (setToTrigger)
        {
            mycollider.isTrigger = true;
        }
        else
        {
            mycollider.enabled = false;
        }

        if (bulletSeekTarget)
        {
            bulletSeekTarget.gameObject.SetActive(false);
        }
    }

    public void FadeGfxIntoPipe()
    {
        doFadeIntoPipe = true;
    }

    public void FadeGfxOutOfPipe()
    {
        doFadeIntoPipe = false;
    }

    private void Update()
    {
        if (ObjectUtils.HasObjectValue(portalClone))
        {
            portalClone.enabled = Globals.player.GetCarriedOrb() == this;
        }

        if (ObjectUtils.HasObjectValue(orbGraphicsController))
        {
            // During warp-out, or during warp-in once it has started, the orb being warped is
            // drawn fully opaque; otherwise opacity follows the decaying charge, clamped to 0..1.
            if (Globals.warpManager.IsWarpOUTActive() && Globals.warpManager.GetOrbBeingWarped() == this)
            {
                orbGraphicsController.opaque = 1.0f;
            }
            else if (Globals.warpManager.IsWarpINActive() && Globals.warpManager.GetOrbBeingWarped() == this && Globals.warpManager.GetWarpFrac() > 0.0f)
            {
                orbGraphicsController.opaque = 1.0f;
            }
            else
            {
                orbGraphicsController.opaque = Mathf.Clamp01(chargefrac);
            }
        }

        // Charge drains only while no warp holds an orb. It is zeroed when it goes negative or
        // once a warp-in passes 3 percent progress.
        if (!Globals.warpManager.IsWarpActive() || Globals.warpManager.GetOrbBeingWarped() == null)
        {
            chargefrac -= Time.deltaTime * 1;
            if (chargefrac < 0.0f || (Globals.warpManager.IsWarpINActive() && Globals.warpManager.GetWarpFrac() > 0.03f))
            {
                chargefrac = 0.0f;
            }
        }

        if (doFadeIntoPipe)
        {
            // Moves at 3 per second, so a full fade in or out takes about a third of a second.
            fadeIntoPipeFrac = Mathf.MoveTowards(fadeIntoPipeFrac, 1, Time.deltaTime *3.0f);
        }
        else
        {
            fadeIntoPipeFrac = Mathf.MoveTowards(fadeIntoPipeFrac, 0, Time.deltaTime * 3.0f);
        }

        if (Globals.player.GetCarriedOrb() == this)
        {
            // With cheats on, pressing U while carrying this orb unlocks its ability if one is set
            // and still locked.
            if (Input.GetKeyDown(KeyCode.U) && Cheat.cheatsEnabled == true && orbAbility != OrbAbility.OrbAbilityTypes.None &&
                orbAbilityComponent.IsAbilityUnlocked() == false)
            {
                UnlockAbility(true);
            }
        }

        // With gyro enabled, the orb first inherits the followed transform's frame-to-frame
        // rotation and then levels itself. With gyro disabled, leveling still runs whenever the
        // player carries no orb.
        if (!disableOrbGyroRotation)
        {
            if (ObjectUtils.HasObjectValue(transformToFollow))
            {
                var transformToFollowNewRot = transformToFollow.rotation;
                // new times inverse(prev) is the rotation the target made since last frame.
                var transformToFollowRotDiff = transformToFollowNewRot * Quaternion.Inverse(transformToFollowPrevRot);
                transform.rotation *= transformToFollowRotDiff;
                transformToFollowPrevRot = transformToFollowNewRot;
            }
            PerformGyroRotation();
        }
        else if (Globals.player.GetCarriedOrb() == null)
        {
            PerformGyroRotation();
        }

        if (orbIsRolling && !pipeIsEnding)
        {
            // Shrinks toward the fixed rolling scale at 2.75 units of vector length per second
            // until SetPipeIsEnding is called.
            transform.localScale = Vector3.MoveTowards(transform.localScale, (Vector3.one * temp_orbRollingScale), Time.deltaTime *2.75f);
        }
        else if (!Globals.warpManager.IsWarpActive())
        {
            // Example: returning from the rolling scale 0.87 to a multiplier of 1 means a vector
            // gap of 0.13 times root 3, about 0.225, which closes in roughly 0.13 s at 1.75 per
            // second.
            Vector3 scaleTo = Vector3.one * _scaleMultiplier;
            
            if (!Mathf.Approximately(Vector3.Distance(transform.localScale, scaleTo), 0))
            {
                transform.localScale = Vector3.MoveTowards(transform.localScale, Vector3.one * _scaleMultiplier, Time.deltaTime *1.75f);
            }
        }
    }

    /// <summary>
    /// Position is applied after all Update-phase movement this frame, and the bomb beetle is
    /// updated from here only after the orb has moved.
    /// </summary>
    private void LateUpdate()
    {
        if (transformToFollow != null)
        {
            bool isPlayer = Globals.player.GetCarriedOrb() == this;
            UpdateOrbTransform(transformToFollow, isPlayer);
        }
        
        if (bombbeetleToAlsoFollow)
        {
            bombbeetleToAlsoFollow.MyLateUpdate();
        }
    }

    public void SetBombBeetleToAlsoFollow(BombBeetle bombBeetle)
    {
        bombbeetleToAlsoFollow = bombBeetle;
    }

    public void SetPipeIsEnding()
    {
        pipeIsEnding = true;
    }
    private void PerformGyroRotation()
    {
        // While sleeping, all gyro work is skipped until something modifies the transform, which
        // Unity reports through hasChanged; the flag is cleared on waking.
        if (isGyroSleeping)
        {
            var transHasChanged = transform.hasChanged; 
            if (transHasChanged)
            {
                transform.hasChanged = false;
                isGyroSleeping = false;
            }
            else
            {
                return;   
            }
        }
        //gyroscopic rotation style that rotates towards world-up but remembers the previous y rotation
        float dt = Time.deltaTime;

        Quaternion initQ = transform.rotation;
        float yInit = initQ.eulerAngles.y;

        // About 0.085 per frame at 60 fps, and 2.2 times that during warp-out.
        float lerpSpeed = (5.1f * dt);

        if (Globals.warpManager.IsWarpOUTActive())
        {
            lerpSpeed *= 2.2f;
        }

        // Target orientation uses world up as its up axis and faces along the orb's current left
        // axis. Only its tilt matters, because the yaw is overwritten below.
        Quaternion newQ = Quaternion.LookRotation(initQ * Vector3.left, Vector3.up);

        Quaternion targetQ = Quaternion.Lerp(initQ, newQ, lerpSpeed);

        Vector3 targetAngles = targetQ.eulerAngles;
        // Yaw eases separately from the last applied yaw toward the current one; with dt 0.016 and
        // speed 20, it covers 32 percent of the gap per frame.
        targetAngles.y = Mathf.LerpAngle(yRotationOld, yInit, dt * yRotationLerpSpeed);

        Quaternion finalQ = Quaternion.Euler(targetAngles);

        // Once a step changes the rotation by no more than float epsilon, the gyro sleeps until
        // the transform changes again.
        if (Quaternion.Angle(initQ, finalQ) > Mathf.Epsilon)
        {
            transform.rotation = finalQ;
            yRotationOld = targetAngles.y;
        }
        else
        {
            isGyroSleeping = true;
        }
    }

    private bool overrideColor = false;
    public bool GetColorIsOverriden()
    {
        return overrideColor;
    }

    public void SetColor(Color c)
    {
        //do nothing
    }

    void Trigger_Enter(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            playerInside = true;
        }
    }

    void Trigger_Exit(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            playerInside = false;
        }
    }

    void UpdateOrbTransform(Transform attachPoint, bool isPlayer)
    {
        // Only position is copied; rotation is handled by the follow and gyro logic in Update.
        transform.position = attachPoint.position;
    }

    void AutoAbilityUnlockIfEditor()
    {
        if (autoUnlockAbility && orbAbility != OrbAbility.OrbAbilityTypes.None)
        {
            UnlockAbility(true);
        }
    }

}
