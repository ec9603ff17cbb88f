/*
 * Puts the game straight into one of six checkpoints around the sun boss, in this order: altar,
 * four mirrors, boss part 1, part 1 complete, boss part 2, part 2 complete. Each method follows
 * the same order. It places the player, unlocks all four orb abilities and marks them as carried,
 * and activates pool warp points. It then drives the per-scene state loaders to their finished or
 * defeated states and places the orbs on the player, in containers or as stolen. It triggers a
 * camera last. The checkpoints differ mainly in which orb the player carries: bullet, then cloak
 * after part 1, bullet again in part 2, then transversium after part 2. Each method also sets the
 * shared remoteActivateToggleAtStartUp flag to true.
 */
#define ENABLE_ADDRESSABLES

using UnityEngine;




using UnityEngine.AddressableAssets;


/// <summary>
/// LoadGameSystem that loads any part of the game at start up,<br />
/// for troubleshooting or new game point
/// </summary>
public partial class LoadGameStateSystem : MonoBehaviour
{
   /// <summary>
   /// Altar checkpoint: all earlier worlds are done, and the bullet orb sits on the player in the
   /// sun universe. No orb is marked stolen by the sun boss yet; this is the only checkpoint that
   /// calls SetStolenByMegaPuzzle on the bullet world.
   /// </summary>
   void SunBossAltar()
   {
      //Player
      SetPlayerPos(sun_04b_bulletCannonAndMirrors_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_04b_BulletCannonAndMirrors>().playerSpawnPos_SunBossAltar);
      // The look direction is the forward axis of the same spawn transform used for the position,
      // so the player faces the way that marker is rotated.
      SetPlayerLookDirection(sun_04b_bulletCannonAndMirrors_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_04b_BulletCannonAndMirrors>().playerSpawnPos_SunBossAltar.forward);

      //Orbs
      transversiumOrb.UnlockAbility();
      cloakOrb.UnlockAbility();
      teleportOrb.UnlockAbility();
      bulletOrb.UnlockAbility();
      // Passes true for all four carried flags, so the indicator system treats every orb as
      // already carried even though this checkpoint was never played through.
      OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, true);

      //Warppoints  (Only the player is actually able to teleport remotely between pools, not orbs.  Warppoints could be added to them later)
      //Pools
      transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint();
      // These warp point calls are not null-guarded here, unlike in the later checkpoints, so the
      // pre-boss, bullet boss space and ancestor room objects must exist for this method to run
      // past this point.
      bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().warpPoint.ActivateWarpPoint();
      cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().warpPoint.ActivateWarpPoint();
      // The truth test on the referenced object skips both the warp point and, further down, the
      // scene state for this trek area when the object is absent.
      if (teleport_trekWithOrbBots_ref.gameObject)     //Doesnt exist in Live Version
         teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().warpPoint.ActivateWarpPoint();

      //Scenes
      transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
      // Each LoadSceneState call pushes a scene's loader into a named enum state; here the
      // transversium chain goes through drones-took-off, boss-defeated and lift-moved-back.
      transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>().LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);
      transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>().LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);
      // The ancestor room is set to finished after its warp point was activated above; both calls
      // reach the same component.
      cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.finished);
      // The flag is set partway through, before the bullet world and sun scene loaders run, and
      // every checkpoint in this file sets it to true.
      remoteActivateToggleAtStartUp = true;      //Toggle can't be done by this script.  I'll do it at beginning of boss when it is enabled.
      // Only this checkpoint marks the bullet world as stolen by the mega puzzle. The later
      // checkpoints move on to SetStolenBySunBoss instead.
      bulletUniverse_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletWorld>().SetStolenByMegaPuzzle();
      // The pre-boss and boss space of the bullet world are both set to bossDefeated, matching the
      // bullet orb already being unlocked.
      bullet_preBulletBoss_ref.gameObject.GetComponentNoAlloc<StateLoader_PreBulletBoss>().LoadSceneState(StateLoader_PreBulletBoss.MyState.bossDefeated);
      bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().LoadSceneState(StateLoader_BulletBossSpace.MyState.bossDefeated);
      if (teleport_trekWithOrbBots_ref.gameObject)     //Doesnt exist in Live Version
      {
         // This uses GetComponent rather than GetComponentNoAlloc, as the other trek and teleport
         // boss lookups in this file do.
         teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
      }

      // This teleport boss lookup has no presence check, so the object has to exist in every scene
      // setup that uses these checkpoints.
      teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);
      // The altar starts from the first sun scene being finished; the four-mirrors checkpoint
      // instead sets the next sun scene to alterFinished.
      sun_04_bulletMirrorsAndLift_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_04_BulletMirrorsAndLift>().LoadSceneState(StateLoader_Sun_04_BulletMirrorsAndLift.MyState.finished);

      //Orbs in containers  (Orb Container making teleported orb connect condition with Bullet orb which is in sun world)
      SetOrbOnPlayer(bulletOrb, sunUniverse_ref.gameObject.GetComponentNoAlloc<Universe>());

      // The camera area is entered last, after the player is placed and every scene state is set,
      // so the camera starts at the altar spawn.
      sun_04_bulletMirrorsAndLift_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_04_BulletMirrorsAndLift>().cameraBox_AltarSpawn.PlayerEnteredArea();
   }

   /// <summary>
   /// Four-mirrors checkpoint: the altar is done, the bullet orb stays on the player, and the other
   /// three orbs are marked as stolen by the sun boss.
   /// </summary>
   void FourMirrors()
   {
      //Player
      SetPlayerPos(sun_04b_bulletCannonAndMirrors_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_04b_BulletCannonAndMirrors>().playerSpawnPos_fourMirrors);
      // The same pattern as the altar: the position and facing both come from one spawn transform
      // on the bullet cannon and mirrors loader.
      SetPlayerLookDirection(sun_04b_bulletCannonAndMirrors_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_04b_BulletCannonAndMirrors>().playerSpawnPos_fourMirrors.forward);

      //Orbs
      transversiumOrb.UnlockAbility();
      cloakOrb.UnlockAbility();
      teleportOrb.UnlockAbility();
      bulletOrb.UnlockAbility();
      // All four carried flags are set, as in every checkpoint here.
      OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, true);

      //Warppoints
      //Pools
      transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint();
      // These calls are again unguarded and need the referenced objects to be present.
      bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().warpPoint.ActivateWarpPoint();
      cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().warpPoint.ActivateWarpPoint();
      // The trek area stays optional here too; when it is absent its warp point and scene state
      // are both skipped.
      if (teleport_trekWithOrbBots_ref.gameObject)     //Doesnt exist in Live Version
         teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().warpPoint.ActivateWarpPoint();

      //Scenes
      transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
      // The transversium and cloak world states are the same as at the altar; only the sun scene
      // step below differs.
      transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>().LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);
      transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>().LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);
      cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.finished);
      // The flag is set here just as at the altar; the loaders that follow don't touch it.
      remoteActivateToggleAtStartUp = true;      //Toggle can't be done by this script.  I'll do it after 4 mirrors are destroyed.
      // This checkpoint doesn't mark the bullet world as stolen by the mega puzzle; the sun boss
      // theft further down replaces that step.
      bullet_preBulletBoss_ref.gameObject.GetComponentNoAlloc<StateLoader_PreBulletBoss>().LoadSceneState(StateLoader_PreBulletBoss.MyState.bossDefeated);
      bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().LoadSceneState(StateLoader_BulletBossSpace.MyState.bossDefeated);
      if (teleport_trekWithOrbBots_ref.gameObject)     //Doesnt exist in Live Version
      {
         // The trek boss is set to bossDead when the trek area is present.
         teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
      }
      // The teleport boss lookup is not guarded, the same as in the altar checkpoint.
      teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);
      // Sun 04b goes to alterFinished, which is the state that leads into the mirror section,
      // instead of sun 04 being finished.
      sun_04b_bulletCannonAndMirrors_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_04b_BulletCannonAndMirrors>().LoadSceneState(StateLoader_Sun_04b_BulletCannonAndMirrors.MyState.alterFinished);

      //Orbs in containers  (Orb Container making teleported orb connect condition with Bullet orb which is in sun world
      SetOrbOnPlayer(bulletOrb, sunUniverse_ref.gameObject.GetComponentNoAlloc<Universe>());
      // All three non-bullet orbs are passed, so cloak, transversium and teleport are all marked
      // as taken by the sun boss while the bullet orb is on the player.
      SetStolenBySunBoss(cloakOrb, transversiumOrb, teleportOrb);

      // This enters the four-mirrors camera area on the same loader whose spawn point placed the
      // player.
      sun_04b_bulletCannonAndMirrors_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_04b_BulletCannonAndMirrors>().cameraFourMirrors.PlayerEnteredArea();
   }

   /// <summary>
   /// Boss part 1 checkpoint: this sets the player's position only, with no look direction, so the
   /// facing is whatever the player already had.
   /// </summary>
   void SunBossPart1()
   {
      //Player
      SetPlayerPos(sun_05_preSunBoss1_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_05_PreSunBoss1>().playerSpawnPos);

      //Orbs
      transversiumOrb.UnlockAbility();
      cloakOrb.UnlockAbility();
      teleportOrb.UnlockAbility();
      bulletOrb.UnlockAbility();
      // All four carried flags are set to true.
      OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, true);

      //Warppoints  (Only the player is actually able to teleport remotely between pools, not orbs.  Warppoints are just needed to activate the boss for this debug purpose.)
      //Pools
      if (transversium_06_PreBossArea_ref.gameObject)
         transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint();
      // From here on, every pool warp point is guarded by a presence check, so each one is skipped
      // on its own if its object is missing.
      if (bullet_bulletBossSpace_ref.gameObject)     //Doesnt exist in Live Version
         bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().warpPoint.ActivateWarpPoint();
      // The cloak world warp point is still the ancestor room one; part 2 switches to the toggle
      // room warp point.
      if (cloakWorld_TeleportOrbAncestorRoom_ref.gameObject)
         cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().warpPoint.ActivateWarpPoint();
      // Warp point for the optional trek area.
      if (teleport_trekWithOrbBots_ref.gameObject)     //Doesnt exist in Live Version
         teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().warpPoint.ActivateWarpPoint();

      //Scenes
      transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
      // The earlier world states match the four-mirrors checkpoint.
      transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>().LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);
      transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>().LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);
      cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.finished);
      // The flag is set before the sun scene loaders are called.
      remoteActivateToggleAtStartUp = true;      //Toggle can't be done by this script.  I'll do it at beginning of boss when it is enabled.
      bullet_preBulletBoss_ref.gameObject.GetComponentNoAlloc<StateLoader_PreBulletBoss>().LoadSceneState(StateLoader_PreBulletBoss.MyState.bossDefeated);
      bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().LoadSceneState(StateLoader_BulletBossSpace.MyState.bossDefeated);
      if (teleport_trekWithOrbBots_ref.gameObject)     //Doesnt exist in Live Version
      {
         // Trek boss to bossDead when the area is present.
         teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
      }
      teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);
      // Sun 04 is set to finished again here, as at the altar.
      sun_04_bulletMirrorsAndLift_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_04_BulletMirrorsAndLift>().LoadSceneState(StateLoader_Sun_04_BulletMirrorsAndLift.MyState.finished);

      // The pre-boss loader is kept in a local because it only needs LoadOpened here; its spawn
      // position was already read above through a separate lookup.
      StateLoader_Sun_05_PreSunBoss1 preSunBoss1 = sun_05_preSunBoss1_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_05_PreSunBoss1>();
      // LoadOpened puts the pre-boss area in its opened state rather than its completed state,
      // because the fight itself still lies ahead.
      preSunBoss1.LoadOpened();

      // Sun 04b is cached so its state can be set to finished and its pre-boss camera used at the
      // end without a second lookup.
      StateLoader_Sun_04b_BulletCannonAndMirrors sun_04b = sun_04b_bulletCannonAndMirrors_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_04b_BulletCannonAndMirrors>();
      // Here sun 04b goes all the way to finished, past the alterFinished state used by the
      // four-mirrors checkpoint.
      sun_04b.LoadSceneState(StateLoader_Sun_04b_BulletCannonAndMirrors.MyState.finished);

      //Orbs in containers  (Orb Container making teleported orb connect condition with Bullet orb which is in sun world)
      SetOrbOnPlayer(bulletOrb, sunUniverse_ref.gameObject.GetComponentNoAlloc<Universe>());
      // As in four mirrors, cloak, transversium and teleport are all stolen while the bullet orb
      // rides with the player.
      SetStolenBySunBoss(cloakOrb, transversiumOrb, teleportOrb);

      // This camera comes from sun 04b, not from the pre-boss loader whose spawn point placed the
      // player.
      sun_04b.cameraPreSunBoss.PlayerEnteredArea();
   }

   /// <summary>
   /// Part 1 complete checkpoint: the pre-boss loader is fetched first, because both the spawn
   /// position and the completion call come from it.
   /// </summary>
   void SunBossPart1Complete()
   {
      StateLoader_Sun_05_PreSunBoss1 preSunBoss1 = sun_05_preSunBoss1_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_05_PreSunBoss1>();
      //Player
      SetPlayerPos(preSunBoss1.playerSpawnCompletePos);
      // The facing comes from the completion spawn transform, not from the playerSpawnPos used by
      // SunBossPart1.
      SetPlayerLookDirection(preSunBoss1.playerSpawnCompletePos.forward);

      //Orbs
      transversiumOrb.UnlockAbility();
      cloakOrb.UnlockAbility();
      teleportOrb.UnlockAbility();
      bulletOrb.UnlockAbility();
      // All four carried flags are set to true.
      OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, true);

      //Warppoints  (Only the player is actually able to teleport remotely between pools, not orbs.  Warppoints are just needed to activate the boss for this debug purpose.)
      //Pools
      if (transversium_06_PreBossArea_ref.gameObject)
      {
         // Each warp point is guarded on its own, as in part 1.
         transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint();
      }
      // Bullet boss space warp point, skipped when the object is absent.
      if (bullet_bulletBossSpace_ref.gameObject)     //Doesnt exist in Live Version
         bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().warpPoint.ActivateWarpPoint();
      // The cloak world still uses the ancestor room warp point at this checkpoint.
      if (cloakWorld_TeleportOrbAncestorRoom_ref.gameObject)
         cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().warpPoint.ActivateWarpPoint();
      // Warp point for the optional trek area.
      if (teleport_trekWithOrbBots_ref.gameObject)     //Doesnt exist in Live Version
         teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().warpPoint.ActivateWarpPoint();

      //Scenes
      transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
      // The earlier world states are the same as in part 1.
      transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>().LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);
      transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>().LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);
      cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.finished);
      // The flag is set before the scene loaders run.
      remoteActivateToggleAtStartUp = true;      //Toggle can't be done by this script.  I'll do it at beginning of boss when it is enabled.
      bullet_preBulletBoss_ref.gameObject.GetComponentNoAlloc<StateLoader_PreBulletBoss>().LoadSceneState(StateLoader_PreBulletBoss.MyState.bossDefeated);
      bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().LoadSceneState(StateLoader_BulletBossSpace.MyState.bossDefeated);
      if (teleport_trekWithOrbBots_ref.gameObject)     //Doesnt exist in Live Version
      {
         // Trek boss to bossDead when the area is present.
         teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
      }
      // The teleport boss lookup is not guarded.
      teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);
      

      // The bullet orb is handed to the pre-boss loader's completion step, and the player carries
      // the cloak orb below. This is the first checkpoint where the bullet orb is not placed on
      // the player.
      preSunBoss1.LoadCompleted(bulletOrb);

      // The sun 06 loader is fetched with GetComponent and kept, because its custom camera and its
      // arrival camera are both used.
      StateLoader_Sun_06_BulletCannonsHittingToggleRoom sun_06 = sun_06_bulletCannonsHittingToggleRoom_ref.gameObject.GetComponent<StateLoader_Sun_06_BulletCannonsHittingToggleRoom>();
      // This custom camera mode is activated before the orbs are placed; the arrival camera area
      // is entered only at the end.
      sun_06.customCam_SunFlyingOrbs.SetCamModeActive();

      //Orbs in containers  (Orb Container making teleported orb connect condition with Bullet orb which is in sun world)
      SetOrbOnPlayer(cloakOrb, sunUniverse_ref.gameObject.GetComponentNoAlloc<Universe>());
      // The cloak slot is null because the cloak orb is now on the player, so only transversium
      // and teleport stay stolen.
      SetStolenBySunBoss(null, transversiumOrb, teleportOrb);

      // This enters the arrival camera area last, after the orbs are placed.
      sun_06.arriveCamera.PlayerEnteredArea();
   }

   /// <summary>
   /// Boss part 2 checkpoint: this sets the position only, with no look direction, and puts the
   /// bullet orb back on the player while the cloak orb sits in a container in the boss arena.
   /// </summary>
   void SunBossPart2()
   {
      //Player
      SetPlayerPos(sun_07_preSunBoss2_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_07_PreSunBoss2>().playerSpawnPos);

      //Orbs
      transversiumOrb.UnlockAbility();
      cloakOrb.UnlockAbility();
      teleportOrb.UnlockAbility();
      bulletOrb.UnlockAbility();
      // All four carried flags are set to true.
      OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, true);

      //Warppoints
      //Pools
      if (transversium_06_PreBossArea_ref.gameObject)
         transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint();
      // The bullet boss space warp point is guarded.
      if (bullet_bulletBossSpace_ref.gameObject)     //Doesnt exist in Live Version
         bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().warpPoint.ActivateWarpPoint();
      // The cloak world warp point now comes from the toggle room's transform logic instead of the
      // ancestor room.
      if (cloakWorld_toggleRoom_ref.gameObject)
         cloakWorld_toggleRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_13ToggleRoom>().toggleRoomTransformLogic.warppoint.ActivateWarpPoint();
      // Warp point for the optional trek area.
      if (teleport_trekWithOrbBots_ref.gameObject)     //Doesnt exist in Live Version
         teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().warpPoint.ActivateWarpPoint();

      //Scenes
      transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
      // The transversium and cloak ancestor states are unchanged from part 1.
      transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>().LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);
      transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>().LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);
      cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.finished);
      // The toggle room is set to ready. Its warp point above is guarded, but this call is not, so
      // the toggle room object must exist.
      cloakWorld_toggleRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_13ToggleRoom>().LoadSceneState(StateLoader_CloakWorld_13ToggleRoom.MyState.ready);
      bullet_preBulletBoss_ref.gameObject.GetComponentNoAlloc<StateLoader_PreBulletBoss>().LoadSceneState(StateLoader_PreBulletBoss.MyState.bossDefeated);
      bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().LoadSceneState(StateLoader_BulletBossSpace.MyState.bossDefeated);
      // Trek boss to bossDead when the area is present.
      if (teleport_trekWithOrbBots_ref.gameObject)     //Doesnt exist in Live Version
      {
         teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
      }
      // The teleport boss lookup is not guarded.
      teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);
      
      // The sun 06 scene is marked complete, which stands for the part 1 aftermath already having
      // been played.
      StateLoader_Sun_06_BulletCannonsHittingToggleRoom sun_06 = sun_06_bulletCannonsHittingToggleRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_06_BulletCannonsHittingToggleRoom>();
      sun_06.LoadComplete();

      StateLoader_Sun_07_PreSunBoss2 sunBoss2 = sun_07_preSunBoss2_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_07_PreSunBoss2>();
      // The part 2 pre-boss area is opened, not completed, because its fight still lies ahead.
      sunBoss2.LoadOpened();

      //Orbs in containers  (Orb Container making teleported orb connect condition with Bullet orb which is in sun world
      SetOrbOnPlayer(bulletOrb, sunUniverse_ref.gameObject.GetComponentNoAlloc<Universe>());
      // The container is read from the first orb group on the sun lift, so orbGroups needs at
      // least one entry or indexing throws before any orb is placed.
      OrbContainer orbContainerInSunBossArena = sunBoss2.sunLift.orbGroups[0].container;
      // The cloak orb goes into that container instead of onto the player; the bullet orb is the
      // one being carried.
      SetOrbInOrbContainer(cloakOrb, orbContainerInSunBossArena);
      // The cloak orb's parent universe is set to the sun universe after it is placed in the
      // container, so it ends up in the same universe as the player's bullet orb.
      cloakOrb.SetParentUniverse(sunUniverse_ref.gameObject.GetComponent<Universe>());
      // Cloak is null here because it sits in the container, so only transversium and teleport are
      // stolen.
      SetStolenBySunBoss(null, transversiumOrb, teleportOrb);

      // The pre-boss 2 camera comes from the sun 06 loader, not from the part 2 loader.
      sun_06.cameraPreSunBoss2.PlayerEnteredArea();
      // The flag is set last in this method, after the camera, rather than in the middle of the
      // scene loaders as in the earlier checkpoints.
      remoteActivateToggleAtStartUp = true;
   }

   /// <summary>
   /// Part 2 complete checkpoint: the part 2 loader is fetched first, because both the spawn point
   /// and the completion call come from it.
   /// </summary>
   void SunBossPart2Complete()
   {
      StateLoader_Sun_07_PreSunBoss2 sunBoss2 = sun_07_preSunBoss2_ref.gameObject.GetComponentNoAlloc<StateLoader_Sun_07_PreSunBoss2>();

      //Player
      SetPlayerPos(sunBoss2.playerSpawnCompletePos);
      // The facing comes from the completion spawn transform's forward axis.
      SetPlayerLookDirection(sunBoss2.playerSpawnCompletePos.forward);

      //Orbs
      transversiumOrb.UnlockAbility();
      cloakOrb.UnlockAbility();
      teleportOrb.UnlockAbility();
      bulletOrb.UnlockAbility();
      // All four carried flags are set to true.
      OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, true);

      //Warppoints
      //Pools
      if (transversium_06_PreBossArea_ref.gameObject)
         transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint();
      // The bullet boss space warp point is guarded.
      if (bullet_bulletBossSpace_ref.gameObject)     //Doesnt exist in Live Version
         bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().warpPoint.ActivateWarpPoint();
      // The toggle room warp point is used, as in part 2.
      if (cloakWorld_toggleRoom_ref.gameObject)
      {
         // The toggle room warp point is reached through its transform logic object.
         cloakWorld_toggleRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_13ToggleRoom>().toggleRoomTransformLogic.warppoint.ActivateWarpPoint();
      }
      // Warp point for the optional trek area.
      if (teleport_trekWithOrbBots_ref.gameObject)     //Doesnt exist in Live Version
         teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().warpPoint.ActivateWarpPoint();

      //Scenes
      transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
      // The earlier world states are the same as in part 2, including the toggle room being ready.
      transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>().LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);
      transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>().LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);
      cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.finished);
      // Unguarded, so the toggle room object has to exist.
      cloakWorld_toggleRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_13ToggleRoom>().LoadSceneState(StateLoader_CloakWorld_13ToggleRoom.MyState.ready);
      bullet_preBulletBoss_ref.gameObject.GetComponentNoAlloc<StateLoader_PreBulletBoss>().LoadSceneState(StateLoader_PreBulletBoss.MyState.bossDefeated);
      bullet_bulletBossSpace_ref.gameObject.GetComponentNoAlloc<StateLoader_BulletBossSpace>().LoadSceneState(StateLoader_BulletBossSpace.MyState.bossDefeated);
      if (teleport_trekWithOrbBots_ref.gameObject)     //Doesnt exist in Live Version
      {
         // Trek boss to bossDead when the area is present.
         teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
      }
      // The teleport boss lookup is not guarded.
      teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);
      
      // Both the bullet orb and the cloak orb are handed to the completion step, which frees the
      // transversium orb to be placed on the player below.
      sunBoss2.LoadCompleted(bulletOrb, cloakOrb);

      //Orbs in containers  (Orb Container making teleported orb connect condition with Bullet orb which is in sun world)
      SetOrbOnPlayer(transversiumOrb, sunUniverse_ref.gameObject.GetComponentNoAlloc<Universe>());
      // Only the teleport orb stays stolen by the sun boss; the other two slots are null because
      // those orbs are accounted for above.
      SetStolenBySunBoss(null, null, teleportOrb);

      // The next scene's loader is fetched to supply both the completion camera and the custom
      // camera mode.
      StateLoader_Sun_08_UniverseBridgePuzzle sun_08 = sun_08_universeBridgePuzzle_ref.gameObject.GetComponent<StateLoader_Sun_08_UniverseBridgePuzzle>();
      // Unlike part 1 complete, this enters the camera area before activating the custom camera
      // mode.
      sun_08.cameraSunBoss2Complete.PlayerEnteredArea();
      // This activates the flying-orbs custom camera on the next scene's loader.
      sun_08.customCam_SunFlyingOrbs.SetCamModeActive();

      // The flag is set last, after the cameras, as in part 2.
      remoteActivateToggleAtStartUp = true;
   }
}
