/*
 * Restores the world for four save points: the finished third sun boss fight, two stages at the
 * teleport universe bridge, and two stages of the green-in-green area. Each method follows the
 * same order. It places the player, unlocks all four orbs and marks them as carried, activates
 * warp points, pushes a fixed state into each area's StateLoader, triggers a camera area, and
 * finally puts each orb into a container or onto the player. Warp points must be activated before
 * the scene states are loaded. The later save points load more area states on top of the set
 * shared by all four methods.
 */
using UnityEngine;

public partial class LoadGameStateSystem : MonoBehaviour
{
    #region lifts

    /// <summary>
    /// Loads the state right after the third sun boss fight. The player spawns at the charge
    /// station in sun area 12, the teleport orb is held by the player, the other three orbs sit in
    /// the charge station's carriers, and the camera is switched to the final room's flying-orbs
    /// camera.
    /// </summary>
    private void SunBossPart3Complete()
    {
        //set player
        var chargeStationLoader = sun_12_preSunBoss3_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_12_PreSunBoss3>();
        SetPlayerPos(chargeStationLoader.playerSpawnCompletePos);
        // The spawn transform's forward axis is the look direction, so rotating that transform in
        // the scene changes where the player faces on load.
        SetPlayerLookDirection(chargeStationLoader.playerSpawnCompletePos.forward);

        //set orbs
        transversiumOrb.UnlockAbility(true);
        cloakOrb.UnlockAbility(true);
        teleportOrb.UnlockAbility(true);
        bulletOrb.UnlockAbility(true);
        // Passes true for all four flags, so the indicator system counts every orb as already
        // carried and does not treat any of them as a first pickup.
        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, true);

        //set warppoints activated
        if (transversium_10_UniverseBridge_ref.gameObject)
        {//acivae before state load, so lifts get shut down
            var transversiumState = transversium_10_UniverseBridge_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_10UniverseBridge>();
            // Only this method also checks that the warp point field is set; the other methods
            // call ActivateWarpPoint on it directly.
            if (transversiumState.bulletDelayWarpPoint)
            {
                transversiumState.bulletDelayWarpPoint.ActivateWarpPoint(true);
            }
        }

        // Same guard pattern: the warp point of each area is activated only if the area's object
        // exists. The four warp points are the same in every method of this file.
        if (bullet_bulletBossSpace_ref.gameObject)
        {
            bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().warpPoint.ActivateWarpPoint(true);
        }

        if(cloakWorld_toggleRoom_ref.gameObject)
        {
            cloakWorld_toggleRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_13ToggleRoom>().toggleRoomTransformLogic.warppoint.ActivateWarpPoint(true);
        }

        if(teleport_trekWithOrbBots_ref.gameObject)
        {
            teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().warpPoint.ActivateWarpPoint(true);
        }

        //set scene states
        transversium_09_OrbPoweredLift_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_09OrbPoweredLift>().LoadSceneState(StateLoader_Transversium_09OrbPoweredLift.MyState.liftFinishedAndMovedBack);
        transversium_10_UniverseBridge_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_10UniverseBridge>().LoadSceneState(StateLoader_Transversium_10UniverseBridge.MyState.doneAndBridgeOrbSwitchRetracted);
        cloakWorld_toggleRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_13ToggleRoom>().LoadSceneState(StateLoader_CloakWorld_13ToggleRoom.MyState.ready);
        bullet_preBulletBoss_ref.gameObject.GetComponentNoAlloc<StateLoader_PreBulletBoss>().LoadSceneState(StateLoader_PreBulletBoss.MyState.bossDefeated);
        bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().LoadSceneState(StateLoader_BulletBossSpace.MyState.bossDefeated);
        teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
        teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);

        // Runs after the other areas have their states, and before the orbs are placed into this
        // loader's carriers below.
        chargeStationLoader.LoadCompleted(); //the script at the position where the chargeball is standing

        //set orbs
        SetOrbOnPlayer(teleportOrb, sunUniverse_ref.gameObject.GetComponentNoAlloc<Universe>());
        chargeStationLoader.carrierBulletOrb.LoadComplete(bulletOrb); //choose charge ball as attachments from start, as we will be kept at spawn position anyways
        // Each carrier gets the orb matching its name: bullet, cloak and transversium, in that
        // order.
        chargeStationLoader.carrierCloakOrb.LoadComplete(cloakOrb);
        chargeStationLoader.carrierTransversiumOrb.LoadComplete(transversiumOrb);

        // The final room camera is set up in two steps: the arrival camera box first reacts as if
        // the player walked in, then the custom flying-orbs camera mode is switched on, so it is
        // the last camera call of this method.
        var finalRoomState = sun_13_finalRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_13FinalRoom>();
        finalRoomState.camBoxArriving.PlayerEnteredArea();

        finalRoomState.customCam_SunFlyingOrbs.SetCamModeActive();
    }

    /// <summary>
    /// Loads the state where the splitter lift at teleport bridge 08 has landed. The three
    /// non-teleport orbs sit in the lift segments' containers, and the teleport orb rests in the
    /// final room's warp pedestal.
    /// </summary>
    private void TeleportSplitterLiftDone()
    {
        //set player pos
        SetPlayerPos(teleport_08UniverseBridge2_ref.gameObject.GetComponent<StateLoader_Teleport_08UniverseBridge>().playerSpawnPos_splitterLiftDone);
        SetPlayerLookDirection(teleport_08UniverseBridge2_ref.gameObject.GetComponent<StateLoader_Teleport_08UniverseBridge>().playerSpawnPos_splitterLiftDone.forward);

        //set orbs
        transversiumOrb.UnlockAbility(true);
        cloakOrb.UnlockAbility(true);
        teleportOrb.UnlockAbility(true);
        bulletOrb.UnlockAbility(true);
        // Same orb setup as every method in this file: all four abilities unlocked and all four
        // carried flags set to true.
        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, true);
        //set warppoints activated
        if (transversium_10_UniverseBridge_ref.gameObject)
        {//acivae before state load, so lifts get shut down
            // Unlike SunBossPart3Complete, the bulletDelayWarpPoint field itself is not
            // null-checked before ActivateWarpPoint is called.
            transversium_10_UniverseBridge_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_10UniverseBridge>().bulletDelayWarpPoint.ActivateWarpPoint(true);
        }

        if (bullet_bulletBossSpace_ref.gameObject)
        {
            bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().warpPoint.ActivateWarpPoint(true);
        }

        if (cloakWorld_toggleRoom_ref.gameObject)
        {
            cloakWorld_toggleRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_13ToggleRoom>().toggleRoomTransformLogic.warppoint.ActivateWarpPoint(true);
        }

        if (teleport_trekWithOrbBots_ref.gameObject)
        {
            teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().warpPoint.ActivateWarpPoint(true);
        }

        //set scene states
        transversium_09_OrbPoweredLift_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_09OrbPoweredLift>().LoadSceneState(StateLoader_Transversium_09OrbPoweredLift.MyState.liftFinishedAndMovedBack);
        transversium_10_UniverseBridge_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_10UniverseBridge>().LoadSceneState(StateLoader_Transversium_10UniverseBridge.MyState.doneAndBridgeOrbSwitchRetracted);
        cloakWorld_toggleRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_13ToggleRoom>().LoadSceneState(StateLoader_CloakWorld_13ToggleRoom.MyState.ready);
        bullet_preBulletBoss_ref.gameObject.GetComponentNoAlloc<StateLoader_PreBulletBoss>().LoadSceneState(StateLoader_PreBulletBoss.MyState.bossDefeated);
        bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().LoadSceneState(StateLoader_BulletBossSpace.MyState.bossDefeated);
        teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
        teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);

        // These three states set the save point: bridge 08 in splitterLanded, the sun 12 charge
        // station completed, and the final room pedestal open. The pedestal has to be open because
        // the teleport orb is put into its container at the end.
        teleport_08UniverseBridge2_ref.gameObject.GetComponentNoAlloc<StateLoader_Teleport_08UniverseBridge>().LoadSceneState(StateLoader_Teleport_08UniverseBridge.MyState.splitterLanded);
        sun_12_preSunBoss3_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_12_PreSunBoss3>().LoadCompleted();
        sun_13_finalRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_13FinalRoom>().LoadSceneState(StateLoader_Sun_13FinalRoom.MyState.warpPedestalOpened);
        //set cam mode
        teleport_08UniverseBridge2_ref.gameObject.GetComponentNoAlloc<StateLoader_Teleport_08UniverseBridge>().camBlendBoxAtPlayerSpawn_splitterLift.PlayerEnteredArea();

        //set orb inside container containers
        OrbContainer transversiumContainer = teleport_08UniverseBridge2_ref.gameObject.GetComponentNoAlloc<StateLoader_Teleport_08UniverseBridge>().splittingLiftSegments[0].orbContainerWithCover.orbContainer;
        SetOrbInOrbContainer(transversiumOrb, transversiumContainer);
        OrbContainer bulletContainer = teleport_08UniverseBridge2_ref.gameObject.GetComponentNoAlloc<StateLoader_Teleport_08UniverseBridge>().splittingLiftSegments[1].orbContainerWithCover.orbContainer;
        SetOrbInOrbContainer(bulletOrb, bulletContainer);
        OrbContainer cloakContainer = teleport_08UniverseBridge2_ref.gameObject.GetComponentNoAlloc<StateLoader_Teleport_08UniverseBridge>().splittingLiftSegments[2].orbContainerWithCover.orbContainer;
        SetOrbInOrbContainer(cloakOrb, cloakContainer);

        // The teleport orb is put into the final room's warp pedestal container, the same spot
        // used by all three methods that follow.
        OrbContainer teleportContainer = sun_13_finalRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_13FinalRoom>().pedestalAnimationLogic.warpPedestal.GetOrbContainer();
        SetOrbInOrbContainer(teleportOrb, teleportContainer);

    }

    /// <summary>
    /// Loads the state where the universe bridge at teleport 08 has its warp pedestal opened. The
    /// transversium and cloak orbs sit in the bridge gate's lift switches, and the bullet orb sits
    /// in the container at the bullet field.
    /// </summary>
    private void TeleportUniverseBridgeOpen()
    {
        //set player pos
        SetPlayerPos(teleport_08UniverseBridge2_ref.gameObject.GetComponent<StateLoader_Teleport_08UniverseBridge>().playerSpawnPos);

        //set orbs
        transversiumOrb.UnlockAbility(true);
        cloakOrb.UnlockAbility(true);
        teleportOrb.UnlockAbility(true);
        bulletOrb.UnlockAbility(true);
        // All four orbs are unlocked and marked as carried, as in the other save points.
        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, true);

        //set warppoints activated
        if (transversium_10_UniverseBridge_ref.gameObject)
        {//acivae before state load, so lifts get shut down
            // The warp point field is called without its own null check; only the area object is
            // tested.
            transversium_10_UniverseBridge_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_10UniverseBridge>().bulletDelayWarpPoint.ActivateWarpPoint(true);
        }

        if (bullet_bulletBossSpace_ref.gameObject)
        {
            // The next three warp points use the same guard on the area object.
            bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().warpPoint.ActivateWarpPoint(true);
        }

        if (cloakWorld_toggleRoom_ref.gameObject)
        {
            cloakWorld_toggleRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_13ToggleRoom>().toggleRoomTransformLogic.warppoint.ActivateWarpPoint(true);
        }

        if (teleport_trekWithOrbBots_ref.gameObject)
        {
            teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().warpPoint.ActivateWarpPoint(true);
        }

        //set scene states
        transversium_09_OrbPoweredLift_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_09OrbPoweredLift>().LoadSceneState(StateLoader_Transversium_09OrbPoweredLift.MyState.liftFinishedAndMovedBack);
        transversium_10_UniverseBridge_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_10UniverseBridge>().LoadSceneState(StateLoader_Transversium_10UniverseBridge.MyState.doneAndBridgeOrbSwitchRetracted);
        cloakWorld_toggleRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_13ToggleRoom>().LoadSceneState(StateLoader_CloakWorld_13ToggleRoom.MyState.ready);
        bullet_preBulletBoss_ref.gameObject.GetComponentNoAlloc<StateLoader_PreBulletBoss>().LoadSceneState(StateLoader_PreBulletBoss.MyState.bossDefeated);
        bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().LoadSceneState(StateLoader_BulletBossSpace.MyState.bossDefeated);
        teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
        teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);

        // The bridge state here is warpPedestalOpened, an earlier step than the splitterLanded
        // state loaded by TeleportSplitterLiftDone.
        teleport_08UniverseBridge2_ref.gameObject.GetComponentNoAlloc<StateLoader_Teleport_08UniverseBridge>().LoadSceneState(StateLoader_Teleport_08UniverseBridge.MyState.warpPedestalOpened);
        sun_12_preSunBoss3_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_12_PreSunBoss3>().LoadCompleted();
        sun_13_finalRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_13FinalRoom>().LoadSceneState(StateLoader_Sun_13FinalRoom.MyState.warpPedestalOpened);
        //set cam mode
        teleport_08UniverseBridge2_ref.gameObject.GetComponentNoAlloc<StateLoader_Teleport_08UniverseBridge>().camBlendBoxAtPlayerSpawn.PlayerEnteredArea(); 

        //set orb inside container containers
        OrbContainer transversiumContainer = teleport_08UniverseBridge2_ref.gameObject.GetComponentNoAlloc<StateLoader_Teleport_08UniverseBridge>().universeBridgeGate.orbSwitchesForLift[0].orbContainer;
        SetOrbInOrbContainer(transversiumOrb, transversiumContainer);
        OrbContainer cloakContainer = teleport_08UniverseBridge2_ref.gameObject.GetComponentNoAlloc<StateLoader_Teleport_08UniverseBridge>().universeBridgeGate.orbSwitchesForLift[1].orbContainer;
        SetOrbInOrbContainer(cloakOrb, cloakContainer);
        OrbContainer bulletContainer = teleport_08UniverseBridge2_ref.gameObject.GetComponentNoAlloc<StateLoader_Teleport_08UniverseBridge>().orbContainerAtBulletField;
        SetOrbInOrbContainer(bulletOrb, bulletContainer);

        // The teleport orb again goes into the final room pedestal container.
        OrbContainer teleportContainer = sun_13_finalRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_13FinalRoom>().pedestalAnimationLogic.warpPedestal.GetOrbContainer();
        SetOrbInOrbContainer(teleportOrb, teleportContainer);
    }

    #endregion

    #region green in green

    /// <summary>
    /// Loads the start of the green-in-green area. The player spawns at its entry portal, the
    /// transversium and cloak orbs sit in the entry pedestal's two switches, the bullet orb is at
    /// the bullet field, and the teleport orb is in the final room pedestal.
    /// </summary>
    private void GreenInGreenStarted()
    {
        //set player
        Transform playerSpawnPos = cloakWorld_14GreenInGreen_01EntryPortalArea_ref.gameObject.GetComponent<StateLoader_CloakWorld_14GreenInGreen_01EntryPortalArea>().playerSpawn_greenInGreenStarted;

        SetPlayerPos(playerSpawnPos);
        SetPlayerLookDirection(playerSpawnPos.forward);

        //set orbs
        transversiumOrb.UnlockAbility(true);
        cloakOrb.UnlockAbility(true);
        teleportOrb.UnlockAbility(true);
        bulletOrb.UnlockAbility(true);
        // Same unlock and carried-flag setup as the other save points.
        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, true);
        //set warppoints activated
        if (transversium_10_UniverseBridge_ref.gameObject)
        {//acivae before state load, so lifts get shut down
            // The same four warp points as in the other methods are activated before any area
            // state is loaded.
            transversium_10_UniverseBridge_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_10UniverseBridge>().bulletDelayWarpPoint.ActivateWarpPoint(true);
        }

        if (bullet_bulletBossSpace_ref.gameObject)
        {
            bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().warpPoint.ActivateWarpPoint(true);
        }

        if (cloakWorld_toggleRoom_ref.gameObject)
        {
            cloakWorld_toggleRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_13ToggleRoom>().toggleRoomTransformLogic.warppoint.ActivateWarpPoint(true);
        }

        if (teleport_trekWithOrbBots_ref.gameObject)
        {
            teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().warpPoint.ActivateWarpPoint(true);
        }

        //set scene states
        transversium_09_OrbPoweredLift_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_09OrbPoweredLift>().LoadSceneState(StateLoader_Transversium_09OrbPoweredLift.MyState.liftFinishedAndMovedBack);
        transversium_10_UniverseBridge_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_10UniverseBridge>().LoadSceneState(StateLoader_Transversium_10UniverseBridge.MyState.doneAndBridgeOrbSwitchRetracted);
        cloakWorld_toggleRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_13ToggleRoom>().LoadSceneState(StateLoader_CloakWorld_13ToggleRoom.MyState.ready);
        // portalOpened is the first entry portal state used in this file; GreenInGreenKeyHive
        // moves the same loader on to ReachedKeyHive.
        cloakWorld_14GreenInGreen_01EntryPortalArea_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_14GreenInGreen_01EntryPortalArea>().LoadSceneState(StateLoader_CloakWorld_14GreenInGreen_01EntryPortalArea.MyState.portalOpened);
        bullet_preBulletBoss_ref.gameObject.GetComponentNoAlloc<StateLoader_PreBulletBoss>().LoadSceneState(StateLoader_PreBulletBoss.MyState.bossDefeated);
        bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().LoadSceneState(StateLoader_BulletBossSpace.MyState.bossDefeated);
        teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
        teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);

        // From this save point on, the bridge at teleport 08 is loaded as universeBridgeOpen
        // rather than warpPedestalOpened.
        teleport_08UniverseBridge2_ref.gameObject.GetComponentNoAlloc<StateLoader_Teleport_08UniverseBridge>().LoadSceneState(StateLoader_Teleport_08UniverseBridge.MyState.universeBridgeOpen);
        sun_12_preSunBoss3_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_12_PreSunBoss3>().LoadCompleted();
        sun_13_finalRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_13FinalRoom>().LoadSceneState(StateLoader_Sun_13FinalRoom.MyState.warpPedestalOpened);
        //set cam mode
        cloakWorld_14GreenInGreen_01EntryPortalArea_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_14GreenInGreen_01EntryPortalArea>().camBoxAtGreenInGreenStarted.PlayerEnteredArea();

        //set misalligned orbs
        OrbContainer transversiumContainer = cloakWorld_14GreenInGreen_01EntryPortalArea_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_14GreenInGreen_01EntryPortalArea>().pedestalAnimationLogic.orbSwitchWithCover.orbContainer;
        SetOrbInOrbContainer(transversiumOrb, transversiumContainer);
        OrbContainer cloakContainer = cloakWorld_14GreenInGreen_01EntryPortalArea_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_14GreenInGreen_01EntryPortalArea>().pedestalAnimationLogic.orbSwitchWithCover2.orbContainer;
        SetOrbInOrbContainer(cloakOrb, cloakContainer);
        // The bullet orb uses the same bullet field container as TeleportUniverseBridgeOpen.
        OrbContainer bulletContainer = teleport_08UniverseBridge2_ref.gameObject.GetComponentNoAlloc<StateLoader_Teleport_08UniverseBridge>().orbContainerAtBulletField;
        SetOrbInOrbContainer(bulletOrb, bulletContainer);

        // The teleport orb goes into the final room pedestal container, as in the previous
        // methods.
        OrbContainer teleportContainer = sun_13_finalRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_13FinalRoom>().pedestalAnimationLogic.warpPedestal.GetOrbContainer();
        SetOrbInOrbContainer(teleportOrb, teleportContainer);
    }

    /// <summary>
    /// Loads the green-in-green key hive. The player spawns at the key hive and carries the cloak
    /// orb, while the transversium, bullet and teleport orbs stay in containers.
    /// </summary>
    private void GreenInGreenKeyHive()
    {
        //set player
        Transform playerSpawnPos = cloakWorld_14GreenInGreen_03KeyHive_ref.gameObject.GetComponent<StateLoader_CloakWorld_14GreenInGreen_03KeyHive>().playerSpawn_greenInGreenKeyHive;

        SetPlayerPos(playerSpawnPos);
        SetPlayerLookDirection(playerSpawnPos.forward);

        //set orbs
        transversiumOrb.UnlockAbility(true);
        cloakOrb.UnlockAbility(true);
        teleportOrb.UnlockAbility(true);
        bulletOrb.UnlockAbility(true);
        // All four orbs are unlocked and marked as carried, as in the other save points.
        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, true);
        //set warppoints activated
        if (transversium_10_UniverseBridge_ref.gameObject)
        {//acivae before state load, so lifts get shut down
            // The same four warp points are activated, in the same order, before the area states
            // are loaded.
            transversium_10_UniverseBridge_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_10UniverseBridge>().bulletDelayWarpPoint.ActivateWarpPoint(true);
        }

        if (bullet_bulletBossSpace_ref.gameObject)
        {
            bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().warpPoint.ActivateWarpPoint(true);
        }

        if (cloakWorld_toggleRoom_ref.gameObject)
        {
            cloakWorld_toggleRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_13ToggleRoom>().toggleRoomTransformLogic.warppoint.ActivateWarpPoint(true);
        }

        if (teleport_trekWithOrbBots_ref.gameObject)
        {
            teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().warpPoint.ActivateWarpPoint(true);
        }

        //set scene states
        transversium_09_OrbPoweredLift_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_09OrbPoweredLift>().LoadSceneState(StateLoader_Transversium_09OrbPoweredLift.MyState.liftFinishedAndMovedBack);
        transversium_10_UniverseBridge_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_10UniverseBridge>().LoadSceneState(StateLoader_Transversium_10UniverseBridge.MyState.doneAndBridgeOrbSwitchRetracted);
        cloakWorld_toggleRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_13ToggleRoom>().LoadSceneState(StateLoader_CloakWorld_13ToggleRoom.MyState.ready);
        // Three green-in-green areas are loaded here: the entry portal and main area both in their
        // reached-key-hive states, and the key hive itself in its inital state.
        cloakWorld_14GreenInGreen_01EntryPortalArea_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_14GreenInGreen_01EntryPortalArea>().LoadSceneState(StateLoader_CloakWorld_14GreenInGreen_01EntryPortalArea.MyState.ReachedKeyHive);
        cloakWorld_14GreenInGreen_02BMainArea_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_14GreenInGreen_02BMainArea>().LoadSceneState(StateLoader_CloakWorld_14GreenInGreen_02BMainArea.MyState.reachedKeyHive);
        cloakWorld_14GreenInGreen_03KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_14GreenInGreen_03KeyHive>().LoadSceneState(StateLoader_CloakWorld_14GreenInGreen_03KeyHive.MyState.inital);
        bullet_preBulletBoss_ref.gameObject.GetComponentNoAlloc<StateLoader_PreBulletBoss>().LoadSceneState(StateLoader_PreBulletBoss.MyState.bossDefeated);
        bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().LoadSceneState(StateLoader_BulletBossSpace.MyState.bossDefeated);
        teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
        teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);

        // The teleport bridge, the sun 12 charge station and the final room pedestal get the same
        // states as in GreenInGreenStarted.
        teleport_08UniverseBridge2_ref.gameObject.GetComponentNoAlloc<StateLoader_Teleport_08UniverseBridge>().LoadSceneState(StateLoader_Teleport_08UniverseBridge.MyState.universeBridgeOpen);
        sun_12_preSunBoss3_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_12_PreSunBoss3>().LoadCompleted();
        sun_13_finalRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_13FinalRoom>().LoadSceneState(StateLoader_Sun_13FinalRoom.MyState.warpPedestalOpened);
        //set cam mode
        cloakWorld_14GreenInGreen_03KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_14GreenInGreen_03KeyHive>().camBoxAtGreenInGreenStarted.PlayerEnteredArea();

        //set misalligned orbs
        OrbContainer transversiumContainer = cloakWorld_14GreenInGreen_01EntryPortalArea_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_14GreenInGreen_01EntryPortalArea>().pedestalAnimationLogic.orbSwitchWithCover.orbContainer;
        SetOrbInOrbContainer(transversiumOrb, transversiumContainer);

        // The cloak orb is attached to the player inside the cloak universe, which the Universe
        // component from cloakUniverse_ref supplies.
        SetOrbOnPlayer(cloakOrb, cloakUniverse_ref.gameObject.GetComponentNoAlloc<Universe>());
        OrbContainer bulletContainer = teleport_08UniverseBridge2_ref.gameObject.GetComponentNoAlloc<StateLoader_Teleport_08UniverseBridge>().orbContainerAtBulletField;
        SetOrbInOrbContainer(bulletOrb, bulletContainer);

        // The teleport orb ends in the final room pedestal container, the same as in the three
        // methods before.
        OrbContainer teleportContainer = sun_13_finalRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_13FinalRoom>().pedestalAnimationLogic.warpPedestal.GetOrbContainer();
        SetOrbInOrbContainer(teleportOrb, teleportContainer);
    }

    #endregion
}
