/*
 * Displays a UIToggleItem. Lists of on and off graphics and an optional knob follow the item's
 * boolean getter, which is polled each frame while the item toggles on select or is being
 * modified. The content canvas is fully visible or dimmed to _hiddenAlpha. That change is animated
 * when the item's modified state changes and immediate during setup and disable. SetItem
 * subscribes to the modified-state event and OnDisable unsubscribes.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace Welbelor.UI
{
    public class UIMenuToggleControl : UIMenuItemControl
    {
        [SerializeField]
        private KnobToggle _knobToggle;

        [SerializeField]
        private GameObject[] _onGraphics;

        [SerializeField]
        private GameObject[] _offGraphics;

        [SerializeField]
        private CanvasGroup _contentCanvas;

        [SerializeField] 
        private float _hiddenAlpha = 0.2f;

        [SerializeField] 
        private float _tweenDisplacementX = 20;

        private bool _lastGetterValue;
        private Func<bool> _getter;
        private UIToggleItem _itemModel;

        private Tween _selectTween;

        public override void SetItem(UIMenuItem item)
        {
            base.SetItem(item);

            // The item must be a UIToggleItem, since its getter is read right away.
            _itemModel = item as UIToggleItem;

            _getter = _itemModel.ValueGetter;
            // The current value is cached so Update reacts only to later changes, and the graphics
            // are drawn instantly to match it.
            _lastGetterValue = _itemModel.ValueGetter();
            
            _itemModel.OnModifiedStateChanged += HandleSelected;

            // Toggle-on-select items start fully visible; others start dimmed.
            SetSelected(_itemModel.ToggleOnSelect, true);
            UpdateGraphics(_lastGetterValue, true);
        }
        
        protected override void OnDisable()
        {
            base.OnDisable();
            
            if (_itemModel != null)
            {
                _itemModel.OnModifiedStateChanged -= HandleSelected;
            }
            
            SetSelected(false, true);
        }

        protected override void HandleLocked(bool locked)
        {
            base.HandleLocked(locked);

            // After the base handles locking, the content alpha copies the main graphic's alpha.
            _contentCanvas.alpha = MainGraphic.color.a;
        }
        
        private void HandleSelected(bool selected)
        {
            SetSelected(selected, false);
        }
        
        private void SetSelected(bool selected, bool immediate)
        {
            if (immediate)
            {
                // Immediate mode sets only the alpha, with no sound or movement.
                _contentCanvas.alpha = selected ? 1 : _hiddenAlpha;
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
            
            // Completing the running tween returns the content to rest before it is offset again.
            _selectTween?.Kill(true);

            if (selected)
            {
                var contentRect = _contentCanvas.GetComponent<RectTransform>();
                var contentTargetPos = contentRect.anchoredPosition;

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
                // Fades to _hiddenAlpha, not to 0, so the content stays faintly visible.
                _selectTween = _contentCanvas.DOFade(_hiddenAlpha, 0.2f).SetEase(Ease.OutQuad).SetUpdate(true);
            }
        }

        private void Update()
        {
            // Reads as _getter == null || (!ToggleOnSelect && !IsBeingModified). Toggle-on-select
            // items are polled all the time, and the others only while they are being edited.
            if (_getter == null || !_itemModel.ToggleOnSelect && !_itemModel.IsBeingModified)
            {
                return;
            }
            
            var value = _getter();
            if (value != _lastGetterValue)
            {
                if (Audio)
                {
                    Audio.HandleItemValueModified();
                }

                _lastGetterValue = value;
                UpdateGraphics(value, false);
            }
        }

        private void UpdateGraphics(bool value, bool instant)
        {
            // Each on graphic is active when the value is true and each off graphic when it is
            // false.
            if (_knobToggle != null)
            {
                _knobToggle.SetValue(value, instant);
            }
            
            foreach (var graphic in _onGraphics)
            {
                graphic.SetActive(value);
            }

            foreach (var graphic in _offGraphics)
            {
                graphic.SetActive(!value);
            }
        }
    }
}
