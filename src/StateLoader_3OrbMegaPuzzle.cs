/*
 * Restores the three-orb puzzle area to a saved progress step. LoadSceneState maps each step to
 * the end-of-chapter machine's state, the three orbs and the Dyson switch. For "ready", each orb's
 * solved flag is read from the save data; later steps mark all three solved and only record which
 * orbs were taken. Start resolves GUID references into components that the Set methods use, so
 * LoadSceneState has to run after Start.
 */
using UnityEngine;
using Welbelor.Save;
using DG.Tweening;

public class StateLoader_3OrbMegaPuzzle : MonoBehaviour
{
    /// <summary>
    /// Steps are in progress order. inital has no case in LoadSceneState and changes nothing.
    /// </summary>
    public enum MyState
    {
        inital,
        ready,
        megaPuzzledSolved,
        dysonGateOpens,     // animate is running but not yet finished
        dysonGateOpened,    // animate is finished
        cloakOrbFetched,    // orb Cloak picked up
        transversiumOrbFetched,     // orb transversium picked up
        teleportOrbFetched,     // orb teleport picked up, end of demo, End Steam screen
    }

    public Transform playerSpawnPos;
    public Transform playerSpawnPosSolved;
    public Transform playerSpawnPosDysonDoor;
    
    [Space]
    public CameraBlendBox playerSpawnDysonDoorCamera;

    [Space]
    public EndOfChapterMachine endOfChapterMachine;
    public GuidReference cloakToggleObject_ref;
    public GuidReference orbEggsFolder_ref;
    public GuidReference orbEggsOnLift_ref;
    public GuidReference orbBotTeleport_ref;
    public GuidReference transversiumRotater_ref;
    public GuidReference cloakOrb_ref;
    
    [Space]
    public KeySwitch keySwitch;     // Dyson Circle switch
    public KeyDoorBehavior dysonDoor;

    private CloakToggleObject cloakToggleObject;
    private Transform transversiumRotater;
    private Transform orbEggsFolder;
    private OrbEgg orbEggOnLift;
    private GameObject orbBotTeleport;
    private CullingObject orbBotTeleportCullingObject;


    void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this, null);
    }

    void Start()
    {
        cloakToggleObject = cloakToggleObject_ref.gameObject.GetComponentNoAlloc<CloakToggleObject>();
        transversiumRotater = transversiumRotater_ref.gameObject.GetComponentNoAlloc<Transform>();
        orbEggsFolder = orbEggsFolder_ref.gameObject.GetComponentNoAlloc<Transform>();
        orbEggOnLift = orbEggsOnLift_ref.gameObject.GetComponentNoAlloc<OrbEgg>();
        
        // The teleport bot reference may be empty; the other references are used without a check.
        if (orbBotTeleport_ref.gameObject)
        {
            orbBotTeleport = orbBotTeleport_ref.gameObject;
            orbBotTeleportCullingObject = orbBotTeleport_ref.gameObject.GetComponentNoAlloc<CullingObject>();
        }
    }

    /// <summary>
    /// Each orb is restored on its own, so any mix of solved and unsolved orbs can be loaded.
    /// </summary>
    void SetMegaPuzzlePartiallySolvedState()
    {
        endOfChapterMachine.SetLoadState(false);
        bool solved = SaveSystem.Instance.GameProgressSave.savedData.IsSwitchOn(LoadGameStateSystem.GameStateSwitches.OrbMegaPuzzle_ClkSolved);
        SetCloakState(solved);
        solved = SaveSystem.Instance.GameProgressSave.savedData.IsSwitchOn(LoadGameStateSystem.GameStateSwitches.OrbMegaPuzzle_TraSolved);
        SetTransversiumState(solved);
        solved = SaveSystem.Instance.GameProgressSave.savedData.IsSwitchOn(LoadGameStateSystem.GameStateSwitches.OrbMegaPuzzle_TelSolved);
        SetTeleportState(solved);
    }
    
    void SetMegaPuzzleSolvedState(bool cloakOrbFetched, bool transversiumOrbFetched, bool teleportOrbFetched)
    {
        endOfChapterMachine.SetLoadState(true);
        SetCloakState(true, cloakOrbFetched);
        SetTransversiumState(true, transversiumOrbFetched);
        SetTeleportState(true, teleportOrbFetched);
    }

    public void LoadSceneState(MyState myState) {
        switch (myState) {
            case MyState.ready:
                SetMegaPuzzlePartiallySolvedState();
                break;
            case MyState.megaPuzzledSolved:
                SetMegaPuzzleSolvedState(false, false, false);
                break;
            // Only this step calls OpenDoor. dysonGateOpened and the later steps only finish the
            // switch.
            case MyState.dysonGateOpens:
                SetMegaPuzzleSolvedState(false, false, false);
                keySwitch.SetLoad_Finished();
                dysonDoor.OpenDoor();
                // Set to false for every step from dysonGateOpens onward.
                endOfChapterMachine.warpPoint.firstWarpIsSlowWarp = false;
                break;
            case MyState.dysonGateOpened:
                SetMegaPuzzleSolvedState(false, false, false);
                keySwitch.SetLoad_Finished();
                endOfChapterMachine.warpPoint.firstWarpIsSlowWarp = false;
                break;
            case MyState.cloakOrbFetched:
                SetMegaPuzzleSolvedState(true, false, false);
                keySwitch.SetLoad_Finished();
                endOfChapterMachine.warpPoint.firstWarpIsSlowWarp = false;
                break;
            case MyState.transversiumOrbFetched:
                SetMegaPuzzleSolvedState(true, true, false);
                keySwitch.SetLoad_Finished();
                endOfChapterMachine.warpPoint.firstWarpIsSlowWarp = false;
                break;
            case MyState.teleportOrbFetched:
                SetMegaPuzzleSolvedState(true, true, true);
                keySwitch.SetLoad_Finished();
                endOfChapterMachine.warpPoint.firstWarpIsSlowWarp = false;
                break;
        }
    }

    /// <summary>
    /// Transversium is orb index 2 in the machine; solved turns the rotater 180° about Y.
    /// </summary>
    void SetTransversiumState(bool solved, bool orbFetched = false)
    {
        SetOrbState(2, solved, orbFetched);
        if(solved)
        {
            transversiumRotater.localRotation = Quaternion.Euler(0 , 180, 0);
        }
    }

    void SetCloakState(bool solved, bool orbFetched = false)
    {
        SetOrbState(1, solved, orbFetched);
        if(solved)
        {
            // Needs CloakShiftPosition on the same object with at least four targets; index 3 is
            // used.
            cloakToggleObject.transform.position = cloakToggleObject.GetComponentNoAlloc<CloakShiftPosition>().targets[3].position;
        }
    }

    void SetTeleportState(bool solved, bool orbFetched = false)
    {
        SetOrbState(0, solved, orbFetched);
        if(solved)
        {
            // Solving teleport hides the egg folder, the lift egg and the optional bot, and also
            // disables the bot's culling component.
            orbEggsFolder.gameObject.SetActive(false);
            orbEggOnLift.gameObject.SetActive(false);
            if (orbBotTeleport)
            {
                orbBotTeleport.SetActive(false);
                if(orbBotTeleportCullingObject)
                {
                    orbBotTeleportCullingObject.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Unsolved puts the orb in its container. Solved but not fetched leaves it as finished. Solved
    /// and fetched makes no call, so the orb is not restored into the machine. For cloakOrbFetched
    /// this sets orbs 2 and 0 as finished and leaves orb 1 alone.
    /// </summary>
    void SetOrbState(int orbIndex, bool solved, bool orbFetched)
    {
        if (!solved)
        {
            endOfChapterMachine.SetLoadOrbInContainer(orbIndex);
        }
        else
        {
            if (!orbFetched)
            {
                endOfChapterMachine.SetLoadFinishedOrb(orbIndex);
            }
        }
    }
}
