/*
 * Binds one UIMenuItem model to its on-screen row. SetItem fills the text, through the
 * localization component when one is assigned. It shows the back graphic for back-navigation
 * links, subscribes to the model's events and adjusts layout. The model then raises highlight and
 * lock events, and HandleHighlight and HandleLocked recolor MainGraphic according to the chosen
 * TransitionType; subclasses override these hooks and MainGraphic. FadeOutIfLongWidth waits one
 * frame, then fades text that runs past a given x.
 */
using I2.Loc;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace Welbelor.UI
{
	public class UIMenuItemControl : MonoBehaviour
	{
        protected UIMenuListAudio Audio;

        #region INSPECTOR MEMBERS

        [SerializeField] private TextMeshProUGUI _itemText;
		[SerializeField] private RectTransform _anchor;
		[SerializeField] private Localize _localize;
		[SerializeField] private Graphic _backGraphic;
		[SerializeField] private LayoutElement _contentLayout;

		/// <summary>
		/// Picks how highlight and lock states are drawn; with None, SetItem subscribes no
		/// highlight or lock handlers.
		/// </summary>
		[SerializeField] protected TransitionType _highlight;

		[SerializeField, VisibleIf("_highlight", TransitionType.None, Reverse=true)] private Color _regularColor;
		[SerializeField, VisibleIf("_highlight", TransitionType.None, Reverse=true)] private Color _highlightedColor;
		[SerializeField, VisibleIf("_highlight", TransitionType.None, Reverse=true)] protected Color _lockedColor;
		[SerializeField, VisibleIf("_highlight", TransitionType.ColorGradient)] private int _maxGradientDistance;
		/// <summary>
		/// Maps the normalized distance to the Lerp factor, where 0 gives the highlighted color and
		/// 1 the regular color.
		/// </summary>
		[SerializeField, VisibleIf("_highlight", TransitionType.ColorGradient)] private AnimationCurve _gradientColorCurve;

        #endregion

        #region PROPERTIES

        public virtual RectTransform Anchor => _anchor;

        public UIMenuItem ItemModel { get; protected set; }

        public TransitionType HighlightTransition => _highlight;

        /// <summary>
        /// Read only by RefreshGradient and set from outside this class, so RefreshGradient has to
        /// run after it changes.
        /// </summary>
        public int DistanceToHighlight { get; set; }

        protected virtual Graphic MainGraphic => _itemText;

        public RectTransform rectTransform
        {
            get
            {
                if (_rectTransform == null)
                {
                    _rectTransform = GetComponent<RectTransform>();
                }

                return _rectTransform;
            }
        }

        #endregion

        private RectTransform _rectTransform;

        #region PUBLIC METHODS

        public virtual void SetItem(UIMenuItem item)
        {
            ItemModel = item;
            ItemModel.OnSelected += HandleItemSelected;

            if (_localize != null)
            {
                _localize.SetTerm(item.Text);
            }
            else
            {
                _itemText.text = item.Text;
            }

            if(_backGraphic != null)
            {
                // Only link items flagged as back navigation show the back graphic; other links
                // and non-link items, where the cast yields null, hide it.
                ShowBackGraphics((item as UIMenuLinkItem)?.IsBackNavigation == true);
            }

            if (_highlight != TransitionType.None)
            {
                // Subscribes the highlight and lock handlers and paints the non-highlighted state
                // at once.
                InitHighlight();
            }

            if(_contentLayout != null)
            {
                // When the item takes part in layout, any ContentSizeFitter on this object is
                // disabled and the parent layout sizes it; when IgnoreContentSize is true, the
                // fitter is left untouched.
                _contentLayout.ignoreLayout = item.IgnoreContentSize;

                if (!_contentLayout.ignoreLayout) 
                {
                    var fitter = GetComponent<ContentSizeFitter>();

                    if(fitter != null)
                    {
                        fitter.enabled = false;
                    }
                }
            }
        }

        public virtual void HookAudio(UIMenuListAudio audio)
        {
            this.Audio = audio;
        }
        
        protected virtual void HandleItemSelected()
        {
        }

        public void ShowBackGraphics(bool show)
        {
            _backGraphic.enabled = show;
        }

        #endregion

        protected virtual void OnDisable()
        {
            // Puts the row back in its non-highlighted look before detaching, so a reused control
            // does not keep a highlighted color.
            if(ItemModel != null && _highlight != TransitionType.None)
            {
                HandleHighlight(false);
                ItemModel.OnHighlightStateChanged -= HandleHighlight;
                ItemModel.OnLockedStateChanged -= HandleLocked;
                ItemModel.OnSelected -= HandleItemSelected;
            }
        }

        private void InitHighlight()
        {
            if (_highlight == TransitionType.None)
            {
                return;
            }

            ItemModel.OnHighlightStateChanged += HandleHighlight;
            ItemModel.OnLockedStateChanged += HandleLocked;

            HandleHighlight(false);
        }

        protected virtual void HandleLocked(bool locked)
        {
            // Lock changes colors only in ColorChange mode; ColorGradient ignores it.
            if(_highlight == TransitionType.ColorChange)
            {
                var color = locked ? _lockedColor : _regularColor;
                MainGraphic.color = color;

                if (_backGraphic)
                {
                    _backGraphic.color = color;
                }
            }
        }

        protected virtual void HandleHighlight(bool highlighted)
        {
            if (_highlight == TransitionType.ColorChange)
            {
                var color = highlighted ? _highlightedColor : _regularColor;
                MainGraphic.color = color;

                if(_backGraphic)
                {
                    _backGraphic.color = color;
                }
            }
            else if(_highlight == TransitionType.ColorGradient)
            {
                // In gradient mode the highlighted row gets the full highlight color, and every
                // other row is colored by its distance.
                if (highlighted)
                {
                    MainGraphic.color = _highlightedColor;
                }
                else
                {
                    RefreshGradient();
                }
            }
        }

        public void RefreshGradient()
        {
            // The int is cast before dividing so the result is fractional: a DistanceToHighlight
            // of 2 with a _maxGradientDistance of 4 gives 0.5, and the curve's value at 0.5 then
            // blends from _highlightedColor toward _regularColor.
            float normalizedDist = (float)DistanceToHighlight / _maxGradientDistance;
            MainGraphic.color = Color.Lerp(_highlightedColor, _regularColor, _gradientColorCurve.Evaluate(normalizedDist));
        }

        #region TEXT STYLE HELPERS

        internal void FadeOutIfLongWidth(float maxX)
        {
            StartCoroutine(FadeOutRoutine(maxX));
        }

        private IEnumerator FadeOutRoutine(float maxX)
        {
            // Waits one frame so the text set in SetItem has been laid out and textBounds reflects
            // it.
            yield return null;
            FadeOutInternal(maxX);
        }
        
        private void FadeOutInternal(float maxFadeX)
        {
            if(_itemText.textBounds.max.x > maxFadeX)
            {
                var info = _itemText.textInfo;
                byte maxAlpha = (byte)(_itemText.color.a * 255);

                _itemText.ForceMeshUpdate();

                for (int i = 0; i < info.characterInfo.Length; i++)
                {

                    var cInfo = info.characterInfo[i];

                    if (!cInfo.isVisible) continue;

                    var materialIndex = cInfo.materialReferenceIndex;
                    var colors = info.meshInfo[materialIndex].colors32;
                    var index = info.characterInfo[i].vertexIndex;

                    // Alpha falls linearly from full at x 200 to zero at maxFadeX and is clamped
                    // outside that range. For example, a maxFadeX of 400 and a left edge at 300
                    // give InverseLerp 0.5, so alpha is half of maxAlpha.
                    var leftAlpha = (byte)(((1 - Mathf.InverseLerp(200, maxFadeX, cInfo.bottomLeft.x))) * maxAlpha);
                    var rightAlpha = (byte)(((1 - Mathf.InverseLerp(200, maxFadeX, cInfo.bottomRight.x))) * maxAlpha);

                    // TextMesh Pro quads store bottom-left and top-left first, then top-right and
                    // bottom-right. The left pair takes the left-edge alpha and the right pair the
                    // right-edge alpha, so the fade runs smoothly across each glyph.
                    colors[index].a = leftAlpha;
                    colors[index + 1].a = leftAlpha;

                    colors[index + 2].a = rightAlpha;
                    colors[index + 3].a = rightAlpha;
                }

                _itemText.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
            }
        }
        #endregion

        public enum TransitionType
        {
            None,
            ColorChange,
            ColorGradient
        }
    }
}
