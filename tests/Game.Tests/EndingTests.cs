/*
 * Tests the end-of-chapter lift, the space ending with its credits and restart, and the two
 * demo-end triggers. Each test builds its world or boots the game, advances the engine frame by
 * frame through EngineLoop, and reads the machine's private state through BossHelpers. PlayEnding
 * is shared by the restart and password tests, so both must boot the game before calling it.
 * Progress is checked by reading the saved game state back with BootHelpers.ReadProgress.
 */
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Welbelor.Save;
using Welbelor.UI;
using static LoadGameStateSystem;
using Xunit;

namespace Game.Tests
{
	/// <summary>The end of the chapter, the endings and the end of the demo.</summary>
	public class EndingTests : EngineTest
	{
		/// <summary>
		/// Compares the state by its string form, so the tests name states such as "idleAtTarget";
		/// renaming a state breaks them only at run time.
		/// </summary>
		static string MachineState(EndOfChapterMachine m) => BossHelpers.Get<object>(m, "myState").ToString();

		[Fact]
		public void EndOfChapter_OrbsRideTheLiftBotsDockAndThePullSavesThePuzzle()
		{
			World w = WorldHelpers.BuildWorld();
			EndOfChapterMachine m = BossHelpers.MegaLift(new Vector3(0, 0, 10), out Orb[] orbs, out OrbContainer[] sockets);
			BossHelpers.Activate(m);
			EngineLoop.Run(30);
			EndOfChapterMachine.OrbSocket[] switches = { m.orbSocketNorth, m.orbSocketEast, m.orbSocketWest };
			// Index i pairs orbs[i], sockets[i] and switches[i] in North, East, West order; the
			// seal check on the third pass proves two orbs out of three are not enough.
			for (int i = 0; i < 3; i++)
			{
				Assert.True(m.pressurePlateInteractive.GetIsSealedOff()); // sealed until every switch holds its orb
				PuzzleHelpers.WalkTo(w, sockets[i].transform.position, 1.2f);
				PuzzleHelpers.PickUp(w, orbs[i]);
				PuzzleHelpers.PutDown(w, switches[i].orbSwitch.orbContainer);
			}
			// Five frames let the plate react to the last orb before the unseal check.
			EngineLoop.Run(5);
			Assert.False(m.pressurePlateInteractive.GetIsSealedOff());

			PuzzleHelpers.WalkTo(w, m.transform.position, 0.6f);
			WorldHelpers.TapAction(); // the stomp starts the ride; the shells unfold around the player
			// RunUntil returns false once its frame limit passes, which the assert turns into a
			// failure with a message.
			Assert.True(EngineLoop.RunUntil(() => BossHelpers.Get<float>(m, "playerShellFrac") >= 1, 120), "the shells did not open");
			Assert.True(EngineLoop.RunUntil(() => MachineState(m) == "idleAtTarget", 600), "the lift did not arrive");
			Assert.False(w.Player.IsFrozen());
			Assert.True(switches[0].orbSwitch.IsOpen());

			// The docks are set directly rather than played out by the carriers.
			for (int i = 0; i < 3; i++)
				m.SetLoadFinishedOrb(i); // each winged carrier docks its orb in its end-chapter socket
			Assert.All(switches, s => Assert.True(s.endChapterSocket.IsOrbBotAttached()));
			Assert.True(EngineLoop.RunUntil(() => MachineState(m) == "pullOrbReady", 600), "the pull orb did not rise");
			// Turns the pull until the warp point is ready, giving up after 3000 frames.
			Assert.True(BossHelpers.TurnPullRotater(w, m.pullRotater, () => MachineState(m) == "warpPointReady", 3000));
			// The save is awaited before the state is read back, so the check sees what was
			// written.
			UiHelpers.WaitSaved();
			Assert.Equal(GameStates.threeOrbMegaPuzzleSolved, BootHelpers.ReadProgress().savedData.gameState);
		}

		/// <summary>Boots the game, streams in the space ending scene and lets the final warp reach it.</summary>
		static void PlayEnding()
		{
			// Both scene names are registered: SpaceEnding is the ending, and SuperSecret is the
			// scene the password test expects.
			BossHelpers.RegisterSpaceEnding("SpaceEnding", "SuperSecret");
			Globals.instance.sceneActivator.LoadSceneDynamic("SpaceEnding");
			Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<Welbelor.SpaceEndingWrapper>() != null, 60));
			var wrapper = Object.FindObjectOfType<Welbelor.SpaceEndingWrapper>();
			EngineLoop.Run(5);
			// The ending stays inactive until ActivateSpaceEnding, so nothing may start it early.
			Assert.False(wrapper.spaceEnding.gameObject.activeSelf);
			wrapper.ActivateSpaceEnding(); // the final warp reaches space; the timeline plays and stops
			Assert.True(EngineLoop.RunUntil(() => Scenes.TopScreen is CreditsScreen, 200), "no credits");
		}

		static bool SceneLoaded(string name) => SceneManager.GetSceneByName(name).isLoaded;

		[Fact]
		public void Ending_TimelineStopUnlocksGameCompletedRollsCreditsAndRestartsAtIntro()
		{
			BootHelpers.BootToFirstScreen();
			// A different Globals instance after the credits shows the game booted again; the
			// restart is waited for for up to 8000 frames.
			Globals before = Globals.instance;
			PlayEnding();
			Assert.True(SteamUserStats.GetAchievement("Game_Completed", out bool achieved) && achieved);

			Assert.True(EngineLoop.RunUntil(() => Scenes.TopScreen is IntroScreen && Globals.instance != before, 8000), "no restart");
			Assert.False(SceneLoaded("SpaceEnding"));
			Assert.False(SceneLoaded("SuperSecret"));
			Assert.Equal(GameStates.intro, BootHelpers.ReadProgress().savedData.gameState);
		}

		/// <summary>
		/// With 5, the loop records every password except Password_Sun, so SuperSecret must stay
		/// unloaded; with 6 it must load.
		/// </summary>
		[Theory]
		[InlineData(5, false)]
		[InlineData(6, true)]
		public void Ending_SuperSecretSceneNeedsAllSixPasswords(int passwords, bool superSecret)
		{
			BootHelpers.BootToFirstScreen();
			var all = new[] { GameSecrets.Password_Transversium, GameSecrets.Password_Cloak, GameSecrets.Password_Teleport,
				GameSecrets.Password_Bullet, GameSecrets.Password_Bullet2, GameSecrets.Password_Sun };
			for (int i = 0; i < passwords; i++)
				SaveSystem.Instance.TriggerSavePoint(all[i]);
			PlayEnding();
			// Ten frames after the credits give the scene loads time to settle.
			EngineLoop.Run(10);
			Assert.Equal(superSecret, SceneLoaded("SuperSecret"));
			Assert.False(SceneLoaded("SpaceEnding"));
		}

		[Fact]
		public void DemoEnd_TriggerShowsCanvasAndFreezesPlayer()
		{
			// Assigned inside the build callback so the test can reach what it builds.
			EndDemoTrigger end = null;
			GameObject hidden = null;
			World w = WorldHelpers.BuildWorld(x =>
			{
				end = WorldHelpers.TriggerBox("EndDemo", x.Root, new Vector3(4, 0.5f, 0), new Vector3(2, 2, 4)).gameObject.AddComponent<EndDemoTrigger>();
				end.endOfDemoCanvas = new GameObject("EndOfDemoCanvas");
				end.endOfDemoCanvas.SetActive(false);
				hidden = new GameObject("HiddenInDemo");
				BossHelpers.Guid(hidden, "demo_hidden");
				end.deactivate_ref = new GuidReference("demo_hidden");
			});
			// The trigger's deactivate_ref names this object's guid, and the test expects it
			// hidden as soon as the world is built.
			Assert.False(hidden.activeSelf);

			WorldHelpers.Arrows(Vector2.right);
			// The result is not asserted here; the canvas check below reports the failure instead.
			// The trigger box spans x from 3 to 5, so walking right from the start enters it.
			EngineLoop.RunUntil(() => end.endOfDemoCanvas.activeSelf, 300);
			WorldHelpers.Arrows(Vector2.zero);

			Assert.True(end.endOfDemoCanvas.activeSelf);
			Assert.True(w.Player.IsFrozen());
			Assert.True(w.Player.IsPhysicsFrozen());
		}

		[Fact]
		public void DemoEnd_CoreLiftPlateStompShowsGlobalCanvas()
		{
			PressurePlateInteractive plate = null;
			World w = WorldHelpers.BuildWorld(x =>
			{
				plate = WorldHelpers.NewStompPlate("CoreLiftPlate", x.Root, new Vector3(3, 0, 0));
				x.Root.gameObject.AddComponent<Sun_CoreLift>().warpPointPlaceholder = plate;
				x.Globals.endOfDemoCanvas = new GameObject("EndOfDemoCanvas");
				x.Globals.endOfDemoCanvas.SetActive(false);
			});
			WorldHelpers.Arrows(Vector2.right);
			// The plate is at x = 3, so x > 2.8 means the player stands on it; the 30 frames that
			// follow let it settle before the stomp.
			EngineLoop.RunUntil(() => w.Player.transform.position.x > 2.8f, 200);
			WorldHelpers.Arrows(Vector2.zero);
			EngineLoop.Run(30);
			WorldHelpers.TapAction();
			EngineLoop.RunUntil(() => w.Globals.endOfDemoCanvas.activeSelf, 120);

			Assert.True(w.Globals.endOfDemoCanvas.activeSelf);
			Assert.True(w.Player.IsFrozen());
		}
	
		[Fact]
		public void EndOfChapter_PullOrbRisesOnlyOnceAllThreeBotsHaveDocked()
		{
			WorldHelpers.BuildWorld();
			EndOfChapterMachine m = BossHelpers.MegaLift(new Vector3(0, 0, 10), out Orb[] orbs, out _);
			BossHelpers.Activate(m);
			EngineLoop.Run(2);
			// SetLoadState and SetLoadOrbInContainer place the machine as a loaded save would,
			// without playing the ride.
			m.SetLoadState(false); // as a loaded save places it: up at the target, switches open
			for (int i = 0; i < 3; i++)
				m.SetLoadOrbInContainer(i);
			EngineLoop.Run(2);
			Assert.Equal("idleAtTarget", MachineState(m));

			// Only two of the three docks are set; 120 frames later the state and the hidden pull
			// show that the orb waits for all three.
			m.SetLoadFinishedOrb(0);
			m.SetLoadFinishedOrb(1);
			EngineLoop.Run(120);
			Assert.Equal("idleAtTarget", MachineState(m));
			Assert.False(m.pullRotaterParent.gameObject.activeSelf);

			m.SetLoadFinishedOrb(2);
			Assert.True(EngineLoop.RunUntil(() => MachineState(m) == "pullOrbReady", 600));
			Assert.True(m.pullRotaterParent.gameObject.activeSelf);
			// Raising the pull orb does not save; the solved state is saved only after the pull is
			// turned, as the first test checks.
			Assert.NotEqual(GameStates.threeOrbMegaPuzzleSolved, SaveSystem.Instance.GameProgressSave.savedData.gameState);
		}

		[Fact]
		public void DemoEnd_OnlyThePlayerEndsTheDemo()
		{
			EndDemoTrigger end = null;
			Orb orb = null;
			World w = WorldHelpers.BuildWorld(x =>
			{
				end = WorldHelpers.TriggerBox("EndDemo", x.Root, new Vector3(4, 0.5f, 0), new Vector3(2, 2, 4)).gameObject.AddComponent<EndDemoTrigger>();
				end.endOfDemoCanvas = new GameObject("EndOfDemoCanvas");
				end.endOfDemoCanvas.SetActive(false);
				orb = WorldHelpers.NewOrb("Orb", x.Root, new Vector3(8, 1, 0), null, null);
			});
			// The trigger's handler is called directly, once with a loose orb's collider and once
			// with the player's orb_collider; neither may show the canvas or freeze the player.
			EngineLoop.SendMessage(end.gameObject, "OnTriggerEnter", orb.GetComponent<Collider>()); // an orb rolling through
			EngineLoop.SendMessage(end.gameObject, "OnTriggerEnter", w.Player.orb_collider);

			Assert.False(end.endOfDemoCanvas.activeSelf);
			Assert.False(w.Player.IsFrozen());
		}
	}
}
