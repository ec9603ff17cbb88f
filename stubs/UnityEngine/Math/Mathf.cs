// Stand-in for UnityEngine.Mathf: Unity's float math helpers (real math, incl. SmoothDamp, angles and Perlin noise).
using System;

namespace UnityEngine
{
	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Infinity = float.PositiveInfinity;
		public const float NegativeInfinity = float.NegativeInfinity;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;
		public static readonly float Epsilon = float.Epsilon;

		public static float Sin(float f) => (float)Math.Sin(f);
		public static float Cos(float f) => (float)Math.Cos(f);
		public static float Tan(float f) => (float)Math.Tan(f);
		public static float Asin(float f) => (float)Math.Asin(f);
		public static float Acos(float f) => (float)Math.Acos(f);
		public static float Atan(float f) => (float)Math.Atan(f);
		public static float Atan2(float y, float x) => (float)Math.Atan2(y, x);
		public static float Sqrt(float f) => (float)Math.Sqrt(f);
		public static float Abs(float f) => Math.Abs(f);
		public static int Abs(int value) => Math.Abs(value);
		public static float Min(float a, float b) => a < b ? a : b;
		public static float Min(params float[] values) {
			if (values.Length == 0) return 0f;
			float m = values[0];
			for (int i = 1; i < values.Length; i++) if (values[i] < m) m = values[i];
			return m;
		}
		public static int Min(int a, int b) => a < b ? a : b;
		public static int Min(params int[] values) {
			if (values.Length == 0) return 0;
			int m = values[0];
			for (int i = 1; i < values.Length; i++) if (values[i] < m) m = values[i];
			return m;
		}
		public static float Max(float a, float b) => a > b ? a : b;
		public static float Max(params float[] values) {
			if (values.Length == 0) return 0f;
			float m = values[0];
			for (int i = 1; i < values.Length; i++) if (values[i] > m) m = values[i];
			return m;
		}
		public static int Max(int a, int b) => a > b ? a : b;
		public static int Max(params int[] values) {
			if (values.Length == 0) return 0;
			int m = values[0];
			for (int i = 1; i < values.Length; i++) if (values[i] > m) m = values[i];
			return m;
		}
		public static float Pow(float f, float p) => (float)Math.Pow(f, p);
		public static float Exp(float power) => (float)Math.Exp(power);
		public static float Log(float f, float p) => (float)Math.Log(f, p);
		public static float Log(float f) => (float)Math.Log(f);
		public static float Floor(float f) => (float)Math.Floor(f);
		public static float Round(float f) => (float)Math.Round(f, MidpointRounding.ToEven);
		public static int CeilToInt(float f) => (int)Math.Ceiling(f);
		public static int FloorToInt(float f) => (int)Math.Floor(f);
		public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
		public static float Sign(float f) => f >= 0f ? 1f : -1f;

		public static float Clamp(float value, float min, float max) {
			if (value < min) value = min;
			else if (value > max) value = max;
			return value;
		}
		public static int Clamp(int value, int min, int max) {
			if (value < min) value = min;
			else if (value > max) value = max;
			return value;
		}
		public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;

		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
		public static float LerpUnclamped(float a, float b, float t) => a + (b - a) * t;
		// The fraction of the way from a to b at which value lies, kept to [0, 1]; an empty range gives 0.
		public static float InverseLerp(float a, float b, float value) {
			float span = b - a;
			return span == 0f ? 0f : Clamp01((value - a) / span);
		}

		// Turns from a by the shorter way round towards b, the fraction t of the turn.
		public static float LerpAngle(float a, float b, float t) => a + DeltaAngle(a, b) * Clamp01(t);

		// One step of at most maxDelta towards target, landing on it when it is that close.
		public static float MoveTowards(float current, float target, float maxDelta) {
			float gap = target - current;
			if (Math.Abs(gap) <= maxDelta) return target;
			return gap > 0f ? current + maxDelta : current - maxDelta;
		}

		// As MoveTowards, over the shorter way round the circle.
		public static float MoveTowardsAngle(float current, float target, float maxDelta) {
			float turn = DeltaAngle(current, target);
			if (Math.Abs(turn) <= maxDelta) return target;
			return turn > 0f ? current + maxDelta : current - maxDelta;
		}

		// Eases t in and out with the cubic 3t^2 - 2t^3 (flat at both ends) before blending.
		public static float SmoothStep(float from, float to, float t) {
			t = Clamp01(t);
			return LerpUnclamped(from, to, t * t * (3f - 2f * t));
		}

		// Floats keep about seven significant digits, so values closer than a millionth of their size
		// (of 1 when they are smaller) are taken as the same value reached by different rounding.
		public static bool Approximately(float a, float b) =>
			Math.Abs(a - b) <= 1e-6f * Math.Max(1f, Math.Max(Math.Abs(a), Math.Abs(b)));

		public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime) =>
			SmoothDamp(current, target, ref currentVelocity, smoothTime, Infinity, Time.deltaTime);
		public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed) =>
			SmoothDamp(current, target, ref currentVelocity, smoothTime, maxSpeed, Time.deltaTime);
		// The value rides a critically damped spring (x'' = -2w x' - w^2 x, x the gap to the target) with
		// w = 2 / smoothTime, stepped by its exact solution over deltaTime:
		//   x(t) = (x0 + (v0 + w x0) t) e^(-wt),  v(t) = (v0 - w (v0 + w x0) t) e^(-wt).
		// The step and the speed are kept to maxSpeed, and the value stops on the target rather than pass it.
		public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime) {
			float w = 2f / Max(smoothTime, 1e-4f);
			float gap = current - target;
			float push = (currentVelocity + w * gap) * deltaTime;
			float decay = (float)Math.Exp(-w * deltaTime);
			float step = (gap + push) * decay - gap;
			float velocity = (currentVelocity - w * push) * decay;
			float maxStep = maxSpeed * deltaTime;
			if (Math.Abs(step) > maxStep) step = step > 0f ? maxStep : -maxStep;
			currentVelocity = Clamp(velocity, -maxSpeed, maxSpeed);
			if (gap != 0f && (gap + step) * gap <= 0f) {
				currentVelocity = 0f;
				return target;
			}
			return current + step;
		}

		// SmoothDamp towards the turn of target nearest to current.
		public static float SmoothDampAngle(float current, float target, ref float currentVelocity, float smoothTime) =>
			SmoothDampAngle(current, target, ref currentVelocity, smoothTime, Infinity, Time.deltaTime);
		public static float SmoothDampAngle(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed) =>
			SmoothDampAngle(current, target, ref currentVelocity, smoothTime, maxSpeed, Time.deltaTime);
		public static float SmoothDampAngle(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime) =>
			SmoothDamp(current, current + DeltaAngle(current, target), ref currentVelocity, smoothTime, maxSpeed, deltaTime);

		// t wrapped into [0, length): the saw tooth of period length.
		public static float Repeat(float t, float length) {
			float r = t % length;
			if (r < 0f) r += length;
			return r < length ? r : 0f;
		}

		// The triangle wave rising from 0 to length and back over a period of 2 * length.
		public static float PingPong(float t, float length) {
			float p = Repeat(t, 2f * length);
			return p <= length ? p : 2f * length - p;
		}

		// The signed turn in degrees from current to target by the shorter way, in (-180, 180].
		public static float DeltaAngle(float current, float target) {
			float turn = (target - current) % 360f;
			if (turn > 180f) turn -= 360f;
			else if (turn <= -180f) turn += 360f;
			return turn;
		}

		// 2D gradient noise in about 0..1, smooth, repeating every 256 units.
		public static float PerlinNoise(float x, float y) {
			int xi = (int)Math.Floor(x), yi = (int)Math.Floor(y);
			float xf = x - xi, yf = y - yi;
			xi &= 255; yi &= 255;
			float u = Fade(xf), v = Fade(yf);
			int aa = Perm[Perm[xi] + yi], ab = Perm[Perm[xi] + yi + 1];
			int ba = Perm[Perm[xi + 1] + yi], bb = Perm[Perm[xi + 1] + yi + 1];
			float x1 = LerpUnclamped(Grad(aa, xf, yf), Grad(ba, xf - 1f, yf), u);
			float x2 = LerpUnclamped(Grad(ab, xf, yf - 1f), Grad(bb, xf - 1f, yf - 1f), u);
			float n = LerpUnclamped(x1, x2, v); // about -1..1
			return Clamp01(n * 0.5f + 0.5f);
		}

		static float Fade(float t) => t * t * t * (t * (t * 6f - 15f) + 10f);

		static float Grad(int hash, float x, float y) {
			switch (hash & 7) {
				case 0: return x + y;
				case 1: return -x + y;
				case 2: return x - y;
				case 3: return -x - y;
				case 4: return x;
				case 5: return -x;
				case 6: return y;
				default: return -y;
			}
		}

		static readonly int[] Perm = BuildPerm();

		static int[] BuildPerm() {
			int[] p = new int[256];
			for (int i = 0; i < 256; i++) p[i] = i;
			uint s = 0x9E3779B9u;
			for (int i = 255; i > 0; i--) {
				s ^= s << 13; s ^= s >> 17; s ^= s << 5;
				int j = (int)(s % (uint)(i + 1));
				int t = p[i]; p[i] = p[j]; p[j] = t;
			}
			int[] perm = new int[512];
			for (int i = 0; i < 512; i++) perm[i] = p[i & 255];
			return perm;
		}
	}
}
