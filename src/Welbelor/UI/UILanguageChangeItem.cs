/*
 * Menu item that runs a callback on select and carries two TMP font assets, for normal and
 * selected display.
 */
using System;
using TMPro;

namespace Welbelor.UI
{
   public class UILanguageChangeItem : UIMenuItem
    {
        public TMP_FontAsset Font;
        public TMP_FontAsset SelectedFont;

        public UILanguageChangeItem(string id, string text, TMP_FontAsset font, TMP_FontAsset selectedFont,
            Action onSelected) : base(id, text, onSelected)
        {
            Font = font;
            SelectedFont = selectedFont;
        }
    }
}
