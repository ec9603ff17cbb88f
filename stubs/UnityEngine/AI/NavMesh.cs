// Stand-in for UnityEngine.AI (NavMesh, NavMeshAgent, NavMeshPath, NavMeshPathStatus, NavMeshObstacle): paths are the
// straight line from start to end; an agent walks its path at its speed (with its acceleration) in the frame loop's
// update, moving and turning its transform when updatePosition/updateRotation; obstacles keep their settings.
using System;
using System.Runtime.CompilerServices;

namespace UnityEngine.AI
{
	public enum NavMeshPathStatus
	{
		PathComplete = 0,
		PathPartial = 1,
		PathInvalid = 2,
	}

	public sealed class NavMeshPath
	{
		internal Vector3[] m_Corners = new Vector3[0];

		public Vector3[] corners => (Vector3[])m_Corners.Clone();
		public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;

		internal void SetStraight(Vector3 start, Vector3 end)
		{
			m_Corners = new[] { start, end };
			status = NavMeshPathStatus.PathComplete;
		}
	}

	public static class NavMesh
	{
		/// <summary>
		/// Ignores areaMask and any navmesh: every call gives a straight two-corner path from
		/// source to target, marked PathComplete, and returns true, whereas Unity searches the
		/// baked navmesh and can return false or a partial path.
		/// </summary>
		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
		{
			path.SetStraight(sourcePosition, targetPosition);
			return true;
		}
	}

	public class NavMeshObstacle : Behaviour
	{
		internal NavMeshObstacle() { } // reached by reflection (AddComponent)

		public bool carving { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
	}

	public class NavMeshAgent : Behaviour
	{
		const float TurnSpeed = 120f; // degrees a second

		internal NavMeshAgent() { } // reached by reflection (AddComponent)

		NavMeshPath m_Path = new NavMeshPath();
		Vector3 m_NextPosition;
		bool m_Placed;

		public float speed { get; set; } = 3.5f;
		public float acceleration { get; set; } = 8f;
		public float stoppingDistance { get; set; }
		public bool updatePosition { get; set; } = true;
		public bool updateRotation { get; set; } = true;
		public bool hasPath { get; private set; }
		/// <summary>
		/// This is always false in this stub because paths are set at once, whereas in Unity it is
		/// true while a requested path is still being computed.
		/// </summary>
		public bool pathPending => false;
		public Vector3 velocity { get; set; }
		public Vector3 pathEndPosition { get; private set; }

		public NavMeshPath path
		{
			get
			{
				var copy = new NavMeshPath { m_Corners = (Vector3[])m_Path.m_Corners.Clone() };
				copy.status = m_Path.status;
				return copy;
			}
			set
			{
				m_Path = new NavMeshPath { m_Corners = (Vector3[])value.m_Corners.Clone(), status = value.status };
				hasPath = m_Path.m_Corners.Length > 0;
				pathEndPosition = hasPath ? m_Path.m_Corners[m_Path.m_Corners.Length - 1] : m_NextPosition;
			}
		}

		public Vector3 nextPosition
		{
			get { Place(); return m_NextPosition; }
			set { m_NextPosition = value; m_Placed = true; }
		}

		public bool SetDestination(Vector3 target)
		{
			if (!isActiveAndEnabled) return false;
			Place();
			m_Path.SetStraight(m_NextPosition, target);
			hasPath = true;
			pathEndPosition = target;
			return true;
		}

		// The agent starts where its transform is when first used or (re-)enabled.
		void Place()
		{
			if (m_Placed) return;
			m_NextPosition = transform.position;
			m_Placed = true;
		}

		// Enabling places the agent at its transform; disabling drops its path.
		internal override void OnEngineEnable()
		{
			m_Placed = false;
			LiveComponents<NavMeshAgent>.Add(this);
		}

		internal override void OnEngineDisable()
		{
			hasPath = false;
			velocity = Vector3.zero;
			LiveComponents<NavMeshAgent>.Remove(this);
		}

		[ModuleInitializer]
		internal static void Init() => EngineLoop.Update += Tick;

		static void Tick()
		{
			float dt = Time.deltaTime;
			foreach (NavMeshAgent a in LiveComponents<NavMeshAgent>.Snapshot())
				if (Object.IsAlive(a) && a.isActiveAndEnabled) a.Move(dt);
		}

		void Move(float dt)
		{
			Place();
			if (!hasPath || dt <= 0f) {
				velocity = Vector3.zero;
				return;
			}
			Vector3 to = pathEndPosition - m_NextPosition;
			float remaining = to.magnitude;
			if (remaining <= Math.Max(stoppingDistance, 1e-4f)) {
				velocity = Vector3.zero;
				hasPath = false;
				return;
			}
			float v = Math.Min(speed, velocity.magnitude + acceleration * dt);
			float step = Math.Min(v * dt, remaining - stoppingDistance);
			Vector3 dir = to / remaining;
			velocity = dir * (step / dt);
			m_NextPosition += dir * step;
			m_Path.m_Corners[0] = m_NextPosition;
			if (updatePosition) transform.position = m_NextPosition;
			var flat = new Vector3(dir.x, 0f, dir.z);
			if (updateRotation && flat.sqrMagnitude > 1e-8f)
				transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), TurnSpeed * dt);
		}
	}
}
