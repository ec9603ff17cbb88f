/*
 * Restores the game world for a series of checkpoints, from the universe bridge through the third
 * sun boss fight. Each method does the same steps in order: it puts the player at a spawn
 * transform, unlocks four orbs and sets four carried flags to true, and activates warp points
 * whose scene objects exist. It then pushes a fixed state into each scene's state loader, places
 * orbs in containers or on the player, and enters the spawn area's camera box. The methods share
 * the class's scene references and orb fields, and they differ only in which states, containers
 * and spawn points they pick. As a result, each later checkpoint loads the earlier scenes further
 * along. Every method ends by passing the teleport orb to SetStolenBySunBoss with two null
 * arguments.
 */
using UnityEngine;

public partial class LoadGameStateSystem : MonoBehaviour
{
    #region LoadMethods

    /// <summary>
    /// Loads the universe bridge checkpoint with the bullet and teleport bosses recorded as
    /// defeated and the sun 08 pedestal opened. Unlike the later checkpoints, it activates the
    /// transversium 06 warp point rather than the bridge's bullet delay warp point, and it loads
    /// the lift as liftFinished instead of liftFinishedAndMovedBack.
    /// </summary>
    void FirstUniverseBridge()	// Still in Transversium
    {
        // Set Player pos
        SetPlayerPos(transversium_10_UniverseBridge_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_10UniverseBridge>().spawnPoint_universeBridgeArea);

        // Set Orb Unlocked states
        transversiumOrb.UnlockAbility();
        cloakOrb.UnlockAbility();
        teleportOrb.UnlockAbility();
        bulletOrb.UnlockAbility();
        // All four flags are passed true, so the indicator starts with every orb marked as
        // carried. Every checkpoint in this file repeats these four unlocks and this call
        // unchanged.
        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, true);

        // Load Warppoints:
        if (transversium_06_PreBossArea_ref.gameObject)
        {
            // Unity's boolean test on a GameObject is false when the reference is null or the
            // object has been destroyed, so each warp point is activated only when its scene
            // object is present at load time.
            transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint();
        }

        if (bullet_bulletBossSpace_ref.gameObject)
        {
            bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().warpPoint.ActivateWarpPoint();
        }

        if (cloakWorld_toggleRoom_ref.gameObject)
        {
            cloakWorld_toggleRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_13ToggleRoom>().toggleRoomTransformLogic.warppoint.ActivateWarpPoint();
        }

        if (teleport_trekWithOrbBots_ref.gameObject)
        {
            teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().warpPoint.ActivateWarpPoint();
        }

        // Load States
        transversium_09_OrbPoweredLift_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_09OrbPoweredLift>().LoadSceneState(StateLoader_Transversium_09OrbPoweredLift.MyState.liftFinished);
        // The toggle room is loaded in its ready state here. UniverseBridgeAreaSolved and
        // IntroBulletDelay load warpPointNorth instead, and the two last checkpoints load
        // warpPointEast.
        cloakWorld_toggleRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_13ToggleRoom>().LoadSceneState(StateLoader_CloakWorld_13ToggleRoom.MyState.ready);

        // Both bullet boss scenes and both teleport boss scenes get their defeated states, and
        // every later checkpoint sets the same four states.
        bullet_preBulletBoss_ref.gameObject.GetComponentNoAlloc<StateLoader_PreBulletBoss>().LoadSceneState(StateLoader_PreBulletBoss.MyState.bossDefeated);
        bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().LoadSceneState(StateLoader_BulletBossSpace.MyState.bossDefeated);
        teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
        teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);
        // warpPedestalOpened is the earliest sun 08 puzzle state in this file.
        // UniverseBridgeAreaSolved loads finalBarrierOpened and IntroBulletDelay loads finished.
        sun_08_universeBridgePuzzle_ref.gameObject.GetComponent<StateLoader_Sun_08_UniverseBridgePuzzle>().LoadSceneState(StateLoader_Sun_08_UniverseBridgePuzzle.MyState.warpPedestalOpened);
        sun_07_preSunBoss2_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_07_PreSunBoss2>().LoadCompleted(); //Remote invoked, visuals do not need init

        // Set Orbs In Warppedestal or warp pedestal result
        {
            // The containers come from the lift loader whose liftFinished state was loaded above.
            // Index 0 of orbContainersWithCover receives the cloak orb and index 1 the bullet orb,
            // so that array's order decides which orb ends up where.
            var sceneStateLoad = transversium_09_OrbPoweredLift_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_09OrbPoweredLift>();
            var orbContainerSwappingLift = sceneStateLoad.newMultiOrbLift;
            var cloakOrb_container = orbContainerSwappingLift.orbContainersWithCover[0].orbContainer;
            SetOrbInOrbContainer(cloakOrb, cloakOrb_container);

            var bulletOrb_container = orbContainerSwappingLift.orbContainersWithCover[1].orbContainer;
            SetOrbInOrbContainer(bulletOrb, bulletOrb_container);
        }
        {
            // The transversium orb goes into the container of the sun 08 warp pedestal, the same
            // pedestal whose opened state was loaded above.
            var transversiumOrb_container = sun_08_universeBridgePuzzle_ref.gameObject.GetComponent<StateLoader_Sun_08_UniverseBridgePuzzle>().pedestalAnimationLogic.warpPedestal.GetOrbContainer();
            SetOrbInOrbContainer(transversiumOrb, transversiumOrb_container);
            // Calling PlayerEnteredArea directly applies the spawn area's camera box at load time,
            // without the player having to move into it.
            transversium_10_UniverseBridge_ref.gameObject.GetComponent<StateLoader_Transversium_10UniverseBridge>().camBoxAtSpawn.PlayerEnteredArea();
        }

        #region Remote invokes
        {
            // The teleport orb is the only orb this method neither puts in a container nor gives
            // to the player. Instead it is passed, with two nulls, to SetStolenBySunBoss, the call
            // every checkpoint here ends with.
            SetStolenBySunBoss(null, null, teleportOrb);
        }
        #endregion


        // Only this checkpoint sets remoteActivateToggleAtStartUp; the other methods in this file
        // leave it unchanged.
        remoteActivateToggleAtStartUp = true;
    }

    /// <summary>
    /// Loads the checkpoint after the universe bridge puzzle's final barrier opens, spawning at the
    /// sun 08 loader's barrier-open point. From here on, the transversium 10 bullet delay warp
    /// point replaces the transversium 06 one, and the lift loads liftFinishedAndMovedBack.
    /// </summary>
    void UniverseBridgeAreaSolved() // Transversium 10 UniverseBridge area or Cloak 14 a3
    {
        // Set Player pos
        SetPlayerPos(sun_08_universeBridgePuzzle_ref.gameObject.GetComponent<StateLoader_Sun_08_UniverseBridgePuzzle>().spawnPointWhenBarrierOpened);

        // Set Orb Unlocked states
        transversiumOrb.UnlockAbility();
        cloakOrb.UnlockAbility();
        teleportOrb.UnlockAbility();
        bulletOrb.UnlockAbility();
        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, true);

        // Load Warppoints:
        if (transversium_10_UniverseBridge_ref.gameObject)
        {
            transversium_10_UniverseBridge_ref.gameObject.GetComponent<StateLoader_Transversium_10UniverseBridge>().bulletDelayWarpPoint.ActivateWarpPoint();
        }
        
        if (bullet_bulletBossSpace_ref.gameObject)
        {
            bullet_bulletBossSpace_ref.gameObject.GetComponent<StateLoader_BulletBossSpace>().warpPoint.ActivateWarpPoint();
        }

        if (cloakWorld_toggleRoom_ref.gameObject)
        {
            cloakWorld_toggleRoom_ref.gameObject.GetComponent<StateLoader_CloakWorld_13ToggleRoom>().toggleRoomTransformLogic.warppoint.ActivateWarpPoint();
        }

        if (teleport_trekWithOrbBots_ref.gameObject)
        {
            teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().warpPoint.ActivateWarpPoint();
        }

        // Load States
        transversium_09_OrbPoweredLift_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_09OrbPoweredLift>().LoadSceneState(StateLoader_Transversium_09OrbPoweredLift.MyState.liftFinishedAndMovedBack);
        // From this checkpoint onward, the transversium 10 bridge is loaded as done with its orb
        // switch retracted.
        transversium_10_UniverseBridge_ref.gameObject.GetComponent<StateLoader_Transversium_10UniverseBridge>().LoadSceneState(StateLoader_Transversium_10UniverseBridge.MyState.doneAndBridgeOrbSwitchRetracted);
        cloakWorld_toggleRoom_ref.gameObject.GetComponent<StateLoader_CloakWorld_13ToggleRoom>().LoadSceneState(StateLoader_CloakWorld_13ToggleRoom.MyState.warpPointNorth);

        bullet_preBulletBoss_ref.gameObject.GetComponentNoAlloc<StateLoader_PreBulletBoss>().LoadSceneState(StateLoader_PreBulletBoss.MyState.bossDefeated);
        bullet_bulletBossSpace_ref.gameObject.GetComponent<StateLoader_BulletBossSpace>().LoadSceneState(StateLoader_BulletBossSpace.MyState.bossDefeated);
        teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
        teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);
        // finalBarrierOpened is the middle of the three sun 08 states used in this file, between
        // warpPedestalOpened and finished.
        sun_08_universeBridgePuzzle_ref.gameObject.GetComponent<StateLoader_Sun_08_UniverseBridgePuzzle>().LoadSceneState(StateLoader_Sun_08_UniverseBridgePuzzle.MyState.finalBarrierOpened);

        sun_07_preSunBoss2_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_07_PreSunBoss2>().LoadCompleted(); //Remote invoked, visuals do not need init


        // Set Orbs In Warppedestal or warp pedestal result
        {
            // The bullet orb goes into the sun 08 orb turret's container, and the cloak orb goes
            // into the container of the second pedestal's warp pedestal.
            var bulletOrb_container = sun_08_universeBridgePuzzle_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_08_UniverseBridgePuzzle>().orbTurret.orbContainer;
            SetOrbInOrbContainer(bulletOrb, bulletOrb_container);
        }
        {
            var cloakOrb_container = sun_08_universeBridgePuzzle_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_08_UniverseBridgePuzzle>().pedestalAnimationLogic2.warpPedestal.GetOrbContainer();
            SetOrbInOrbContainer(cloakOrb, cloakOrb_container);
            // The transversium orb is carried rather than placed. SetOrbOnPlayer receives the sun
            // universe's Universe component, which every later checkpoint also passes.
            SetOrbOnPlayer(transversiumOrb, sunUniverse_ref.gameObject.GetComponentNoAlloc<Universe>());
            sun_08_universeBridgePuzzle_ref.gameObject.GetComponent<StateLoader_Sun_08_UniverseBridgePuzzle>().camBoxAtSpawn.PlayerEnteredArea();
        }

        #region Remote invokes
        {
            SetStolenBySunBoss(null, null, teleportOrb);
        }
        #endregion
    }

    /// <summary>
    /// Loads the sun 08b intro checkpoint and keeps its state loader in sceneStateLoad, so the
    /// spawn transform, the scene state, both orb containers and the camera box all come from that
    /// one component.
    /// </summary>
    void IntroBulletDelay() // Sun 08b Intro ready to cross
    {
        // Set Player pos
        var sceneStateLoad = sun_08b_introBulletDelay_ref.gameObject.GetComponent<StateLoader_Sun_08b_IntroBulletDelay>();
        SetPlayerPos(sceneStateLoad.playerSpawnPos);
        // Besides setting the position, the player is turned to face the spawn transform's forward
        // axis. The two earlier checkpoints and the two last ones set only the position.
        SetPlayerLookDirection(sceneStateLoad.playerSpawnPos.forward);

        // Set Orb Unlocked states
        transversiumOrb.UnlockAbility();
        cloakOrb.UnlockAbility();
        teleportOrb.UnlockAbility();
        bulletOrb.UnlockAbility();
        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, true);

        // Load Warppoints:
        if (transversium_10_UniverseBridge_ref.gameObject)
        {
            transversium_10_UniverseBridge_ref.gameObject.GetComponent<StateLoader_Transversium_10UniverseBridge>().bulletDelayWarpPoint.ActivateWarpPoint();
        }
        if (bullet_bulletBossSpace_ref.gameObject)
        {
            bullet_bulletBossSpace_ref.gameObject.GetComponent<StateLoader_BulletBossSpace>().warpPoint.ActivateWarpPoint();
        }

        if (cloakWorld_toggleRoom_ref.gameObject)
        {
            cloakWorld_toggleRoom_ref.gameObject.GetComponent<StateLoader_CloakWorld_13ToggleRoom>().toggleRoomTransformLogic.warppoint.ActivateWarpPoint();
        }

        if (teleport_trekWithOrbBots_ref.gameObject)
        {
            teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().warpPoint.ActivateWarpPoint();
        }

        // Load States
        transversium_09_OrbPoweredLift_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_09OrbPoweredLift>().LoadSceneState(StateLoader_Transversium_09OrbPoweredLift.MyState.liftFinishedAndMovedBack);
        transversium_10_UniverseBridge_ref.gameObject.GetComponent<StateLoader_Transversium_10UniverseBridge>().LoadSceneState(StateLoader_Transversium_10UniverseBridge.MyState.doneAndBridgeOrbSwitchRetracted);
        // This method and CannonVsMirrorPuzzle are the only ones here that load the teleport orb
        // ancestor room, and both load it as finished.
        cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponent<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.finished);
        cloakWorld_toggleRoom_ref.gameObject.GetComponent<StateLoader_CloakWorld_13ToggleRoom>().LoadSceneState(StateLoader_CloakWorld_13ToggleRoom.MyState.warpPointNorth);

        bullet_preBulletBoss_ref.gameObject.GetComponent<StateLoader_PreBulletBoss>().LoadSceneState(StateLoader_PreBulletBoss.MyState.bossDefeated);
        bullet_bulletBossSpace_ref.gameObject.GetComponent<StateLoader_BulletBossSpace>().LoadSceneState(StateLoader_BulletBossSpace.MyState.bossDefeated);

        // Here the trek scene's state load is wrapped in the same existence check as its warp
        // point. The other methods call it without that check.
        if (teleport_trekWithOrbBots_ref.gameObject)
        {
            teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
        }

        teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);

        sun_08_universeBridgePuzzle_ref.gameObject.GetComponent<StateLoader_Sun_08_UniverseBridgePuzzle>().LoadSceneState(StateLoader_Sun_08_UniverseBridgePuzzle.MyState.finished);
        // With the sun 08 puzzle finished above, the current scene is set to pedestalOpened, and
        // its two containers then receive the bullet and cloak orbs.
        sceneStateLoad.LoadSceneState(StateLoader_Sun_08b_IntroBulletDelay.MyState.pedestalOpened);


        // Set Orbs In Warppedestal or warp pedestal result
        {
            var bulletOrb_container = sceneStateLoad.orbContainer1;
            SetOrbInOrbContainer(bulletOrb, bulletOrb_container);
        }
        {
            var cloakOrb_container = sceneStateLoad.orbContainer2;
            SetOrbInOrbContainer(cloakOrb, cloakOrb_container);
            SetOrbOnPlayer(transversiumOrb, sunUniverse_ref.gameObject.GetComponentNoAlloc<Universe>());
            // This scene's camera box is entered directly so the camera starts in the spawn area's
            // setup.
            sceneStateLoad.cameraBlendBoxWhenSpawnHere.PlayerEnteredArea();
        }

        #region Remote invokes
        {
            SetStolenBySunBoss(null, null, teleportOrb);
        }
        #endregion
    }

    /// <summary>
    /// Loads the sun 10 checkpoint one step after IntroBulletDelay: sun 08b is now finished, sun 10
    /// gets pedestalOpened, and the bullet and cloak orbs go into sun 10's two containers. Unlike
    /// IntroBulletDelay, it loads the toggle room as ready rather than warpPointNorth.
    /// </summary>
    void CannonVsMirrorPuzzle() // Sun 10 Cannon vs mirror puzzle
    {
        var sceneState = sun_10_cannonVsMirrorPuzzle_ref.gameObject.GetComponent<StateLoader_Sun_10_CannonVSMirrorPuzzle>();

        // Set Player pos
        var player_spawn_point  = sceneState.playerSpawnPos;
        SetPlayerPos(player_spawn_point);
        // As in IntroBulletDelay, the player faces along the spawn transform's forward axis.
        SetPlayerLookDirection(player_spawn_point.forward);

        // Set Orb Unlocked states
        transversiumOrb.UnlockAbility();
        cloakOrb.UnlockAbility();
        teleportOrb.UnlockAbility();
        bulletOrb.UnlockAbility();
        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, true);

        // Load Warppoints:
        if (transversium_10_UniverseBridge_ref.gameObject)
        {
            transversium_10_UniverseBridge_ref.gameObject.GetComponent<StateLoader_Transversium_10UniverseBridge>().bulletDelayWarpPoint.ActivateWarpPoint();
        }
        
        if (bullet_bulletBossSpace_ref.gameObject)
        {
            bullet_bulletBossSpace_ref.gameObject.GetComponent<StateLoader_BulletBossSpace>().warpPoint.ActivateWarpPoint();
        }

        if (cloakWorld_toggleRoom_ref.gameObject)
        {
            cloakWorld_toggleRoom_ref.gameObject.GetComponent<StateLoader_CloakWorld_13ToggleRoom>().toggleRoomTransformLogic.warppoint.ActivateWarpPoint();
        }

        if (teleport_trekWithOrbBots_ref.gameObject)
        {
            teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().warpPoint.ActivateWarpPoint();
        }

        // Load States
        transversium_09_OrbPoweredLift_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_09OrbPoweredLift>().LoadSceneState(StateLoader_Transversium_09OrbPoweredLift.MyState.liftFinishedAndMovedBack);
        transversium_10_UniverseBridge_ref.gameObject.GetComponent<StateLoader_Transversium_10UniverseBridge>().LoadSceneState(StateLoader_Transversium_10UniverseBridge.MyState.doneAndBridgeOrbSwitchRetracted);
        cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponent<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.finished);
        cloakWorld_toggleRoom_ref.gameObject.GetComponent<StateLoader_CloakWorld_13ToggleRoom>().LoadSceneState(StateLoader_CloakWorld_13ToggleRoom.MyState.ready);

        bullet_preBulletBoss_ref.gameObject.GetComponent<StateLoader_PreBulletBoss>().LoadSceneState(StateLoader_PreBulletBoss.MyState.bossDefeated);
        bullet_bulletBossSpace_ref.gameObject.GetComponent<StateLoader_BulletBossSpace>().LoadSceneState(StateLoader_BulletBossSpace.MyState.bossDefeated);
        teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
        teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);
        sun_08b_introBulletDelay_ref.gameObject.GetComponent<StateLoader_Sun_08b_IntroBulletDelay>().LoadSceneState(StateLoader_Sun_08b_IntroBulletDelay.MyState.finished);
        // The current scene's state is loaded after all the earlier scenes' states, following the
        // same order as the other checkpoints.
        sceneState.LoadSceneState(StateLoader_Sun_10_CannonVSMirrorPuzzle.MyState.pedestalOpened);


        // Set Orbs In Warppedestal or warp pedestal result
        {
            var bulletOrb_container = sceneState.orbContainer1;
            SetOrbInOrbContainer(bulletOrb, bulletOrb_container);
        }
        {
            var cloakOrb_container = sceneState.orbContainer2;
            SetOrbInOrbContainer(cloakOrb, cloakOrb_container);
            SetOrbOnPlayer(transversiumOrb, sunUniverse_ref.gameObject.GetComponentNoAlloc<Universe>());
            
            // The camera box is read from a new component lookup on the sun 10 object rather than
            // from the sceneState local.
            sun_10_cannonVsMirrorPuzzle_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_10_CannonVSMirrorPuzzle>().cameraBlendBox.PlayerEnteredArea();
        }
        
        #region Remote invokes
        {
            SetStolenBySunBoss(null, null, teleportOrb);
        }
        #endregion
    }

    /// <summary>
    /// Loads the checkpoint after the cannon versus mirror puzzle, spawning at the pre sun boss 3
    /// loader's playerSpawnPos and entering the camera box of sun 11's lift. The transversium 10
    /// and pre bullet boss loaders are kept in locals because each supplies both a state load and
    /// an orb container.
    /// </summary>
    void CannonVsMirrorPuzzleSolved()   // Sun area after cannon vs mirror pyzzle solved
    {
        // Set Player pos
        var pos = sun_12_preSunBoss3_ref.gameObject.GetComponent<StateLoader_Sun_12_PreSunBoss3>().playerSpawnPos;
        SetPlayerPos(pos);

        // Set Orb Unlocked states
        transversiumOrb.UnlockAbility();
        cloakOrb.UnlockAbility();
        teleportOrb.UnlockAbility();
        bulletOrb.UnlockAbility();
        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, true);

        // Load Warppoints:
        var transv10ScState = transversium_10_UniverseBridge_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_10UniverseBridge>();
        // Unlike the earlier checkpoints, this warp point activation has no existence check on the
        // transversium 10 object.
        transv10ScState.bulletDelayWarpPoint.ActivateWarpPoint();

        if (bullet_bulletBossSpace_ref.gameObject)
        {
            bullet_bulletBossSpace_ref.gameObject.GetComponent<StateLoader_BulletBossSpace>().warpPoint.ActivateWarpPoint();
        }

        if (cloakWorld_toggleRoom_ref.gameObject)
        {
            cloakWorld_toggleRoom_ref.gameObject.GetComponent<StateLoader_CloakWorld_13ToggleRoom>().toggleRoomTransformLogic.warppoint.ActivateWarpPoint();
        }

        if (teleport_trekWithOrbBots_ref.gameObject)
        {
            teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().warpPoint.ActivateWarpPoint();
        }

        // Load States
        transversium_09_OrbPoweredLift_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_09OrbPoweredLift>().LoadSceneState(StateLoader_Transversium_09OrbPoweredLift.MyState.liftFinishedAndMovedBack);
        transv10ScState.LoadSceneState(StateLoader_Transversium_10UniverseBridge.MyState.doneAndBridgeOrbSwitchRetracted);
        // The toggle room is loaded as warpPointEast, as in SunBossPart3.
        cloakWorld_toggleRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_13ToggleRoom>().LoadSceneState(StateLoader_CloakWorld_13ToggleRoom.MyState.warpPointEast);

        var bullet10_ScState = bullet_preBulletBoss_ref.gameObject.GetComponentNoAlloc<StateLoader_PreBulletBoss>();
        bullet10_ScState.LoadSceneState(StateLoader_PreBulletBoss.MyState.bossDefeated);
        bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().LoadSceneState(StateLoader_BulletBossSpace.MyState.bossDefeated);
        teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
        teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);
        // Sun 11 is loaded as finished, and SunBossPart3 advances it to finishedAndNexTPortalOpen.
        sun_11_MirrorsAndOrbJumpPad_ref.gameObject.GetComponent<StateLoader_Sun_11MirrorsAndOrbJumpPad>().LoadSceneState(StateLoader_Sun_11MirrorsAndOrbJumpPad.MyState.finished);

        // Set cameras (scene load)
        sun_11_MirrorsAndOrbJumpPad_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_11MirrorsAndOrbJumpPad>().liftCameraBlendBox.PlayerEnteredArea();

        // Set the orbs (scene load)
        var transversiumOrb_container = bullet10_ScState.orbContainerBehindFence;
        // Going by the code rather than the names: the bullet orb is carried, the container behind
        // the pre bullet boss fence (held in transversiumOrb_container) receives the transversium
        // orb, and the transversium 10 left container receives the cloak orb.
        SetOrbOnPlayer(bulletOrb, sunUniverse_ref.gameObject.GetComponentNoAlloc<Universe>());
        SetOrbInOrbContainer(transversiumOrb, transversiumOrb_container);

        var warp_container_left = transv10ScState.orbContainerLeft;
        SetOrbInOrbContainer(cloakOrb, warp_container_left);


        #region Remote invokes
        {
            SetStolenBySunBoss(null, null, teleportOrb);
        }
        #endregion
    }

    /// <summary>
    /// Loads the third sun boss checkpoint. It repeats CannonVsMirrorPuzzleSolved's warp points and
    /// states, but moves sun 11 to finishedAndNexTPortalOpen, opens the sun 12 lift, and spawns at
    /// playerSpawnPos_sunBoss3.
    /// </summary>
    void SunBossPart3()
    {
        // The loader lookup is kept inside the inner block, so only the spawn transform outlives
        // it.
        UnityEngine.Transform pos;
        {
            var sceneStateLoader_ref = sun_12_preSunBoss3_ref.gameObject.GetComponent<StateLoader_Sun_12_PreSunBoss3>();
            pos = sceneStateLoader_ref.playerSpawnPos_sunBoss3;
        }

        SetPlayerPos(pos);

        // Set Orb Unlocked states
        transversiumOrb.UnlockAbility();
        cloakOrb.UnlockAbility();
        teleportOrb.UnlockAbility();
        bulletOrb.UnlockAbility();
        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, true);

        // Load Warppoints:
        var transv10ScState = transversium_10_UniverseBridge_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_10UniverseBridge>();
        transv10ScState.bulletDelayWarpPoint.ActivateWarpPoint();

        if (bullet_bulletBossSpace_ref.gameObject)
        {
            bullet_bulletBossSpace_ref.gameObject.GetComponent<StateLoader_BulletBossSpace>().warpPoint.ActivateWarpPoint();
        }

        if (cloakWorld_toggleRoom_ref.gameObject)
        {
            cloakWorld_toggleRoom_ref.gameObject.GetComponent<StateLoader_CloakWorld_13ToggleRoom>().toggleRoomTransformLogic.warppoint.ActivateWarpPoint();
        }

        if (teleport_trekWithOrbBots_ref.gameObject)
        {
            teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().warpPoint.ActivateWarpPoint();
        }

        // Load States
        transversium_09_OrbPoweredLift_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_09OrbPoweredLift>().LoadSceneState(StateLoader_Transversium_09OrbPoweredLift.MyState.liftFinishedAndMovedBack);
        transv10ScState.LoadSceneState(StateLoader_Transversium_10UniverseBridge.MyState.doneAndBridgeOrbSwitchRetracted);
        cloakWorld_toggleRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_13ToggleRoom>().LoadSceneState(StateLoader_CloakWorld_13ToggleRoom.MyState.warpPointEast);

        var bullet10_ScState = bullet_preBulletBoss_ref.gameObject.GetComponentNoAlloc<StateLoader_PreBulletBoss>();
        bullet10_ScState.LoadSceneState(StateLoader_PreBulletBoss.MyState.bossDefeated);
        bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().LoadSceneState(StateLoader_BulletBossSpace.MyState.bossDefeated);
        teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
        teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);
        sun_11_MirrorsAndOrbJumpPad_ref.gameObject.GetComponent<StateLoader_Sun_11MirrorsAndOrbJumpPad>().LoadSceneState(StateLoader_Sun_11MirrorsAndOrbJumpPad.MyState.finishedAndNexTPortalOpen);
        // The sun 12 scene is advanced through SunLiftOpened rather than a LoadSceneState enum
        // value.
        sun_12_preSunBoss3_ref.gameObject.GetComponent<StateLoader_Sun_12_PreSunBoss3>().SunLiftOpened();

        // Set cameras (scene load)
        sun_11_MirrorsAndOrbJumpPad_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_11MirrorsAndOrbJumpPad>().liftCameraBlendBox.PlayerEnteredArea();

        // Set the orbs (scene load)
        var bulletOrb_container = sun_12_preSunBoss3_ref.gameObject.GetComponent<StateLoader_Sun_12_PreSunBoss3>().sunLift.orbGroups[0].container;
        // By index, group 0's container receives the transversium orb and group 1's receives the
        // cloak orb, whatever the variable names suggest, while the bullet orb is carried.
        var warp_container_left = sun_12_preSunBoss3_ref.gameObject.GetComponent<StateLoader_Sun_12_PreSunBoss3>().sunLift.orbGroups[1].container;
        
        SetOrbOnPlayer(bulletOrb, sunUniverse_ref.gameObject.GetComponentNoAlloc<Universe>());
        //Now set their origin universe to sun universe
        SetOrbInOrbContainer(transversiumOrb, bulletOrb_container);
        // Only this checkpoint calls SetParentUniverse. Each call comes right after its orb is
        // placed and passes the same sun Universe component that SetOrbOnPlayer receives.
        transversiumOrb.SetParentUniverse(sunUniverse_ref.gameObject.GetComponentNoAlloc<Universe>());
        SetOrbInOrbContainer(cloakOrb, warp_container_left);
        cloakOrb.SetParentUniverse(sunUniverse_ref.gameObject.GetComponentNoAlloc<Universe>());
        
        #region Remote invokes
        {
            // As in every checkpoint above, the teleport orb goes to SetStolenBySunBoss with two
            // nulls.
            SetStolenBySunBoss(null, null, teleportOrb);
        }
        #endregion
    }

    #endregion
}
