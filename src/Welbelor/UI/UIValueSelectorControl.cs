/*
 * A stepped value picker with one indicator per option: Left/Right moves a clamped current index,
 * scales up the current indicator, moves a marker object under it, updates the label text and
 * raises OnValueUpdated. Initialize must run first, because it creates the indicator array that
 * the other methods index.
 */
using System;
using DG.Tweening;
using InControl;
using TMPro;
using UnityEngine;
using Color = UnityEngine.Color;

namespace Welbelor.UI
{
    public class UIValueSelectorControl : MonoBehaviour
    {
        [SerializeField] private GameObject _indicatorPrefab;

        [SerializeField] private RectTransform _indicatorRoot;

        [SerializeField] private TextMeshProUGUI _valueTextControl;

        [Header("Appearance")]
        [SerializeField]private float _currentLevelIndicatorScale;

        [SerializeField] private GameObject _currentIndicatorObject;

        private GameObject[] _indicators;

        /// <summary>
        /// One label per option, indexed by CurrentValue; it stays null until SetValueTexts gets an
        /// array of the same length as the indicators.
        /// </summary>
        private string[] _valueTexts;

        
        public event Action OnValueUpdated;

        public int CurrentValue {
            get;
            private set;
        }

        /// <summary>
        /// startingValue is not clamped; if it is out of range, no indicator is scaled. The marker
        /// object is placed only on the first RefreshVisuals or move.
        /// </summary>
        public void Initialize(int optionCount, int startingValue = 0)
        {
            _indicators = new GameObject[optionCount];

            CurrentValue = startingValue;

            for (int i = 0; i < optionCount; i++)
            {
                GameObject indicator = Instantiate(_indicatorPrefab, _indicatorRoot);
                _indicators[i] = indicator;

                if (i == CurrentValue)
                    indicator.transform.localScale = Vector3.one * _currentLevelIndicatorScale;
            }

            // Forces layout right away, so the new indicators have positions this frame.
            Canvas.ForceUpdateCanvases();
        }

        public void SetValueTexts(string[] texts)
        {
            // A length mismatch, or a call before Initialize, is silently ignored and keeps any
            // earlier texts.
            if (_indicators == null || texts.Length != _indicators.Length)
                return;

            _valueTexts = texts;

            UpdateText();
        }

        public void UpdateControl()
        {
            // Only Left and Right are consumed; every other event is left for other controls.
            switch (UIInput.GetInputEvent())
            {
                case UIInput.InputEvent.Left:
                    MoveSelector(-1);
                    UIInput.Consume();
                    break;
                case UIInput.InputEvent.Right:
                    MoveSelector(1);
                    UIInput.Consume();
                    break;
            }
        }

        public void RefreshVisuals()
        {
            UpdateIndicatorsScale();
            UpdateText();
        }

        private void MoveSelector(int offset)
        {
            // Clamps rather than wraps: pressing Left at 0 keeps 0, yet still refreshes the
            // visuals and raises the event.
            CurrentValue = Mathf.Clamp(CurrentValue + offset, 0, _indicators.Length - 1);

            RefreshVisuals();
            
            OnValueUpdated?.Invoke();
        }

        private void UpdateIndicatorsScale()
        {
            for (int i = 0; i < _indicators.Length; i++)
            {
                if (i == CurrentValue)
                {
                    _indicators[i].transform.localScale = Vector3.one * _currentLevelIndicatorScale;
                    // Setting parent keeps the marker's world position, so the next line zeroes
                    // its local position to center it on the indicator.
                    _currentIndicatorObject.transform.parent = _indicators[i].transform;
                    _currentIndicatorObject.transform.localPosition = Vector3.zero;
                }
                else
                {
                    _indicators[i].transform.localScale = Vector3.one;
                }
            }
        }

        private void UpdateText()
        {
            if (_valueTexts == null || _valueTextControl == null)
                return;
            
            _valueTextControl.text = _valueTexts[CurrentValue];
        }
    }
}
