using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Welbelor;
using Welbelor.DynamicLoading;

namespace Game.Tests
{
	/// <summary>
	/// Scene building and input driving for the presentation and systems tests.
	/// </summary>
	public static class SystemsHelpers
	{
		/// <summary>A button pressed for one frame and released in the next.</summary>
		public static void Press(string button)
		{
			Input.SetButton(button, true);
			EngineLoop.Run(1);
			Input.SetButton(button, false);
			EngineLoop.Run(1);
		}

		/// <summary>A key pressed for one frame and released in the next.</summary>
		public static void Press(KeyCode key)
		{
			Input.SetKey(key, true);
			EngineLoop.Run(1);
			Input.SetKey(key, false);
			EngineLoop.Run(1);
		}

		/// <summary>A trigger volume carrying T: a unit box collider scaled to `size` (the blend boxes read their local space).</summary>
		public static T TriggerBox<T>(string name, Transform parent, Vector3 at, Vector3 size) where T : Component
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent, false);
			go.transform.position = at;
			go.transform.localScale = size;
			go.AddComponent<BoxCollider>().isTrigger = true;
			return go.GetComponent<T>() ?? go.AddComponent<T>();
		}

		/// <summary>Moves the player (body and transform) as a walk or a teleport would leave it.</summary>
		public static void MovePlayer(World w, Vector3 to, int frames = 3)
		{
			w.Body.position = to;
			w.Player.transform.position = to;
			EngineLoop.Run(frames);
		}

		/// <summary>The audio hub as the main scene holds it (the start's).</summary>
		public static AudioGlobals AddAudio() => Scenes.BuildAudio();

		/// <summary>An audio source for an FMOD event, at `at` under `parent`.</summary>
		public static AudioSourceController Source(string eventPath, Transform parent, Vector3 at)
		{
			var asc = WorldHelpers.Child<AudioSourceController>(eventPath.Substring(eventPath.LastIndexOf('/') + 1), parent);
			asc.transform.position = at;
			asc.audioEvt = new FMODUnity.EventReference { Path = eventPath };
			return asc;
		}

		public static FMOD.Studio.PLAYBACK_STATE Playback(AudioSourceController asc, int slot = 0)
		{
			asc.GetEventInstance(slot).getPlaybackState(out FMOD.Studio.PLAYBACK_STATE state);
			return state;
		}

		/// <summary>The frame time conductor the culling asks for its per-frame budget (a Globals field).</summary>
		public static void AddFrameTimeConductor(World w)
		{
			w.Globals.frameTimeConductor = w.Globals.gameObject.AddComponent<FrameTimeConductor>();
		}

		/// <summary>
		/// A universe region: a CullingObject of `size` (x by z) at `at` with a CullingToggle switching
		/// its "Rocks" child, under `parent` (which must lie in a universe).
		/// </summary>
		public static CullingObject CulledRocks(string name, Transform parent, Vector3 at, float size, bool negligibleCost = true)
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent, false);
			go.transform.position = at;
			var cull = go.AddComponent<CullingObject>();
			cull.size = new Vector2(size, size);
			cull.negligibleCullingCost = negligibleCost;
			var toggle = go.AddComponent<CullingToggle>();
			toggle.target = WorldHelpers.Node("Rocks", go.transform, Vector3.zero).gameObject;
			return cull;
		}

		/// <summary>
		/// A streamed scene (registered under its path, returned) belonging to the hub universe: a
		/// DynamicSceneLoadingSetup with one part ("`name`Rocks") and, unless `zone` is false, its own
		/// SceneRequiredZone at `zoneAt` loading within `size` (x and z) and force-finishing within `force`.
		/// </summary>
		public static string StreamedScene(string name, Vector3 zoneAt, Vector3 size, bool waitForSafeZone = false, Vector3? force = null, bool zone = true)
		{
			string path = "Assets/Scenes/" + name + ".unity";
			SceneManager.RegisterSceneBuilder(path, s =>
			{
				var root = new GameObject(name + "Root");
				root.AddComponent<UniverseReference>().universeRef = new GuidReference(WorldHelpers.HubGuid);
				if (zone)
				{
					Zone(name + "Zone", root.transform, zoneAt, size, null, waitForSafeZone, force);
				}
				var setup = WorldHelpers.Child<DynamicSceneLoadingSetup>(name + "Setup", root.transform);
				var part = EngineLoop.NewPrefab(name + "Rocks");
				WorldHelpers.Set(setup, "_parts", new[] { new DynamicSceneLoadingSetup.ScenePart { prefab = part, parent = setup.transform } });
			});
			return path;
		}

		/// <summary>A scene-required zone; with a target scene it is a cross-universe zone driving that scene.</summary>
		public static SceneRequiredZone Zone(string name, Transform parent, Vector3 at, Vector3 size, string targetScene = null, bool waitForSafeZone = false, Vector3? force = null)
		{
			var zone = WorldHelpers.Child<SceneRequiredZone>(name, parent);
			zone.transform.position = at;
			zone.Bounds = new[] { new Bounds(Vector3.zero, size) };
			WorldHelpers.Set(zone, "_waitForSafeZone", waitForSafeZone);
			if (targetScene != null) WorldHelpers.Set(zone, "_targetScene", targetScene);
			if (force.HasValue) WorldHelpers.Set(zone, "_forceLoadBounds", new[] { new Bounds(Vector3.zero, force.Value) });
			return zone;
		}

		/// <summary>The main scene's loader for a streamed scene.</summary>
		public static SceneLoader Loader(string scenePath)
		{
			var loader = new GameObject("SceneLoader " + SceneLoader.GetSceneName(scenePath)).AddComponent<SceneLoader>();
			loader.scenePath = scenePath;
			return loader;
		}

		/// <summary>How many parts of the streamed scene are instantiated now.</summary>
		public static int Parts(string name)
		{
			var setup = GameObject.Find(name + "Setup");
			return setup == null ? -1 : setup.transform.childCount;
		}

		/// <summary>The memory-release scene as the game holds it: its controller and state label.</summary>
		public static EmptySceneController RegisterEmptyScene(float doubleClickTime, float readyDelay)
		{
			EmptySceneController made = null;
			SceneManager.RegisterSceneBuilder(SceneLoaderUtils.EmptySceneName, s =>
			{
				var canvas = new GameObject("Canvas");
				var label = new GameObject("StateLabel").AddComponent<TextMeshProUGUI>();
				label.transform.SetParent(canvas.transform, false);
				made = new GameObject("EmptySceneController").AddComponent<EmptySceneController>();
				made._stateLabel = label;
				made._doubleClickTime = doubleClickTime;
				made._readyDelay = readyDelay;
			});
			return made;
		}
	}
}
