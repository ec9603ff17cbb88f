/*
 * A debug terminal page with a menu that lists every game-state enum value, followed by five
 * actions: load the saved game, delete progress data, clear secrets, load an empty scene and
 * unload unused assets. The constructor adds the menu options in enum order. HandleEvent maps the
 * returned option index back onto that order: the first indices pick a state, and the next five
 * run the actions.
 */
using System;
using Welbelor.Save;
using UnityEngine;
using static DebugMenuSystem;
using Utility;

public class DebugViewGameState : IDebugView
{
	public TerminalMenu menu;

	SceneLoader[] loaders;
	/// <summary>
	/// Filled in the same order as Enum.GetNames, so index i here and menu option i name the same
	/// state.
	/// </summary>
	LoadGameStateSystem.GameStates[] stateValues;

	public string title
	{
		get { return "Load"; }
	}

	public bool isOverlay
	{
		get { return false; } // When in overlay mode, the document is shown in the overlay screen.
	}

	public DebugViewGameState()
	{
		stateValues = (LoadGameStateSystem.GameStates[])Enum.GetValues(typeof(LoadGameStateSystem.GameStates));
		menu = new TerminalMenu("Load", 50);

		string[] stateNames = Enum.GetNames(typeof(LoadGameStateSystem.GameStates));
		for (int i = 0; i < stateNames.Length; ++i)
			menu.AddOption(stateNames[i], TerminalMenu.NONE);

		// The options after the states are matched by their offset from the state count, so
		// inserting one here shifts every later case in HandleEvent.
		menu.AddOption("SAVE DATA Load", TerminalMenu.SEPARATOR);
		menu.AddOption("SAVE DATA Delete", TerminalMenu.NONE);
		menu.AddOption("DELETE secrets data", TerminalMenu.SEPARATOR);
		menu.AddOption("Load EMPTY scene", TerminalMenu.SEPARATOR);
		menu.AddOption("Unload Unused", TerminalMenu.SEPARATOR);
	}

	public void EnterView()
	{
	}
	public void ExitView()
	{
	}


	public bool HandleEvent(InputEvent evt)
	{
		// Let the menu handle the input event
		int menuResult = menu.HandleEvent(evt);
		int stateCount = stateValues.Length;

		// Example: with 6 states, results 0-5 reload that state with switches cleared, 6 loads
		// save data, 7 deletes it and 10 unloads assets; a negative result matches no branch.
		if (menuResult >= 0 && menuResult < stateCount)
		{
			var gameState = GetState(menuResult);
			LoadUtils.ReloadGame(gameState, showSplash: false, showLoadingBar: true, clearSwitches: true);
		}
		else if(menuResult == stateCount)
		{
			LoadSaveData();
		}
		else if(menuResult == stateCount + 1)
		{
			DeleteSaveData();
		}
		else if(menuResult == stateCount + 2)
		{
			// Secrets are cleared in memory first and then written out through a save point.
			SaveSystem.Instance.GameProgressSave.savedData.ClearSecrets();
			SaveSystem.Instance.TriggerSavePoint();
		}
		else if(menuResult == stateCount + 3)
		{
			LoadUtils.LoadEmptyScene();
		}
		else if(menuResult == stateCount + 4)
		{
			Resources.UnloadUnusedAssets();
		}

		// Returning false on Back tells the caller to leave this view.
		return evt != InputEvent.Back;
	}

	LoadGameStateSystem.GameStates GetState(int idx)
	{
		return stateValues[idx];
	}
	
	LoadGameStateSystem.GameStates LoadSaveData()
	{
		var state = SaveSystem.Instance.GameProgressSave.savedData.gameState;
		// Unlike a jump to a fixed state, this keeps the saved switches.
		LoadUtils.ReloadGame(state, showSplash: false, showLoadingBar: true, clearSwitches: false);

		return state;
	}

	void DeleteSaveData()
	{
		SaveSystem.Instance.DeleteProgressData();
	}


	public void Render(Terminal terminal)
	{
		if (loaders == null)
		{
			loaders = GameObject.FindObjectsOfType<SceneLoader>();
			// Loaders are gathered once and kept sorted by scene path.
			Array.Sort(loaders, (a,b) => { return a.scenePath.CompareTo(b.scenePath); });
		}

		menu.Render(10, 0, terminal);
	}

	static void UpdateInfo(string scenePath)
	{
		GameObject.FindObjectOfType<CheatSystem>().GetMenuSystem().Render();
	}
}
