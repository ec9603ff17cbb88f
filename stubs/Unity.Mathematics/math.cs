// Stand-in for Unity.Mathematics.math: the shader-style functions the scripts use (component-wise over float, float2/3/4
// and int vectors; vector functions dot/length/cross/normalize; matrix mul and inverse). Real math.
using System;

namespace Unity.Mathematics
{
	public static partial class math
	{
		public const float PI = 3.14159265358979323846f;
		public const float E = 2.71828182845904523536f;
		public const float EPSILON = 1.1920929e-7f;
		public const float INFINITY = float.PositiveInfinity;
		public const float FLT_MIN_NORMAL = 1.175494351e-38f;

		public static float abs(float x) => Math.Abs(x);
		public static float2 abs(float2 x) => new float2(Math.Abs(x.x), Math.Abs(x.y));
		public static float3 abs(float3 x) => new float3(Math.Abs(x.x), Math.Abs(x.y), Math.Abs(x.z));
		public static float4 abs(float4 x) => new float4(Math.Abs(x.x), Math.Abs(x.y), Math.Abs(x.z), Math.Abs(x.w));
		public static float sqrt(float x) => (float)Math.Sqrt(x);
		public static float2 sqrt(float2 x) => new float2((float)Math.Sqrt(x.x), (float)Math.Sqrt(x.y));
		public static float3 sqrt(float3 x) => new float3((float)Math.Sqrt(x.x), (float)Math.Sqrt(x.y), (float)Math.Sqrt(x.z));
		public static float4 sqrt(float4 x) => new float4((float)Math.Sqrt(x.x), (float)Math.Sqrt(x.y), (float)Math.Sqrt(x.z), (float)Math.Sqrt(x.w));
		/// <summary>
		/// rsqrt is internal in this stub, so only code in this assembly can call it, whereas
		/// Unity.Mathematics makes it public.
		/// </summary>
		internal static float rsqrt(float x) => 1f / (float)Math.Sqrt(x);
		internal static float2 rsqrt(float2 x) => new float2(1f / (float)Math.Sqrt(x.x), 1f / (float)Math.Sqrt(x.y));
		internal static float3 rsqrt(float3 x) => new float3(1f / (float)Math.Sqrt(x.x), 1f / (float)Math.Sqrt(x.y), 1f / (float)Math.Sqrt(x.z));
		internal static float4 rsqrt(float4 x) => new float4(1f / (float)Math.Sqrt(x.x), 1f / (float)Math.Sqrt(x.y), 1f / (float)Math.Sqrt(x.z), 1f / (float)Math.Sqrt(x.w));
		public static float exp2(float x) => (float)Math.Pow(2.0, x);
		public static float2 exp2(float2 x) => new float2((float)Math.Pow(2.0, x.x), (float)Math.Pow(2.0, x.y));
		public static float3 exp2(float3 x) => new float3((float)Math.Pow(2.0, x.x), (float)Math.Pow(2.0, x.y), (float)Math.Pow(2.0, x.z));
		public static float4 exp2(float4 x) => new float4((float)Math.Pow(2.0, x.x), (float)Math.Pow(2.0, x.y), (float)Math.Pow(2.0, x.z), (float)Math.Pow(2.0, x.w));
		public static float log(float x) => (float)Math.Log(x);
		public static float2 log(float2 x) => new float2((float)Math.Log(x.x), (float)Math.Log(x.y));
		public static float3 log(float3 x) => new float3((float)Math.Log(x.x), (float)Math.Log(x.y), (float)Math.Log(x.z));
		public static float4 log(float4 x) => new float4((float)Math.Log(x.x), (float)Math.Log(x.y), (float)Math.Log(x.z), (float)Math.Log(x.w));
		public static float log2(float x) => (float)Math.Log2(x);
		public static float2 log2(float2 x) => new float2((float)Math.Log2(x.x), (float)Math.Log2(x.y));
		public static float3 log2(float3 x) => new float3((float)Math.Log2(x.x), (float)Math.Log2(x.y), (float)Math.Log2(x.z));
		public static float4 log2(float4 x) => new float4((float)Math.Log2(x.x), (float)Math.Log2(x.y), (float)Math.Log2(x.z), (float)Math.Log2(x.w));
		public static float sin(float x) => (float)Math.Sin(x);
		public static float2 sin(float2 x) => new float2((float)Math.Sin(x.x), (float)Math.Sin(x.y));
		public static float3 sin(float3 x) => new float3((float)Math.Sin(x.x), (float)Math.Sin(x.y), (float)Math.Sin(x.z));
		public static float4 sin(float4 x) => new float4((float)Math.Sin(x.x), (float)Math.Sin(x.y), (float)Math.Sin(x.z), (float)Math.Sin(x.w));
		/// <summary>
		/// cos is internal in this stub, so outside callers can reach it only through sincos,
		/// whereas Unity.Mathematics makes it public.
		/// </summary>
		internal static float cos(float x) => (float)Math.Cos(x);
		internal static float2 cos(float2 x) => new float2((float)Math.Cos(x.x), (float)Math.Cos(x.y));
		internal static float3 cos(float3 x) => new float3((float)Math.Cos(x.x), (float)Math.Cos(x.y), (float)Math.Cos(x.z));
		internal static float4 cos(float4 x) => new float4((float)Math.Cos(x.x), (float)Math.Cos(x.y), (float)Math.Cos(x.z), (float)Math.Cos(x.w));
		public static float tan(float x) => (float)Math.Tan(x);
		public static float2 tan(float2 x) => new float2((float)Math.Tan(x.x), (float)Math.Tan(x.y));
		public static float3 tan(float3 x) => new float3((float)Math.Tan(x.x), (float)Math.Tan(x.y), (float)Math.Tan(x.z));
		public static float4 tan(float4 x) => new float4((float)Math.Tan(x.x), (float)Math.Tan(x.y), (float)Math.Tan(x.z), (float)Math.Tan(x.w));
		public static float atan(float x) => (float)Math.Atan(x);
		public static float2 atan(float2 x) => new float2((float)Math.Atan(x.x), (float)Math.Atan(x.y));
		public static float3 atan(float3 x) => new float3((float)Math.Atan(x.x), (float)Math.Atan(x.y), (float)Math.Atan(x.z));
		public static float4 atan(float4 x) => new float4((float)Math.Atan(x.x), (float)Math.Atan(x.y), (float)Math.Atan(x.z), (float)Math.Atan(x.w));
		public static float floor(float x) => (float)Math.Floor(x);
		public static float2 floor(float2 x) => new float2((float)Math.Floor(x.x), (float)Math.Floor(x.y));
		public static float3 floor(float3 x) => new float3((float)Math.Floor(x.x), (float)Math.Floor(x.y), (float)Math.Floor(x.z));
		public static float4 floor(float4 x) => new float4((float)Math.Floor(x.x), (float)Math.Floor(x.y), (float)Math.Floor(x.z), (float)Math.Floor(x.w));
		public static float ceil(float x) => (float)Math.Ceiling(x);
		public static float2 ceil(float2 x) => new float2((float)Math.Ceiling(x.x), (float)Math.Ceiling(x.y));
		public static float3 ceil(float3 x) => new float3((float)Math.Ceiling(x.x), (float)Math.Ceiling(x.y), (float)Math.Ceiling(x.z));
		public static float4 ceil(float4 x) => new float4((float)Math.Ceiling(x.x), (float)Math.Ceiling(x.y), (float)Math.Ceiling(x.z), (float)Math.Ceiling(x.w));
		public static float sign(float x) => (x > 0f ? 1f : 0f) - (x < 0f ? 1f : 0f);
		public static float2 sign(float2 x) => new float2((x.x > 0f ? 1f : 0f) - (x.x < 0f ? 1f : 0f), (x.y > 0f ? 1f : 0f) - (x.y < 0f ? 1f : 0f));
		public static float3 sign(float3 x) => new float3((x.x > 0f ? 1f : 0f) - (x.x < 0f ? 1f : 0f), (x.y > 0f ? 1f : 0f) - (x.y < 0f ? 1f : 0f), (x.z > 0f ? 1f : 0f) - (x.z < 0f ? 1f : 0f));
		public static float4 sign(float4 x) => new float4((x.x > 0f ? 1f : 0f) - (x.x < 0f ? 1f : 0f), (x.y > 0f ? 1f : 0f) - (x.y < 0f ? 1f : 0f), (x.z > 0f ? 1f : 0f) - (x.z < 0f ? 1f : 0f), (x.w > 0f ? 1f : 0f) - (x.w < 0f ? 1f : 0f));
		public static float saturate(float x) => Math.Clamp(x, 0f, 1f);
		public static float2 saturate(float2 x) => new float2(Math.Clamp(x.x, 0f, 1f), Math.Clamp(x.y, 0f, 1f));
		public static float3 saturate(float3 x) => new float3(Math.Clamp(x.x, 0f, 1f), Math.Clamp(x.y, 0f, 1f), Math.Clamp(x.z, 0f, 1f));
		public static float4 saturate(float4 x) => new float4(Math.Clamp(x.x, 0f, 1f), Math.Clamp(x.y, 0f, 1f), Math.Clamp(x.z, 0f, 1f), Math.Clamp(x.w, 0f, 1f));
		/// <summary>
		/// Math.Abs throws an OverflowException for int.MinValue, whereas Unity.Mathematics returns
		/// int.MinValue unchanged; the int2, int3 and int4 abs overloads below behave the same way
		/// as this one.
		/// </summary>
		public static int abs(int x) => Math.Abs(x);
		public static int sign(int x) => Math.Sign(x);
		public static int2 abs(int2 x) => new int2(Math.Abs(x.x), Math.Abs(x.y));
		public static int2 sign(int2 x) => new int2(Math.Sign(x.x), Math.Sign(x.y));
		public static int3 abs(int3 x) => new int3(Math.Abs(x.x), Math.Abs(x.y), Math.Abs(x.z));
		public static int3 sign(int3 x) => new int3(Math.Sign(x.x), Math.Sign(x.y), Math.Sign(x.z));
		public static int4 abs(int4 x) => new int4(Math.Abs(x.x), Math.Abs(x.y), Math.Abs(x.z), Math.Abs(x.w));
		public static int4 sign(int4 x) => new int4(Math.Sign(x.x), Math.Sign(x.y), Math.Sign(x.z), Math.Sign(x.w));
		public static float min(float a, float b) => Math.Min(a, b);
		public static float2 min(float2 a, float2 b) => new float2(Math.Min(a.x, b.x), Math.Min(a.y, b.y));
		public static float3 min(float3 a, float3 b) => new float3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
		public static float4 min(float4 a, float4 b) => new float4(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z), Math.Min(a.w, b.w));
		public static float max(float a, float b) => Math.Max(a, b);
		public static float2 max(float2 a, float2 b) => new float2(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
		public static float3 max(float3 a, float3 b) => new float3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
		public static float4 max(float4 a, float4 b) => new float4(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z), Math.Max(a.w, b.w));
		public static int min(int a, int b) => Math.Min(a, b);
		public static int max(int a, int b) => Math.Max(a, b);
		public static int2 min(int2 a, int2 b) => new int2(Math.Min(a.x, b.x), Math.Min(a.y, b.y));
		public static int2 max(int2 a, int2 b) => new int2(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
		public static int3 min(int3 a, int3 b) => new int3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
		public static int3 max(int3 a, int3 b) => new int3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
		public static int4 min(int4 a, int4 b) => new int4(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z), Math.Min(a.w, b.w));
		public static int4 max(int4 a, int4 b) => new int4(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z), Math.Max(a.w, b.w));
		public static uint min(uint a, uint b) => Math.Min(a, b);
		public static uint max(uint a, uint b) => Math.Max(a, b);
		public static uint2 min(uint2 a, uint2 b) => new uint2(Math.Min(a.x, b.x), Math.Min(a.y, b.y));
		public static uint2 max(uint2 a, uint2 b) => new uint2(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
		public static float clamp(float x, float a, float b) => max(a, min(b, x));
		public static float lerp(float a, float b, float t) => a + t * (b - a);
		public static float unlerp(float a, float b, float x) => (x - a) / (b - a);
		public static float smoothstep(float a, float b, float x) { float t = saturate((x - a) / (b - a)); return t * t * (3f - 2f * t); }
		public static void sincos(float x, out float s, out float c) { s = sin(x); c = cos(x); }
		public static float2 clamp(float2 x, float2 a, float2 b) => max(a, min(b, x));
		public static float2 lerp(float2 a, float2 b, float2 t) => a + t * (b - a);
		public static float2 lerp(float2 a, float2 b, float t) => a + t * (b - a);
		public static float2 unlerp(float2 a, float2 b, float2 x) => (x - a) / (b - a);
		public static float2 smoothstep(float2 a, float2 b, float2 x) { float2 t = saturate((x - a) / (b - a)); return t * t * (3f - 2f * t); }
		public static void sincos(float2 x, out float2 s, out float2 c) { s = sin(x); c = cos(x); }
		public static float3 clamp(float3 x, float3 a, float3 b) => max(a, min(b, x));
		public static float3 lerp(float3 a, float3 b, float3 t) => a + t * (b - a);
		public static float3 lerp(float3 a, float3 b, float t) => a + t * (b - a);
		public static float3 unlerp(float3 a, float3 b, float3 x) => (x - a) / (b - a);
		public static float3 smoothstep(float3 a, float3 b, float3 x) { float3 t = saturate((x - a) / (b - a)); return t * t * (3f - 2f * t); }
		public static void sincos(float3 x, out float3 s, out float3 c) { s = sin(x); c = cos(x); }
		public static float4 clamp(float4 x, float4 a, float4 b) => max(a, min(b, x));
		public static float4 lerp(float4 a, float4 b, float4 t) => a + t * (b - a);
		public static float4 lerp(float4 a, float4 b, float t) => a + t * (b - a);
		public static float4 unlerp(float4 a, float4 b, float4 x) => (x - a) / (b - a);
		public static float4 smoothstep(float4 a, float4 b, float4 x) { float4 t = saturate((x - a) / (b - a)); return t * t * (3f - 2f * t); }
		public static void sincos(float4 x, out float4 s, out float4 c) { s = sin(x); c = cos(x); }
		public static int clamp(int x, int a, int b) => max(a, min(b, x));
		public static int2 clamp(int2 x, int2 a, int2 b) => max(a, min(b, x));
		public static int3 clamp(int3 x, int3 a, int3 b) => max(a, min(b, x));
		public static int4 clamp(int4 x, int4 a, int4 b) => max(a, min(b, x));
		public static float dot(float2 x, float2 y) => x.x * y.x + x.y * y.y;
		public static float length(float2 x) => (float)Math.Sqrt(dot(x, x));
		public static float distance(float2 x, float2 y) => length(y - x);
		public static float2 normalize(float2 x) => rsqrt(dot(x, x)) * x;
		public static float dot(float3 x, float3 y) => x.x * y.x + x.y * y.y + x.z * y.z;
		public static float length(float3 x) => (float)Math.Sqrt(dot(x, x));
		public static float distance(float3 x, float3 y) => length(y - x);
		public static float3 normalize(float3 x) => rsqrt(dot(x, x)) * x;
		public static float dot(float4 x, float4 y) => x.x * y.x + x.y * y.y + x.z * y.z + x.w * y.w;
		public static float length(float4 x) => (float)Math.Sqrt(dot(x, x));
		public static float distance(float4 x, float4 y) => length(y - x);
		public static float4 normalize(float4 x) => rsqrt(dot(x, x)) * x;
		public static float dot(float x, float y) => x * y;
		public static float length(float x) => (float)Math.Sqrt(dot(x, x));
		public static float distance(float x, float y) => length(y - x);
		public static int dot(int2 x, int2 y) => x.x * y.x + x.y * y.y;
		public static int dot(int3 x, int3 y) => x.x * y.x + x.y * y.y + x.z * y.z;
		public static int dot(int4 x, int4 y) => x.x * y.x + x.y * y.y + x.z * y.z + x.w * y.w;
		public static float3 cross(float3 x, float3 y) => new float3(x.y * y.z - x.z * y.y, x.z * y.x - x.x * y.z, x.x * y.y - x.y * y.x);
		public static bool isnan(float x) => float.IsNaN(x);
		public static bool isinf(float x) => float.IsInfinity(x);
		public static float asfloat(int x) => BitConverter.Int32BitsToSingle(x);
		public static float asfloat(uint x) => BitConverter.Int32BitsToSingle((int)x);
	}
}
