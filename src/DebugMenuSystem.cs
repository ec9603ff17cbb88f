using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The in-game debug menu: a list of pages (IDebugView) drawn on a character Terminal. While the
/// list has focus, Up and Down select a page, Activate (or Select, Right) enters it and Close (or
/// Back, Left) closes the menu. An entered page gets the events, with Activate passed on as Select
/// and Close as Back; when it returns false it is left and the list has focus again. The page
/// titles run down the first columns, the help text sits on the bottom row, and the entered page
/// (or the default page while none is entered) draws beside them from column 10.
/// </summary>
public class DebugMenuSystem
{
    public enum InputEvent
    {
        None,
        Close,
        Activate,
        Back,
        Select,
        Up,
        Down,
        Left,
        Right,
    }

    private const int listWidth = 9;
    private const int listTop = 2;

    private readonly string helpText;
    private readonly List<IDebugView> pending = new List<IDebugView>();
    private IDebugView[] views = new IDebugView[0];
    private IDebugView defaultView;
    private IDebugView shownView;
    private IDebugView activeView;
    private Terminal terminal;
    private int selectedViewIdx;
    private bool menuOpen;
    private bool needsClear;

    public bool isMenuOpen { get { return menuOpen; } }

    /// <summary>
    /// True while an entered page is an overlay, drawn without the menu around it.
    /// </summary>
    public bool isOverlayOpen { get { return menuOpen && activeView != null && activeView.isOverlay; } }

    public DebugMenuSystem(string helpText)
    {
        this.helpText = helpText ?? string.Empty;
    }

    public void SetTerminal(Terminal terminal)
    {
        this.terminal = terminal;
        needsClear = true;
    }

    public Terminal GetTerminal()
    {
        return terminal;
    }

    public void Add(IDebugView view)
    {
        if (view != null && !pending.Contains(view))
        {
            pending.Add(view);
        }
    }

    /// <summary>
    /// The page shown while no page is entered; it is also listed, first unless added before.
    /// </summary>
    public void SetDefaultView(IDebugView view)
    {
        defaultView = view;
        if (view != null && !pending.Contains(view))
        {
            pending.Insert(0, view);
        }
    }

    /// <summary>
    /// Fixes the list of pages added so far; the selection starts on the default page.
    /// </summary>
    public void FinishViews()
    {
        views = pending.ToArray();
        selectedViewIdx = Mathf.Max(System.Array.IndexOf(views, defaultView), 0);
        needsClear = true;
    }

    public int GetSelectedViewIdx()
    {
        return selectedViewIdx;
    }

    public void OpenMenuSystem()
    {
        if (menuOpen)
        {
            return;
        }
        menuOpen = true;
        activeView = null;
        Show(defaultView);
        needsClear = true;
    }

    public void CloseMenuSystem()
    {
        if (!menuOpen)
        {
            return;
        }
        Show(null);
        activeView = null;
        menuOpen = false;
        if (terminal != null)
        {
            terminal.Clear();
        }
    }

    /// <summary>
    /// Returns false when the event closed the menu (or it was not open).
    /// </summary>
    public bool HandleEvent(InputEvent evt)
    {
        if (!menuOpen)
        {
            return false;
        }
        if (evt == InputEvent.None)
        {
            return true;
        }

        if (activeView != null)
        {
            InputEvent viewEvent = evt;
            if (evt == InputEvent.Activate)
            {
                viewEvent = InputEvent.Select;
            }
            else if (evt == InputEvent.Close)
            {
                viewEvent = InputEvent.Back;
            }
            if (!activeView.HandleEvent(viewEvent))
            {
                LeaveView();
            }
            return true;
        }

        switch (evt)
        {
            case InputEvent.Up:
                if (views.Length > 0)
                {
                    selectedViewIdx = selectedViewIdx > 0 ? selectedViewIdx - 1 : views.Length - 1;
                }
                return true;
            case InputEvent.Down:
                if (views.Length > 0)
                {
                    selectedViewIdx = selectedViewIdx < views.Length - 1 ? selectedViewIdx + 1 : 0;
                }
                return true;
            case InputEvent.Activate:
            case InputEvent.Select:
            case InputEvent.Right:
                EnterSelectedView();
                return true;
            case InputEvent.Close:
            case InputEvent.Back:
            case InputEvent.Left:
                CloseMenuSystem();
                return false;
        }
        return true;
    }

    public void Render()
    {
        if (terminal == null || !menuOpen)
        {
            return;
        }
        if (needsClear)
        {
            terminal.Clear();
            needsClear = false;
        }

        if (isOverlayOpen)
        {
            activeView.Render(terminal);
            terminal.SetNormalColor();
            return;
        }

        if (shownView != null)
        {
            shownView.Render(terminal);
        }
        RenderList();
        terminal.SetNormalColor();
        terminal.PrintAt(0, terminal.height - 1, helpText);
    }

    public string ToDebugString()
    {
        string selected = selectedViewIdx < views.Length ? views[selectedViewIdx].title : "-";
        return string.Format("DebugMenuSystem: open: {0} overlay: {1} views: {2} selected: {3} '{4}' entered: '{5}'",
            menuOpen, isOverlayOpen, views.Length, selectedViewIdx, selected, activeView != null ? activeView.title : "-");
    }

    private void EnterSelectedView()
    {
        if (views.Length == 0)
        {
            return;
        }
        IDebugView view = views[selectedViewIdx];
        Show(view);
        activeView = view;
        needsClear = true;
    }

    private void LeaveView()
    {
        activeView = null;
        Show(defaultView);
        needsClear = true;
    }

    /// <summary>
    /// Switches the page drawn beside the list, calling ExitView on the old page and EnterView on
    /// the new one.
    /// </summary>
    private void Show(IDebugView view)
    {
        if (shownView == view)
        {
            return;
        }
        if (shownView != null)
        {
            shownView.ExitView();
        }
        shownView = view;
        if (shownView != null)
        {
            shownView.EnterView();
        }
    }

    private void RenderList()
    {
        terminal.SetNormalColor();
        terminal.PrintAt(0, 0, "DEBUG".PadRight(listWidth));
        for (int i = 0; i < views.Length; i++)
        {
            string title = views[i].title ?? string.Empty;
            if (title.Length > listWidth)
            {
                title = title.Substring(0, listWidth);
            }
            if (views[i] == activeView)
            {
                terminal.SetColor(TerminalColorID.RED, TerminalColorID.YELLOW);
            }
            else if (i == selectedViewIdx && activeView == null)
            {
                terminal.SetColor(TerminalColorID.YELLOW, TerminalColorID.RED);
            }
            else
            {
                terminal.SetNormalColor();
            }
            terminal.PrintAt(0, listTop + i, title.PadRight(listWidth));
        }
        terminal.SetNormalColor();
    }
}
