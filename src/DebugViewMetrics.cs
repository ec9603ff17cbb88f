/*
 * A debug terminal page that drives the metrics recorder from a five-entry menu and prints the
 * recorder's debug text to the right of it. Menu indices map directly onto recorder calls, and
 * index 2 is a header line with no action.
 */
using UnityEngine;
using static DebugMenuSystem;

public class DebugViewMetrics : IDebugView
{
	CocoonMetricsRecorder metricsRecorder;
	TerminalMenu configMenu;
	MutableString mstr;

	public DebugViewMetrics(CocoonMetricsRecorder metricsRecorder)
	{
		this.metricsRecorder = metricsRecorder;
		mstr = new MutableString(2048);
		configMenu = new TerminalMenu("Metrics menu");
		configMenu.AddOption("RECORD", TerminalMenu.NONE);
		configMenu.AddOption("STOP (and save)", TerminalMenu.NONE);
		configMenu.AddOption("Advanced:", 2);
		configMenu.AddOption("Record (manual save)", TerminalMenu.NONE);
		configMenu.AddOption("Save now", TerminalMenu.NONE);
	}

	public string title
	{
		get { return "Metrics"; }
	}

	public bool isOverlay
	{
		get { return false; } // When in overlay mode, the document is shown in the overlay screen.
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
		int menuResult = configMenu.HandleEvent(evt);

		// Case 1 turns recording off and then writes JSON. Case 3 records with autosave off, so
		// the data is written when "Save now" (case 4) is picked.
		switch (menuResult) {
		case 0:
			metricsRecorder.SetMetricsRecording(recordingEnabled: true, autosave: true);
			break;
		case 1:
			metricsRecorder.SetMetricsRecording(recordingEnabled: false, autosave: false);
			metricsRecorder.SaveToJSON();
			break;
		case 3:
			metricsRecorder.SetMetricsRecording(recordingEnabled: true, autosave: false);
			break;
		case 4:
			metricsRecorder.SaveToJSON();
			break;
		}
		
		return evt != InputEvent.Back;
	}

	public void Render(Terminal terminal)
	{
		configMenu.Render(10, 0, terminal);

		// The buffer is cleared each frame so the recorder's text replaces the previous frame's
		// text instead of adding to it.
		mstr.Clear();
		metricsRecorder.ToDebugString(mstr);
		terminal.SetColor(TerminalColorID.BLACK, 1u);
		terminal.PrintAt(40, 2, mstr);
	}
}
