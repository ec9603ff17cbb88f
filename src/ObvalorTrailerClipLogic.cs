/*
 * When the player enters this trigger, the code snaps the three orbs into their containers, turns
 * off initial warp points, sets the rain controller's dayOfTheDevsMode and asks the dynamic
 * loading system to ensure assets are loaded. Start resolves each GuidReference to its component.
 * When useDayOfTheDevs is set, it takes the transversium and cloak containers from the daydevs
 * references instead. OnTriggerEnter acts only once, guarded by orbsPlaced, and places each orb
 * through SetOrbInOrbContainer.
 */
using UnityEngine;

public class ObvalorTrailerClipLogic : MonoBehaviour
{
    public GuidReference transversiumOrb_ref;
    public GuidReference cloakOrb_ref;
    public GuidReference teleportOrb_ref;

    public GuidReference transversiumOrb_container_ref;
    public GuidReference cloakOrb_container_ref;
    public GuidReference teleportOrb_container_ref;

    public GuidReference daydevs_transversiumOrb_container_ref;
    public GuidReference daydevs_cloakOrb_container_ref;

    public GuidReference warpPoint_initial_trans_ref;
    public GuidReference warpPoint_initial_teleport_ref;
    public bool useDayOfTheDevs;

    private Orb transversiumOrb;
    private Orb cloakOrb;
    private Orb teleportOrb;

    private OrbContainer transversiumOrb_container;
    private OrbContainer cloakOrb_container;
    private OrbContainer teleportOrb_container;

    private WarpPoint warpPoint_initial_trans;
    private WarpPoint warpPoint_initial_teleport;

    private bool orbsPlaced = false;


    private void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    private void Start()
    {
        transversiumOrb = transversiumOrb_ref.gameObject.GetComponentNoAlloc<Orb>();
        cloakOrb = cloakOrb_ref.gameObject.GetComponentNoAlloc<Orb>();
        teleportOrb = teleportOrb_ref.gameObject.GetComponentNoAlloc<Orb>();

        // useDayOfTheDevs is read here in Start, so changing it later does not swap the containers
        // already resolved.
        if (!useDayOfTheDevs)
            transversiumOrb_container = transversiumOrb_container_ref.gameObject.GetComponentNoAlloc<OrbContainer>();
        else
            transversiumOrb_container = daydevs_transversiumOrb_container_ref.gameObject.GetComponentNoAlloc<OrbContainer>();

        if (!useDayOfTheDevs)
            cloakOrb_container = cloakOrb_container_ref.gameObject.GetComponentNoAlloc<OrbContainer>();
        else
            cloakOrb_container = daydevs_cloakOrb_container_ref.gameObject.GetComponentNoAlloc<OrbContainer>();

        if (!useDayOfTheDevs)
            teleportOrb_container = teleportOrb_container_ref.gameObject.GetComponentNoAlloc<OrbContainer>();
        else
            teleportOrb_container = teleportOrb_container_ref.gameObject.GetComponentNoAlloc<OrbContainer>();

        warpPoint_initial_trans = warpPoint_initial_trans_ref.gameObject.GetComponentNoAlloc<WarpPoint>();
        // The teleport warp point is resolved only outside Day of the Devs mode, and only the
        // non-Day of the Devs branch of the trigger uses it.
        if (!useDayOfTheDevs)
            warpPoint_initial_teleport = warpPoint_initial_teleport_ref.gameObject.GetComponentNoAlloc<WarpPoint>();
    }

    private void OnTriggerEnter(Collider other)
    {
        // orbsPlaced makes the placement happen at most once for this component; every later entry
        // returns at once.
        if (orbsPlaced)
            return;

        // Only the player's collider starts the placement; any other collider entering is ignored.
        if (other == Globals.player.collider)
        {
            if (!useDayOfTheDevs)
            {
                // The flag is set before the orbs move, so a re-entrant trigger during placement
                // also returns early.
                orbsPlaced = true;
                SetOrbInOrbContainer(transversiumOrb, transversiumOrb_container);
                SetOrbInOrbContainer(cloakOrb, cloakOrb_container);
                SetOrbInOrbContainer(teleportOrb, teleportOrb_container);


                warpPoint_initial_trans.ActivateWarpPoint(false);
                warpPoint_initial_teleport.ActivateWarpPoint(false);

                RainController.instance.dayOfTheDevsMode = true;
            }
            else
            {
                // This branch sets the same mode flag and places the same three orbs, but it
                // leaves the teleport warp point untouched.
                RainController.instance.dayOfTheDevsMode = true;
                orbsPlaced = true;
                SetOrbInOrbContainer(transversiumOrb, transversiumOrb_container);
                SetOrbInOrbContainer(cloakOrb, cloakOrb_container);
                SetOrbInOrbContainer(teleportOrb, teleportOrb_container);


                warpPoint_initial_trans.ActivateWarpPoint(false);
                // Not present in Day of the Devs. 

                // Make sure our assets are loaded
            }
            // Runs after either branch, once per placement.
            Globals.instance.dynamicLoadingSystem.EnsureAssetsLoaded();


        }
    }

    /// <summary>
    /// Moves an orb out of whatever container holds it and into the given one. It then snaps the
    /// orb to the container's attach point, makes it follow that point, and marks it placed.
    /// </summary>
    private void SetOrbInOrbContainer(Orb orb, OrbContainer container)
    {
        // An orb with no current container skips the release, so ReleaseOrb is only called on a
        // container that exists.
        if (orb.GetCurrentOrbContainer())
            orb.GetCurrentOrbContainer().ReleaseOrb();

        container.AttachOrb(orb);

        // The position is written directly, and the orb is also set to follow the attach point
        // from then on.
        orb.transform.position = container.orbAttachPos.position;
        orb.SetTransformToFollow(container.orbAttachPos);

        orb.SetOrbIsPlaced();
    }
}
