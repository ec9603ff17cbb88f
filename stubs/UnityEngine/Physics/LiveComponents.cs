// Stand-in bookkeeping for the physics, navigation and animation subsystems: the components of one kind that are on
// active GameObjects (added when the engine enables them, removed when it disables or destroys them), in that order.
using System.Collections.Generic;

namespace UnityEngine
{
	internal static class LiveComponents<T> where T : Component
	{
		internal static readonly List<T> items = new List<T>();
		static readonly HashSet<T> s_Members = new HashSet<T>(ReferenceEqualityComparer.Instance);

		static LiveComponents()
		{
			EngineLoop.Resetting += () => { items.Clear(); s_Members.Clear(); };
		}

		internal static void Add(T c)
		{
			if (s_Members.Add(c)) items.Add(c);
		}

		internal static void Remove(T c)
		{
			if (!s_Members.Remove(c)) return;
			for (int i = items.Count - 1; i >= 0; i--)
				if (ReferenceEquals(items[i], c)) { items.RemoveAt(i); return; }
		}

		internal static T[] Snapshot() => items.ToArray();
	}
}
