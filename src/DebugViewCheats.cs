/*
 * Menu of cheat methods. The constructor flattens each cheat's method names into one list and adds
 * a menu option "TypeName.Method" for each, so menu index and list index stay aligned. Navigation
 * events move the highlight and record it as the selection. Select then finds the method by name
 * on the cheat's live reference through reflection and invokes it with no arguments, and Back
 * clears the selection.
 */
using System.Collections.Generic;
using System.Reflection;
using static DebugMenuSystem;
using UnityEngine;

public class DebugViewCheats : IDebugView
{
    /// <summary>
    /// Lets reflection find public and non-public instance methods by name.
    /// </summary>
    private const BindingFlags bindingFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.InvokeMethod;
    private MutableString mstr;
    private TerminalMenu cheatMenu;
    private object[] emptyParams = new object[0];
    private List<CheatItem> items = new List<CheatItem>();
    /// <summary>
    /// -1 means nothing is selected, so Select does nothing until a navigation event has set a
    /// highlight.
    /// </summary>
    private int selectedItemIdx = -1;
    
    public string title => "Cheats";
    public bool isOverlay => false;

    public DebugViewCheats(CheatSystem.Cheat[] cheats)
    {
        mstr = new MutableString(800);

        cheatMenu = new TerminalMenu("Config Menu");

        for (int i = 0, count = cheats.Length; i < count; i++)
        {
            var cheat = cheats[i];
            for (int j = 0, methods = cheat.methods.Length; j < methods; j++)
            {
                var item = new CheatItem();
                item.cheat = cheat;
                item.methodName = cheat.methods[j];
                items.Add(item);
                string itemName = cheat.typeName + "." + item.methodName;
                cheatMenu.AddOption(itemName);
            }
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
        switch (evt)
        {
            case InputEvent.Up:
            case InputEvent.Down:
            case InputEvent.Left:
            case InputEvent.Right:
                cheatMenu.HandleEvent(evt);
                selectedItemIdx = cheatMenu.HighlightedIdx;
                break;
        }
        if (selectedItemIdx != -1)
        {
            switch (evt)
            {
                case InputEvent.Back:
                    selectedItemIdx = -1;
                    break;
                case InputEvent.Select:
                    InvokeCheat(selectedItemIdx);
                    break;
            }
        }
        return (evt != InputEvent.Back);
    }

    /// <summary>
    /// GetMethod yields null when no matching instance method exists, and the method must take no
    /// parameters because it is invoked with an empty argument array.
    /// </summary>
    private void InvokeCheat(int idx)
    {
        var item = items[idx];
        var o = item.cheat.GetReference();
        var method = o.GetType().GetMethod(item.methodName, bindingFlags);
        method.Invoke(o, emptyParams);
    }

    public void Render(Terminal terminal)
    {
        cheatMenu.Render(10, 2, terminal);
    }

    private class CheatItem
    {
        public CheatSystem.Cheat cheat;
        public string methodName;
    }
}
