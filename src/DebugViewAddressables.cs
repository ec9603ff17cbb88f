/*
 * Full-screen debug view that prints every key in AssetManager's request table, one per row,
 * starting at column 10, row 10. Back is the only event that returns false.
 */
using static DebugMenuSystem;
using Welbelor.AssetManagement;

public class DebugViewAddressables : IDebugView
{
    public string title => "Addressables";
    public bool isOverlay => false;

    private bool _rendered;

    public void EnterView()
    {
        _rendered = false;
    }

    public void ExitView()
    {
    }

    public bool HandleEvent(InputEvent evt)
    {
        return evt != InputEvent.Back;
    }

    public void Render(Terminal terminal)
    {
        var keys = AssetManager.Instance.GetAllRequests().Keys;
        int offset = 0;
        foreach (var key in keys)
        {
            terminal.PrintAt(10, offset + 10, key);
            offset++;
        }
    }
}
