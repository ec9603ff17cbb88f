// Stand-in for UnityEngine.Gradient: serialized colour and alpha keys (white until an asset gives others) blended
// linearly by time.
using System;

namespace UnityEngine
{
	/// <summary>
	/// GradientColorKey and GradientAlphaKey are internal here, unlike Unity, where both are public
	/// structs that scripts build keys from.
	/// </summary>
	[Serializable]
	internal struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	[Serializable]
	internal struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	/// <summary>
	/// Unlike Unity's Gradient, this stub has no public constructor and no colorKeys, alphaKeys,
	/// mode or SetKeys, so only serialized data sets its keys.
	/// </summary>
	[Serializable]
	public class Gradient
	{
		[SerializeField] GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		[SerializeField] GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		internal Gradient() { } // reached by reflection (a serialized field's default)

		public Color Evaluate(float time) {
			Color c = EvaluateColor(time);
			c.a = EvaluateAlpha(time);
			return c;
		}

		Color EvaluateColor(float time) {
			GradientColorKey[] k = m_ColorKeys;
			if (k == null || k.Length == 0) return Color.white;
			if (time <= k[0].time) return k[0].color;
			for (int i = 1; i < k.Length; i++) {
				if (time <= k[i].time) {
					float span = k[i].time - k[i - 1].time;
					float t = span > 0f ? (time - k[i - 1].time) / span : 1f;
					return Color.LerpUnclamped(k[i - 1].color, k[i].color, t);
				}
			}
			return k[k.Length - 1].color;
		}

		float EvaluateAlpha(float time) {
			GradientAlphaKey[] k = m_AlphaKeys;
			if (k == null || k.Length == 0) return 1f;
			if (time <= k[0].time) return k[0].alpha;
			for (int i = 1; i < k.Length; i++) {
				if (time <= k[i].time) {
					float span = k[i].time - k[i - 1].time;
					float t = span > 0f ? (time - k[i - 1].time) / span : 1f;
					return k[i - 1].alpha + (k[i].alpha - k[i - 1].alpha) * t;
				}
			}
			return k[k.Length - 1].alpha;
		}
	}
}
