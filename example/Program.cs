// The start: plays Unity's part. Sets PERSISTENT_DATA_PATH if unset, registers the scenes' builders (Scenes.cs),
// loads the boot scene and runs the frame loop until Application.Quit or the number of frames given on the command
// line, printing what happens: scene loads, screens shown, saves written, achievements sent.
// Usage: Example [frames [key ...]]; the keys (UnityEngine.KeyCode names) stand for the player's keyboard: once the
// first screen is up they are pressed one per second, in order (e.g. `Example 2500 Space` starts the intro).
// `Key*N` holds a key for N frames. A gamepad: `Pad.Plug` and `Pad.Unplug` attach and detach it, `Pad.<control>`
// (an InControl.InputControlType name, e.g. `Pad.Start`) presses one of its controls.
using System;
using System.Collections.Generic;
using System.IO;
using InControl;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Welbelor.Save;
using Welbelor.UI;

public static class Program
{
	public static int Main(string[] args)
	{
		// Without a count: until the first screen (intro or title menu) has been up for a second. The save and
		// platform work runs on worker threads, so how many frames the boot takes varies.
		int frames = args.Length > 0 && int.TryParse(args[0], out int n) ? n : 20000;
		bool untilFirstScreen = args.Length == 0;
		int firstScreenFrame = -1;
		var keys = new Queue<Press>();
		for (int k = 1; k < args.Length; k++) keys.Enqueue(new Press(args[k]));
		if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH")))
			Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "game-example-data"));
		Console.WriteLine("persistent data: " + Application.persistentDataPath);

		var watch = new Watch();
		SceneManager.sceneLoaded += (scene, mode) => Print("scene loaded: " + scene.name + " (" + mode + ")");
		SceneManager.sceneUnloaded += scene => Print("scene unloaded: " + scene.name);
		Callback<UserAchievementStored_t>.Create(a => Print("achievement sent to Steam: " + a.m_rgchAchievementName));
		Scenes.Boot();
		for (int i = 0; i < frames && !EngineLoop.QuitRequested; i++)
		{
			EngineLoop.RunFrame();
			watch.Check();
			if (firstScreenFrame < 0 && Scenes.TopScreen != null
				&& (Scenes.TopScreen.Type == UIScreenType.Intro || Scenes.TopScreen.Type == UIScreenType.Pause_Splash))
				firstScreenFrame = i;
			if (untilFirstScreen && firstScreenFrame >= 0 && i - firstScreenFrame >= 60) break;
			if (firstScreenFrame >= 0 && keys.Count > 0 && (i - firstScreenFrame) % 60 == 59)
			{
				Press press = keys.Dequeue();
				Print("key pressed: " + press.Name);
				press.Run();
				if (Globals.player != null)
					Print("key released: " + press.Name + " (player at " + Globals.player.transform.position + ", time scale " + Time.timeScale + ")");
			}
		}
		Print(EngineLoop.QuitRequested ? "Application.Quit" : "stopped");
		return 0;
	}

	static void Print(string line) => Console.WriteLine("[frame " + Time.frameCount + "] " + line);

	/// <summary>One key of the command line: a keyboard key or a gamepad control held for some frames, or the pad plugged in or out.</summary>
	sealed class Press
	{
		static readonly InputDevice s_Pad = new InputDevice("Gamepad");
		public readonly string Name;
		readonly string _what;
		readonly int _frames = 1;
		readonly KeyCode _key;
		readonly InputControlType _control;

		public Press(string arg)
		{
			Name = arg;
			string[] parts = arg.Split('*');
			_what = parts[0];
			if (parts.Length > 1) _frames = int.Parse(parts[1]);
			if (!_what.StartsWith("Pad.")) _key = Enum.Parse<KeyCode>(_what, true);
			else if (_what != "Pad.Plug" && _what != "Pad.Unplug") _control = Enum.Parse<InputControlType>(_what.Substring(4), true);
		}

		public void Run()
		{
			bool plug = _what == "Pad.Plug" || _what == "Pad.Unplug";
			if (_what == "Pad.Plug") InputManager.AttachDevice(s_Pad);
			else if (_what == "Pad.Unplug") InputManager.DetachDevice(s_Pad);
			else Hold(true);
			EngineLoop.Run(_frames);
			if (!plug) Hold(false);
		}

		void Hold(bool down)
		{
			if (_what.StartsWith("Pad.")) s_Pad.SetInput(_control, down ? 1f : 0f);
			else Input.SetKey(_key, down);
		}
	}

	/// <summary>Polls what the program reports: the top screen, the save files, the boot's milestones.</summary>
	sealed class Watch
	{
		readonly Dictionary<string, DateTime> _files = new Dictionary<string, DateTime>();
		readonly HashSet<string> _said = new HashSet<string>();
		UIScreen _top;
		bool _frozen;

		public Watch()
		{
			// Files already there (from an earlier run) count as seen.
			if (Directory.Exists(Application.persistentDataPath))
				foreach (string file in Directory.GetFiles(Application.persistentDataPath, "*.far", SearchOption.AllDirectories))
					_files[file] = File.GetLastWriteTimeUtc(file);
		}

		void Once(string key, bool when, Func<string> text)
		{
			if (when && _said.Add(key)) Print(text());
		}

		public void Check()
		{
			Once("platform", Welbelor.Platform.PlatformManager.Initialized, () => "PlatformManager created (Steam user " + SteamUser.GetSteamID() + ")");
			SaveSystem save = SaveSystem.Instance;
			Once("save", save != null && save.HasLoadedProgressSave && save.HasLoadedSettingsSave,
				() => "saves loaded: gameState=" + save.GameProgressSave.savedData.gameState + " maxGameState=" + save.GameProgressSave.savedData.maxGameState
					+ ", volume=" + save.GameSettingsSave.savedData.volume);
			Once("wake", SceneActivator.IsWakeUpDone, () => "SceneActivator woke the main scene's sleeping components");
			Once("config", SceneActivator.IsWakeUpDone && Globals.instance != null && !Globals.instance.config.isDirty,
				() => "Globals applied its config (language " + I2.Loc.LocalizationManager.CurrentLanguage + ")");
			Once("display", Scenes.TopScreen != null, () => "display: " + Screen.width + "x" + Screen.height
				+ (Screen.fullScreen ? " fullscreen" : " windowed") + ", " + Application.targetFrameRate + " fps");
			Once("player", Globals.player != null && Scenes.TopScreen != null, () => "player placed at " + Globals.player.transform.position);
			bool frozen = Globals.player != null && Globals.player.IsFrozen();
			if (_frozen && !frozen && Globals.player != null) Print("player can move");
			_frozen = frozen;

			UIScreen top = Scenes.TopScreen;
			if (!ReferenceEquals(top, _top))
			{
				_top = top;
				if (top is SplashScreen menu)
				{
					var items = menu.GetComponentInChildren<UIMenuListControl>().CurrentMenuModel.Items.ConvertAll(item => item.Id);
					Print("screen shown: title menu (" + string.Join(" / ", items) + ")");
				}
				else if (top != null) Print("screen shown: " + top.Type);
			}

			string dir = Application.persistentDataPath;
			if (!Directory.Exists(dir)) return;
			foreach (string file in Directory.GetFiles(dir, "*.far", SearchOption.AllDirectories))
			{
				DateTime t = File.GetLastWriteTimeUtc(file);
				if (_files.TryGetValue(file, out DateTime seen) && seen == t) continue;
				string what = Describe(file);
				if (what == null) continue; // still being written: look again next frame
				_files[file] = t;
				Print("save written: " + Path.GetRelativePath(dir, file) + what);
			}
		}

		static string Describe(string file)
		{
			try
			{
				byte[] bytes = File.ReadAllBytes(file);
				if (file.EndsWith("UniverseProgressSave.far"))
				{
					var data = SaveSerializer.DeserializeSaveDataFromBytes<SaveSystem.GameProgressData>(bytes, true);
					return " (encrypted; gameState=" + data.savedData.gameState + ")";
				}
				return " (plain; " + bytes.Length + " bytes)";
			}
			catch (IOException)
			{
				return null;
			}
			catch (Exception e)
			{
				return " (unreadable: " + e.GetType().Name + ")";
			}
		}
	}
}
