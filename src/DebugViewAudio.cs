/*
 * Overlay debug view that writes the audio system's state onto the terminal on every Render.
 * EnterView fetches driver info once into its own buffer. Render reuses one 4096-capacity buffer
 * for every other block: global output, music boxes, one panel per universe controller, debug
 * info, global parameters and the system summary, each at fixed coordinates. ToggleMode flips deep
 * profiling, which adds metering info near the bottom. When AudioGlobals has no instance, only an
 * error line is printed.
 */
using static DebugMenuSystem;
using Welbelor;

public class DebugViewAudio : IDebugView
{
    private bool deepProfile = false;
    private bool redrawScreen = false;

    private MutableString mstr;
    private MutableString mstrDriverInfo;

    public string title => "Audio" + "*";
    public bool isOverlay => true;

    public DebugViewAudio()
    {
        mstr = new MutableString(4096);
        mstrDriverInfo = new MutableString(1024);
    }

    public void EnterView()
    {
        // GetDriverInfo is slow so do it just once during EnterView
        mstrDriverInfo.Set("AudioGlobals.DebugGetDriverInfo (cached)");
        AudioGlobals.instance?.system.DebugGetDriverInfo(mstrDriverInfo);
    }

    public void ExitView()
    {
    }

    public bool HandleEvent(InputEvent evt)
    {
        return (evt != InputEvent.Back);
    }

    public void ToggleMode(Terminal terminal)
    {
        // Deep profiling only changes whether Render adds the metering block at row 49.
        deepProfile = !deepProfile;
        terminal.Clear(0, 7);
    }

    public void Render(Terminal terminal)
    {
        #region Info

        if (redrawScreen)
        {
            terminal.Clear(0, 7);
            redrawScreen = false;
        }

        // The instance is read again on every Render, so the view picks up an AudioGlobals that
        // appears after it was opened.
        AudioGlobals ags = AudioGlobals.instance;

        if (ags != null)
        {
            AudioSystem sys = ags.system;

            terminal.SetColor(0, 1);

            // Global

            mstr.Set("AudioGlobals.OutputToDebugString");
            ags.OutputToDebugString(mstr);
            
            terminal.PrintAt(0, 2, mstr);

            mstr.Set("AudioGlobals.dbg.DebugMusicBoxes");
            ags.dbg.DebugMusicBoxes(mstr);

            terminal.PrintAt(35, 2, mstr);

            var ucs = ags.GetAudioUniverseControllers();
            // Any non-empty list is read at indexes 0 to 4, so it must hold at least five
            // controllers in this order: outdoors, indoors, explore, space, dev.
            if (ucs.Count > 0)
            {
                var outdoors = ucs[0];
                var indoors = ucs[1];
                var explore = ucs[2];
                var space = ucs[3];
                var dev = ucs[4];
                
                OutputAudioUniverseInfo(terminal, outdoors, 0, 15);
                OutputAudioUniverseInfo(terminal, indoors, 35, 15);
                OutputAudioUniverseInfo(terminal, explore, 0, 38);
                OutputAudioUniverseInfo(terminal, space, 35, 38);
                OutputAudioUniverseInfo(terminal, dev, 70, 15);
            }
            else
            {
                mstr.Set("No AudioUniverseControllers registered");
                terminal.PrintAt(0, 15, mstr);
            }

            // Cleared rather than labelled, so only the debug info goes under the "Debug" header
            // at column 70, row 38.
            mstr.Clear();
            AudioGlobals.instance.dbg.DebugASCInfo(mstr);
            OutputInfo(terminal, "Debug", mstr, 70, 38, 1, 0);

            mstr.Set("AudioSystem.GlobalParametersToDebugString");
            sys.GlobalParametersToDebugString(mstr);
            // Global parameters are laid out in columns 28 wide, starting at column 111 and
            // stopping two rows short of the terminal height.
            terminal.PrintColumns(111, 0, 28, terminal.height - 2, mstr);
            
            terminal.PrintAt(170, 2, mstrDriverInfo);

            mstr.Set("AudioSystem.ToDebugString");
            sys.ToDebugString(mstr);
            terminal.PrintAt(170, 0, mstr);
            
            if (deepProfile)
            {
                mstr.Set("AudioSystem.GetMeteringInfo");
                sys.GetMeteringInfo(mstr);
                terminal.PrintAt(170, 49, mstr);
            }
        }
        else
        {
            terminal.PrintAt(10, 2, "AudioGlobals is null");
        }

        terminal.SetNormalColor();
        #endregion
    }

    /// <summary>
    /// Fills the shared buffer with one controller's debug info and prints it under that
    /// controller's own name and colors.
    /// </summary>
    private void OutputAudioUniverseInfo(Terminal terminal, AudioUniverseController auc, int x, int y)
    {
        mstr.Clear();
        auc.DebugInfo(mstr);
        OutputInfo(terminal, auc.debugName, mstr, x, y, auc.debugColorFG, auc.debugColorBG);
    }

    private void OutputInfo(Terminal terminal, string name, MutableString info, int x, int y, uint colorFG, uint colorBG)
    {
        terminal.SetColor(colorFG, colorBG);

        // The 33 spaces wipe the previous header first, so a shorter name leaves no characters
        // behind from a longer one.
        terminal.PrintAt(x, y, "                                 ");
        terminal.PrintAt(x, y, name);

        // The header uses the controller's colors, while the info body below it always uses color
        // pair 0, 1.
        terminal.SetColor(0, 1);
        terminal.PrintAt(x, y + 1, info);
    }
}
