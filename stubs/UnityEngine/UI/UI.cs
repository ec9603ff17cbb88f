// Stand-in for UnityEngine.UI (Graphic, Image, Text, Mask, ScrollRect, LayoutElement, LayoutGroup,
// ContentSizeFitter, LayoutRebuilder, CanvasScaler): stored values; layout rebuilds do nothing; nothing is
// drawn. The components derive from MonoBehaviour (through UIBehaviour) as in Unity, so GetComponent finds
// them, and they require a RectTransform as Unity's do.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
	using UnityEngine.EventSystems;

	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;
		public RectTransform rectTransform => transform as RectTransform;
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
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

	public class Text : MaskableGraphic
	{
		string m_Text = string.Empty;
		public virtual string text { get => m_Text; set => m_Text = value ?? string.Empty; }
	}

	[RequireComponent(typeof(RectTransform))]
	public class Mask : UIBehaviour { }

	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour
	{
		// Listeners receive the normalized position whenever it changes.
		public class ScrollRectEvent
		{
			readonly List<Action<Vector2>> m_Listeners = new List<Action<Vector2>>();
			public void AddListener(Action<Vector2> call) { m_Listeners.Add(call); }
			public void RemoveListener(Action<Vector2> call) { m_Listeners.Remove(call); }
			internal void Invoke(Vector2 value) { foreach (var l in m_Listeners.ToArray()) l(value); }
		}

		Vector2 m_NormalizedPosition = new Vector2(0f, 1f);

		public RectTransform content { get; set; }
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
	public class LayoutElement : UIBehaviour
	{
		public virtual bool ignoreLayout { get; set; }
		public virtual float minWidth { get; set; } = -1f;
		public virtual float preferredWidth { get; set; } = -1f;
		public virtual float preferredHeight { get; set; } = -1f;
	}

	[RequireComponent(typeof(RectTransform))]
	public abstract class LayoutGroup : UIBehaviour { }

	[RequireComponent(typeof(RectTransform))]
	public class ContentSizeFitter : UIBehaviour { }

	public static class LayoutRebuilder
	{
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
	}

	[RequireComponent(typeof(Canvas))]
	public class CanvasScaler : UIBehaviour
	{
		public Vector2 referenceResolution { get; set; } = new Vector2(800f, 600f);
	}
}
