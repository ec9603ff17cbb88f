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
		Welbelor.Save.SaveSystem ss;
		Player TempWorld()
		{
			ss = UiHelpers.BootSaveOnly();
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
			var rm = new GameObject("Rumble").AddComponent<RumbleManager>(); rm.transform.SetParent(h, false);
			var uni = new GameObject("Universe").AddComponent<Universe>(); uni.transform.SetParent(h, false);
			ground.AddComponent<UniverseReference>();
			BossHelpers.Wire(h, new Component[] { globals, player, cs, wm, uni, rm, ground.GetComponent<UniverseReference>() }, 3);
			h.gameObject.SetActive(true);
			EngineLoop.Run(2);
			_out.WriteLine("rumble=" + RumbleManager.instance + " en=" + rm.enabled+ " act=" + rm.gameObject.activeInHierarchy);
			try { RumbleManager.Rumble(ScriptableObject.CreateInstance<RumbleSettings>(), player.gameObject); _out.WriteLine("rumble ok"); } catch (Exception e) { _out.WriteLine(e.ToString()); }
			return player;
		}
		static string Cur(object sm) => BossHelpers.Get<object>(sm, "_currentMiniState")?.GetType().Name;
		[Fact]
		public void Move()
		{
			var w = WorldHelpers.BuildWorld(); var player = w.Player;
			player.transform.position = new Vector3(0, 0, -15);
			for (int i = 0; i < 6; i++) { EngineLoop.Run(10); _out.WriteLine(i + " " + player.transform.position + " ground=" + player.IsOnGround + " body=" + w.Body.position); }
			w.Body.position = new Vector3(0, 0, -10); player.transform.position = new Vector3(0, 0, -10);
			for (int i = 0; i < 6; i++) { EngineLoop.Run(10); _out.WriteLine(i + " " + player.transform.position + " ground=" + player.IsOnGround + " body=" + w.Body.position); }
			Dump();
		}

		[Fact]
		public void Cloak()
		{
			var w = WorldHelpers.BuildWorld(); var player = w.Player; ss = w.Save;
			EngineLoop.LoggedExceptions.Clear();
			var boss = BossHelpers.CloakArena(new Vector3(0, 0, 8), 2, new Vector3(0, 0, 5.5f));
			BossHelpers.Activate(boss);
			EngineLoop.Run(30);
			WorldHelpers.Arrows(Vector2.up);
			EngineLoop.RunUntil(() => player.transform.position.z > 4f, 200);
			WorldHelpers.Arrows(Vector2.zero);
			EngineLoop.Run(20);
			var sock = boss.waterThruster.pullPhysicsOrb.orbContainer;
			_out.WriteLine("sock orb=" + sock.GetOrb() + " dis=" + sock.disablePickUp + " ppos=" + player.transform.position + " en=" + sock.enabled + " orbpos=" + boss.waterThruster.thisOrb.transform.position);
			WorldHelpers.TapAction();
			_out.WriteLine("carried=" + player.GetCarriedOrb());
			EngineLoop.Run(30);
			WorldHelpers.Arrows(Vector2.down);
			EngineLoop.Run(5);
			Dump(40); EngineLoop.LoggedExceptions.Clear();
			object last = null;
			for (int i = 0; i < 2400 && ss.GameProgressSave.savedData.gameState != LoadGameStateSystem.GameStates.cloakAbilityUnlocked; i++)
			{
				bool press = boss.waterThruster.IsOverTarget && i % 20 == 0;
				WorldHelpers.Action(press);
				if (boss.waterThruster.ThrusterState == Gameplay.Bosses.Cloak.WaterThruster.ThrusterStates.Hover) { var d = boss.transform.position - player.transform.position; WorldHelpers.Arrows(new Vector2(Mathf.Abs(d.x) > 0.5f ? Mathf.Sign(d.x) : 0, Mathf.Abs(d.z) > 0.5f ? Mathf.Sign(d.z) : 0)); }
				var co = player.GetCarriedOrb();
				EngineLoop.RunFrame();
				if (co != player.GetCarriedOrb()) _out.WriteLine(i + " CARRIED CHANGED press=" + press);
				var st = boss.GetCurrentState();
				object sub = st is Gameplay.Bosses.Cloak.States.BossStateCloakSurfaceChase sc ? sc.GetCurrentState() : st is Gameplay.Bosses.Cloak.States.BossStateCloakBombLaunching bl ? BossHelpers.Get<object>(bl, "_currentState") : null;
				string key = (st == null ? "null" : st.GetType().Name) + "/" + sub + " thr=" + boss.waterThruster.ThrusterState + " over=" + boss.waterThruster.IsOverTarget;
				if (key != (string)last) { _out.WriteLine(i + " " + key + " phase=" + boss.bossPhase + " pos=" + boss.transform.position + " ppos=" + player.transform.position + " carried=" + player.GetCarriedOrb() + " gs=" + ss.GameProgressSave.savedData.gameState); last = key; }
			}
			Dump(40);
		}

		[Fact]
		public void Sun()
		{
			var w = WorldHelpers.BuildWorld(); var player = w.Player; ss = w.Save;
			EngineLoop.LoggedExceptions.Clear();
			var arena = BossHelpers.SunArena(new Vector3(0, 0, 0), LoadGameStateSystem.GameStates.sunBossPart1Complete);
			arena.autoStart = true;
			BossHelpers.Activate(arena);
			EngineLoop.Run(5);
			_out.WriteLine("enabled=" + arena.enabled + " act=" + arena.gameObject.activeInHierarchy);
			for (var t = arena.transform; t != null; t = t.parent) _out.WriteLine("  " + t.name + " self=" + t.gameObject.activeSelf);
			Dump(40); EngineLoop.LoggedExceptions.Clear();
			string last = null;
			for (int i = 0; i < 1500; i++)
			{
				EngineLoop.RunFrame();
				string key = BossHelpers.Get<object>(arena, "state") + " boss=" + BossHelpers.Get<object>(arena.boss, "_currentMiniState")?.GetType().Name + " pl=" + BossHelpers.Get<object>(arena.player, "_currentMiniState")?.GetType().Name + " hurt=" + arena.boss.IsHurt();
				if (key != last) { _out.WriteLine(i + " " + key + " gs=" + ss.GameProgressSave.savedData.gameState); last = key; }
				if (i == 600) { arena.boss.vulnerableState.bodyCollider.OnImpact(null); _out.WriteLine("HIT"); }
			}
			Dump(40);
		}

		[Fact]
		public void Transversium()
		{
			var w = WorldHelpers.BuildWorld(); var player = w.Player; ss = w.Save;
			EngineLoop.LoggedExceptions.Clear();
			var boss = BossHelpers.TransversiumArena(new Vector3(0, 0, 8));
			_out.WriteLine("oc=" + boss.bombBeetle.orbContainer + " orb=" + boss.bombBeetle.orb + " expl=" + boss.bombBeetle.explosion + " hide=" + boss.bombBeetle.hideBombPos);
			BossHelpers.Activate(boss);
			EngineLoop.Run(5);
			Dump(40); EngineLoop.LoggedExceptions.Clear();
			var last = boss.GetBossState();
			for (int i = 0; i < 3000; i++)
			{
				EngineLoop.RunFrame();
				var st = boss.GetBossState();
				if (st != last) { _out.WriteLine(i + " state=" + st + " dmg=" + boss.GetDamageCounter() + " pos=" + boss.transform.position + " player=" + player.transform.position + " gs=" + ss.GameProgressSave.savedData.gameState); last = st; }
				if (i == 30 || ((st == BossTransversium.MyState.dash || st == BossTransversium.MyState.rotatePatterns) && boss.gameObject.activeSelf && i % 60 == 0)) { boss.BombExploded(boss.transform.position); _out.WriteLine("BOOM " + i); }
				if (ss.GameProgressSave.savedData.gameState == LoadGameStateSystem.GameStates.transversiumAbilityUnlock) { _out.WriteLine("SAVED " + i); break; }
			}
			Dump(40);
		}

		[Fact]
		public void Teleport()
		{
			var w = WorldHelpers.BuildWorld(); var player = w.Player; ss = w.Save;
			var arena = BossHelpers.TeleportArena(new Vector3(0, 0, 0), Gameplay.Bosses.Teleport.BossTeleportArenaHandler.DebugStartPhases.Phase3);
			var am = BossHelpers.Get<Gameplay.Bosses.Teleport.BossTeleportAbilityMachine>(arena, "bossFightEndSequence.abilityMachine");
			_out.WriteLine("am=" + am + " fog=" + (am ? am.lightFogVolume : null) + " spring=" + arena.bossTeleportOrb.visualTeleportTarget.GetComponent<SpringPosition>());
			arena.transform.parent.gameObject.SetActive(true);
			_out.WriteLine("spring=" + arena.bossTeleportOrb.spring+ " fog=" + (am ? am.lightFogVolume : null));
			EngineLoop.LoggedExceptions.Clear();
			EngineLoop.Run(5);
			Dump(40);EngineLoop.LoggedExceptions.Clear();
			var c = arena.transform.position;
			player.transform.position = new Vector3(0, 0.5f, -12);
			EngineLoop.Run(30);
			for (int i = 0; i < 2400 && ss.GameProgressSave.savedData.gameState != LoadGameStateSystem.GameStates.cloakAbilityUnlocked; i++)
			{
				var bomb = arena.bombOrbPrefab;
				Vector3 pos;
				if (!arena.bossTeleport.ShieldActive && bomb.CurrentState == Gameplay.Bosses.Teleport.BossTeleportBombOrb.States.Idle) pos = bomb.transform.position;
				else { var d = arena.bossTeleport.transform.position - c; d.y = 0; pos = c - (d.sqrMagnitude < 0.01f ? Vector3.forward : d.normalized) * 6f; }
				pos.y = c.y + 0.5f;
				player.transform.position = pos;
				EngineLoop.RunFrame();
				if (i % 30 == 0) _out.WriteLine(i + " arena=" + Cur(arena) + " boss=" + Cur(arena.bossTeleport) + " shield=" + arena.bossTeleport.ShieldActive + " bomb=" + arena.bombOrbPrefab.CurrentState + " " + arena.bombOrbPrefab.transform.position+ " bosspos=" + arena.bossTeleport.transform.position + " gs=" + ss.GameProgressSave.savedData.gameState + " cc=" + BossHelpers.Get<object>(arena.bossTeleport, "circleState._currentState") + " cur=" + BossHelpers.Get<Gameplay.Bosses.Teleport.BossTeleportArenaTile>(arena.bossTeleport, "circleState._currentTile")?.fieldIndex + " next=" + BossHelpers.Get<Gameplay.Bosses.Teleport.BossTeleportArenaTile>(arena.bossTeleport, "circleState._nextTile")?.fieldIndex + " ptile=" + arena.GetArenaTileAtPosition(player.transform.position).fieldIndex + " t=" + BossHelpers.Get<float>(arena.bossTeleport, "_subStateTime"));
				if (ss.GameProgressSave.savedData.gameState == LoadGameStateSystem.GameStates.teleportAbilityUnlocked) { _out.WriteLine("SAVED at " + i); break; }
			}
			Dump(40);
		}
	}
}
