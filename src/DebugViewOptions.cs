/*
 * A debug terminal page for editing game config items. The menu lists the items, and Left, Right
 * and Select change the highlighted item's value and mark the config dirty. The highlighted menu
 * index is used directly as the itemMap index, so the menu and the map must list items in the same
 * order. Render draws the menu and, in a column beside it, each item's current value name, with
 * the selected item highlighted.
 */
using UnityEngine;
using static DebugMenuSystem;

public class DebugViewOptions : IDebugView
{
	private GameConfig config;
	private TerminalMenu configMenu;

	public string title
	{
		get { return "Options"; }
	}
	
	public bool isOverlay
	{
		get { return false; } // When in overlay mode, the document is shown in the overlay screen
	}

	// Internal
	MutableString mstr = new MutableString(20);
	/// <summary>
	/// -1 means no item is selected, and value edits are ignored until Up, Down or EnterView set
	/// it.
	/// </summary>
	int selectedItemIdx = -1;
	bool terminalDirty = true;


	public DebugViewOptions(GameConfig config)
	{
		this.config = config;

		configMenu = new TerminalMenu("Config Menu");
		config.AddOptionsToTerminalMenu(configMenu);
	}

	public void EnterView()
	{
		selectedItemIdx = configMenu.HighlightedIdx;
	}
	public void ExitView()
	{
	}

	public bool HandleEvent(InputEvent evt)
	{
		// Only vertical moves are passed to the menu, so Left, Right and Select never change the
		// highlight.
		if (evt == InputEvent.Up || evt == InputEvent.Down)
		{
			configMenu.HandleEvent(evt);
			selectedItemIdx = configMenu.HighlightedIdx;
		}

		if (selectedItemIdx != -1)
		{
			switch(evt)
			{
			case InputEvent.Left:
				config.itemMap.GetValueAt(selectedItemIdx).DecreaseValue();
				terminalDirty = true;
				config.SetDirty();
				break;
			case InputEvent.Right:
				config.itemMap.GetValueAt(selectedItemIdx).IncreaseValue();
				terminalDirty = true;
				config.SetDirty();
				break;
			// Back clears the selection, and the return value below also leaves the view.
			case InputEvent.Back:
				selectedItemIdx = -1;
				break;
			case InputEvent.Select:
				config.itemMap.GetValueAt(selectedItemIdx).RotateValue();
				terminalDirty = true;
				config.SetDirty();
				break;
			default:
				break;
			}
		}

		return evt != InputEvent.Back;
	}

	public void Render(Terminal terminal)
	{
		// The background box is redrawn only on the first render or after a value change.
		if (terminalDirty)
		{
			terminal.DrawBox(28, 0, 20, 10, TerminalColorID.BLACK, TerminalColorID.LIGHTGRAY);
			terminalDirty = false;
		}

		configMenu.Render(10, 0, terminal);

		int count = config.itemMap.count;
		for (int i=0; i<count; ++i)
		{
			var item = config.itemMap.GetValueAt(i);
			mstr.Clear();
			mstr.Add(item.GetValueName());
			if (selectedItemIdx == i) 
				terminal.SetColor(TerminalColorID.YELLOW, TerminalColorID.RED);
			else 
				terminal.SetColor(TerminalColorID.BLACK, 1u);
			terminal.PrintAt(28, i+2, mstr);
		}
	}
}
