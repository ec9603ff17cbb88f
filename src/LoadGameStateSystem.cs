/*
 * Restores the game world to a chosen progression state after a scene reload. Static fields keep
 * the requested state, the splash choice and the after-ending flag across the reload.
 * PrepareForReload or SetLoadStateAfterReload sets them before the reload, and Start copies the
 * queued state into debugGameState. LoadGameState then reads debugGameState and calls one state
 * method per GameStates value. Each state method places the player, puts the orbs on the player or
 * in containers, and calls the LoadSceneState of the state loaders for each area. Afterwards
 * LoadGameState aims the player, forces asset loading, starts culling and opens the in-game UI.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Welbelor;
using Welbelor.UI;
using UnityEngine.Serialization;
using Gameplay;

public partial class LoadGameStateSystem : MonoBehaviour
{
    /// <summary>
    /// Static, so the request survives the scene reload. SetLoadStateAfterReload sets it, and Start
    /// clears it once the state has been copied into debugGameState.
    /// </summary>
    private static bool queuedLoadStateAfterReload;
    /// <summary>
    /// The state to restore after the reload. Start reads it only while queuedLoadStateAfterReload
    /// is true.
    /// </summary>
    private static GameStates stateToLoad;

    /// <summary>
    /// Read in two places: in SetLoadStateAfterReload, to decide whether the splash scene is
    /// excluded, and in LoadGameState, to choose between the splash area and enabling the camera
    /// directly.
    /// </summary>
    private static bool showSplashScreenAfterReload;
    /// <summary>
    /// Static so it survives the reload. Other code reads it through IsFirstReloadAfterEnding.
    /// </summary>
    private static bool isFirstReloadAfterEnding;

    public bool bulletBossTrailerBool;
    public bool forceShowSplash;
    
    [Header("Universe refs")]
    [Header("-----------------------------------------")]
    
    public GuidReference transversiumUniverse_ref;
    public GuidReference bulletUniverse_ref;
    public GuidReference cloakUniverse_ref;
    public GuidReference teleportUniverse_ref;
    public GuidReference sunUniverse_ref;

    [Header("Orbs")]
    public Orb transversiumOrb;
    public Orb cloakOrb;
    public Orb bulletOrb;
    public Orb teleportOrb;
    
    [Header("Transversium State Loaders")]
    [Header("-----------------------------------------")]
    public GuidReference transversium_00_vista_ref;
    public GuidReference transversium_00_birthCanyon_ref;
    public GuidReference transversium_01_firstDoor_ref;
    public GuidReference transversium_02_twoLifts_ref;
    public GuidReference transversium_03_KeySwitchAndFirstWarppoint_ref;
    public GuidReference transversium_04_PullCart_ref;
    public GuidReference transversium_05_CranePull_ref;
    public GuidReference transversium_06_PreBossArea_ref;
    public GuidReference transversium_07_BossArena_ref;
    public GuidReference transversium_08_KeyHive_ref;
    public GuidReference transversium_09_OrbPoweredLift_ref;
    public GuidReference transversium_10_UniverseBridge_ref;

    [Header("Bullet State Loaders")]
    [Header("-----------------------------------------")]
    public GuidReference bullet_00_ancestorSplash_ref;
    public GuidReference bullet_01AncestorRoom_ref;
    public GuidReference bullet_02Trenches_ref;
    public GuidReference bullet_03PipePuzzle_ref;
    public GuidReference bullet_1stHUB_ref;
    public GuidReference bullet_05KeyHive_ref;
    public GuidReference bullet_2ndHUB_ref;
    public GuidReference bullet_06FirstTransversiumPuzzle_ref;
    public GuidReference bullet_cloakIntro_ref;
    public GuidReference bullet_cloakMover_ref;
    public GuidReference bullet_CloakAbility_04CloakShifter_ref;
    public GuidReference bullet_CloakAbility_05WarpPlatformsAndKeyHive_ref;
    public GuidReference bullet_threeOrbMegaPuzzle_ref;
    
    public GuidReference bullet_teleportAbility_HUB_ref;
    public GuidReference bullet_remoteControlledEggAndLift_ref;
    public GuidReference bullet_remoteControlledEggAndOrbGrabbers_ref;
    public GuidReference bullet_remoteControlledGrabFromEgg_ref;
    public GuidReference bullet_buildingWithLift_ref;
    
    public GuidReference bullet_preBulletBoss_ref;
    public GuidReference bullet_bulletBossSpace_ref;

    [Header("Cloak State Loaders")]
    [Header("-----------------------------------------")]
    public GuidReference cloak_firstLanding_ref;
    public GuidReference cloak_secondIsland_ref;
    public GuidReference cloak_keyKillerPuzzle_ref;
    public GuidReference cloak_movingLaser_ref;
    public GuidReference cloak_07warpPuzzle_ref;
    public GuidReference cloak_towardsBoss_ref;
    public GuidReference cloak_10keyKillerPairAndPipe_ref;
    public GuidReference cloakWorld_TeleportOrbAncestorRoom_ref;
    public GuidReference cloakWorld_areaTowardsToggleRoom_ref;
    public GuidReference cloakWorld_toggleRoom_ref;
    public GuidReference cloakWorld_14GreenInGreen_01EntryPortalArea_ref;
    public GuidReference cloakWorld_14GreenInGreen_02CliffTowers_ref;
    [FormerlySerializedAs("cloakWorld_14GreenInGreen_02BMainArea")] 
    public GuidReference cloakWorld_14GreenInGreen_02BMainArea_ref;
    public GuidReference cloakWorld_14GreenInGreen_03KeyHive_ref;
    
    [Header("Teleport State Loaders")]
    [Header("-----------------------------------------")]
    public GuidReference teleport_01_landingArea_ref;
    public GuidReference teleport_03_orbBotAndBridges_ref;
    public GuidReference teleport_04_orbBotAndCloak_ref;
    public GuidReference teleport_trekWithOrbBots_ref;
    public GuidReference teleport_transporterStartArea_ref;
    public GuidReference teleport_suitcaseWarpPuzzles_ref;
    public GuidReference teleport_07TeleportBoss_ref;
    public GuidReference teleport_08UniverseBridge2_ref;
    
    [Header("Sun State Loaders")]
    [Header("-----------------------------------------")]
    public GuidReference sun_bulletAncestorRoom_ref;
    public GuidReference sun_keyHive_ref;
    public GuidReference sun_03_bulletAbilityHUB_ref;
    public GuidReference sun_04_bulletMirrorsAndLift_ref;
    public GuidReference sun_04b_bulletCannonAndMirrors_ref;
    public GuidReference sun_05_preSunBoss1_ref;
    public GuidReference sun_05b_postSunBoss1_ref;
    public GuidReference sun_06_bulletCannonsHittingToggleRoom_ref;
    public GuidReference sun_07_preSunBoss2_ref;
    public GuidReference sun_07b_postSunBoss2_ref;
    public GuidReference sun_08_universeBridgePuzzle_ref;
    public GuidReference sun_08b_introBulletDelay_ref;
    public GuidReference sun_10_cannonVsMirrorPuzzle_ref;
    public GuidReference sun_11_MirrorsAndOrbJumpPad_ref;
    public GuidReference sun_12_preSunBoss3_ref;
    public GuidReference sun_12b_postSunBoss3_ref;
    public GuidReference sun_13_finalRoom_ref;

    /// <summary>
    /// The state LoadGameState restores. It keeps its serialized inspector value unless Start
    /// replaces it with a queued state, so it can pick a state by hand when no reload request is
    /// pending.
    /// </summary>
    public GameStates debugGameState;
    /// <summary>
    /// Look direction that state methods set through SetPlayerLookDirection. LoadGameState resets
    /// it to Vector3.forward before dispatch and turns it into a look-at point afterwards.
    /// </summary>
    Vector3 playerLookDirection;

    bool remoteActivateToggleAtStartUp;
    bool secondUpdate;
    


    private void Awake()
    {
        // Registers this component with SceneActivator during Awake, before Start and before any
        // use of the referenced scene objects.
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    private void Start()
    {
        // With no queued request, debugGameState keeps its inspector value. Clearing the flag
        // means a later Start without a new request does not reuse the old stateToLoad.
        if (queuedLoadStateAfterReload)
        {
            debugGameState = stateToLoad;
            queuedLoadStateAfterReload = false;
        }
    }

    static void SetSplashScreenAfterReload(bool show) {
        showSplashScreenAfterReload = show;
    }

    static void SetFirstReloadAfterEnding(bool isFirst) {
        isFirstReloadAfterEnding = isFirst;
    }
    
    public static bool IsFirstReloadAfterEnding() {
        return isFirstReloadAfterEnding;
    }
    
    /// <summary>
    /// The order matters here. The splash flag must be set before SetLoadStateAfterReload, because
    /// that method reads showSplashScreenAfterReload to decide whether to exclude the splash scene.
    /// The after-ending flag defaults to false, so every call that omits it resets the flag.
    /// </summary>
    public static void PrepareForReload(GameStates state, bool showSplash, bool isFirstReloadAfterEnding = false) {
        SetSplashScreenAfterReload(showSplash);
        SetFirstReloadAfterEnding(isFirstReloadAfterEnding);
        SetLoadStateAfterReload(state);
    }
    
    /// <summary>
    /// When called directly instead of through PrepareForReload, the splash choice from the
    /// previous request stays in force and still decides the splash exclusion below.
    /// </summary>
    public static void SetLoadStateAfterReload(GameStates state)
    {
        stateToLoad = state;
        queuedLoadStateAfterReload = true;

        // Set splash screen to exclusion list from data
        GameStatesDataContainer gameStatesDataContainer = GameStatesDataContainer.Get();
        // If no data container exists, no exclusion list is passed to SceneActivator, so the
        // splash scene is never added to one.
        if (gameStatesDataContainer != null)
        {
            // Fetch exclusion list from data for specific game state
            List<string> exclusionList = gameStatesDataContainer.GetSceneExclusionList(state);

            // If we shouldn't show the splash screen then exclude it from activation
            if (exclusionList != null && !showSplashScreenAfterReload && !string.IsNullOrEmpty(gameStatesDataContainer.SplashScreen))
            {
                // The splash scene name is added only when three things hold: a list came back for
                // this state, the splash is not wanted, and a splash scene name is set. For
                // example, showSplash false with a named splash scene adds that name; showSplash
                // true leaves the list unchanged.
                exclusionList.Add(gameStatesDataContainer.SplashScreen);
            }
            
            // Update the exclusion list
            SceneActivator.SetSceneExclusionList(exclusionList);
        }

        // Globals may not exist yet when a reload is requested. In that case the reload-start
        // notification is skipped.
        if (Globals.instance != null)
        {
            Globals.instance.HandleReloadStart(state);
        }
    }


    /// <summary>
    /// Returns debugGameState. Before Start runs, this is still the inspector value and not the
    /// queued state.
    /// </summary>
    public GameStates GetLoadedState()
    {
        return debugGameState;
    }
    


    /// <summary>
    /// Runs in a fixed order: common UI and camera setup, then the state-specific dispatch, then
    /// aiming the player, asset loading, culling initialization and finally the screens. The
    /// culling manager initializes only after the state methods have moved the player and objects.
    /// </summary>
    public void LoadGameState()
    {
        Globals.uiManager.HandlePostGameReload();
        
        // The opening vista stays active only for the intro state and is hidden for every other
        // state.
        if (debugGameState != GameStates.intro)
        {
            // Unity's bool conversion of a GameObject is false for null or destroyed objects, so a
            // missing reference skips this step without throwing.
            if (transversium_00_vista_ref.gameObject)
            {
                transversium_00_vista_ref.gameObject.SetActive(false);
            }
        }
        if (showSplashScreenAfterReload)
        {
            if (bullet_00_ancestorSplash_ref.gameObject)
            {
                // The splash area receives the target state so its display can depend on which
                // state is being restored.
                bullet_00_ancestorSplash_ref.gameObject.GetComponentNoAlloc<StateLoaderSplashScreenArea>().Show(debugGameState);
            }
        }
        else
        {
            // Without a splash screen the camera component is enabled directly here. With a
            // splash, this line is skipped.
            Globals.cameraScript.cameraComponent.enabled = true;
        }

        // Reset before dispatch, so a state method that never calls SetPlayerLookDirection (such
        // as TwoLifts) leaves the player facing world forward.
        playerLookDirection = Vector3.forward;
        
        // If a state method throws, its remaining steps are skipped, but the code after the catch
        // still runs. The player is still aimed, assets loaded and the in-game screen shown.
        try
        {
            // A GameStates value with no case here gets only the shared steps before and after the
            // switch. Some case names differ from their method names: bulletAbilityUnlocked calls
            // BulletBossUnlocked, threeOrbMegaPuzzleSolved calls ThreeOrbMegaPuzzle_Solved, and
            // greenInGreenKeyHiveSolved calls GreenInGreenKeyHiveCompleted.
            switch (debugGameState)
            {
                case GameStates.intro:
                    Intro();
                    break;
                case GameStates.introFinished:
                    IntroFinished();
                    break;
                case GameStates.firstDoor:
                    FirstDoor();
                    break;
                case GameStates.twoLifts:
                    TwoLifts();
                    break;
                case GameStates.twoLiftsFinished:
                    TwoLiftsFinished();
                    break;
                case GameStates.firstWarp:
                    FirstWarp();
                    break;
                case GameStates.trenches:
                    Trenches();
                    break;
                case GameStates.pipePuzzle:
                    PipePuzzle();
                    break;
                case GameStates.arrivingAtFirstHUB:
                    ArrivingAtFirsttHUB();
                    break;
                case GameStates.firstKeyHive:
                    FirstKeyHive();
                    break;
                case GameStates.firstKeyHiveFinished:
                    FirstKeyHiveFinished();
                    break;
                case GameStates.transversiumDysonDoorOpens:
                    TransversiumDysonDoorOpens();
                    break;
                case GameStates.pullCart:
                    PullCart();
                    break;
                case GameStates.transversiumBoss:
                    TransversiumBoss();
                    break;
                case GameStates.transversiumAbilityUnlock:
                    TransversiumAbilityUnlock();
                    break;
                case GameStates.transversiumPuzzle:
                    TransversiumPuzzle();
                    break;
                case GameStates.arrivingAtSecondHub:
                    ArrivingAtSecondHub();
                    break;
                case GameStates.enterCloakOrb:
                    EnterCloakOrb();
                    break;
                case GameStates.transversiumKeyHive:
                    TransversiumKeyHive();
                    break;
                case GameStates.secondIslandWithKey:
                    SecondIslandWithKey();
                    break;
                case GameStates.keyKillerPuzzle:
                    KeyKillerPuzzle();
                    break;
                case GameStates.cloakDysonDoorOpens:
                    CloakDysonDoorOpens();
                    break;
                case GameStates.warpPuzzleWithFence:
                    WarpPuzzleWithFence();
                    break;
                case GameStates.warpPuzzleWithFenceSolved:
                    WarpPuzzleWithFenceSolved();
                    break;
                case GameStates.cloakBoss:
                    CloakBoss();
                    break;
                case GameStates.cloakAbilityUnlocked:
                    CloakAbilityUnlocked();
                    break;
                case GameStates.cloakIntro:
                    CloakIntro();
                    break;
                case GameStates.cloakMover:
                    CloakMover();
                    break;
                case GameStates.cloakShifter:
                    CloakShifter();
                    break;
                case GameStates.bulletWorldWarpPlatforms:
                    BulletWorldWarpPlatforms();
                    break;
                case GameStates.secondBulletWorldKeyHive:
                    SecondBulletWorldKeyHive();
                    break;
                case GameStates.arriveTeleportHub:
                    ArriveTeleportHub();
                    break;
                case GameStates.cloakKeyKillerPairAndPipe:
                    CloakKeyKillerPairAndPipe();
                    break;
                case GameStates.plantIsland:
                    PlantIsland();
                    break;
                case GameStates.enterTeleportOrb:
                    EnterTeleportOrb();
                    break;
                case GameStates.teleportLandingAreaFinished:
                    TeleportLandingAreaFinished();
                    break;
                case GameStates.orbBotAndBridges:
                    OrbBotAndBridges();
                    break;
                case GameStates.orbBotAndCloak:
                    OrbBotAndCloak();
                    break;
                case GameStates.transporterAwakens:
                    TransporterAwakens();
                    break;
                case GameStates.teleportBoss:
                    TeleportBoss();
                    break;
                case GameStates.teleportAbilityUnlocked:
                    TeleportAbilityUnlocked();
                    break;
                case GameStates.remoteEggAndLift:
                    RemoteEggAndLift();
                    break;
                case GameStates.remoteEggAndJumpPad:
                    RemoteEggAndJumpPad();
                    break;
                case GameStates.remoteEggAndOrbGrabbers:
                    RemoteEggAndOrbGrabbers();
                    break;
                case GameStates.orbGrabberGrabFromEgg:
                    OrbGrabberGrabFromEgg();
                    break;
                case GameStates.buildingWithLift:
                    BuildingWithLift();
                    break;
                case GameStates.teleportSuitcaseWarpPuzzles:
                    TeleportSuitcaseWarpPuzzles();
                    break;
                case GameStates.teleportWorldKeyHive:
                    TeleportWorldKeyHive();
                    break;
                case GameStates.teleportWorldKeyHiveFinished:
                    TeleportWorldKeyHiveFinished();
                    break;
                case GameStates.teleportWorldDysonDoorOpens:
                    TeleportWorldDysonDoorOpens();
                    break;
                case GameStates.threeOrbMegaPuzzle:
                    ThreeOrbMegaPuzzle();
                    break;
                case GameStates.threeOrbMegaPuzzleSolved:
                    ThreeOrbMegaPuzzle_Solved();
                    break;
                case GameStates.sunIntroArea:
                    SunIntroArea();
                    break;
                case GameStates.sunKeyHive:
                    SunKeyHive();
                    break;
                case GameStates.bulletDysonDoorOpens:
                    BulletDysonDoorOpens();
                    break;
                case GameStates.bulletBoss:
                    BulletBoss();
                    break;
                case GameStates.bulletAbilityUnlocked:
                    BulletBossUnlocked();
                    break;
                case GameStates.firstBulletPuzzle:
                    FirstBulletPuzzle();
                    break;
                case GameStates.sunBossAltar:
                    SunBossAltar();
                    break;
                case GameStates.fourMirrors:
                    FourMirrors();
                    break;
                case GameStates.sunBossPart1:
                    SunBossPart1();
                    break;
                case GameStates.sunBossPart1Complete:
                    SunBossPart1Complete();
                    break;
                case GameStates.sunBossPart2:
                    SunBossPart2();
                    break;
                case GameStates.sunBossPart2Complete:
                    SunBossPart2Complete();
                    break;
                case GameStates.firstUniverseBridge:
                    FirstUniverseBridge();
                    break;
                case GameStates.universeBridgeAreaSolved:
                    UniverseBridgeAreaSolved();
                    break;
                case GameStates.introBulletDelay :
                    IntroBulletDelay();
                    break;
                case GameStates.cannonVsMirrorPuzzle:
                    CannonVsMirrorPuzzle();
                    break;
                case GameStates.cannonVsMirrorPuzzleSolved:
                    CannonVsMirrorPuzzleSolved();
                    break;
                case GameStates.sunBossPart3:
                    SunBossPart3();
                    break;
                case GameStates.sunBossPart3Complete:
                    SunBossPart3Complete();
                    break;
                case GameStates.teleportSplitterLiftDone:
                    TeleportSplitterLiftDone();
                    break;
                case GameStates.teleportUniverseBridgeOpen:
                    TeleportUniverseBridgeOpen();
                    break;
                case GameStates.greenInGreenStarted:
                    GreenInGreenStarted();
                    break;
                case GameStates.greenInGreenKeyHive:
                    GreenInGreenKeyHive();
                    break;
                case GameStates.greenInGreenKeyHiveSolved:
                    GreenInGreenKeyHiveCompleted();
                    break;
                case GameStates.greenInGreenCliffTowers:
                    GreenInGreenCliffTowers();
                    break;
                case GameStates.starSeedPuzzle:
                    StarSeedPuzzle();
                    break;
                case GameStates.starSeedPuzzleSolved:
                    StarSeedPuzzleSolved();
                    break;
            }
        }
        catch (Exception e) { /* ignore */ }

        // Look towards the the desired direction
        Vector3 thirdPersonPoint = Globals.player.transform.position + playerLookDirection;
        // The look-at point is one direction vector ahead of the player's current position. For
        // example, a player at (10, 0, 5) with direction (0, 0, 1) looks at (10, 0, 6). This runs
        // after the state method, so it uses the position set by SetPlayerPos.
        Globals.player.SetDesiredLookAt(thirdPersonPoint);
        
        // Game State Load Check Begins Here

        // First ensure all assets are loaded
        Globals.instance.dynamicLoadingSystem.EnsureAssetsLoaded();
        
        // Initlize Culling manager so all objects are loaded in correct
        Globals.cullingManager.Initialize();
        
        // Clear all UI assets
        Globals.uiManager.AssetPreloader.ClearLoadingScreenAssets();
        
        // Clears the UI history and opens the in-game screen in initializing mode. Any splash or
        // intro screen shown next is layered over it.
        Globals.uiManager.ShowScreenAndClearHistory(UIScreenType.InGameScreen, new InGameScreen.Data()
        {
            IsInitializing = true,
        }, null);
        
        // If splash screen is visible then trigger it here so it opens ontop of ingame screen
        if (showSplashScreenAfterReload)
        {
            // Clears the history again, so the in-game screen opened just above is not kept in the
            // history stack under the splash.
            Globals.uiManager.ShowScreenAndClearHistory(UIScreenType.Pause_Splash, null, null);
        }
        else if (debugGameState == GameStates.intro)
        {
            // If no splash screen but it's the intro start, then trigger action prompt that skips intro
            Globals.uiManager.ShowScreen(UIScreenType.Intro, null, null, true);
        }
        
    }
    
    /// <summary>
    /// The position is set first so that the following raycast searches for the starting world from
    /// the new spawn point.
    /// </summary>
    void SetPlayerPos(Transform pos)
    {
        Globals.player.transform.position = pos.position;
        Globals.player.RaycastToFindInitialWorld(true);
    }
    
    /// <summary>
    /// Only stores the direction. LoadGameState applies it after the state method returns, so state
    /// methods may call this before or after moving the player.
    /// </summary>
    void SetPlayerLookDirection(Vector3 forward)
    {
        playerLookDirection = forward;
    }

    /// <summary>
    /// Must run after SetPlayerPos, because the key spawns 4 units above the player's current
    /// position. For example, a player at y = 2 places the key at y = 6. Clearing keyHiveWithAmber
    /// before ExternalSetFollowState detaches the key from any hive it belonged to.
    /// </summary>
    void SetKeyFollowingPlayer(Key key)
    {
        key.transform.position = Globals.player.transform.position + Vector3.up * 4f;
        key.gameObject.SetActive(true);
        key.keyHiveWithAmber = null;
        key.ExternalSetFollowState();
    }

    /// <summary>
    /// Any container holding the orb releases it first, so the orb is not held by a container and
    /// the player at once. The player then picks it up as fully carried, and the orb follows the
    /// carry transform. The parent universe is set last. It is preloaded only when it is non-null
    /// and the player is at a pedestal.
    /// </summary>
    public void SetOrbOnPlayer(Orb orb, Universe orbParentUniverse)
    {
        if (orb.GetCurrentOrbContainer())
            orb.GetCurrentOrbContainer().ReleaseOrb();
        Globals.player.PickUpOrb(orb);
        Globals.player.SetOrbIsFullyCarried();
        orb.SetTransformToFollow(Globals.player.orbCarryTransform);
        orb.SetParentUniverse(orbParentUniverse);

        if (orbParentUniverse != null && Globals.player.GetAtPedestal() != null)
        {
            orbParentUniverse.PreloadIndirect(true);
        }
    }

    /// <summary>
    /// Releases the orb from its current container before attaching it to the new one. This also
    /// covers moving an orb between two containers during a load.
    /// </summary>
    private void SetOrbInOrbContainer(Orb orb, OrbContainer container)
    {
        if (orb.GetCurrentOrbContainer())
            orb.GetCurrentOrbContainer().ReleaseOrb();
        
        container.AttachOrb(orb);
        // The orb is placed at the attach point right away, then made to follow it and marked as
        // placed.
        orb.transform.position = container.orbAttachPos.position;
        orb.SetTransformToFollow(container.orbAttachPos);
        orb.SetOrbIsPlaced();
    }

    /// <summary>
    /// Puts each orb passed in, and not null, into the matching container in the sun world. The
    /// cloak orb parameter is required but may also be null.
    /// </summary>
    private void SetStolenBySunBoss(Orb cloakOrb, Orb transversiumOrb = null, Orb teleportOrb = null)
    {
        // Needs the sun universe object to carry a StateLoader_SunWorld component, which supplies
        // all three target containers.
        StateLoader_SunWorld sunWorldState = sunUniverse_ref.gameObject.GetComponentNoAlloc<StateLoader_SunWorld>();
        
        // Stolen Cloak orb
        if (cloakOrb != null)
        {
            SetOrbInOrbContainer(cloakOrb, sunWorldState.orbContainerCloak);
        }

        // Stolen Transversium orb
        if (transversiumOrb != null)
        {
            SetOrbInOrbContainer(transversiumOrb, sunWorldState.orbContainerTransversium);
        }

        // Stolen Teleport orb
        if (teleportOrb != null)
        {
            SetOrbInOrbContainer(teleportOrb, sunWorldState.orbContainerTeleport);
        }
    }
    
    /// <summary>
    /// Spawns the player at the birth canyon start point and sets the canyon loader to its intro
    /// state.
    /// </summary>
    void Intro()
    {
        // Transversium
        StateLoader_Transversium_00BirthCanyon transversium = transversium_00_birthCanyon_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_00BirthCanyon>();
        
        SetPlayerPos(transversium.startPos);
        
        // A yaw of 158 degrees turns world forward to about (0.37, 0, -0.93), so the player faces
        // mostly backward and slightly to the right.
        Vector3 firstPersonPoint = Quaternion.Euler(0, 158, 0) * Vector3.forward;
        SetPlayerLookDirection(firstPersonPoint);

        transversium.LoadSceneState(StateLoader_Transversium_00BirthCanyon.MyState.intro);
    }

    /// <summary>
    /// Uses the same spawn point and facing as Intro, but makes no LoadSceneState call on the birth
    /// canyon loader.
    /// </summary>
    void IntroFinished()
    {
        // Transversium
        StateLoader_Transversium_00BirthCanyon transversium = transversium_00_birthCanyon_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_00BirthCanyon>();
        
        SetPlayerPos(transversium.startPos);
        
        Vector3 firstPersonPoint = Quaternion.Euler(0, 158, 0) * Vector3.forward;
        SetPlayerLookDirection(firstPersonPoint);
    }

    /// <summary>
    /// The birth canyon is set to slopesCompleted before the first door loads. The camera blend box
    /// is then told the player is inside, because the spawn places the player there without walking
    /// in.
    /// </summary>
    void FirstDoor()
    {
        StateLoader_Transversium_01FirstDoor loader = transversium_01_firstDoor_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_01FirstDoor>();
        
        SetPlayerPos(loader.spawnPos);
        SetPlayerLookDirection(loader.spawnPos.forward);
        
        transversium_00_birthCanyon_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_00BirthCanyon>()
            .LoadSceneState(StateLoader_Transversium_00BirthCanyon.MyState.slopesCompleted);

        loader.LoadSceneState(StateLoader_Transversium_01FirstDoor.MyState.firstDoor);
        loader.cameraBlendBox.PlayerEnteredArea();
    }

    /// <summary>
    /// Loads the first door state and then beetleJumped on the same loader, in that order. No look
    /// direction is set, so the player faces world forward.
    /// </summary>
    void TwoLifts()
    {
        SetPlayerPos(transversium_02_twoLifts_ref.gameObject.GetComponent<StateLoader_Transversium_02TwoLiftsPuzzle>().twoLiftsSpawnPos);
        
        transversium_01_firstDoor_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_01FirstDoor>()
            .LoadSceneState(StateLoader_Transversium_01FirstDoor.MyState.firstDoor);
        
        transversium_01_firstDoor_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_01FirstDoor>()
            .LoadSceneState(StateLoader_Transversium_01FirstDoor.MyState.beetleJumped);
    }
    
    /// <summary>
    /// Spawns at the finished-puzzle point. The lift loader is set to finished, and the first door
    /// loader gets its firstDoor state.
    /// </summary>
    void TwoLiftsFinished()
    {
        SetPlayerPos(transversium_02_twoLifts_ref.gameObject.GetComponent<StateLoader_Transversium_02TwoLiftsPuzzle>().puzzleFinished_playerSpawnPos);
        
        // Lifting the platform
        transversium_02_twoLifts_ref.gameObject.GetComponent<StateLoader_Transversium_02TwoLiftsPuzzle>()
            .LoadSceneState(StateLoader_Transversium_02TwoLiftsPuzzle.MyState.finished);

        // opening the door
        transversium_01_firstDoor_ref.gameObject.GetComponentNoAlloc<StateLoader_Transversium_01FirstDoor>()
            .LoadSceneState(StateLoader_Transversium_01FirstDoor.MyState.firstDoor);
    }

    /// <summary>
    /// Spawns at the first warp point, facing along its transform, with the key barrier raised.
    /// </summary>
    void FirstWarp()
    {
        SetPlayerPos(transversium_03_KeySwitchAndFirstWarppoint_ref.gameObject.GetComponent<StateLoader_Transversium_03KeySwitchAndFirstWarppoint>().spawnPosFirstWarp);
        SetPlayerLookDirection(transversium_03_KeySwitchAndFirstWarppoint_ref.gameObject.GetComponent<StateLoader_Transversium_03KeySwitchAndFirstWarppoint>().spawnPosFirstWarp.forward);

        transversium_03_KeySwitchAndFirstWarppoint_ref.gameObject.GetComponent<StateLoader_Transversium_03KeySwitchAndFirstWarppoint>()
            .LoadSceneState(StateLoader_Transversium_03KeySwitchAndFirstWarppoint.MyState.keyBarrierUp);
    }

    /// <summary>
    /// Spawns at the trenches point and not at the default spawnPos that PipePuzzle uses. This
    /// restores the opened warp point, the open iris door and the completed ancestor room, with the
    /// orb carried.
    /// </summary>
    void Trenches()
    {
        Transform spawnPos = bullet_02Trenches_ref.gameObject.GetComponent<StateLoader_Bullet_02Trenches>().spawnPos_trenches;
        SetPlayerPos(spawnPos);
        SetPlayerLookDirection(spawnPos.forward);

        // enable warp point
        var tranversiumState = transversium_03_KeySwitchAndFirstWarppoint_ref.gameObject.GetComponent<StateLoader_Transversium_03KeySwitchAndFirstWarppoint>();
        // This warp point restore block (activation, carried-orb indicator, firstWarpPointOpened)
        // appears in Trenches, PipePuzzle, ArrivingAtFirsttHUB and FirstKeyHive. A change to it
        // has to be made in all four.
        tranversiumState.ch1FirstWarpPointLogic.warpPoint.ActivateWarpPoint(true);
        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true);
        tranversiumState.LoadSceneState(StateLoader_Transversium_03KeySwitchAndFirstWarppoint.MyState.firstWarpPointOpened);

        // Open irisdoor
        var bullet02 = bullet_02Trenches_ref.gameObject.GetComponentNoAlloc<StateLoader_Bullet_02Trenches>();
        bullet02.irisDoor.LoadComplete();

        // put orb in container
        var bullet01 = bullet_01AncestorRoom_ref.gameObject.GetComponent<StateLoader_Bullet_01AncestorRoom>();
        bullet01.ancestorRoomLogic.LoadCompleted();
        bullet01.ancestorRoomCamera.LoadCompleted();
        // The transversium orb is carried with the bullet universe as its parent universe, the
        // same as in ArrivingAtFirsttHUB.
        SetOrbOnPlayer(transversiumOrb, bulletUniverse_ref.gameObject.GetComponentNoAlloc<Universe>());
        
        // Enable the camerasystem
        bullet01.cameraAtTrenchesSpawnPoint.PlayerEnteredArea();
    }
    
    /// <summary>
    /// Restores the same progress as Trenches, but spawns at spawnPos. It places the orb in the
    /// container at the door instead of on the player and activates the pipe puzzle camera.
    /// </summary>
    void PipePuzzle()
    {
        Transform spawnPos = bullet_02Trenches_ref.gameObject.GetComponent<StateLoader_Bullet_02Trenches>().spawnPos;
        SetPlayerPos(spawnPos);
        SetPlayerLookDirection(spawnPos.forward);

        // enable warp point
        var tranversiumState = transversium_03_KeySwitchAndFirstWarppoint_ref.gameObject.GetComponent<StateLoader_Transversium_03KeySwitchAndFirstWarppoint>();
        tranversiumState.ch1FirstWarpPointLogic.warpPoint.ActivateWarpPoint(true);
        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true);
        tranversiumState.LoadSceneState(StateLoader_Transversium_03KeySwitchAndFirstWarppoint.MyState.firstWarpPointOpened);

        // Open irisdoor and put orb
        var bullet02 = bullet_02Trenches_ref.gameObject.GetComponentNoAlloc<StateLoader_Bullet_02Trenches>();
        bullet02.irisDoor.LoadComplete();

        // put orb in container
        var bullet01 = bullet_01AncestorRoom_ref.gameObject.GetComponent<StateLoader_Bullet_01AncestorRoom>();
        bullet01.ancestorRoomLogic.LoadCompleted();
        bullet01.ancestorRoomCamera.LoadCompleted();
        // Placed in the container at the door, so the player starts with empty hands.
        SetOrbInOrbContainer(transversiumOrb, bullet02.orbContainerAtDoor);
        
        bullet_03PipePuzzle_ref.gameObject.GetComponent<StateLoader_Bullet_03PipePuzzle>().cameraBlendBox.PlayerEnteredArea();
    }

    /// <summary>
    /// Restores the opened warp point and the carried orb, but skips the iris door and ancestor
    /// room steps that Trenches and PipePuzzle perform. No look direction is set.
    /// </summary>
    void ArrivingAtFirsttHUB()
    {
        SetPlayerPos(bullet_1stHUB_ref.gameObject.GetComponent<StateLoader_1stHUB>().playerSpawnPos_arriving);
        
        // enable warp point
        var tranversiumState = transversium_03_KeySwitchAndFirstWarppoint_ref.gameObject.GetComponent<StateLoader_Transversium_03KeySwitchAndFirstWarppoint>();
        tranversiumState.ch1FirstWarpPointLogic.warpPoint.ActivateWarpPoint(true);
        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true);
        tranversiumState.LoadSceneState(StateLoader_Transversium_03KeySwitchAndFirstWarppoint.MyState.firstWarpPointOpened);

        // Takon orb
        SetOrbOnPlayer(transversiumOrb, bulletUniverse_ref.gameObject.GetComponentNoAlloc<Universe>());
    }

    /// <summary>
    /// Spawns at the key hive with the barrier up and the warp point opened. The first hub is set
    /// to its keyArea state.
    /// </summary>
    void FirstKeyHive()
    {
        StateLoader_Bullet_05KeyHive bullet05State = bullet_05KeyHive_ref.gameObject.GetComponent<StateLoader_Bullet_05KeyHive>();
        SetPlayerPos(bullet05State.spawnPos);
        SetPlayerLookDirection(bullet05State.spawnPos.forward);

        // enable warp point
        var tranversiumState = transversium_03_KeySwitchAndFirstWarppoint_ref.gameObject.GetComponent<StateLoader_Transversium_03KeySwitchAndFirstWarppoint>();
        tranversiumState.ch1FirstWarpPointLogic.warpPoint.ActivateWarpPoint(true);
        OrbsWithinOrbsIndicatorSystem.instance.SetLoad_OrbsHasBeenCarriedStates(true);
        tranversiumState.LoadSceneState(StateLoader_Transversium_03KeySwitchAndFirstWarppoint.MyState.firstWarpPointOpened);

        // key hive is up
        bullet05State.LoadKeyHiveBarrierIsUp();
        
        // Lift is up
        var firstHubState = bullet_1stHUB_ref.gameObject.GetComponent<StateLoader_1stHUB>();
        // The hub state loads before the orb is attached to the rotating lift's container, which
        // then receives the transversium orb.
        firstHubState.LoadSceneState(StateLoader_1stHUB.MyState.keyArea);
        
        // put orb in container
        SetOrbInOrbContainer(transversiumOrb, firstHubState.rotatingLift.activateViaOrbContainer);
        // Tells the key hive camera blend box that the player is inside, because the spawn places
        // the player there without entering it.
        bullet05State.cameraBlendBox.PlayerEnteredArea();
    }
}
