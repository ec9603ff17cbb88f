/*
 * Keeps a fixed pool of looping drone sounds and attaches them to moving drones in the scene.
 * Start clones the audio template poolSize times and subscribes to the active, inactive and
 * disable-all events, whose handlers claim or release slots in the drones array. Each frame, while
 * the pool is enabled and AudioGlobals exists, UpdatePool walks the active slots and releases any
 * whose target is gone, too far from the player or too old. For the rest it feeds the distance the
 * target moved since the last frame into the buzz "speed" parameter. In boss mode it also plays or
 * stops the buzz, detach, attach and shatter sounds as each boss drone's state changes.
 */
using UnityEngine;

public class AudioDronePool : UniverseBehaviour {
    /// <summary>
    /// When true, event senders are BossTranversiumDrone objects and sounds follow their state;
    /// when false, targets are plain transforms whose buzz starts as soon as they are allocated.
    /// </summary>
    public bool isBossDrones;
    public UniverseEvent evtDroneActive;
    public UniverseEvent evtDroneInactive;
    public UniverseEvent evtDroneDisableAll;
    public AudioBossDrone audioDroneTemplate; // duplicated for each pool

    /// <summary>
    /// Must not change after Start: the array is allocated with this length and every loop runs up
    /// to it.
    /// </summary>
    public int poolSize = 8;
    /// <summary>
    /// Multiplies the per-frame distance moved: a drone that moved 0.4 units since the last frame,
    /// with scale 0.5, sets speed to 0.2.
    /// </summary>
    public float droneSpeedScale = 0.5f;
    public bool cullDronesWithDistance;
    /// <summary>
    /// Update squares this before comparing with sqrMagnitude, so 20 becomes 400 and no square root
    /// is needed per drone.
    /// </summary>
    public float disableDistance = 20.0f;
    public bool isEnabled = true;

    public bool droneLimitLifespan;
    /// <summary>
    /// Seconds since allocation, measured with Time.time, after which a slot is freed when
    /// droneLimitLifespan is set.
    /// </summary>
    public float droneLifeSpan = 10;
    private int paramIdxBuzzSpeed = -1;
    // Audio drone items
    private struct AudioDroneItem {
        public AudioBossDrone audioDrone;

        public BossTranversiumDrone bossDrone;
        public Transform droneTransform;
        /// <summary>
        /// Target position seen on the previous update, used to measure how far the target moved.
        /// </summary>
        public Vector3 dronePos;
        /// <summary>
        /// Last boss state handled, so its sounds fire only when the live state differs.
        /// </summary>
        public BossTranversiumDrone.MyState state;
        /// <summary>
        /// Time.time when the slot was claimed, and -1 once it is freed.
        /// </summary>
        public float timeAllocated;

        public AudioParameter paramBuzzSpeed;

        public bool isActive;
    }

    private AudioDroneItem[] drones;

    // MonoBehaviour functions
    void Awake () {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    void Start () {
        // Initialize drone pools
        drones = new AudioDroneItem[poolSize];
        Vector3 templatePos = audioDroneTemplate.transform.position;
        for (int i = 0; i < poolSize; i++) {
            // Each clone starts at the template's position as a child of the pool and is named
            // AudioDrone00, AudioDrone01 and so on by the two-digit format.
            GameObject droneObj = Object.Instantiate(audioDroneTemplate.gameObject, templatePos, Quaternion.identity, transform);
            droneObj.name = string.Format("AudioDrone{0:00}", i);
            AudioBossDrone audioDrone = droneObj.GetComponent<AudioBossDrone>();
            drones[i].audioDrone = audioDrone;
        }

        // The active event is subscribed without a null check, so it must be assigned; the other
        // two events are optional.
        evtDroneActive.TryAddHandler (HandleDroneActive);
        if (evtDroneInactive != null) {
            evtDroneInactive.TryAddHandler (HandleDroneInactive);
        }
        if (evtDroneDisableAll != null) {
            evtDroneDisableAll.TryAddHandler ((A, B) => { FreeAllDrones (); });
        }
    }

    public void FreeAllDrones() {
        for (int i = 0; i < poolSize; i++) {
            FreeDrone(i);
        }
    }

    /// <summary>
    /// Silences every slot but leaves them marked active; Update returns early while disabled, so
    /// nothing is culled or freed until EnablePool is called or FreeAllDrones runs.
    /// </summary>
    public void DisablePool() {
        for (int i = 0; i < poolSize; i++) {
            drones[i].audioDrone.StopAll ();
        }
        isEnabled = false;
    }

    public void EnablePool() {
        isEnabled = true;
    }

    public int GetActiveDroneCount () {
        int acc = 0;
        for (int i = 0; i < poolSize; i++) {
            if (drones[i].isActive) {
                acc++;
            }
        }
        return acc;
    }

    void Update () {
        if (AudioGlobals.instance == null || !isEnabled) {
            return;
        }

        Vector3 playerPos = Globals.player.transform.position;
        float disableDistanceSqr = disableDistance * disableDistance;
        UpdatePool(playerPos, disableDistanceSqr);
    }

    /// <summary>
    /// Offers each boss drone to the pool in order; once no slot is free, TryAllocateDrone drops
    /// the rest.
    /// </summary>
    public void AllocateDrones (BossTranversiumDrone[] drones) {
        for (int i = 0, n = drones.Length; i < n; i++) {
            TryAllocateDrone (drones[i].transform, drones[i]);
        }
    }

    private void UpdatePool (Vector3 playerPos, float disableDistanceSqr) {
        float currentTime = Time.time;

        for (int i = 0; i < poolSize; i++) {
            if (!drones[i].isActive) {
                continue;
            }

            if (drones[i].droneTransform == null) {
                // drone might have been destroyed off screen
                FreeDrone(i);
                continue;
            }

            Vector3 dronePos = drones[i].droneTransform.position;
            bool stopped = false;

            if (cullDronesWithDistance) {
                if ((dronePos - playerPos).sqrMagnitude > disableDistanceSqr) {
                    FreeDrone (i);
                    stopped = true;
                }
            }

            // Lifespan counts from allocation: a drone allocated at 12 s with lifespan 10 is freed
            // on the first update after 22 s.
            if (droneLimitLifespan && currentTime - drones [i].timeAllocated > droneLifeSpan) {
                FreeDrone (i);
                stopped = true;
            }

            if (stopped) {
                continue;
            }

            // Measured between updates, so the speed value is per frame and grows with frame time.
            float distanceTravelled = Vector3.Distance (dronePos, drones[i].dronePos);
            if (isBossDrones) {
                BossTranversiumDrone.MyState state = drones[i].bossDrone.state;
                // Comparing with the stored state makes each transition trigger its sounds once.
                if (state != drones[i].state) {
                    HandleDroneStateChange (drones[i].audioDrone, state);
                    drones[i].state = state;
                }

                // Only seeking drones update speed, since the buzz is stopped in the other handled
                // states.
                if (state == BossTranversiumDrone.MyState.seekPlayer) {
                    drones [i].paramBuzzSpeed.Set (distanceTravelled * droneSpeedScale);
                }
            } else {
                drones [i].paramBuzzSpeed.Set (distanceTravelled * droneSpeedScale);
            }

            // Stored after use so the next frame measures from here.
            drones[i].dronePos = dronePos;
        }
    }

    /// <summary>
    /// States not listed leave the sounds unchanged.
    /// </summary>
    private void HandleDroneStateChange (AudioBossDrone audioDrone, BossTranversiumDrone.MyState newState) {
        switch (newState) {
            case BossTranversiumDrone.MyState.inWing:
                Audio.Stop(audioDrone.buzz, this);
                break;
            case BossTranversiumDrone.MyState.seekPlayer:
                Audio.Play(audioDrone.buzz, this);
                Audio.Play(audioDrone.detach, this);
                break;
            case BossTranversiumDrone.MyState.attachedToPlayer:
                Audio.Play(audioDrone.attach, this);
                Audio.Stop(audioDrone.buzz, this);
                break;
            case BossTranversiumDrone.MyState.removed:
                Audio.Play(audioDrone.shatter, this);
                Audio.Stop(audioDrone.buzz, this);
                break;
        }
    }

    /// <summary>
    /// Boss mode takes the drone from the sender argument; otherwise the transform arrives in evtId
    /// and no boss drone is recorded.
    /// </summary>
    private void HandleDroneActive(Object drone, Object evtId) {
        if (isBossDrones) {
            BossTranversiumDrone bossDrone = drone as BossTranversiumDrone;
            TryAllocateDrone (bossDrone.transform, bossDrone);
        } else {
            TryAllocateDrone (evtId as Transform, null);
        }
    }

    /// <summary>
    /// Here the non-boss transform comes from the first argument, not from evtId as in
    /// HandleDroneActive; a target with no matching slot is ignored.
    /// </summary>
    private void HandleDroneInactive(Object drone, Object evtId) {
        Transform droneTransform;
        if (isBossDrones) {
            droneTransform = (drone as BossTranversiumDrone).transform;
        } else {
            droneTransform = drone as Transform;
        }
        int droneIdx = FindDroneIdx(droneTransform);
        if (droneIdx != -1) {
            FreeDrone (droneIdx);
        }
    }

    /// <summary>
    /// Claims the first inactive slot, or drops the request when all slots are active. Only
    /// non-boss drones start buzzing here; boss drones start through a state change in UpdatePool.
    /// </summary>
    private void TryAllocateDrone(Transform t, BossTranversiumDrone bossDrone) {
        int freeIdx = GetFreeDroneIdx();
        if (freeIdx != -1) {
            drones[freeIdx].isActive = true;
            drones[freeIdx].bossDrone = bossDrone;
            drones[freeIdx].droneTransform = t;
            drones[freeIdx].audioDrone.SetDroneTransform (t);
            drones[freeIdx].timeAllocated = Time.time;
            if (bossDrone == null) {
                Audio.Play(drones[freeIdx].audioDrone.buzz, this);
            }

            // The speed parameter is built once per slot on first use and reused by later
            // allocations of the same audio drone.
            if (drones[freeIdx].paramBuzzSpeed == null) {
                drones[freeIdx].paramBuzzSpeed = new AudioParameter (drones[freeIdx].audioDrone.buzz, "speed", drones[freeIdx].audioDrone);
            }
        }
    }

    /// <summary>
    /// Stops every sound on the slot's audio drone and detaches it from its target before clearing
    /// the slot.
    /// </summary>
    private void FreeDrone (int idx) {
        drones[idx].audioDrone.StopAll ();
        drones[idx].audioDrone.SetDroneTransform (null);

        drones[idx].droneTransform = null;
        drones[idx].bossDrone = null;
        drones[idx].isActive = false;
        drones[idx].timeAllocated = -1;
    }

    /// <summary>
    /// Linear search returning the first slot whose transform matches, or -1 if none does.
    /// </summary>
    private int FindDroneIdx (Transform droneTransform) {
        for (int i = 0; i < poolSize; i++) {
            if (drones[i].droneTransform == droneTransform) {
                return i;
            }
        }

        return -1;
    }

    // search the drone array for the first inactive drone
    private int GetFreeDroneIdx() {
        for (int i = 0; i < poolSize; i++) {
            if (!drones[i].isActive) {
                return i;
            }
        }
        return -1;
    }
}
