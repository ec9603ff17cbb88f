/*
 * Serializable settings for one DOTween UI tween: an on/off flag, a duration, and an easing curve.
 */
using DG.Tweening;
using System;

namespace Welbelor.UI
{
    [Serializable]
    public struct TweenParams
    {
        public bool Active;
        public float Duration;
        public Ease Ease;
    }
}
