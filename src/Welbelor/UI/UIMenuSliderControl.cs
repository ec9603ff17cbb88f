/*
 * Draws a menu item's value as either a fill image or a slider handle moved along a sliding area,
 * with a label showing the value text. Subclasses provide the value through TryGetUpdatedProgress,
 * the label through UpdateCurrentValueText and an optional content width through GetTotalWidth.
 * SetItem measures the track once and draws the start value. Afterwards, Update polls for changes
 * only while the item is being modified. The content canvas fades and slides in for as long as the
 * item is in that state.
 */
using System;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Welbelor.UI
{
    public class UIMenuSliderControl : UIMenuItemControl
    {
        /// <summary>
        /// Distance the content starts to the left of its rest position before sliding in during
        /// the fade-in.
        /// </summary>
        [SerializeField]
        private float _tweenDisplacementX = 20;
        
        [Header("Progress bar")] 
        [SerializeField] 
        private Image _filledImage;

        [SerializeField]
        private RectTransform _slidingArea;

        [SerializeField] 
        private RectTransform _resizableArea;

        [SerializeField]
        private RectTransform _slider;

        [SerializeField]
        protected TextMeshProUGUI _currentValueText;

        [SerializeField]
        private Localize _localizedText;

        [SerializeField]
        private CanvasGroup _contentCanvas;

        [SerializeField] 
        private CanvasGroup _additionalInfoCanvas;

        private Tween _selectTween;
        private Tween _valueChangeTween;

        /// <summary>
        /// Travel of the handle, equal to the sliding area width minus the handle width; value 0
        /// maps to x 0 and value 1 to _maxX.
        /// </summary>
        private float _maxX;

        public override void SetItem(UIMenuItem item)
        {
            base.SetItem(item);

            if (_slider != null)
            {
                // If AdjustSize resized the area, the layout is rebuilt at once so
                // _slidingArea.rect gives the new width. For example, an area 300 wide and a
                // handle 60 wide give _maxX 240.
                var sliderWidth = _slider.sizeDelta.x;
                if (AdjustSize(out var calculatedWidth))
                {
                    sliderWidth = calculatedWidth;
                    LayoutRebuilder.ForceRebuildLayoutImmediate(_resizableArea);
                }

                var slidingAreaWidth = _slidingArea.rect.width;
                _maxX = slidingAreaWidth - sliderWidth;
            }

            // Immediate mode sets only the alpha, with no sound or movement.
            SetSelected(ItemModel.IsBeingModified, true);

            // The return value is ignored, so whatever value the subclass reports is drawn,
            // snapped instead of tweened.
            TryGetUpdatedProgress(out var value);
            UpdateProgressBar(value, true);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Completes any running fade, then hides the content at once so the control starts
            // hidden when it is shown again.
            _selectTween?.Kill(true);
            SetSelected(false, true);
        }

        protected override void HandleItemSelected()
        {
            base.HandleItemSelected();
            // Animates to match the item's modified state and plays its sound.
            SetSelected(ItemModel.IsBeingModified, false);
        }

        private void SetSelected(bool selected, bool immediate)
        {
            if (immediate)
            {
                _contentCanvas.alpha = selected ? 1 : 0;
                return;
            }
        
            if (selected)
            {
                Audio?.HandleEnterSubmenu();
            }
            else
            {
                Audio?.HandleExitSubmenu();
            }
            
            // Completing the previous tween first puts the content back at rest, so the offset
            // below is applied from rest and not from a position mid-animation.
            _selectTween?.Kill(true);

            if (selected)
            {
                var contentRect = _contentCanvas.GetComponent<RectTransform>();
                var contentTargetPos = contentRect.anchoredPosition;

                // For example, a rest x of 100 jumps to 80 and then slides back to 100 while
                // fading in over 0.2 s. SetUpdate(true) keeps the animation on unscaled time.
                contentTargetPos.x -= _tweenDisplacementX;
                contentRect.anchoredPosition = contentTargetPos;
                
                _selectTween = DOTween.Sequence()
                    .Append(_contentCanvas.DOFade(1, 0.2f))
                    .Join(contentRect.DOAnchorPosX(contentRect.anchoredPosition.x + _tweenDisplacementX, 0.2f))
                    .SetEase(Ease.OutQuad)
                    .SetUpdate(true);
            }
            else
            {
                _selectTween = _contentCanvas.DOFade(0, 0.2f).SetEase(Ease.OutQuad).SetUpdate(true);
            }
        }

        private void Update()
        {
            // Polled every frame, but only while the item is being edited; a change plays the
            // value-modified sound.
            if (!ItemModel.IsBeingModified)
            {
                return;
            }

            if (!TryGetUpdatedProgress(out var value))
            {
                return;
            }
            
            if (Audio)
            {
                Audio.HandleItemValueModified();
            }

            UpdateProgressBar(value, false);
        }

        private void UpdateProgressBar(float value, bool immediate)
        {
            // A fill image takes precedence. The handle, the label and _maxX are used only when
            // there is no fill image.
            if (_filledImage != null)
            {
                _filledImage.fillAmount = value;
            }
            else if (_slider != null)
            {
                var target = _slider.anchoredPosition;
                target.x = GetValueX(value);

                var localizedTextTerm = false;

                if (_localizedText)
                {
                    var term = UpdateCurrentValueText(value);
                    var termData = LocalizationManager.GetTermData(term);
                    // If the text is a known localization term, the Localize component shows its
                    // translation. Otherwise the component is disabled so it cannot overwrite the
                    // raw text written below.
                    if (termData != null)
                    {
                        _localizedText.enabled = true;
                        _localizedText.SetTerm(term);
                        localizedTextTerm = true;
                    }
                    else
                    {
                        _localizedText.enabled = false;
                    }
                }

                if (!localizedTextTerm)
                {
                    _currentValueText.text = UpdateCurrentValueText(value);
                }

                if (immediate)
                {
                    _slider.anchoredPosition = target;
                }
                else
                {
                    // Killing the running tween lets quick steps restart from the handle's current
                    // position.
                    _valueChangeTween?.Kill();
                    _valueChangeTween = _slider.DOAnchorPos(target, 0.1f).SetEase(Ease.OutQuad).SetUpdate(true);
                }
            }
        }

        protected float GetValueX(float value)
        {
            // Mathf.Lerp clamps value to 0..1, so 0.5 with _maxX 240 gives 120.
            return Mathf.Lerp(0, _maxX, value);
        }

        // Attempts to adjust size to text content, if possible.
        private bool AdjustSize(out float maxWidth)
        {
            // Only a positive width from GetTotalWidth resizes the area. The base returns 0, so
            // without an override the handle keeps its own width.
            if (_resizableArea != null)
            {
                var totalWidth = GetTotalWidth(out maxWidth);
                if (totalWidth > 0)
                {
                    var size = _resizableArea.sizeDelta;
                    size.x = totalWidth;
                    _resizableArea.sizeDelta = size;
                    return true;
                }
            }

            maxWidth = 0;
            return false;
        }

        /// <summary>
        /// Subclasses return the area width and put the handle width in maxWidth.
        /// </summary>
        protected virtual float GetTotalWidth(out float maxWidth)
        {
            maxWidth = 0;
            return 0;
        }
        
        protected virtual string UpdateCurrentValueText(float value)
        {
            return String.Empty;
        }

        /// <summary>
        /// By default no change is reported and the value is -1.
        /// </summary>
        protected virtual bool TryGetUpdatedProgress(out float value)
        {
            value = -1;
            return false;
        }

        public void ShowAdditionalInfoCanvas(bool show)
        {
            // Changes only the alpha and does nothing when no canvas is assigned.
            if (_additionalInfoCanvas)
            {
                _additionalInfoCanvas.alpha = show ? 1f : 0f;
            }
        }
    }
}
