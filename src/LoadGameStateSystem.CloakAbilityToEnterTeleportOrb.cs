/*
 * Each method jumps the game to one fixed point of progress by writing every piece of world state
 * that point depends on. They all follow one path. First they fetch the target area's state loader
 * component from its reference GameObject and move the player to that loader's spawn transform.
 * Then they unlock orb abilities, mark orbs as carried, open warp points and force earlier areas
 * into end states through LoadSceneState. Last they set the rain, place each orb in a container or
 * on the player, and call PlayerEnteredArea on a camera blend box. The methods share the partial
 * class's *_ref objects, orb fields and remoteActivateToggleAtStartUp, plus helpers such as
 * SetPlayerPos and SetOrbInOrbContainer. No method calls another: each restates all earlier
 * progress itself, so a state added for one checkpoint has to be repeated in every later method
 * that should keep it.
 */
using UnityEngine;
using static GameObjectExtensions;

public partial class LoadGameStateSystem : MonoBehaviour
{
    /// <summary>
    /// Loads the moment the cloak ability is unlocked at the second hub. Only the transversium
    /// orb's ability is unlocked, and the cloak orb sits in the hub pedestal instead of being
    /// carried; every later method unlocks both and moves the cloak orb elsewhere.
    /// </summary>
    [Button]
    void CloakAbilityUnlocked()
    {
        // loader is used here only for the portal spawn transform; the same 2ndHub component is
        // fetched again further down for the pedestal and the scene state.
        var loader = GetComponentNoAlloc<StateLoader_Bullet_2ndHub>(bullet_2ndHUB_ref.gameObject);

        var posTarget = loader.playerSpawnPos_AtPortal;
        SetPlayerPos(posTarget);
        // posTarget is a Transform, so forward is its local blue axis in world space, and the
        // player ends up facing the way the spawn point points.
        SetPlayerLookDirection(posTarget.forward);

        transversiumOrb.UnlockAbility(true);
        // Two true flags here and in every method except EnterTeleportOrb, which passes a third.
        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true);

        // These two warp points are switched on in every method up to ArriveTeleportHub; the later
        // checkpoints swap the cloak world one for the warp puzzle's warpPoint_North.
        GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>(transversium_06_PreBossArea_ref.gameObject).warpPoint.ActivateWarpPoint(true);
        GetComponentNoAlloc<StateLoader_CloakWorld_TowardsCloakBoss>(cloak_towardsBoss_ref.gameObject).warpPoint.ActivateWarpPoint(true);

        // Earlier Transversium areas are forced to their end states: crane pull with drones gone,
        // boss arena with boss defeated, key hive with lift moved back. All methods in this file
        // repeat these three calls with the same values.
        GetComponentNoAlloc<StateLoader_TransversiumCranePull>(transversium_05_CranePull_ref.gameObject).
            LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);

        GetComponentNoAlloc<StateLoader_TransversiumBossArena>(transversium_07_BossArena_ref.gameObject).
            LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);

        GetComponentNoAlloc<StateLoader_TransversiumKeyHive>(transversium_08_KeyHive_ref.gameObject).
            LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);

        // The cloak boss area is bossDefeated up to ArriveTeleportHub and becomes
        // finishedWithKeyBarrierRemoved from CloakKeyKillerPairAndPipe on.
        GetComponentNoAlloc<StateLoader_CloakWorld_TowardsCloakBoss>(cloak_towardsBoss_ref.gameObject).
            LoadSceneState(StateLoader_CloakWorld_TowardsCloakBoss.MyState.bossDefeated);

        // postBossSoftRain is set by every method except PlantIsland, which sets stopped, and
        // EnterTeleportOrb, which sets no rain state.
        RainController.instance.SetLoad_RainState(RainController.RainState.postBossSoftRain);

        var orbContainer = GetComponentNoAlloc<StateLoader_CloakWorld_TowardsCloakBoss>(cloak_towardsBoss_ref.gameObject).orbSwitch;
        // The transversium orb is left in the cloak boss area's orb switch; CloakIntro,
        // CloakMover, CloakShifter and BulletWorldWarpPlatforms put it in the same place.
        SetOrbInOrbContainer(transversiumOrb, orbContainer);

        var pedestal = GetComponentNoAlloc<StateLoader_Bullet_2ndHub>(bullet_2ndHUB_ref.gameObject).pedestalAnimationLogic.warpPedestal;
        var pedestalOrbContainer = pedestal.GetOrbContainer();
        // cloakOrb goes into the pedestal's container, not onto the player, and its UnlockAbility
        // is not called in this method.
        SetOrbInOrbContainer(cloakOrb, pedestalOrbContainer);

        // The hub is loaded as abilityUnlocked here and as abilityUnlockedComplete in CloakIntro;
        // the methods after that load no 2ndHub state.
        GetComponentNoAlloc<StateLoader_Bullet_2ndHub>(bullet_2ndHUB_ref.gameObject).LoadSceneState(StateLoader_Bullet_2ndHub.MyState.abilityUnlocked);
        // The pedestal's camera blend box is reached through the 2ndHub loader and
        // PlayerEnteredArea is called last, after the player already stands at the portal spawn.
        GetComponentNoAlloc<StateLoader_Bullet_2ndHub>(bullet_2ndHUB_ref.gameObject).pedestalAnimationLogic.warpPedestal.GetCustomCameraBlendBox().PlayerEnteredArea();
    }

    /// <summary>
    /// Loads the cloak intro area with both abilities unlocked and the cloak orb carried on the
    /// player in the bullet universe.
    /// </summary>
    [Button]
    void CloakIntro()
    {
        var loader = GetComponentNoAlloc<StateLoader_Bullet_01CloakIntro>(bullet_cloakIntro_ref.gameObject);

        var posTarget = loader.spawnPos;
        // No look direction is set in this method; SecondBulletWorldKeyHive also skips it, while
        // the other methods face the player along the spawn transform.
        SetPlayerPos(posTarget);

        transversiumOrb.UnlockAbility(true);
        cloakOrb.UnlockAbility(true);        
        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true);

        GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>(transversium_06_PreBossArea_ref.gameObject).warpPoint.ActivateWarpPoint(true);
        GetComponentNoAlloc<StateLoader_CloakWorld_TowardsCloakBoss>(cloak_towardsBoss_ref.gameObject).warpPoint.ActivateWarpPoint(true);

        GetComponentNoAlloc<StateLoader_TransversiumCranePull>(transversium_05_CranePull_ref.gameObject).
            LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);

        GetComponentNoAlloc<StateLoader_TransversiumBossArena>(transversium_07_BossArena_ref.gameObject).
            LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);

        GetComponentNoAlloc<StateLoader_TransversiumKeyHive>(transversium_08_KeyHive_ref.gameObject).
            LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);

        GetComponentNoAlloc<StateLoader_CloakWorld_TowardsCloakBoss>(cloak_towardsBoss_ref.gameObject).
            LoadSceneState(StateLoader_CloakWorld_TowardsCloakBoss.MyState.bossDefeated);

        RainController.instance.SetLoad_RainState(RainController.RainState.postBossSoftRain);

        // Shared flag set only by CloakIntro, CloakMover and CloakShifter; the other methods leave
        // its value as it was.
        remoteActivateToggleAtStartUp = true;

        var orbContainer = GetComponentNoAlloc<StateLoader_CloakWorld_TowardsCloakBoss>(cloak_towardsBoss_ref.gameObject).orbSwitch;
        SetOrbInOrbContainer(transversiumOrb, orbContainer);

        var bullet = GetComponentNoAlloc<Universe>(bulletUniverse_ref.gameObject);
        // SetOrbOnPlayer receives the orb and the Universe component taken from
        // bulletUniverse_ref; the next three methods pass the same pair.
        SetOrbOnPlayer(cloakOrb, bullet);
        
        // Moves the hub one step past the abilityUnlocked state that CloakAbilityUnlocked loads.
        GetComponentNoAlloc<StateLoader_Bullet_2ndHub>(bullet_2ndHUB_ref.gameObject).LoadSceneState(StateLoader_Bullet_2ndHub.MyState.abilityUnlockedComplete);

        // The blend box comes from this area's own loader, and its PlayerEnteredArea call runs
        // after the player and orbs are placed.
        loader.cameraBlendBox.PlayerEnteredArea();
    }


    /// <summary>
    /// Loads the cloak mover area. It differs from CloakIntro in facing the player along the spawn
    /// transform and completing the intro area's rotating cylinder.
    /// </summary>
    [Button]
    void CloakMover()
    {
        var loader = GetComponentNoAlloc<StateLoader_Bullet_02CloakMover>(bullet_cloakMover_ref.gameObject);

        var posTarget = loader.spawnPos;
        SetPlayerPos(posTarget);
        SetPlayerLookDirection(posTarget.forward);

        transversiumOrb.UnlockAbility(true);
        cloakOrb.UnlockAbility(true);

        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true);

        GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>(transversium_06_PreBossArea_ref.gameObject).warpPoint.ActivateWarpPoint(true);
        GetComponentNoAlloc<StateLoader_CloakWorld_TowardsCloakBoss>(cloak_towardsBoss_ref.gameObject).warpPoint.ActivateWarpPoint(true);

        GetComponentNoAlloc<StateLoader_TransversiumCranePull>(transversium_05_CranePull_ref.gameObject).
            LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);

        GetComponentNoAlloc<StateLoader_TransversiumBossArena>(transversium_07_BossArena_ref.gameObject).
            LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);

        GetComponentNoAlloc<StateLoader_TransversiumKeyHive>(transversium_08_KeyHive_ref.gameObject).
            LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);

        GetComponentNoAlloc<StateLoader_CloakWorld_TowardsCloakBoss>(cloak_towardsBoss_ref.gameObject).
            LoadSceneState(StateLoader_CloakWorld_TowardsCloakBoss.MyState.bossDefeated);

        RainController.instance.SetLoad_RainState(RainController.RainState.postBossSoftRain);

        // The rotating cloak cylinder belongs to the intro area's loader, not this area's loader,
        // so it is fetched through bullet_cloakIntro_ref.
        GetComponentNoAlloc<StateLoader_Bullet_01CloakIntro>(bullet_cloakIntro_ref.gameObject).rotatingCloakCylinder.LoadComplete();

        remoteActivateToggleAtStartUp = true;

        var orbContainer = GetComponentNoAlloc<StateLoader_CloakWorld_TowardsCloakBoss>(cloak_towardsBoss_ref.gameObject).orbSwitch;
        SetOrbInOrbContainer(transversiumOrb, orbContainer);

        var bullet = GetComponentNoAlloc<Universe>(bulletUniverse_ref.gameObject);
        SetOrbOnPlayer(cloakOrb, bullet);

        loader.cameraBlendBox.PlayerEnteredArea();
    }


    /// <summary>
    /// Loads the cloak shifter area; like CloakKeyKillerPairAndPipe, it ends without calling any
    /// camera blend box.
    /// </summary>
    [Button]
    void CloakShifter()
    {
        var loader = GetComponentNoAlloc<StateLoader_Bullet_CloakAbility_04CloakShifter>(bullet_CloakAbility_04CloakShifter_ref.gameObject);

        var posTarget = loader.playerSpawnPos;
        SetPlayerPos(posTarget);
        SetPlayerLookDirection(posTarget.forward);


        // Here the shared toggle is set before the abilities unlock, while CloakIntro and
        // CloakMover set it after the scene states.
        remoteActivateToggleAtStartUp = true;

        transversiumOrb.UnlockAbility(true);
        cloakOrb.UnlockAbility(true);

        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true);

        GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>(transversium_06_PreBossArea_ref.gameObject).warpPoint.ActivateWarpPoint(true);
        GetComponentNoAlloc<StateLoader_CloakWorld_TowardsCloakBoss>(cloak_towardsBoss_ref.gameObject).warpPoint.ActivateWarpPoint(true);

        GetComponentNoAlloc<StateLoader_TransversiumCranePull>(transversium_05_CranePull_ref.gameObject).
            LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);

        GetComponentNoAlloc<StateLoader_TransversiumBossArena>(transversium_07_BossArena_ref.gameObject).
            LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);

        GetComponentNoAlloc<StateLoader_TransversiumKeyHive>(transversium_08_KeyHive_ref.gameObject).
            LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);

        GetComponentNoAlloc<StateLoader_CloakWorld_TowardsCloakBoss>(cloak_towardsBoss_ref.gameObject).
            LoadSceneState(StateLoader_CloakWorld_TowardsCloakBoss.MyState.bossDefeated);

        RainController.instance.SetLoad_RainState(RainController.RainState.postBossSoftRain);

        var orbContainer = GetComponentNoAlloc<StateLoader_CloakWorld_TowardsCloakBoss>(cloak_towardsBoss_ref.gameObject).orbSwitch;
        SetOrbInOrbContainer(transversiumOrb, orbContainer);

        var bullet = GetComponentNoAlloc<Universe>(bulletUniverse_ref.gameObject);
        SetOrbOnPlayer(cloakOrb, bullet);
    }


    /// <summary>
    /// Loads the warp platforms part of the second bullet world. Its loader type is shared with
    /// SecondBulletWorldKeyHive, which uses that loader's key hive spawn and blend box instead.
    /// </summary>
    [Button]
    void BulletWorldWarpPlatforms()
    {
        var loader = GetComponentNoAlloc<StateLoader_Bullet_CloakAbility_05WarpPlatformsAndKeyHive>(bullet_CloakAbility_05WarpPlatformsAndKeyHive_ref.gameObject);

        var posTarget = loader.playerSpawnPos;
        SetPlayerPos(posTarget);
        SetPlayerLookDirection(posTarget.forward);

        transversiumOrb.UnlockAbility(true);
        cloakOrb.UnlockAbility(true);

        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true);

        GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>(transversium_06_PreBossArea_ref.gameObject).warpPoint.ActivateWarpPoint(true);
        GetComponentNoAlloc<StateLoader_CloakWorld_TowardsCloakBoss>(cloak_towardsBoss_ref.gameObject).warpPoint.ActivateWarpPoint(true);

        GetComponentNoAlloc<StateLoader_TransversiumCranePull>(transversium_05_CranePull_ref.gameObject).
            LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);

        GetComponentNoAlloc<StateLoader_TransversiumBossArena>(transversium_07_BossArena_ref.gameObject).
            LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);

        GetComponentNoAlloc<StateLoader_TransversiumKeyHive>(transversium_08_KeyHive_ref.gameObject).
            LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);

        GetComponentNoAlloc<StateLoader_CloakWorld_TowardsCloakBoss>(cloak_towardsBoss_ref.gameObject).
            LoadSceneState(StateLoader_CloakWorld_TowardsCloakBoss.MyState.bossDefeated);

        RainController.instance.SetLoad_RainState(RainController.RainState.postBossSoftRain);

        var orbContainer = GetComponentNoAlloc<StateLoader_CloakWorld_TowardsCloakBoss>(cloak_towardsBoss_ref.gameObject).orbSwitch;
        SetOrbInOrbContainer(transversiumOrb, orbContainer);

        var bullet = GetComponentNoAlloc<Universe>(bulletUniverse_ref.gameObject);
        SetOrbOnPlayer(cloakOrb, bullet);

        // The same warp platforms loader held in loader is fetched again to reach its
        // cameraBlendBox.
        GetComponentNoAlloc<StateLoader_Bullet_CloakAbility_05WarpPlatformsAndKeyHive>(bullet_CloakAbility_05WarpPlatformsAndKeyHive_ref.gameObject).cameraBlendBox.PlayerEnteredArea();
    }


    /// <summary>
    /// Loads the key hive inside the warp platforms area, marking that area arrived and moving the
    /// transversium orb into the area's own container.
    /// </summary>
    [Button]
    void SecondBulletWorldKeyHive()
    {
        var loader = GetComponentNoAlloc<StateLoader_Bullet_CloakAbility_05WarpPlatformsAndKeyHive>(bullet_CloakAbility_05WarpPlatformsAndKeyHive_ref.gameObject);

        var posTarget = loader.playerSpawnPosKeyHive;
        SetPlayerPos(posTarget);

        transversiumOrb.UnlockAbility(true);
        cloakOrb.UnlockAbility(true);

        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true);

        GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>(transversium_06_PreBossArea_ref.gameObject).warpPoint.ActivateWarpPoint(true);
        GetComponentNoAlloc<StateLoader_CloakWorld_TowardsCloakBoss>(cloak_towardsBoss_ref.gameObject).warpPoint.ActivateWarpPoint(true);

        GetComponentNoAlloc<StateLoader_TransversiumCranePull>(transversium_05_CranePull_ref.gameObject).
            LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);

        GetComponentNoAlloc<StateLoader_TransversiumBossArena>(transversium_07_BossArena_ref.gameObject).
            LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);

        GetComponentNoAlloc<StateLoader_TransversiumKeyHive>(transversium_08_KeyHive_ref.gameObject).
            LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);

        GetComponentNoAlloc<StateLoader_CloakWorld_TowardsCloakBoss>(cloak_towardsBoss_ref.gameObject).
            LoadSceneState(StateLoader_CloakWorld_TowardsCloakBoss.MyState.bossDefeated);


        RainController.instance.SetLoad_RainState(RainController.RainState.postBossSoftRain);

        // arrived is loaded only here; ArriveTeleportHub and the methods after it load finished
        // for this area.
        loader.LoadSceneState(StateLoader_Bullet_CloakAbility_05WarpPlatformsAndKeyHive.MyState.arrived);

        // The local named orbSwitch holds the loader's orbContainer, so from this checkpoint the
        // transversium orb is no longer in the cloak boss area's switch.
        var orbSwitch = loader.orbContainer;
        SetOrbInOrbContainer(transversiumOrb, orbSwitch);

        var bullet = GetComponentNoAlloc<Universe>(bulletUniverse_ref.gameObject);
        SetOrbOnPlayer(cloakOrb, bullet);

        loader.cameraBlendBoxKeyHive.PlayerEnteredArea();
    }


    /// <summary>
    /// Loads the arrival at the teleport ability hub, with the two orbs seated in the hub's two
    /// covered switches and the hive's key following the player.
    /// </summary>
    [Button]
    void ArriveTeleportHub()
    {
        var loader = GetComponentNoAlloc<StateLoader_TeleportAbility_HUB>(bullet_teleportAbility_HUB_ref.gameObject);

        var posTarget = loader.playerSpawnPos;
        SetPlayerPos(posTarget);
        SetPlayerLookDirection(posTarget.forward);

        transversiumOrb.UnlockAbility(true);
        cloakOrb.UnlockAbility(true);

        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true);

        GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>(transversium_06_PreBossArea_ref.gameObject).warpPoint.ActivateWarpPoint(true);
        GetComponentNoAlloc<StateLoader_CloakWorld_TowardsCloakBoss>(cloak_towardsBoss_ref.gameObject).warpPoint.ActivateWarpPoint(true);

        GetComponentNoAlloc<StateLoader_TransversiumCranePull>(transversium_05_CranePull_ref.gameObject).
            LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);

        GetComponentNoAlloc<StateLoader_TransversiumBossArena>(transversium_07_BossArena_ref.gameObject).
            LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);

        GetComponentNoAlloc<StateLoader_TransversiumKeyHive>(transversium_08_KeyHive_ref.gameObject).
            LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);

        GetComponentNoAlloc<StateLoader_CloakWorld_TowardsCloakBoss>(cloak_towardsBoss_ref.gameObject).
            LoadSceneState(StateLoader_CloakWorld_TowardsCloakBoss.MyState.bossDefeated);

        // The warp platforms and key hive area is finished from this checkpoint on.
        GetComponentNoAlloc<StateLoader_Bullet_CloakAbility_05WarpPlatformsAndKeyHive>(bullet_CloakAbility_05WarpPlatformsAndKeyHive_ref.gameObject).
            LoadSceneState(StateLoader_Bullet_CloakAbility_05WarpPlatformsAndKeyHive.MyState.finished);

        RainController.instance.SetLoad_RainState(RainController.RainState.postBossSoftRain);



        // orbSwitchWithCover takes the transversium orb and orbSwitchWithCover2 takes the cloak
        // orb; EnterTeleportOrb uses the same pairing.
        var orbContainer = GetComponentNoAlloc<StateLoader_TeleportAbility_HUB>(bullet_teleportAbility_HUB_ref.gameObject).pedestalAnimationLogic.orbSwitchWithCover.orbContainer;
        SetOrbInOrbContainer(transversiumOrb, orbContainer);

        var orbContainer2 = GetComponentNoAlloc<StateLoader_TeleportAbility_HUB>(bullet_teleportAbility_HUB_ref.gameObject).pedestalAnimationLogic.orbSwitchWithCover2.orbContainer;
        SetOrbInOrbContainer(cloakOrb, orbContainer2);

        // The key is read from the amber key hive in the warp platforms area and handed to
        // SetKeyFollowingPlayer; CloakKeyKillerPairAndPipe and PlantIsland repeat this.
        var key = GetComponentNoAlloc<StateLoader_Bullet_CloakAbility_05WarpPlatformsAndKeyHive>(bullet_CloakAbility_05WarpPlatformsAndKeyHive_ref.gameObject).keyHiveWithAmber.GetKeyInHive();
        SetKeyFollowingPlayer(key);

        GetComponentNoAlloc<StateLoader_TeleportAbility_HUB>(bullet_teleportAbility_HUB_ref.gameObject).pedestalAnimationLogic.warpPedestal.GetCustomCameraBlendBox().PlayerEnteredArea();
    }


    /// <summary>
    /// Loads the key killer pair and pipe area of the cloak world, with the transversium orb
    /// carried and the cloak orb left in the hub pedestal.
    /// </summary>
    [Button]
    void CloakKeyKillerPairAndPipe()
    {
        var loader = GetComponentNoAlloc<StateLoader_CloakWorld_10KeyKillerPairAndPipe>(cloak_10keyKillerPairAndPipe_ref.gameObject);

        var posTarget = loader.playerSpawnPos;
        SetPlayerPos(posTarget);
        SetPlayerLookDirection(posTarget.forward);

        transversiumOrb.UnlockAbility(true);
        cloakOrb.UnlockAbility(true);

        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true);

        GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>(transversium_06_PreBossArea_ref.gameObject).warpPoint.ActivateWarpPoint(true);
        // The warp puzzle's north warp point replaces the cloak boss area warp point that the
        // earlier methods activate.
        GetComponentNoAlloc<StateLoader_CloakWorld_07WarpPuzzle>(cloak_07warpPuzzle_ref.gameObject).warpPoint_North.ActivateWarpPoint(true);

        GetComponentNoAlloc<StateLoader_TransversiumCranePull>(transversium_05_CranePull_ref.gameObject).
            LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);

        GetComponentNoAlloc<StateLoader_TransversiumBossArena>(transversium_07_BossArena_ref.gameObject).
            LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);

        GetComponentNoAlloc<StateLoader_TransversiumKeyHive>(transversium_08_KeyHive_ref.gameObject).
            LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);

        GetComponentNoAlloc<StateLoader_CloakWorld_TowardsCloakBoss>(cloak_towardsBoss_ref.gameObject).
            LoadSceneState(StateLoader_CloakWorld_TowardsCloakBoss.MyState.finishedWithKeyBarrierRemoved);

        GetComponentNoAlloc<StateLoader_Bullet_CloakAbility_05WarpPlatformsAndKeyHive>(bullet_CloakAbility_05WarpPlatformsAndKeyHive_ref.gameObject).
            LoadSceneState(StateLoader_Bullet_CloakAbility_05WarpPlatformsAndKeyHive.MyState.finished);

        // pedestalOpened is loaded for the hub here, in PlantIsland and in EnterTeleportOrb.
        GetComponentNoAlloc<StateLoader_TeleportAbility_HUB>(bullet_teleportAbility_HUB_ref.gameObject).
            LoadSceneState(StateLoader_TeleportAbility_HUB.MyState.pedestalOpened);

        RainController.instance.SetLoad_RainState(RainController.RainState.postBossSoftRain);

        var pedestal = GetComponentNoAlloc<StateLoader_TeleportAbility_HUB>(bullet_teleportAbility_HUB_ref.gameObject).pedestalAnimationLogic.warpPedestal;
        var pedestalOrbContainer = pedestal.GetOrbContainer();
        SetOrbInOrbContainer(cloakOrb, pedestalOrbContainer);


        // The local named bullet holds the Universe from cloakUniverse_ref here, so the
        // transversium orb is carried in the cloak universe, not the bullet universe.
        var bullet = GetComponentNoAlloc<Universe>(cloakUniverse_ref.gameObject);
        SetOrbOnPlayer(transversiumOrb, bullet);

        var key = GetComponentNoAlloc<StateLoader_Bullet_CloakAbility_05WarpPlatformsAndKeyHive>(bullet_CloakAbility_05WarpPlatformsAndKeyHive_ref.gameObject).keyHiveWithAmber.GetKeyInHive();
        SetKeyFollowingPlayer(key);
    }



    /// <summary>
    /// Loads the plant island of the teleport orb ancestor room area, with the same orb and key
    /// setup as CloakKeyKillerPairAndPipe.
    /// </summary>
    [Button]
    void PlantIsland()
    {
        var loader = GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>(cloakWorld_TeleportOrbAncestorRoom_ref.gameObject);

        var posTarget = loader.spawnPos;
        SetPlayerPos(posTarget);
        SetPlayerLookDirection(posTarget.forward);

        transversiumOrb.UnlockAbility(true);
        cloakOrb.UnlockAbility(true);

        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true);

        GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>(transversium_06_PreBossArea_ref.gameObject).warpPoint.ActivateWarpPoint(true);
        GetComponentNoAlloc<StateLoader_CloakWorld_07WarpPuzzle>(cloak_07warpPuzzle_ref.gameObject).warpPoint_North.ActivateWarpPoint(true);

        GetComponentNoAlloc<StateLoader_TransversiumCranePull>(transversium_05_CranePull_ref.gameObject).
            LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);

        GetComponentNoAlloc<StateLoader_TransversiumBossArena>(transversium_07_BossArena_ref.gameObject).
            LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);

        GetComponentNoAlloc<StateLoader_TransversiumKeyHive>(transversium_08_KeyHive_ref.gameObject).
            LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);

        GetComponentNoAlloc<StateLoader_CloakWorld_TowardsCloakBoss>(cloak_towardsBoss_ref.gameObject).
            LoadSceneState(StateLoader_CloakWorld_TowardsCloakBoss.MyState.finishedWithKeyBarrierRemoved);

        // The key killer area is finished through LoadCompleted instead of a LoadSceneState value.
        GetComponentNoAlloc<StateLoader_CloakWorld_10KeyKillerPairAndPipe>(cloak_10keyKillerPairAndPipe_ref.gameObject).LoadCompleted();

        // plantIslandReached is loaded here; EnterTeleportOrb loads finished for this same loader.
        loader.LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.plantIslandReached);


        GetComponentNoAlloc<StateLoader_Bullet_CloakAbility_05WarpPlatformsAndKeyHive>(bullet_CloakAbility_05WarpPlatformsAndKeyHive_ref.gameObject).
            LoadSceneState(StateLoader_Bullet_CloakAbility_05WarpPlatformsAndKeyHive.MyState.finished);

        GetComponentNoAlloc<StateLoader_TeleportAbility_HUB>(bullet_teleportAbility_HUB_ref.gameObject).
            LoadSceneState(StateLoader_TeleportAbility_HUB.MyState.pedestalOpened);

        // This is the only method in the file that sets the rain to stopped.
        RainController.instance.SetLoad_RainState(RainController.RainState.stopped);

        var pedestal = GetComponentNoAlloc<StateLoader_TeleportAbility_HUB>(bullet_teleportAbility_HUB_ref.gameObject).pedestalAnimationLogic.warpPedestal;
        var pedestalOrbContainer = pedestal.GetOrbContainer();
        SetOrbInOrbContainer(cloakOrb, pedestalOrbContainer);


        var bullet = GetComponentNoAlloc<Universe>(cloakUniverse_ref.gameObject);
        SetOrbOnPlayer(transversiumOrb, bullet);

        var key = GetComponentNoAlloc<StateLoader_Bullet_CloakAbility_05WarpPlatformsAndKeyHive>(bullet_CloakAbility_05WarpPlatformsAndKeyHive_ref.gameObject).keyHiveWithAmber.GetKeyInHive();
        SetKeyFollowingPlayer(key);

        loader.cameraBlendBox.PlayerEnteredArea();
    }


    /// <summary>
    /// Loads the moment of entering the teleport orb at the hub. All three orbs sit in hub
    /// containers and no key is set to follow the player.
    /// </summary>
    [Button]
    void EnterTeleportOrb()
    {
        var loader = GetComponentNoAlloc<StateLoader_TeleportAbility_HUB>(bullet_teleportAbility_HUB_ref.gameObject);
        var posTarget = loader.playerSpawnPos;
        SetPlayerPos(posTarget);
        SetPlayerLookDirection(posTarget.forward);

        transversiumOrb.UnlockAbility(true);
        cloakOrb.UnlockAbility(true);

        // The third flag appears only in this call, matching the teleport orb being placed further
        // down.
        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true);

        // A UnityEngine.Object used as a condition is false when it is null or destroyed, so each
        // of these warp points is activated only when its referenced object exists.
        if (transversium_06_PreBossArea_ref.gameObject)
        {
            GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>(transversium_06_PreBossArea_ref.gameObject).warpPoint.ActivateWarpPoint(true);
        }

        if (cloakWorld_TeleportOrbAncestorRoom_ref.gameObject)
        {
            GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>(cloakWorld_TeleportOrbAncestorRoom_ref.gameObject).
            warpPoint.ActivateWarpPoint(true);
        }


        // The same three Transversium end states as in every other method.
        GetComponentNoAlloc<StateLoader_TransversiumCranePull>(transversium_05_CranePull_ref.gameObject).
            LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);

        GetComponentNoAlloc<StateLoader_TransversiumBossArena>(transversium_07_BossArena_ref.gameObject).
            LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);

        GetComponentNoAlloc<StateLoader_TransversiumKeyHive>(transversium_08_KeyHive_ref.gameObject).
            LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);

        // The ancestor room is set to finished. This method loads no TowardsCloakBoss state and no
        // rain state, so both keep whatever value they already had.
        GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>(cloakWorld_TeleportOrbAncestorRoom_ref.gameObject).LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.finished);
        GetComponentNoAlloc<StateLoader_TeleportAbility_HUB>(bullet_teleportAbility_HUB_ref.gameObject).
            LoadSceneState(StateLoader_TeleportAbility_HUB.MyState.pedestalOpened);

        var orbContainer = GetComponentNoAlloc<StateLoader_TeleportAbility_HUB>(bullet_teleportAbility_HUB_ref.gameObject).pedestalAnimationLogic.orbSwitchWithCover.orbContainer;
        SetOrbInOrbContainer(transversiumOrb, orbContainer);

        var orbContainer2 = GetComponentNoAlloc<StateLoader_TeleportAbility_HUB>(bullet_teleportAbility_HUB_ref.gameObject).pedestalAnimationLogic.orbSwitchWithCover2.orbContainer;
        SetOrbInOrbContainer(cloakOrb, orbContainer2);


        // teleportOrb takes the pedestal container that held cloakOrb in the two previous methods;
        // teleportOrb's UnlockAbility is not called anywhere in this file.
        var pedestalOrbContainer = GetComponentNoAlloc<StateLoader_TeleportAbility_HUB>(bullet_teleportAbility_HUB_ref.gameObject).pedestalAnimationLogic.warpPedestal.GetOrbContainer();
        SetOrbInOrbContainer(teleportOrb, pedestalOrbContainer);

        // As in ArriveTeleportHub, the warp pedestal's camera blend box is entered last, after all
        // three orbs are placed.
        GetComponentNoAlloc<StateLoader_TeleportAbility_HUB>(bullet_teleportAbility_HUB_ref.gameObject).pedestalAnimationLogic.warpPedestal.GetCustomCameraBlendBox().PlayerEnteredArea();
    }
}
