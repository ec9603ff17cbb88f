/*
 * Moves a single indicator image onto the focused menu item control, animating it in with a fill
 * and fade and fading it out when focus is removed. ShowFocusOn reparents the image under the
 * item's Anchor, stretches it to fill it, and starts a fill-plus-fade sequence. RemoveFocus fades
 * the image and then disables it. Both kill the running tween first so that only one drives the
 * image, and every tween ignores time scale.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace Welbelor.UI
{
    public class UIMenuHighlightIndicator : MonoBehaviour
    {
        [SerializeField] private Image _highlightIndicator;
        [SerializeField] private float _tweenTime = 0.2f;

        private Tween _indicatorTween = null;
        private UIMenuItemControl _currentItem = null;
        
        /// <summary>
        /// Also false when the focused item exists but is inactive in the hierarchy.
        /// </summary>
        public bool IsHighlighting => _currentItem != null && _currentItem.gameObject.activeInHierarchy;
        
        private void Awake()
        {
            // Stays hidden until the first ShowFocusOn call.
            _highlightIndicator.enabled = false;
        }

        private void OnDestroy()
        {
            _indicatorTween?.Kill();
        }

        public void ShowFocusOn(UIMenuItemControl item)
        {
            _currentItem = item;
            
            // Reparent the highlight indicator
            RectTransform indicatorRectTransform = _highlightIndicator.rectTransform;
            // Passing false keeps the local values, so the settings below apply in the Anchor's
            // space.
            indicatorRectTransform.SetParent(item.Anchor, false);
            
            // Force the indicator to match the parent
            indicatorRectTransform.anchoredPosition = Vector2.zero;
            // Stretch anchors from 0 to 1 with a zero sizeDelta give exactly the Anchor's rect,
            // with no margin.
            indicatorRectTransform.anchorMin = Vector2.zero;
            indicatorRectTransform.anchorMax = Vector2.one;
            indicatorRectTransform.sizeDelta = Vector2.zero;
            
            _indicatorTween?.Kill();

            _highlightIndicator.enabled = true;
            // Resetting fill and alpha to zero makes every new focus replay the full reveal, even
            // if the last one stopped midway.
            _highlightIndicator.fillAmount = 0;
            _highlightIndicator.color = new Color(_highlightIndicator.color.r, _highlightIndicator.color.g, _highlightIndicator.color.b, 0);

            _indicatorTween = DOTween.Sequence()
                .Append(_highlightIndicator.DOFillAmount(1, _tweenTime))
                .Join(_highlightIndicator.DOFade(1, _tweenTime))
                .SetEase(Ease.InOutQuad).SetUpdate(true);
        }

        public void RemoveFocus()
        {
            _indicatorTween?.Kill();
            
            // The image is disabled only when the fade completes. If ShowFocusOn runs during the
            // fade, it kills this tween without completing it, so OnComplete never fires and the
            // image stays enabled.
            _indicatorTween = _highlightIndicator.DOFade(0, _tweenTime).SetEase(Ease.InOutQuad).SetUpdate(true).OnComplete(() =>
            {
                _highlightIndicator.enabled = false;
            });

            // Cleared at once, so IsHighlighting is false while the fade-out is still playing.
            _currentItem = null;
        }
    }
}
