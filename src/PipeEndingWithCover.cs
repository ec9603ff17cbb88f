/*
 * End segment that queues arriving orbs and releases them one at a time into a covered container.
 * Each orb handed in goes straight into a three-slot cache and is detached from its pipe system. A
 * 0.3 s delay starts when an orb is cached, the cover is fully closed, and the player either holds
 * no orb or carries one fully. After the delay, the oldest cached orb is put in the container and
 * the cover opens. The orb's visuals return one frame later, and visuals of any orb in
 * disableGfxWhenInThisPipe are kept hidden.
 */
using UnityEngine;

public class PipeEndingWithCover : Pipe {
    public OrbSwitchForLiftAnimation orbContainerWithCover;
    public Pipe disableGfxWhenInThisPipe;

    int orbsCachedCount;
    Orb[] orbsCached;

    /// <summary>
    /// The cover is closed on the first Update.
    /// </summary>
    bool firstFrame = true;
    bool takeOrbFromCacheTimerActive;
    float takeOrbFromCacheTimer;
    Orb enableThisOrbsGfxNextFrame;

    protected override void Start() {
        base.Start();
        orbsCached = new Orb[3];
    }

    void AddOrbToContainer(Orb orb) {
        orb.SetTransformToFollow(null);
        orb.transform.position = orbContainerWithCover.orbContainer.orbAttachPos.position;
        orbContainerWithCover.orbContainer.AttachOrb(orb);
        orb.SetTransformToFollow(orbContainerWithCover.orbContainer.orbAttachPos);
        orb.transform.position = orbContainerWithCover.orbContainer.orbAttachPos.position;
        orbContainerWithCover.Open();
    }

    /// <summary>
    /// Fills the first free slot. If all three are taken, the orb is not stored and the count is
    /// unchanged.
    /// </summary>
    void AddOrbToCache(Orb orb) {
        for (int i = 0; i < orbsCached.Length; i++) {
            if (orbsCached[i] == null) {
                orbsCached[i] = orb;
                orbsCachedCount++;
                break;
            }
        }
    }

    /// <summary>
    /// First in, first out: returns slot 0, shifts slot 1 to 0 and slot 2 to 1, and clears slot 2.
    /// The caller only calls this with a count above zero.
    /// </summary>
    Orb TakeOrbFromCache() {
        var orb = orbsCached[0];
        ShiftsOrbsInCache(1);
        ShiftsOrbsInCache(2);
        orbsCachedCount--;
        return orb;
    }

    void ShiftsOrbsInCache(int index) {
        orbsCached[index - 1] = orbsCached[index];
        orbsCached[index] = null;
    }

    void Update() {

        // Runs the shared segment step, which here reaches the empty UpdateOrbPosition.
        base.Update();

        if (firstFrame) {
            orbContainerWithCover.Close();
            firstFrame = false;
        }

        // Visuals of the orb placed last frame are switched back on.
        if (enableThisOrbsGfxNextFrame != null) {
            enableThisOrbsGfxNextFrame.GetOrbVisuals().gameObject.SetActive(true);
            enableThisOrbsGfxNextFrame = null;
        }

        if (disableGfxWhenInThisPipe.GetOrbInsidePipe() != null) {
            disableGfxWhenInThisPipe.GetOrbInsidePipe().GetOrbVisuals().gameObject.SetActive(false);
        }

        if (orbInsideSegment) {
            AddOrbToCache(orbInsideSegment);
            // The orb's scale is reset to 1 before it waits in the cache.
            orbInsideSegment.transform.localScale = Vector3.one;
            orbInsideSegment.SetCurrentPipeSystem(null);
            orbInsideSegment = null;
        }

        if (!takeOrbFromCacheTimerActive
            && orbContainerWithCover.IsFullyClosed()
            && orbsCachedCount > 0) {

            if (Globals.player.IsOrbFullyCarried() ||
                Globals.player.GetCarriedOrb() == null) {
                // While the timer runs, these conditions are not checked again.
                takeOrbFromCacheTimerActive = true;
                takeOrbFromCacheTimer = 0f;
            }
        }

        if (takeOrbFromCacheTimerActive) {
            takeOrbFromCacheTimer += Time.deltaTime;
            if (takeOrbFromCacheTimer > 0.3f) {
                var orb = TakeOrbFromCache();
                enableThisOrbsGfxNextFrame = orb;
                AddOrbToContainer(orb);
                takeOrbFromCacheTimerActive = false;
            }
        }
    }

    /// <summary>
    /// No movement here: arriving orbs are cached in Update.
    /// </summary>
    protected override void UpdateOrbPosition(float dt) { }
}
