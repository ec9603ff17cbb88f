// Stand-in geometry for the physics engine behind UnityEngine.Physics: a collider's world shape (an oriented box, or a
// capsule whose segment may be a point for a sphere), with point distance, overlap, ray and sphere casts.
using System;

namespace UnityEngine
{
	internal struct PhysicsShape
	{
		public bool isBox;
		public Vector3 center;       // box centre (world)
		public Vector3 ax, ay, az;   // box axes (world, unit)
		public Vector3 halfExtents;  // box half size, scaled (world)
		public Vector3 p0, p1;       // capsule segment (world); p0 == p1 for a sphere
		public float radius;         // capsule/sphere radius (world)
		public Vector3 min, max;     // world axis-aligned bounds

		public static PhysicsShape Box(Vector3 center, Vector3 ax, Vector3 ay, Vector3 az, Vector3 halfExtents)
		{
			var s = new PhysicsShape { isBox = true, center = center, ax = ax, ay = ay, az = az, halfExtents = halfExtents };
			var e = new Vector3(
				Math.Abs(ax.x) * halfExtents.x + Math.Abs(ay.x) * halfExtents.y + Math.Abs(az.x) * halfExtents.z,
				Math.Abs(ax.y) * halfExtents.x + Math.Abs(ay.y) * halfExtents.y + Math.Abs(az.y) * halfExtents.z,
				Math.Abs(ax.z) * halfExtents.x + Math.Abs(ay.z) * halfExtents.y + Math.Abs(az.z) * halfExtents.z);
			s.min = center - e;
			s.max = center + e;
			return s;
		}

		public static PhysicsShape Capsule(Vector3 p0, Vector3 p1, float radius)
		{
			var s = new PhysicsShape { isBox = false, p0 = p0, p1 = p1, radius = radius, center = (p0 + p1) * 0.5f };
			var r = new Vector3(radius, radius, radius);
			s.min = Vector3.Min(p0, p1) - r;
			s.max = Vector3.Max(p0, p1) + r;
			return s;
		}

		public readonly bool BoundsOverlap(in PhysicsShape o) =>
			min.x <= o.max.x && max.x >= o.min.x && min.y <= o.max.y && max.y >= o.min.y && min.z <= o.max.z && max.z >= o.min.z;

		// ---- closest points and distances ----

		public static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
		{
			Vector3 ab = b - a;
			float len2 = Vector3.Dot(ab, ab);
			if (len2 < 1e-12f) return a;
			float t = Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2);
			return a + ab * t;
		}

		// Box frame: world point or direction to the box's own axes and back.
		readonly Vector3 ToBox(Vector3 v) => new Vector3(Vector3.Dot(v, ax), Vector3.Dot(v, ay), Vector3.Dot(v, az));
		readonly Vector3 FromBox(Vector3 v) => ax * v.x + ay * v.y + az * v.z;

		// Closest point of the solid shape to p (p itself when inside).
		public readonly Vector3 ClosestPoint(Vector3 p)
		{
			if (isBox) {
				Vector3 l = ToBox(p - center);
				var c = new Vector3(
					Mathf.Clamp(l.x, -halfExtents.x, halfExtents.x),
					Mathf.Clamp(l.y, -halfExtents.y, halfExtents.y),
					Mathf.Clamp(l.z, -halfExtents.z, halfExtents.z));
				return center + FromBox(c);
			}
			Vector3 q = ClosestOnSegment(p0, p1, p);
			Vector3 d = p - q;
			float m = d.magnitude;
			if (m <= radius) return p;
			return q + d * (radius / m);
		}

		public readonly float Distance(Vector3 p) => (p - ClosestPoint(p)).magnitude;

		// Smallest distance from the segment a-b to the shape (convex along the segment: golden-section search).
		public readonly float SegmentDistance(Vector3 a, Vector3 b)
		{
			if ((b - a).sqrMagnitude < 1e-12f) return Distance(a);
			float lo = 0f, hi = 1f;
			const float g = 0.618034f;
			float x1 = hi - g * (hi - lo), x2 = lo + g * (hi - lo);
			float f1 = Distance(Vector3.LerpUnclamped(a, b, x1)), f2 = Distance(Vector3.LerpUnclamped(a, b, x2));
			for (int i = 0; i < 40; i++) {
				if (f1 <= f2) { hi = x2; x2 = x1; f2 = f1; x1 = hi - g * (hi - lo); f1 = Distance(Vector3.LerpUnclamped(a, b, x1)); }
				else { lo = x1; x1 = x2; f1 = f2; x2 = lo + g * (hi - lo); f2 = Distance(Vector3.LerpUnclamped(a, b, x2)); }
			}
			return Math.Min(Math.Min(f1, f2), Math.Min(Distance(a), Distance(b)));
		}

		// ---- overlap ----

		public static bool Overlap(in PhysicsShape a, in PhysicsShape b)
		{
			if (!a.BoundsOverlap(b)) return false;
			if (!a.isBox) return b.SegmentDistance(a.p0, a.p1) <= a.radius + 1e-5f;
			if (!b.isBox) return a.SegmentDistance(b.p0, b.p1) <= b.radius + 1e-5f;
			return BoxBox(a, b);
		}

		static bool BoxBox(in PhysicsShape a, in PhysicsShape b)
		{
			var ua = new[] { a.ax, a.ay, a.az };
			var ub = new[] { b.ax, b.ay, b.az };
			Vector3 t = b.center - a.center;
			for (int i = 0; i < 3; i++) {
				if (Separated(ua[i], t, a, ua, b, ub)) return false;
				if (Separated(ub[i], t, a, ua, b, ub)) return false;
			}
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++) {
					Vector3 l = Vector3.Cross(ua[i], ub[j]);
					if (l.sqrMagnitude < 1e-8f) continue;
					if (Separated(l.normalized, t, a, ua, b, ub)) return false;
				}
			return true;
		}

		static bool Separated(Vector3 l, Vector3 t, in PhysicsShape a, Vector3[] ua, in PhysicsShape b, Vector3[] ub)
		{
			float ra = Math.Abs(Vector3.Dot(ua[0], l)) * a.halfExtents.x + Math.Abs(Vector3.Dot(ua[1], l)) * a.halfExtents.y + Math.Abs(Vector3.Dot(ua[2], l)) * a.halfExtents.z;
			float rb = Math.Abs(Vector3.Dot(ub[0], l)) * b.halfExtents.x + Math.Abs(Vector3.Dot(ub[1], l)) * b.halfExtents.y + Math.Abs(Vector3.Dot(ub[2], l)) * b.halfExtents.z;
			return Math.Abs(Vector3.Dot(t, l)) > ra + rb + 1e-5f;
		}

		// ---- casts ----

		// Sweeps a sphere of radius sweep (0: a ray) from o along the unit direction d. Returns false when nothing is
		// hit within maxDistance; startsInside is set when the swept sphere (or the ray origin) already overlaps the shape.
		public readonly bool Cast(Vector3 o, Vector3 d, float sweep, float maxDistance, out float distance, out Vector3 point, out Vector3 normal, out bool startsInside)
		{
			distance = 0f; point = Vector3.zero; normal = Vector3.zero; startsInside = false;
			if (!CrossesBounds(o, d, Math.Max(0f, sweep), maxDistance)) return false;
			if (isBox) {
				Vector3 lo = ToBox(o - center), ld = ToBox(d);
				if (sweep <= 0f) {
					if (!RayBox(lo, ld, halfExtents, out float t, out int axis, out bool inside)) return false;
					if (inside) { startsInside = true; return false; }
					if (t > maxDistance) return false;
					var n = Vector3.zero;
					n[axis] = ld[axis] > 0f ? -1f : 1f;
					distance = t; point = o + d * t; normal = FromBox(n);
					return true;
				}
				if (Distance(o) < sweep) { startsInside = true; return false; }
				float best = float.PositiveInfinity;
				for (int i = 0; i < 3; i++) {
					Vector3 he = halfExtents;
					he[i] += sweep;
					if (RayBox(lo, ld, he, out float t, out _, out bool inside) && !inside && t < best) best = t;
				}
				Vector3 h = halfExtents;
				for (int i = 0; i < 3; i++) {
					int j = (i + 1) % 3, k = (i + 2) % 3;
					for (int sj = -1; sj <= 1; sj += 2)
						for (int sk = -1; sk <= 1; sk += 2) {
							Vector3 a = Vector3.zero, b = Vector3.zero;
							a[i] = -h[i]; b[i] = h[i];
							a[j] = b[j] = sj * h[j];
							a[k] = b[k] = sk * h[k];
							float t = RayCapsule(lo, ld, a, b, sweep);
							if (t >= 0f && t < best) best = t;
						}
				}
				if (float.IsPositiveInfinity(best) || best > maxDistance) return false;
				distance = best;
				Vector3 c = o + d * best;
				point = ClosestPoint(c);
				normal = (c - point).normalized;
				return true;
			}
			float r = radius + Math.Max(0f, sweep);
			if ((o - ClosestOnSegment(p0, p1, o)).magnitude < r) { startsInside = true; return false; }
			float tc = RayCapsule(o, d, p0, p1, r);
			if (tc < 0f || tc > maxDistance) return false;
			distance = tc;
			Vector3 pc = o + d * tc;
			normal = (pc - ClosestOnSegment(p0, p1, pc)).normalized;
			point = pc - normal * Math.Max(0f, sweep);
			return true;
		}

		// Quick test of the swept segment against the world bounds grown by the sweep radius.
		readonly bool CrossesBounds(Vector3 o, Vector3 d, float sweep, float maxDistance)
		{
			float tmin = 0f, tmax = maxDistance;
			for (int i = 0; i < 3; i++) {
				float lo = min[i] - sweep, hi = max[i] + sweep, oi = o[i], di = d[i];
				if (Math.Abs(di) < 1e-9f) {
					if (oi < lo || oi > hi) return false;
					continue;
				}
				float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
				if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
				if (t1 > tmin) tmin = t1;
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}
			return true;
		}

		// Slab test against the box [-he, he] in its own frame.
		static bool RayBox(Vector3 o, Vector3 d, Vector3 he, out float tEnter, out int axis, out bool inside)
		{
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			axis = 0; tEnter = 0f; inside = false;
			for (int i = 0; i < 3; i++) {
				if (Math.Abs(d[i]) < 1e-9f) {
					if (Math.Abs(o[i]) > he[i]) return false;
					continue;
				}
				float t1 = (-he[i] - o[i]) / d[i], t2 = (he[i] - o[i]) / d[i];
				if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
				if (t1 > tmin) { tmin = t1; axis = i; }
				if (t2 < tmax) tmax = t2;
				if (tmin > tmax) return false;
			}
			if (tmax < 0f) return false;
			if (tmin < 0f) { inside = true; return true; }
			tEnter = tmin;
			return true;
		}

		// First hit distance of the ray o + d t (d unit, o outside) with the capsule a-b of radius r, or -1.
		static float RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r)
		{
			float best = float.PositiveInfinity;
			Vector3 ba = b - a;
			float baba = Vector3.Dot(ba, ba);
			if (baba > 1e-12f) {
				Vector3 oa = o - a;
				float bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa), rdoa = Vector3.Dot(d, oa), oaoa = Vector3.Dot(oa, oa);
				float qa = baba - bard * bard, qb = baba * rdoa - baoa * bard, qc = baba * oaoa - baoa * baoa - r * r * baba;
				if (qa > 1e-9f) {
					float h = qb * qb - qa * qc;
					if (h >= 0f) {
						float t = (-qb - (float)Math.Sqrt(h)) / qa;
						float y = baoa + t * bard;
						if (t >= 0f && y > 0f && y < baba) best = t;
					}
				}
			}
			float ts = RaySphere(o, d, a, r);
			if (ts >= 0f && ts < best) best = ts;
			ts = RaySphere(o, d, b, r);
			if (ts >= 0f && ts < best) best = ts;
			return float.IsPositiveInfinity(best) ? -1f : best;
		}

		static float RaySphere(Vector3 o, Vector3 d, Vector3 c, float r)
		{
			Vector3 oc = o - c;
			float b = Vector3.Dot(oc, d), cc = Vector3.Dot(oc, oc) - r * r;
			float h = b * b - cc;
			if (h < 0f) return -1f;
			float t = -b - (float)Math.Sqrt(h);
			return t >= 0f ? t : -1f;
		}
	}
}
