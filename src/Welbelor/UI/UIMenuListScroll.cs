/*
 * Keeps the highlighted row of a menu list in view and can fade rows outside a focus rectangle.
 * When the highlighted control changes and it is not already inside _noScrollArea, Update nudges
 * the ScrollRect's vertical normalized position, tweened through DOTween when enabled. Any scroll
 * change flags a fade pass that LateUpdate runs. Start caches the CanvasGroups of the menu shown
 * at that moment, so a menu must already be set and each row needs a CanvasGroup.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;


namespace Welbelor.UI
{
	public class UIMenuListScroll : MonoBehaviour
	{
        [SerializeField] private ScrollRect _scrollRect;
        [SerializeField] private RectTransform _noScrollArea;
		[SerializeField] private UIMenuListControl _menuControl;
        [SerializeField] private TweenParams _scrollParams;
		public float maxDistance = 50f;

		[Header("Fade")]
		[SerializeField] private bool _doFade;
		[SerializeField] private AnimationCurve _alphaFallOff;

		private UIMenuItemControl _lastControl;
		private CanvasGroup[] _optionCanvases;
		private Tween _scrollTween;
		private CanvasScaler _scaler;
		private float[] _distancesCache;
		private bool _needCanvasRefresh;

		private void Start()
		{
			_optionCanvases = new CanvasGroup[_menuControl.CurrentMenuModel.Items.Count];
			_distancesCache = new float[_optionCanvases.Length];

            for (int i = 0; i < _optionCanvases.Length; i++)
			{
				var item = _menuControl.CurrentMenuModel.Items[i];
				UIMenuItemControl option = _menuControl.GetControl(item);
				_optionCanvases[i] = option.GetComponent<CanvasGroup>();
			}

			_scrollRect.onValueChanged.AddListener(HandleValueChanged);

            _needCanvasRefresh = _doFade;
        }

        public void Update()
		{
			var menuControl = _menuControl.GetHighlightedControl();

			if (menuControl != _lastControl)
			{
				float lastPos = _lastControl != null ? _lastControl.rectTransform.anchoredPosition.y : 0;
				_lastControl = menuControl;
				RectTransform current = menuControl.rectTransform;

				if (IsInNoScrollArea(menuControl.transform))
				{
					return;
				}

				float ofs = 0;
				float viewportSize = (1 - _scrollRect.verticalNormalizedPosition) * _scrollRect.viewport.rect.height;
				// The step is half the vertical gap between the old and new rows divided by the
				// focus height; rows at y -100 and -160 with a 300-high area give 30 / 300 = 0.1.
				float dist = Mathf.Abs(current.anchoredPosition.y - lastPos) / 2;

				if (current.anchoredPosition.y + viewportSize > _noScrollArea.rect.y)
				{
					ofs = dist / _noScrollArea.rect.height;
				}
				else if (current.anchoredPosition.y + viewportSize < _noScrollArea.rect.y - _noScrollArea.rect.height)
				{
					ofs = -(dist / _noScrollArea.rect.height);
				}

				if (_scrollParams.Active)
				{
					// Completing the running tween first makes the new target start from its end
					// position.
					_scrollTween?.Kill(true);
					// SetUpdate(true) makes the scroll run independently of Time.timeScale.
					_scrollTween = _scrollRect.DOVerticalNormalizedPos(_scrollRect.verticalNormalizedPosition + ofs, _scrollParams.Duration)
												.SetEase(_scrollParams.Ease).SetUpdate(true);
				}
				else
				{
					_scrollRect.verticalNormalizedPosition += ofs;
				}
			}
		}

        private void HandleValueChanged(Vector2 arg0)
        {
			_needCanvasRefresh = _doFade;
        }
	
        private void LateUpdate()
        {
            if(_needCanvasRefresh)
			{
				UpdateFade();
			}
        }

		private void UpdateFade()
        {
            if (_scaler == null)
            {
				_scaler = GetComponentInParent<CanvasScaler>();
			}

			float highestDist = 0;

			for (int i = 0; i < _optionCanvases.Length; i++)
			{
				var optionCanvas = _optionCanvases[i];

				_distancesCache[i] = GetDistanceToFocusArea(optionCanvas.transform as RectTransform);

				// The largest absolute distance sets the range each row is normalized against.
				if(Mathf.Abs(_distancesCache[i]) > highestDist)
				{
					highestDist = Mathf.Abs(_distancesCache[i]);
				}
			}

			for (int i = 0; i < _distancesCache.Length; i++)
            {
				var optionCanvas = _optionCanvases[i];
				var dist = _distancesCache[i];

				// Rows above the focus area fade unless the list is scrolled near its top, and
				// rows below unless it is near the bottom; a highestDist of 200 and a dist of 50
				// feed 0.25 to _alphaFallOff.
				if (dist > 0 && _scrollRect.verticalNormalizedPosition < 0.95f)
				{
					optionCanvas.alpha = _alphaFallOff.Evaluate(Mathf.InverseLerp(0, highestDist, dist));
				}
				else if (dist < 0 && _scrollRect.verticalNormalizedPosition > 0.05f)
				{
					optionCanvas.alpha = _alphaFallOff.Evaluate(Mathf.InverseLerp(0, highestDist, -dist));
				}
				else
				{
					optionCanvas.alpha = 1;
				}
			}
		}

		/// <summary>
		/// A shared buffer that avoids allocating a corner array per call; each call reads the
		/// values it needs before the next fill.
		/// </summary>
		private static Vector3[] _cornersCache = new Vector3[4];

        private float GetDistanceToFocusArea(RectTransform current)
		{
			// World corners come bottom-left then top-left, so currentTopY holds the row's lower
			// edge and currentBottomY its upper edge, while the focus values match their names.
			current.GetWorldCorners(_cornersCache);
			float currentTopY = _cornersCache[0].y;
			float currentBottomY = _cornersCache[1].y;

			_noScrollArea.GetWorldCorners(_cornersCache);

			float focusBottomY = _cornersCache[0].y;
			float focusTopY = _cornersCache[1].y;

			// Zero when either row edge lies inside the area, positive when the row is wholly
			// above it, negative when wholly below, and -1 when the row spans the whole area.
			if((currentTopY <= focusTopY && currentTopY >= focusBottomY) || (currentBottomY >= focusBottomY && currentBottomY <= focusTopY))
            {
				return 0;
            }

			if(currentTopY > focusTopY)
            {
				return currentTopY - focusTopY;
            }

			if(currentBottomY < focusBottomY)
            {
				return currentBottomY - focusBottomY;
            }

			return -1;
		}

        private bool IsInNoScrollArea(Transform current)
        {
			// A null camera makes WorldToScreenPoint use world coordinates directly, as on a
			// screen space overlay canvas.
			return RectTransformUtility.RectangleContainsScreenPoint(_noScrollArea, RectTransformUtility.WorldToScreenPoint(null, current.position));
		}
	}
}
