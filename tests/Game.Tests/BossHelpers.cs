using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Game.Tests
{
	/// <summary>
	/// Boss and ending scene building for the job 40-47 tests: components wired as a scene holds them.
	/// </summary>
	public static class BossHelpers
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Assembly Engine = typeof(GameObject).Assembly;

		/// <summary>
		/// Fills the empty references of the components (and of their serializable nested objects) as a
		/// scene holds them. A GameObject, Transform, engine component or ScriptableObject gets an object of
		/// its own under <paramref name="parent"/> at the owner's position (renderers with a material of
		/// their own; an empty array of them gets one). A project component points at the one of its type already in the scene (live or
		/// given), else a new one of its own is made and wired in turn, down to <paramref name="depth"/>
		/// levels; types in <paramref name="skip"/> stay empty.
		/// Build under an inactive parent so that Awake runs once everything is set.
		/// </summary>
		public static void Wire(Transform parent, IEnumerable<Component> components, int depth = 3, params Type[] skip)
		{
			var w = new Wiring { parent = parent, skip = new HashSet<Type>(skip) };
			foreach (Component c in EngineLoop.AllComponents<Component>(true)) w.Register(c);
			foreach (Component c in components) w.Register(c);
			foreach (Component c in components) w.Fill(c, c.name, c.transform.position, depth);
		}

		public static T Wire<T>(T c, Transform parent, int depth = 3, params Type[] skip) where T : Component
		{
			Wire(parent, new Component[] { c }, depth, skip);
			return c;
		}

		sealed class Wiring
		{
			public Transform parent;
			public HashSet<Type> skip;
			readonly Dictionary<Type, Component> _byType = new Dictionary<Type, Component>();

			public void Register(Component c)
			{
				if (c.GetType().Assembly == Engine) return;
				for (Type t = c.GetType(); t != null && t.Assembly != Engine; t = t.BaseType)
					_byType.TryAdd(t, c);
			}

			public void Fill(object o, string owner, Vector3 at, int depth)
			{
				for (Type t = o.GetType(); t != null && t.Assembly != Engine; t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(Fields))
					{
						if (f.IsStatic || f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
						object value = f.GetValue(o);
						Type ft = f.FieldType;
						if (typeof(Object).IsAssignableFrom(ft))
						{
							if (value is Object uo && uo) continue;
							Object made = Make(ft, owner + "." + f.Name, at, depth);
							if (made) f.SetValue(o, made);
						}
						else if (ft.IsArray && value is Array a && a.Length == 0 && typeof(Object).IsAssignableFrom(ft.GetElementType())
							&& ft.GetElementType().Assembly == Engine)
						{
							Object one = Make(ft.GetElementType(), owner + "." + f.Name + "0", at, depth);
							if (!one) continue;
							Array filled = Array.CreateInstance(ft.GetElementType(), 1);
							filled.SetValue(one, 0);
							f.SetValue(o, filled);
						}
						else if (value != null && ft.IsClass && !ft.IsArray && ft != typeof(string) && !ft.IsGenericType
							&& ft.Assembly != Engine && ft.IsDefined(typeof(SerializableAttribute), false))
						{
							Fill(value, owner + "." + f.Name, at, depth);
						}
					}
				}
			}

			Object Make(Type t, string name, Vector3 at, int depth)
			{
				if (skip.Contains(t)) return null;
				if (typeof(ScriptableObject).IsAssignableFrom(t))
					return t.IsAbstract ? null : ScriptableObject.CreateInstance(t);
				if (t == typeof(Collider)) t = typeof(BoxCollider);
				else if (t == typeof(Renderer)) t = typeof(MeshRenderer);
				bool engine = t.Assembly == Engine;
				if (!engine && _byType.TryGetValue(t, out Component existing)) return existing;
				if (t != typeof(GameObject) && (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract)) return null;
				if (!engine && depth <= 0) return null;
				var go = new GameObject(name);
				go.transform.SetParent(parent, false);
				go.transform.position = at;
				if (t == typeof(GameObject)) return go;
				if (t == typeof(Transform)) return go.transform;
				Component made = go.GetComponent(t) ?? go.AddComponent(t);
				if (made is Renderer r) r.sharedMaterial = new Material(Shader.Find("Standard"));
				if (!engine) Fill(made, name, at, depth - 1);
				return made;
			}
		}

		/// <summary>n objects carrying T under parent (for arrays the code indexes).</summary>
		public static T[] Many<T>(int n, string name, Transform parent) where T : Component
		{
			var list = new T[n];
			for (int i = 0; i < n; i++)
			{
				var go = new GameObject(name + i);
				go.transform.SetParent(parent, false);
				list[i] = go.GetComponent<T>() ?? go.AddComponent<T>();
			}
			return list;
		}

		/// <summary>An inactive holder for a scene part being built; activate it when done.</summary>
		public static Transform Holder(string name)
		{
			var go = new GameObject(name);
			go.SetActive(false);
			return go.transform;
		}
	
		/// <summary>Sets a serialized field (a dotted path through nested state objects) as the scene holds it.</summary>
		public static void Set(object o, string path, object value)
		{
			string[] parts = path.Split('.');
			for (int i = 0; i < parts.Length; i++)
			{
				FieldInfo f = null;
				for (Type t = o.GetType(); t != null && f == null; t = t.BaseType) f = t.GetField(parts[i], Fields);
				if (f == null) throw new MissingFieldException(o.GetType().Name, parts[i]);
				if (i == parts.Length - 1) f.SetValue(o, value);
				else o = f.GetValue(o);
			}
		}

		public static T Get<T>(object o, string path)
		{
			foreach (string part in path.Split('.'))
			{
				FieldInfo f = null;
				for (Type t = o.GetType(); t != null && f == null; t = t.BaseType) f = t.GetField(part, Fields);
				o = f.GetValue(o);
			}
			return (T)o;
		}

		public static T Add<T>(string name, Transform parent, Vector3 at) where T : Component
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent, false);
			go.transform.position = at;
			return go.GetComponent<T>() ?? go.AddComponent<T>();
		}

		/// <summary>A trigger volume of the given size carrying T (CollisionEvents, BossTrigger, ...).</summary>
		public static T Trigger<T>(string name, Transform parent, Vector3 at, Vector3 size) where T : Component
		{
			var t = Add<T>(name, parent, at);
			var box = t.gameObject.AddComponent<BoxCollider>();
			box.isTrigger = true;
			box.size = size;
			return t;
		}

		static AnimationCurve Ramp() => AnimationCurve.Linear(0, 0, 1, 1);

		/// <summary>
		/// The teleport boss arena (job 42) around <paramref name="center"/>: the arena handler with its
		/// states, eight ring tiles, the boss with its three bodies, the bomb orb and the player's teleport orb.
		/// </summary>
		public static Gameplay.Bosses.Teleport.BossTeleportArenaHandler TeleportArena(Vector3 center,
			Gameplay.Bosses.Teleport.BossTeleportArenaHandler.DebugStartPhases phase)
		{
			Transform h = Holder("TeleportArena");
			var arena = Add<Gameplay.Bosses.Teleport.BossTeleportArenaHandler>("ArenaHandler", h, center);
			arena.debugSkipTutorial = phase != Gameplay.Bosses.Teleport.BossTeleportArenaHandler.DebugStartPhases.None;
			arena.debugStartPhase = phase;
			var boss = Add<MeshRenderer>("BossTeleport", h, center).gameObject.AddComponent<Gameplay.Bosses.Teleport.BossTeleport>();
			boss.arenaCenter = arena.transform;
			boss.arenaHandler = arena;
			arena.bossTeleport = boss;
			var anim = Add<TeleportBossAnim>("TeleportBossAnim", boss.transform, center);
			boss.teleportBossAnim = anim;
			Set(anim, "_thirds", Many<TeleportBossThirdAnim>(3, "Third", anim.transform));
			Set(anim, "_impactRotateCurve", Ramp());
			arena.arenaTiles = Many<Gameplay.Bosses.Teleport.BossTeleportArenaTile>(8, "Tile", h);
			for (int i = 0; i < 8; i++)
			{
				Gameplay.Bosses.Teleport.BossTeleportArenaTile tile = arena.arenaTiles[i];
				tile.fieldIndex = i;
				tile._bossTeleportArenaHandler = arena;
				tile.transform.position = center + Quaternion.Euler(0, i * 45f, 0) * Vector3.forward * 12f;
			}
			arena.bombOrbPrefab = Add<Gameplay.Bosses.Teleport.BossTeleportBombOrb>("BombOrb", h, center);
			arena.bombOrbPrefab.arenaHandler = arena;
			arena.bossTeleportOrb = Add<Gameplay.Bosses.Teleport.BossTeleportOrb>("TeleportOrb", h, center);
			Set(arena, "idle.arenaTrigger", Trigger<CollisionEvents>("ArenaTrigger", h, center, new Vector3(30, 4, 30)));
			Set(arena, "restartBoss.duration", 0.5f);
			var parts = new List<Component> { arena, boss, anim, arena.bombOrbPrefab, arena.bossTeleportOrb };
			parts.AddRange(arena.arenaTiles);
			parts.AddRange(anim.GetComponentsInChildren<TeleportBossThirdAnim>(true));
			Wire(h, parts, 1);
			return arena;
		}
	}
}
