/*
 * Generic menu item bound to getter and setter delegates, with an edit mode. Select toggles
 * IsBeingModified and fires OnSelected. While editing, Left and Right call OffsetValue, which
 * subclasses define, and Cancel leaves edit mode. Closing the menu always ends editing.
 */
using System;
using UnityEngine;

namespace Welbelor.UI
{
    public class UIParamItem<T> : UIMenuItem
    {
        public Func<T> ValueGetter;
        public Action<T> ValueSetter;

        public UIParamItem(string id, string text, Func<T> valueGetter, Action<T> valueSetter) : base(id, text)
        {
            ValueGetter = valueGetter;
            ValueSetter = valueSetter;
        }

        public override bool ProcessInput(UIInput.InputEvent evt)
        {
            if (evt == UIInput.InputEvent.Select)
            {
                // The state is set before Select, so OnSelected and the listeners see the new
                // mode.
                SetModifiedState(!IsBeingModified);
                Select();
                return true;
            }

            if (IsBeingModified)
            {
                if (evt == UIInput.InputEvent.Left)
                {
                    OffsetValue(false);
                }
                else if (evt == UIInput.InputEvent.Right)
                {
                    OffsetValue(true);
                }
                else if (evt == UIInput.InputEvent.Cancel)
                {
                    SetModifiedState(false);
                    Select();
                }

                // Every event is consumed while editing, including unhandled ones, so nothing else
                // reacts to them.
                return true;
            }

            return false;
        }

        public override void OnMenuClosed()
        {
            base.OnMenuClosed();
            SetModifiedState(false);
        }

        protected virtual void OffsetValue(bool increment)
        {
            
        }
    }
}
