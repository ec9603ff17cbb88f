/*
 * Rebuilds one save checkpoint per private method, covering the stretch from the solved three-orb
 * mega puzzle to the first bullet puzzle, by pushing late or completed states into the area state
 * loaders the class holds references to. Every method follows the same path. It unlocks the
 * transversium, cloak and teleport orb abilities, sets the orb-carried indicator flags and
 * activates warp points. It then loads late states for the Transversium, cloak-world and Teleport
 * areas, sets the Bullet and Sun areas to the step reached and places the player. No method calls
 * another, so each later checkpoint repeats all the shared state loads itself. The class field
 * bulletBossTrailerBool switches the carried flags to all false in four of the methods, and every
 * method sets remoteActivateToggleAtStartUp to true.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class LoadGameStateSystem : MonoBehaviour
{
    /// <summary>
    /// Restores the point right after the three-orb mega puzzle is solved, with the player at the
    /// puzzle's solved spawn. Unlike every later method, it loads no Sun state and neither unlocks
    /// nor places the bullet orb.
    /// </summary>
    private void ThreeOrbMegaPuzzle_Solved()
    {
        // Only the first three orb abilities are unlocked here; bulletOrb.UnlockAbility is called
        // only in FirstBulletPuzzle.
        transversiumOrb.UnlockAbility(true);
        cloakOrb.UnlockAbility(true);
        teleportOrb.UnlockAbility(true);
        // The fourth flag is false here, while the later checkpoints pass true for it when the
        // trailer flag is off.
        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, false);

        // With bulletBossTrailerBool true, the indicator gets two calls in a row: (true, true,
        // true, false) and then the all-false one inside this branch. The all-false call comes
        // last, so it is the one left in place.
        if (bulletBossTrailerBool)
        {
            OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(false, false, false, false);
        }

        // Each warp activation sits behind Unity's bool conversion of the GameObject, which is
        // false for a missing or destroyed object, so an absent area skips the activation instead
        // of calling into it.
        if (transversium_06_PreBossArea_ref.gameObject)
        {
            transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint(true);
        }

        if(bullet_threeOrbMegaPuzzle_ref.gameObject)
        {
            // The mega puzzle's warp point is reached through its end-of-chapter machine rather
            // than sitting directly on the state loader.
            bullet_threeOrbMegaPuzzle_ref.gameObject.GetComponentNoAlloc<StateLoader_3OrbMegaPuzzle>().endOfChapterMachine.warpPoint.ActivateWarpPoint(true);
        }

        if(cloakWorld_TeleportOrbAncestorRoom_ref.gameObject)
        {
            cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().warpPoint.ActivateWarpPoint(true);
        }

        if (teleport_trekWithOrbBots_ref.gameObject)
        {
            // The Teleport loaders are fetched with GetComponent rather than GetComponentNoAlloc,
            // in this and every other method here.
            teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().warpPoint.ActivateWarpPoint(true);
        }

        //___Transversium

        transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
        // Together with the crane-pull call above and the key-hive call below, this sets
        // Transversium to drones gone, boss defeated and lift moved back. These three calls are
        // identical in all seven methods and have no existence check.
        transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>().LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);
        transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>().LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);

        // The cloak-world room is loaded as finished; the same loader also supplied the warp point
        // activated above.
        cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.finished);
        // Set in each checkpoint method right after the cloak-world room's finished state; none of
        // these methods reads it back.
        remoteActivateToggleAtStartUp = true;

        // megaPuzzledSolved is the mega puzzle's state in this and the two Sun methods that
        // follow. BulletDysonDoorOpens loads dysonGateOpens instead, and the boss methods do not
        // load this loader's state at all.
        bullet_threeOrbMegaPuzzle_ref.gameObject.GetComponentNoAlloc<StateLoader_3OrbMegaPuzzle>().LoadSceneState(StateLoader_3OrbMegaPuzzle.MyState.megaPuzzledSolved);
        // Assigned after LoadSceneState, so whatever value the state load leaves on this warp
        // point is replaced with true. No later checkpoint sets this flag.
        bullet_threeOrbMegaPuzzle_ref.gameObject.GetComponentNoAlloc<StateLoader_3OrbMegaPuzzle>().endOfChapterMachine.warpPoint.firstWarpIsSlowWarp = true;

        if (teleport_trekWithOrbBots_ref.gameObject)
        {
            // The trek loader's state load keeps the same existence guard as its warp activation,
            // while the teleport boss loader below is called without one.
            teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
        }
        teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);


        // One spawn Transform supplies both values: its position for SetPlayerPos and its forward
        // vector as the look direction.
        Transform megaPuzzlePlayerSpawn = bullet_threeOrbMegaPuzzle_ref.gameObject.GetComponentNoAlloc<StateLoader_3OrbMegaPuzzle>().playerSpawnPosSolved;
        SetPlayerPos(megaPuzzlePlayerSpawn);
        SetPlayerLookDirection(megaPuzzlePlayerSpawn.forward);
    }

    /// <summary>
    /// Restores arrival in the Sun's bullet ancestor room. It repeats the mega-puzzle checkpoint's
    /// shared states, except the slow-warp flag and the puzzle spawn, then completes the ancestor
    /// room and puts the bullet orb on the player.
    /// </summary>
    private void SunIntroArea()
    {
        transversiumOrb.UnlockAbility(true);
        cloakOrb.UnlockAbility(true);
        teleportOrb.UnlockAbility(true);

        // With the trailer flag off, all four carried flags are true. The only change from the
        // previous checkpoint is the fourth flag: (true, true, true, false) there becomes (true,
        // true, true, true) here.
        if (!bulletBossTrailerBool)
        {
            OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, true);
        }
        else
        {
            OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(false, false, false, false);
        }

        if (transversium_06_PreBossArea_ref.gameObject)
        {
            transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint(true);
        }

        if (bullet_threeOrbMegaPuzzle_ref.gameObject)
        {
            bullet_threeOrbMegaPuzzle_ref.gameObject.GetComponentNoAlloc<StateLoader_3OrbMegaPuzzle>().endOfChapterMachine.warpPoint.ActivateWarpPoint(true);
        }

        if (cloakWorld_TeleportOrbAncestorRoom_ref.gameObject)
        {
            cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().warpPoint.ActivateWarpPoint(true);
        }

        if (teleport_trekWithOrbBots_ref.gameObject)
        {
            teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().warpPoint.ActivateWarpPoint(true);
        }




        //___Transversium

        transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
        transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>().LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);
        transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>().LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);



        cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.finished);
        remoteActivateToggleAtStartUp = true;

        // The mega puzzle stays solved, but unlike the previous checkpoint, its end-of-chapter
        // warp keeps whatever slow-warp setting the state load gives it.
        bullet_threeOrbMegaPuzzle_ref.gameObject.GetComponentNoAlloc<StateLoader_3OrbMegaPuzzle>().LoadSceneState(StateLoader_3OrbMegaPuzzle.MyState.megaPuzzledSolved);


        if (teleport_trekWithOrbBots_ref.gameObject)
        {
            teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
        }
        teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);



        //___Sun



        StateLoader_Sun_01BulletAncestorRoom sun_ancestorRoom = sun_bulletAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_01BulletAncestorRoom>();
        // The ancestor room is marked completed and then also serves as the spawn point, so the
        // player starts inside the room it has just finished.
        sun_ancestorRoom.LoadCompleted();
        SetPlayerPos(sun_ancestorRoom.playerSpawnPos);
        SetPlayerLookDirection(sun_ancestorRoom.playerSpawnPos.forward);
        // The bullet orb is put on the player within the Universe component of sunUniverse_ref.
        // SunKeyHive and FirstBulletPuzzle do the same, while the Dyson-door and boss checkpoints
        // put it in the hub pedestal's orb container instead.
        SetOrbOnPlayer(bulletOrb, sunUniverse_ref.gameObject.GetComponentNoAlloc<Universe>());
        // The spawn camera is told the player entered its area only after position, facing and orb
        // have been set.
        sun_ancestorRoom.playerSpawnCamera.PlayerEnteredArea();


    }
    /// <summary>
    /// Restores the point inside the Sun key hive. The shared earlier states are loaded, the
    /// ancestor room is completed, the key hive is set to inside, and the player spawns there
    /// holding the bullet orb. The carried flags are all true regardless of bulletBossTrailerBool,
    /// which this method does not consult.
    /// </summary>
    private void SunKeyHive()
    {
        transversiumOrb.UnlockAbility(true);
        cloakOrb.UnlockAbility(true);
        teleportOrb.UnlockAbility(true);
        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, true);


        if (transversium_06_PreBossArea_ref.gameObject)
        {
            transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint(true);
        }

        if (bullet_threeOrbMegaPuzzle_ref.gameObject)
        {
            bullet_threeOrbMegaPuzzle_ref.gameObject.GetComponentNoAlloc<StateLoader_3OrbMegaPuzzle>().endOfChapterMachine.warpPoint.ActivateWarpPoint(true);
        }

        if (cloakWorld_TeleportOrbAncestorRoom_ref.gameObject)
        {
            cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().warpPoint.ActivateWarpPoint(true);
        }

        if (teleport_trekWithOrbBots_ref.gameObject)
        {
            teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().warpPoint.ActivateWarpPoint(true);
        }

        //___Transversium

        transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
        transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>().LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);
        transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>().LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);

        cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.finished);
        remoteActivateToggleAtStartUp = true;

        bullet_threeOrbMegaPuzzle_ref.gameObject.GetComponentNoAlloc<StateLoader_3OrbMegaPuzzle>().LoadSceneState(StateLoader_3OrbMegaPuzzle.MyState.megaPuzzledSolved);


        if (teleport_trekWithOrbBots_ref.gameObject)
        {
            teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
        }
        teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);


        //___Sun

        sun_bulletAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_01BulletAncestorRoom>().LoadCompleted();
        StateLoader_Sun_02KeyHive sun_keyHive = sun_keyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_02KeyHive>();
        // inside is the key hive's state only in this method; every later checkpoint loads it as
        // finished.
        sun_keyHive.LoadSceneState(StateLoader_Sun_02KeyHive.MyState.inside);

        // The spawn comes from the key hive loader rather than the ancestor room, although the
        // ancestor room is still completed just above.
        SetPlayerPos(sun_keyHive.playerSpawnPos);
        SetPlayerLookDirection(sun_keyHive.playerSpawnPos.forward);
        SetOrbOnPlayer(bulletOrb, sunUniverse_ref.gameObject.GetComponentNoAlloc<Universe>());
        sun_keyHive.playerSpawnCamera.PlayerEnteredArea();


    }
    /// <summary>
    /// Restores the moment the Dyson door opens. The mega puzzle moves to dysonGateOpens, the key
    /// hive is finished, and the ability hub has its bridge retracted and portal open. The bullet
    /// orb sits in the hub's warp pedestal rather than on the player.
    /// </summary>
    private void BulletDysonDoorOpens()
    {
        transversiumOrb.UnlockAbility(true);
        cloakOrb.UnlockAbility(true);
        teleportOrb.UnlockAbility(true);
        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, true);


        if (transversium_06_PreBossArea_ref.gameObject)
        {
            transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint(true);
        }

        // The mega-puzzle loader is fetched once and reused for the warp, the state load and the
        // spawn; here its warp activation is not wrapped in an existence check.
        StateLoader_3OrbMegaPuzzle megaPuzzle = bullet_threeOrbMegaPuzzle_ref.gameObject.GetComponentNoAlloc<StateLoader_3OrbMegaPuzzle>();
            megaPuzzle.endOfChapterMachine.warpPoint.ActivateWarpPoint(true);

        if (cloakWorld_TeleportOrbAncestorRoom_ref.gameObject)
        {
            cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().warpPoint.ActivateWarpPoint(true);
        }

        if (teleport_trekWithOrbBots_ref.gameObject)
        {
            teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().warpPoint.ActivateWarpPoint(true);
        }


        //___Transversium

        transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
        transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>().LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);
        transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>().LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);



        cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.finished);
        remoteActivateToggleAtStartUp = true;

        // dysonGateOpens takes the place of the megaPuzzledSolved state loaded by the three
        // earlier checkpoints.
        megaPuzzle.LoadSceneState(StateLoader_3OrbMegaPuzzle.MyState.dysonGateOpens);

        if (teleport_trekWithOrbBots_ref.gameObject)
        {
            teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
        }
        teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);



        //___Sun

        sun_bulletAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_01BulletAncestorRoom>().LoadCompleted();

        sun_keyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_02KeyHive>().LoadSceneState(StateLoader_Sun_02KeyHive.MyState.finished);
        // The same hub state is loaded in BulletBoss; BulletBossUnlocked and FirstBulletPuzzle
        // move the hub on to unlockAbility and then finished.
        sun_03_bulletAbilityHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_03_BulletAbilityHUB>().LoadSceneState(StateLoader_Sun_03_BulletAbilityHUB.MyState.bridgeRetractedAndPortalOpen);

        // The orb container is reached through the hub's pedestal animation logic and its warp
        // pedestal; both boss checkpoints use the same chain.
        OrbContainer orbContainer = sun_03_bulletAbilityHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_03_BulletAbilityHUB>().pedestalAnimationLogic.warpPedestal.GetOrbContainer();
        SetOrbInOrbContainer(bulletOrb, orbContainer);


        // Only the position is taken from playerSpawnPosDysonDoor. This method and BulletBoss
        // apply no look direction, unlike the other checkpoints.
        SetPlayerPos(megaPuzzle.playerSpawnPosDysonDoor);
        megaPuzzle.playerSpawnDysonDoorCamera.PlayerEnteredArea();

    }
    
    /// <summary>
    /// Restores the approach to the bullet boss. The bullet world is marked as stolen by the mega
    /// puzzle, the pre-boss area is set to about to enter the arena, and the player spawns at the
    /// pre-boss spawn with its camera active. The player is positioned before anything else is
    /// loaded, and the mega puzzle's state is not loaded.
    /// </summary>
    private void BulletBoss()
    {

        SetPlayerPos(bullet_preBulletBoss_ref.gameObject.GetComponentNoAlloc<StateLoader_PreBulletBoss>().playerSpawnPos);

        transversiumOrb.UnlockAbility(true);
        cloakOrb.UnlockAbility(true);
        teleportOrb.UnlockAbility(true);
        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, true);


        if (transversium_06_PreBossArea_ref.gameObject)
        {
            transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint(true);
        }

        if (bullet_bulletBossSpace_ref.gameObject)
        {
            // From this checkpoint on, the bullet boss space's warp point is activated in place of
            // the mega puzzle's end-of-chapter warp used by the earlier methods.
            bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().warpPoint.ActivateWarpPoint(true);
        }

        if (cloakWorld_TeleportOrbAncestorRoom_ref.gameObject)
        {
            cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().warpPoint.ActivateWarpPoint(true);
        }

        if (teleport_trekWithOrbBots_ref.gameObject)
        {
            teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().warpPoint.ActivateWarpPoint(true);
        }


        //___Transversium

        transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
        transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>().LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);
        transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>().LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);



        cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.finished);
        remoteActivateToggleAtStartUp = true;


        // SetStolenByMegaPuzzle is called on the bullet world in this method and both later ones,
        // and in none of the earlier four.
        bulletUniverse_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletWorld>().SetStolenByMegaPuzzle();

        // aboutToEnterBossArena is the pre-boss state only here; the two later checkpoints load
        // bossDefeated.
        bullet_preBulletBoss_ref.gameObject.GetComponentNoAlloc<StateLoader_PreBulletBoss>().LoadSceneState(StateLoader_PreBulletBoss.MyState.aboutToEnterBossArena);


        if (teleport_trekWithOrbBots_ref.gameObject)
        {
            teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
        }
        teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);


        //___Sun

        sun_keyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_02KeyHive>().LoadSceneState(StateLoader_Sun_02KeyHive.MyState.finished);
        sun_03_bulletAbilityHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_03_BulletAbilityHUB>().LoadSceneState(StateLoader_Sun_03_BulletAbilityHUB.MyState.bridgeRetractedAndPortalOpen);

        OrbContainer orbContainer = sun_03_bulletAbilityHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_03_BulletAbilityHUB>().pedestalAnimationLogic.warpPedestal.GetOrbContainer();
        SetOrbInOrbContainer(bulletOrb, orbContainer);

        // The pre-boss camera is triggered last, after the bullet orb has been placed in the
        // pedestal container.
        bullet_preBulletBoss_ref.gameObject.GetComponentNoAlloc<StateLoader_PreBulletBoss>().activeCameraAtPlayerSpawn.PlayerEnteredArea();


    }

    /// <summary>
    /// Restores the bullet ability unlock after the boss fight. The pre-boss area and boss space
    /// both load bossDefeated, the hub moves to unlockAbility, and the player spawns at the hub's
    /// ability-unlock point. The bullet orb stays in the pedestal container, and its ability is not
    /// unlocked here.
    /// </summary>
    private void BulletBossUnlocked()
    {
        Transform playerSpawnPos = sun_03_bulletAbilityHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_03_BulletAbilityHUB>().playerSpawnPos_abilityUnlock;
        SetPlayerPos(playerSpawnPos);
        SetPlayerLookDirection(playerSpawnPos.forward);


        transversiumOrb.UnlockAbility(true);
        cloakOrb.UnlockAbility(true);
        teleportOrb.UnlockAbility(true);
        // Same trailer switch as SunIntroArea: the flags are all true when bulletBossTrailerBool
        // is false and all false when it is true.
        if (!bulletBossTrailerBool)
        {
            OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, true);
        }
        else
        {
            OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(false, false, false, false);
        }



        // None of the four warp activations in this method is wrapped in an existence check.
        transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint(true);
        bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().warpPoint.ActivateWarpPoint(true);
        cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().warpPoint.ActivateWarpPoint(true);
        teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().warpPoint.ActivateWarpPoint(true);



        //___Transversium

        transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
        transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>().LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);
        transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>().LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);



        cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.finished);
        remoteActivateToggleAtStartUp = true;


        bulletUniverse_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletWorld>().SetStolenByMegaPuzzle();

        bullet_preBulletBoss_ref.gameObject.GetComponentNoAlloc<StateLoader_PreBulletBoss>().LoadSceneState(StateLoader_PreBulletBoss.MyState.bossDefeated);
        // The boss space loads bossDefeated; its warp point was already activated above.
        bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().LoadSceneState(StateLoader_BulletBossSpace.MyState.bossDefeated);


        if (teleport_trekWithOrbBots_ref.gameObject)
        {
            teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
        }
        teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);


        //___Sun

        sun_keyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_02KeyHive>()
            .LoadSceneState(StateLoader_Sun_02KeyHive.MyState.finished);
        // unlockAbility is the hub state only in this method, between bridgeRetractedAndPortalOpen
        // and finished.
        sun_03_bulletAbilityHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_03_BulletAbilityHUB>()
            .LoadSceneState(StateLoader_Sun_03_BulletAbilityHUB.MyState.unlockAbility);

        OrbContainer orbContainer = sun_03_bulletAbilityHUB_ref.gameObject
            .GetComponentNoAlloc<StateLoader_Sun_03_BulletAbilityHUB>().pedestalAnimationLogic.warpPedestal
            .GetOrbContainer();
        SetOrbInOrbContainer(bulletOrb, orbContainer);

        // The camera is triggered through the warp pedestal's custom camera blend box rather than
        // a spawn-camera field on a loader.
        sun_03_bulletAbilityHUB_ref.gameObject
            .GetComponentNoAlloc<StateLoader_Sun_03_BulletAbilityHUB>().pedestalAnimationLogic.warpPedestal
            .GetCustomCameraBlendBox().PlayerEnteredArea();


    }


    /// <summary>
    /// Restores the start of the first bullet puzzle. All four orb abilities are unlocked, the hub
    /// is finished, and the bullet orb returns to the player in the Sun universe. The camera at the
    /// first bullet puzzle in the mirrors-and-lift area is then triggered.
    /// </summary>
    private void FirstBulletPuzzle()
    {
        Transform playerSpawnPos = sun_03_bulletAbilityHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_03_BulletAbilityHUB>().playerSpawnPos_firstBulletPuzzle;
        SetPlayerPos(playerSpawnPos);
        // The hub loader is looked up again only to read the forward vector of the same Transform
        // already held in playerSpawnPos.
        SetPlayerLookDirection(sun_03_bulletAbilityHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_03_BulletAbilityHUB>().playerSpawnPos_firstBulletPuzzle.forward);


        transversiumOrb.UnlockAbility(true);
        cloakOrb.UnlockAbility(true);
        teleportOrb.UnlockAbility(true);
        // bulletOrb joins the other three; this is the only checkpoint here that unlocks its
        // ability.
        bulletOrb.UnlockAbility(true);
        if (!bulletBossTrailerBool)
        {
            OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, true);
        }
        else
        {
            OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(false, false, false, false);
        }

        transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint(true);
        bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().warpPoint.ActivateWarpPoint(true);
        cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().warpPoint.ActivateWarpPoint(true);
        teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().warpPoint.ActivateWarpPoint(true);



        //___Transversium

        transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
        transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>().LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);
        transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>().LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);



        cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.finished);
        remoteActivateToggleAtStartUp = true;


        // The bullet world, pre-boss area and boss space keep the same states as in
        // BulletBossUnlocked.
        bulletUniverse_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletWorld>().SetStolenByMegaPuzzle();
        bullet_preBulletBoss_ref.gameObject.GetComponentNoAlloc<StateLoader_PreBulletBoss>().LoadSceneState(StateLoader_PreBulletBoss.MyState.bossDefeated);
        bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().LoadSceneState(StateLoader_BulletBossSpace.MyState.bossDefeated);


        if (teleport_trekWithOrbBots_ref.gameObject)
        {
            teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
        }
        teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);



        //___Sun
        sun_keyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_02KeyHive>().
            LoadSceneState(StateLoader_Sun_02KeyHive.MyState.finished);

        // finished is the last hub state used here, after bridgeRetractedAndPortalOpen and
        // unlockAbility.
        sun_03_bulletAbilityHUB_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_03_BulletAbilityHUB>().LoadSceneState(StateLoader_Sun_03_BulletAbilityHUB.MyState.finished);
        // The orb goes back on the player rather than into the pedestal container used by the two
        // boss checkpoints and the Dyson-door checkpoint.
        SetOrbOnPlayer(bulletOrb, sunUniverse_ref.gameObject.GetComponentNoAlloc<Universe>());
        // The active camera comes from the mirrors-and-lift loader, which no other method here
        // touches, although the spawn point came from the hub loader.
        sun_04_bulletMirrorsAndLift_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_04_BulletMirrorsAndLift>().camAtFirstBulletPuzzle.PlayerEnteredArea();


    }

}
