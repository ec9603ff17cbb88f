/*
 * Opens a bridge station's door in FixedUpdate by turning its collider into a trigger. It opens
 * while the player carries an unlocked Transversium orb and, if an orb switch is assigned, an orb
 * sits on it. Otherwise the collider goes back to solid. Switch events drive the animator's
 * _isOpen flag, socket sounds, the reveal trigger and the fade logic. DisableCollisionHandling
 * freezes the door in its current state.
 */
using UnityEngine;
using UnityEngine.AI;

public class InvisibleBridgeStation : MonoBehaviour
{
    public Collider door;
    public NavMeshObstacle navMeshObstacle;

    public Animator optionalStationAnimator;
    public OrbSwitch optionalOrbSwitch;

    private int _isOpen = Animator.StringToHash("_isOpen");

    public RevealObjectTrigger revealObjectTriggerToToggle;

    public FadeTransversiumLogic fadeTransversiumLogic;

    void Awake()
    {
        if( optionalStationAnimator)
        {
            optionalStationAnimator.keepAnimatorStateOnDisable = true;
        }
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    Orb orbContainingMe;
    bool collisionDoorIsOpen;
    bool collisionHandlingDisabled;
    public bool advancedRules = false;

     
    void Start()
    {
        door.enabled = true;
        CloseDoor();

        if (optionalStationAnimator)
        {
            if (optionalOrbSwitch)
            {
                // Subscribes to the switch only when both the animator and the switch are
                // assigned; without them orbOnSwitch stays false.
                optionalOrbSwitch.orbAttached += OrbOnSwitch;
                optionalOrbSwitch.orbDetached += OrbRemovedFromSwitch;
                
                optionalStationAnimator.SetBool(_isOpen, false);
            }

            if (revealObjectTriggerToToggle)
            {
                revealObjectTriggerToToggle.SetTriggerEnabled(false);
            }
        }
    }



    bool orbOnSwitch;


    public AudioSourceController audSocketOpen;
    public AudioSourceController audSocketClose;

    /// <summary>
    /// Does the same as removing the orb from the switch and can be called from outside.
    /// </summary>
    public void TurnOffEmitter()
    {
        orbOnSwitch = false;
        optionalStationAnimator.SetBool(_isOpen, false);

        if (optionalStationAnimator)
        {
            Audio.Play(audSocketClose, this);
        }

        if (revealObjectTriggerToToggle)
        {
            revealObjectTriggerToToggle.SetTriggerEnabled(false);
        }


        this.fadeTransversiumLogic.StartFadeOut();


    }

    void OrbOnSwitch()
    {
        orbOnSwitch = true;
        optionalStationAnimator.SetBool(_isOpen, true);

        if (optionalStationAnimator)
        {
            Audio.Play(audSocketOpen, this);
        }

        if (revealObjectTriggerToToggle)
        {
            revealObjectTriggerToToggle.SetTriggerEnabled(true);
        }


        this.fadeTransversiumLogic.StartFadeIn();

    }

    void OrbRemovedFromSwitch()
    {
        orbOnSwitch = false;
        optionalStationAnimator.SetBool(_isOpen, false);

        if (optionalStationAnimator)
        {
            Audio.Play(audSocketClose, this);
        }

        if (revealObjectTriggerToToggle)
        {
            revealObjectTriggerToToggle.SetTriggerEnabled(false);
        }


        this.fadeTransversiumLogic.StartFadeOut();

    }

    public bool BridgeStationIsActive()
    {
        // A station without a switch counts as always active.
        if (optionalOrbSwitch == null) return true;

        return orbOnSwitch;
    }

    void CloseDoor()
    {
        collisionDoorIsOpen = false;
        door.isTrigger = false;
    }
    public void OpenDoor()
    {
        collisionDoorIsOpen = true;
        door.isTrigger = true;
    }

    public void DisableCollisionHandling()
    {
        collisionHandlingDisabled = true;
    }

    void FixedUpdate()
    {
        // Looks up the owning orb each tick until one is found.
        if (orbContainingMe == null)
        {
            Universe myUniverse = Universe.GetUniverseInParent(this);
            orbContainingMe = myUniverse.GetOrb();
        }

        if (collisionHandlingDisabled == false)
        {
            if (collisionDoorIsOpen == false)
            {
                if ((Globals.player.GetCarriedOrb() != null) == true && Globals.player.GetCarriedOrb().orbAbility == OrbAbility.OrbAbilityTypes.Transversium && Globals.player.GetCarriedOrb().IsAbilityUnlocked())
                {
                    if (optionalOrbSwitch == null || orbOnSwitch)
                    {
                        OpenDoor();
                        // The return skips the close check for the tick in which the door opens.
                        return;
                    }
                }
            }

            if (collisionDoorIsOpen == true)
            {
                // Closes when there is no orb, it is not Transversium, its ability is locked, or a
                // required switch is empty.
                if ((Globals.player.GetCarriedOrb() == null) == true || Globals.player.GetCarriedOrb().orbAbility != OrbAbility.OrbAbilityTypes.Transversium || Globals.player.GetCarriedOrb().IsAbilityUnlocked() == false || (optionalOrbSwitch != null && !orbOnSwitch))
                {
                    CloseDoor();
                }
            }
        }
    }
}
