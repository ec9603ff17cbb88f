// Stand-in for UnityEngine.AnimationCurve and Keyframe: keys with tangents, evaluated by cubic Hermite
// interpolation between neighbouring keys; clamped before the first and after the last key.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public struct Keyframe
	{
		[SerializeField] float m_Time;
		[SerializeField] float m_Value;
		[SerializeField] float m_InTangent;
		[SerializeField] float m_OutTangent;

		public Keyframe(float time, float value) { m_Time = time; m_Value = value; m_InTangent = 0f; m_OutTangent = 0f; }
		public Keyframe(float time, float value, float inTangent, float outTangent) {
			m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent;
		}

		public float time { get => m_Time; set => m_Time = value; }
		public float value { get => m_Value; set => m_Value = value; }
		/// <summary>
		/// The tangents are internal and read-only here, unlike Unity, where inTangent and
		/// outTangent are public and settable; weights and weighted mode are missing.
		/// </summary>
		internal float inTangent => m_InTangent;
		internal float outTangent => m_OutTangent;
	}

	/// <summary>
	/// Unlike Unity's AnimationCurve, this stub has no AddKey, MoveKey, RemoveKey, preWrapMode or
	/// postWrapMode, so keys change only through the keys setter.
	/// </summary>
	[Serializable]
	public class AnimationCurve
	{
		[SerializeField] List<Keyframe> m_Curve = new List<Keyframe>();

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
		public AnimationCurve() { }

		public Keyframe[] keys {
			get => m_Curve.ToArray();
			set {
				m_Curve = new List<Keyframe>(value ?? new Keyframe[0]);
				m_Curve.Sort((a, b) => a.time.CompareTo(b.time));
			}
		}

		public int length => m_Curve.Count;

		public Keyframe this[int index] => m_Curve[index];

		public float Evaluate(float time) {
			int n = m_Curve.Count;
			if (n == 0) return 0f;
			Keyframe first = m_Curve[0], last = m_Curve[n - 1];
			if (n == 1 || time <= first.time) return first.value;
			if (time >= last.time) return last.value;
			int hi = 1;
			while (m_Curve[hi].time < time) hi++;
			Keyframe k0 = m_Curve[hi - 1], k1 = m_Curve[hi];
			float dt = k1.time - k0.time;
			if (dt <= 0f) return k1.value;
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
			float t = (time - k0.time) / dt;
			float t2 = t * t, t3 = t2 * t;
			float h00 = 2f * t3 - 3f * t2 + 1f;
			float h10 = t3 - 2f * t2 + t;
			float h01 = -2f * t3 + 3f * t2;
			float h11 = t3 - t2;
			return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) {
			if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
			float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) {
			if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		}

		public static AnimationCurve Constant(float timeStart, float timeEnd, float value) => Linear(timeStart, value, timeEnd, value);
	}
}
