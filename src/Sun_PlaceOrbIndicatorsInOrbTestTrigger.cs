/*
 * The first time the player enters this trigger, places three orbs into three containers and sets
 * the orbs-within-orbs indicator load states. This happens only while the teleport orb's parent is
 * not the bullet universe and the cloak orb's parent is not the sun universe. After one success
 * the trigger does nothing more.
 */
using UnityEngine;

public class Sun_PlaceOrbIndicatorsInOrbTestTrigger : MonoBehaviour
{
    public GuidReference    transversiumOrb_ref = null;
    public GuidReference    cloakOrb_ref = null;
    public GuidReference    teleportOrb_ref = null;
    public GuidReference    bulletUniverse_ref = null;
    public GuidReference    orbContainer1_ref = null;
    public GuidReference    orbContainer2_ref = null;
    public GuidReference    orbContainer3_ref = null;

    Orb                     transversiumOrb;
    Orb                     cloakOrb;
    Orb                     teleportOrb;
    Universe                bulletUniverse;
    Universe                sunUniverse;
    bool                    orbsAreSet = false;

    
    void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    void Start()
    {
        transversiumOrb = transversiumOrb_ref.gameObject.GetComponentNoAlloc<Orb>();
        cloakOrb = cloakOrb_ref.gameObject.GetComponentNoAlloc<Orb>();
        teleportOrb = teleportOrb_ref.gameObject.GetComponentNoAlloc<Orb>();
        bulletUniverse = bulletUniverse_ref.gameObject.GetComponentNoAlloc<Universe>();
        // The sun universe is whichever universe encloses this object in the hierarchy, not a GUID
        // reference.
        sunUniverse = Universe.GetUniverseInParent(gameObject);
    }
    
    void OnTriggerEnter(Collider other) 
    {
        if (orbsAreSet) return;

        if(other == Globals.player.collider)
            if(teleportOrb.GetParentUniverse() != bulletUniverse && cloakOrb.GetParentUniverse() != sunUniverse)
            {
                // Each container is looked up at the moment of use rather than cached in Start.
                orbContainer1_ref.gameObject.GetComponentNoAlloc<OrbContainer>().AttachOrb(transversiumOrb);
                orbContainer2_ref.gameObject.GetComponentNoAlloc<OrbContainer>().AttachOrb(cloakOrb);
                orbContainer3_ref.gameObject.GetComponentNoAlloc<OrbContainer>().AttachOrb(teleportOrb);
                OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, true);
                // Set only after all three orbs are attached, which blocks any repeat.
                orbsAreSet = true;
            }
    }
}
