/*
 * Boolean menu item with two modes. With ToggleOnSelect, Select flips the value at once. Otherwise
 * Select enters or leaves edit mode; while editing, Left and Right write fixed values and Cancel
 * exits. ValueSetter is not set by the constructor and must be assigned before any input writes.
 */
using System;

namespace Welbelor.UI
{
    public class UIToggleItem : UIMenuItem
    {
        public Func<bool> ValueGetter;
        public Action<bool> ValueSetter;
        public bool RightIsOn;
        public bool ToggleOnSelect;

        public UIToggleItem(string id, string text, Func<bool> valueGetter) : base(id, text)
        {
            ValueGetter = valueGetter;
        }

        public override bool ProcessInput(UIInput.InputEvent evt)
        {
            if (evt == UIInput.InputEvent.Select)
            {
                if (ToggleOnSelect)
                {
                    ValueSetter(!ValueGetter());
                    return true;
                }

                SetModifiedState(!IsBeingModified);
                Select();
                
                return true;
            }

            if (IsBeingModified)
            {
                if (evt == UIInput.InputEvent.Left)
                {
                    // With RightIsOn true, Left writes false and Right writes true; with RightIsOn
                    // false the two sides are swapped.
                    ValueSetter(!RightIsOn);
                }
                else if (evt == UIInput.InputEvent.Right)
                {
                    ValueSetter(RightIsOn);
                }
                else if (evt == UIInput.InputEvent.Cancel)
                {
                    SetModifiedState(false);
                    Select();
                }

                return true;
            }

            // The base handles only Select, which has already returned above, so other events
            // outside edit mode return false.
            return base.ProcessInput(evt);
        }
    }
}
