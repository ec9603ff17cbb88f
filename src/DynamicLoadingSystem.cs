/*
 * Decides, once per frame, which zone-bound scenes to load, unload or force to finish, based on
 * where the player stands relative to each registered zone's bounding boxes. Zones, safe zones and
 * universes register themselves. Scene loaders are fetched from the scene activator and cached by
 * scene path, and GetLoadingStatus reduces each loader to Loaded, Unloaded, Pending or None.
 * EnsureAssetsLoaded must run first: it loads scenes around the player and around other universes'
 * warp points or carried orbs, and only its success lets Update act. Loads held in the activator's
 * wait list are released when the player stands inside any registered safe zone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Welbelor;
using Welbelor.Configuration;
using Welbelor.DynamicLoading;
using Welbelor.Platform;
using Welbelor.Save;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public class DynamicLoadingSystem : MonoBehaviour
{
	public List<SceneRequiredZone> Zones => _sceneZones;
	/// <summary>
	/// Disabled is set in Awake when settings switch the system off. NotInitialized, Initialized
	/// and InitError follow EnsureAssetsLoaded, and WritingReport lasts only while the debug
	/// load/unload routine runs.
	/// </summary>
	public DynamicLoadingSystemStatus Status { get; private set; }

	private List<SceneRequiredZone> _sceneZones = new List<SceneRequiredZone>();
	private List<Universe> _universes = new List<Universe>();
	private List<SafeLoadingZone> _safeLoadingZones = new List<SafeLoadingZone>();
	/// <summary>
	/// Loaders keyed by scene path. The cache is filled on registration or lazily by
	/// GetLoadingStatus, and several zones may share one path.
	/// </summary>
	private Dictionary<string, SceneLoader> _sceneLoaders = new Dictionary<string, SceneLoader>();
	private DebugViewDynamicLoading _debugView = null;
	/// <summary>
	/// Reused buffer for UnloadScenesAtCheckpoint, so each checkpoint does not allocate a new list.
	/// </summary>
	private List<string> _unloadList = new List<string>(6);
	/// <summary>
	/// Set only when EnsureAssetsLoaded completes without an exception; until then Update does
	/// nothing.
	/// </summary>
	private bool _initialized;
	private DynamicLoadingSettings _settings;

	private void Awake()
	{
		_settings = DynamicLoadingSettingsContainer.Load();
		// With the system off, disabling the component stops Update. The Disabled status also
		// makes EnsureAssetsLoaded and UnloadScenesAtCheckpoint return at once.
		if (!_settings.EnableDynamicLoadingSystem)
		{
			enabled = false;
			Status = DynamicLoadingSystemStatus.Disabled;
		}
		else
		{
			Status = DynamicLoadingSystemStatus.NotInitialized;
		}
	}

	private void Update()
	{
		// Don't run dynamic loading logic when we haven't woken up yet (SceneActivator blocks dynamic loading until awake is done to avoid OBSCENE overheads)
		if (!SceneActivator.IsWakeUpDone || !_initialized) return;
		
		// The debug view is initialized on the first frame that has zones, since zones register
		// from their own Start.
		if (_debugView != null && !_debugView.Initialized && _sceneZones.Count > 0)
		{
			_debugView.Initialize(_sceneZones);
		}

		Vector3 playerPosition = Globals.player.transform.position;
		Universe currentUniverse = Globals.warpManager.GetCurrentUniverse();
		bool isWarping = Globals.warpManager.IsWarpActive();
		SceneActivator sceneActivator = Globals.instance.sceneActivator;
		for (int i = 0; i < _sceneZones.Count; i++)
		{
			SceneRequiredZone sceneZone = _sceneZones[i];
			SceneLoadingStatus loadingStatus = GetLoadingStatus(sceneZone.ScenePath);
			_debugView?.UpdateStatus(i, loadingStatus);
			
			// A scene with no loader reads None and matches no branch, so it is left alone.
			if (loadingStatus == SceneLoadingStatus.Loaded)
			{
				// check for unloading
				if (!isWarping && currentUniverse == sceneZone.Universe && !sceneZone.IsCrossUniverse)
				{
					// Unloading is skipped during a warp, for zones of other universes and for
					// cross-universe zones. A zone with no unloading box is never unloaded here.
					if (sceneZone.HasUnloadingBoundingBox())
					{
						if (!sceneZone.IsInUnloadingBoundingBox(playerPosition))
						{
							sceneActivator.UnloadSceneDynamic(sceneZone.ScenePath, false, sceneZone.ShouldWaitForSafeZone);
						}
					}
				}
			}
			else if (loadingStatus == SceneLoadingStatus.Unloaded)
			{
				// check for loading
				if (sceneZone.HasLoadingBoundingBox() && sceneZone.IsInLoadingBoundingBox(playerPosition))
				{
					sceneActivator.LoadSceneDynamic(sceneZone.ScenePath, false, sceneZone.ShouldWaitForSafeZone);
				}
			}
			else if (loadingStatus == SceneLoadingStatus.Pending)
			{
				// check for force loading state
				if (sceneZone.HasForceLoadBoundingBox() && sceneZone.IsInForceLoadingBoundingBox(playerPosition))
				{
					// Pending means an operation is already queued for this loader. Entering the
					// force-load box makes the activator finish it now.
					sceneActivator.ForceFinishLoading(sceneZone.ScenePath);
				}
			}
		}

		// Always check this, so we will load it even if fancy external loadings (scripts, triggers whatever) are loading scenes && waiting for Safezones
		// After track multi-scenes can push list pretty high, just check if any item are in waiting state
		if (sceneActivator.HasLoadingInWaitList())
		{
			// Check if player is in a safe area when there has been pending load operation for long
			foreach (SafeLoadingZone safeLoadingZone in _safeLoadingZones)
			{
				// One safe zone containing the player is enough, and the break keeps the wait list
				// from being processed more than once per frame.
				if (safeLoadingZone.IsInSafeZone(playerPosition) == false) continue;
				sceneActivator.ProcessDynamicLoadingWaitList();
				break;
			}
		}
	}

	public void RegisterSceneZone(SceneRequiredZone sceneZone)
	{
		// Duplicate registrations are ignored. If the activator has no loader yet, nothing is
		// cached and GetLoadingStatus looks it up again later.
		if (_sceneZones.Contains(sceneZone)) return;
		_sceneZones.Add(sceneZone);
		SceneLoader sceneLoader = Globals.instance.sceneActivator.GetLoader(sceneZone.ScenePath);
		if(sceneLoader != null) _sceneLoaders[sceneZone.ScenePath] = sceneLoader;
	}

	public void UnregisterSceneZone(SceneRequiredZone sceneZone)
	{
		// The assertion expects the zone to have been registered. The cached loader is dropped by
		// path even if another zone shares that path; GetLoadingStatus then fetches it again.
		bool success = _sceneZones.Remove(sceneZone);
		Assert.IsTrue(success);
		_sceneLoaders.Remove(sceneZone.ScenePath);
	}

	public void RegisterSafeZone(SafeLoadingZone safeZone)
	{
		if(_safeLoadingZones.Contains(safeZone)) return;
		_safeLoadingZones.Add(safeZone);
	}

	public void UnregisterSafeZone(SafeLoadingZone safeZone)
	{
		bool success = _safeLoadingZones.Remove(safeZone);
		Assert.IsTrue(success);
	}

	public void RegisterUniverse(Universe universe)
	{
		// Universes of type None and a HUB universe of type Sun are never tracked, so GetUniverse
		// cannot return them. Unlike zone registration, no duplicate check is made here.
		if ((universe.type == OrbAbility.OrbAbilityTypes.None) ||
			(universe.isHUBUniverse && universe.type == OrbAbility.OrbAbilityTypes.Sun))
		{
			// Skip default universe: HUB world that has Never have ability orb
			// If we need ability orb to show in HUB world, see this first!
			return;
		}

		_universes.Add(universe);
	}

	public void UnregisterUniverse(Universe universe)
	{
		// Removing a universe that is not tracked does nothing and raises no assertion.
		_universes.Remove(universe);
	}

	/// <summary>
	/// Returns the first tracked universe of the given type, or null.
	/// </summary>
	private Universe GetUniverse(OrbAbility.OrbAbilityTypes type)
	{
		foreach (var universe in _universes)
		{
			if (universe.type == type) return universe;
		}

		return null;
	}

	public void MakeUniverseAvailable(OrbAbility.OrbAbilityTypes type)
	{
		// Acts only with progressive world loading on, and never for the current universe, whose
		// scenes Update already drives from the player position.
		if (_settings == null || _settings.EnableProgressiveWorldLoading == false) return;
		if (Globals.warpManager.GetCurrentUniverse().type == type) return;

		var universe = GetUniverse(type);
		if (universe == null) return;
		var warpPoint = universe.GetCurrentWarpPoint();
		if (warpPoint == null) return;

		// If orb is carried, even though it isn't at warppoint, 
		// we should clear scenes around orb so new ability scenes can be replaced into memory
		Vector3? orbPosition = null;
		var orb = universe.GetOrb();
		if (OrbsWithinOrbsIndicatorSystem.instance.HasBeenCarried(orb))
		{
			orbPosition = orb.transform.position;
		}

		var position = warpPoint.transform.position;
		// Every unloaded zone is tested by position alone, whatever its universe. A zone loads if
		// its loading box contains the warp point or, failing that, the carried orb's position.
		foreach (var sceneZone in _sceneZones)
		{
			if (GetLoadingStatus(sceneZone.ScenePath) != SceneLoadingStatus.Unloaded)
				continue;

			bool nearWarppoint = sceneZone.HasLoadingBoundingBox() && sceneZone.IsInLoadingBoundingBox(position);
			bool nearOrb = !nearWarppoint && orbPosition.HasValue &&
				sceneZone.HasLoadingBoundingBox() && sceneZone.IsInLoadingBoundingBox(orbPosition.Value);

			if (nearWarppoint || nearOrb)
			{
				Globals.instance.sceneActivator.LoadSceneDynamic(sceneZone.ScenePath);
			}
		}
	}

	public void MakeUniverseUnavailable(OrbAbility.OrbAbilityTypes type)
	{
		// Same guards as MakeUniverseAvailable. Then every loaded zone belonging to that universe
		// type is unloaded, passing on its wait-for-safe-zone flag.
		if (_settings == null || _settings.EnableProgressiveWorldLoading == false) return;
		if (Globals.warpManager.GetCurrentUniverse().type == type) return;
		foreach (var sceneZone in _sceneZones)
		{
			if (sceneZone.Universe.type != type)
				continue;

			if (GetLoadingStatus(sceneZone.ScenePath) == SceneLoadingStatus.Loaded)
			{
				Globals.instance.sceneActivator.UnloadSceneDynamic(sceneZone.ScenePath, false, sceneZone.ShouldWaitForSafeZone);
			}
		}
	}

	public void EnsureAssetsLoaded()
	{
		if (Status == DynamicLoadingSystemStatus.Disabled)
		{
			return;
		}

		try
		{
			var gameStatesData = GameStatesDataContainer.Get();
			Vector3 playerPosition = Globals.player.transform.position;
			Universe currentUniverse = Globals.warpManager.GetCurrentUniverse();
			var overlappingScenes = new List<SceneRequiredZone>(_sceneZones);
			// availableWorlds is null when there is no game states data; every tracked universe is
			// then considered, even with progressive loading on.
			List<OrbAbility.OrbAbilityTypes> availableWorlds = gameStatesData?.GetAvailableWorlds(SaveSystem.Instance.GameProgressSave.savedData.gameState);
			bool progressiveLoading = _settings != null && _settings.EnableProgressiveWorldLoading;
			foreach (Universe universe in _universes)
			{
				if (availableWorlds != null && availableWorlds.Contains(universe.type) == false && progressiveLoading)
				{
					// Don't load worlds that don't available yet
					continue;
				}

				// The current universe is centred on the player, so it is kept even without a warp
				// point. Any other universe needs a warp point, or it is skipped.
				bool currentUniverseCheck = (universe == currentUniverse);
				var warpPoint = universe.GetCurrentWarpPoint();
				if (!currentUniverseCheck && warpPoint == null)
				{
					continue;
				}

				Vector3? orbPosition = null;
				var orb = universe.GetOrb();
				if (OrbsWithinOrbsIndicatorSystem.instance.HasBeenCarried(orb))
				{
					orbPosition = orb.transform.position;
				}
				
				// Example: for the current universe, zones around the player load. For another
				// universe, zones around its warp point load, plus those around its orb if the orb
				// has been carried.
				Vector3 warpPointPosition =
					currentUniverseCheck ? playerPosition : warpPoint.transform.position;

				foreach (var sceneZone in _sceneZones)
				{
					if (GetLoadingStatus(sceneZone.ScenePath) != SceneLoadingStatus.Unloaded)
						continue;

					bool nearWarppoint = sceneZone.HasLoadingBoundingBox() &&
						sceneZone.IsInLoadingBoundingBox(warpPointPosition);
					bool nearOrb = !nearWarppoint && orbPosition.HasValue &&
						sceneZone.HasLoadingBoundingBox() &&
						sceneZone.IsInLoadingBoundingBox(orbPosition.Value);

					if (nearWarppoint || nearOrb)
					{
						overlappingScenes.RemoveAll(x => x.ScenePath == sceneZone.ScenePath);
						Globals.instance.sceneActivator.LoadSceneDynamic(sceneZone.ScenePath, true);
						// Only loads found from the player or warp point are logged; orb-only
						// loads are not.
						if(!nearOrb)Debug.Log($"Loaded {sceneZone.ScenePath} at bootup");
					}
				}
			}

			// Reached only without an exception. On any exception Status becomes InitError and
			// _initialized stays false, so Update never runs its loading logic.
			_initialized = true;
			Status = DynamicLoadingSystemStatus.Initialized;
		}
		catch (Exception)
		{
			Status = DynamicLoadingSystemStatus.InitError;
		}
	}

	public void UnloadScenesAtCheckpoint(LoadGameStateSystem.GameStates checkpoint)
	{
		if (Status == DynamicLoadingSystemStatus.Disabled)
		{
			return;
		}

		var gameStatesData = GameStatesDataContainer.Get();
		var sceneActivator = Globals.instance.sceneActivator;
		// The buffer is cleared before the game states data fills it with the scenes to drop at
		// this checkpoint.
		_unloadList.Clear();
		gameStatesData.GetScenesToUnloadAtState(_unloadList, checkpoint);
		sceneActivator.UnloadScenesDynamic(_unloadList, false, true);

		// Notify platform about checkpoint, if it can perform optional unloads
		if (PlatformManager.Initialized)
		{
			// The platform is notified only once its manager is initialized.
			PlatformManager.Instance.TryTriggerAssetUnload(MemoryFreeType.Checkpoint);
		}
	}

	public void DebugLoadAndUnloadAllScenes()
	{
	}

	/// <summary>
	/// Loads zones one at a time, waiting until the zone's loader has no pending operation and then
	/// one more frame. The indexer needs a cached loader for every zone path, or it throws.
	/// </summary>
	public IEnumerator DebugLoadAllScenesRoutine()
	{
		Globals.instance.settingsManager.SetTargetFPS(GameConfig.FrameRate.Default);
		var sceneActivator = Globals.instance.sceneActivator;
		for (int i = 0; i < _sceneZones.Count; i++)
		{
			var sceneZone = _sceneZones[i];
			var loader = _sceneLoaders[sceneZone.ScenePath];
			sceneActivator.LoadSceneDynamic(sceneZone.ScenePath);
			while (sceneActivator.HasPendingOperation(loader))
			{
				yield return null;
			}

			var status = GetLoadingStatus(sceneZone.ScenePath);
			_debugView?.UpdateStatus(i, status);
			yield return null;
		}
	}

	/// <summary>
	/// Mirror of the load routine: each zone is unloaded in turn and awaited the same way.
	/// </summary>
	public IEnumerator DebugUnloadAllScenesRoutine()
	{
		var sceneActivator = Globals.instance.sceneActivator;
		for (int i = 0; i < _sceneZones.Count; i++)
		{
			var sceneZone = _sceneZones[i];
			var loader = _sceneLoaders[sceneZone.ScenePath];
			sceneActivator.UnloadSceneDynamic(sceneZone.ScenePath);
			while (sceneActivator.HasPendingOperation(loader))
			{
				yield return null;
			}

			var status = GetLoadingStatus(sceneZone.ScenePath);
			_debugView?.UpdateStatus(i, status);
			yield return null;
		}
	}

	/// <summary>
	/// Disabling the component and freezing the player keep Update and movement out of the way.
	/// Each zone that is not cross-universe is then loaded and unloaded on its own, between
	/// clearing and writing the dynamic loading report. Scenes that were loaded beforehand are
	/// unloaded first and reloaded at the end, and the previous status is restored.
	/// </summary>
	private IEnumerator DebugLoadUnloadAllScenesRoutine()
	{
		Globals.player.FreezePhysics();
		enabled = false;
		var prevStatus = Status;
		Status = DynamicLoadingSystemStatus.WritingReport;
		var previouslyLoaded = new List<SceneRequiredZone>();
		var sceneActivator = Globals.instance.sceneActivator;
		var uniqueSceneZones = new List<SceneRequiredZone>(_sceneZones);

		uniqueSceneZones.RemoveAll(x => x.IsCrossUniverse);

		for (int i = 0; i < uniqueSceneZones.Count; i++)
		{
			var sceneZone = uniqueSceneZones[i];
			var status = GetLoadingStatus(sceneZone.ScenePath);
			_debugView?.UpdateStatus(i, status);
			if (status == SceneLoadingStatus.Loaded)
			{
				previouslyLoaded.Add(sceneZone);
				sceneActivator.UnloadSceneDynamic(sceneZone.ScenePath, true);
				_debugView?.UpdateStatus(i, status);
			}
		}

		DynamicSceneLoadingSetup.ClearDynamicLoadingReport();

		for (int i = 0; i < uniqueSceneZones.Count; i++)
		{
			var sceneZone = uniqueSceneZones[i];
			var loader = _sceneLoaders[sceneZone.ScenePath];
			sceneActivator.LoadSceneDynamic(sceneZone.ScenePath);
			while (sceneActivator.HasPendingOperation(loader))
			{
				yield return null;
			}

			var status = GetLoadingStatus(sceneZone.ScenePath);
			_debugView?.UpdateStatus(i, status);
			yield return null;
			sceneActivator.UnloadSceneDynamic(sceneZone.ScenePath);
			while (sceneActivator.HasPendingOperation(loader))
			{
				yield return null;
			}

			status = GetLoadingStatus(sceneZone.ScenePath);
			_debugView?.UpdateStatus(i, status);
		}

		DynamicSceneLoadingSetup.WriteDynamicLoadingReport();
		foreach (var sceneZone in previouslyLoaded)
		{
			sceneActivator.LoadSceneDynamic(sceneZone.ScenePath, true);
		}
		enabled = true;
		Globals.player.UnFreezePhysics();
		Status = prevStatus;
	}

	public void AssignDebugView(DebugViewDynamicLoading debugViewDynamicLoading)
	{
		_debugView = debugViewDynamicLoading;
	}

	/// <summary>
	/// Looks the loader up lazily and caches it; with no loader the result is None. A pending
	/// operation outranks everything else, so a scene that is mid-load or mid-unload reads Pending.
	/// Any other scene that is not fully loaded counts as Unloaded.
	/// </summary>
	private SceneLoadingStatus GetLoadingStatus(string scenePath)
	{
		if (!_sceneLoaders.TryGetValue(scenePath, out var sceneLoader))
		{
			sceneLoader = Globals.instance.sceneActivator.GetLoader(scenePath);
			if (sceneLoader != null)
			{
				_sceneLoaders.Add(scenePath, sceneLoader);
			}
			else return SceneLoadingStatus.None;
		}

		if (Globals.instance.sceneActivator.HasPendingOperation(sceneLoader))
		{
			return SceneLoadingStatus.Pending;
		}

		if (!sceneLoader.IsFullyLoaded)
		{
			return SceneLoadingStatus.Unloaded;
		}

		return SceneLoadingStatus.Loaded;
	}
}
