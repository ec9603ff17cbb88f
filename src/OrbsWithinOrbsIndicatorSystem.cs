/*
 * Records which of four orbs the player has ever carried and, after every frame, shows small
 * indicator meshes on each orb for the carried orbs whose parent universe is that orb's universe.
 * Flags latch true in LateUpdate and are only reset through SetLoad_OrbsHasBeenCarriedStates.
 * SetIndicators hides all of an orb's indicators, then places the matching ones on children of a
 * layout transform chosen by how many apply.
 */
using UnityEngine;

public class OrbsWithinOrbsIndicatorSystem : MonoBehaviour {
    public Orb          transversiumOrb;
    public Orb          cloakOrb;
    public Orb          teleportOrb;
    public Orb          bulletOrb;

    public Vector3      indicatorsStartScale;


    bool transversiumOrbHasBeenCarried  = false;
    bool cloakOrbHasBeenCarried         = false;
    bool teleportOrbHasBeenCarried      = false;
    bool bulletOrbHasBeenCarried        = false;

    /// <summary>
    /// Set in Awake, so the last instance to wake is the one other code reaches.
    /// </summary>
    public static OrbsWithinOrbsIndicatorSystem instance;

    void Awake() {
        instance = this;
    }

    /// <summary>
    /// Overwrites all four flags; arguments left out default to false and so clear those flags.
    /// </summary>
    public void SetLoad_OrbsHasBeenCarriedStates(bool transversium, bool cloak = false, bool teleport = false, bool bullet = false) {
        transversiumOrbHasBeenCarried   = transversium;
        cloakOrbHasBeenCarried          = cloak;
        teleportOrbHasBeenCarried        = teleport;
        bulletOrbHasBeenCarried         = bullet;
    }

    /// <summary>
    /// Matches by reference; a null orb or any orb other than the four fields returns false, as
    /// does a matching orb whose flag is not set.
    /// </summary>
    public bool HasBeenCarried(Orb orb) {
        if (transversiumOrbHasBeenCarried && orb == transversiumOrb) {
            return true;
        }
        if (cloakOrbHasBeenCarried && orb == cloakOrb) {
            return true;
        }
        if (teleportOrbHasBeenCarried && orb == teleportOrb) {
            return true;
        }
        if (bulletOrbHasBeenCarried && orb == bulletOrb) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Orbs with no graphics controller or an empty indicator list are skipped entirely, leaving
    /// their indicators untouched.
    /// </summary>
    void SetIndicators(Orb orb) {
        OrbGraphics graphics = orb.GetOrbGraphicsController();
        if (graphics == null || graphics.indicators.Count == 0) {
            return;
        }

        int numIndicators   = 0;
        bool hasCloak       = false;
        bool hasTransversium= false;
        bool hasBullet      = false;
        bool hasTeleport    = false;

        // An orb counts when its parent universe equals the universe of the orb being decorated
        // and it has been carried.
        if (cloakOrb.GetParentUniverse() == orb.GetUniverse() && cloakOrbHasBeenCarried) {
            numIndicators++;
            hasCloak = true;
        }
        if (transversiumOrb.GetParentUniverse() == orb.GetUniverse() && transversiumOrbHasBeenCarried) {
            numIndicators++;
            hasTransversium = true;
        }
        if (teleportOrb.GetParentUniverse() == orb.GetUniverse() && teleportOrbHasBeenCarried) {
            numIndicators++;
            hasTeleport = true;
        }
        if (bulletOrb.GetParentUniverse() == orb.GetUniverse() && bulletOrbHasBeenCarried) {
            numIndicators++;
            hasBullet = true;
        }

        // Every indicator is hidden first, so indicators for orbs that left this universe
        // disappear.
        for (int i = 0; i < graphics.indicators.Count; i++) {
            MeshRenderer renderer = graphics.indicators[i];
            if (renderer.enabled) {
                renderer.enabled = false;
            }
        }

        if (numIndicators == 0) {
            return;
        }

        // Layout transforms exist for one, two or three indicators; their children supply the slot
        // positions.
        Transform positions = null;
        if (numIndicators == 1) {
            positions = orb.orbWithinOrbs_oneTransforms;
        }
        if (numIndicators == 2) {
            positions = orb.orbWithinOrbs_twoTransforms;
        }
        if (numIndicators == 3) {
            positions = orb.orbWithinOrbs_threeTransforms;
        }

        // Each pass places the first remaining flag in the fixed order transversium, cloak,
        // bullet, teleport at child i. With cloak and bullet counted, the two-slot layout is used:
        // cloak gets child 0, bullet child 1. Indices 0 to 3 are fixed per orb type, so the
        // indicator list needs an entry for each type that can appear.
        for (int i = 0; i < numIndicators; i++) {
            if (hasTransversium) {
                graphics.indicators[0].enabled              = true;
                graphics.indicators[0].transform.position   = positions.GetChild(i).position;
                hasTransversium                             = false;
            }
            else if (hasCloak) {
                graphics.indicators[1].enabled              = true;
                graphics.indicators[1].transform.position   = positions.GetChild(i).position;
                hasCloak                                    = false;
            }
            else if (hasBullet) {
                graphics.indicators[2].enabled              = true;
                graphics.indicators[2].transform.position   = positions.GetChild(i).position;
                hasBullet                                   = false;
            }
            else if (hasTeleport) {
                graphics.indicators[3].enabled              = true;
                graphics.indicators[3].transform.position   = positions.GetChild(i).position;
                hasTeleport                                 = false;
            }
        }
    }

    void LateUpdate() {
        // Flags only ever go from false to true here, from whatever orb the player is holding this
        // frame.
        if (transversiumOrbHasBeenCarried == false && Globals.player.GetCarriedOrb() == transversiumOrb) {
            transversiumOrbHasBeenCarried = true;
        }
        if (cloakOrbHasBeenCarried == false && Globals.player.GetCarriedOrb() == cloakOrb) {
            cloakOrbHasBeenCarried = true;
        }
        if (teleportOrbHasBeenCarried == false && Globals.player.GetCarriedOrb() == teleportOrb) {
            teleportOrbHasBeenCarried = true;
        }
        if (bulletOrbHasBeenCarried == false && Globals.player.GetCarriedOrb() == bulletOrb) {
            bulletOrbHasBeenCarried = true;
        }

        // All four orbs are refreshed every frame.
        SetIndicators(transversiumOrb);
        SetIndicators(cloakOrb);
        SetIndicators(teleportOrb);
        SetIndicators(bulletOrb);
    }
}
