/*
 * Implements a stompable floor switch: standing on it raises a hover animation, and the plate only
 * goes down when the player stomps while on it, or after a stomp-start notice when the guarantee
 * is enabled. Going down locks the plate by default, tints its veins, back plate, lamps and volume
 * light toward "on" colours and raises plateDown. Unlock fades them back and raises plateUp. Start
 * clones each shared material so the colour changes affect only this plate, and OnDestroy frees
 * the clones. Update smooths the hover blend and the sealed-off dimming each frame. It fades the
 * colours during a two-second window after each switch, or for as long as the plate is locked. It
 * also keeps the player's list of stompables in step with plate occupancy.
 */
using System;
using UnityEngine;

public class PressurePlateInteractive : UniverseBehaviour, iStompable
{
    public event PressurePlateInteractive.PressurePlateEvents plateDown;

    public event PressurePlateInteractive.PressurePlateEvents plateUp;

    private void Awake()
    {
        // Entering is sensed on the plate, and leaving on switchOffTrigger; both need a
        // CollisionEvents component.
        this.plateObject.GetComponent<CollisionEvents>().OnTriggerEnterEvent += this.OnPlateEnter;
        this.switchOffTrigger.GetComponent<CollisionEvents>().OnTriggerExitEvent += this.OnPlateExit;
        SceneActivator.SleepUntilScenesLoaded(this, null);
    }

    private void Start()
    {
        this.animator.keepAnimatorStateOnDisable = true;
        this._emission = Shader.PropertyToID("_EmissionColor");
        this.veinsRenderer = this.veins.GetComponent<Renderer>();
        // The clone replaces the shared material, so colour writes do not reach other renderers
        // using the original.
        this.veinsMatInstance = new Material(this.veinsRenderer.sharedMaterial);
        this.veinsStartColor = this.veinsMatInstance.color;
        this.veinsStartColor_Emission = this.veinsMatInstance.GetColor("_EmissionColor");
        this.veinsRenderer.sharedMaterial = this.veinsMatInstance;
        this.backPlateMatInstance = new Material(this.backPlate.sharedMaterial);
        this.backPlate.sharedMaterial = this.backPlateMatInstance;
        this.backPlateStartColor = this.backPlateMatInstance.color;
        this.backPlateStartColor_Emission = this.backPlateMatInstance.GetColor("_EmissionColor");
        this.targetVeinsColor = this.veinsStartColor;
        this.targetBackPlateColor = this.backPlateStartColor;
        // Back-plate emission and the volume light start dark, so Update fades them from black
        // when the plate turns on.
        this.targetBackPlateColor_Emission = Color.black;
        this.targetVolLightColor = Color.black;
        this.targetVeinsColor_Emission = this.veinsStartColor_Emission;
        if (this.lightBulps.Length != 0)
        {
            // A single clone is shared by all bulbs, so they always show the same colour. The
            // first bulb's material is used as the template.
            this.lightBulpMaterialInstance = new Material(this.lightBulps[0].sharedMaterial);
            for (int i = 0; i < this.lightBulps.Length; i++)
            {
                this.lightBulps[i].sharedMaterial = this.lightBulpMaterialInstance;
            }
            this.lightBulpsStartColor = this.lightBulpMaterialInstance.GetColor(this._emission);
        }
        if (this.volumeLight)
        {
            this.volumeLightMaterialInstance = new Material(this.volumeLight.sharedMaterial);
            this.volumeLight.sharedMaterial = this.volumeLightMaterialInstance;
            this.volumeLightOnColor = this.volumeLightMaterialInstance.color;
            // The on colour is read from the material before the material is blacked out, so it
            // keeps the authored colour.
            this.volumeLightMaterialInstance.color = Color.black;
        }
        if (this.startAsSealedOff)
        {
            // Only the flag is set, so no seal audio plays, and the first later
            // SetIsSealedOff(true) still plays its sound.
            this.isSealedOff = true;
        }
    }

    private void OnDestroy()
    {
        if (this.veinsMatInstance)
        {
            UnityEngine.Object.Destroy(this.veinsMatInstance);
        }
        if (this.backPlateMatInstance)
        {
            UnityEngine.Object.Destroy(this.backPlateMatInstance);
        }
        if (this.lightBulpMaterialInstance)
        {
            UnityEngine.Object.Destroy(this.lightBulpMaterialInstance);
        }
        if (this.volumeLightMaterialInstance)
        {
            UnityEngine.Object.Destroy(this.volumeLightMaterialInstance);
        }
    }

    /// <summary>
    /// Puts the plate straight into its pressed-and-locked look, writing colours directly instead
    /// of fading them, and plays the extended idle state on animator layer 1. It does not raise
    /// plateDown, play particles or trigger evtActivate. It relies on the material instances and
    /// the _emission ID that Start sets up.
    /// </summary>
    public void LoadCompleted()
    {
        this.Lock();
        this.hoverIsOn = true;
        this.isDown = true;
        this.currentHoverFrac = 1f;
        this.isSealedOff = false;
        this.animator.Play("Switch Stalks_extendedIdle", 1);
        this.targetVeinsColor = this.veinsONColor;
        this.targetVeinsColor_Emission = this.veinsONColor_Emission;
        this.veinsMatInstance.color = this.targetVeinsColor;
        this.veinsMatInstance.SetColor(this.emissionColorId, this.targetVeinsColor_Emission * 1.25f);
        this.targetBackPlateColor = this.veinsBackgroundOnColor;
        this.targetBackPlateColor_Emission = this.veinsBackgroundOnColor_Emission;
        this.backPlateMatInstance.color = this.targetBackPlateColor;
        // The back-plate pulse factor swings between 0.75 and 1.05 as the sine runs from -1 to 1.
        this.backPlateMatInstance.SetColor(this.emissionColorId, this.targetBackPlateColor_Emission * (0.9f + 0.15f * Mathf.Sin(Time.time * 6f)));
        this.targetVolLightColor = this.volumeLightOnColor;
        if (this.volumeLightMaterialInstance)
        {
            Color a = this.targetVolLightColor * this.volumeLightONScale * (1f + 0.1f * Mathf.Sin(Time.time * 2f));
            a *= 1f - this.sealedOffLightFrac;
            this.volumeLightMaterialInstance.color = a;
        }
        this.lampsColorFrac = 1f;
        if (this.lightBulpMaterialInstance)
        {
            this.lightBulpMaterialInstance.SetColor(this._emission, Color.Lerp(this.lightBulpsStartColor, this.lampsONColor, this.lampsColorFrac));
            this.lightBulpMaterialInstance.color = Color.Lerp(Color.white, this.veinsONColor, this.lampsColorFrac);
        }
        // A value of 2 closes the fade window at once, but because the plate is locked, Update
        // keeps lerping toward these same targets.
        this.timeSinceOnOrOff = 2f;
    }

    public void SkipTransitions()
    {
        // Snaps the two smoothed fractions to the targets Update would otherwise approach
        // gradually.
        if (this.isSealedOff)
        {
            this.currentHoverFrac = 0f;
        }
        else
        {
            this.currentHoverFrac = (this.hoverIsOn ? 1f : this.idleFrac);
        }
        this.sealedOffLightFrac = ((!this.isSealedOff) ? 0f : 1f);
    }

    private void OnPlateEnter(Collider coll)
    {
        // The player only counts when above a point 0.66 below the plate's origin, which filters
        // out contact from below.
        if (coll == Globals.player.collider && Globals.player.transform.position.y > base.transform.position.y - 0.66f)
        {
            this.playerIsOnPlate = true;
            // A locked plate ignores the hover request, so a pressed plate does not re-hover when
            // the player returns.
            if (!this.isLocked)
            {
                this.hoverIsOn = true;
            }
        }
    }

    [Button]
    public void ForceDown()
    {
        if (!this.isDown)
        {
            this.SetPlateDown();
        }
    }

    [Button]
    public void ForceUp()
    {
        if (this.isDown)
        {
            this.SetPlateUp();
        }
    }

    private void SetPlateDown()
    {
        // The state is set before the lock and the event, so plateDown listeners already see the
        // plate locked when lockAfterUse is on.
        this.isDown = true;
        if (this.lockAfterUse)
        {
            this.Lock();
        }
        if (this.plateDown != null)
        {
            this.plateDown();
        }
        this.targetVeinsColor = this.veinsONColor;
        this.targetVeinsColor_Emission = this.veinsONColor_Emission;
        this.targetBackPlateColor = this.veinsBackgroundOnColor;
        this.targetVolLightColor = this.volumeLightOnColor;
        this.targetBackPlateColor_Emission = this.veinsBackgroundOnColor_Emission;
        if (this.volumeLightMaterialInstance)
        {
            // The light starts at 2.5 times its on colour as a flash. Update then lerps it down
            // toward the pulsing target.
            this.volumeLightMaterialInstance.color = this.volumeLightOnColor * 2.5f * this.volumeLightONScale;
        }
        this.timeSinceOnOrOff = 0f;
        this.animator.SetTrigger(this._activateTrigger);
        this.turnOnParticles.Play();
        // evtActivate fires only when the player is actually on the plate, so a ForceDown or a
        // guaranteed stomp from elsewhere skips it.
        if (this.playerIsOnPlate)
        {
            UniverseEvent.Trigger(this.evtActivate, this, "[unknown]");
        }
        if (this.audAdditionalEvent)
        {
            Audio.Play(this.audAdditionalEvent, this);
        }
    }

    private void SetPlateUp()
    {
        this.isDown = false;
        if (this.plateUp != null)
        {
            this.plateUp();
        }
    }

    private void OnPlateExit(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            this.playerIsOnPlate = false;
            // Raising the plate on exit happens only when it is unlocked, and with lockAfterUse
            // the plate is locked as soon as it goes down.
            if (!this.isLocked && this.isDown)
            {
                this.SetPlateUp();
            }
            if (!this.isLocked)
            {
                this.hoverIsOn = false;
            }
        }
    }

    /// <summary>
    /// allowInteraction is separate from isLocked. AllowInteraction() can make the plate stompable
    /// again while it is still locked, but Update still refuses to press a locked plate.
    /// </summary>
    public bool GetAllowInteraction()
    {
        return this.allowInteraction;
    }

    public void AllowInteraction()
    {
        this.allowInteraction = true;
    }

    public bool GetIsLocked()
    {
        return this.isLocked;
    }

    public void Unlock(bool forceUnlock = false)
    {
        if (this.stayLocked && !forceUnlock)
        {
            return;
        }
        // Restarting the timer opens the two-second window in which Update fades the colours back,
        // because after unlocking the isLocked condition no longer keeps the fade running.
        this.isLocked = false;
        this.allowInteraction = true;
        this.targetVeinsColor = this.veinsStartColor;
        this.targetVeinsColor_Emission = this.veinsStartColor_Emission;
        this.targetBackPlateColor = this.backPlateStartColor;
        this.targetVolLightColor = Color.black;
        this.targetBackPlateColor_Emission = this.backPlateStartColor_Emission;
        this.timeSinceOnOrOff = 0f;
        this.animator.SetTrigger(this._deactivateTrigger);
        if (this.isDown)
        {
            this.SetPlateUp();
        }
        // If the player is still standing on the plate when it unlocks, the hover resumes straight
        // away.
        this.hoverIsOn = this.playerIsOnPlate;
    }

    public void Lock()
    {
        this.isLocked = true;
        this.allowInteraction = false;
    }

    public void SetStompForceDisabled(bool b)
    {
        this.stompDisabled = b;
    }

    /// <summary>
    /// ShowHover checks isLocked, while IsStompEnabled checks allowInteraction; both are off when
    /// stomping is force-disabled or the plate is sealed.
    /// </summary>
    public bool ShowHover()
    {
        return !this.stompDisabled && (!this.isLocked && !this.isSealedOff);
    }

    public bool IsStompEnabled()
    {
        return !this.stompDisabled && (this.allowInteraction && !this.isSealedOff);
    }

    public bool AlwaysAllowForwardJumpingStomp()
    {
        return false;
    }

    public PlayerAnimation.StompType GetStompType()
    {
        return PlayerAnimation.StompType.standard;
    }

    public void SetIsSealedOff(bool s)
    {
        this.isSealedOff = s;
        this.HandleSealAudio(s);
    }

    private void HandleSealAudio(bool state)
    {
        // Without the global audio object, the flags are left unchanged, so the sound can still
        // play on a later call.
        if (AudioGlobals.instance == null)
        {
            return;
        }
        if (state)
        {
            // Each direction plays once and re-arms only when the opposite direction plays, so
            // repeated calls with the same state stay silent.
            if (!this.sealOnHasPlayed)
            {
                AudioGlobals.instance.GetGlobalEvents().PlayGlobalEvent(11, base.transform);
                this.sealOnHasPlayed = true;
                this.sealOffHasPlayed = false;
            }
        }
        else if (!this.sealOffHasPlayed)
        {
            AudioGlobals.instance.GetGlobalEvents().PlayGlobalEvent(10, base.transform);
            this.sealOffHasPlayed = true;
            this.sealOnHasPlayed = false;
        }
    }

    public void IStartedAStomp()
    {
        // The notice is kept only when useStompGuarantee is set. It lets the next stomp event
        // press the plate even if the player is not registered on it.
        if (this.useStompGuarantee)
        {
            this.iStartedAStomp = true;
        }
    }

    public bool GetIsSealedOff()
    {
        return this.isSealedOff;
    }

    private void Update()
    {
        if (this.isSealedOff)
        {
            // Lerping by deltaTime × 13 closes about 22% of the gap per frame at 60 fps,
            // approaching the target gradually without a fixed end time.
            this.currentHoverFrac = Mathf.Lerp(this.currentHoverFrac, 0f, Time.deltaTime * 13f);
        }
        else if (this.hoverIsOn)
        {
            this.currentHoverFrac = Mathf.Lerp(this.currentHoverFrac, 1f, Time.deltaTime * 13f);
        }
        else
        {
            this.currentHoverFrac = Mathf.Lerp(this.currentHoverFrac, this.idleFrac, Time.deltaTime * 7f);
        }
        if (this.isSealedOff)
        {
            // At 7 per second, dimming the volume light fully takes about 0.14 s.
            this.sealedOffLightFrac = Mathf.MoveTowards(this.sealedOffLightFrac, 1f, Time.deltaTime * 7f);
        }
        else
        {
            this.sealedOffLightFrac = Mathf.MoveTowards(this.sealedOffLightFrac, 0f, Time.deltaTime * 7f);
        }
        this.animator.SetFloat(this._hoverBlend, this.currentHoverFrac);
        this.timeSinceOnOrOff += Time.deltaTime;
        // Colour fading runs only during the two seconds after a switch, or while locked, so an
        // idle unlocked plate writes no colours.
        if (this.timeSinceOnOrOff < 2f || this.isLocked)
        {
            this.veinsMatInstance.color = Color.Lerp(this.veinsMatInstance.color, this.targetVeinsColor, Time.deltaTime * 10f);
            this.veinsMatInstance.SetColor(this.emissionColorId, Color.Lerp(this.veinsMatInstance.GetColor(this.emissionColorId), this.targetVeinsColor_Emission * 1.25f, Time.deltaTime * 10f));
            this.backPlateMatInstance.color = Color.Lerp(this.backPlateMatInstance.color, this.targetBackPlateColor, Time.deltaTime * 10f);
            this.backPlateMatInstance.SetColor(this.emissionColorId, Color.Lerp(this.backPlateMatInstance.GetColor(this.emissionColorId), this.targetBackPlateColor_Emission * (0.9f + 0.15f * Mathf.Sin(Time.time * 6f)), Time.deltaTime * 10f));
            if (this.volumeLightMaterialInstance)
            {
                Color a = Color.Lerp(this.volumeLightMaterialInstance.color, this.targetVolLightColor * this.volumeLightONScale * (1f + 0.1f * Mathf.Sin(Time.time * 2f)), Time.deltaTime * 3f * this.volumeLightONScale);
                // Full sealing (frac 1) blacks out the volume light whatever its target colour is.
                a *= 1f - this.sealedOffLightFrac;
                this.volumeLightMaterialInstance.color = a;
            }
            if (this.isLocked && !this.isSealedOff)
            {
                this.lampsColorFrac = Mathf.MoveTowards(this.lampsColorFrac, 1f, Time.deltaTime * 10f);
            }
            else
            {
                this.lampsColorFrac = Mathf.MoveTowards(this.lampsColorFrac, 0f, Time.deltaTime * 10f);
            }
            if (this.lightBulpMaterialInstance)
            {
                this.lightBulpMaterialInstance.SetColor(this._emission, Color.Lerp(this.lightBulpsStartColor, this.lampsONColor, this.lampsColorFrac));
                this.lightBulpMaterialInstance.color = Color.Lerp(Color.white, this.veinsONColor, this.lampsColorFrac);
            }
        }
        // The vein texture scrolls continuously at half a unit per second, whatever the plate's
        // state.
        this.veinsMatInstance.mainTextureOffset = new Vector2(0f, -Time.time * 0.5f);
        if (this.playerIsOnPlate)
        {
            // This runs every frame while the player is on the plate. Removal happens only once
            // the player's list actually contains this plate.
            Globals.player.AddInsideStompable(this);
        }
        else if (Globals.player.IsStompableOnList(this))
        {
            Globals.player.RemoveStompable(this);
        }
        if (this.orbContainingMe == null)
        {
            this.orbContainingMe = Universe.GetUniverseInParent(this).GetOrb();
        }
        // The stomp-start notice is cleared on every frame a stomp event is active, whether or not
        // the plate went down, so it lasts for a single stomp.
        if (Globals.player.GetStompEventActive())
        {
            if (!this.isLocked && !this.isDown && (this.playerIsOnPlate || this.iStartedAStomp) && !this.isSealedOff)
            {
                this.SetPlateDown();
            }
            this.iStartedAStomp = false;
        }
    }

    public Animator animator;

    public Transform plateObject;

    public Transform veins;

    public Color veinsONColor;

    public Color veinsONColor_Emission;

    public Color lampsONColor;

    public Renderer backPlate;

    public Color veinsBackgroundOnColor;

    public Color veinsBackgroundOnColor_Emission;

    public Renderer[] lightBulps;

    public bool lockAfterUse = true;

    public bool stayLocked;

    public CollisionEvents switchOffTrigger;

    public float idleFrac = 0.65f;

    private int _hoverBlend = Animator.StringToHash("_HoverBlend");

    private int _activateTrigger = Animator.StringToHash("_Activate");

    private int _deactivateTrigger = Animator.StringToHash("_Deactivate");

    private bool playerIsOnPlate;

    private bool isLocked;

    private bool isDown;

    private float timeSinceOnOrOff = 100f;

    private bool allowInteraction = true;

    public UniverseEvent evtActivate;

    public AudioSourceController audAdditionalEvent;

    public bool startAsSealedOff;

    private int emissionColorId = Shader.PropertyToID("_EmissionColor");

    public ParticleSystem turnOnParticles;

    public Renderer volumeLight;

    public float volumeLightONScale;

    private Orb orbContainingMe;

    private Renderer veinsRenderer;

    private Material veinsMatInstance;

    private Color veinsStartColor;

    private Color veinsStartColor_Emission;

    private Material backPlateMatInstance;

    private Color backPlateStartColor;

    private Color backPlateStartColor_Emission;

    private Material lightBulpMaterialInstance;

    private Color lightBulpsStartColor;

    private Material volumeLightMaterialInstance;

    private Color volumeLightOnColor;

    private Color targetVeinsColor;

    private Color targetVeinsColor_Emission;

    private Color targetBackPlateColor;

    private Color targetBackPlateColor_Emission;

    private Color targetVolLightColor;

    private bool isSealedOff;

    private int _emission;

    private bool hoverIsOn;

    private bool stompDisabled;

    private bool iStartedAStomp;

    private bool sealOnHasPlayed;

    private bool sealOffHasPlayed;

    public bool useStompGuarantee;

    private float currentHoverFrac;

    private float lampsColorFrac;

    private float sealedOffLightFrac;

    public delegate void PressurePlateEvents();
}
