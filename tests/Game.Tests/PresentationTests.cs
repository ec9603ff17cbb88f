/*
 * Tests for camera blending, rumble, camera shake, the controller light bar, audio sources and
 * culling. Each test builds a small world through WorldHelpers.BuildWorld, moves the player or
 * calls a manager, and steps EngineLoop frames before asserting on the resulting engine state. The
 * static helpers in each section build the parts a test needs: blend boxes with a linear curve,
 * rumble settings, a pad that counts as the device in use, a platform that records its light bar
 * colour, and a hub-plus-inner-universe scene with culled rocks.
 */
using System;
using System.IO;
using CameraShake;
using FMOD.Studio;
using InControl;
using UnityEngine;
using Welbelor.Platform;
using Xunit;
using static Game.Tests.SystemsHelpers;

namespace Game.Tests
{
	/// <summary>
	/// The camera system, camera shake / rumble / light bar, audio, rendering and culling.
	/// </summary>
	public class PresentationTests : EngineTest
	{
		/// <summary>
		/// Distance tolerance for the camera follow-point checks; the full camera position uses the
		/// looser 0.1.
		/// </summary>
		const float Tol = 0.02f;

		/// <summary>
		/// Builds a world whose universe has a LightVolume child in lightVolume, so blend boxes can
		/// set post exposure and the tests can read it back; extra may be null.
		/// </summary>
		static World WorldWithLightVolume(Action<World> extra = null)
		{
			return WorldHelpers.BuildWorld(w =>
			{
				// Assigned before extra runs, so callbacks that add blend boxes already see the
				// light volume.
				w.Universe.lightVolume = WorldHelpers.Child<LightVolume>("LightVolume", w.Universe.transform);
				extra?.Invoke(w);
			});
		}

		/// <summary>
		/// A 10 x 4 x 10 trigger on the ground with a linear 0..1 curve along local x, so the blend
		/// weight equals how far across the box the player is on x. At at.x = 10 the box spans x
		/// 5..15, and x = 12.5 gives (12.5 - 5) / 10 = 0.75.
		/// </summary>
		static CameraBlendBox BlendBox(World w, string name, Vector3 at, float zoom, float angle, Vector3 offset, float exposure)
		{
			var box = TriggerBox<CameraBlendBox>(name, w.Ground.transform, at, new Vector3(10f, 4f, 10f));
			// Blends from the camera's defaults; the two-box test turns this off for B so it
			// blends from A instead.
			box.defaultBlend = true;
			box.blendAxis = CameraBlendBox.BlendAxis.localX;
			box.blendCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			box.targetZoomOffset = zoom;
			box.targetAngleOffset = angle;
			box.targetOffset = offset;
			box.targetPostExposure = exposure;
			return box;
		}

		// ---- camera system ----

		[Fact]
		public void CameraSystem_PlayerInBlendBox_CameraBlendsZoomAngleOffsetAndExposure()
		{
			CameraBlendBox box = null;
			// Targets zoom 2, angle -10, offset (0,0,4) and exposure 1; at weight 0.75 they become
			// 1.5, -7.5, (0,0,3) and 0.75, which the asserts below expect.
			World w = WorldWithLightVolume(x => box = BlendBox(x, "BlendBox", new Vector3(10f, 1f, 0f), 2f, -10f, new Vector3(0f, 0f, 4f), 1f));
			CameraScript cam = w.Camera;
			// With no box active the camera starts at a 57.5 degree angle and zero zoom offset.
			Assert.Equal(57.5f, cam.GetCurrentAngle(), 3);
			Assert.Equal(0f, cam.GetZoomOffset(), 3);

			// Three quarters along the box's x axis: weight 0.75.
			MovePlayer(w, new Vector3(12.5f, 0f, 0f), 240);
			// 240 frames give the lerped current values time to settle on their targets, so they
			// are compared at two decimals.
			Assert.True(box.IsPlayerInside());
			Assert.Equal(1.5f, cam.GetZoomOffset(), 2);
			Assert.Equal(57.5f - 7.5f, cam.GetCurrentAngle(), 2);
			Assert.Equal(0.75f, w.Universe.lightVolume.postExposure, 3);
			// The camera looks at the player plus the blended offset from its distance, lengthened 20% per zoom unit.
			Vector3 follow = w.Player.transform.position + new Vector3(0f, 0f, 3f);
			Assert.True(Vector3.Distance(follow, cam.GetCurrentLerpPos()) < Tol);
			float a = cam.GetCurrentAngle() * Mathf.Deg2Rad;
			// Zoom 1.5 lengthens the distance by 1 + 1.5 * 0.2 = 1.3 along the pitch direction (0,
			// sin a, -cos a) from the follow point.
			Vector3 expected = follow + new Vector3(0f, Mathf.Sin(a), -Mathf.Cos(a)) * cam.camDistance * (1f + 1.5f * 0.2f);
			Assert.True(Vector3.Distance(expected, cam.transform.position) < 0.1f, cam.transform.position + " vs " + expected);
			// The camera's pitch must match the current angle, not just its position.
			Assert.Equal(cam.GetCurrentAngle(), cam.transform.eulerAngles.x, 2);
		}

		[Fact]
		public void BlendBoxes_NextBoxTakesOverBlendingFromItsSourceBox_LeavingFreezesTargets()
		{
			CameraBlendBox a = null, b = null;
			World w = WorldWithLightVolume(x =>
			{
				a = BlendBox(x, "BoxA", new Vector3(10f, 1f, 0f), 2f, 0f, Vector3.zero, 0f);
				// Registers A under "blend_box_a" so B's GuidReference below resolves to it.
				Scenes.Guid(a.gameObject, "blend_box_a");
				b = BlendBox(x, "BoxB", new Vector3(20f, 1f, 0f), 4f, -20f, Vector3.zero, 0f);
				// B no longer blends from the defaults; it blends from A's targets to its own.
				b.defaultBlend = false;
				b.blendFromThisBoxRef = new GuidReference("blend_box_a");
			});
			MovePlayer(w, new Vector3(10f, 0f, 0f), 10);
			Assert.True(a.IsPlayerInside());
			Assert.Same(a, CameraBlendBox.GetActiveCameraBlendBox());
			// At A's centre the weight is 0.5, so A's zoom target 2 gives 1.
			Assert.Equal(1f, w.Camera.GetTargetZoomOffset(), 3);

			// At B's centre the values lie half way between A's and B's.
			MovePlayer(w, new Vector3(20f, 0f, 0f), 10);
			Assert.False(a.IsPlayerInside());
			Assert.Same(b, CameraBlendBox.GetActiveCameraBlendBox());
			// At B's centre: 2 + (4 - 2) * 0.5 = 3.
			Assert.Equal(3f, w.Camera.GetTargetZoomOffset(), 3);

			// Out of every box the last targets stay, wherever the player goes.
			MovePlayer(w, new Vector3(-20f, 0f, 0f), 10);
			Assert.False(b.IsPlayerInside());
			// Recorded after leaving B; moving elsewhere must not change it.
			float left = w.Camera.GetTargetZoomOffset();
			MovePlayer(w, new Vector3(-20f, 0f, 10f), 10);
			Assert.Equal(left, w.Camera.GetTargetZoomOffset());

			// A sticky box stays active after the player leaves, still blending by position (clamped).
			b.disableExit = true;
			// Re-enters B at weight 0.75 to make it active again before leaving it.
			MovePlayer(w, new Vector3(22.5f, 0f, 0f), 10);
			MovePlayer(w, new Vector3(-20f, 0f, 0f), 10);
			Assert.True(b.IsPlayerInside());
			// Clamped, x = -20 lies before B's start (x 15), so the weight is 0 and the target is
			// A's zoom 2.
			Assert.Equal(2f, w.Camera.GetTargetZoomOffset(), 3);
		}

		[Fact]
		public void CameraChangeTrigger_WithNoBlendTimeAppliesItsTargetsAtOnce()
		{
			CameraBlendBox box = null;
			World w = WorldWithLightVolume(x =>
			{
				box = BlendBox(x, "BlendBox", new Vector3(10f, 1f, 0f), 0f, 0f, Vector3.zero, 0f);
				// A constant curve gives weight 1 anywhere inside, so the box target is just its
				// own values.
				box.blendCurve = AnimationCurve.Constant(0f, 1f, 1f); // full weight across the box
				// The change trigger reaches the box's targets through this pivot component.
				var pivot = box.gameObject.AddComponent<CameraBlendBoxTranslateFromPivot>();
				var change = PuzzleHelpers.Box("ChangeTrigger", x.Root, new Vector3(10f, 1f, 0f), new Vector3(2f, 2f, 2f), true).gameObject.AddComponent<CameraChangeOverTimeTrigger>();
				// Only a zoom value is given; the angle, offset and exposure arrays are empty.
				change.cameraZonesPivotHandlers = new[] { pivot };
				change.targetExternalZoomValues = new[] { 2f };
				change.targetExternalAngleValues = new float[0];
				change.targetExternalOffsetValues = new Vector3[0];
				change.targetPostExposureValues = new float[0];
			});
			// blendTime is left at 0, an instant change: walking into the trigger applies the zoom at once.
			MovePlayer(w, new Vector3(10f, 0f, 0f), 10);
			Assert.True(box.IsPlayerInside());
			// Ten frames after entering, the target zoom already equals the trigger's 2.
			Assert.Equal(2f, w.Camera.GetTargetZoomOffset(), 3);
		}

		[Fact]
		public void InitializeBox_SnapsCameraOnce()
		{
			CameraInitializeBox init = null;
			World w = WorldWithLightVolume(x =>
			{
				// The initialize box is a 6 x 4 x 6 trigger at x = -15, away from the player's
				// start.
				init = TriggerBox<CameraInitializeBox>("InitBox", x.Root, new Vector3(-15f, 1f, 0f), new Vector3(6f, 4f, 6f));
				init.targetZoomOffset = -2f;
				init.targetAngleOffset = 5f;
			});
			CameraScript cam = w.Camera;
			MovePlayer(w, new Vector3(-15f, 0f, 0f), 1);
			// One more frame after the move, so the snapped values have been applied.
			EngineLoop.Run(1);
			// Snapped in the frame it was applied: no lerp in between.
			Assert.Equal(-2f, cam.GetZoomOffset(), 2);
			// 57.5 start angle plus the box's 5 degree offset.
			Assert.Equal(62.5f, cam.GetCurrentAngle(), 2);
			// The follow point sits on the player itself, since the box gives no offset.
			Assert.True(Vector3.Distance(cam.GetCurrentLerpPos(), w.Player.transform.position) < Tol);

			// Resets the zoom (second argument true), then walks out and back in: the box must not
			// apply -2 a second time.
			cam.SetZoomOffset(0f, true);
			MovePlayer(w, Vector3.zero, 5);
			MovePlayer(w, new Vector3(-15f, 0f, 0f), 5);
			Assert.NotEqual(-2f, cam.GetZoomOffset(), 1);
		}

		// ---- camera shake, rumble, light bar ----

		static RumbleSettings Rumble(float heavy, float light, float duration)
		{
			// Settings built in code: heavy and light motor strength and duration, used by
			// RumbleManager.Rumble.
			var s = ScriptableObject.CreateInstance<RumbleSettings>();
			s.heavy = heavy;
			s.light = light;
			s.duration = duration;
			return s;
		}

		/// <summary>A pad attached and used, so rumble goes to it (keyboard players get none).</summary>
		static InputDevice UsedPad()
		{
			// Attaches a pad and presses and releases a button over a few frames, so the pad
			// becomes the device in use and receives rumble.
			var pad = new InputDevice("Pad");
			InputManager.AttachDevice(pad);
			pad.SetInput(InputControlType.Action1, 1f);
			EngineLoop.Run(2);
			pad.SetInput(InputControlType.Action1, 0f);
			EngineLoop.Run(1);
			return pad;
		}

		[Fact]
		public void Rumble_PadVibratesWithStrongestRumblePerChannel_ThenStops()
		{
			World w = WorldHelpers.BuildWorld();
			InputDevice pad = UsedPad();
			RumbleManager.Rumble(Rumble(0.8f, 0.2f, 0.25f), w.Player.gameObject);
			RumbleManager.Rumble(Rumble(0.3f, 0.6f, 1f), w.Player.gameObject);
			EngineLoop.Run(1);
			// Each motor takes the strongest running rumble: left max(0.8, 0.3) = 0.8, right
			// max(0.2, 0.6) = 0.6.
			Assert.Equal(0.8f, pad.LeftMotorSpeed, 3);
			Assert.Equal(0.6f, pad.RightMotorSpeed, 3);

			EngineLoop.Run(30);
			// Thirty frames on, the 0.25 rumble has ended, leaving the second's 0.3 and 0.6.
			Assert.Equal(0.3f, pad.LeftMotorSpeed, 3);
			Assert.Equal(0.6f, pad.RightMotorSpeed, 3);

			EngineLoop.Run(40);
			// Both rumbles have ended, so both motors are off.
			Assert.Equal(0f, pad.LeftMotorSpeed);
			Assert.Equal(0f, pad.RightMotorSpeed);
		}

		[Fact]
		public void Rumble_FallsOffWithDistance_StopsOnRequest_SilentWhenOffOrOnKeyboard()
		{
			World w = WorldHelpers.BuildWorld();
			InputDevice pad = UsedPad();
			// The source is 8.5 units in front of the player's start, so useDistance scales the
			// strength.
			var far = WorldHelpers.Node("Explosion", w.Root, new Vector3(0f, 1f, 8.5f)).gameObject;
			RumbleSettings near = Rumble(1f, 1f, 10f);
			near.useDistance = true;
			RumbleManager.Rumble(near, far);
			EngineLoop.Run(1);
			// 8.5 units between 2 and 15: weight 0.5, fraction 1 - sqrt(0.5).
			Assert.Equal(1f - Mathf.Sqrt(0.5f), pad.LeftMotorSpeed, 3);

			// Stopping needs the same settings and source object as the start call.
			RumbleManager.StopRumble(near, far);
			EngineLoop.Run(1);
			Assert.Equal(0f, pad.LeftMotorSpeed);

			// Switched off in the settings: nothing starts.
			Globals.instance.settingsManager.SetRumble(false);
			RumbleManager.Rumble(Rumble(0.5f, 0.5f, 10f), w.Player.gameObject);
			EngineLoop.Run(2);
			Assert.Equal(0f, pad.LeftMotorSpeed);

			// On again: a new rumble runs, until the player goes back to the keyboard.
			Globals.instance.settingsManager.SetRumble(true);
			RumbleManager.Rumble(Rumble(0.7f, 0.5f, 10f), w.Player.gameObject);
			EngineLoop.Run(1);
			Assert.Equal(0.7f, pad.LeftMotorSpeed, 3);
			// Pressing a key makes the keyboard the device in use, which silences the pad.
			Input.SetKey(KeyCode.Space, true);
			EngineLoop.Run(2);
			Input.SetKey(KeyCode.Space, false);
			Assert.Equal(0f, pad.LeftMotorSpeed);
		}

		[Fact]
		public void CameraShake_ShakesPitchAndFieldOfView_ThenRestoresCamera()
		{
			CameraShakeManager manager = null;
			World w = WorldHelpers.BuildWorld(x => manager = x.Camera.gameObject.AddComponent<CameraShakeManager>());
			var shake = ScriptableObject.CreateInstance<CameraShakeSettingsImpulse>();
			// Pitch and field of view share one shake: scale 4, frequency 3, offset 0.25, an
			// impulse falling linearly from 1 to 0, and a 0.5 duration.
			shake.x = shake.fov = new CameraShakeSettingsImpulse.Shake { scale = 4f, oscillatorFrequency = 3f, oscillatorOffset = 0.25f, impulseCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f), duration = 0.5f };
			CompositorParams compositor = w.Camera.GetComponent<CompositorParams>();
			float baseFov = compositor.fieldOfView;

			CameraShakeManager.Shake(shake);
			EngineLoop.Run(1);
			// One frame in, the pitch differs from the camera's own angle and the field of view
			// from its base.
			Assert.NotEqual(w.Camera.GetCurrentAngle(), w.Camera.transform.localEulerAngles.x, 1);
			Assert.NotEqual(baseFov, compositor.fieldOfView, 1);

			EngineLoop.Run(40);
			// After 40 more frames the shake has been removed and the pitch is back on the
			// camera's angle.
			Assert.Empty(CameraShakeManager.GetShakes());
			Assert.Equal(w.Camera.GetCurrentAngle(), w.Camera.transform.localEulerAngles.x, 2);
		}

		/// <summary>A platform whose controller has a light bar (the Windows one has none).</summary>
		sealed class LightBarPlatform : AbstractPlatformHandler
		{
			/// <summary>
			/// Holds the last colour sent to the light bar, for the asserts.
			/// </summary>
			public Color32 Bar;
			public LightBarPlatform() : base(null) { }
			public override bool SupportsLightBar => true;
			/// <summary>
			/// Completes at once, since nothing has to load.
			/// </summary>
			public override void Initialize(Action onDone) => onDone?.Invoke();
			public override void ChangeLightBarColor(Color32 color32) => Bar = color32;
		}

		[Fact]
		public void LightBar_FadesToTheAbilityColourOverOneSecond()
		{
			var platform = new LightBarPlatform();
			// The manager writes its colour through the platform, so Bar shows what it sent.
			var bar = new LightBarManager(platform);
			EngineLoop.Run(1);
			bar.ChangeLightBarColor(OrbAbility.OrbAbilityTypes.Cloak);
			Color32 half = default;
			// Seventy updated frames; the sample after the thirtieth update (i == 29) is the
			// half-way point.
			for (int i = 0; i < 70; i++)
			{
				EngineLoop.Run(1);
				bar.UpdateLightBarColor();
				if (i == 29) half = platform.Bar;
			}
			// By the end the bar has reached the cloak ability's colour exactly.
			Assert.Equal(new Color32(153, 51, 255, 255), platform.Bar);
			// From black, half way the value (brightness) is half the target's.
			Assert.InRange(Mathf.Max(half.r, Mathf.Max(half.g, half.b)), 120, 135);
		}

		// ---- audio ----

		[Fact]
		public void Audio_UniverseEventPlaysSource_ParameterReachesItsEventInstance()
		{
			AudioSourceController waterfall = null;
			UniverseEvent opened = null;
			World w = WorldHelpers.BuildWorld(x =>
			{
				// Added inside the build callback, before any source, so sources are set up
				// against it.
				AddAudio();
				opened = WorldHelpers.Child<UniverseEvent>("GateOpened", x.Root);
				waterfall = Source("event:/env/waterfall", x.Root, new Vector3(5f, 0f, 0f));
				waterfall.playOnEvent = opened;
			});
			// Before the event the source is ready but silent.
			Assert.Equal(AudioSourceController.State.Ready, waterfall.state);
			Assert.False(waterfall.isPlaying());

			// The player stands 5 m from the waterfall: half of the parameter's 10 m range.
			var intensity = waterfall.gameObject.AddComponent<AudioDistanceToParameter>();
			intensity.parameter = "intensity";
			intensity.audioSource = waterfall;
			intensity.detection = waterfall.transform;
			intensity.maxDistance = 10f;
			UniverseEvent.Trigger(opened, w.Player);
			EngineLoop.Run(1);
			Assert.Equal(PLAYBACK_STATE.PLAYING, Playback(waterfall));
			// Reads the value back through FMOD: the parameter's id comes from the event
			// description, then instance 0 is queried with it.
			waterfall.evtDesc.getParameterDescriptionByName("intensity", out PARAMETER_DESCRIPTION param);
			waterfall.GetEventInstance(0).getParameterByID(param.id, out float value);
			Assert.Equal(0.5f, value, 3);
		}

		[Fact]
		public void Audio_ZoneTriggerPlaysOnce_MusicBoxFollowsPlayer()
		{
			AudioSourceController sting = null;
			AudioTriggerEvent zone = null;
			AudioMusicBox music = null;
			World w = WorldHelpers.BuildWorld(x =>
			{
				AddAudio();
				sting = Source("event:/music/sting", x.Root, Vector3.zero);
				zone = TriggerBox<AudioTriggerEvent>("StingZone", x.Root, new Vector3(10f, 1f, 0f), new Vector3(4f, 4f, 4f));
				zone.targetAudioEvent = sting;
				music = WorldHelpers.Child<AudioMusicBox>("MusicBox", x.Ground.transform);
				music.transform.position = new Vector3(-10f, 0f, 0f);
				music.mode = AudioMusicBox.Mode.PlayerInside;
				music.scale = new Vector3(5f, 5f, 5f);
				music.xParameter = AudioMusicBox.MusicParameter.ParamA;
			});
			MovePlayer(w, new Vector3(10f, 0f, 0f), 3);
			Assert.Equal(PLAYBACK_STATE.PLAYING, Playback(sting));
			// After a manual stop, leaving and re-entering the zone must not start the sting
			// again.
			sting.Stop();
			MovePlayer(w, Vector3.zero, 3);
			MovePlayer(w, new Vector3(10f, 0f, 0f), 3);
			Assert.Equal(PLAYBACK_STATE.STOPPED, Playback(sting));

			// Three quarters across the music box on x: parameter A at 0.75.
			MovePlayer(w, new Vector3(-7.5f, 0f, 0f), 2);
			Assert.True(music.isActive);
			// The test expects three quarters across the box on x to give 0.75 for parameter A.
			Assert.Equal(0.75f, AudioGlobals.instance.musicParamA.Get(), 3);
			MovePlayer(w, new Vector3(20f, 0f, 0f), 2);
			// Outside the box the music box is inactive.
			Assert.False(music.isActive);
		}

		[Fact]
		public void Audio_CulledLoopStopsAndResumes_PlayAndStopTogetherCancel_SlotsTakeTurns()
		{
			AudioSourceController loop = null, shots = null;
			World w = WorldHelpers.BuildWorld(x =>
			{
				AddAudio();
				loop = Source("event:/env/machine_loop", x.Root, new Vector3(0f, 0f, 10f));
				// The loop is 10 units in front of the start and culled beyond 20.
				loop.distanceCulling = true;
				loop.cullDistance = 20f;
				loop.playOnStart = true;
				shots = Source("event:/sfx/shot", x.Root, Vector3.zero);
				// Two preallocated instances give the slots 0 and 1 checked below.
				shots.preallocatedInstances = 2;
			});
			Assert.Equal(PLAYBACK_STATE.PLAYING, Playback(loop));

			// At z = -15 the loop is 25 away, past the 20 cull distance: it stops but is marked to
			// resume.
			MovePlayer(w, new Vector3(0f, 0f, -15f), 2);
			Assert.Equal(AudioSourceController.State.DisabledWhilePlaying, loop.state);
			Assert.Equal(PLAYBACK_STATE.STOPPED, Playback(loop));
			// Back at 10 units away it plays again.
			MovePlayer(w, Vector3.zero, 2);
			Assert.Equal(AudioSourceController.State.Ready, loop.state);
			Assert.Equal(PLAYBACK_STATE.PLAYING, Playback(loop));

			// A play and a stop in the same frame cancel, so nothing is heard.
			Audio.Play(shots, w.Player);
			Audio.Stop(shots, w.Player);
			EngineLoop.Run(1);
			Assert.False(shots.isPlaying());

			// Played every frame it starts every other frame (0.02 s apart at most), each time in the next slot.
			Audio.Play(shots, w.Player);
			EngineLoop.Run(1);
			Audio.Play(shots, w.Player);
			EngineLoop.Run(1);
			Assert.Equal(PLAYBACK_STATE.PLAYING, Playback(shots, 0));
			// The second play came one frame after the first, too soon, so slot 1 stays stopped.
			Assert.Equal(PLAYBACK_STATE.STOPPED, Playback(shots, 1));
			Audio.Play(shots, w.Player);
			EngineLoop.Run(1);
			// The third play is far enough after the first, and it starts in the next slot, 1.
			Assert.Equal(PLAYBACK_STATE.PLAYING, Playback(shots, 1));
		}

		// ---- rendering, lighting and culling ----

		/// <summary>The hub with rocks near the spawn and far off, and a second universe with its own rocks.</summary>
		sealed class CullScene
		{
			public World W;
			public Universe Inner;
			public CullingObject HubNear, HubFar, InnerRocks;
		}

		/// <summary>
		/// Two hub rock groups, one at the spawn and one at (25,0,25), plus an inner universe far
		/// out at x = 500 with its own ground and rocks.
		/// </summary>
		static CullScene BuildCullScene()
		{
			var c = new CullScene();
			c.W = WorldHelpers.BuildWorld(x =>
			{
				// The frame time conductor is what limits costly culling changes to one per frame.
				AddFrameTimeConductor(x);
				c.HubNear = CulledRocks("HubNear", x.Ground.transform, Vector3.zero, 20f);
				c.HubFar = CulledRocks("HubFar", x.Ground.transform, new Vector3(25f, 0f, 25f), 10f);
				c.Inner = WorldHelpers.NewUniverse("InnerUniverse", "universe_inner", x.Root, false, OrbAbility.OrbAbilityTypes.Cloak);
				// The ground carries the inner universe's id, so rocks under it belong to that
				// universe.
				BoxCollider innerGround = WorldHelpers.Ground("InnerGround", x.Root, new Vector3(500f, 0f, 0f), new Vector3(40f, 1f, 40f), "universe_inner");
				c.InnerRocks = CulledRocks("InnerRocks", innerGround.transform, new Vector3(500f, 0f, 0f), 20f);
			});
			// The state loading initialises the culling once the scene is up.
			Globals.cullingManager.Initialize();
			// Two frames let the first culling pass run before tests read the state.
			EngineLoop.Run(2);
			return c;
		}

		/// <summary>
		/// Culling toggles the Rocks child; its activeSelf tells whether a group is shown.
		/// </summary>
		static bool Shown(CullingObject c) => c.transform.Find("Rocks").gameObject.activeSelf;

		[Fact]
		public void Culling_OtherUniversesOut_CurrentFollowsPlayer_WarpedUniverseCullsIn()
		{
			CullScene c = BuildCullScene();
			// At start only the hub is culled in, and within it only the rocks at the spawn show.
			Assert.True(c.W.Universe.GetCulledIn());
			Assert.False(c.Inner.GetCulledIn());
			Assert.False(Shown(c.InnerRocks));
			Assert.True(Shown(c.HubNear));
			Assert.False(Shown(c.HubFar));

			MovePlayer(c.W, new Vector3(25f, 0f, 25f), 3);
			Assert.True(Shown(c.HubFar));
			Assert.False(Shown(c.HubNear));

			// A warp into the other universe makes it current.
			MovePlayer(c.W, new Vector3(500f, 0f, 0f), 0);
			Globals.warpManager.SetCurrentUniverse(c.Inner);
			EngineLoop.Run(3);
			Assert.True(c.Inner.GetCulledIn());
			Assert.True(Shown(c.InnerRocks));
		}

		[Fact]
		public void CullingObject_ToleranceBand_AndOneCostlyChangePerFrame()
		{
			CullScene c = BuildCullScene();
			// In until 3 units past the edge (10 + 3), back in only 3 units inside it (10 - 3).
			MovePlayer(c.W, new Vector3(12f, 0f, 0f), 2);
			Assert.True(Shown(c.HubNear));
			MovePlayer(c.W, new Vector3(13.5f, 0f, 0f), 2);
			Assert.False(Shown(c.HubNear));
			MovePlayer(c.W, new Vector3(8f, 0f, 0f), 2);
			Assert.False(Shown(c.HubNear));
			MovePlayer(c.W, new Vector3(6.5f, 0f, 0f), 2);
			Assert.True(Shown(c.HubNear));

			// Costly objects change one per frame, as the frame time conductor allows.
			CullingObject a = CulledRocks("CostlyA", c.W.Ground.transform, new Vector3(-20f, 0f, -20f), 10f, false);
			CullingObject b = CulledRocks("CostlyB", c.W.Ground.transform, new Vector3(-20f, 0f, -20f), 10f, false);
			EngineLoop.Run(2);
			Assert.False(a.GetCulledIn() || b.GetCulledIn());
			MovePlayer(c.W, new Vector3(-20f, 0f, -20f), 0);
			EngineLoop.Run(1);
			// Exactly one of the two has changed after the first frame, the other after the
			// second.
			Assert.True(a.GetCulledIn() ^ b.GetCulledIn());
			EngineLoop.Run(1);
			Assert.True(a.GetCulledIn() && b.GetCulledIn());
		}

		[Fact]
		public void CullingReport_WritesAHeaderAndOneRowPerUniverse_ThenResumes()
		{
			CullScene c = BuildCullScene();
			// The report is written over several frames; the test waits up to 300 for it to
			// finish.
			Globals.cullingManager.GenerateCullingReport();
			Assert.True(Globals.cullingManager.IsWritingReport);
			Assert.True(EngineLoop.RunUntil(() => !Globals.cullingManager.IsWritingReport, 300));
			// One report file matching the pattern in DataPath.
			string[] reports = Directory.GetFiles(DataPath, "culling_report_*.txt");
			Assert.Single(reports);
			string[] lines = File.ReadAllLines(reports[0]);
			Assert.Equal("Universe,Object,NestedIn,CullInMs,CullOutMs", lines[0]);
			Assert.Contains(lines, l => l.Contains("InnerUniverse"));
			Assert.Contains(lines, l => l.Contains("HubUniverse"));
			// Afterwards the manager is enabled again and culling still shows the rocks at the
			// spawn.
			Assert.True(Globals.cullingManager.enabled);
			EngineLoop.Run(3);
			Assert.True(Shown(c.HubNear));
		}

		[Fact]
		public void CloakifyRealtime_EachRendererKeepsItsOwnMeshWithTheFullMeshSubmesh_RestoredOnDisable()
		{
			var go = new GameObject("Cloakify");
			// Kept inactive until its renderers are set up, so it only starts with them in place.
			go.SetActive(false);
			var cloakify = go.AddComponent<CloakifyRealtime>();
			cloakify.resolution = Unity.Mathematics.math.int3(8, 8, 8);
			// Meshes of 4 and 3 vertices, so each copy can be told apart by vertex count.
			var quad = new Mesh { vertices = new Vector3[4], triangles = new[] { 0, 1, 2, 0, 2, 3 } };
			var triangle = new Mesh { vertices = new Vector3[3], triangles = new[] { 0, 1, 2 } };
			// A renderer with its mesh filter, listed with its serialized mesh and materials.
			CloakifyRealtime.CloakRenderer Part(string name, Mesh mesh)
			{
				var renderer = WorldHelpers.Renderer<MeshRenderer>(name, go.transform);
				renderer.gameObject.AddComponent<MeshFilter>().sharedMesh = mesh;
				return new CloakifyRealtime.CloakRenderer { renderer = renderer, mesh = mesh, materials = new[] { renderer.sharedMaterial } };
			}
			// The field name is used as the component declares it.
			cloakify.claokRenderers = new[] { Part("Quad", quad), Part("Triangle", triangle) };
			MeshFilter a = cloakify.claokRenderers[0].renderer.GetComponent<MeshFilter>();
			MeshFilter b = cloakify.claokRenderers[1].renderer.GetComponent<MeshFilter>();
			go.SetActive(true);
			EngineLoop.Run(1);

			Assert.Equal(4, a.sharedMesh.vertexCount);
			Assert.Equal(3, b.sharedMesh.vertexCount);
			// The copy of the one-submesh triangle has an extra submesh at index 1 holding all its
			// triangles, 0, 1, 2.
			Assert.Equal(new[] { 0, 1, 2 }, b.sharedMesh.GetTriangles(triangle.subMeshCount));
			// Disabling puts the original shared meshes back, the same instances as before.
			go.SetActive(false);
			Assert.Same(quad, a.sharedMesh);
			Assert.Same(triangle, b.sharedMesh);
			Assert.Empty(EngineLoop.LoggedExceptions);
		}

		[Fact]
		public void DirectChart_CulledOutWhileBakedShadowLoads_LoadStoppedCleanly()
		{
			var go = new GameObject("DirectChart");
			go.SetActive(false);
			var chart = go.AddComponent<DirectChart>();
			// The chart needs a camera, a sun tilted 60 degrees and a box extent before it
			// allocates.
			chart.camera = new GameObject("ShadowCamera").AddComponent<Camera>();
			chart.sun = new GameObject("Sun").AddComponent<Light>();
			chart.sun.transform.rotation = Quaternion.Euler(60f, 0f, 0f);
			chart.boxMaxiumum = Unity.Mathematics.math.float3(10f, 10f, 10f);
			chart.useBakedShadowMap = true;
			go.SetActive(true);
			// Allocated after activation; the argument is false here.
			chart.Alloc(false);

			// Culled in and out again (and in twice) before the texture arrives.
			chart.SetCulling(true);
			chart.SetCulling(true);
			chart.SetCulling(false);
			EngineLoop.Run(5);

			// Five frames later the stopped load has logged no exceptions.
			Assert.Empty(EngineLoop.LoggedExceptions);
		}
	}
}
