/*
 * Generic browser for scene components of one type. Subclasses supply the object list, add filters
 * and then call Initialize, which builds the filter menu from the filters followed by Toggle
 * Selected, Show all and Rebuild list. A menu index below the filter count toggles that filter,
 * and the next three indexes pick the extra actions. The selection keeps objects that every
 * applied filter matches and is rebuilt when a filter toggles or Show all opens the selection
 * menu. There, each pick flips that object's active state until Back returns to the filter menu.
 */
using System.Collections.Generic;
using static DebugMenuSystem;
using UnityEngine;

public abstract class DebugViewFeatures<T> : IDebugView where T : Component
{
    private int _selectedIdx = -1;
    private List<ObjectFilter<T>> _filters = new List<ObjectFilter<T>>();
    private List<T> _currentSelection = new List<T>();
    private TerminalMenu filterMenu;
    private TerminalMenu selectionMenu;
    private bool _repaintNeeded;
    private bool _isBrowsingSelection;

    public abstract string title { get; }
    protected abstract IList<T> GetAllObjects();
    protected abstract void RebuildObjectList();
    public bool isOverlay => false;
    /// <summary>
    /// When false, Render shows "Disabled" and Select calls TryEnable instead of using the menus.
    /// </summary>
    protected virtual bool isAvailable => true;

    public DebugViewFeatures()
    {
        filterMenu = new TerminalMenu("Feature Filter Menu");
        selectionMenu = new TerminalMenu("Feature Selection Menu", 50);
    }

    public void Initialize()
    {
        foreach (var filter in _filters)
        {
            filterMenu.AddOption(filter.DisplayText);
        }

        filterMenu.AddOption("Toggle Selected", 3);
        filterMenu.AddOption("Show all");
        filterMenu.AddOption("Rebuild list");
    }

    protected void AddFilter(ObjectFilter<T> filter)
    {
        _filters.Add(filter);
    }

    public void EnterView()
    {
    }

    public void ExitView()
    {
    }

    public bool HandleEvent(InputEvent evt)
    {
        if (!isAvailable)
        {
            if (evt == InputEvent.Select)
                TryEnable();
            return evt != InputEvent.Back;
        }

        if (_isBrowsingSelection)
        {
            var bInSelectionMenu = SelectionMenuHandleEvent(evt);
            _isBrowsingSelection = bInSelectionMenu;
            // Leaving the selection menu requests a repaint so its leftover text is cleared.
            if (!_isBrowsingSelection) _repaintNeeded = true;
            // Returns true so Back here only closes the selection menu, not the whole view.
            return true;
        }

        var idx = filterMenu.HandleEvent(evt);

        if (idx < _filters.Count && idx >= 0)
        {
            ToggleFilter(_filters[idx]);
        }
        else if (idx == _filters.Count)
        {
            foreach (var feature in _currentSelection)
            {
                // Flips each object from its activeInHierarchy, so an object inactive only because
                // of its parent gets SetActive(true) on itself.
                feature.gameObject.SetActive(!feature.gameObject.activeInHierarchy);
            }
        }
        else if (idx == _filters.Count + 1)
        {
            _isBrowsingSelection = true;
            UpdateSelection();
        } else if (idx == _filters.Count + 2)
        {
            RebuildObjectList();
        }

        return evt != InputEvent.Back;
    }

    private bool SelectionMenuHandleEvent(InputEvent evt)
    {
        var idx = selectionMenu.HandleEvent(evt);
        if (idx >= 0 && idx < _currentSelection.Count)
        {
            _currentSelection[idx].gameObject.SetActive(!_currentSelection[idx].gameObject.activeInHierarchy);
        }

        return evt != InputEvent.Back;
    }

    public void Render(Terminal terminal)
    {
        if (!isAvailable)
        {
            terminal.PrintAt(10, 1, "Disabled");
            return;
        }

        if (_repaintNeeded)
        {
            // Redraws the area from column 28 on, covering the filter values and the selection
            // menu.
            terminal.DrawBox(28, 0, 60, 60, 0, 7);
            _repaintNeeded = false;
        }

        terminal.PrintAt(10, 1, "Filters");
        
        filterMenu.Render(10, 2, terminal);

        // The count sits below the filter menu at row filter count + 11, so one filter puts it on
        // row 12. It is zero-padded to five digits.
        terminal.PrintAt(10, _filters.Count + 11, $"{ _currentSelection.Count:00000} objects.");

        for (int i = 0; i < _filters.Count; i++)
        {
            terminal.PrintAt(28, 4 + i, _filters[i].DisplayValue);
        }

        if (_isBrowsingSelection)
        {
            selectionMenu.Render(40, 2, terminal);
            // ON or OFF marks are drawn only for the visible page of the selection menu, one row
            // each starting at row 4.
            var (start, end) = selectionMenu.GetIndexLimits();
            int idx = 0; 
            for (int i = start; i < end; i++)
            {
                if (i >= _currentSelection.Count) break;
                
                terminal.PrintAt(78, 4 + idx++, _currentSelection[i].gameObject.activeInHierarchy ? "ON " : "OFF");
            }
        }
    }

    private void ToggleFilter(ObjectFilter<T> filter)
    {
        // The repaint flag is taken from the filter before it toggles.
        _repaintNeeded = filter.RequiresRepaint;
        filter.Toggle();
        UpdateSelection();
    }

    private void UpdateSelection()
    {
        var all = GetAllObjects();
        _currentSelection.Clear();
        selectionMenu.Clear();
        foreach (var feature in all)
        {
            // With no filter applied, every object passes.
            var result = true;
            foreach (var filter in _filters)
            {
                if (filter.IsApplied)
                {
                    result &= filter.Matches(feature);
                }
            }

            if (result)
            {
                _currentSelection.Add(feature);
                var sceneName = feature.gameObject.scene.name;
                // Label is the first six characters of the scene name, or fewer for a shorter
                // name, then "/" and the object name; "Forest01" and "Tree" give "Forest/Tree".
                selectionMenu.AddOption($"{sceneName.Substring(0, Mathf.Min(6, sceneName.Length))}/{feature.name}");
            }
        }
    }

    protected virtual void TryEnable()
    {
    }
}
