/*
 * Restores the late-game world when loading at one of four save points: the Green-in-Green key
 * hive, the cliff towers, the star seed puzzle and the solved star seed puzzle. Each restore
 * method places the player and unlocks all four orb abilities. It marks every orb as carried and
 * activates selected warp points, then puts each scene's state loader into its target state. Last,
 * it places every orb in a container or on the player. Update drives the timing with three flags:
 * LoadGameState runs once on the first frame, the camera is re-targeted on the second, and a
 * pending cloak toggle is applied at the start of the following Update. GetPositionLoader maps a
 * game state to the scene reference that spawns the player, and GetClosestStateIndex snaps an
 * arbitrary state onto an ordered list of states.
 */
using System.Diagnostics;
using static Audio;
using BitCode;
using UnityEngine;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;

//! The global logic must be separated from the scene logic because
//! the logic has to be triggers 1 frame later after the deserialize adressables has been called.
//! This is why we have: LoadGameStateSystem -> SceneStateLoader -> WarpPoint
public partial class LoadGameStateSystem : MonoBehaviour
{
    /// <summary>
    /// Starts true so the first Update calls LoadGameState exactly once; Update clears it before
    /// the call, so the load is never repeated even if it runs long.
    /// </summary>
    private bool firstUpdate = true;

    /// <summary>
    /// Restores the state just after the Green-in-Green key hive is completed. The player spawns
    /// inside the key hive scene, earlier regions and bosses are set to finished, the orbs are
    /// spread over three containers and the player, and the hive's key follows the player.
    /// </summary>
    private void GreenInGreenKeyHiveCompleted()
    {
        // The spawn transform supplies both position and facing; its forward vector is used for
        // the look direction below.
        var playerSpawn = cloakWorld_14GreenInGreen_03KeyHive_ref.gameObject.GetComponent<StateLoader_CloakWorld_14GreenInGreen_03KeyHive>().playerSpawn_greenInGreenKeyHiveCompleted;
        SetPlayerPos(playerSpawn);
        SetPlayerLookDirection(playerSpawn.forward);

        // Passing true to each of the four orbs unlocks every ability. This save point assumes all
        // four orbs have been earned.
        transversiumOrb.UnlockAbility(true);
        cloakOrb.UnlockAbility(true);
        teleportOrb.UnlockAbility(true);
        bulletOrb.UnlockAbility(true);

        // The four flags line up with the four orbs unlocked above, so the indicator shows each as
        // already carried.
        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, true);

        // activate all warppoints after the loads has been done to avoid warppoints triggers or spawn in enemy waves etc..
        if (transversium_10_UniverseBridge_ref.gameObject)
        {
            // The enclosing check relies on Unity's object truth test, so this activation is
            // skipped when the reference resolves to no live object.
            var stateLoader = transversium_10_UniverseBridge_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_10UniverseBridge>();
            stateLoader.bulletDelayWarpPoint.ActivateWarpPoint(true);
        }

        if (bullet_bulletBossSpace_ref.gameObject)
        {
            // Same guarded pattern as above: the boss space warp point is enabled only when its
            // scene object exists.
            var logic = bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>();
            logic.warpPoint.ActivateWarpPoint(true);
        }

        if (cloakWorld_toggleRoom_ref.gameObject)
        {
            // The toggle room's warp point sits on its transform logic, not directly on the
            // loader.
            var stateLoader = cloakWorld_toggleRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_13ToggleRoom>();
            stateLoader.toggleRoomTransformLogic.warppoint.ActivateWarpPoint(true);
        }

        if (teleport_trekWithOrbBots_ref.gameObject)
        {
            // This loader is fetched with GetComponent, not GetComponentNoAlloc, here and again
            // below; both return the component of the given type.
            var logic = teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>();
            logic.warpPoint.ActivateWarpPoint(true);
        }

        // From here each scene loader is forced into its post-progress state. These calls run
        // without the existence check used for the warp points, so these scene objects must be
        // present.
        transversium_09_OrbPoweredLift_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_09OrbPoweredLift>().LoadSceneState(StateLoader_Transversium_09OrbPoweredLift.MyState.liftFinishedAndMovedBack);
        transversium_10_UniverseBridge_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_10UniverseBridge>().LoadSceneState(StateLoader_Transversium_10UniverseBridge.MyState.doneAndBridgeOrbSwitchRetracted);
        cloakWorld_toggleRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_13ToggleRoom>().LoadSceneState(StateLoader_CloakWorld_13ToggleRoom.MyState.ready);

        cloakWorld_14GreenInGreen_01EntryPortalArea_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_14GreenInGreen_01EntryPortalArea>().LoadSceneState(StateLoader_CloakWorld_14GreenInGreen_01EntryPortalArea.MyState.ReachedKeyHive);
        cloakWorld_14GreenInGreen_02BMainArea_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_14GreenInGreen_02BMainArea>().LoadSceneState(StateLoader_CloakWorld_14GreenInGreen_02BMainArea.MyState.reachedKeyHive);
        cloakWorld_14GreenInGreen_03KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_14GreenInGreen_03KeyHive>().LoadSceneState(StateLoader_CloakWorld_14GreenInGreen_03KeyHive.MyState.finished);
        bullet_preBulletBoss_ref.gameObject.GetComponentNoAlloc<StateLoader_PreBulletBoss>().LoadSceneState(StateLoader_PreBulletBoss.MyState.bossDefeated);
        bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().LoadSceneState(StateLoader_BulletBossSpace.MyState.bossDefeated);
        teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
        teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);
        teleport_08UniverseBridge2_ref.gameObject.GetComponentNoAlloc<StateLoader_Teleport_08UniverseBridge>().LoadSceneState(StateLoader_Teleport_08UniverseBridge.MyState.universeBridgeOpen);
        // This loader exposes LoadCompleted rather than a state enum, so it is switched to its
        // completed state directly.
        sun_12_preSunBoss3_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_12_PreSunBoss3>().LoadCompleted();
        sun_13_finalRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_13FinalRoom>().LoadSceneState(StateLoader_Sun_13FinalRoom.MyState.warpPedestalOpened);

        var stateLoader_13LogicGreenInGreen_Start = cloakWorld_14GreenInGreen_03KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_14GreenInGreen_03KeyHive>();

        // Entering the camera box here makes the camera and area setup match the key hive where
        // the player spawns.
        stateLoader_13LogicGreenInGreen_Start.camBoxAtGreenInGreenStarted.PlayerEnteredArea();

        var stateLoader_13LogicGreenInGreen_GreenPuzzle1 = cloakWorld_14GreenInGreen_01EntryPortalArea_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_14GreenInGreen_01EntryPortalArea>();

        var greenPuzzle1_OrbContainer = stateLoader_13LogicGreenInGreen_GreenPuzzle1.pedestalAnimationLogic.orbSwitchWithCover.orbContainer;
        // The transversium orb goes into the entry portal area's pedestal switch container.
        SetOrbInOrbContainer(transversiumOrb, greenPuzzle1_OrbContainer);

        var universe = cloakUniverse_ref.gameObject.GetComponentNoAlloc<Universe>();
        // The cloak orb is the one orb left on the player, bound to the cloak universe's Universe
        // component.
        SetOrbOnPlayer(cloakOrb, universe);

        var loader_14SameMC = teleport_08UniverseBridge2_ref.gameObject.GetComponentNoAlloc<StateLoader_Teleport_08UniverseBridge>();

        var loader_13LogicGreenInGreen_SameMC = loader_14SameMC.orbContainerAtBulletField;
        // The bullet orb is placed in the container at the bullet field, which belongs to the
        // second universe bridge's loader.
        SetOrbInOrbContainer(bulletOrb, loader_13LogicGreenInGreen_SameMC);

        var stateLoader_13LogicGreenInGreen_LastPuzzle = sun_13_finalRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_13FinalRoom>();

        var teleport_Pedestal_OrbContainer = stateLoader_13LogicGreenInGreen_LastPuzzle.pedestalAnimationLogic.warpPedestal.GetOrbContainer();
        // The teleport orb goes into the final room's warp pedestal, whose container comes from
        // GetOrbContainer rather than a field.
        SetOrbInOrbContainer(teleportOrb, teleport_Pedestal_OrbContainer);

        var keyInHive = stateLoader_13LogicGreenInGreen_Start.keyHive.GetKeyInHive();
        // The key is taken from the hive loaded as finished above and is set to follow the player.
        SetKeyFollowingPlayer(keyInHive);
    }

    /// <summary>
    /// Restores the state at the Green-in-Green cliff towers. It unlocks and spreads the orbs like
    /// the key hive restore, with a few differences: it activates the main area's warp point
    /// instead of the toggle room's, leaves the key hive in its left-area state and opens the cliff
    /// towers pedestal. It also sets remoteActivateToggleAtStartUp so the cloak toggle is applied
    /// by a later Update.
    /// </summary>
    private void GreenInGreenCliffTowers()
    {
        // Set the Player Position
        StateLoader_CloakWorld_14GreenInGreen_02CliffTowers stateLoader_CliffTowers = cloakWorld_14GreenInGreen_02CliffTowers_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_14GreenInGreen_02CliffTowers>();
        // The spawn transform belongs to the cliff towers loader, which is kept in a local and
        // reused for its state and camera box below.
        SetPlayerPos(stateLoader_CliffTowers.playerSpawnPos);
        SetPlayerLookDirection(stateLoader_CliffTowers.playerSpawnPos.forward);

        // Unlock Orbs
        transversiumOrb.UnlockAbility(true);
        // All four abilities are unlocked, matching the four carried flags set next.
        cloakOrb.UnlockAbility(true);
        teleportOrb.UnlockAbility(true);
        bulletOrb.UnlockAbility(true);

        // Update Orb Indicator
        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, true);

        // activate all warppoints after the loads has been done to avoid warppoints triggers or spawn in enemy waves etc..
        if (transversium_10_UniverseBridge_ref.gameObject)
        {
            var stateLoader = transversium_10_UniverseBridge_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_10UniverseBridge>();
            // Guarded the same way as in the key hive restore: skipped if the bridge scene object
            // is missing.
            stateLoader.bulletDelayWarpPoint.ActivateWarpPoint(true);
        }

        if (bullet_bulletBossSpace_ref.gameObject)
        {
            var logic = bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>();
            // The boss space warp point is likewise enabled only when its object exists.
            logic.warpPoint.ActivateWarpPoint(true);
        }

        // The main area loader is fetched once and used twice: here for its warp point, and
        // further down to set the area complete. This warp point is activated without an existence
        // check.
        StateLoader_CloakWorld_14GreenInGreen_02BMainArea stateLoader_MainArea = cloakWorld_14GreenInGreen_02BMainArea_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_14GreenInGreen_02BMainArea>();
        stateLoader_MainArea.warpPoint.ActivateWarpPoint(true);


        if (teleport_trekWithOrbBots_ref.gameObject)
        {
            var logic = teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>();
            // The trek scene's warp point is activated only when its object exists.
            logic.warpPoint.ActivateWarpPoint(true);
        }

        // Scenes within the same region (Cloak World)
        transversium_09_OrbPoweredLift_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_09OrbPoweredLift>().LoadSceneState(StateLoader_Transversium_09OrbPoweredLift.MyState.liftFinishedAndMovedBack);
        // The bridge is set done with its orb switch retracted, the same target state as in the
        // other three restores.
        transversium_10_UniverseBridge_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_10UniverseBridge>().LoadSceneState(StateLoader_Transversium_10UniverseBridge.MyState.doneAndBridgeOrbSwitchRetracted);
        // The toggle room is set ready here, although its warp point is not activated in this
        // restore.
        cloakWorld_toggleRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_13ToggleRoom>().LoadSceneState(StateLoader_CloakWorld_13ToggleRoom.MyState.ready);
        // The entry portal area is set to the reached-key-hive state, as in the key hive completed
        // restore.
        cloakWorld_14GreenInGreen_01EntryPortalArea_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_14GreenInGreen_01EntryPortalArea>().LoadSceneState(StateLoader_CloakWorld_14GreenInGreen_01EntryPortalArea.MyState.ReachedKeyHive);
        // Used as a Starting Point and Does not have Portal to Connect
        stateLoader_MainArea.LoadSceneState(StateLoader_CloakWorld_14GreenInGreen_02BMainArea.MyState.areaComplete);
        // Used as a Starting Point and Does not have Portal to Connect
        StateLoader_CloakWorld_14GreenInGreen_03KeyHive stateLoader_CloudKeyHive = cloakWorld_14GreenInGreen_03KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_14GreenInGreen_03KeyHive>();
        // The key hive is set to finished-and-left rather than finished, because the player spawns
        // at the cliff towers instead.
        stateLoader_CloudKeyHive.LoadSceneState(StateLoader_CloakWorld_14GreenInGreen_03KeyHive.MyState.finishedLeftArea);
        // The pedestal is left open rather than finished, so the cliff towers puzzle is still in
        // progress at this save point.
        stateLoader_CliffTowers.LoadSceneState(StateLoader_CloakWorld_14GreenInGreen_02CliffTowers.MyState.pedestalOpen);

        // Scenes in other Regions
        bullet_preBulletBoss_ref.gameObject.GetComponentNoAlloc<StateLoader_PreBulletBoss>().LoadSceneState(StateLoader_PreBulletBoss.MyState.bossDefeated);
        // Regions outside the cloak world get the same finished states as in the key hive
        // completed restore.
        bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().LoadSceneState(StateLoader_BulletBossSpace.MyState.bossDefeated);
        teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
        teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);
        teleport_08UniverseBridge2_ref.gameObject.GetComponentNoAlloc<StateLoader_Teleport_08UniverseBridge>().LoadSceneState(StateLoader_Teleport_08UniverseBridge.MyState.universeBridgeOpen);
        // Marks the third pre-sun-boss scene completed through its dedicated call.
        sun_12_preSunBoss3_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_12_PreSunBoss3>().LoadCompleted();
        // With the final room's warp pedestal open, its orb container is reachable for the
        // teleport orb below.
        sun_13_finalRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_13FinalRoom>().LoadSceneState(StateLoader_Sun_13FinalRoom.MyState.warpPedestalOpened);

        StateLoader_CloakWorld_14GreenInGreen_01EntryPortalArea stateLoader_EntryPortalArea = cloakWorld_14GreenInGreen_01EntryPortalArea_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_14GreenInGreen_01EntryPortalArea>();

        OrbContainer greenPuzzle1_OrbContainer = stateLoader_EntryPortalArea.pedestalAnimationLogic.orbSwitchWithCover.orbContainer;
        // The orb placement matches the key hive restore: transversium in the entry portal
        // pedestal.
        SetOrbInOrbContainer(transversiumOrb, greenPuzzle1_OrbContainer);

        var universe = cloakUniverse_ref.gameObject.GetComponentNoAlloc<Universe>();
        // The cloak orb stays on the player, bound to the cloak universe.
        SetOrbOnPlayer(cloakOrb, universe);

        StateLoader_Teleport_08UniverseBridge stateLoader_08SameMC = teleport_08UniverseBridge2_ref.gameObject.GetComponentNoAlloc<StateLoader_Teleport_08UniverseBridge>();

        OrbContainer loader_13LogicGreenInGreen_SameMC = stateLoader_08SameMC.orbContainerAtBulletField;
        // The bullet orb sits at the bullet field of the second universe bridge.
        SetOrbInOrbContainer(bulletOrb, loader_13LogicGreenInGreen_SameMC);

        StateLoader_Sun_13FinalRoom stateLoader_13LogicGreenInGreen_LastPuzzle = sun_13_finalRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_13FinalRoom>();

        OrbContainer teleport_Pedestal_OrbContainer = stateLoader_13LogicGreenInGreen_LastPuzzle.pedestalAnimationLogic.warpPedestal.GetOrbContainer();
        // The teleport orb is in the final room's warp pedestal.
        SetOrbInOrbContainer(teleportOrb, teleport_Pedestal_OrbContainer);

        var keyInHive = stateLoader_CloudKeyHive.keyHive.GetKeyInHive();
        // The key comes from the same hive loader set to finished-and-left above. Next, the cliff
        // towers camera box is entered and the cloak toggle flag is raised for Update.
        SetKeyFollowingPlayer(keyInHive);

        // Set Cam and UI
        stateLoader_CliffTowers.playerSpawnCameraBox.PlayerEnteredArea();

        // Manually Activate Cam Box Toggle
        remoteActivateToggleAtStartUp = true;
    }

    /// <summary>
    /// Restores the state at the star seed puzzle in the final room. All four orbs go into that
    /// room's containers, so none is on the player. The cliff towers and the second universe bridge
    /// are set finished, and the cloak toggle flag is raised.
    /// </summary>
    private void StarSeedPuzzle()
    {
        // The final room loader supplies the spawn point, the camera box and all four orb
        // containers used below.
        StateLoader_Sun_13FinalRoom stateLoader = sun_13_finalRoom_ref.gameObject.GetComponent<StateLoader_Sun_13FinalRoom>();
        Transform playerSpawn = stateLoader.playerSpawnPos_starSeedPuzzle;
        SetPlayerPos(playerSpawn);
        SetPlayerLookDirection(playerSpawn.forward);

        transversiumOrb.UnlockAbility(true);
        cloakOrb.UnlockAbility(true);
        teleportOrb.UnlockAbility(true);
        bulletOrb.UnlockAbility(true);

        // The carried flags are set even though every orb ends up in a container.
        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, true); 

        // activate all warppoints after the load has been done to avoid warppoints triggers or spawn in enemy waves etc..
        var stateLoader4 = transversium_10_UniverseBridge_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_10UniverseBridge>();
        // Unlike the cliff towers and key hive restores, these warp point activations run without
        // checking that the scene object exists.
        stateLoader4.bulletDelayWarpPoint.ActivateWarpPoint(true);

        var logic = bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>();
        logic.warpPoint.ActivateWarpPoint(true);

        var cliffTowersLoader = cloakWorld_14GreenInGreen_02CliffTowers_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_14GreenInGreen_02CliffTowers>();
        // The cliff towers loader is fetched once and used for both its warp point and its
        // finished state.
        cliffTowersLoader.warpPoint.ActivateWarpPoint(true);

        var logic1 = teleport_08UniverseBridge2_ref.gameObject.GetComponent<StateLoader_Teleport_08UniverseBridge>();
        // The bridge loader is kept as logic1 and later set to finished.
        logic1.warpPoint.ActivateWarpPoint(true);

        transversium_09_OrbPoweredLift_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_09OrbPoweredLift>().LoadSceneState(StateLoader_Transversium_09OrbPoweredLift.MyState.liftFinishedAndMovedBack);
        transversium_10_UniverseBridge_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_10UniverseBridge>().LoadSceneState(StateLoader_Transversium_10UniverseBridge.MyState.doneAndBridgeOrbSwitchRetracted);

        cloakWorld_14GreenInGreen_02BMainArea_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_14GreenInGreen_02BMainArea>().LoadSceneState(StateLoader_CloakWorld_14GreenInGreen_02BMainArea.MyState.areaComplete);
        // Cliff towers is now finished rather than pedestal-open, which distinguishes this save
        // point from the cliff towers restore.
        cliffTowersLoader.LoadSceneState(StateLoader_CloakWorld_14GreenInGreen_02CliffTowers.MyState.finished);

        var stateLoader_15_PreBulletBoss = bullet_preBulletBoss_ref.gameObject.GetComponentNoAlloc<StateLoader_PreBulletBoss>();
        stateLoader_15_PreBulletBoss.LoadSceneState(StateLoader_PreBulletBoss.MyState.bossDefeated);

        bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().LoadSceneState(StateLoader_BulletBossSpace.MyState.bossDefeated);
        teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
        teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);
        // The second universe bridge moves past universe-bridge-open to finished in this and the
        // solved restore.
        logic1.LoadSceneState(StateLoader_Teleport_08UniverseBridge.MyState.finished);

        sun_12_preSunBoss3_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_12_PreSunBoss3>().LoadCompleted();

        // The state is set before the camera box is entered, so the room is in its puzzle-ready
        // state when the camera takes over.
        stateLoader.LoadSceneState(StateLoader_Sun_13FinalRoom.MyState.starSeedReady);
        stateLoader.camBoxAtStarSeed.PlayerEnteredArea();

        // This within orb will not visibly change, since the key is still missing from the key slot.
        var withInOrbGreenInGreen_01TransversiumPuzzle = stateLoader.orbContainer;
        // The transversium orb goes into the room's own container. Each other orb fills one of the
        // three pedestal switches: cloak in the first, bullet in the second, teleport in the
        // third.
        SetOrbInOrbContainer(transversiumOrb, withInOrbGreenInGreen_01TransversiumPuzzle);

        OrbContainer cloak_01TransversiumPuzzle = stateLoader.pedestalAnimationLogic.orbSwitchWithCover.orbContainer;
        // First pedestal switch holds the cloak orb.
        SetOrbInOrbContainer(cloakOrb, cloak_01TransversiumPuzzle);

        OrbContainer bullet_02TransversiumPuzzle = stateLoader.pedestalAnimationLogic.orbSwitchWithCover2.orbContainer;
        // Second pedestal switch holds the bullet orb.
        SetOrbInOrbContainer(bulletOrb, bullet_02TransversiumPuzzle);

        OrbContainer telpeort_03TransversiumPuzzle = stateLoader.pedestalAnimationLogic.orbSwitchWithCover3.orbContainer;
        // Third pedestal switch holds the teleport orb. Afterwards the cloak toggle flag is raised
        // for Update.
        SetOrbInOrbContainer(teleportOrb, telpeort_03TransversiumPuzzle);

        // Manually Activate Cam Box Toggle
        remoteActivateToggleAtStartUp = true;
    }

    /// <summary>
    /// Restores the state after the star seed puzzle is solved. Only the position is set here, with
    /// no look direction call, and the orbs are scattered over four different scenes. Unlike the
    /// other three restores, it does not raise the cloak toggle flag.
    /// </summary>
    private void StarSeedPuzzleSolved()
    {
        var stateLoader = sun_13_finalRoom_ref.gameObject.GetComponent<StateLoader_Sun_13FinalRoom>();
        // Uses the solved spawn point of the final room, separate from the unsolved puzzle spawn.
        SetPlayerPos(stateLoader.playerSpawnPos_starSeedPuzzleSolved);

        transversiumOrb.UnlockAbility(true);
        cloakOrb.UnlockAbility(true);
        teleportOrb.UnlockAbility(true);
        bulletOrb.UnlockAbility(true);

        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, true); 

        // activate all warppoints after the load has been done to avoid warppoints triggers or spawn in enemy waves etc..
        var stateLoader4 = transversium_10_UniverseBridge_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_10UniverseBridge>();
        // The warp points are activated unconditionally, the same set as in the star seed puzzle
        // restore.
        stateLoader4.bulletDelayWarpPoint.ActivateWarpPoint(true);

        var logic = bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>();
        logic.warpPoint.ActivateWarpPoint(true);

        StateLoader_CloakWorld_14GreenInGreen_02CliffTowers stateLoader_2CliffTowers = cloakWorld_14GreenInGreen_02CliffTowers_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_14GreenInGreen_02CliffTowers>();
        // The cliff towers loader is kept for its finished state and its north orb container.
        stateLoader_2CliffTowers.warpPoint.ActivateWarpPoint(true);

        StateLoader_Teleport_08UniverseBridge stateLoader5 = teleport_08UniverseBridge2_ref.gameObject.GetComponent<StateLoader_Teleport_08UniverseBridge>();
        // stateLoader5 is reused below for the finished state and the lift segment container.
        stateLoader5.warpPoint.ActivateWarpPoint(true);

        transversium_09_OrbPoweredLift_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_09OrbPoweredLift>().LoadSceneState(StateLoader_Transversium_09OrbPoweredLift.MyState.liftFinishedAndMovedBack);
        transversium_10_UniverseBridge_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_10UniverseBridge>().LoadSceneState(StateLoader_Transversium_10UniverseBridge.MyState.doneAndBridgeOrbSwitchRetracted);
        cloakWorld_14GreenInGreen_02BMainArea_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_14GreenInGreen_02BMainArea>().LoadSceneState(StateLoader_CloakWorld_14GreenInGreen_02BMainArea.MyState.areaComplete);
        stateLoader_2CliffTowers.LoadSceneState(StateLoader_CloakWorld_14GreenInGreen_02CliffTowers.MyState.finished);

        var stateLoader_15_PreBulletBoss = bullet_preBulletBoss_ref.gameObject.GetComponentNoAlloc<StateLoader_PreBulletBoss>();
        // The pre-boss loader is kept because its container behind the fence receives the
        // transversium orb.
        stateLoader_15_PreBulletBoss.LoadSceneState(StateLoader_PreBulletBoss.MyState.bossDefeated);

        bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().LoadSceneState(StateLoader_BulletBossSpace.MyState.bossDefeated);
        teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
        teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);

        stateLoader5.LoadSceneState(StateLoader_Teleport_08UniverseBridge.MyState.finished);

        sun_12_preSunBoss3_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_12_PreSunBoss3>().LoadCompleted();

        // starSeedSolved plus the solved camera box make up the post-puzzle room state.
        stateLoader.LoadSceneState(StateLoader_Sun_13FinalRoom.MyState.starSeedSolved);
        stateLoader.camBoxSolved.PlayerEnteredArea();

        var warpPedestal_3rd_OrbContainer = stateLoader_15_PreBulletBoss.orbContainerBehindFence;
        // The transversium orb is placed behind the fence in the pre-bullet-boss scene.
        SetOrbInOrbContainer(transversiumOrb, warpPedestal_3rd_OrbContainer);

        OrbContainer telpeort_03TransversiumPuzzle = stateLoader5.splittingLiftSegments[2].orbContainerWithCover.orbContainer;
        // Index 2 takes the third lift segment, so splittingLiftSegments must hold at least three
        // entries; its covered container gets the bullet orb.
        SetOrbInOrbContainer(bulletOrb, telpeort_03TransversiumPuzzle);

        OrbContainer cliffTowersOrbContainerNorth = stateLoader_2CliffTowers.orbContainerNorth;
        // The teleport orb goes into the north container at the cliff towers.
        SetOrbInOrbContainer(teleportOrb, cliffTowersOrbContainerNorth);

        OrbContainer starSeedMachineOrbContainer = stateLoader.sun_StarSeedMachine.orbContainer;
        // The cloak orb is placed in the star seed machine, the one orb left in the final room.
        SetOrbInOrbContainer(cloakOrb, starSeedMachineOrbContainer);
    }

    /// <summary>
    /// Runs three one-shot steps whose order within a frame sets their timing. The toggle check
    /// comes first, so a flag raised during the first frame's load is consumed on the next frame.
    /// secondUpdate is checked before firstUpdate, so the camera reset set up on frame one runs on
    /// frame two, not on the same frame.
    /// </summary>
    private void Update()
    {
        if (remoteActivateToggleAtStartUp)
        {
            // Applies the cloak orb's toggle from load state through its ability component.
            cloakOrb.orbAbilityComponent.cloakOrbAbility.LoadToggle();
            // Cleared right away so the toggle load happens only once per raise.
            remoteActivateToggleAtStartUp = false;
        }
        // Added because when load has occured at boss fight camera will return to regular state after boss fight is
        // complete at the first bit of camera motion. Added a frame count to not to reset the timer during a transition
        if(secondUpdate)
        {
            secondUpdate = false;
            // Re-targets the camera to its own current target, which also snaps its position to
            // match.
            Globals.cameraScript.SetCameraTargetAndNewPosition(Globals.cameraScript.target);
        }
        
        if (firstUpdate)
        {
            firstUpdate = false;
            // The loading itself happens here, one frame after startup.
            LoadGameState();
            // Because the secondUpdate block was already skipped this frame, the camera reset
            // waits until the next Update.
            secondUpdate = true;
        }
    }

    // We need to get the loader article - this way we can handle the creation/instantiation of objects properly before the
    // SceneStateLoader is called.
    public GuidReference GetPositionLoader(GameStates state)
    {
        // Each case returns the scene reference whose loader positions the player for that state.
        // Several states share a reference; for example, intro, introFinished and
        // firstKeyHiveFinished all resolve to the birth canyon.
        switch (state)
        {
            // Both intro states fall through to the same scene.
            case GameStates.intro:
            case GameStates.introFinished:
                return transversium_00_birthCanyon_ref;

            case GameStates.firstDoor:
                return transversium_01_firstDoor_ref;

            case GameStates.twoLiftsFinished:
                return transversium_02_twoLifts_ref;

            case GameStates.firstWarp:
                return bullet_01AncestorRoom_ref;

            case GameStates.pipePuzzle:
                return bullet_02Trenches_ref;

            case GameStates.arrivingAtFirstHUB:
                return bullet_1stHUB_ref;

            // This later state maps back to the birth canyon, the same scene as the intro states.
            case GameStates.firstKeyHiveFinished:
                return transversium_00_birthCanyon_ref;

            case GameStates.transversiumDysonDoorOpens:
                return transversium_03_KeySwitchAndFirstWarppoint_ref;

            case GameStates.pullCart:
                return transversium_04_PullCart_ref;

            case GameStates.transversiumBoss:
                return transversium_06_PreBossArea_ref;

            case GameStates.transversiumAbilityUnlock:
                // Ability unlock states return to a hub: transversium to the first, cloak to the
                // second, teleport to the teleport hub.
                return bullet_1stHUB_ref;

            case GameStates.transversiumPuzzle:
            // The transversium puzzle and arrival at the second hub share the puzzle scene.
            case GameStates.arrivingAtSecondHub:
                return bullet_06FirstTransversiumPuzzle_ref;

            case GameStates.enterCloakOrb:
                return bullet_2ndHUB_ref;

            case GameStates.transversiumKeyHive:
                return transversium_08_KeyHive_ref;

            case GameStates.secondIslandWithKey:
                return cloak_secondIsland_ref;

            case GameStates.keyKillerPuzzle:
                return cloak_keyKillerPuzzle_ref;

            case GameStates.cloakDysonDoorOpens:
                return cloak_movingLaser_ref;

            case GameStates.warpPuzzleWithFence:
            // The fence warp puzzle spawns in the same scene whether it is unsolved or solved.
            case GameStates.warpPuzzleWithFenceSolved:
                return cloak_07warpPuzzle_ref;

            case GameStates.cloakBoss:
                return cloak_towardsBoss_ref;

            case GameStates.cloakAbilityUnlocked:
                return bullet_2ndHUB_ref;

            case GameStates.cloakIntro:
                return bullet_cloakIntro_ref;

            case GameStates.cloakMover:
                return bullet_cloakMover_ref;

            case GameStates.cloakShifter:
                return bullet_CloakAbility_04CloakShifter_ref;

            case GameStates.bulletWorldWarpPlatforms:
            case GameStates.secondBulletWorldKeyHive:
                return bullet_CloakAbility_05WarpPlatformsAndKeyHive_ref;

            case GameStates.arriveTeleportHub:
                return bullet_teleportAbility_HUB_ref;

            case GameStates.cloakKeyKillerPairAndPipe:
                return cloak_10keyKillerPairAndPipe_ref;

            case GameStates.plantIsland:
                return cloakWorld_TeleportOrbAncestorRoom_ref;

            case GameStates.enterTeleportOrb:
                return bullet_teleportAbility_HUB_ref;

            case GameStates.teleportLandingAreaFinished:
                return teleport_01_landingArea_ref;

            case GameStates.orbBotAndBridges:
                return teleport_03_orbBotAndBridges_ref;

            case GameStates.orbBotAndCloak:
                return teleport_04_orbBotAndCloak_ref;

            case GameStates.transporterAwakens:
                return teleport_transporterStartArea_ref;

            case GameStates.teleportSuitcaseWarpPuzzles:
            // The three suitcase and key hive states share one scene reference.
            case GameStates.teleportWorldKeyHive:
            case GameStates.teleportWorldKeyHiveFinished:
                return teleport_suitcaseWarpPuzzles_ref;

            // The Dyson door state and the boss state both resolve to the trek with orb bots.
            case GameStates.teleportWorldDysonDoorOpens:
                return teleport_trekWithOrbBots_ref;

            case GameStates.teleportBoss:
                return teleport_trekWithOrbBots_ref;

            case GameStates.teleportAbilityUnlocked:
                return bullet_teleportAbility_HUB_ref;

            case GameStates.remoteEggAndLift:
            // Both remote egg states share the egg-and-lift scene.
            case GameStates.remoteEggAndJumpPad:
                return bullet_remoteControlledEggAndLift_ref;

            case GameStates.remoteEggAndOrbGrabbers:
                return bullet_remoteControlledEggAndOrbGrabbers_ref;

            case GameStates.orbGrabberGrabFromEgg:
            // Grabbing from the egg and the building with a lift share one reference.
            case GameStates.buildingWithLift:
                return bullet_remoteControlledGrabFromEgg_ref;

            case GameStates.threeOrbMegaPuzzle:
            // The mega puzzle spawns in the same scene whether unsolved or solved.
            case GameStates.threeOrbMegaPuzzleSolved:
                return bullet_threeOrbMegaPuzzle_ref;

            case GameStates.bulletBoss:
                return bullet_preBulletBoss_ref;

            case GameStates.bulletAbilityUnlocked:
                return sun_03_bulletAbilityHUB_ref;

            case GameStates.sunBossPart1:
                return sun_05_preSunBoss1_ref;

            case GameStates.sunBossPart1Complete:
                return sun_05b_postSunBoss1_ref;

            case GameStates.sunBossPart2:
                return sun_07_preSunBoss2_ref;

            case GameStates.sunBossPart2Complete:
                return sun_07b_postSunBoss2_ref;

            case GameStates.cannonVsMirrorPuzzle:
                return sun_10_cannonVsMirrorPuzzle_ref;

            case GameStates.sunBossPart3:
                return sun_12_preSunBoss3_ref;

            case GameStates.sunBossPart3Complete:
                return sun_12b_postSunBoss3_ref;

            // The open universe bridge state uses the second universe bridge reference.
            case GameStates.teleportUniverseBridgeOpen:
                return teleport_08UniverseBridge2_ref;

            case GameStates.starSeedPuzzle:
                // The star seed puzzle spawns in the final room.
                return sun_13_finalRoom_ref;

            // test and every state not listed above return null, so callers must handle a missing
            // loader.
            case GameStates.test:
            default:
                return null;
        }
    }

    // We need to map the game state to the closest state, if devs are picking the wrong state
    public static int GetClosestStateIndex(GameStates[] states, GameStates reference)
    {
        // s holds the chosen index. found records whether the loop stopped early on an equal or a
        // greater element.
        var s = -1;
        var found = false;
        // Scans from the start and compares underlying enum values. The result is the closest
        // lower match only when states is in ascending order. Example with values [2,5,9]: a
        // reference of 5 returns index 1, a reference of 7 stops at 9 and returns 1, and a
        // reference of 12 never stops and returns 2.
        for (var i = 0; i < states.Length; i++)
        {
            // An exact match wins immediately, before any greater element is checked.
            if (states[i] == reference)
            {
                s = i;
                found = true;
                break;
            }
            else if (states[i] > reference)
            {
                // The first element greater than the reference picks the one before it. If that
                // element is at index 0, s becomes -1 and is raised by the clamp below.
                s = i - 1;
                found = true;
                break;
            }
        }

        // A reference above every element returns the last index. An empty array also lands here
        // and yields -1.
        if (!found) return states.Length - 1;
        // The clamp only changes s = -1, turning it into 0. Example: [2,5,9] with a reference of 1
        // returns index 0, the next higher state.
        return Mathf.Clamp(s, 0, states.Length - 1);
    }
}
