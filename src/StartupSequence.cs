using System.Collections;
using UnityEngine;
using Welbelor.Save;
using Welbelor.AssetManagement;
using Welbelor.Achievements;
using Welbelor.UI;
using Welbelor.Platform;
using Utility;

/// <summary>
/// Startup order: platform init, then loading shaders and UI, then save data and achievements, then
/// the game reload.
/// </summary>
public class StartupSequence : MonoBehaviour {
	private const string ShaderVariantsId = "common_shadervariants";

	private AddressablesAssetLoader<ShaderVariantCollection> _loader;
	
	public SaveSystem saveSystem;
	public bool showSplashScreen = true;
	public bool prewarmShaders;

	[Tooltip("Reference collections here to avoid shader stripping")]
	public ShaderVariantCollection[] noStripCollections;

	public UIStartup uiStartup;

	void Start() {
		PlatformManager.Init(HandlePlatformInitialized);
	} // Start()

	void HandlePlatformInitialized() {
		StartCoroutine(LoadRoutine());
	} // HandlePlatformInitialized()

	IEnumerator LoadRoutine() {
		// Start loading shaders
		if (prewarmShaders) {
			// Shader loading starts before save initialization so the two overlap.
			_loader = new AddressablesAssetLoader<ShaderVariantCollection>();
			_loader.LoadAsset(ShaderVariantsId);
			_loader.OnFailure += OnFailedLoadingShaders;
		}

		// Loading fonts (in particular).
		if (uiStartup != null) {
			uiStartup.LoadAssets();
		}

		LoadGameStateSystem.GameStates state;
		LoadGameStateSystem.GameStates maxState;
		// wait for save system to be ready before we try to load progress data.
		if (saveSystem.isSaveSystemActive) {
			// Save data must be fully loaded before any game state is read.
			yield return StartCoroutine(InitSaveSystemAndLoadGame());
			
			// Since launching a new level directly from platform activity
			// Can spoil actions within the game that would have been earned in the game flow, use the max game state we have seen instead.
			if (PlatformManager.Instance.BootedFromActivity) {
				state = saveSystem.GameProgressSave.savedData.maxGameState;
			} else {
				state = saveSystem.GameProgressSave.savedData.gameState;
			}
			// maxState always comes from the furthest state reached, whatever the boot source.
			maxState = saveSystem.GameProgressSave.savedData.maxGameState;
			PlatformManager.Instance.SetActivityProgressState(saveSystem.GameProgressSave.savedData.maxGameState);

			// Update achievements state
			SyncAchievementUnlockState(saveSystem);
		} else {
			// Without a save system, both state and maxState start at test.
			state = LoadGameStateSystem.GameStates.test;
			maxState = LoadGameStateSystem.GameStates.test;
		}

		// Wait until shaders are loaded.
		while (_loader != null && _loader.Status == AssetRequestStatus.Loading) {
			yield return null;
		}

		// Warm-up shaders (if they loaded successfully).
		if (_loader != null) {
			var collection = _loader.GetAsset();
			// A missing asset skips warm-up.
			collection?.WarmUp();
		}

		// Wait for UI to finish loading if necessary.
		if (uiStartup != null) {
			while (!uiStartup.IsDoneLoading) {
				yield return null;
			}
		}

		// No transition when the furthest state reached is still intro.
		bool reloadWithTransition = showSplashScreen && maxState != LoadGameStateSystem.GameStates.intro;
		bool reloadStartPaused = state == LoadGameStateSystem.GameStates.intro && maxState == LoadGameStateSystem.GameStates.starSeedPuzzleSolved;
		LoadUtils.ReloadGame(saveSystem, state, reloadWithTransition, reloadStartPaused);
	}

	void SyncAchievementUnlockState(SaveSystem saveSystem) {
		var progressSave = saveSystem.GameProgressSave;
		var progressState = progressSave.savedData.maxGameState;
		foreach (var mapping in AchievementsManager.ProgressAchievementMapping) {
			// The enum's numeric order is treated as progress order. Each achievement is sent once
			// maxState reaches its key.
			if (progressState >= mapping.Key) {
				PlatformManager.Instance.TriggerAchievementUnlock(mapping.Value);
			}
		}

		foreach (var secretMapping in AchievementsManager.SecretAchievementMapping) {
			if (progressSave.savedData.WasSecretFound(secretMapping.Key)) {
				PlatformManager.Instance.TriggerAchievementUnlock(secretMapping.Value);
			}
		}
	}

	void OnFailedLoadingShaders() {
	} // OnFailedLoadingShaders()

	IEnumerator InitSaveSystemAndLoadGame() {
		saveSystem.Initialize();
        
		// Initialization and loading each finish asynchronously, so IsReady is awaited after each
		// step.
		while(!saveSystem.IsReady)
			yield return null;

		saveSystem.LoadAllData();
        
		while (!saveSystem.IsReady)
			yield return null;
	} // InitSaveSystemAndLoadGame()
} // class StartupSequence
