using System.Collections.Generic;
using UnityEngine;
using static DebugMenuSystem;

/// <summary>
/// A titled list of options drawn on a Terminal with one highlighted option. Up and Down move the
/// highlight (wrapping around), Left and Right move it a page, Select or Activate choose it.
/// Render puts the title at (x, y) and the options from row y + 2; an option added with space n
/// has n blank rows above it (SEPARATOR gives one). A menu made with maxVisible shows at most that
/// many options and scrolls with the highlight.
/// </summary>
public class TerminalMenu
{
    public const int NONE = 0;
    public const int SEPARATOR = 1;

    private readonly string title;
    private readonly int maxVisible;
    private readonly List<string> options = new List<string>();
    private readonly List<int> spaces = new List<int>();
    private int highlightedIdx;
    private int firstVisible;
    private int optionWidth;

    public int HighlightedIdx { get { return highlightedIdx; } }
    public int optionCount { get { return options.Count; } }

    public TerminalMenu(string title) : this(title, 0)
    {
    }

    /// <summary>
    /// maxVisible 0 shows every option.
    /// </summary>
    public TerminalMenu(string title, int maxVisible)
    {
        this.title = title ?? string.Empty;
        this.maxVisible = maxVisible;
    }

    public void AddOption(string text, int space = NONE)
    {
        text = text ?? string.Empty;
        options.Add(text);
        spaces.Add(Mathf.Max(space, 0));
        optionWidth = Mathf.Max(optionWidth, text.Length);
    }

    public void Clear()
    {
        options.Clear();
        spaces.Clear();
        highlightedIdx = 0;
        firstVisible = 0;
        optionWidth = 0;
    }

    /// <summary>
    /// Returns the highlighted index when an option is chosen (Select or Activate), else -1.
    /// </summary>
    public int HandleEvent(InputEvent evt)
    {
        int count = options.Count;
        if (count == 0)
        {
            return -1;
        }
        switch (evt)
        {
            case InputEvent.Up:
                highlightedIdx = highlightedIdx > 0 ? highlightedIdx - 1 : count - 1;
                break;
            case InputEvent.Down:
                highlightedIdx = highlightedIdx < count - 1 ? highlightedIdx + 1 : 0;
                break;
            case InputEvent.Left:
                highlightedIdx = Mathf.Max(highlightedIdx - PageSize(), 0);
                break;
            case InputEvent.Right:
                highlightedIdx = Mathf.Min(highlightedIdx + PageSize(), count - 1);
                break;
            case InputEvent.Select:
            case InputEvent.Activate:
                return highlightedIdx;
        }
        ScrollToHighlight();
        return -1;
    }

    /// <summary>
    /// The range of options drawn by Render: start inclusive, end exclusive.
    /// </summary>
    public (int, int) GetIndexLimits()
    {
        int end = maxVisible > 0 ? Mathf.Min(firstVisible + maxVisible, options.Count) : options.Count;
        return (firstVisible, end);
    }

    /// <summary>
    /// Blank rows Render puts above option idx, counted from the first drawn option.
    /// </summary>
    public int GetOptionSpace(int idx)
    {
        int space = 0;
        for (int i = firstVisible; i <= idx && i < spaces.Count; i++)
        {
            space += spaces[i];
        }
        return space;
    }

    public void Render(int x, int y, Terminal terminal)
    {
        terminal.SetNormalColor();
        terminal.PrintAt(x, y, title);

        var (start, end) = GetIndexLimits();
        int row = y + 2;
        for (int i = start; i < end; i++)
        {
            row += spaces[i];
            if (i == highlightedIdx)
            {
                terminal.SetColor(TerminalColorID.YELLOW, TerminalColorID.RED);
            }
            else
            {
                terminal.SetNormalColor();
            }
            // Padding every option to the widest one keeps the highlight bar even and overwrites
            // longer options drawn there before.
            terminal.PrintAt(x, row, options[i].PadRight(optionWidth));
            row++;
        }
        terminal.SetNormalColor();
    }

    private int PageSize()
    {
        return maxVisible > 0 ? maxVisible : 10;
    }

    private void ScrollToHighlight()
    {
        if (maxVisible <= 0)
        {
            firstVisible = 0;
            return;
        }
        if (highlightedIdx < firstVisible)
        {
            firstVisible = highlightedIdx;
        }
        else if (highlightedIdx >= firstVisible + maxVisible)
        {
            firstVisible = highlightedIdx - maxVisible + 1;
        }
    }
}
