/*
 * Scene loading monitor that shows a three-option report menu, the loading system's status, and a
 * status and name grid for every scene zone. The constructor registers the view with the dynamic
 * loading system. That system calls Initialize with the zone list and then UpdateStatus as scenes
 * change. Items are kept sorted by name, and a mapping converts the system's zone index into the
 * sorted slot. Enum names are padded once so the status column lines up. Input is ignored while a
 * loading or culling report is being written.
 */
using System;
using System.Collections.Generic;
using static DebugMenuSystem;
using Welbelor.DynamicLoading;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class DebugViewDynamicLoading : IDebugView
{
    private TerminalMenu configMenu;
    private MutableString mstr = new MutableString(50);
    private bool _initialized;
    private SceneLoadingDebugItem[] _items;
    private int[] _sortedIndexMapping;
    private string[] SceneLoadingStatusString;
    private string[] DynamicLoadingSystemStatusString;
    /// <summary>
    /// Grid layout: at most 50 rows per column, with each column 70 characters wide.
    /// </summary>
    private int colWidth = 70;
    private int maxRows = 50;

    public string title => "Scenes";
    public bool isOverlay => false;
    public bool Initialized => _items != null;

    public DebugViewDynamicLoading()
    {
        configMenu = new TerminalMenu("Dynamic Loading");

        configMenu.AddOption("Current Report");
        configMenu.AddOption("Full Report");
        configMenu.AddOption("Culling Report");

        Globals.instance.dynamicLoadingSystem.AssignDebugView(this);

        // Padded to 8 so every status fills the gap before names, which start 10 columns further
        // right.
        SceneLoadingStatusString = Enum.GetNames(typeof(SceneLoadingStatus));
        for (int i = 0; i < SceneLoadingStatusString.Length; i++)
        {
            SceneLoadingStatusString[i] = SceneLoadingStatusString[i].PadRight(8);
        }

        DynamicLoadingSystemStatusString = Enum.GetNames(typeof(DynamicLoadingSystemStatus));
        for (int i = 0; i < DynamicLoadingSystemStatusString.Length; i++)
        {
            DynamicLoadingSystemStatusString[i] = DynamicLoadingSystemStatusString[i].PadRight(15);
        }
    }

    public void EnterView()
    {
    }

    public void ExitView()
    {
    }

    /// <summary>
    /// Sorts the items by scene file name, then records for each zone index its sorted position.
    /// For example, zones "B" and "A" sort to A, B and give the mapping [1, 0]. Zones with the same
    /// file name all map to the first match, so they share one row.
    /// </summary>
    public void Initialize(List<SceneRequiredZone> sceneZones)
    {
        _items = new SceneLoadingDebugItem[sceneZones.Count];
        _sortedIndexMapping = new int[sceneZones.Count];
        for (int i = 0; i < sceneZones.Count; i++)
        {
            _items[i] = new SceneLoadingDebugItem {SceneName = System.IO.Path.GetFileNameWithoutExtension(sceneZones[i].ScenePath), Status = SceneLoadingStatus.None};
        }

        Array.Sort(_items, SceneItemComparer);
        
        for (int i = 0; i < sceneZones.Count; i++)
        {
            _sortedIndexMapping[i] = Array.FindIndex(_items, (x) => x.SceneName == System.IO.Path.GetFileNameWithoutExtension(sceneZones[i].ScenePath));
        }
    }

    private int SceneItemComparer(SceneLoadingDebugItem item1, SceneLoadingDebugItem item2)
    {
        return item1.SceneName.CompareTo(item2.SceneName);
    }

    public void UpdateStatus(int index, SceneLoadingStatus status)
    {
        // Updates that arrive before Initialize, or with an index past the end, are dropped.
        if (_items == null || index >= _items.Length)
        {
            return;
        }

        index = _sortedIndexMapping[index];
        _items[index].Status = status;
    }

    public bool HandleEvent(InputEvent evt)
    {
        // Returning true for every event while a report is being written keeps the view open and
        // ignores navigation.
        if (Globals.instance.dynamicLoadingSystem.Status == DynamicLoadingSystemStatus.WritingReport ||
            Globals.cullingManager.IsWritingReport)
        {
            return true;
        }

        switch (evt)
        {
            case InputEvent.Up:
            case InputEvent.Down:
                configMenu.HandleEvent(evt);
                break;
            case InputEvent.Select:
                return OnOptionSelected(configMenu.HighlightedIdx);
            default:
                return evt != InputEvent.Back;
        }

        return evt != InputEvent.Back;
    }

    /// <summary>
    /// Acts only when the system status is Initialized. Option 0 writes the loading report and
    /// returns false. Options 1 and 2 start a load and unload pass over all scenes or a culling
    /// report, and return true.
    /// </summary>
    private bool OnOptionSelected(int index)
    {
        if (Globals.instance.dynamicLoadingSystem.Status != DynamicLoadingSystemStatus.Initialized)
        {
            return true;
        }

        switch (index)
        {
            case 0:
                DynamicSceneLoadingSetup.WriteDynamicLoadingReport();
                return false;
            case 1:
                Globals.instance.dynamicLoadingSystem.DebugLoadAndUnloadAllScenes();
                return true;
            case 2:
                Globals.cullingManager.GenerateCullingReport();
                return true;
            default:
                return true;
        }
    }

    public void Render(Terminal terminal)
    {
        configMenu.Render(10, 2, terminal);
        var status = Globals.instance.dynamicLoadingSystem.Status;
        
        if(status != DynamicLoadingSystemStatus.Initialized &&
           status != DynamicLoadingSystemStatus.WritingReport)
        {
            terminal.SetErrorColor();
        }
        else
        {
            terminal.SetColor(0, 4);
        }
        // Indexing by the integer value works because Enum.GetNames returns names in value order,
        // provided the values run 0, 1, 2 with no gaps.
        terminal.PrintAt(10, 10, DynamicLoadingSystemStatusString[(int) status]);
        
        if (_items == null)
        {
            return;
        }

        var minRows = Mathf.Min(_items.Length, maxRows);
        
        for (int i = 0; i < _items.Length; i++)
        {
            // Column is i / 50 and row is the remainder: i = 57 gives column 1, row 7, so its
            // status is drawn at x 100, y 9 and its name at x 110.
            int column = maxRows > 0 ? i / maxRows : 0;
            int row = i - column * maxRows;
            mstr.Clear();

            // Loaded scenes use color 3 and every other status uses color 5.
            terminal.SetColor(_items[i].Status == SceneLoadingStatus.Loaded ? 3u : 5u, 1);
            mstr.Add(SceneLoadingStatusString[(int)_items[i].Status]);
            terminal.PrintAt(30 + column * colWidth, row + 2, mstr);
        }
        
        terminal.SetColor(0, 1);
        
        for (int i = 0; i < _items.Length; i++)
        {
            int column = maxRows > 0 ? i / maxRows : 0;
            int row = i - column * maxRows;
            mstr.Clear();
            mstr.Add(_items[i].SceneName);
            terminal.PrintAt(40 + column * colWidth, row + 2, mstr);
        }
    }
    
    /// <summary>
    /// One grid row: a scene file name without extension and its latest loading status.
    /// </summary>
    public class SceneLoadingDebugItem
    {
        public string SceneName;
        public SceneLoadingStatus Status;
    }
}
