/*
 * Displays a UIIconItem as an image that swaps its sprite and size when the highlight state
 * changes. SetItem copies the model's sprites, subscribes HandleHighlight to the item's highlight
 * event, and applies the unhighlighted and lock states at once. HandleHighlight runs the base
 * behaviour, then picks the focused or default sprite. It also sets the size per state, either to
 * the sprite's native size or to a fixed value.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Welbelor.UI
{
    public class UIIconItemControl : UIMenuItemControl
    {
        [SerializeField] private Image _iconImage;
        [SerializeField] private RectTransform _iconTransform;
        [SerializeField] private Sprite _focusedIcon;

        [Header("Size")]
        [SerializeField] private bool _nativeSizeOnFocus = true;
        [SerializeField, VisibleIf("_nativeSizeOnFocus", Reverse = true)] private Vector2 _focusedSize;

        [SerializeField] private bool _nativeSizeOnUnFocus = true;
        [SerializeField, VisibleIf("_nativeSizeOnUnFocus", Reverse = true)] private Vector2 _unfocusedSize;

        private UIIconItem _itemModel;
        private Sprite _defaultIcon;

        protected override Graphic MainGraphic => _iconImage;
        
        public override void SetItem(UIMenuItem item)
        {
            // Items must be UIIconItem; any other type gives null here, and the next line then
            // throws.
            _itemModel = item as UIIconItem;
            if (_itemModel.Icon)
            {
                _iconImage.sprite = _itemModel.Icon;
            }
            
            // The default is read after the optional override, so a model without an icon keeps
            // whatever sprite the Image already had.
            _defaultIcon = _iconImage.sprite;

            if (_itemModel.HighlightedIcon)
            {
                // Without a model highlight icon, the serialized _focusedIcon is kept. If both are
                // null, the sprite never changes on highlight.
                _focusedIcon = _itemModel.HighlightedIcon;
            }

            item.OnHighlightStateChanged += HandleHighlight;
            HandleHighlight(false);

            HandleLocked(item.Locked);
        }

        protected override void HandleHighlight(bool highlighted)
        {
            base.HandleHighlight(highlighted);

            if (_focusedIcon != null)
            {
                _iconImage.sprite = highlighted ? _focusedIcon : _defaultIcon;
            }
            
            // The size is set after the sprite swap, so SetNativeSize measures the sprite that was
            // just assigned.
            if (highlighted)
            {
                if (_nativeSizeOnFocus)
                    _iconImage.SetNativeSize();
                else 
                    _iconTransform.sizeDelta = _focusedSize;
            }
            else
            {
                if (_nativeSizeOnUnFocus)
                    _iconImage.SetNativeSize();
                else 
                    _iconTransform.sizeDelta = _unfocusedSize;
            }


        }
    }
}
