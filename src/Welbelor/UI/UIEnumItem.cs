/*
 * Adapts an enum setting to the integer stepping of its base class. The int getter reports the
 * current enum's numeric value. The int setter treats its argument as a step, finds the current
 * enum's position in Values, and writes the neighbouring entry through the enum setter. WrapAround
 * chooses between wrapping around the list and clamping at its ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Welbelor.UI
{
    public class UIEnumItem : UIIntItem
    {
        public IList<Enum> Values;
        public IList<string> Labels;
        public bool WrapAround;

        private Func<Enum> _enumValueGetter;
        private Action<Enum> _enumValueSetter;

        public UIEnumItem(string id, string text, Func<Enum> valueGetter, Action<Enum> valueSetter, IList<Enum> values, IList<string> labels) : base(id, text, null, null)
        {
            ValueGetter = OnGetIntValue;
            ValueSetter = OnSetIntValue;

            _enumValueGetter = valueGetter;
            _enumValueSetter = valueSetter;

            Values = values;
            Labels = labels;
        }

        private int OnGetIntValue()
        {
            return Convert.ToInt32(_enumValueGetter());
        }

        /// <summary>
        /// Returns the position in Values of the current enum, compared with Equals, or -1 when it
        /// is not listed. The options slider uses this to place its handle.
        /// </summary>
        public int OnGetIntValueIndex()
        {
            var enumValue = _enumValueGetter();
            
            for (var i = 0; i < Values.Count; i++)
            {
                if (Values[i].Equals(enumValue))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Receives +1 or -1 from the base OffsetValue. With wrapping, Count 3, index 2 and +1
        /// gives (2+1+3)%3 = 0. Without wrapping, index 0 and -1 clamps to 0.
        /// </summary>
        private void OnSetIntValue(int increment)
        {
            var index = OnGetIntValueIndex();
            if (WrapAround)
            {
                _enumValueSetter(Values[(index + increment + Values.Count) % Values.Count]);
            }
            else
            {
                _enumValueSetter(Values[Mathf.Clamp(index + increment, 0, Values.Count - 1)]);
            }
        }
    }
}
