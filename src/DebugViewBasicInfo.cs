/*
 * Full-screen info page showing the player's subscene and position, build and system details,
 * frame timing and memory use. The constructor caches the log path and the system string. Build
 * text is built on the first Render that finds Globals. Player position is refreshed on EnterView
 * and, in the editor outside play mode, on every Render. While no Globals object exists, Render
 * prints one error line and stops. Left or Right toggles the detailed flag passed to the memory
 * report. Every section clears and refills the one shared MutableString before printing it.
 */
using System;
using BitCode.Performance;
using static DebugMenuSystem;
using Welbelor;
using Welbelor.Platform;
using UnityEngine;
using UnityEngine.Profiling;

public class DebugViewBasicInfo : IDebugView
{
    private bool detailed = false;
    private MutableString mstr;
    private SceneLoader[] loaders;
    private PlaygroundFolder folder;

    public string title => "Info";
    public bool isOverlay => false;

    private string logFileInfo;
    private string systemInfo;
    private string buildInfoText;
    private int    buildInfoHeight;

    private Player player;
    private Globals globals;
    private LayerMask groundLayerMask;

    private PerformanceCounters counters = null;

    /// <summary>
    /// Median filter over the last 16 frame rates, sized in the constructor and used only by
    /// GetFPSFiltered.
    /// </summary>
    private FilterMedian filterFPS = new FilterMedian();
    private Vector3 playerPos = Vector3.zero;

    public DebugViewBasicInfo()
    {
        mstr = new MutableString(650);
        filterFPS.EnsureSize(16);

        logFileInfo = GetLogFileInfo();
        systemInfo = BuildInfo.GetSystemInfoString();
    }

    /// <summary>
    /// Reads build info from Globals, or uses a placeholder, then appends the dynamic loading state
    /// and max queued frames. It sets buildInfoHeight to the number of newlines plus one, so text
    /// with three newlines gives a height of 4, which Render uses to place the system info below
    /// it.
    /// </summary>
    private void GetBuildInfoText()
    {
        var globals = UnityEngine.Object.FindObjectOfType<Globals>();
        if (globals != null)
        {
            var buildInfo = globals.buildInfo;
            if (buildInfo != null)
            {
                buildInfoText = buildInfo.GetBuildInfoString();
            }
            else
            {
                buildInfoText = "No BuildInfo on Globals!";
            }
            
            buildInfoText += "Dynamic Loading        : " + (globals.dynamicLoadingSystem.enabled ? "Enabled" : "Disabled");
            buildInfoText += "\nMax Queued Frames      : " + QualitySettings.maxQueuedFrames.ToString();
        }
        else
        {
            buildInfoText = "Globals not found!";
        }

        // Length difference after stripping "\n" is the newline count.
        buildInfoHeight = (buildInfoText.Length - buildInfoText.Replace("\n","").Length) + 1;
    }

    public void EnterView()
    {
        UpdatePlayerPos();
    }

    public void ExitView()
    {
    }
    
    /// <summary>
    /// The player is searched for only while none is cached. Position and the top playground folder
    /// are re-read from it on every call.
    /// </summary>
    private void UpdatePlayerPos()
    {
        if (player == null)
            player = UnityEngine.Object.FindObjectOfType<Player>();

        if (player != null)
        {
            groundLayerMask = player.groundLayerMask;
            playerPos = player.transform.position;
            folder = UniverseUtils.GetTopPlaygroundFolder(groundLayerMask, playerPos);
        }
    }

    public bool HandleEvent(InputEvent evt)
    {
        if (evt == InputEvent.Left || evt == InputEvent.Right)
            detailed = !detailed;
        return evt != InputEvent.Back;
    }

    public void Render(Terminal terminal)
    {
        bool isEditor = Application.isEditor;
        bool updated;
        
        // Position is updated every frame only in the editor when not playing; in a running game
        // it is captured once per EnterView.
        if (isEditor)
            updated = !Application.isPlaying;
        else
            updated = false;

        // Get Performance Counters object
        if ((counters == null) && (PlatformManager.Instance != null))
        {
            counters = PlatformManager.Instance.PerformanceCounters;
        }

        // Get Globals object
        if (globals == null)
        {
            globals = UnityEngine.Object.FindObjectOfType<Globals>();
        }

        // Check if Globals object was found
        if (globals == null)
        {
            terminal.SetErrorColor();
            terminal.PrintAt(20, 0, "Couldn't find Globals!");
            return;
        }

        // Update player and playground if needed
        if (updated)
        {
            UpdatePlayerPos();
        }

        // Display subscene and player position
        terminal.SetColor(0, 1);
        // y advances one row per printed line: subscene at row 2, player at row 3, build text from
        // row 4.
        int y = 2;

        if (folder != null)
        {
            mstr.Clear();
            mstr.AddString("Subscene               : ");
            mstr.AddString(folder.GetNameNoGarbage());
            terminal.PrintAt(10, y++, mstr);
        }
        else
        {
            terminal.SetErrorColor();
            terminal.PrintAt(10, y++, "Couldn't find PlaygroundFolder for Player pos!");
            terminal.SetColor(0, 1);
        }
        
        mstr.Clear();
        mstr.AddString("Player                 : ");
        mstr.AddVector3(playerPos);
        terminal.PrintAt(10, y++, mstr);

        // Built here rather than in the constructor so it runs only after Globals has been found
        // above.
        if (buildInfoText == null)
        {
            GetBuildInfoText();
        }

        terminal.PrintAt(10, y, buildInfoText);
        
        // System info starts one blank row after the build text; with y 4 and height 6 it lands on
        // row 11.
        terminal.PrintAt(10, y + buildInfoHeight + 1, systemInfo);

        // The log path is shown only outside the editor, at a fixed row 22.
        if (!isEditor)
        {
            terminal.PrintAt(10, 22, logFileInfo);
        }

        // Both helpers clear the shared buffer before filling it, so each print shows only its own
        // block.
        GetOtherInfo(mstr);
        terminal.PrintAt(79, 2, mstr);

        GetMemoryInfo(mstr, detailed);
        terminal.PrintAt(79, 15, mstr);
    }

    /// <summary>
    /// Finds all scene loaders on the first call, sorts them by scene path with string.CompareTo,
    /// and reuses that array afterward.
    /// </summary>
    private void PrintLoaderInfo(Terminal terminal)
    {
        if (loaders == null)
        {
            loaders = UnityEngine.Object.FindObjectsOfType<SceneLoader>();
            Array.Sort(loaders, (a, b) => a.scenePath.CompareTo(b.scenePath));
        }

        SceneLoaderUtils.PrintLoaderInfo(loaders, terminal);
    }

    /// <summary>
    /// Expands %USERPROFILE% and appends AppData\LocalLow, the company name, the product name and
    /// Player.log as a backslash-separated path.
    /// </summary>
    private static string GetLogFileInfo()
    {
        string uwpLogPath = Environment.ExpandEnvironmentVariables(@"%USERPROFILE%\AppData\LocalLow\" + Application.companyName + @"\" + Application.productName + @"\Player.log" );
        return "Log file:\n" + uwpLogPath;
    }
    
    private void GetOtherInfo(MutableString mstr)
    {
        float deltaT = Time.unscaledDeltaTime;
        // Frame rate comes from a single frame: a delta of 0.02 s gives 50.
        int fps = Mathf.RoundToInt(1.0f / deltaT);
        int startupTime = Mathf.RoundToInt(SceneActivator.startupTime);
        // Cast truncates, so 12.9 s shows as 12, while startupTime above is rounded.
        int realtime = (int) Time.realtimeSinceStartup;
        int wakeuptime = (int)SceneActivator.timeSinceWakingUp;

        mstr.Clear();

        mstr.Add("DebugViewBasicInfo.GetOtherInfo:");
        mstr.Add("\n  Frame rate (FPS)              : ", fps);

        // Uses the platform frame-time counter when one is available; otherwise it shows the raw
        // delta in milliseconds, so 0.02 s shows as 20.
        if (counters != null)
            mstr.Add(" \n  Frame time (ms)               : ", counters.FrameTimeCounter, true, true);
        else
            mstr.Add(" \n  Frame time (ms)               : ", 1000.0f * deltaT);

        
        // FRAME RATE TARGET

        mstr.Add(" \n  targetFrameRate (FPS)         : ", Application.targetFrameRate);
        
        
        // GPU TIME

        if (counters != null)
            mstr.Add(" \n  GPU time (ms)                 : ", counters.GpuCounter, true, true);


        mstr.Add("\n  vSyncCount                    : ", QualitySettings.vSyncCount);
        mstr.Add("\n  SceneActivator.startupTime (s): ", startupTime);
        mstr.Add("\n  - timeSinceWakingUp        (s): ", wakeuptime);
        mstr.Add("\n  Time.realtimeSinceStartup  (s): ", realtime);
        mstr.Add("\n  Screen resolution             : ", Screen.currentResolution);
        
        if (Camera.main != null)
        {
            mstr.Add("\n  Camera resolution             : ");
            mstr.AddInt(Camera.main.pixelWidth);
            mstr.Add(" x");
            mstr.AddInt(Camera.main.pixelHeight);
        }
        
        mstr.Add("\n  DynRes state                  :  NOT ENABLED");
    }

    /// <summary>
    /// Feeds 1 / unscaledDeltaTime into the median filter and returns its rounded output. It
    /// returns -1 when the delta is zero or negative, which also avoids dividing by zero.
    /// </summary>
    private int GetFPSFiltered()
    {
        int fps = -1;
        float deltaT = Time.unscaledDeltaTime;
        
        if (deltaT > 0.0f)
        {
            float invDeltaT = 1.0f / Time.unscaledDeltaTime;
            fps = Mathf.RoundToInt(filterFPS.Process(invDeltaT));
        }

        return fps;
    }
    
    /// <summary>
    /// Each figure is shown as whole megabytes, right-justified to width 4, followed by the exact
    /// byte count; 157286400 bytes gives 150 because of integer division.
    /// </summary>
    private static void GetMemoryInfo(MutableString mstr, bool detailed = false)
    {
        mstr.Clear();

        long reservedTotal = Profiler.GetTotalReservedMemoryLong();
        long allocatedGfx = Profiler.GetAllocatedMemoryForGraphicsDriver();
        long monoHeapUsed = Profiler.GetMonoUsedSizeLong();
        long monoHeapReserved = Profiler.GetMonoHeapSizeLong();

        const long MEGABYTE = 1024 * 1024;

        mstr.Add("DebugViewBasicInfo.PrintMemoryInfo:");
        mstr.Add("\n  GetTotalReservedMemory (MB)             : ");
        mstr.AddLongRightJustified(reservedTotal / MEGABYTE, 4);
        mstr.Add(" |");
        mstr.AddLong(reservedTotal);
        mstr.Add("\n  GetAllocatedMemoryForGraphicsDriver (MB): ");
        mstr.AddLongRightJustified(allocatedGfx / MEGABYTE, 4);
        mstr.Add(" |");
        mstr.AddLong(allocatedGfx);
        mstr.Add("\n  Mono Used (MB)                          : ");
        mstr.AddLongRightJustified(monoHeapUsed / MEGABYTE, 4);
        mstr.Add(" |");
        mstr.AddLong(monoHeapUsed);
        mstr.Add("\n  Mono Reserved (MB)                      : ");
        mstr.AddLongRightJustified(monoHeapReserved / MEGABYTE, 4);
        mstr.Add(" |");
        mstr.AddLong(monoHeapReserved);

        // Walks every loaded texture, mesh, animation clip and material and sums each one's
        // runtime size into a local total, which can be slow with many loaded objects.
        if (detailed)
        {
            long totalTextures = 0;
            foreach (Texture tex in Resources.FindObjectsOfTypeAll<Texture>())
            {
                totalTextures += Profiler.GetRuntimeMemorySizeLong(tex);
            }
            
            long totalMeshes = 0;
            foreach (Mesh mesh in Resources.FindObjectsOfTypeAll<Mesh>())
            {
                totalMeshes += Profiler.GetRuntimeMemorySizeLong(mesh);
            }
            
            long totalAnimationClips = 0;
            foreach (AnimationClip animation in Resources.FindObjectsOfTypeAll<AnimationClip>())
            {
                totalAnimationClips += Profiler.GetRuntimeMemorySizeLong(animation);
            }

            long totalMaterials = 0;
            foreach (Material mat in Resources.FindObjectsOfTypeAll<Material>())
            {
                totalMaterials += Profiler.GetRuntimeMemorySizeLong(mat);
            }
        }
    }
}
