using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine.Assertions;

namespace Welbelor.UI
{
    /// <summary>
    /// Scrolls a menu list so the highlighted row stays at least _scrollEdgeSize rows from the
    /// visible edges, and fades the edge rows.
    /// </summary>
    public class MenuListScroll : MonoBehaviour
    {
        [SerializeField] private int _scrollEdgeSize;
        [SerializeField] private UIMenuListControl _menuControl;
        [SerializeField] private TweenParams _scrollParams;
        [SerializeField] private AnimationCurve _alphaFallOff;
        [SerializeField] private float _alphaOffset = 0.04f; // how much alpha to lose per row offset
        [SerializeField] private int _alphaLevels = 2; // how many levels until alpha stops decreasing
        
        private const float baseAlpha = 0.08f;
        public int VisibleRows;
        public float RowHeight;
        public RectTransform MovingTransform;

        private int _firstVisibleIndex;
        private int _previousIndex;
        private CanvasGroup[] _optionCanvases;
        private UIMenuItemControl _lastControl;
        private Tween _scrollTween;

        void Start()
        {
            // One CanvasGroup per menu item; every item control must carry a CanvasGroup or
            // UpdateAlpha will throw on null.
            _optionCanvases = new CanvasGroup[_menuControl.CurrentMenuModel.Items.Count];
            for (int i = 0; i < _optionCanvases.Length; i++)
            {
                UIMenuItem item = _menuControl.CurrentMenuModel.Items[i];
                UIMenuItemControl ctrl = _menuControl.GetControl(item);
                _optionCanvases[i] = ctrl.GetComponent<CanvasGroup>();
            }

            // When initializing, the scroll is instant and UpdateAlpha already runs inside it, so
            // it only runs again below if nothing scrolled.
            bool offsetChanged = RefreshScrollPos(_menuControl.HighlightedItemIndex, true);
            _lastControl = _menuControl.GetHighlightedControl();

            if (!offsetChanged)
                UpdateAlpha();
        }

        void Update()
        {
            var ctrl = _menuControl.GetHighlightedControl();
            if (ctrl != _lastControl)
            {
                RefreshScrollPos(_menuControl.HighlightedItemIndex, false);
                _lastControl = ctrl;
            }
        }

        private bool RefreshScrollPos(int currentIndex, bool initializing)
        {
            int indexDif = currentIndex - _previousIndex;

            _previousIndex = currentIndex;

            if (indexDif != 0)
            {
                // On start the highlight may be deep in the list; subtracting the edge size leaves
                // that many rows visible above it after the jump.
                if (initializing && indexDif >= _scrollEdgeSize)
                {
                    indexDif -= _scrollEdgeSize;
                }

                int indexOnVisibleList = currentIndex- _firstVisibleIndex;
                // Largest valid first visible index; clamping keeps the window from running past
                // the list end.
                int maximum = _menuControl.CurrentMenuModel.Items.Count - VisibleRows;

                // Going downward
                if (indexDif > 0)
                {
                    // Scrolls only when the highlight enters the bottom edge zone and more rows
                    // exist below the window.
                    if (indexOnVisibleList > VisibleRows - _scrollEdgeSize - 1 && _firstVisibleIndex + VisibleRows < _menuControl.CurrentMenuModel.Items.Count)
                    {
                        // (The - 1 is because of how we do the index and List.Count)

                        //We don't go out of range, only move the menu
                        indexDif = Mathf.Min(indexDif, maximum);

                        ScrollOffset(indexDif, initializing);

                        _firstVisibleIndex += indexDif; //Index gets the real number of what is visible on the first place

                        UpdateAlpha();
                        return true;
                    }
                }
                else if (indexOnVisibleList < _scrollEdgeSize && _firstVisibleIndex > 0)
                {
                    // Going upward
                    indexDif = Mathf.Max(indexDif, -maximum);

                    ScrollOffset(indexDif, initializing);

                    _firstVisibleIndex += indexDif; //Index gets the real number of what is visible on the first place

                    UpdateAlpha();
                    return true;
                }
            }

            return false;
        }

        private void UpdateAlpha()
        {
            //Decrease alpha on edge rows
            int endIndex = (_firstVisibleIndex + VisibleRows) - 1;
            int startIndex = _firstVisibleIndex;

            int bottomOffsetRows = _menuControl.CurrentMenuModel.Items.Count - endIndex - 1;

            //from start to to begin alpha fall off
            for (int i = 0; i < _scrollEdgeSize; i++)
            {
                // With _scrollEdgeSize 1 the single edge row uses the curve's start value.
                float interp = _scrollEdgeSize > 1 ? (float)i / (_scrollEdgeSize - 1) : 0f;
                // Edge rows get darker the more hidden rows lie beyond them, capped at
                // _alphaLevels; with offset 0.04 and two rows above, alpha drops by 0.08.
                int rowOffset = Mathf.Min(_alphaLevels, startIndex);
                float a = _alphaFallOff.Evaluate(interp) - (rowOffset * _alphaOffset);
                _optionCanvases[i + _firstVisibleIndex].alpha = a;
            }

            //central rows
            for (int i = _scrollEdgeSize; i < VisibleRows - _scrollEdgeSize; i++)
            {
                _optionCanvases[i + _firstVisibleIndex].alpha = 1;
            }

            // end to bottom alpha fall off
            for (int i = 0; i < _scrollEdgeSize; i++)
            {
                float interp = _scrollEdgeSize > 1 ? (float)i / (_scrollEdgeSize - 1) : 0f;
                int rowOffset = Mathf.Min(_alphaLevels, bottomOffsetRows);
                float a = _alphaFallOff.Evaluate(interp) - (rowOffset * _alphaOffset);
                // Counts back from the last visible row, so i 0 is the bottom row and gets the
                // curve's start value.
                _optionCanvases[endIndex - i].alpha = a;
            }
        }

        private void ScrollOffset(int rows, bool instant)
        {
            float offset = RowHeight * rows;
            if (_scrollParams.Active && !instant)
            {
                _scrollTween?.Kill(true);
                // Tween targets are relative to the current position, so a half-finished tween
                // is completed before it is killed.
                _scrollTween = MovingTransform.DOAnchorPosY(MovingTransform.anchoredPosition.y + offset, _scrollParams.Duration).SetEase(_scrollParams.Ease).SetUpdate(true); // Move up or down X rows
            }
            else
            {
                MovingTransform.anchoredPosition = new Vector2(MovingTransform.anchoredPosition.x, MovingTransform.anchoredPosition.y + offset);
            }
        }
    } 
}
