/*
 * Handles the logic of one flag pole. In Awake it spawns a visual prefab, chosen by meshID, next
 * to itself and hides its own renderers. A player touch is accepted only if several gates pass. It
 * then fires poleTouched at once. The graphics call SendPoleActivatedEvent later, when the ring
 * turns white. Reset puts the pole back to untouched; the resetting flag stays set until the
 * graphics report that their reset cool-down has ended.
 */
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class KeyHiveFlagPole : MonoBehaviour
{
    public delegate void FlagPoleEvent(KeyHiveFlagPole pole);

    public event FlagPoleEvent poleActivated;
    public event FlagPoleEvent poleTouched;

    public event FlagPoleEvent timedOut;

    public Renderer poleRenderer;
    public int meshID;

    public Color baseColor = Color.white;

    public List<GameObject> prefabs;

    /// <summary>
    /// Not read by the logic below.
    /// </summary>
    public float time = 4.0f;

    public bool playResetSounds;

    public Renderer codeLightRenderer;

    //if we are making a transparent pole, flip this on and give it a rotation

    public bool setRotationOnCirlce;
    public Vector3 rotationToSetOnCirlce;

    public UniverseEvent activationSound;
    public UniverseEvent resetSound;
    public UniverseEvent backUpFromSand;

    [Space] public RumbleSettings rumbleTouch;
    public RumbleSettings rumbleActivate;

    private InvisibleBridge invisibleBridge;


    private KeyFlagPoleGfx flagPoleGfx;

    public KeyFlagPoleGfx FlagPoleGFX
    {
        get { return flagPoleGfx; }
    }

    private Material codeLightRendererMatInstance;
    private Color codeLightStartColor;

    bool isActivated;
    bool resetting;
    float timer;
    bool finished;
    private Transform keyHiveTransform;

    private bool activationActive = true;

    void Awake()
    {
        var clone = Instantiate(prefabs[meshID]);
        clone.transform.parent = transform.parent;
        clone.transform.SetSiblingIndex(transform.GetSiblingIndex());
        clone.transform.position = transform.position;
        // The clone takes this object's parent, sibling slot, position, local rotation and local
        // scale, so it sits exactly where the pole was placed.
        clone.transform.localRotation = transform.localRotation;
        clone.transform.localScale = transform.localScale;

        flagPoleGfx = clone.GetComponentNoAlloc<KeyFlagPoleGfx>();
        flagPoleGfx.SetFlagPoleLogic(this);

        if (setRotationOnCirlce)
        {
            flagPoleGfx.circleRenderer.transform.localRotation = Quaternion.Euler(rotationToSetOnCirlce);
        }

        GetComponent<Renderer>().enabled = false;

        poleRenderer.enabled = false;

        if (codeLightRenderer)
        {
            codeLightRendererMatInstance = new Material(codeLightRenderer.sharedMaterial);
            codeLightRenderer.sharedMaterial = codeLightRendererMatInstance;
            codeLightStartColor = codeLightRendererMatInstance.GetColor("_EmissionColor");
        }
    }

    void Start()
    {
        invisibleBridge = GetComponent<InvisibleBridge>();
    }

    void OnDestroy()
    {
        if (codeLightRendererMatInstance)
        {
            Object.Destroy(codeLightRendererMatInstance);
        }
    }

    public void SetLoad_Finished()
    {
        flagPoleGfx.SetLoad_Finished();

        finished = true;
        // Marking the pole activated and finished makes touches ignored and stops Update.
        isActivated = true;
    }

    public void EnableActivation()
    {
        activationActive = true;
    }

    public void DisableActivation()
    {
        activationActive = false;
    }

    public void TurnOnCodeLight()
    {
        if (codeLightRenderer)
        {
            codeLightRendererMatInstance.SetColor("_EmissionColor", Color.white);
        }
    }

    public void TurnOffCodeLight()
    {
        if (codeLightRenderer)
        {
            codeLightRendererMatInstance.SetColor("_EmissionColor", codeLightStartColor);
        }
    }

    public void PlayResetSound()
    {
        UniverseEvent.Trigger(resetSound, this);
    }

    public void PlayBackUpFromSandSound()
    {
        UniverseEvent.Trigger(backUpFromSand, this);
    }

    public void SetHive(Transform hive)
    {
        keyHiveTransform = hive;
    }

    public Transform GetKeyHive()
    {
        return keyHiveTransform;
    }

    void OnTriggerEnter(Collider coll)
    {
        // A touch is accepted only when the pole is not activated and not resetting. Activation
        // must be enabled, and the graphics must be out of their reset cool-down. A pole with an
        // InvisibleBridge also needs the player to carry a Transversium orb. Only the player's own
        // collider activates it.
        if (isActivated == true && resetting == false)
        {
            return;
        }

        if (!activationActive)
        {
            return;
        }

        if (invisibleBridge)
        {
            if (Globals.player.GetCarriedOrb() == null ||
                Globals.player.GetCarriedOrb().orbAbility != OrbAbility.OrbAbilityTypes.Transversium)
            {
                return;
            }
        }

        if (resetting == true)
        {
            return;
        }

        if (flagPoleGfx.IsResetActive())
        {
            return;
        }

        if (coll == Globals.player.collider)
        {
            isActivated = true;
            flagPoleGfx.ActivateAntenna();

            if (poleTouched != null)
            {
                poleTouched(this);
            }

            RumbleManager.Rumble(rumbleTouch, gameObject);

            UniverseEvent.Trigger(activationSound, this);
        }
    }

    /// <summary>
    /// Called by KeyFlagPoleGfx when the ring turns white, about 0.62 s after the touch.
    /// </summary>
    public void SendPoleActivatedEvent()
    {
        if (poleActivated != null)
        {
            poleActivated(this);
        }
    }

    public void Reset()
    {
        resetting = true;
        isActivated = false;
        finished = false;
        timer = 0;
        // The graphics ignore this if their reset is already running.
        flagPoleGfx.ResetAntenna();
    }

    void Update()
    {
        if (finished == true)
        {
            return;
        }

        //prevent player from resetting themselves in one frame??
        if (resetting == true && flagPoleGfx.IsResetActive() == false)
        {
            resetting = false;
        }


        if (isActivated == true)
        {
            // At 2 per second the touch rumble is followed by the activation rumble 0.5 s later.
            // After that, finished stops further updates until Reset.
            timer += Time.deltaTime * 2.0f;

            if (timer >= 1.0f)
            {
                RumbleManager.Rumble(rumbleActivate, gameObject);

                finished = true;
            }
        }
    }
}
