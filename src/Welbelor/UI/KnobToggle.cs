/*
 * Slides a knob between two horizontal stops inside its parent and swaps a localized label term
 * between on and off. Start runs Init, which computes both stops from the parent and knob widths
 * and places the knob. If SetValue is called before Start, both stops are still zero, so the knob
 * moves to zero until Init repositions it. SetValue stores the value, moves the knob instantly or
 * by tween, then updates the label.
 */
using DG.Tweening;
using UnityEngine;
using I2.Loc;

namespace Welbelor.UI
{
    public class KnobToggle : MonoBehaviour
    {
        [SerializeField] private string _onText = "general.on";
        [SerializeField] private string _offText = "general.off";
        [SerializeField] private RectTransform _knob;
        [SerializeField] private Localize _label;
        [SerializeField] private TweenParams _tweenParams;
        [SerializeField] private float _distanceToEdge;

        private bool _currentValue = false;
        private float _onPos = 0;
        private float _offPos = 0;

        private Tween _moveTween = null;

        private void Start()
        {
            Init();
        }

        private void Init()
        {
            RectTransform parent = _knob.parent as RectTransform;

            _offPos = _distanceToEdge;
            // The on stop leaves the same right margin as the off stop's left margin. For example,
            // parent width 100, knob width 30 and margin 5 give stops of 5 and 65.
            _onPos = parent.rect.width - _distanceToEdge - _knob.rect.width;

            _knob.anchoredPosition = new Vector2(_currentValue ? _onPos : _offPos, _knob.anchoredPosition.y);
        }

        public void SetValue(bool on, bool instant)
        {
            _currentValue = on;
            MoveKnob(instant);
            UpdateText();
        }

        private void MoveKnob(bool instant)
        {
            float target = _currentValue ? _onPos : _offPos;

            // When tweening is turned off in the params, the knob jumps to the target the same way
            // an instant move does.
            if (instant || !_tweenParams.Active)
            {
                _knob.anchoredPosition = new Vector2(target, _knob.anchoredPosition.y);
            }
            else
            {
                // The running tween is killed first so that two tweens never drive the same X at
                // once. SetUpdate(true) makes the slide ignore Time.timeScale.
                _moveTween?.Kill();
                _moveTween = _knob.DOAnchorPosX(target, _tweenParams.Duration).SetEase(_tweenParams.Ease).SetUpdate(true);
            }
        }

        private void UpdateText()
        {
            _label.SetTerm(_currentValue ? _onText : _offText);
        }
    }
}
