// Stand-in for DOTween's shortcut extensions (DG.Tweening.ShortcutExtensions and the UI module's):
// DOFade (CanvasGroup, Image), DOFillAmount (Image), DOAnchorPos/X/Y (RectTransform),
// DOVerticalNormalizedPos (ScrollRect). Each returns a playing Tweener that reads its start value
// on its first update (see DOTween.cs).
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		private static Tweener Play(Object target, float duration, System.Func<System.Action<float>> start)
		{
			Tweener tweener = new Tweener(target, duration, start);
			TweenRunner.Add(tweener);
			return tweener;
		}

		public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
		{
			return Play(target, duration, () =>
			{
				float from = target.alpha;
				return e => target.alpha = from + (endValue - from) * e;
			});
		}

		public static Tweener DOFade(this Image target, float endValue, float duration)
		{
			return Play(target, duration, () =>
			{
				float from = target.color.a;
				return e =>
				{
					Color c = target.color;
					c.a = from + (endValue - from) * e;
					target.color = c;
				};
			});
		}

		public static Tweener DOFillAmount(this Image target, float endValue, float duration)
		{
			return Play(target, duration, () =>
			{
				float from = target.fillAmount;
				return e => target.fillAmount = from + (endValue - from) * e;
			});
		}

		public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
		{
			return Play(target, duration, () =>
			{
				Vector2 from = target.anchoredPosition;
				return e =>
				{
					Vector2 p = from + (endValue - from) * e;
					target.anchoredPosition = snapping ? new Vector2(Mathf.Round(p.x), Mathf.Round(p.y)) : p;
				};
			});
		}

		public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration, bool snapping = false)
		{
			return Play(target, duration, () =>
			{
				float from = target.anchoredPosition.x;
				return e =>
				{
					Vector2 p = target.anchoredPosition;
					p.x = from + (endValue - from) * e;
					if (snapping)
					{
						p.x = Mathf.Round(p.x);
					}
					target.anchoredPosition = p;
				};
			});
		}

		public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration, bool snapping = false)
		{
			return Play(target, duration, () =>
			{
				float from = target.anchoredPosition.y;
				return e =>
				{
					Vector2 p = target.anchoredPosition;
					p.y = from + (endValue - from) * e;
					if (snapping)
					{
						p.y = Mathf.Round(p.y);
					}
					target.anchoredPosition = p;
				};
			});
		}

		public static Tweener DOVerticalNormalizedPos(this ScrollRect target, float endValue, float duration, bool snapping = false)
		{
			return Play(target, duration, () =>
			{
				float from = target.verticalNormalizedPosition;
				return e =>
				{
					float v = from + (endValue - from) * e;
					target.verticalNormalizedPosition = snapping ? Mathf.Round(v) : v;
				};
			});
		}
	}
}
