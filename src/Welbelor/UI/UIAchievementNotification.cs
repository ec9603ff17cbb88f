/*
 * Shows an achievement name and, each time the object is enabled, slides it vertically from
 * _yRange.x toward _yRange.y along a curve, then destroys the game object. OnEnable resets the
 * timer and position. Update advances the curve by scaled delta time until _displayTime has
 * passed, and the following Update deletes the object.
 */
using UnityEngine;
using Welbelor.Achievements;
using TMPro;

namespace Welbelor.UI
{
    public class UIAchievementNotification : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _label;
        [SerializeField] private Vector2 _yRange;
        [SerializeField] private AnimationCurve _movementCurve;
        [SerializeField] private float _displayTime;

        private bool _isAnimating = false;
        private float _animationTime = 0;

        public void SetData(AchievementType type)
        {
            // Shows the enum member's name as it is, without localization.
            _label.text = type.ToString();
        }

        private void OnEnable()
        {
            StartAnimation();
        }
        
        private void StartAnimation()
        {
            _animationTime = 0;
            _isAnimating = true;

            RectTransform rect = transform as RectTransform;

            Vector2 pos = rect.anchoredPosition;
            pos.y = _yRange.x;
            rect.anchoredPosition = pos;
        }
        
        private void Update()
        {
            if (!_isAnimating)
            {
                if (_animationTime > 0)
                    Destroy(gameObject);

                return;
            }

            // InverseLerp clamps to the range 0 to 1. For example, 0.5 s into a 2 s display gives
            // 0.25.
            float lerpTime = Mathf.InverseLerp(0, _displayTime, _animationTime);

            // The frame that reaches 1 still applies the final curve value; the object is
            // destroyed on the next Update.
            if (lerpTime >= 1)
            {
                _isAnimating = false;
            }

            float distance = _yRange.y - _yRange.x;
            float animationOffset = _movementCurve.Evaluate(lerpTime);

            RectTransform rect = transform as RectTransform;
            Vector2 pos = rect.anchoredPosition;

            // The curve value scales the full travel. For example, range (-100, 50) with curve
            // value 0.5 places the object at -25.
            pos.y = _yRange.x + (animationOffset * distance);
            rect.anchoredPosition = pos;

            _animationTime += Time.deltaTime;
        }
    }
}
