/*
 * Float menu item whose OffsetValue passes a step of +1 or -1 to ValueSetter, not a new value.
 */
using System;

namespace Welbelor.UI
{
    public class UIFloatItem : UIParamItem<float>
    {
        public UIFloatItem(string id, string text, Func<float> valueGetter, Action<float> valueSetter) : base(id, text,
            valueGetter, valueSetter)
        {
        }

        protected override void OffsetValue(bool increment)
        {
            base.OffsetValue(increment);
            ValueSetter(increment ? 1 : -1);
        }
    }
}
