using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
namespace Game.Tests
{
	public class ScratchBossTests : EngineTest
	{
		readonly ITestOutputHelper _out;
		public ScratchBossTests(ITestOutputHelper o) { _out = o; }
		void Dump(int max = 15)
		{
			foreach (var g in EngineLoop.LoggedExceptions.GroupBy(e => e.GetType().Name + ": " + e.Message + " @ " + string.Join(" | ", (e.StackTrace ?? "").Split('\n').Where(l => l.Contains("/src/")).Take(3).Select(l => l.Trim().Replace("/work/main/src/", "")))).Take(max))
				_out.WriteLine(g.Count() + "x " + g.Key);
		}
		Player TempWorld()
		{
			var ss = UiHelpers.BootSaveOnly();
			var h = BossHelpers.Holder("World");
			var globals = new GameObject("Globals").AddComponent<Globals>(); globals.transform.SetParent(h, false);
			var sa = new GameObject("SceneActivator").AddComponent<SceneActivator>(); sa.transform.SetParent(h, false);
			globals.sceneActivator = sa;
			var pgo = new GameObject("Player"); pgo.transform.SetParent(h, false); pgo.transform.position = new Vector3(0, 0.5f, 0);
			pgo.AddComponent<Rigidbody>(); var col = pgo.AddComponent<CapsuleCollider>();
			var player = pgo.AddComponent<Player>(); player.collider = col;
			var cam = new GameObject("Camera"); cam.transform.SetParent(h, false); cam.AddComponent<Camera>(); cam.AddComponent<CompositorParams>(); cam.tag = "MainCamera";
			var cs = cam.AddComponent<CameraScript>();
			var wm = new GameObject("WarpManager").AddComponent<WarpManager>(); wm.transform.SetParent(h, false);
			var ground = GameObject.CreatePrimitive(PrimitiveType.Cube); ground.transform.SetParent(h, false); ground.transform.localScale = new Vector3(100, 1, 100); ground.transform.position = new Vector3(0,-0.5f,0);
			var uni = new GameObject("Universe").AddComponent<Universe>(); uni.transform.SetParent(h, false);
			ground.AddComponent<UniverseReference>();
			BossHelpers.Wire(h, new Component[] { globals, player, cs, wm, uni, ground.GetComponent<UniverseReference>() }, 3);
			h.gameObject.SetActive(true);
			EngineLoop.Run(2);
			return player;
		}
		static string Cur(object sm) => BossHelpers.Get<object>(sm, "_currentMiniState")?.GetType().Name;
		[Fact]
		public void Teleport()
		{
			var player = TempWorld();
			var arena = BossHelpers.TeleportArena(new Vector3(0, 0, 40), Gameplay.Bosses.Teleport.BossTeleportArenaHandler.DebugStartPhases.Phase3);
			arena.transform.parent.gameObject.SetActive(true);
			EngineLoop.LoggedExceptions.Clear();
			EngineLoop.Run(5);
			Dump(40);EngineLoop.LoggedExceptions.Clear();
			for (int i = 0; i < 4; i++)
			{
				player.transform.position = new Vector3(0, 0.5f, 40 - 12);
				EngineLoop.Run(15);
				_out.WriteLine(i + " arena=" + Cur(arena) + " boss=" + Cur(arena.bossTeleport) + " shield=" + arena.bossTeleport.ShieldActive + " bomb=" + arena.bombOrbPrefab.CurrentState + " " + arena.bombOrbPrefab.transform.position);
			}
			Dump(25);
		}
	}
}
