/*
 * Shows a one-line popup on the terminal's bottom row and erases it two seconds later. Popup and
 * PopupError draw at once and set a stop time. Update must be called regularly to clear the popup
 * after that time, and a new popup overwrites the old text and restarts the timer.
 */
using UnityEngine;
using static DebugMenuSystem;

// Show timed popup notifications at the bottom of the terminal
public class PopupHandler
{
	private enum PopupType {
		Info,
		Error
	}

	/// <summary>
	/// Measured in seconds on realtimeSinceStartup, so it does not depend on the game's time scale.
	/// </summary>
	private const float popupDuration = 2.0f;

	private bool isPopupActive_;
	public bool isPopupActive { get { return isPopupActive_; } }

	Terminal term;
	private float popupStopTime = -1;

	public PopupHandler(Terminal terminal)
	{
		term = terminal;
	}

	public void Update()
	{
		if (isPopupActive_)
		{
			if (Time.realtimeSinceStartup > popupStopTime)
			{
				isPopupActive_ = false;
				ClearPopup();
			}
		}
	}

	public void Popup(string text)
	{
		PopupInternal(text, PopupType.Info);
	}

	public void PopupError(string text)
	{
		PopupInternal(text, PopupType.Error);
	}

	void PopupInternal(string text, PopupType type)
	{
		if (term != null)
		{
			term.DrawBox(90, term.height-1, term.width-180, 1, TerminalColorID.YELLOW, TerminalColorID.RED);
			switch (type)
			{
				case PopupType.Info:
					term.SetColor(TerminalColorID.YELLOW, TerminalColorID.RED);
					break;
				case PopupType.Error:
					term.SetColor(TerminalColorID.YELLOW, 2u);
					break;
			}
			// The text is centred from its character count.
			term.PrintAt(term.GetCenteredOffset(text.Length), term.height-1, text);
			popupStopTime = Time.realtimeSinceStartup + popupDuration;
			isPopupActive_ = true;
		}
	}

	void ClearPopup()
	{
		if (term != null)
		{
			// Starts 10 columns left of the popup box and ends at the same right edge (width -
			// 90), so it covers the whole popup.
			term.DrawBox(80, term.height-1, term.width-170, 1, TerminalColorID.LIGHTGRAY, TerminalColorID.LIGHTGRAY);
		}
	}
}
