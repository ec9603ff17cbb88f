/*
 * The first time the player enters this trigger, this brings a cloak toggle object to the wanted
 * cloaked state. It waits for scenes to load, then resolves the cloak orb and, if the reference
 * resolves, the toggle object. On entry it fires either the orb's remote cloak toggle or only the
 * referenced object's toggle.
 */
using UnityEngine;

public class SyncCloakBlocksTrigger : MonoBehaviour
{
    public GuidReference cloakOrbGlobalRef;

    public GuidReference cloakToggleObject_ref;
    public CloakToggleObject cloakToggleObject;

    public bool onlyToggleReferenceObject;

    bool hasTriggered;
    public bool shouldBeCloaked = true;

    Orb cloakOrb;
    OrbCloakAbility orbCloakAbility;

    void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    void Start()
    {
        cloakOrb = cloakOrbGlobalRef.gameObject.GetComponentNoAlloc<Orb>();
        orbCloakAbility = cloakOrb.orbAbilityComponent.cloakOrbAbility;

        if (cloakToggleObject_ref.gameObject != null)
        {
            cloakToggleObject = cloakToggleObject_ref.gameObject.GetComponentNoAlloc<CloakToggleObject>();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        // Fires at most once, and the flag is set only when the player enters, so other colliders
        // never use it up.
        if (hasTriggered)
            return;
        
        if(other == Globals.player.collider)
        {
            hasTriggered = true;
            if (cloakToggleObject.IsCloaked() != shouldBeCloaked)
            {
                if (!onlyToggleReferenceObject)
                {
                    orbCloakAbility.RemoteActivateCloakToggle();
                }
                else
                {
                    cloakToggleObject.OnToggle();
                }
            }
        }
    }
}
