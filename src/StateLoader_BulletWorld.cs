/*
 * Forces three orbs into fixed containers for the stolen-by-mega-puzzle state. Awake hands the
 * component to SceneActivator. Start then resolves each orb from its GuidReference.
 * SetStolenByMegaPuzzle reads the orbs that Start cached, so it must run after Start.
 */
using UnityEngine;

public class StateLoader_BulletWorld : MonoBehaviour
{
    public OrbContainer orbContainerCloak;
    public OrbContainer orbContainerTransversium;
    public OrbContainer orbContainerTeleport;
    [Space]
    public GuidReference cloakOrb_ref;
    public GuidReference transversiumOrb_ref;
    public GuidReference teleportOrb_ref;

    /// <summary>
    /// These fields are filled only in Start. They stay null until then.
    /// </summary>
    private Orb cloakOrb;
    private Orb transversiumOrb;
    private Orb teleportOrb;


    private void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    private void Start()
    {
        cloakOrb = cloakOrb_ref.gameObject.GetComponentNoAlloc<Orb>();
        transversiumOrb = transversiumOrb_ref.gameObject.GetComponentNoAlloc<Orb>();
        teleportOrb = teleportOrb_ref.gameObject.GetComponentNoAlloc<Orb>();


    }

    public void SetStolenByMegaPuzzle()
    {
        // Each orb is paired with its own container: cloak to cloak, transversium to transversium,
        // teleport to teleport.
        SetOrbInOrbContainer(cloakOrb, orbContainerCloak);
        SetOrbInOrbContainer(transversiumOrb, orbContainerTransversium);
        SetOrbInOrbContainer(teleportOrb, orbContainerTeleport);
    }

    private void SetOrbInOrbContainer(Orb orb, OrbContainer container)
    {
        //first check if the orb is still in another container and release it
        if(orb.GetCurrentOrbContainer())
        {
            orb.GetCurrentOrbContainer().ReleaseOrb();
        }
        container.AttachOrb(orb);
        // The orb snaps to the anchor before it starts following it, so it is already in place on
        // the first follow.
        orb.transform.position = container.orbAttachPos.position;

        orb.SetTransformToFollow(container.orbAttachPos);
        orb.SetOrbIsPlaced();
    }
}
