// Stand-in for UnityEngine.Canvas, CanvasGroup and RectTransformUtility: stored values; ForceUpdateCanvases
// does nothing (no layout or drawing); RectTransformUtility maps screen points through the camera (or 1:1 to
// world space without one, as for an overlay canvas) and tests them against the RectTransform's rect.
namespace UnityEngine
{
	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		internal Canvas() { } // reached by reflection (AddComponent)

		public static void ForceUpdateCanvases() { }
	}

	public sealed class CanvasGroup : Behaviour
	{
		internal CanvasGroup() { } // reached by reflection (AddComponent)

		float m_Alpha = 1f;
		public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
	}

	public static class RectTransformUtility
	{
		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) {
			if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
			var p = cam.WorldToScreenPoint(worldPoint);
			return new Vector2(p.x, p.y);
		}

		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) {
			if (rect == null) return false;
			var ray = cam != null ? cam.ScreenPointToRay(screenPoint) : new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward);
			var plane = new Plane(rect.rotation * Vector3.back, rect.position);
			if (!plane.Raycast(ray, out float enter)) return false;
			var local = rect.InverseTransformPoint(ray.GetPoint(enter));
			return rect.rect.Contains(new Vector2(local.x, local.y));
		}
	}
}
