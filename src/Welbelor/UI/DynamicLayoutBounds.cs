/*
 * Runs in edit mode as well as play mode. Each frame it watches the rect size on the other axis
 * and switches the LayoutElement's preferred width or height between its starting value and
 * _targetAdjustmentValue. The parent layout is rebuilt whenever a switch happens. The gap between
 * _minValue and _maxValue keeps the size from flipping back and forth every frame.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Welbelor.UI
{
    [RequireComponent(typeof(LayoutElement))]
    [ExecuteInEditMode]
    public class DynamicLayoutBounds : MonoBehaviour
    {
        [SerializeField] private Mode _mode;
        [SerializeField, FormerlySerializedAs("_minHeight")] private float _minValue;
        [SerializeField, FormerlySerializedAs("_maxHeight")] private float _maxValue;
        [SerializeField, FormerlySerializedAs("_adjustedWidth")] private float _targetAdjustmentValue;

        /// <summary>
        /// Preferred size captured in Start and restored on reset.
        /// </summary>
        private float _targetOriginalValue;

        private LayoutElement _element;
        private RectTransform _rectTransform;
        private LayoutGroup _parentLayout;


        // Start is called before the first frame update
        void Start()
        {
            _element = GetComponent<LayoutElement>();
            _parentLayout = GetComponentInParent<LayoutGroup>();
            _rectTransform = GetComponent<RectTransform>();

            // The start value is read from the dimension that the mode adjusts.
            _targetOriginalValue = _mode == Mode.AdjustWidth ? _element.preferredWidth : _element.preferredHeight;
            UpdateSize();
        }

        void Update()
        {
            UpdateSize();
        }

        /// <summary>
        /// Rebuilds the layout only on frames where a preferred size actually changed.
        /// </summary>
        private void UpdateSize()
        {
            bool adjusted = false, adjust, reset;
            if (_mode == Mode.AdjustWidth)
            {
                // Example in AdjustWidth, with max 200, min 100, target 400 and original 300: a
                // height of 250 with width 300 sets the width to 400. A height of 150 changes
                // nothing. A height of 90 with width 400 resets the width to 300.
                adjust = _rectTransform.sizeDelta.y > _maxValue && _element.preferredWidth < _targetAdjustmentValue;
                reset = _rectTransform.sizeDelta.y < _minValue && _element.preferredWidth > _targetOriginalValue;
            }
            else
            {
                // AdjustHeight mirrors this, using the rect width as the trigger and changing the
                // preferred height.
                adjust = _rectTransform.sizeDelta.x > _maxValue && _element.preferredHeight < _targetAdjustmentValue;
                reset = _rectTransform.sizeDelta.x < _minValue && _element.preferredHeight > _targetOriginalValue;
            }
            if (adjust)
            {
                if (_mode == Mode.AdjustWidth)
                    _element.preferredWidth = _targetAdjustmentValue;
                else
                    _element.preferredHeight = _targetAdjustmentValue;
                adjusted = true;
            }
            else if (reset)
            {
                if (_mode == Mode.AdjustWidth)
                    _element.preferredWidth = _targetOriginalValue;
                else
                    _element.preferredHeight = _targetOriginalValue;
                adjusted = true;
            }

            if (adjusted)
            {
                // Rebuilds now so the new preferred size applies this frame instead of at the next
                // layout pass.
                LayoutRebuilder.ForceRebuildLayoutImmediate(_parentLayout.transform as RectTransform);
            }
        }

        private enum Mode
        {
            AdjustWidth,
            AdjustHeight,
        }
    }
}
