/*
 * Each method restores the game world to one progression checkpoint, probably when loading a save.
 * It places the player at a spawn transform and usually turns them to face that transform's
 * forward. It then activates the warp points reached so far, puts the state loader of each area
 * passed into its finished state, and places the orbs in containers or on the player. Most methods
 * end by triggering a camera blend box so the camera starts in that area's framing. The steps
 * accumulate: a later checkpoint repeats most of the earlier ones (drones took off, boss defeated,
 * cloak orb fetched) and adds its own. All methods share the scene reference fields and the
 * transversiumOrb and cloakOrb fields.
 */
using System.Collections.Generic;
using Welbelor.Save;
using UnityEngine;

public partial class LoadGameStateSystem : MonoBehaviour
{
    /// <summary>
    /// Restores the point just after the first key hive is solved. The player spawns at the hive's
    /// finished spawn point and faces its forward.
    /// </summary>
    void FirstKeyHiveFinished()
    {
        StateLoader_Bullet_05KeyHive stateLoader_05KeyHive = bullet_05KeyHive_ref.gameObject.GetComponent<StateLoader_Bullet_05KeyHive>();
        SetPlayerPos(stateLoader_05KeyHive.spawnPosFinished);
        SetPlayerLookDirection(stateLoader_05KeyHive.spawnPosFinished.forward);

        // The first warp point is activated and the orbs-carried flag is set before the area loads
        // its firstWarpPointOpened state, so that state loads on top of an already active warp
        // point.
        StateLoader_Transversium_03KeySwitchAndFirstWarppoint ch1StateLoader1 = transversium_03_KeySwitchAndFirstWarppoint_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_03KeySwitchAndFirstWarppoint>();
        ch1StateLoader1.ch1FirstWarpPointLogic.warpPoint.ActivateWarpPoint();
        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true);
        ch1StateLoader1.LoadSceneState(StateLoader_Transversium_03KeySwitchAndFirstWarppoint.MyState.firstWarpPointOpened);

        // Loads the hive as solved before the key is taken out of it.
        stateLoader_05KeyHive.LoadKeyHiveSolved();

        // At this checkpoint the first hub is only in keyArea. The transversium orb sits in the
        // rotating lift's orb container, so the lift is set up as if it had been activated by the
        // orb.
        StateLoader_1stHUB stateLoader1stHUB = bullet_1stHUB_ref.gameObject.GetComponent<StateLoader_1stHUB>();
        stateLoader1stHUB.LoadSceneState(StateLoader_1stHUB.MyState.keyArea);
        SetOrbInOrbContainer(transversiumOrb, stateLoader1stHUB.rotatingLift.activateViaOrbContainer);

        // The key still in the hive is handed to the player as a follower, so the player resumes
        // while carrying it.
        Key key = stateLoader_05KeyHive.keyHive.GetKeyInHive();
        SetKeyFollowingPlayer(key);

        // Called last, after the player is positioned, so the blend box acts on the player's final
        // place.
        stateLoader_05KeyHive.cameraBlendBox.PlayerEnteredArea();
    }

    /// <summary>
    /// Restores the point where the transversium Dyson door opens. Only the position is set here,
    /// with no SetPlayerLookDirection call.
    /// </summary>
    void TransversiumDysonDoorOpens()
    {
        StateLoader_Transversium_03KeySwitchAndFirstWarppoint stateLoader_03KeySwitchAndFirstWarppoint = transversium_03_KeySwitchAndFirstWarppoint_ref.gameObject.GetComponent<StateLoader_Transversium_03KeySwitchAndFirstWarppoint>();
        SetPlayerPos(stateLoader_03KeySwitchAndFirstWarppoint.spawnPosDysonDoor);
        stateLoader_03KeySwitchAndFirstWarppoint.ch1FirstWarpPointLogic.warpPoint.ActivateWarpPoint();
        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true);
        stateLoader_03KeySwitchAndFirstWarppoint.LoadSceneState(StateLoader_Transversium_03KeySwitchAndFirstWarppoint.MyState.dysonDoorOpens);

        // From here on the first hub loads keyAreaFinished, and the transversium orb goes into the
        // warp pedestal's container instead of the rotating lift. The local name says 2ndHub, but
        // the container comes from the first-hub loader.
        StateLoader_1stHUB stateLoader_1stHUB = bullet_1stHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_1stHUB>();
        stateLoader_1stHUB.LoadSceneState(StateLoader_1stHUB.MyState.keyAreaFinished);

        OrbContainer orbContFrom2ndHub = stateLoader_1stHUB.pedestalAnimationLogic.warpPedestal.GetOrbContainer();
        SetOrbInOrbContainer(transversiumOrb, orbContFrom2ndHub);

        stateLoader_03KeySwitchAndFirstWarppoint.cameraBlendBoxDysonDoor.PlayerEnteredArea();
    }

    /// <summary>
    /// Restores the completed pull-cart section. The cart loads as completed and the first hub is
    /// in the same state as at the Dyson door checkpoint.
    /// </summary>
    void PullCart()
    {
        StateLoader_Transversium_04PullCart stateLoader_04PullCart = transversium_04_PullCart_ref.gameObject.GetComponent<StateLoader_Transversium_04PullCart>();
        SetPlayerPos(stateLoader_04PullCart.spawnPos);
        SetPlayerLookDirection(stateLoader_04PullCart.spawnPos.forward);
        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true);
        stateLoader_04PullCart.pullCart.LoadCompleted();

        StateLoader_1stHUB stateLoader_1stHUB = bullet_1stHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_1stHUB>();
        stateLoader_1stHUB.LoadSceneState(StateLoader_1stHUB.MyState.keyAreaFinished);

        OrbContainer orbContFrom2ndHub = stateLoader_1stHUB.pedestalAnimationLogic.warpPedestal.GetOrbContainer();
        SetOrbInOrbContainer(transversiumOrb, orbContFrom2ndHub);

        stateLoader_04PullCart.cameraBlendBox.PlayerEnteredArea();
    }

    /// <summary>
    /// Restores the approach to the transversium boss. The pre-boss warp point is active, the
    /// crane-pull drones are loaded as taken off, and the hub's pedestal holds the orb. Unlike the
    /// checkpoints before it, no look direction is set and no camera blend box is triggered. The
    /// pre-boss and hub loaders are looked up again for each use instead of being kept in locals.
    /// </summary>
    void TransversiumBoss()
    {
        SetPlayerPos(transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().playerSpawnPos);
        transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint();
        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true);
        transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
        bullet_1stHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_1stHUB>().LoadSceneState(StateLoader_1stHUB.MyState.keyAreaFinished);

        OrbContainer orbContFrom2ndHub = bullet_1stHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_1stHUB>().pedestalAnimationLogic.warpPedestal.GetOrbContainer();
        SetOrbInOrbContainer(transversiumOrb, orbContFrom2ndHub);
    }

    /// <summary>
    /// Restores the point after the transversium boss, at the first hub's portal. The boss arena is
    /// loaded as bossDefeated, and that state carries into each later checkpoint.
    /// </summary>
    void TransversiumAbilityUnlock()
    {
        Transform spawnPos_ability = bullet_1stHUB_ref.gameObject.GetComponent<StateLoader_1stHUB>().playerSpawnPos_atPortal;
        SetPlayerPos(spawnPos_ability);
        SetPlayerLookDirection(spawnPos_ability.forward);

        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true);

        transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint();

        transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
        transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>().LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);

        // The orb is put into the pedestal's container before the hub loads abilityUnlocked, so
        // the hub state is applied with the orb already in place.
        OrbContainer orbContFrom2ndHub = bullet_1stHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_1stHUB>().pedestalAnimationLogic.warpPedestal.GetOrbContainer();
        SetOrbInOrbContainer(transversiumOrb, orbContFrom2ndHub);

        bullet_1stHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_1stHUB>().LoadSceneState(StateLoader_1stHUB.MyState.abilityUnlocked);

        // The blend box comes from the warp pedestal itself, not from an area state loader.
        bullet_1stHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_1stHUB>().pedestalAnimationLogic.warpPedestal.GetCustomCameraBlendBox().PlayerEnteredArea();
    }

    /// <summary>
    /// Restores the first transversium puzzle. From this checkpoint onward every method calls
    /// UnlockAbility(true) on the transversium orb before the other state is set.
    /// </summary>
    void TransversiumPuzzle()
    {
        StateLoader_Bullet_06FirstTransversiumPuzzle stateLoader_Bullet_06FirstTransversiumPuzzle = bullet_06FirstTransversiumPuzzle_ref.gameObject.GetComponentNoAlloc<StateLoader_Bullet_06FirstTransversiumPuzzle>();
        SetPlayerPos(stateLoader_Bullet_06FirstTransversiumPuzzle.spawnPosTransversiumPuzzle);
        SetPlayerLookDirection(stateLoader_Bullet_06FirstTransversiumPuzzle.spawnPosTransversiumPuzzle.forward);

        transversiumOrb.UnlockAbility(true);

        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true);

        transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint();

        transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
        transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>().LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);

        // The first hub moves on to abilityUnlockedComplete. Instead of placing the orb in the
        // pedestal, it is put on the player inside the bullet universe.
        bullet_1stHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_1stHUB>().LoadSceneState(StateLoader_1stHUB.MyState.abilityUnlockedComplete);

        SetOrbOnPlayer(transversiumOrb, bulletUniverse_ref.gameObject.GetComponentNoAlloc<Universe>()); // Set orb in player because it can only enter to this scene without always needing orbs collected.

        stateLoader_Bullet_06FirstTransversiumPuzzle.cameraBlendBoxTransversiumPuzzle.PlayerEnteredArea();
    }

    /// <summary>
    /// Restores the arrival at the second hub, spawning at the puzzle area's puzzles-finished
    /// point. The setup matches TransversiumPuzzle, except that no first-hub state is loaded and no
    /// camera blend box is triggered.
    /// </summary>
    void ArrivingAtSecondHub()
    {
        StateLoader_Bullet_06FirstTransversiumPuzzle stateLoader_Bullet_06FirstTransversiumPuzzle = bullet_06FirstTransversiumPuzzle_ref.gameObject.GetComponentNoAlloc<StateLoader_Bullet_06FirstTransversiumPuzzle>();
        Transform spawnPos_2ndHub = stateLoader_Bullet_06FirstTransversiumPuzzle.playerSpawnPos_puzzlesFinished;
        SetPlayerPos(spawnPos_2ndHub);
        SetPlayerLookDirection(spawnPos_2ndHub.forward);

        transversiumOrb.UnlockAbility(true);

        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true);

        transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint();

        transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
        transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>().LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);

        SetOrbOnPlayer(transversiumOrb, bulletUniverse_ref.gameObject.GetComponentNoAlloc<Universe>()); // Set orb in player because it can only enter to this scene without always needing orbs collected.
    }

    /// <summary>
    /// Returns the scene names used for the enter-cloak-orb checkpoint. A new list is built on each
    /// call, so a caller may change it without affecting later calls.
    /// </summary>
    public static List<string> GetScenesEnterCloakOrbEditor()
    {
        // Eleven names. The numeric prefixes repeat across groups (07 appears three times), so a
        // prefix alone does not identify a scene.
        return new List<string>()
        {
            "01-FirstLanding", "02-SecondIsland", "03-KeyKillerPuzzle",
            "04-MovingLaser", "06-PowerPlantArea", "07-WarpPuzzle", "08-TowardsCloakBoss",
            "07-2ndHub", "06-PreBossArea", "05-CranePull", "07-TransversiumBossArea"
        };
    }

    /// <summary>
    /// Restores the moment the cloak orb is entered, at the second hub. From here on the
    /// orbs-carried flag is set with a second true argument as well.
    /// </summary>
    void EnterCloakOrb()
    {
        Transform playerSpawnPos = bullet_2ndHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_Bullet_2ndHub>().playerSpawnPos;
        SetPlayerPos(playerSpawnPos);
        SetPlayerLookDirection(playerSpawnPos.forward);

        transversiumOrb.UnlockAbility(true);

        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true);

        transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint();

        transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
        transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>().LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);
        // The second hub loads cloakOrbFetched before the orbs are placed into containers that
        // belong to its pedestal logic.
        bullet_2ndHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_Bullet_2ndHub>().LoadSceneState(StateLoader_Bullet_2ndHub.MyState.cloakOrbFetched);

        // Both orbs now sit in containers: the transversium orb in the second hub's
        // orbSwitchWithCover2 and the cloak orb in the warp pedestal. The local names say 1stHUB
        // and 2ndHub, but both containers come from the second-hub loader.
        OrbContainer orbContFrom2ndHub = bullet_2ndHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_Bullet_2ndHub>().pedestalAnimationLogic.orbSwitchWithCover2.orbContainer;
        SetOrbInOrbContainer(transversiumOrb, orbContFrom2ndHub);

        OrbContainer orbContFrom1stHUB = bullet_2ndHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_Bullet_2ndHub>().pedestalAnimationLogic.warpPedestal.GetOrbContainer();
        SetOrbInOrbContainer(cloakOrb, orbContFrom1stHUB);

        bullet_2ndHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_Bullet_2ndHub>().pedestalAnimationLogic.warpPedestal.GetCustomCameraBlendBox().PlayerEnteredArea();
    }

    /// <summary>
    /// Restores the finished transversium key hive. The key hive itself is loaded only as reached,
    /// and the player spawns at its finished point.
    /// </summary>
    void TransversiumKeyHive()
    {
        StateLoader_TransversiumKeyHive stateLoader_keyHive = transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>();
        SetPlayerPos(stateLoader_keyHive.spawnPosKeyHiveFinished);
        SetPlayerLookDirection(stateLoader_keyHive.spawnPosKeyHiveFinished.forward);

        transversiumOrb.UnlockAbility(true);

        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true);

        // The pre-boss loader is kept in a local because it supplies both the warp point here and
        // the container that receives the cloak orb further down.
        StateLoader_TransversiumPreBossArea stateLoader_07Pre = transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>();
        stateLoader_07Pre.warpPoint.ActivateWarpPoint();
        stateLoader_keyHive.LoadSceneState(StateLoader_TransversiumKeyHive.MyState.reached);

        transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
        transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>().LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);


        StateLoader_Bullet_2ndHub stateLoader_Bullet_2ndHub = bullet_2ndHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_Bullet_2ndHub>();
        stateLoader_Bullet_2ndHub.LoadSceneState(StateLoader_Bullet_2ndHub.MyState.cloakOrbFetched);

        OrbContainer orbContFrom2ndHub = stateLoader_Bullet_2ndHub.pedestalAnimationLogic.warpPedestal.GetOrbContainer();
        // The transversium orb goes into the second hub's warp pedestal container and the cloak
        // orb into the pre-boss area's container.
        SetOrbInOrbContainer(transversiumOrb, orbContFrom2ndHub);
        SetOrbInOrbContainer(cloakOrb, stateLoader_07Pre.orbContainer);

        stateLoader_keyHive.cameraBlendBoxKeyHiveFinished.PlayerEnteredArea();

        // Unlike the fixed steps above, this part reads the saved progress switches. When
        // SecondIslandReached is on, the cloak world's first landing is loaded as completed and
        // the second-island warp point is activated. When it is off, both stay in their unloaded
        // state.
        if (SaveSystem.Instance.GameProgressSave.savedData.IsSwitchOn(GameStateSwitches.SecondIslandReached))
        {
            cloak_firstLanding_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_01FirstLanding>().LoadCompleted();
            cloak_secondIsland_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_02SecondIsland>().warpPoint.ActivateWarpPoint();
        }
    }

    /// <summary>
    /// Restores the cloak world's second island with the key. The transversium key hive is now at
    /// liftMovedBack, a state that each later checkpoint repeats.
    /// </summary>
    private void SecondIslandWithKey()
    {
        StateLoader_CloakWorld_02SecondIsland stateLoader_02SecondIsland = cloak_secondIsland_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_02SecondIsland>();
        SetPlayerPos(stateLoader_02SecondIsland.spawnPos);

        transversiumOrb.UnlockAbility(true);

        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true);

        transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint();

        cloak_secondIsland_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_02SecondIsland>().warpPoint.ActivateWarpPoint();

        StateLoader_TransversiumKeyHive stateLoader_08TransvKeyHive = transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>();
        stateLoader_08TransvKeyHive.LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);

        transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
        transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>().LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);

        StateLoader_Bullet_2ndHub stateLoader_Bullet_2ndHub = bullet_2ndHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_Bullet_2ndHub>();
        stateLoader_Bullet_2ndHub.LoadSceneState(StateLoader_Bullet_2ndHub.MyState.cloakOrbFetched);

        // From this checkpoint the first landing always loads as completed, with no save-switch
        // check as in TransversiumKeyHive.
        cloak_firstLanding_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_01FirstLanding>().LoadCompleted();

        // The cloak orb stays in the second hub's warp pedestal, while the transversium orb is
        // carried by the player inside the cloak universe. Later cloak-world checkpoints keep this
        // arrangement until CloakBoss.
        OrbContainer orbContFrom2ndHub = stateLoader_Bullet_2ndHub.pedestalAnimationLogic.warpPedestal.GetOrbContainer();
        SetOrbInOrbContainer(cloakOrb, orbContFrom2ndHub);
        SetOrbOnPlayer(transversiumOrb, cloakUniverse_ref.gameObject.GetComponentNoAlloc<Universe>());

        // The key taken from the transversium key hive follows the player into the cloak world.
        Key key = stateLoader_08TransvKeyHive.keyHive.GetKeyInHive();
        SetKeyFollowingPlayer(key);

        stateLoader_02SecondIsland.cameraBlendBox.PlayerEnteredArea();
    }

    /// <summary>
    /// Restores the key killer puzzle. The second island now loads as finished, and the key from
    /// the transversium hive still follows the player.
    /// </summary>
    private void KeyKillerPuzzle()
    {
        Transform stateLoader_03 = cloak_keyKillerPuzzle_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_03KeyKillerPuzzle>().playerSpawnPos;
        SetPlayerPos(stateLoader_03);
        SetPlayerLookDirection(stateLoader_03.forward);

        transversiumOrb.UnlockAbility(true);

        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true);

        transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint();
        cloak_secondIsland_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_02SecondIsland>().warpPoint.ActivateWarpPoint();

        transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
        transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>().LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);
        transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>().LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);

        bullet_2ndHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_Bullet_2ndHub>().LoadSceneState(StateLoader_Bullet_2ndHub.MyState.cloakOrbFetched);
        cloak_firstLanding_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_01FirstLanding>().LoadCompleted();
        cloak_secondIsland_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_02SecondIsland>().LoadSceneState(StateLoader_CloakWorld_02SecondIsland.MyState.finished);

        OrbContainer orbContFrom2ndHub = bullet_2ndHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_Bullet_2ndHub>().pedestalAnimationLogic.warpPedestal.GetOrbContainer();
        SetOrbInOrbContainer(cloakOrb, orbContFrom2ndHub);
        SetOrbOnPlayer(transversiumOrb, cloakUniverse_ref.gameObject.GetComponentNoAlloc<Universe>());

        Key key = transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>().keyHive.GetKeyInHive();
        SetKeyFollowingPlayer(key);

        cloak_keyKillerPuzzle_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_03KeyKillerPuzzle>().camBlendBoxAtPlayerSpawn.PlayerEnteredArea();
    }

    /// <summary>
    /// Restores the Dyson door in the cloak world's moving-laser area. The moving-laser loader is
    /// kept in a local because it provides the spawn point, the warp point, the completed state and
    /// the blend box. Unlike KeyKillerPuzzle, no key is set to follow the player here.
    /// </summary>
    void CloakDysonDoorOpens()
    {
        StateLoader_CloakWorld_04MovingLaser stateLoader_cloakWorld_04MovingLaser = cloak_movingLaser_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_04MovingLaser>();
        SetPlayerPos(stateLoader_cloakWorld_04MovingLaser.spawnPos);

        transversiumOrb.UnlockAbility(true);

        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true);

        transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint();
        stateLoader_cloakWorld_04MovingLaser.warpPoint.ActivateWarpPoint();

        transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
        transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>().LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);
        transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>().LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);

        bullet_2ndHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_Bullet_2ndHub>().LoadSceneState(StateLoader_Bullet_2ndHub.MyState.cloakOrbFetched);

        cloak_firstLanding_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_01FirstLanding>().LoadCompleted();
        cloak_secondIsland_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_02SecondIsland>().LoadSceneState(StateLoader_CloakWorld_02SecondIsland.MyState.finished);

        stateLoader_cloakWorld_04MovingLaser.LoadCompleted();

        OrbContainer orbContFrom2ndHub = bullet_2ndHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_Bullet_2ndHub>().pedestalAnimationLogic.warpPedestal.GetOrbContainer();
        SetOrbInOrbContainer(cloakOrb, orbContFrom2ndHub);
        SetOrbOnPlayer(transversiumOrb, cloakUniverse_ref.gameObject.GetComponentNoAlloc<Universe>());

        stateLoader_cloakWorld_04MovingLaser.cameraBlendBox.PlayerEnteredArea();
    }

    /// <summary>
    /// Restores the warp puzzle with the fence. Soft rain is loaded here. This method sets no look
    /// direction and triggers no camera blend box.
    /// </summary>
    private void WarpPuzzleWithFence()
    {
        SetPlayerPos(cloak_07warpPuzzle_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_07WarpPuzzle>().playerSpawnPos);

        transversiumOrb.UnlockAbility(true);

        RainController.instance.SetLoad_RainState(RainController.RainState.softRain);

        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true);

        transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint();

        transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
        transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>().LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);
        transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>().LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);

        bullet_2ndHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_Bullet_2ndHub>().LoadSceneState(StateLoader_Bullet_2ndHub.MyState.cloakOrbFetched);

        OrbContainer orbContFrom2ndHub = bullet_2ndHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_Bullet_2ndHub>().pedestalAnimationLogic.warpPedestal.GetOrbContainer();
        SetOrbInOrbContainer(cloakOrb, orbContFrom2ndHub);
        SetOrbOnPlayer(transversiumOrb, cloakUniverse_ref.gameObject.GetComponentNoAlloc<Universe>());
    }

    /// <summary>
    /// Restores the solved warp puzzle. The player faces the finished spawn's forward, and the
    /// puzzle's north warp point is activated in addition to the pre-boss one.
    /// </summary>
    private void WarpPuzzleWithFenceSolved()
    {
        StateLoader_CloakWorld_07WarpPuzzle stateLoader_CloakWorld_07WarpPuzzle = cloak_07warpPuzzle_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_07WarpPuzzle>();
        SetPlayerPos(stateLoader_CloakWorld_07WarpPuzzle.playerSpawnPosFinished);
        SetPlayerLookDirection(stateLoader_CloakWorld_07WarpPuzzle.playerSpawnPosFinished.forward);

        transversiumOrb.UnlockAbility(true);

        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true);

        RainController.instance.SetLoad_RainState(RainController.RainState.softRain);

        transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint();
        stateLoader_CloakWorld_07WarpPuzzle.warpPoint_North.ActivateWarpPoint();

        transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
        transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>().LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);
        transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>().LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);

        bullet_2ndHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_Bullet_2ndHub>().LoadSceneState(StateLoader_Bullet_2ndHub.MyState.cloakOrbFetched);

        OrbContainer orbContFrom2ndHub = bullet_2ndHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_Bullet_2ndHub>().pedestalAnimationLogic.warpPedestal.GetOrbContainer();
        SetOrbInOrbContainer(cloakOrb, orbContFrom2ndHub);
        SetOrbOnPlayer(transversiumOrb, cloakUniverse_ref.gameObject.GetComponentNoAlloc<Universe>());

        stateLoader_CloakWorld_07WarpPuzzle.cameraBlendBoxFinished.PlayerEnteredArea();
    }

    /// <summary>
    /// Restores the path to the cloak boss. The towards-boss area loads platformRotated and the
    /// rain becomes heavy rain.
    /// </summary>
    private void CloakBoss()
    {
        SetPlayerPos(cloak_towardsBoss_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TowardsCloakBoss>().playerSpawnPos);

        transversiumOrb.UnlockAbility(true);

        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true);

        transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint();
        cloak_towardsBoss_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TowardsCloakBoss>().warpPoint.ActivateWarpPoint();

        transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
        transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>().LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);
        transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>().LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);

        cloak_towardsBoss_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TowardsCloakBoss>().LoadSceneState(StateLoader_CloakWorld_TowardsCloakBoss.MyState.platformRotated);
        RainController.instance.SetLoad_RainState(RainController.RainState.heavyRain);

        bullet_2ndHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_Bullet_2ndHub>().LoadSceneState(StateLoader_Bullet_2ndHub.MyState.cloakOrbFetched);

        // Here the transversium orb leaves the player and goes into the towards-boss area's
        // orbSwitch, which the code uses directly as an OrbContainer. The cloak orb stays in the
        // second hub's warp pedestal. No camera blend box is triggered.
        OrbContainer orbContFrom2ndHub = cloak_towardsBoss_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TowardsCloakBoss>().orbSwitch;
        SetOrbInOrbContainer(transversiumOrb, orbContFrom2ndHub);

        OrbContainer orbContFrom1stHUB = bullet_2ndHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_Bullet_2ndHub>().pedestalAnimationLogic.warpPedestal.GetOrbContainer();
        SetOrbInOrbContainer(cloakOrb, orbContFrom1stHUB);
    }
}
