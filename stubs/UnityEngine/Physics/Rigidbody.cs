// Stand-in for UnityEngine.Rigidbody (with ForceMode, RigidbodyInterpolation, RigidbodyConstraints): keeps velocity and
// angular velocity, MovePosition/MoveRotation applied in the next fixed step, forces and torques integrated in the fixed
// step for non-kinematic bodies (gravity, drag), sleep flags; no collision response.
using System;

namespace UnityEngine
{
	public enum ForceMode
	{
		Force = 0,
		Acceleration = 5,
		Impulse = 1,
		VelocityChange = 2,
	}

	public enum RigidbodyInterpolation
	{
		None = 0,
		Interpolate = 1,
	}

	[Flags]
	public enum RigidbodyConstraints
	{
		/// <summary>
		/// Only None exists here, while Unity also defines the freeze flags; Step never reads
		/// constraints, so nothing is frozen.
		/// </summary>
		None = 0,
	}

	public class Rigidbody : Component
	{
		Vector3 m_Velocity, m_AngularVelocity;
		Vector3 m_Force, m_Torque;               // accumulated as velocity change per second (force / mass)
		Vector3 m_VelocityChange, m_AngularChange; // accumulated instant changes
		Vector3? m_MovePosition;
		Quaternion? m_MoveRotation;
		bool m_Sleeping;

		/// <summary>
		/// Internal here, though public in Unity; AddForce and AddTorque treat a mass of zero or
		/// less as 1.
		/// </summary>
		internal float mass { get; set; } = 1f;
		public float drag { get; set; }
		internal float angularDrag { get; set; } = 0.05f;
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }
		/// <summary>
		/// Stored only: Step moves the transform directly and never interpolates, unlike Unity with
		/// Interpolate set.
		/// </summary>
		public RigidbodyInterpolation interpolation { get; set; }
		public RigidbodyConstraints constraints { get; set; }
		public float sleepThreshold { get; set; } = 0.005f;

		public Vector3 velocity
		{
			get => m_Velocity;
			set { m_Velocity = value; m_Sleeping = false; }
		}

		public Vector3 angularVelocity
		{
			get => m_AngularVelocity;
			set { m_AngularVelocity = value; m_Sleeping = false; }
		}

		public Vector3 position
		{
			get => transform.position;
			set => transform.position = value;
		}

		public Quaternion rotation
		{
			get => transform.rotation;
			set => transform.rotation = value;
		}

		public void MovePosition(Vector3 position) { m_MovePosition = position; m_Sleeping = false; }
		public void MoveRotation(Quaternion rot) { m_MoveRotation = rot; m_Sleeping = false; }

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			float m = mass > 0f ? mass : 1f;
			switch (mode) {
				case ForceMode.Force: m_Force += force / m; break;
				case ForceMode.Acceleration: m_Force += force; break;
				case ForceMode.Impulse: m_VelocityChange += force / m; break;
				default: m_VelocityChange += force; break;
			}
			m_Sleeping = false;
		}

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			AddForce(force, mode);
			// The lever arm is taken from the transform position, where Unity uses the world
			// center of mass.
			AddTorque(Vector3.Cross(position - transform.position, force), mode);
		}

		// Torque acts on a unit inertia.
		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			float m = mass > 0f ? mass : 1f;
			switch (mode) {
				case ForceMode.Force: m_Torque += torque / m; break;
				case ForceMode.Acceleration: m_Torque += torque; break;
				case ForceMode.Impulse: m_AngularChange += torque / m; break;
				default: m_AngularChange += torque; break;
			}
			m_Sleeping = false;
		}

		// Bumped whenever a body comes or goes, so colliders look up attachedRigidbody again.
		internal static int s_Epoch;

		internal Rigidbody() { s_Epoch++; } // reached by reflection (AddComponent)

		internal override void OnEngineAwake() => s_Epoch++;
		internal override void OnEngineEnable() { s_Epoch++; LiveComponents<Rigidbody>.Add(this); }
		internal override void OnEngineDisable() { s_Epoch++; LiveComponents<Rigidbody>.Remove(this); }
		internal override void OnEngineDestroy() { s_Epoch++; LiveComponents<Rigidbody>.Remove(this); }

		public bool IsSleeping() => m_Sleeping;
		/// <summary>
		/// Internal here, unlike Unity's public Sleep.
		/// </summary>
		internal void Sleep() { m_Sleeping = true; m_Velocity = m_AngularVelocity = Vector3.zero; }

		// One fixed step: pending moves, then (non-kinematic) integration of forces, gravity and drag.
		internal void Step(float dt)
		{
			if (m_MovePosition.HasValue) { transform.position = m_MovePosition.Value; m_MovePosition = null; }
			if (m_MoveRotation.HasValue) { transform.rotation = m_MoveRotation.Value; m_MoveRotation = null; }
			bool pushed = m_Force != Vector3.zero || m_VelocityChange != Vector3.zero || m_Torque != Vector3.zero || m_AngularChange != Vector3.zero;
			if (isKinematic || (m_Sleeping && !pushed)) {
				m_Force = m_Torque = m_VelocityChange = m_AngularChange = Vector3.zero;
				return;
			}
			m_Velocity += m_VelocityChange + m_Force * dt;
			if (useGravity) m_Velocity += Physics.gravity * dt;
			m_Velocity *= Math.Max(0f, 1f - drag * dt);
			m_AngularVelocity += m_AngularChange + m_Torque * dt;
			m_AngularVelocity *= Math.Max(0f, 1f - angularDrag * dt);
			m_Force = m_Torque = m_VelocityChange = m_AngularChange = Vector3.zero;

			transform.position += m_Velocity * dt;
			float w = m_AngularVelocity.magnitude;
			if (w > 1e-6f) transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, m_AngularVelocity / w) * transform.rotation;

			float energy = 0.5f * (m_Velocity.sqrMagnitude + m_AngularVelocity.sqrMagnitude);
			if (!pushed && energy < sleepThreshold) Sleep();
		}
	}

	public class Collision
	{
		internal Collision(Collider self, Collider other)
		{
			collider = other;
			Rigidbody a = self.attachedRigidbody, b = Object.IsAlive(other) ? other.attachedRigidbody : null;
			relativeVelocity = (b != null ? b.velocity : Vector3.zero) - (a != null ? a.velocity : Vector3.zero);
		}

		public Collider collider { get; }
		public Vector3 relativeVelocity { get; }
		public GameObject gameObject => Object.IsAlive(collider) ? collider.gameObject : null;
	}
}
