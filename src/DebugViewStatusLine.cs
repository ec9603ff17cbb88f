/*
 * Builds the one-line status text at the top of the debug terminal, joining the sections enabled
 * in the Options flags with " | ". Build, device and GPU names are read once in the constructor,
 * so Render only formats numbers and cached strings into a reused MutableString each frame.
 * UpdatePlayerPos caches the player and finds the playground folder under its position.
 */
using System;
using UnityEngine;
using UnityEngine.Profiling;
using static DebugMenuSystem;

// Status line at the top of the screen
// Shows FPS, resolution, build, device, GPU and audio information
public class DebugViewStatusLine : IDebugView
{
	/// <summary>
	/// These are bit flags combined with |, and All sets the low 28 bits so it covers every listed
	/// option.
	/// </summary>
	[Flags]
	public enum Options
	{
		None = 0,
		ShowFPS = 1,
		ShowResolution = 1<<1,
		ShowBuildID = 1<<2,
		ShowDeviceName = 1<<3,
		ShowGPU = 1<<4,
		ShowMem = 1<<5,
		ShowAudio = 1<<6,
		All = 0x0FFFFFFF
	}
	
	public string title
	{
		get { return "Info"; }
	}

	public bool isOverlay
	{
		get { return false; } // When in overlay mode, the document is shown in the overlay screen.
	}

	Options opts;
	MutableString mstr;
	PlaygroundFolder folder;

	FilterMedian filterFPS = new FilterMedian();
	Vector3 playerPos = Vector3.zero;

	string buildID;
	string deviceName;
	string graphicsDeviceName;
	
	Player player;
	LayerMask groundLayerMask;

	public DebugViewStatusLine(Options opts)
	{
		mstr = new MutableString(470);
		filterFPS.EnsureSize(16);
		GetBuildInfoText();
		deviceName = SystemInfo.deviceName;
		graphicsDeviceName = SystemInfo.graphicsDeviceName;
		
		this.opts = opts;
		buildID = GetBuildInfoText();
	}
	
	/// <summary>
	/// Returns the build version, or a readable message naming what was missing when Globals or its
	/// buildInfo cannot be found.
	/// </summary>
	public static string GetBuildInfoText()
	{
		string buildID = null;
		var globals = GameObject.FindObjectOfType<Globals>();
		if (globals != null) 
		{
			var buildInfo = globals.buildInfo;
			if (buildInfo != null)
			{
				buildID = buildInfo.version;
			}
			else buildID = "No BuildInfo on Globals!";
		}
		else buildID = "Globals not found!";
		return buildID;
	}

	public void EnterView()
	{
	}
	public void ExitView()
	{
	}

	// Retrieve the player's position
	void UpdatePlayerPos()
	{
		// The player is looked up once and cached, and the search repeats only while none has been
		// found.
		if(player == null)
			player = GameObject.FindObjectOfType<Player>();

		if(player != null)
		{
			groundLayerMask = player.groundLayerMask;
			playerPos = player.transform.position;
			folder = UniverseUtils.GetTopPlaygroundFolder(groundLayerMask, playerPos);
		}
	}
	
	
	public bool HandleEvent(InputEvent evt)
	{
		// Status has no user input
		return evt != InputEvent.Back;
	}

	public void Render(Terminal terminal)
	{
		// painted records whether any section has been written, so " | " goes only between
		// sections.
		bool painted = false;
		mstr.Clear();

		if ((opts & Options.ShowFPS) != 0)
		{
			// This is the unfiltered rate of the last frame; for example, a 0.02 s unscaled frame
			// shows 50.
			int fps = Mathf.RoundToInt( 1.0f / Time.unscaledDeltaTime );
			mstr.AddIntRightJustified( fps, 3 );
			mstr.Add( "FPS" );
			painted = true;
		}

		// This section is skipped while there is no main camera, because its pixel size is read.
		if ((opts & Options.ShowResolution) != 0 && Camera.main != null)
		{
			if (painted) mstr.Add(" | ");
			mstr.AddInt(Camera.main.pixelWidth);
			mstr.Add(" x");
			mstr.AddInt(Camera.main.pixelHeight);
			painted = true;
		}

		if ((opts & Options.ShowBuildID) != 0)
		{
			if (painted) mstr.Add(" | ");
			mstr.AddString(buildID);
			painted = true;
		}

		if ((opts & Options.ShowDeviceName) != 0)
		{
			if (painted) mstr.Add(" | ");
			mstr.AddString(deviceName);
			painted = true;
		}

		if ((opts & Options.ShowGPU) != 0)
		{
			if (painted) mstr.Add(" | ");
			mstr.AddString(graphicsDeviceName);
			painted = true;
		}

		if ((opts & Options.ShowAudio) != 0)
		{
			if (painted) mstr.Add(" | ");
			AudioGlobals.instance.DebugStatusLine(mstr);
			painted = true;
		}

		terminal.Enable();
		terminal.SetColor(TerminalColorID.BLACK, TerminalColorID.LIGHTGRAY);
		terminal.PrintAt(0, 0, mstr);
	}

	// Get the FPS and filter it with a median filter
	int GetFPSFiltered()
	{
		// Get the FPS value and filter it to avoid flickering
		float deltaTime = Time.unscaledDeltaTime;
		// -1 marks that no rate could be computed because the frame time was zero.
		int fps = -1;
		if (deltaTime > 0.0f)
		{
			float FPS_value = 1.0f / Time.unscaledDeltaTime;
			// Samples go through filterFPS, sized in the constructor, so the displayed value does
			// not flicker.
			fps = Mathf.RoundToInt( filterFPS.Process( FPS_value ) );
		}

		return fps;
	}
}
