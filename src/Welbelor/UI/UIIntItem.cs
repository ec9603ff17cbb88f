/*
 * Integer menu item whose OffsetValue hands ValueSetter a step of +1 or -1; UIEnumItem relies on
 * this.
 */
using System;

namespace Welbelor.UI
{
    public class UIIntItem : UIParamItem<int>
    {
        public UIIntItem(string id, string text, Func<int> valueGetter, Action<int> valueSetter) : base(id, text, valueGetter, valueSetter)
        {
        }

        protected override void OffsetValue(bool increment)
        {
            base.OffsetValue(increment);
            ValueSetter(increment ? 1 : -1);
        }
    }
}
