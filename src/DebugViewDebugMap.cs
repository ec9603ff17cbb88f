/*
 * Each Render rebuilds one reused text buffer from all maps and hands it to the terminal's column
 * printer. Reading the maps by index makes a sorted map sort itself first. The page keeps no state
 * of its own beyond the map list.
 */
using System.Collections.Generic;
using static DebugMenuSystem;

/// <summary>
/// Debug page listing the entries of every added DebugMap as "key : value" under the map's name,
/// in 60-wide columns.
/// </summary>
public class DebugViewDebugMap : IDebugView
{
    private const int left = 10;
    private const int top = 2;
    private const int columnWidth = 60;
    private const int keyWidth = 30;

    private readonly List<DebugMap> maps = new List<DebugMap>();
    private readonly MutableString mstr = new MutableString(4096);

    public string title => "DebugMap";
    public bool isOverlay => false;

    public void AddDebugMap(DebugMap map)
    {
        if (map != null && !maps.Contains(map))
        {
            maps.Add(map);
        }
    }

    public void EnterView()
    {
    }

    public void ExitView()
    {
    }

    public bool HandleEvent(InputEvent evt)
    {
        // Back returns false, which makes the menu leave this page; any other event keeps it
        // entered.
        return evt != InputEvent.Back;
    }

    public void Render(Terminal terminal)
    {
        mstr.Clear();
        for (int m = 0; m < maps.Count; m++)
        {
            DebugMap map = maps[m];
            if (m > 0)
            {
                // Puts a blank line between maps.
                mstr.Add("\n\n");
            }
            mstr.Add("[");
            mstr.Add(map.name);
            mstr.Add("]");
            for (int i = 0, n = map.count; i < n; i++)
            {
                mstr.Add("\n");
                mstr.AddStringFixed(map.GetKey(i), keyWidth);
                mstr.Add(": ");
                mstr.Add(map.GetValue(i));
            }
        }
        terminal.SetNormalColor();
        // Rows run from row 2 and stop short of the bottom two, the last of which holds the menu's
        // help text; a 40-row terminal gives 36 rows.
        terminal.PrintColumns(left, top, columnWidth, terminal.height - top - 2, mstr);
    }
}
