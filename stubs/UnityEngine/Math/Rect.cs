// Stand-in for UnityEngine.Rect: a 2D rectangle (x, y, width, height) with Unity's min/max views and tests.
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Rect : IEquatable<Rect>
	{
		[SerializeField] float m_XMin;
		[SerializeField] float m_YMin;
		[SerializeField] float m_Width;
		[SerializeField] float m_Height;

		public Rect(float x, float y, float width, float height) { m_XMin = x; m_YMin = y; m_Width = width; m_Height = height; }
		public Rect(Vector2 position, Vector2 size) { m_XMin = position.x; m_YMin = position.y; m_Width = size.x; m_Height = size.y; }
		public Rect(Rect source) { this = source; }

		public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) => new Rect(xmin, ymin, xmax - xmin, ymax - ymin);

		public float x { get => m_XMin; set => m_XMin = value; }
		public float y { get => m_YMin; set => m_YMin = value; }
		public float width { get => m_Width; set => m_Width = value; }
		public float height { get => m_Height; set => m_Height = value; }

		public Vector2 min { get => new Vector2(xMin, yMin); set { xMin = value.x; yMin = value.y; } }
		public Vector2 max { get => new Vector2(xMax, yMax); set { xMax = value.x; yMax = value.y; } }

		// Setting a min edge keeps the opposite edge in place.
		public float xMin { get => Math.Min(m_XMin, m_XMin + m_Width); set { float old = xMax; m_XMin = value; m_Width = old - m_XMin; } }
		public float yMin { get => Math.Min(m_YMin, m_YMin + m_Height); set { float old = yMax; m_YMin = value; m_Height = old - m_YMin; } }
		public float xMax { get => Math.Max(m_XMin, m_XMin + m_Width); set => m_Width = value - m_XMin; }
		public float yMax { get => Math.Max(m_YMin, m_YMin + m_Height); set => m_Height = value - m_YMin; }

		internal bool Contains(Vector2 point) => point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;

		/// <summary>
		/// Fields are compared with ==, so a rect with a NaN field is not equal to itself. Unity's
		/// Rect.Equals compares with float.Equals instead, and Unity also defines == and !=, which
		/// this stub lacks.
		/// </summary>
		public bool Equals(Rect other) => x == other.x && y == other.y && width == other.width && height == other.height;
		public override bool Equals(object other) => other is Rect r && Equals(r);
		public override int GetHashCode() => HashCode.Combine(x, y, width, height);
		public override string ToString() => $"(x:{x:F2}, y:{y:F2}, width:{width:F2}, height:{height:F2})";
	}
}
