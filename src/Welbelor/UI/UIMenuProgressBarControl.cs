/*
 * Slider display for a float item that polls the item's getter. A change is reported only when the
 * read value differs from the last one, and the value is shown as a rounded integer after
 * multiplying.
 */
using System;
using UnityEngine;

namespace Welbelor.UI
{
    public class UIMenuProgressBarControl : UIMenuSliderControl
    {
        [SerializeField]
        private int _valueMultiplier = 100;

        private Func<float> _valueGetter;
        /// <summary>
        /// Starts at -1, so the first read of any value from 0 to 1 counts as a change.
        /// </summary>
        private float _lastValue = -1;

        public override void SetItem(UIMenuItem item)
        {
            // The item must be a UIFloatItem. The getter is stored before base.SetItem because the
            // base calls TryGetUpdatedProgress during setup.
            _valueGetter = (item as UIFloatItem).ValueGetter;

            base.SetItem(item);
        }

        protected override string UpdateCurrentValueText(float value)
        {
            // For example, 0.456 with the multiplier 100 gives 45.6, which rounds to "46".
            return Mathf.RoundToInt(value * _valueMultiplier).ToString();
        }

        protected override bool TryGetUpdatedProgress(out float value)
        {
            if (_valueGetter == null)
            {
                value = -1;
                return false;
            }

            value = _valueGetter();

            if (value == _lastValue)
            {
                return false;
            }
            
            _lastValue = value;
            return true;
        }
    }
}
