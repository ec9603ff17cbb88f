/*
 * Drives a floor plate that goes down while the player or a bot stands on it and comes up when
 * they leave, switching a light material, a glow sprite and animator triggers. Occupancy comes
 * from two CollisionEvents triggers: one on the plate for entering and a separate one for leaving.
 * Update turns occupancy into down or up transitions, but only while the plate is unlocked. By
 * default the plate locks itself on going down and stays down until Unlock is called. Listeners
 * subscribe to plateDown and plateUp.
 */
using UnityEngine;

public class PressurePlate : MonoBehaviour
{
    public event PressurePlate.PressurePlateEvents plateDown;

    public event PressurePlate.PressurePlateEvents plateUp;

    private void Awake()
    {
        this.moverLayer = LayerMask.NameToLayer("Mover");
        this.botLayer = LayerMask.NameToLayer("Bot");
    }

    private void Start()
    {
        this.anim.keepAnimatorStateOnDisable = true;
        // Both targets must carry a CollisionEvents component. Entering is sensed on the plate,
        // but leaving is sensed on switchOffTrigger, so the leave area can differ from the step-on
        // area.
        this.plateObject.GetComponent<CollisionEvents>().OnTriggerEnterEvent += this.OnPlateEnter;
        this.switchOffTrigger.GetComponent<CollisionEvents>().OnTriggerExitEvent += this.OnPlateExit;
        this.lightRend = this.lightBulb.GetComponent<MeshRenderer>();
        this.lightRend.material = this.lightOff;
        this.glowSprite.SetActive(false);
    }

    /// <summary>
    /// ForceDown and ForceUp ignore isLocked and occupancy, and act only when the state actually
    /// changes. After ForceUp on a locked plate, Update will not press it again until it is
    /// unlocked.
    /// </summary>
    public void ForceDown()
    {
        if (!this.isDown)
        {
            this.SetPlateDown();
        }
    }

    public void ForceUp()
    {
        if (this.isDown)
        {
            this.SetPlateUp();
        }
    }

    private void SetPlateDown()
    {
        this.lightRend.material = this.lightOn;
        this.glowSprite.SetActive(true);
        this.anim.SetTrigger("_StepOn");
        this.isDown = true;
        // Setting isLocked here does not swap the glow material the way Lock() does.
        if (this.lockAfterUse)
        {
            this.isLocked = true;
        }
        if (this.plateDown != null)
        {
            this.plateDown();
        }
        // When no down-sound controller is assigned, the plate raises evtActivate instead.
        // Otherwise it only plays the sound.
        if (this.plateDownAud == null)
        {
            UniverseEvent.Trigger(this.evtActivate, this, "[unknown]");
            return;
        }
        Audio.Play(this.plateDownAud, this);
    }

    private void SetPlateUp()
    {
        this.lightRend.material = this.lightOff;
        this.glowSprite.SetActive(false);
        this.anim.SetTrigger("_StepOff");
        this.isDown = false;
        if (this.plateUp != null)
        {
            this.plateUp();
        }
    }

    /// <summary>
    /// Reports only the bot flag; a player on the plate is not counted here.
    /// </summary>
    public bool GetISBotOnPlateCounter()
    {
        return this.botIsOnPlate;
    }

    private void OnPlateEnter(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            this.playerIsOnPlate = true;
            return;
        }
        // If a specific bot collider is assigned, only that collider counts as a bot. Otherwise
        // any collider on the "Bot" layer does.
        if (this.useSpecificBotCollider != null)
        {
            if (coll == this.useSpecificBotCollider)
            {
                this.botIsOnPlate = true;
                return;
            }
        }
        else if (this.botLayer == coll.gameObject.layer)
        {
            this.botIsOnPlate = true;
        }
    }

    private void OnPlateExit(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            this.playerIsOnPlate = false;
            // The up sound plays whenever a tracked occupant leaves, even if the plate stays down
            // because it is locked or the other occupant is still on it.
            Audio.Play(this.plateUpAud, this);
            return;
        }
        if (this.useSpecificBotCollider != null)
        {
            if (coll == this.useSpecificBotCollider)
            {
                this.botIsOnPlate = false;
                Audio.Play(this.plateUpAud, this);
                return;
            }
        }
        else if (this.botLayer == coll.gameObject.layer)
        {
            this.botIsOnPlate = false;
            Audio.Play(this.plateUpAud, this);
        }
    }

    public void Lock()
    {
        this.isLocked = true;
        // Marks the lock visually by giving the glow sprite's renderer a shared locked material.
        this.glowSprite.GetComponentNoAlloc<Renderer>().sharedMaterial = this.lockedGlowMaterial;
    }

    public void Unlock(bool forceUnlock)
    {
        // With stayLocked set, only a call with forceUnlock true releases the plate.
        if (this.stayLocked && !forceUnlock)
        {
            return;
        }
        this.isLocked = false;
        // Only the player is checked here. If a bot is still on the plate, Update presses it down
        // again on the next frame.
        if (this.isDown && !this.playerIsOnPlate)
        {
            this.SetPlateUp();
        }
    }

    private bool IsSomethingOnPlate()
    {
        return this.playerIsOnPlate || this.botIsOnPlate;
    }

    private void Update()
    {
        // Both branches require the plate to be unlocked, so a locked plate keeps whichever state
        // it had when it was locked.
        if (!this.isLocked && this.isDown && !this.IsSomethingOnPlate())
        {
            this.SetPlateUp();
            return;
        }
        if (!this.isLocked && !this.isDown && this.IsSomethingOnPlate())
        {
            this.SetPlateDown();
        }
    }

    public Transform plateObject;

    public bool lockAfterUse = true;

    public bool stayLocked;

    public CollisionEvents switchOffTrigger;

    public Collider useSpecificBotCollider;

    private Renderer gfxRenderer;

    private bool playerIsOnPlate;

    private bool isLocked;

    private bool isDown;

    public Animator anim;

    public Material lightOn;

    public Material lightOff;

    public GameObject lightBulb;

    private MeshRenderer lightRend;

    public GameObject glowSprite;

    public Material lockedGlowMaterial;

    [Header("Audio")]
    public UniverseEvent evtActivate;

    public AudioSourceController plateDownAud;

    public AudioSourceController plateUpAud;

    private int moverLayer;

    private int botLayer;

    private bool botIsOnPlate;

    public delegate void PressurePlateEvents();
}
