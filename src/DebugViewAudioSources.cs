/*
 * Overlay view that lists audio source controllers. EnterView sorts them once. Each Render clears
 * the screen, collects their debug text into a 16384-capacity buffer and prints it in columns 11
 * wide, spanning the full terminal height.
 */
using static DebugMenuSystem;
using Welbelor;

public class DebugViewAudioSources : IDebugView
{
    private MutableString mstr;

    public string title => "Audio" + "*";
    public bool isOverlay => true;

    public DebugViewAudioSources()
    {
        mstr = new MutableString(16384);
    }

    public void EnterView()
    {
        AudioGlobals.instance?.SortASCs();
    }

    public void ExitView()
    {
    }

    public bool HandleEvent(InputEvent evt)
    {
        return (evt != InputEvent.Back);
    }

    public void ToggleMode(Terminal terminal) { terminal.Clear(0, 7); }

    public void Render(Terminal terminal)
    {
        #region Info

        AudioGlobals ags = AudioGlobals.instance;

        if (ags != null)
        {
            terminal.SetNormalColor();
            _ = ags.system;
            
            // Sound Emitter Sources
            
            mstr.Clear();
            // The 11 passed here matches the column width given to PrintColumns below.
            ags.DebugAllASCs(mstr, 11);
            terminal.Clear(0, 1);
            terminal.SetColor(0, 1);
            terminal.PrintColumns(0, 0, 11, terminal.height, mstr);

            terminal.SetNormalColor();
        }
        else
        {
            terminal.PrintAt(10, 2, "AudioGlobals is null");
        }        
        #endregion
    }
    
    /// <summary>
    /// Appends 1200 entries, "T0" through "T1199", each preceded by a newline, to the given buffer.
    /// </summary>
    public void GenerateTestString(MutableString mstr)
    {
        for (int i = 0, count = 600 * 2; i < count; i++)
        {
            mstr.Add("\n");
            mstr.Add("T");
            mstr.AddInt(i);
        }
    }
}
