// Stand-in for UnityEngine.Physics, RaycastHit and QueryTriggerInteraction: ray casts, sphere casts and overlap tests
// against the Box/Sphere/Capsule colliders of live, active, enabled objects, filtered by layer mask and trigger rule;
// gravity and IgnoreCollision (used by the contact step) as settings.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum QueryTriggerInteraction
	{
		UseGlobal = 0,
		Ignore = 1,
		Collide = 2,
	}

	public struct RaycastHit
	{
		internal Collider m_Collider;

		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider => m_Collider;
		/// <summary>
		/// This gives the hit collider's own transform; Unity gives the attached Rigidbody's
		/// transform when there is one, so the two differ for colliders on child objects of a body.
		/// </summary>
		public Transform transform => m_Collider != null ? m_Collider.transform : null;
	}

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = ~0;

		internal static readonly Vector3 DefaultGravity = new Vector3(0f, -9.81f, 0f);

		public static Vector3 gravity { get; set; } = DefaultGravity;

		// ---- Raycast ----
		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			CastFirst(origin, direction, 0f, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

		public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			CastFirst(ray.origin, ray.direction, 0f, out _, maxDistance, layerMask, queryTriggerInteraction);

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			CastFirst(ray.origin, ray.direction, 0f, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			CastAll(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction).ToArray();

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			CastAll(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction).ToArray();

		public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			Fill(CastAll(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction), results);

		public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			Fill(CastAll(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction), results);

		// ---- SphereCast ----
		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			CastFirst(origin, direction, radius, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

		public static bool SphereCast(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			CastFirst(ray.origin, ray.direction, radius, out _, maxDistance, layerMask, queryTriggerInteraction);

		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			CastFirst(ray.origin, ray.direction, radius, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			CastAll(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction).ToArray();

		public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			CastAll(ray.origin, ray.direction, radius, maxDistance, layerMask, queryTriggerInteraction).ToArray();

		public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			Fill(CastAll(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction), results);

		public static int SphereCastNonAlloc(Ray ray, float radius, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
			Fill(CastAll(ray.origin, ray.direction, radius, maxDistance, layerMask, queryTriggerInteraction), results);

		// ---- overlap tests ----
		public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			int n = 0;
			foreach (Collider c in LiveComponents<Collider>.items) {
				if (n >= results.Length) break;
				if (!Accepts(c, layerMask, queryTriggerInteraction)) continue;
				if (c.Shape.Distance(position) <= radius) results[n++] = c;
			}
			return n;
		}

		public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			foreach (Collider c in LiveComponents<Collider>.items)
				if (Accepts(c, layerMask, queryTriggerInteraction) && c.Shape.SegmentDistance(start, end) <= radius) return true;
			return false;
		}

		// ---- settings ----
		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true) =>
			PhysicsWorld.SetIgnored(collider1, collider2, ignore);

		/// <summary>
		/// This stub has an empty body; Unity pushes pending Transform changes into its physics
		/// scene here. In this stub a collider's shape rebuilds itself whenever its transform's
		/// world version changes, so there is nothing to push.
		/// </summary>
		public static void SyncTransforms() { }

		// ---- the queries ----
		// A live collider on a layer of the mask, a trigger unless the rule ignores triggers (by default they are hit).
		internal static bool Accepts(Collider c, int layerMask, QueryTriggerInteraction q)
		{
			if (!c.IsLive || (layerMask & (1 << c.gameObject.layer)) == 0) return false;
			// UseGlobal always counts as Collide here; Unity instead reads its
			// Physics.queriesHitTriggers setting for it, which is true by default. Only Ignore
			// keeps triggers out.
			return !c.isTrigger || q != QueryTriggerInteraction.Ignore;
		}

		static bool CastFirst(Vector3 origin, Vector3 direction, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q)
		{
			hitInfo = default;
			Vector3 d = direction.normalized;
			if (d == Vector3.zero) return false;
			bool found = false;
			foreach (Collider c in LiveComponents<Collider>.items) {
				if (!Accepts(c, layerMask, q)) continue;
				if (!c.Shape.Cast(origin, d, radius, maxDistance, out float dist, out Vector3 p, out Vector3 n, out _)) continue;
				if (found && dist >= hitInfo.distance) continue;
				hitInfo = new RaycastHit { point = p, normal = n, distance = dist, m_Collider = c };
				found = true;
			}
			return found;
		}

		// All hits sorted by distance; a swept sphere that starts overlapping a collider reports it at distance 0
		// with a zero point and the normal against the sweep, as Unity does.
		static List<RaycastHit> CastAll(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q)
		{
			var hits = new List<RaycastHit>();
			Vector3 d = direction.normalized;
			if (d == Vector3.zero) return hits;
			foreach (Collider c in LiveComponents<Collider>.items) {
				if (!Accepts(c, layerMask, q)) continue;
				if (c.Shape.Cast(origin, d, radius, maxDistance, out float dist, out Vector3 p, out Vector3 n, out bool inside))
					hits.Add(new RaycastHit { point = p, normal = n, distance = dist, m_Collider = c });
				else if (inside && radius > 0f)
					hits.Add(new RaycastHit { point = Vector3.zero, normal = -d, distance = 0f, m_Collider = c });
			}
			// This sort means every *All and *NonAlloc result comes nearest first; Unity does not
			// specify the order of those results.
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits;
		}

		static int Fill(List<RaycastHit> hits, RaycastHit[] results)
		{
			int n = Math.Min(hits.Count, results.Length);
			for (int i = 0; i < n; i++) results[i] = hits[i];
			return n;
		}
	}
}
