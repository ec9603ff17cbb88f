/*
 * Each private method rebuilds one checkpoint in the teleport and bullet areas by writing state
 * straight into scene loader components reached through this class's reference fields. The
 * checkpoints run from the teleport boss up to the three-orb mega puzzle. Every method follows one
 * pattern. It unlocks orb abilities, marks all three orbs as carried, activates warp points and
 * forces earlier scenes into their end states. Then it places the orbs and triggers a camera blend
 * area. Later checkpoints repeat the earlier scene states and add a step or two, so a change to a
 * shared scene state usually has to be copied into every method that loads it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public partial class LoadGameStateSystem : MonoBehaviour
{

	/// <summary>
	/// Builds the checkpoint just before the teleport boss. The transversium and cloak orbs sit in
	/// the two orb bots, the teleport orb sits in the hub warp pedestal, and the trek loader is set
	/// to finished. Every later checkpoint loads bossDead on the trek loader instead.
	/// </summary>
	private void TeleportBoss()
	{
		//Teleport boss ability unlocked, transversium and cloak collected, Orbs in orbbots, Transversium Crane done, BossArena Done, KeyHive Done, CloakWorld Done, Trek with orbbots and near teleport boss

		SetPlayerPos(teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().playerSpawnPos);
		//Orbs that has been collected
		transversiumOrb.UnlockAbility();
		// Only the transversium and cloak abilities are unlocked. teleportOrb.UnlockAbility is
		// first called in RemoteEggAndLift, even though the next line already marks all three orbs
		// as carried.
		cloakOrb.UnlockAbility();
		// All three flags are passed as true to the indicator singleton, so every orb counts as
		// carried in this and each later checkpoint.
		OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true);

		//Activate warp points
		if(transversium_06_PreBossArea_ref.gameObject)
		{
			// These if checks rely on Unity's object-to-bool conversion, which is false for a null
			// or destroyed object. If the pre-boss area object is absent, its warp point is
			// skipped instead of throwing.
			transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint();
		}
		if(cloakWorld_TeleportOrbAncestorRoom_ref.gameObject)
		{
			// The ancestor room's warp point is guarded the same way. Its scene state is loaded
			// further down without a guard, so the object must still exist for the method to
			// finish.
			cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().warpPoint.ActivateWarpPoint();
		}		
		if(teleport_trekWithOrbBots_ref.gameObject)
		{
			// The trek warp point is activated here. Its customCameraBlendBoxActiveAfterWarp is
			// used again as the last step of this method.
			teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().warpPoint.ActivateWarpPoint();
		}	

		//Scenes completed
		transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
		// Earlier scenes are forced into their end states. The crane drones have taken off, the
		// arena boss is defeated, the key hive lift has moved back and the ancestor room is
		// finished. These four calls recur in every method below.
		transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>().LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);
		transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>().LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);
		cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.finished);
		// The hub pedestal is set to opened. Only this method and the next three load this hub
		// state.
		bullet_teleportAbility_HUB_ref.gameObject.GetComponentNoAlloc<StateLoader_TeleportAbility_HUB>().LoadSceneState(StateLoader_TeleportAbility_HUB.MyState.pedestalOpened);
		if(teleport_trekWithOrbBots_ref.gameObject)
		{
			// finished is used only in this checkpoint. This method also leaves the teleport boss
			// loader untouched, while every later method sets it to bossDead.
			teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.finished);
		}	
		

		//Put Orbs in pedestal or harder orbbots
		OrbContainer containerToUse = teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().orbBot1.orbContainer;
		// orbBot1 takes the transversium orb and orbBot2 takes the cloak orb. This same pairing
		// holds in every checkpoint that fills the bots.
		SetOrbInOrbContainer(transversiumOrb, containerToUse);
		// The parent universe is read from teleportOrb before teleportOrb is placed in the
		// pedestal, so both bot orbs get the universe it reports at this point.
		transversiumOrb.SetParentUniverse(teleportOrb.GetUniverse()); //Update universe

		OrbContainer containerToUse2 = teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().orbBot2.orbContainer;
		SetOrbInOrbContainer(cloakOrb, containerToUse2);
		cloakOrb.SetParentUniverse(teleportOrb.GetUniverse()); //Update universe

		OrbContainer containerToUse3 = bullet_teleportAbility_HUB_ref.gameObject.GetComponentNoAlloc<StateLoader_TeleportAbility_HUB>().pedestalAnimationLogic.warpPedestal.GetOrbContainer();
		// The third container is reached through the hub loader's pedestal animation logic and its
		// warp pedestal, so the teleport orb starts seated in the pedestal.
		SetOrbInOrbContainer(teleportOrb, containerToUse3);

		//Blend box active
		teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().warpPoint.customCameraBlendBoxActiveAfterWarp.PlayerEnteredArea();
	}

	/// <summary>
	/// Builds the checkpoint at the hub pedestal after the teleport boss. The orb layout matches
	/// TeleportBoss. The trek and teleport boss loaders load bossDead, and the hub loader advances
	/// from pedestalOpened to abilityUnlocked once the teleport orb is in the pedestal.
	/// </summary>
	private void TeleportAbilityUnlocked()
	{
		//Teleport ability is unlocked, transversium and cloak collected, Orbs in orbbots, Transversium Crane done, BossArena Done, KeyHive Done, CloakWorld Done,
		//Trek with orbbots and at the pedestal that can be interacted with

		Transform abilityUnlockSpawn = bullet_teleportAbility_HUB_ref.gameObject.GetComponent<StateLoader_TeleportAbility_HUB>().playerSpawnPos_abilityunlock;
		// The spawn transform's forward vector doubles as the look direction, so rotating that
		// transform in the scene changes where the player faces on load.
		SetPlayerPos(abilityUnlockSpawn);
		SetPlayerLookDirection(abilityUnlockSpawn.forward);
		//Orbs that has been collected
		transversiumOrb.UnlockAbility();
		// The teleport orb's ability is still not unlocked in this checkpoint.
		cloakOrb.UnlockAbility();
		OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true);

		//Activate warp points
		if(transversium_06_PreBossArea_ref.gameObject)
		{
			transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint();
		}
		if(cloakWorld_TeleportOrbAncestorRoom_ref.gameObject)
		{
			cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().warpPoint.ActivateWarpPoint();
		}		
		if(teleport_trekWithOrbBots_ref.gameObject)
		{
			teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().warpPoint.ActivateWarpPoint();
		}	

		//Load states in scenes
		transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
		transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>().LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);
		transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>().LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);
		cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.finished);
		// This first hub call sets pedestalOpened. The abilityUnlocked call further down comes
		// only after the teleport orb has been placed in the pedestal container.
		bullet_teleportAbility_HUB_ref.gameObject.GetComponentNoAlloc<StateLoader_TeleportAbility_HUB>().LoadSceneState(StateLoader_TeleportAbility_HUB.MyState.pedestalOpened);
		if(teleport_trekWithOrbBots_ref.gameObject)
		{
			teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
		}	
		// Setting bossDead on both the trek loader and the teleport boss loader marks the fight as
		// done in both scenes. Every later checkpoint makes the same pair of calls.
		teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);

		//Put Orbs in pedestal or harder orbbots
		OrbContainer containerToUse = teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().orbBot1.orbContainer;
		SetOrbInOrbContainer(transversiumOrb, containerToUse);
		// The universe update has the same effect as in TeleportBoss: the bot orb takes
		// teleportOrb's universe.
		transversiumOrb.SetParentUniverse(teleportOrb.GetUniverse()); //Update universe
		

		OrbContainer containerToUse2 = teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().orbBot2.orbContainer;
		SetOrbInOrbContainer(cloakOrb, containerToUse2);
		cloakOrb.SetParentUniverse(teleportOrb.GetUniverse()); //Update universe

		OrbContainer containerToUse3 = bullet_teleportAbility_HUB_ref.gameObject.GetComponentNoAlloc<StateLoader_TeleportAbility_HUB>().pedestalAnimationLogic.warpPedestal.GetOrbContainer();
		// The teleport orb goes into the same hub pedestal container used by TeleportBoss.
		SetOrbInOrbContainer(teleportOrb, containerToUse3);

		//Set script
		bullet_teleportAbility_HUB_ref.gameObject.GetComponentNoAlloc<StateLoader_TeleportAbility_HUB>().LoadSceneState(StateLoader_TeleportAbility_HUB.MyState.abilityUnlocked);

		//End result! Blend box active
		bullet_teleportAbility_HUB_ref.gameObject.GetComponentNoAlloc<StateLoader_TeleportAbility_HUB>().pedestalAnimationLogic.warpPedestal.GetCustomCameraBlendBox().PlayerEnteredArea();
	}

	/// <summary>
	/// Builds the checkpoint at the start of the remote-controlled egg and lift. Scene states match
	/// TeleportAbilityUnlocked, except that the hub stays at pedestalOpened. All three orb
	/// abilities are now unlocked.
	/// </summary>
	private void RemoteEggAndLift()
	{
		//Start lift with egg

		//Orbs are in orbbots, everything active, but nothing triggered
		SetPlayerPos(bullet_remoteControlledEggAndLift_ref.gameObject.GetComponent<StateLoader_RemoteControlledEggAndLift>().playerSpawnPos); //Set player position
		//Orbs that have been collected
		transversiumOrb.UnlockAbility();
		cloakOrb.UnlockAbility();
		// From this checkpoint on, every method unlocks all three abilities.
		teleportOrb.UnlockAbility();
		OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true);

		//Activate warp points
		if(transversium_06_PreBossArea_ref.gameObject)
		{
			transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint();
		}
		if(cloakWorld_TeleportOrbAncestorRoom_ref.gameObject)
		{
			cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().warpPoint.ActivateWarpPoint();
		}		
		if(teleport_trekWithOrbBots_ref.gameObject)
		{
			teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().warpPoint.ActivateWarpPoint();
		}	

		//Load states in everything else
		transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
		transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>().LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);
		transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>().LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);
		cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.finished);
		bullet_teleportAbility_HUB_ref.gameObject.GetComponentNoAlloc<StateLoader_TeleportAbility_HUB>().LoadSceneState(StateLoader_TeleportAbility_HUB.MyState.pedestalOpened);
		if(teleport_trekWithOrbBots_ref.gameObject)
		{
			teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
		}	
		// The teleport boss scene is loaded with bossDead, the same as in TeleportAbilityUnlocked.
		teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);

		//Put Orbs in pedestal or harder orbbots
		OrbContainer containerToUse = teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().orbBot1.orbContainer;
		SetOrbInOrbContainer(transversiumOrb, containerToUse);
		transversiumOrb.SetParentUniverse(teleportOrb.GetUniverse()); //Update universe
		

		OrbContainer containerToUse2 = teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().orbBot2.orbContainer;
		SetOrbInOrbContainer(cloakOrb, containerToUse2);
		cloakOrb.SetParentUniverse(teleportOrb.GetUniverse()); //Update universe

		OrbContainer containerToUse3 = bullet_teleportAbility_HUB_ref.gameObject.GetComponentNoAlloc<StateLoader_TeleportAbility_HUB>().pedestalAnimationLogic.warpPedestal.GetOrbContainer();
		// The teleport orb still starts in the hub pedestal container.
		SetOrbInOrbContainer(teleportOrb, containerToUse3);

		// cameraBlendPosActiveAtSpawn pairs with playerSpawnPos on the same loader.
		// RemoteEggAndJumpPad uses the second pair, playerSpawnPos2 and
		// cameraBlendPosActiveAtSpawn2.
		bullet_remoteControlledEggAndLift_ref.gameObject.GetComponentNoAlloc<StateLoader_RemoteControlledEggAndLift>().cameraBlendPosActiveAtSpawn.PlayerEnteredArea();
	}

	/// <summary>
	/// Builds the same states as RemoteEggAndLift but spawns at playerSpawnPos2. The teleport orb
	/// is not put in the pedestal; it is passed to SetOrbOnPlayer with the bullet universe instead.
	/// </summary>
	private void RemoteEggAndJumpPad()
	{
		//Start remote lift with egg, with all activated states, then start with an Orb stuck on the bridge (and with the egg behind it, so it cannot be reached)

		//Orbs are in orbbots, everything active, but nothing triggered
		SetPlayerPos(bullet_remoteControlledEggAndLift_ref.gameObject.GetComponent<StateLoader_RemoteControlledEggAndLift>().playerSpawnPos2); //Set player position
		//Orbs that have been collected
		transversiumOrb.UnlockAbility();
		cloakOrb.UnlockAbility();
		// Unlocking the teleport ability matters here, because the teleport orb is handed to the
		// player rather than seated in a container.
		teleportOrb.UnlockAbility();
		OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true);

		//Activate warp points
		if(transversium_06_PreBossArea_ref.gameObject)
		{
			transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint();
		}
		if(cloakWorld_TeleportOrbAncestorRoom_ref.gameObject)
		{
			cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().warpPoint.ActivateWarpPoint();
		}		
		if(teleport_trekWithOrbBots_ref.gameObject)
		{
			teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().warpPoint.ActivateWarpPoint();
		}	

		//Load states in everything else
		transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
		transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>().LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);
		transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>().LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);
		cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.finished);
		bullet_teleportAbility_HUB_ref.gameObject.GetComponentNoAlloc<StateLoader_TeleportAbility_HUB>().LoadSceneState(StateLoader_TeleportAbility_HUB.MyState.pedestalOpened);
		if(teleport_trekWithOrbBots_ref.gameObject)
		{
			teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
		}	
		teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);

		//Put Orbs in pedestal or harder orbbots
		OrbContainer containerToUse = teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().orbBot1.orbContainer;
		SetOrbInOrbContainer(transversiumOrb, containerToUse);
		transversiumOrb.SetParentUniverse(teleportOrb.GetUniverse()); //Update universe
		

		OrbContainer containerToUse2 = teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().orbBot2.orbContainer;
		SetOrbInOrbContainer(cloakOrb, containerToUse2);
		// Only the two bot orbs are placed in containers here. The hub pedestal container is not
		// filled by this method.
		cloakOrb.SetParentUniverse(teleportOrb.GetUniverse()); //Update universe

		//Throw orb on ground on bridge
		SetOrbOnPlayer(teleportOrb, bulletUniverse_ref.gameObject.GetComponentNoAlloc<Universe>());

		//Start of crane while with orb on ground on the bridge
		bullet_remoteControlledEggAndLift_ref.gameObject.GetComponentNoAlloc<StateLoader_RemoteControlledEggAndLift>().cameraBlendPosActiveAtSpawn2.PlayerEnteredArea();
	}

	/// <summary>
	/// Builds the checkpoint at the remote controller for the orb grabbers. The egg-and-lift
	/// sequence is marked done through LoadCompleted, the hub pedestal state is not loaded, and the
	/// teleport orb starts in the grabbers loader's own container.
	/// </summary>
	private void RemoteEggAndOrbGrabbers()
	{
		//Start with Remote egg controller with grabbers, all orbs in orbbots, all scenes completed

		Transform remoteControlledEggAndOrbGrabbersSpawn = bullet_remoteControlledEggAndOrbGrabbers_ref.gameObject.GetComponent<StateLoader_RemoteControlledEggAndOrbGrabbers>().spawnPos;
		// Position and look direction both come from the grabbers loader's spawnPos.
		SetPlayerPos(remoteControlledEggAndOrbGrabbersSpawn);
		SetPlayerLookDirection(remoteControlledEggAndOrbGrabbersSpawn.forward); //Set player look direction
		//Orbs that have been collected
		transversiumOrb.UnlockAbility();
		cloakOrb.UnlockAbility();
		teleportOrb.UnlockAbility();
		OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true);

		//Activate warp points
		if(transversium_06_PreBossArea_ref.gameObject)
		{
			transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint();
		}
		if(cloakWorld_TeleportOrbAncestorRoom_ref.gameObject)
		{
			cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().warpPoint.ActivateWarpPoint();
		}		
		// The trek loader is fetched once into orbbots and reused for the warp point and both orb
		// bots. This method and the next two read it without the bool check, so the trek object
		// has to exist.
		StateLoader_Teleport_TrekWithOrbBots orbbots = teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>();
		orbbots.warpPoint.ActivateWarpPoint();

		//Load states in everything else
		transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
		transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>().LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);
		transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>().LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);
		cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.finished);
		// LoadCompleted takes the place of the hub pedestalOpened call that the earlier
		// checkpoints make.
		bullet_remoteControlledEggAndLift_ref.gameObject.GetComponent<StateLoader_RemoteControlledEggAndLift>().LoadCompleted();
		// The trek loader is fetched again here rather than through orbbots; either way the result
		// is bossDead.
		teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
		teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);

		//Put Orbs in pedestal or harder orbbots
		OrbContainer containerToUse = orbbots.orbBot1.orbContainer;
		// The bot orbs are placed through the cached orbbots loader, with the same bot-to-orb
		// pairing as before.
		SetOrbInOrbContainer(transversiumOrb, containerToUse);

		OrbContainer containerToUse2 = orbbots.orbBot2.orbContainer;
		SetOrbInOrbContainer(cloakOrb, containerToUse2);

		OrbContainer containerToUse3 = bullet_remoteControlledEggAndOrbGrabbers_ref.gameObject.GetComponent<StateLoader_RemoteControlledEggAndOrbGrabbers>().orbContainer;
		// The teleport orb's container is exposed directly by the grabbers loader, not by the hub
		// pedestal.
		SetOrbInOrbContainer(teleportOrb, containerToUse3);

		//End, with starting point at the remote controller controlling the orb grabbers
		bullet_remoteControlledEggAndOrbGrabbers_ref.gameObject.GetComponent<StateLoader_RemoteControlledEggAndOrbGrabbers>().cameraBlendBox.PlayerEnteredArea();
	}

	/// <summary>
	/// Builds the checkpoint where the grabbers take an orb from the egg. The grabbers scene lift
	/// is moved to its other position, and the teleport orb goes to SetOrbOnPlayer with the bullet
	/// universe instead of into a container.
	/// </summary>
	private void OrbGrabberGrabFromEgg()
	{
		//Start with remote controller with orb grabbers grabbing an orb from egg, all other stuff arond orbbots has been done.

		StateLoader_RemoteControlledGrabFromEgg remoteControlledGrabFromEgg = bullet_remoteControlledGrabFromEgg_ref.gameObject.GetComponent<StateLoader_RemoteControlledGrabFromEgg>();
		// spawnPos and cameraBlendBox both come from the grab-from-egg loader, which is fetched
		// once at the top and reused at the end.
		Transform remoteControlledGrabFromEggSpawn = remoteControlledGrabFromEgg.spawnPos;
		SetPlayerPos(remoteControlledGrabFromEggSpawn);
		SetPlayerLookDirection(remoteControlledGrabFromEggSpawn.forward); //Set player look direction
		//Orbs that have been collected
		transversiumOrb.UnlockAbility();
		cloakOrb.UnlockAbility();
		teleportOrb.UnlockAbility();
		OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true);

		if(transversium_06_PreBossArea_ref.gameObject)
		{
			transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint();
		}
		if(cloakWorld_TeleportOrbAncestorRoom_ref.gameObject)
		{
			cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().warpPoint.ActivateWarpPoint();
		}		
		StateLoader_Teleport_TrekWithOrbBots orbbots = teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>();
		orbbots.warpPoint.ActivateWarpPoint();

		//Load states for all other scenes
		transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
		transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>().LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);
		transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>().LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);
		cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.finished);
		// Only the grabbers scene lift is changed, through SetLoad_SetToOtherPos. Neither the
		// egg-and-lift loader nor the hub loader gets a state in this checkpoint.
		bullet_remoteControlledEggAndOrbGrabbers_ref.gameObject.GetComponent<StateLoader_RemoteControlledEggAndOrbGrabbers>().lift.SetLoad_SetToOtherPos();
		teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
		teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);

		//Put Orbs in pedestal or harder orbbots
		OrbContainer containerToUse = orbbots.orbBot1.orbContainer;
		SetOrbInOrbContainer(transversiumOrb, containerToUse);

		OrbContainer containerToUse2 = orbbots.orbBot2.orbContainer;
		SetOrbInOrbContainer(cloakOrb, containerToUse2);
		// As in RemoteEggAndJumpPad, the teleport orb is given the bullet universe's Universe
		// component rather than a container.
		SetOrbOnPlayer(teleportOrb, bulletUniverse_ref.gameObject.GetComponentNoAlloc<Universe>());

		//Start point is close to remote controller
		remoteControlledGrabFromEgg.cameraBlendBox.PlayerEnteredArea();
	}


	/// <summary>
	/// Builds the checkpoint beside the building lift, where orbs are thrown. Only the spawn comes
	/// from the building-with-lift loader. The teleport orb's bridge container and the camera blend
	/// box both belong to the grab-from-egg loader.
	/// </summary>
	private void BuildingWithLift()
	{
		//Start with Remote egg controller with grabbers, throwing out orbs towards the lift.
		//Testing throwing orb, putting container etc.

		StateLoader_RemoteControlledGrabFromEgg remoteControlledGrabFromEgg = bullet_remoteControlledGrabFromEgg_ref.gameObject.GetComponent<StateLoader_RemoteControlledGrabFromEgg>();
		StateLoader_BuildingWithLift buildingWithLift = bullet_buildingWithLift_ref.gameObject.GetComponent<StateLoader_BuildingWithLift>();
		Transform buildingWithLiftSpawn = buildingWithLift.spawnPos;
		// Position only. Unlike the two grabber checkpoints, no look direction is set.
		SetPlayerPos(buildingWithLiftSpawn); //Set player position
		//Orbs that have been collected
		transversiumOrb.UnlockAbility();
		cloakOrb.UnlockAbility();
		teleportOrb.UnlockAbility();
		OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true);

		if(transversium_06_PreBossArea_ref.gameObject)
		{
			transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint();
		}
		if(cloakWorld_TeleportOrbAncestorRoom_ref.gameObject)
		{
			cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().warpPoint.ActivateWarpPoint();
		}		
		StateLoader_Teleport_TrekWithOrbBots orbbots = teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>();
		orbbots.warpPoint.ActivateWarpPoint();
		// These are the same four end states as in every other checkpoint. The hub, egg-and-lift
		// and grabber loaders get no state here.
		transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
		transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>().LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);
		transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>().LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);
		cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.finished);

		teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
		// Both boss scenes load bossDead, matching the checkpoints since TeleportAbilityUnlocked.
		teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);

		//Put Orbs in pedestal or harder orbbots
		OrbContainer containerToUse = orbbots.orbBot1.orbContainer;
		SetOrbInOrbContainer(transversiumOrb, containerToUse);

		OrbContainer containerToUse2 = orbbots.orbBot2.orbContainer;
		SetOrbInOrbContainer(cloakOrb, containerToUse2);

		OrbContainer containerToUse3 = remoteControlledGrabFromEgg.orbContainerBridge;
		// The teleport orb starts in the bridge container of the grab-from-egg scene, not on the
		// player as in OrbGrabberGrabFromEgg.
		SetOrbInOrbContainer(teleportOrb, containerToUse3);

		// This blend box sits on the grab-from-egg loader, under a name tied to this building
		// checkpoint.
		remoteControlledGrabFromEgg.cameraBlendBoxBuildingWithLift.PlayerEnteredArea();
	}
	

	

	/// <summary>
	/// Builds the checkpoint at the three-orb mega puzzle. All abilities are unlocked and the
	/// shared scene states are loaded, but no orb is placed in any container or on the player. The
	/// player is positioned last instead of first.
	/// </summary>
	private void ThreeOrbMegaPuzzle()
	{
		//Start with all Orbs collected
		//Plus transversium_05_CranePull, transversium_07_BossArena, transversium_08_KeyHive, cloakWorld_TeleportOrbAncestorRoom is finished

		//Orbs that have been collected
		transversiumOrb.UnlockAbility();
		cloakOrb.UnlockAbility();
		teleportOrb.UnlockAbility();
		// All three orbs are marked carried, even though this method gives none of them a
		// location.
		OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true);

		if(transversium_06_PreBossArea_ref.gameObject)
		{
			transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>().warpPoint.ActivateWarpPoint();
		}
		if(cloakWorld_TeleportOrbAncestorRoom_ref.gameObject)
		{
			cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().warpPoint.ActivateWarpPoint();
		}		
		if(teleport_trekWithOrbBots_ref.gameObject)
		{
			// This is the trek warp point again, guarded by the same bool check as the other two.
			teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().warpPoint.ActivateWarpPoint();
		}
		transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>().LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);
		transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>().LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);
		transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>().LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);
		cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>().LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.finished);
		// This reads the saved progress switch for the solved puzzle. When the switch is on,
		// remoteActivateToggleAtStartUp becomes true; this method only ever sets it to true, never
		// to false.
		if(Welbelor.Save.SaveSystem.Instance.GameProgressSave.savedData.IsSwitchOn(LoadGameStateSystem.GameStateSwitches.OrbMegaPuzzle_ClkSolved))
		{
			remoteActivateToggleAtStartUp = true;
		}

		//Prepare the 3OrbMegaPuzzle
		bullet_threeOrbMegaPuzzle_ref.gameObject.GetComponentNoAlloc<StateLoader_3OrbMegaPuzzle>().LoadSceneState(StateLoader_3OrbMegaPuzzle.MyState.ready);

		if(teleport_trekWithOrbBots_ref.gameObject)
		{
			teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>().LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.bossDead);
		}	
		// This matches the earlier checkpoints: the teleport boss scene loads bossDead with no
		// bool check.
		teleport_07TeleportBoss_ref.gameObject.GetComponent<StateLoader_Teleport_07TeleportBoss>().LoadSceneState(StateLoader_Teleport_07TeleportBoss.MyState.bossDead);


		//Set player
		Transform megaPuzzleSpawn = bullet_threeOrbMegaPuzzle_ref.gameObject.GetComponentNoAlloc<StateLoader_3OrbMegaPuzzle>().playerSpawnPos;
		// The spawn transform is read from the puzzle loader only after every scene state has been
		// loaded.
		SetPlayerPos(megaPuzzleSpawn); //Set player position
		// The spawn transform's forward vector sets the look direction, as in the ability and
		// grabber checkpoints.
		SetPlayerLookDirection(megaPuzzleSpawn.forward); //Set player look direction
	}

}
