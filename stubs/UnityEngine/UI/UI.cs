// Stand-in for UnityEngine.UI (Graphic, Image, Text, Mask, ScrollRect, LayoutElement, LayoutGroup,
// ContentSizeFitter, LayoutRebuilder, CanvasScaler): stored values; layout rebuilds do nothing; nothing is
// drawn. The components derive from MonoBehaviour as in Unity, so GetComponent finds them, and they require a
// RectTransform as Unity's do.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : MonoBehaviour
	{
		internal Graphic() { }

		public virtual Color color { get; set; } = Color.white;
		public RectTransform rectTransform => transform as RectTransform;
	}

	public class Image : Graphic
	{
		internal Image() { } // reached by reflection (AddComponent)

		float m_FillAmount = 1f;
		public Sprite sprite { get; set; }
		public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }

		// Sizes the rect to the sprite's pixel size.
		public void SetNativeSize() {
			var rt = rectTransform;
			if (sprite == null || rt == null) return;
			rt.anchorMax = rt.anchorMin;
			rt.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
		}
	}

	public class Text : Graphic
	{
		internal Text() { } // reached by reflection (AddComponent)

		string m_Text = string.Empty;
		public virtual string text { get => m_Text; set => m_Text = value ?? string.Empty; }
	}

	[RequireComponent(typeof(RectTransform))]
	public class Mask : MonoBehaviour
	{
		internal Mask() { } // reached by reflection (AddComponent)
	}

	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : MonoBehaviour
	{
		internal ScrollRect() { } // reached by reflection (AddComponent)

		// Listeners receive the normalized position whenever it changes.
		public class ScrollRectEvent
		{
			internal ScrollRectEvent() { }
			readonly List<Action<Vector2>> m_Listeners = new List<Action<Vector2>>();
			public void AddListener(Action<Vector2> call) { m_Listeners.Add(call); }
			internal void Invoke(Vector2 value) { foreach (var l in m_Listeners.ToArray()) l(value); }
		}

		Vector2 m_NormalizedPosition = new Vector2(0f, 1f);

		public RectTransform viewport { get; set; }
		public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();
		public float verticalNormalizedPosition {
			get => m_NormalizedPosition.y;
			set {
				if (m_NormalizedPosition.y == value) return;
				m_NormalizedPosition = new Vector2(m_NormalizedPosition.x, value);
				onValueChanged?.Invoke(m_NormalizedPosition);
			}
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public class LayoutElement : MonoBehaviour
	{
		internal LayoutElement() { } // reached by reflection (AddComponent)

		public virtual bool ignoreLayout { get; set; }
		public virtual float minWidth { get; set; } = -1f;
		public virtual float preferredWidth { get; set; } = -1f;
		public virtual float preferredHeight { get; set; } = -1f;
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : MonoBehaviour
	{
		internal LayoutGroup() { }
	}

	[RequireComponent(typeof(RectTransform))]
	public class ContentSizeFitter : MonoBehaviour
	{
		internal ContentSizeFitter() { } // reached by reflection (AddComponent)
	}

	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
	}

	[RequireComponent(typeof(Canvas))]
	public class CanvasScaler : MonoBehaviour
	{
		internal CanvasScaler() { } // reached by reflection (AddComponent)

		public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
	}
}
