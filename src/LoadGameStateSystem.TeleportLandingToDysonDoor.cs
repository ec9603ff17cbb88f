/*
 * Restores the game world to one of several checkpoints in the teleport world, one private method
 * per checkpoint. Each method spawns the player at a transform taken from a scene's state loader,
 * unlocks the transversium and cloak orb abilities and sets the carried-orb indicator flags. It
 * then drives the earlier scenes' loaders into their end states (crane drones, boss defeated, key
 * hive lift, ancestor room, HUB pedestal opened) before setting the checkpoint's own areas. Orbs
 * are then placed in containers or on the player, and every method puts the teleport orb on the
 * HUB pedestal and triggers a camera blend box. A static list of scene names closes the file.
 */
using System.Collections.Generic;
using DG.Tweening;
using Welbelor;
using Welbelor.Save;
using UnityEngine;
using Gameplay;

public partial class LoadGameStateSystem : MonoBehaviour
{
	/// <summary>
	/// Restores the checkpoint where the landing area is complete. It activates three warp points
	/// (pre-boss area, ancestor room and the landing area's own), sets earlier scenes to finished
	/// states and puts the cloak and transversium orbs into the winged lift's left and right
	/// enclosures.
	/// </summary>
	private void TeleportLandingAreaFinished()
	{
		// The landing-area loader serves as spawn source, warp point owner and scene state target,
		// so it is fetched first. Every GetComponentNoAlloc result here is dereferenced without a
		// check, so each referenced object must carry the named loader.
		StateLoader_Teleport_01LandingArea com = teleport_01_landingArea_ref.gameObject.GetComponentNoAlloc<StateLoader_Teleport_01LandingArea>();
		SetPlayerPos(com.spawnPos);
		// The look direction is the spawn transform's forward axis, so rotating that transform in
		// the scene changes where the player faces on load.
		SetPlayerLookDirection(com.spawnPos.forward);
		transversiumOrb.UnlockAbility(true);
		cloakOrb.UnlockAbility(true);
		// Every loader method in this file passes the same four flags (true, true, true, false),
		// so a change meant for one checkpoint has to be made in each method it applies to.
		OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, false);

		StateLoader_TransversiumPreBossArea warpPoint0 = transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>();
		// Warp points of earlier areas are activated before any scene state is loaded.
		warpPoint0.warpPoint.ActivateWarpPoint(true);

		StateLoader_CloakWorld_TeleportOrbAncestorRoom warpPoint1 = cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>();
		warpPoint1.warpPoint.ActivateWarpPoint(true);

		// Among the methods here, only this one activates the landing area's own warp point.
		com.warpPoint.ActivateWarpPoint(true);

		StateLoader_TransversiumCranePull craneLoader = transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>();
		// The crane, boss arena, key hive, ancestor room and HUB loaders get the same end states
		// in every method of this file, so a new end state for an earlier scene must be added to
		// each method.
		craneLoader.LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);

		StateLoader_TransversiumBossArena bossLoader = transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>();
		bossLoader.LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);

		StateLoader_TransversiumKeyHive keyHiveLoader = transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>();
		keyHiveLoader.LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);

		// warpPoint1 is the ancestor room loader: its warp point was activated above, and its
		// scene state is loaded here.
		warpPoint1.LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.finished);

		StateLoader_TeleportAbility_HUB HUBLoader = bullet_teleportAbility_HUB_ref.gameObject.GetComponentNoAlloc<StateLoader_TeleportAbility_HUB>();
		// HUBLoader is kept in a variable because its pedestal's orb container receives the
		// teleport orb further down, after this state has been loaded.
		HUBLoader.LoadSceneState(StateLoader_TeleportAbility_HUB.MyState.pedestalOpened);

		// The landing area's own state is loaded after all earlier scenes and before any orb is
		// moved into its winged lift.
		com.LoadSceneState(StateLoader_Teleport_01LandingArea.MyState.landingAreaComplete);


		// Cloak goes left and transversium goes right. OrbBotAndBridges uses the same mapping,
		// while OrbBotAndCloak leaves only the cloak orb in the lift.
		SetOrbInOrbContainer(cloakOrb, com.wingedLift.orbEnclosureLeft.orbContainer);

		SetOrbInOrbContainer(transversiumOrb, com.wingedLift.orbEnclosureRight.orbContainer);

		OrbContainer pedestalOrbContainer = HUBLoader.pedestalAnimationLogic.warpPedestal.GetOrbContainer();
		SetOrbInOrbContainer(teleportOrb, pedestalOrbContainer);
		
		// Signals the landing area's camera blend box as though the player had walked in, so the
		// camera setup matches the spawn area.
		com.cameraBlendBox.PlayerEnteredArea();
	}
	
	/// <summary>
	/// Restores the checkpoint where the transporter area has been reached. The player spawns in
	/// the bridges area, the landing area and the transporter start area are both set to
	/// transporterAreaReached, and both orbs stay in the winged lift.
	/// </summary>
	private void OrbBotAndBridges()
	{
		StateLoader_Teleport_03OrbBotAndBridges com = teleport_03_orbBotAndBridges_ref.gameObject.GetComponentNoAlloc<StateLoader_Teleport_03OrbBotAndBridges>();
		SetPlayerPos(com.spawnPos);
		SetPlayerLookDirection(com.spawnPos.forward);
		transversiumOrb.UnlockAbility(true);
		cloakOrb.UnlockAbility(true);
		OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, false);

		StateLoader_TransversiumPreBossArea warpPoint0 = transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>();
		warpPoint0.warpPoint.ActivateWarpPoint(true);

		StateLoader_CloakWorld_TeleportOrbAncestorRoom warpPoint1 = cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>();
		warpPoint1.warpPoint.ActivateWarpPoint(true);

		StateLoader_TransversiumCranePull craneLoader = transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>();
		craneLoader.LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);

		StateLoader_TransversiumBossArena bossLoader = transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>();
		bossLoader.LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);

		StateLoader_TransversiumKeyHive keyHiveLoader = transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>();
		keyHiveLoader.LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);
		
		warpPoint1.LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.finished);

		StateLoader_TeleportAbility_HUB HUBLoader = bullet_teleportAbility_HUB_ref.gameObject.GetComponentNoAlloc<StateLoader_TeleportAbility_HUB>();
		HUBLoader.LoadSceneState(StateLoader_TeleportAbility_HUB.MyState.pedestalOpened);
		
		// The landing area loader is fetched separately as com0 because com holds the bridges
		// loader here. Its winged lift enclosures still hold both orbs at this checkpoint.
		StateLoader_Teleport_01LandingArea com0 = teleport_01_landingArea_ref.gameObject.GetComponentNoAlloc<StateLoader_Teleport_01LandingArea>();
		SetOrbInOrbContainer(cloakOrb, com0.wingedLift.orbEnclosureLeft.orbContainer);
		SetOrbInOrbContainer(transversiumOrb, com0.wingedLift.orbEnclosureRight.orbContainer);
		OrbContainer pedestalOrbContainer = HUBLoader.pedestalAnimationLogic.warpPedestal.GetOrbContainer();
		SetOrbInOrbContainer(teleportOrb, pedestalOrbContainer);
		
		// Here the landing area state is loaded after the orbs are placed, which is the reverse of
		// the order in TeleportLandingAreaFinished.
		com0.LoadSceneState(StateLoader_Teleport_01LandingArea.MyState.transporterAreaReached);
		
		// This loader is fetched with GetComponent rather than GetComponentNoAlloc, and its result
		// is used without a null check.
		StateLoader_Teleport_TransporterStartArea transportArea = teleport_transporterStartArea_ref.gameObject.GetComponent<StateLoader_Teleport_TransporterStartArea>();
		transportArea.LoadSceneState(StateLoader_Teleport_TransporterStartArea.MyState.transporterAreaReached);
		
		// The bridges area's camera blend box is triggered, not the landing area's, so it matches
		// the spawn position.
		com.cameraBlendBox.PlayerEnteredArea();
	}

	/// <summary>
	/// Restores the checkpoint where the bridges are complete. The cloak orb stays in the lift's
	/// left enclosure and the transversium orb goes on the player. A saved switch then decides
	/// whether the bridges orb bot is attached to the transporter.
	/// </summary>
	private void OrbBotAndCloak()
	{
		StateLoader_Teleport_04OrbBotAndCloak com = teleport_04_orbBotAndCloak_ref.gameObject.GetComponentNoAlloc<StateLoader_Teleport_04OrbBotAndCloak>();
		SetPlayerPos(com.spawnPos);
		SetPlayerLookDirection(com.spawnPos.forward);
		transversiumOrb.UnlockAbility(true);
		cloakOrb.UnlockAbility(true);
		OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, false);

		StateLoader_TransversiumPreBossArea warpPoint0 = transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>();
		warpPoint0.warpPoint.ActivateWarpPoint(true);

		StateLoader_CloakWorld_TeleportOrbAncestorRoom warpPoint1 = cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>();
		warpPoint1.warpPoint.ActivateWarpPoint(true);

		StateLoader_TransversiumCranePull craneLoader = transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>();
		craneLoader.LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);

		StateLoader_TransversiumBossArena bossLoader = transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>();
		bossLoader.LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);

		StateLoader_TransversiumKeyHive keyHiveLoader = transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>();
		keyHiveLoader.LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);
		
		warpPoint1.LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.finished);

		StateLoader_TeleportAbility_HUB HUBLoader = bullet_teleportAbility_HUB_ref.gameObject.GetComponentNoAlloc<StateLoader_TeleportAbility_HUB>();
		HUBLoader.LoadSceneState(StateLoader_TeleportAbility_HUB.MyState.pedestalOpened);
		
		StateLoader_Teleport_01LandingArea com0 = teleport_01_landingArea_ref.gameObject.GetComponentNoAlloc<StateLoader_Teleport_01LandingArea>();
		SetOrbInOrbContainer(cloakOrb, com0.wingedLift.orbEnclosureLeft.orbContainer);
		OrbContainer pedestalOrbContainer = HUBLoader.pedestalAnimationLogic.warpPedestal.GetOrbContainer();
		SetOrbInOrbContainer(teleportOrb, pedestalOrbContainer);
		// The transversium orb is carried in the Universe component found on bulletUniverse_ref
		// instead of sitting in the lift's right enclosure.
		SetOrbOnPlayer(transversiumOrb, bulletUniverse_ref.gameObject.GetComponentNoAlloc<Universe>());


		StateLoader_Teleport_TransporterStartArea transportArea = teleport_transporterStartArea_ref.gameObject.GetComponent<StateLoader_Teleport_TransporterStartArea>();
		transportArea.LoadSceneState(StateLoader_Teleport_TransporterStartArea.MyState.botAndBridgesComplete);
		
		com0.LoadSceneState(StateLoader_Teleport_01LandingArea.MyState.orbBotAndBridgesComplete);
		// This overload takes a keyhole. null is passed with BridgeComplete here, while
		// TransporterAwakens passes the transporter's left keyhole with CloakComplete.
		com.LoadSceneState(StateLoader_Teleport_04OrbBotAndCloak.State.BridgeComplete, null);
		
		
		StateLoader_Teleport_03OrbBotAndBridges com1 = teleport_03_orbBotAndBridges_ref.gameObject.GetComponentNoAlloc<StateLoader_Teleport_03OrbBotAndBridges>();
		// The saved OrbBotBridgeLeftBehind switch picks the branch. When the switch is on, the
		// bridges loader completes with no keyhole. When it is off, the transporter's right
		// keyhole is passed both to LoadCompleted and to LoadBotsAttachedRight.
		if (SaveSystem.Instance.GameProgressSave.savedData.IsSwitchOn(GameStateSwitches.OrbBotBridgeLeftBehind))
			com1.LoadCompleted(null); 
		else
		{
			// One keyhole instance is handed to both calls, so the bridges loader and the
			// transporter refer to the same object.
			OrbRobotKeyHole keyHoleRight = transportArea.transporter.orbRobotKeyHoleRight;
			com1.LoadCompleted(keyHoleRight );
			transportArea.transporter.LoadBotsAttachedRight(keyHoleRight);
		}
		
		// The cloak area's blend box is triggered to match the spawn position taken from com.
		com.cameraBlendBox.PlayerEnteredArea();
	}

	/// <summary>
	/// Restores the checkpoint where the transporter is ready. The landing area is set to
	/// orbBotAndCloakComplete, the bridges bot is attached on the right depending on a saved
	/// switch, the cloak area completes with the left keyhole, and each orb is placed in a bot or
	/// on the player.
	/// </summary>
	private void TransporterAwakens()
	{
		StateLoader_Teleport_TransporterStartArea com0 = teleport_transporterStartArea_ref.gameObject.GetComponent<StateLoader_Teleport_TransporterStartArea>();
		// SetPlayerLookDirection is not called here, nor in TeleportSuitcaseWarpPuzzles or
		// TeleportWorldDysonDoorOpens.
		SetPlayerPos(com0.spawnPos);
		transversiumOrb.UnlockAbility(true);
		cloakOrb.UnlockAbility(true);
		OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, false);

		StateLoader_TransversiumPreBossArea warpPoint0 = transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>();
		warpPoint0.warpPoint.ActivateWarpPoint(true);

		StateLoader_CloakWorld_TeleportOrbAncestorRoom warpPoint1 = cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>();
		warpPoint1.warpPoint.ActivateWarpPoint(true);

		StateLoader_TransversiumCranePull craneLoader = transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>();
		craneLoader.LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);

		StateLoader_TransversiumBossArena bossLoader = transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>();
		bossLoader.LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);

		StateLoader_TransversiumKeyHive keyHiveLoader = transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>();
		keyHiveLoader.LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);
		
		warpPoint1.LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.finished);

		StateLoader_TeleportAbility_HUB HUBLoader = bullet_teleportAbility_HUB_ref.gameObject.GetComponentNoAlloc<StateLoader_TeleportAbility_HUB>();
		HUBLoader.LoadSceneState(StateLoader_TeleportAbility_HUB.MyState.pedestalOpened);
		
		StateLoader_Teleport_01LandingArea com1 = teleport_01_landingArea_ref.gameObject.GetComponentNoAlloc<StateLoader_Teleport_01LandingArea>();
		com1.LoadSceneState(StateLoader_Teleport_01LandingArea.MyState.orbBotAndCloakComplete);
		
		StateLoader_Teleport_03OrbBotAndBridges com2 = teleport_03_orbBotAndBridges_ref.gameObject.GetComponentNoAlloc<StateLoader_Teleport_03OrbBotAndBridges>();

		// The switch is read once because two later decisions depend on it: whether the right
		// keyhole gets the bridges bot, and where the transversium orb goes.
		bool BotLeftBehind = SaveSystem.Instance.GameProgressSave.savedData.IsSwitchOn(GameStateSwitches.OrbBotBridgeLeftBehind);
		if (BotLeftBehind)
			com2.LoadCompleted(null); 
		else
		{
			// The right keyhole comes from the transporter start area's transporter and is shared
			// by the bridges loader and LoadBotsAttachedRight.
			OrbRobotKeyHole keyHoleRight = com0.transporter.orbRobotKeyHoleRight;
			com2.LoadCompleted(keyHoleRight);
			com0.transporter.LoadBotsAttachedRight(keyHoleRight);
		}
		
		StateLoader_Teleport_04OrbBotAndCloak com3 = teleport_04_orbBotAndCloak_ref.gameObject.GetComponentNoAlloc<StateLoader_Teleport_04OrbBotAndCloak>();
		// keyHoleLeft is read once and passed both to the cloak loader and, at the end, to
		// LoadBotsAttachedLeft, so both use the same keyhole.
		OrbRobotKeyHole keyHoleLeft = com0.transporter.orbRobotKeyHoleLeft;
		com3.LoadSceneState(StateLoader_Teleport_04OrbBotAndCloak.State.CloakComplete, keyHoleLeft); 

		// For example, with the switch on, the bridges loader got null above and the transversium
		// orb goes on the player. With it off, the orb goes into the bridges orb bot that was
		// attached to the right keyhole.
		if (BotLeftBehind)
			SetOrbOnPlayer(transversiumOrb, bulletUniverse_ref.gameObject.GetComponentNoAlloc<Universe>());
		else
			SetOrbInOrbContainer(transversiumOrb, com2.orbBot.orbContainer);
		// The cloak orb goes into the cloak area's orb bot whatever the switch says.
		SetOrbInOrbContainer(cloakOrb, com3.orbBot.orbContainer);
		OrbContainer pedestalOrbContainer = HUBLoader.pedestalAnimationLogic.warpPedestal.GetOrbContainer();
		SetOrbInOrbContainer(teleportOrb, pedestalOrbContainer);
		
		
		// The start area moves to transporterReady only after both bot loaders have run and the
		// orbs are placed. Attaching the left bots comes after that state change.
		com0.LoadSceneState(StateLoader_Teleport_TransporterStartArea.MyState.transporterReady);
		com0.transporter.LoadBotsAttachedLeft(keyHoleLeft);
		// The transporter start area has its own blend box field, which is used here instead of a
		// field named cameraBlendBox.
		com0.cameraBlendBoxTransporterStartArea.PlayerEnteredArea();
	}
	
	/// <summary>
	/// Restores the suitcase warp puzzle checkpoint. The transporter start area is finished, the
	/// transversium orb sits in the transporter's left bot and the cloak orb in its right bot, and
	/// both orbs are reparented to the teleport orb's universe.
	/// </summary>
	private void TeleportSuitcaseWarpPuzzles()
	{
		// The suitcase loader is fetched inline just for the spawn transform and fetched again at
		// the end for its warp point's blend box.
		SetPlayerPos(teleport_suitcaseWarpPuzzles_ref.gameObject.GetComponent<StateLoader_Teleport_SuitcaseWarpPuzzles>().playerSpawnPos);
		transversiumOrb.UnlockAbility(true);
		cloakOrb.UnlockAbility(true);
		OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, false);

		// A UnityEngine.Object converts to false when it is null or destroyed, so this warp point
		// is activated only when the referenced object exists. This method is the only one here
		// that makes that check.
		if (transversium_06_PreBossArea_ref.gameObject)
		{
			StateLoader_TransversiumPreBossArea warpPoint0 = transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>();
			warpPoint0.warpPoint.ActivateWarpPoint(true);
		}
		
		if (cloakWorld_TeleportOrbAncestorRoom_ref.gameObject)
		{
			StateLoader_CloakWorld_TeleportOrbAncestorRoom ancestorRoomLoader = cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>();
			ancestorRoomLoader.warpPoint.ActivateWarpPoint(true);
		}

		StateLoader_TransversiumCranePull craneLoader = transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>();
		craneLoader.LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);

		StateLoader_TransversiumBossArena bossLoader = transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>();
		bossLoader.LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);

		StateLoader_TransversiumKeyHive keyHiveLoader = transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>();
		keyHiveLoader.LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);
		
		
		// The ancestor room loader is fetched again from the same reference to set its finished
		// state.
		StateLoader_CloakWorld_TeleportOrbAncestorRoom warpPoint1 = cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>();
		warpPoint1.LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.finished);

		StateLoader_TeleportAbility_HUB HUBLoader = bullet_teleportAbility_HUB_ref.gameObject.GetComponentNoAlloc<StateLoader_TeleportAbility_HUB>();
		HUBLoader.LoadSceneState(StateLoader_TeleportAbility_HUB.MyState.pedestalOpened);

		StateLoader_Teleport_TransporterStartArea transportArea = teleport_transporterStartArea_ref.gameObject.GetComponent<StateLoader_Teleport_TransporterStartArea>();
		transportArea.LoadSceneState(StateLoader_Teleport_TransporterStartArea.MyState.finished);
		
		// The transversium orb goes to the left bot and the cloak orb to the right, which is the
		// opposite of the winged lift, where cloak was on the left.
		OrbContainer bigBotOrbContainer0 = transportArea.transporter.GetOrbBotLeft().orbContainer;
		SetOrbInOrbContainer(transversiumOrb, bigBotOrbContainer0);
		// The parent universe is whatever teleportOrb reports at this point, which is read before
		// teleportOrb is placed on the pedestal further down.
		transversiumOrb.SetParentUniverse(teleportOrb.GetUniverse());
		
		OrbContainer bigBotOrbContainer1 = transportArea.transporter.GetOrbBotRight().orbContainer;
		SetOrbInOrbContainer(cloakOrb, bigBotOrbContainer1);
		cloakOrb.SetParentUniverse(teleportOrb.GetUniverse());
		
		OrbContainer pedestalOrbContainer = HUBLoader.pedestalAnimationLogic.warpPedestal.GetOrbContainer();
		SetOrbInOrbContainer(teleportOrb, pedestalOrbContainer);
		

		StateLoader_Teleport_SuitcaseWarpPuzzles stateLoaderSuitcaseWarpPuzzlesKeyHive = teleport_suitcaseWarpPuzzles_ref.gameObject.GetComponent<StateLoader_Teleport_SuitcaseWarpPuzzles>();
		// The blend box triggered here belongs to the warp point and is the one used after a warp,
		// rather than a box held on the loader itself.
		stateLoaderSuitcaseWarpPuzzlesKeyHive.warpPoint.customCameraBlendBoxActiveAfterWarp.PlayerEnteredArea();
	}

	/// <summary>
	/// Restores the checkpoint where the key hive is reached. It activates the suitcase area's top
	/// warp point, puts the transversium orb in the first warp pedestal, puts the cloak orb on the
	/// player and sets remoteActivateToggleAtStartUp.
	/// </summary>
	private void TeleportWorldKeyHive()
	{
		StateLoader_Teleport_SuitcaseWarpPuzzles com = teleport_suitcaseWarpPuzzles_ref.gameObject.GetComponent<StateLoader_Teleport_SuitcaseWarpPuzzles>();
		SetPlayerPos(com.playerSpawnPosKeyHive);
		SetPlayerLookDirection(com.playerSpawnPosKeyHive.forward);
		transversiumOrb.UnlockAbility(true);
		cloakOrb.UnlockAbility(true);
		OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, false);
		
		StateLoader_TransversiumPreBossArea warpPoint0 = transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>();
		warpPoint0.warpPoint.ActivateWarpPoint(true);
		
		StateLoader_CloakWorld_TeleportOrbAncestorRoom warpPoint1 = cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>();
		warpPoint1.warpPoint.ActivateWarpPoint(true);

		// The suitcase area's top warp point is activated at this checkpoint and at the two
		// checkpoints after it in this file.
		com.warpPointTop.ActivateWarpPoint(true);

		StateLoader_TransversiumCranePull craneLoader = transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>();
		craneLoader.LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);

		StateLoader_TransversiumBossArena bossLoader = transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>();
		bossLoader.LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);

		StateLoader_TransversiumKeyHive keyHiveLoader = transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>();
		keyHiveLoader.LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);
		
		
		warpPoint1.LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.finished);

		StateLoader_TeleportAbility_HUB HUBLoader = bullet_teleportAbility_HUB_ref.gameObject.GetComponentNoAlloc<StateLoader_TeleportAbility_HUB>();
		HUBLoader.LoadSceneState(StateLoader_TeleportAbility_HUB.MyState.pedestalOpened);

		StateLoader_Teleport_TransporterStartArea transportArea = teleport_transporterStartArea_ref.gameObject.GetComponent<StateLoader_Teleport_TransporterStartArea>();
		transportArea.LoadSceneState(StateLoader_Teleport_TransporterStartArea.MyState.finished);

		// The suitcase loader's own state is set only after all earlier scenes and the transporter
		// start area are finished.
		com.LoadSceneState(StateLoader_Teleport_SuitcaseWarpPuzzles.MyState.keyHiveReached);
		// Despite the variable's name, this container from warpPedestalLogicFirst receives the
		// transversium orb, not the teleport orb.
		OrbContainer teleportOrbContainer = com.warpPedestalLogicFirst.warpPedestal.GetOrbContainer();
		SetOrbInOrbContainer(transversiumOrb, teleportOrbContainer);
		SetOrbOnPlayer(cloakOrb, bulletUniverse_ref.gameObject.GetComponentNoAlloc<Universe>());
		
		OrbContainer pedestalOrbContainer = HUBLoader.pedestalAnimationLogic.warpPedestal.GetOrbContainer();
		SetOrbInOrbContainer(teleportOrb, pedestalOrbContainer);
		
		com.cameraBlendBoxKeyHive.PlayerEnteredArea();

		// This field is set last and, among the methods here, only at this checkpoint.
		remoteActivateToggleAtStartUp = true;
	}

	/// <summary>
	/// Restores the checkpoint where the key hive is finished. It matches TeleportWorldKeyHive
	/// except for its spawn transform, state and blend box, and it adds a key that follows the
	/// player. It leaves remoteActivateToggleAtStartUp untouched.
	/// </summary>
	private void TeleportWorldKeyHiveFinished()
	{
		StateLoader_Teleport_SuitcaseWarpPuzzles com = teleport_suitcaseWarpPuzzles_ref.gameObject.GetComponent<StateLoader_Teleport_SuitcaseWarpPuzzles>();
		SetPlayerPos(com.playerSpawnPosKeyHiveFinished);
		SetPlayerLookDirection(com.playerSpawnPosKeyHiveFinished.forward);
		transversiumOrb.UnlockAbility(true);
		cloakOrb.UnlockAbility(true);
		OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, false);
		
		StateLoader_TransversiumPreBossArea warpPoint0 = transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>();
		warpPoint0.warpPoint.ActivateWarpPoint(true);
		
		StateLoader_CloakWorld_TeleportOrbAncestorRoom warpPoint1 = cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>();
		warpPoint1.warpPoint.ActivateWarpPoint(true);

		com.warpPointTop.ActivateWarpPoint(true);

		StateLoader_TransversiumCranePull craneLoader = transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>();
		craneLoader.LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);

		StateLoader_TransversiumBossArena bossLoader = transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>();
		bossLoader.LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);

		StateLoader_TransversiumKeyHive keyHiveLoader = transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>();
		keyHiveLoader.LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);
		
		
		warpPoint1.LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.finished);

		StateLoader_TeleportAbility_HUB HUBLoader = bullet_teleportAbility_HUB_ref.gameObject.GetComponentNoAlloc<StateLoader_TeleportAbility_HUB>();
		HUBLoader.LoadSceneState(StateLoader_TeleportAbility_HUB.MyState.pedestalOpened);

		StateLoader_Teleport_TransporterStartArea transportArea = teleport_transporterStartArea_ref.gameObject.GetComponent<StateLoader_Teleport_TransporterStartArea>();
		transportArea.LoadSceneState(StateLoader_Teleport_TransporterStartArea.MyState.finished);

		com.LoadSceneState(StateLoader_Teleport_SuitcaseWarpPuzzles.MyState.keyHiveFinished);
		OrbContainer teleportOrbContainer = com.warpPedestalLogicFirst.warpPedestal.GetOrbContainer();
		SetOrbInOrbContainer(transversiumOrb, teleportOrbContainer);
		SetOrbOnPlayer(cloakOrb, bulletUniverse_ref.gameObject.GetComponentNoAlloc<Universe>());
		
		OrbContainer pedestalOrbContainer = HUBLoader.pedestalAnimationLogic.warpPedestal.GetOrbContainer();
		SetOrbInOrbContainer(teleportOrb, pedestalOrbContainer);
		
		// The key is read from the hive after the loader's state has become keyHiveFinished and
		// the orbs are placed, and it is then set to follow the player.
		Key keyInHive = com.keyHive.GetKeyInHive();
		SetKeyFollowingPlayer(keyInHive);
		
		com.cameraBlendBoxKeyHiveFinished.PlayerEnteredArea();

	}

	/// <summary>
	/// Restores the checkpoint where the Dyson door opens. The suitcase area and the trek area both
	/// take their dysonDoorOpens states, and the two orbs go into the door logic's left and right
	/// orb bots.
	/// </summary>
	private void TeleportWorldDysonDoorOpens()
	{
		StateLoader_Teleport_TrekWithOrbBots com = teleport_trekWithOrbBots_ref.gameObject.GetComponent<StateLoader_Teleport_TrekWithOrbBots>();
		SetPlayerPos(com.playerSpawnPosDysonDoor);
		transversiumOrb.UnlockAbility(true);
		cloakOrb.UnlockAbility(true);
		OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true, true, true, false);
		
		StateLoader_TransversiumPreBossArea warpPoint0 = transversium_06_PreBossArea_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumPreBossArea>();
		warpPoint0.warpPoint.ActivateWarpPoint(true);
		
		StateLoader_CloakWorld_TeleportOrbAncestorRoom warpPoint1 = cloakWorld_TeleportOrbAncestorRoom_ref.gameObject.GetComponentNoAlloc<StateLoader_CloakWorld_TeleportOrbAncestorRoom>();
		warpPoint1.warpPoint.ActivateWarpPoint(true);

		// The suitcase loader is needed twice: to activate its top warp point and, later, to set
		// its dysonDoorOpens state.
		StateLoader_Teleport_SuitcaseWarpPuzzles com2 = teleport_suitcaseWarpPuzzles_ref.gameObject.GetComponent<StateLoader_Teleport_SuitcaseWarpPuzzles>();
		com2.warpPointTop.ActivateWarpPoint(true);
		
		StateLoader_TransversiumCranePull craneLoader = transversium_05_CranePull_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumCranePull>();
		craneLoader.LoadSceneState(StateLoader_TransversiumCranePull.MyState.dronesTookOff);

		StateLoader_TransversiumBossArena bossLoader = transversium_07_BossArena_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumBossArena>();
		bossLoader.LoadSceneState(StateLoader_TransversiumBossArena.MyState.bossDefeated);

		StateLoader_TransversiumKeyHive keyHiveLoader = transversium_08_KeyHive_ref.gameObject.GetComponentNoAlloc<StateLoader_TransversiumKeyHive>();
		keyHiveLoader.LoadSceneState(StateLoader_TransversiumKeyHive.MyState.liftMovedBack);
		
		
		warpPoint1.LoadSceneState(StateLoader_CloakWorld_TeleportOrbAncestorRoom.MyState.finished);

		StateLoader_TeleportAbility_HUB HUBLoader = bullet_teleportAbility_HUB_ref.gameObject.GetComponentNoAlloc<StateLoader_TeleportAbility_HUB>();
		HUBLoader.LoadSceneState(StateLoader_TeleportAbility_HUB.MyState.pedestalOpened);

		StateLoader_Teleport_TransporterStartArea transportArea = teleport_transporterStartArea_ref.gameObject.GetComponent<StateLoader_Teleport_TransporterStartArea>();
		transportArea.LoadSceneState(StateLoader_Teleport_TransporterStartArea.MyState.finished);

		// Each loader takes dysonDoorOpens from its own enum, with the suitcase area first and the
		// trek area after it.
		com2.LoadSceneState(StateLoader_Teleport_SuitcaseWarpPuzzles.MyState.dysonDoorOpens);
		
		com.LoadSceneState(StateLoader_Teleport_TrekWithOrbBots.MyState.dysonDoorOpens);

		// The container named Minor is the left bot and receives the transversium orb. The Major
		// one on the right receives the cloak orb.
		OrbContainer orbBotOrbContainerMinor = com.doorLogic.orbBotLeft.orbContainer;
		SetOrbInOrbContainer(transversiumOrb, orbBotOrbContainerMinor);
		
		OrbContainer orbBotOrbContainerMajor = com.doorLogic.orbBotRight.orbContainer;
		SetOrbInOrbContainer(cloakOrb, orbBotOrbContainerMajor);
		

		OrbContainer pedestalOrbContainer = HUBLoader.pedestalAnimationLogic.warpPedestal.GetOrbContainer();
		SetOrbInOrbContainer(teleportOrb, pedestalOrbContainer);
		
		// The trek loader's Dyson door blend box matches the spawn transform used at the top of
		// this method.
		com.cameraBlendBoxDysonDoor.PlayerEnteredArea();
	}
	
	/// <summary>
	/// Builds a new list of scene names on every call, so a caller that changes the list affects no
	/// other caller. Being static, it reads no instance state.
	/// </summary>
	public static List<string> GetScenesTeleportBossEditor()
	{
		return new List<string>
		{
			"06-PreBossArea",
			"07-TransversiumBossArea",
			"11-AncestorRoom",
			"06-TrekWithOrbBots",
			"05-CranePull",
			"07-TransversiumBossArea",
			"08-KeyHive",
			"01-TeleportAbility-HUB",
			"07-TeleportBoss",
		};
	}
}
