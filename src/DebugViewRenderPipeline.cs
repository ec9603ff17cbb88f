/*
 * A debug terminal page that lists URP renderer features by type name, toggles them, and offers a
 * "Hide all" entry that deactivates scene content. On first entry EnterView builds the menu once.
 * _options holds the unique feature names and _state holds one ON/OFF flag per row, both in menu
 * order, with one extra trailing flag for "Hide all". HandleEvent compares the highlighted index
 * with the feature count to send Select to ToggleFeature or ApplyHideAll.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static DebugMenuSystem;

using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class DebugViewRenderPipeline : IDebugView
{
    /// <summary>
    /// Root objects whose names contain any of these substrings stay active when everything is
    /// hidden.
    /// </summary>
    private static readonly string[] multiverseObjFilter = new string[]{"Player", "Camera", "Globals", "System", "Demo", "Loading"};

    List<string> _options;
    List<bool> _state;

	private TerminalMenu configMenu;
	
	// Internal
	int selectedItemIdx = -1;
    MutableString mstr = new MutableString(20);
	bool terminalDirty = true;
	
	public string title { get { return "URP"; } }
	public bool isOverlay { get { return false; } }
	
	public void EnterView()
	{
		if(_options == null) {
			configMenu = new TerminalMenu("URP Menu");
			_options = new List<string>();
			_state = new List<bool>();
			var collection = UniversalRenderPipelineUtils.GetRendererDataList();
			if(collection != null) {
				foreach (var data in collection) {
					foreach (var feature in data.rendererFeatures) {
						string featureName = feature.GetType().Name;
						// A feature type found in several renderer data assets is listed once, and
						// toggling then works by name.
						if(!_options.Contains(featureName)) {
							_options.Add(featureName);
							_state.Add(UniversalRenderPipelineUtils.IsRendererFeatureActive(featureName, null));
							// The label drops every "Feature" and "Renderer" from the name; for
							// example, "OutlineRendererFeature" becomes "Outline".
							configMenu.AddOption(featureName.Replace("Feature", "").Replace("Renderer", ""), TerminalMenu.NONE);
						}
					}
				}
			}

			configMenu.AddOption("Hide all", TerminalMenu.SEPARATOR);
			// This makes _state one longer than _options, so index _options.Count holds the Hide
			// all flag.
			_state.Add(false);
		}
	}

	public void ExitView()
	{ }

	public bool HandleEvent(InputEvent evt)
	{
		switch(evt)
		{
		case InputEvent.Up:
		case InputEvent.Down:
			configMenu.HandleEvent(evt);
			selectedItemIdx = configMenu.HighlightedIdx;
			break;
		
		case InputEvent.Back:
			selectedItemIdx = -1;
			break;
		
		case InputEvent.Select:
			// Example: with 3 features, indices 0-2 toggle a feature and index 3 flips Hide all.
			if (selectedItemIdx >= 0 && selectedItemIdx < _options.Count)
				ToggleFeature(selectedItemIdx);
			else if (selectedItemIdx == _options.Count) {
				bool hide = !_state[selectedItemIdx];
				ApplyHideAll(hide);
				_state[selectedItemIdx] = hide;
			}
			break;
		}

		return evt != InputEvent.Back;
	}

	void ApplyHideAll(bool hide)
	{
		if(hide)
			Globals.player.FreezePhysics();

		// Passing true includes inactive objects, so objects hidden earlier can be found and
		// reactivated.
		foreach (var obj in GameObject.FindObjectsOfType<UniverseReference>(true)) {
			obj.gameObject.SetActive(!hide);
		}

		{
			var scene = Globals.player.gameObject.scene;
			var objs = scene.GetRootGameObjects();
			foreach (var obj in objs) {
				bool skip = false;
				foreach (var filter in multiverseObjFilter) {
					// This is a substring match, so a root named "MainCamera" contains "Camera"
					// and is skipped.
					if(obj.name.Contains(filter)) {
						skip = true;
						break;
					}
				}
				if(!skip)
					obj.SetActive(!hide);
			}

			if(!hide)
				Globals.player.UnFreezePhysics();
		}
	}

	void ToggleFeature(int index)
	{
		var name = _options[index];
		// The new value comes from the pipeline's live state rather than _state.
		var value = !UniversalRenderPipelineUtils.IsRendererFeatureActive(name, null);
		UniversalRenderPipelineUtils.SetRendererFeatureActive(name, value, null);
		_state[index] = value;
		terminalDirty = true;
	}
	
	public void Render(Terminal terminal)
	{
		// _options stays null until EnterView has run.
		if(_options == null)
		{
			terminal.PrintAt(10, 1, "Unavailable");
			return;
		}

		if (terminalDirty)
		{
			terminal.DrawBox(28, 0, 20, 15, TerminalColorID.BLACK, TerminalColorID.LIGHTGRAY);
			terminalDirty = false;
		}
		
		configMenu.Render(10, 0, terminal);

		for (int i=0; i<_state.Count; ++i)
		{
			mstr.Clear();
			mstr.Add(_state[i] ? "ON" : "OFF");
			if (selectedItemIdx == i) 
				terminal.SetColor(TerminalColorID.YELLOW, TerminalColorID.RED);
			else 
				terminal.SetColor(TerminalColorID.BLACK, 1u);
			terminal.PrintAt(28, i+2 + configMenu.GetOptionSpace(i), mstr);
		}
	}
}
