/*
 * Slider for a UIEnumItem whose options are laid out as labels along the track. An option at index
 * i of Count sits at the normalized position i/(Count-1), for both the handle and the labels. The
 * label widths set the area size and the handle width through GetTotalWidth. Each label shows its
 * localization term when one exists and the literal text otherwise.
 */
using I2.Loc;
using TMPro;
using UnityEngine;

namespace Welbelor.UI
{
    public class UIOptionsSliderControl : UIMenuSliderControl
    {
        [Header("Options Slider")] 
        public float padding;
        
        public RectTransform labelRoot;

        [InstantiateButton("labelRoot")]
        public TextMeshProUGUI labelPrefab;

        private int _lastValue = -1;
        private UIEnumItem _enumItem;

        public override void SetItem(UIMenuItem item)
        {
            // Must be set before base.SetItem, which calls GetTotalWidth, TryGetUpdatedProgress
            // and UpdateCurrentValueText, and each of them reads _enumItem.
            _enumItem = item as UIEnumItem;

            base.SetItem(item);

            if (labelRoot && labelPrefab)
            {
                for (int i = 0; i < _enumItem.Labels.Count; i++)
                {
                    var label = _enumItem.Labels[i];
                    // One label is created for each entry in Labels every time SetItem runs.
                    var newLabel = Instantiate(labelPrefab, labelRoot);
                    var localize = newLabel.GetComponent<Localize>();
                    if (LocalizationManager.GetTermData(label) != null && localize)
                    {
                        localize.SetTerm(label);
                    }
                    else
                    {
                        if (localize)
                        {
                            localize.enabled = false;
                        }

                        newLabel.SetText(_enumItem.Labels[i], true);
                    }

                    var position = newLabel.rectTransform.anchoredPosition;
                    // With 4 values, the labels sit at 0, 1/3, 2/3 and all of _maxX.
                    var normalized = i / (float)(_enumItem.Values.Count - 1);
                    position.x = GetValueX(normalized);
                    newLabel.rectTransform.anchoredPosition = position;
                }

                // Forgets the index stored during base setup, so the next poll while editing
                // counts as a change and redraws.
                _lastValue = -1;
            }
        }

        /// <summary>
        /// Measures each label's displayed text with the value text component. For example, widths
        /// 40, 60 and 50 with padding 10 give an area of 160 and a handle of 70.
        /// </summary>
        protected override float GetTotalWidth(out float maxWidth)
        {
            float totalWidth = 0;
            maxWidth = 0;
            for (int  i = 0; i < _enumItem.Labels.Count; i++)
            {
                var label = _enumItem.Labels[i];
                var isLocalizationTerm = LocalizationManager.GetTermData(label) != null;
                if (isLocalizationTerm)
                {
                    label = LocalizationManager.GetTermTranslation(label);
                }

                var width = _currentValueText.GetPreferredValues(label).x;
                if (width > maxWidth)
                {
                    maxWidth = width;
                }
                totalWidth += width;
            }

            maxWidth += padding;
            return totalWidth + padding;
        }

        protected override string UpdateCurrentValueText(float value)
        {
            // For example, with 4 values, 0.66 × 3 = 1.98 rounds to index 2; the clamp keeps the
            // index within Labels.
            var index = Mathf.Clamp(Mathf.RoundToInt(value * (_enumItem.Values.Count - 1)), 0, _enumItem.Labels.Count - 1);
            return _enumItem.Labels[index];
        }

        protected override bool TryGetUpdatedProgress(out float value)
        {
            if (_enumItem.ValueGetter == null)
            {
                value = -1;
                return false;
            }

            // The value is computed even when the index has not changed; an unlisted enum gives
            // index -1 and a negative value.
            var index = _enumItem.OnGetIntValueIndex();
            value = index / (float)(_enumItem.Values.Count - 1);

            if (index == _lastValue)
            {
                return false;
            }
            
            _lastValue = index;
            return true;
        }
    }
}
