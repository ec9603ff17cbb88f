/*
 * Menu item model that carries an icon sprite and an optional highlighted icon. The shorter
 * constructor leaves the highlighted icon null.
 */
using System;
using UnityEngine;

namespace Welbelor.UI
{
    public class UIIconItem : UIMenuItem
    {
        public Sprite Icon;
        public Sprite HighlightedIcon;
        
        public UIIconItem(string id, Sprite icon, Action onSelected) : this(id, icon, null, onSelected) { }

        public UIIconItem(string id, Sprite icon, Sprite highlightedIcon, Action onSelected) : base(id, string.Empty, onSelected)
        {
            Icon = icon;
            HighlightedIcon = highlightedIcon;
        }
    }
}
