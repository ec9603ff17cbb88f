// Stand-in for Unity's physics simulation step: in each fixed step of the frame loop, applies the spring joints and moves the Rigidbodies, then finds
// the overlapping collider pairs and sends OnTriggerEnter/Stay/Exit and OnCollisionEnter/Stay/Exit to the GameObjects
// of both sides (and to the Rigidbody's GameObject when it is a parent), Exit also when a side is gone or disabled.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class PhysicsWorld
	{
		sealed class Contact
		{
			public Collider a, b;
			public bool trigger;
		}

		static readonly HashSet<(int, int)> s_Ignored = new HashSet<(int, int)>();
		static Dictionary<(int, int), Contact> s_Contacts = new Dictionary<(int, int), Contact>();
		static Dictionary<(int, int), Contact> s_Spare = new Dictionary<(int, int), Contact>();

		[ModuleInitializer]
		internal static void Init()
		{
			EngineLoop.FixedStep += Step;
			EngineLoop.Resetting += () => {
				s_Ignored.Clear();
				s_Contacts.Clear();
				s_Spare.Clear();
				Physics.gravity = Physics.DefaultGravity;
			};
		}

		// Colliders that take part in queries: alive, enabled, on active GameObjects.
		internal static List<Collider> Colliders()
		{
			var list = new List<Collider>();
			foreach (Collider c in LiveComponents<Collider>.items)
				if (c.IsLive) list.Add(c);
			return list;
		}

		static (int, int) Key(Collider a, Collider b)
		{
			int x = a.GetInstanceID(), y = b.GetInstanceID();
			return x < y ? (x, y) : (y, x);
		}

		internal static void SetIgnored(Collider a, Collider b, bool ignore)
		{
			if (a == null || b == null) return;
			if (ignore) s_Ignored.Add(Key(a, b));
			else s_Ignored.Remove(Key(a, b));
		}

		static void Step()
		{
			float dt = Time.fixedDeltaTime;
			foreach (SpringJoint j in LiveComponents<SpringJoint>.Snapshot())
				if (Object.IsAlive(j) && j.gameObject.activeInHierarchy) j.Apply();
			foreach (Rigidbody rb in LiveComponents<Rigidbody>.Snapshot())
				if (Object.IsAlive(rb) && rb.gameObject.activeInHierarchy) rb.Step(dt);

			List<Collider> all = Colliders();
			int n = all.Count;
			var shapes = new PhysicsShape[n];
			var bodies = new Rigidbody[n];
			var moving = new List<int>();
			for (int i = 0; i < n; i++) {
				shapes[i] = all[i].Shape;
				bodies[i] = all[i].attachedRigidbody;
				if (bodies[i] != null) moving.Add(i);
			}

			Dictionary<(int, int), Contact> now = s_Spare;
			now.Clear();
			foreach (int i in moving) {
				for (int j = 0; j < n; j++) {
					if (j == i) continue;
					// Each pair is looked at from a side with a Rigidbody; pairs where both have one are looked at once.
					Rigidbody ri = bodies[i], rj = bodies[j];
					if (rj != null && j < i) continue;
					if (ReferenceEquals(ri, rj)) continue;
					Collider a = all[i], b = all[j];
					bool trigger = a.isTrigger || b.isTrigger;
					if (!trigger && ri.isKinematic && (rj == null || rj.isKinematic)) continue;
					(int, int) key = Key(a, b);
					if (s_Ignored.Contains(key) || now.ContainsKey(key)) continue;
					if (!PhysicsShape.Overlap(shapes[i], shapes[j])) continue;
					now[key] = new Contact { a = a, b = b, trigger = trigger };
				}
			}

			Dictionary<(int, int), Contact> before = s_Contacts;
			s_Contacts = now;
			s_Spare = before;

			foreach (KeyValuePair<(int, int), Contact> kv in now) {
				Contact c = kv.Value;
				bool stay = before.TryGetValue(kv.Key, out Contact old) && old.trigger == c.trigger;
				Send(c, stay ? "Stay" : "Enter");
			}
			foreach (KeyValuePair<(int, int), Contact> kv in before) {
				if (now.TryGetValue(kv.Key, out Contact c) && c.trigger == kv.Value.trigger) continue;
				Send(kv.Value, "Exit");
			}
		}

		static void Send(Contact c, string phase)
		{
			string message = (c.trigger ? "OnTrigger" : "OnCollision") + phase;
			SendSide(c.a, c.b, message, c.trigger);
			SendSide(c.b, c.a, message, c.trigger);
		}

		// Sends to self's GameObject and, when its Rigidbody sits on another GameObject, to that one too.
		static void SendSide(Collider self, Collider other, string message, bool trigger)
		{
			if (!Object.IsAlive(self)) return;
			GameObject go = self.gameObject;
			if (!Object.IsAlive(go) || !go.activeInHierarchy) return;
			object arg = trigger ? other : new Collision(self, other);
			EngineLoop.SendMessage(go, message, arg);
			Rigidbody rb = self.attachedRigidbody;
			if (rb != null && rb.gameObject != go && rb.gameObject.activeInHierarchy) EngineLoop.SendMessage(rb.gameObject, message, arg);
		}
	}
}
