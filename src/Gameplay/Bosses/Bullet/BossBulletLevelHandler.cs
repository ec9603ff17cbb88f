/*
 * Runs the bullet boss arena as a small state machine and manages the dash-orb fields of whichever
 * arena section is current. Start registers the states and enters Idle, which hands straight to
 * ArenaLaunch. ArenaLaunch waits for the launcher events and then moves to TutorialArena or
 * BattleArena. Those states reveal fields one at a time, while the handler's public methods
 * respond to destroyed fields. They regrow normal fields, choose and delay a sticky field, and
 * shrink everything when the player is thrown out. The sticky-field state is shared by all of
 * these: _currentStickyField blocks new sticky requests until it is cleared.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gameplay.StateMachine;
using UnityEngine;

namespace Gameplay.Bosses.Bullet
{
	public class BossBulletLevelHandler : MiniStateMachine<BossBulletLevelHandler>
	{
		/// <summary>
		/// Holds one pending sticky request. Update adds frame time and, once the timer passes the
		/// delay, marks the field sticky. The handler polls IsDone on the same frame and drops the
		/// request, so SetIsSticky(true) is reached just once per request.
		/// </summary>
		private class DelayedStickyActivation
		{
			private float _timer;
			private BossBulletDashOrbField _nextStickyField;
			private float _delay;

			public DelayedStickyActivation(BossBulletDashOrbField nextStickyField, float delay)
			{
				_nextStickyField = nextStickyField;
				_timer = 0;
				_delay = delay;
			}

			public void Update()
			{
				_timer += Time.deltaTime;
				if (_timer > _delay)
				{
					// With delay 4 and about 60 frames per second, this runs on roughly the 241st
					// frame, when _timer first exceeds 4.
					_nextStickyField.SetIsSticky(true);
				}
			}

			public bool IsDone()
			{
				return _timer > _delay;
			}
		}

		public enum StartState
		{
			Tutorial,
			Active,
		}

		[Header("States")]
		[SerializeField] private Idle idle;
		[SerializeField] private AmberWalk amberWalk;
		[SerializeField] private BattleArena battleArena;
		[SerializeField] private ArenaLaunch arenaLaunch;
		[SerializeField] private TutorialArena tutorialArena;

		public Transform arenaGround;
		public Transform arenaCenterTransform;
		public BossBulletDashOrb dashOrb;
		public BossBulletCameraHandler cameraHandler;
		public BossBulletStateChase chaseBoss;
		public List<BossBulletArenaSection> arenaSections;
		public BossBulletArenaSection tutorialArenaSection;
		public BossBridgePoweredByOrbs bossBridge;

		/// <summary>
		/// The section whose fields every lookup, regrowth and sticky choice works on. It is set by
		/// ActivateArena, ActivateTutorialArena or the states, and stays null until one of them
		/// runs.
		/// </summary>
		private BossBulletArenaSection _currentArenaSection;

		/// <summary>
		/// Non-null from the moment a sticky field is chosen, even while its activation delay is
		/// still running. That blocks CreateNewStickyField until StickyFieldDestroyed,
		/// ActivateArena or the arena trigger clears it.
		/// </summary>
		private BossBulletDashOrbField _currentStickyField;
		public BossBulletDashOrbField CurrentStickyField => _currentStickyField;
		public Transform bossIdleTransform;

		public Transform finalHole;
		public GameObject finalWholeWaterZone;
		public BossBulletOutOfArenaWorms outOfArenaWorms;
		public GameObject waveRingObject;
		public WarpPoint warpPoint;

		private Coroutine _shrinkRoutine;
		public BossBulletAbilityMachine abilityMachine;
		public GameObject groundNormal;
		public DeepWaterZone deepWaterZone;
		public float middleZoneRadius;

		public int CurrentDestroyedFields => _currentDestroyedFields;
		public int CurrentArenaIndex => _currentArenaIndex;

		[Header("DEBUG")]
		[Range(1,4)]
		public int debug_startWithFeet = 4;

		[RuntimeInfo]
		string EditorInfo() => GetEditorInfo();

		/// <summary>
		/// All states are added before ChangeState&lt;Idle&gt; because Idle.OnEnter immediately
		/// changes to ArenaLaunch, which must already be registered.
		/// </summary>
		private void Start()
		{
			cameraHandler.Init();
			AddState(idle, this);
			AddState(battleArena, this);
			AddState(amberWalk, this);
			AddState(arenaLaunch, this);
			AddState(tutorialArena, this);
			
			chaseBoss.SetFeetLeft(debug_startWithFeet);
			// Starting with fewer than four feet hides every drill armor mesh.
			if(debug_startWithFeet < 4)
			{
				for (int i = 0, c = chaseBoss.animInterface.drillArmors.Length; i < c; i++)
				{
					chaseBoss.animInterface.drillArmors[i].mesh.gameObject.SetActive(false);
				}
			}

			// Every section starts hidden. A section is shown only when a launch or an arena
			// activation picks it.
			foreach (var arena in arenaSections)
			{
				arena.gameObject.SetActive(false);
			}
			tutorialArenaSection.gameObject.SetActive(false);

			ChangeState<Idle>();
			
			SetBossFightDone(false);
		}

		/// <summary>
		/// Indexed by the current arena index. Each entry is how many fields must be destroyed in
		/// that arena before IncrementFieldsDestroyed starts requesting sticky fields.
		/// </summary>
		public int[] legPhaseDelayForSticky;
		public BossBulletArenaLauncher arenaLauncher;
		public Transform bossArenaEntranceTransform;
		public WormHoles wormHoleController;

		/// <summary>
		/// Set true by ArenaLaunch.OnExit, so every launch after the first takes the returning
		/// branch in OnLaunch. BattleArena also uses it to choose the stronger taunt.
		/// </summary>
		protected bool _arenaActivated;
		public StartState debug_startState;
		public bool debug_disableBodyCatch;
		public bool debug_disableLegCatch;

		/// <summary>
		/// The current state updates first, then any pending sticky request. When the request
		/// completes, both battle camera settings are pointed at the sticky field once, and the
		/// request is discarded.
		/// </summary>
		public override void Update()
		{
			base.Update();

			if (_currentStickyActivation != null)
			{
				_currentStickyActivation.Update();
				if (_currentStickyActivation.IsDone())
				{
					cameraHandler.battleCameraSettings.SetStickyField(_currentStickyField.transform);
					cameraHandler.battleCameraSTILTSettings.SetStickyField(_currentStickyField.transform);
					_currentStickyActivation = null;
				}
			}
		}

		public void ResetArena()
		{
		}

		/// <summary>
		/// Passing false only hides the final water zone. Passing true also slows the player and
		/// deep water to 0.75, disables the out-of-arena worms and boss camera, and tells the boss,
		/// worms and dash orb the fight is over.
		/// </summary>
		public void SetBossFightDone(bool state)
		{
			finalWholeWaterZone.SetActive(state);
			if (state)
			{
				deepWaterZone.slowDownScale = 0.75f;
				Globals.player.SetCustomSpeedScale(0.75f, 0.3f);
				Globals.player.playerAnimation.SetDeepWater(true, 0.75f);
				abilityMachine.ExplosionHappened();
				outOfArenaWorms.SetIsActive(false);
				cameraHandler.DisableBossCamera();
				chaseBoss.SetIsDefeated();
				outOfArenaWorms.SetBossIsDefeated();
				dashOrb.BossIsDefeated();
			}
		}

		/// <summary>
		/// Linear scan of the current section using distance from the given position. Returns null
		/// if every field is excluded, or if all are destroyed while includeDestroyed is false. On
		/// equal distances the earlier field in the list is kept, because the comparison is strict.
		/// </summary>
		public BossBulletDashOrbField GetClosestField(Vector3 position, List<BossBulletDashOrbField> excludeFields = null,
			bool includeDestroyed = true)
		{
			float closestDistance = float.MaxValue;
			BossBulletDashOrbField closestField = null;
			foreach (var field in _currentArenaSection.fields)
			{
				if(excludeFields != null && excludeFields.Contains(field))
					continue;
				if(!includeDestroyed && field.IsDestroyed)
					continue;
				
				float distance = Vector3.Distance(position, field.transform.position);
				if (distance < closestDistance)
				{
					closestField = field;
					closestDistance = distance;
				}
			}

			return closestField;
		}

		/// <summary>
		/// Distances start at 0 and must be strictly greater, so a field sitting exactly on the
		/// position is never chosen. Destroyed fields are included.
		/// </summary>
		public BossBulletDashOrbField GetFurthestField(Vector3 position, BossBulletDashOrbField excludeField = null)
		{
			float furthestDistance = 0;
			BossBulletDashOrbField furthestField = null;
			foreach (var field in _currentArenaSection.fields)
			{
				if(excludeField != null && field == excludeField)
					continue;
				
				float distance = Vector3.Distance(position, field.transform.position);
				if (distance > furthestDistance)
				{
					furthestField = field;
					furthestDistance = distance;
				}
			}

			return furthestField;
		}

		/// <summary>
		/// Gathers up to four nearest fields by calling GetClosestField with the growing list as
		/// its exclusion set. It then picks the one whose direction from the position best matches
		/// the given direction. The third argument is passed as includeDestroyed.
		/// </summary>
		public BossBulletDashOrbField GetClosestFieldInDirection(Vector3 position, Vector3 direction, BossBulletDashOrbField excludeField = null, bool includeInactive = true)
		{
			BossBulletDashOrbField best = null;
			List<BossBulletDashOrbField> closestFields = new();
			// The 20-iteration cap bounds the loop. Once GetClosestField runs out it returns null
			// and gathering stops, so the list holds no null entries.
			for (var i = 0; closestFields.Count < 4 && i < 20; i++)
			{
				var field = GetClosestField(position, closestFields, includeInactive);
				if (field == null)
					break;
				closestFields.Add(field);
			}

			// The score starts at -1, the lowest a dot product of two unit vectors can be. For
			// example, with fields at (10,0,0) and (0,0,10) and direction (1,0,0), the dots are 1
			// and 0, so the first field wins.
			var bestDistance = -1.0f;
			foreach (BossBulletDashOrbField orbField in closestFields)
			{
				// excludeField is dropped only here, after gathering, so it still uses one of the
				// four candidate slots.
				if(excludeField != null && orbField == excludeField)
					continue;
				
				var dist =  orbField.transform.position - position;
			
				var dot = Vector3.Dot(dist.normalized, direction.normalized);
				if (dot > bestDistance)
				{
					best = orbField;
					bestDistance = dot;
				}
			}

			Debug.DrawLine(best.transform.position, best.transform.position + Vector3.up*5f, Color.yellow, 5f);

			return best;
		}

		public Vector3 GetPlayerDirection()
		{
			// Zeroing y keeps the vector in the horizontal plane. It is not normalized, so its
			// length is the player's horizontal distance from arenaGround.
			var playerDirection = Globals.player.transform.position - arenaGround.position;
			playerDirection.y = 0;
			return playerDirection;
		}

		/// <summary>
		/// Regrows one field whenever fewer than 60% of the section's fields are intact. With 10
		/// fields, this means 5 or fewer left standing. Each call starts at most one regrowth.
		/// </summary>
		public void FieldDestroyed(BossBulletDashOrbField thisField)
		{
			if (GetActiveFieldsCount() < _currentArenaSection.fields.Count * 0.6f)
			{
				CreateNewNormalField();
			}
		}

		/// <summary>
		/// Only a field still flagged sticky clears the shared state and camera targets. After
		/// that, CreateNewStickyField can choose again.
		/// </summary>
		public void StickyFieldDestroyed(BossBulletDashOrbField thisField)
		{
			if(!thisField.isSticky)
				return;

			_currentStickyField = null;
			_currentStickyActivation = null;
			cameraHandler.battleCameraSettings.SetStickyField(null);
			cameraHandler.battleCameraSTILTSettings.SetStickyField(null);
		}

		int GetActiveFieldsCount() => _currentArenaSection.fields.Count(field => !field.IsDestroyed);

		public Vector3 GetPositionOnGround(Vector3 transformPosition)
		{
			// Keeps x and z but takes the height of this handler's transform, not of arenaGround.
			return new Vector3(transformPosition.x, transform.position.y, transformPosition.z);
		}

		/// <summary>
		/// Unsticks the field but leaves _currentStickyField set; the arena trigger clears it when
		/// the player comes back. Switching to ArenaLaunch runs its OnEnter, which disables the
		/// worms and boss camera and re-arms the trigger. The shrink wave starts from the player's
		/// position with size 80 over 5 seconds.
		/// </summary>
		public void ThrowOutPlayer()
		{
			if (_currentStickyField != null)
			{
				_currentStickyField.SetIsSticky(false);
			}

			Globals.warpManager.StartWarpOut(warpPoint, false, true);
			Globals.player.SetDesiredLookAt(Globals.player.transform.position + Globals.player.playerAnimation.transform.up);
			dashOrb.Reset();
			bossBridge.SetBridgeActive(true, true);
			cameraHandler.CompletelyDisableCameraLogic();
			ChangeState<ArenaLaunch>();
			chaseBoss.StopAllWaves();
			
			ShrinkAllFields(Globals.player.transform.position, 80, 5f);
			
			arenaLauncher.PlayerThrownOutByBossReset();
		}

		/// <summary>
		/// A pending regrowth is stopped so that it cannot scale a field back up while the wave is
		/// shrinking the section. Only the most recently started regrowth is held in
		/// _newFieldRoutine.
		/// </summary>
		public void ShrinkAllFields(Vector3 originPosition, float maxSize, float duration)
		{
			if (_newFieldRoutine != null)
			{
				StopCoroutine(_newFieldRoutine);
			}
			
			_shrinkRoutine = StartCoroutine(DoShrinkFields(GetPositionOnGround(originPosition), maxSize, duration));
		}

		/// <summary>
		/// Grows the ring from (1,5,1) to (maxSize,0,maxSize) and scales down each field once the
		/// ring's scale magnitude passes its distance from the origin. The magnitude starts at
		/// about 5.2 (the square root of 27); with maxSize 80 it ends near 113.
		/// </summary>
		IEnumerator DoShrinkFields(Vector3 origin, float maxSize, float duration)
		{
			waveRingObject.SetActive(true);
			
			List<BossBulletDashOrbField> checkFields = new List<BossBulletDashOrbField>();
			checkFields.AddRange(_currentArenaSection.fields);
			
			waveRingObject.transform.position = origin + Vector3.down * 0.5f;
			float t = 0;
			var ringStartSize = new Vector3(1, 5, 1);
			var ringEndSize = new Vector3(maxSize, 0, maxSize);
			                                  
			// t is advanced before the lerp, so the last frame can pass a value just above 1.
			// Vector3.Lerp clamps it to the end size.
			while (t / duration <= 1)
			{
				t += Time.deltaTime;
				waveRingObject.transform.localScale = Vector3.Lerp(ringStartSize, ringEndSize, t/duration);
			
				// Iterating backwards lets fields be removed mid-loop. Each removed field gets
				// ScaleDown only once.
				for (var i = checkFields.Count-1; i >= 0; i--)
				{
					var field = checkFields[i];
					if (Vector3.Distance(field.transform.position, origin) < waveRingObject.transform.localScale.magnitude)
					{
						checkFields.Remove(field);
						field.ScaleDown();
					}
				}
				yield return 0;
			}

			// After the wave finishes, the whole section is hidden, including any field the ring
			// never reached.
			_currentArenaSection.gameObject.SetActive(false);
			waveRingObject.SetActive(false);
		}

		/// <summary>
		/// Resets the destroyed-field count and any sticky state, stops a running shrink, and hides
		/// the previous section's fields. A negative index stops there, leaving no new section
		/// shown.
		/// </summary>
		public void ActivateArena(int arenaIndex)
		{
			_currentDestroyedFields = 0;
			_currentArenaIndex = arenaIndex;
			
			tutorialArenaSection.gameObject.SetActive(false);
			
			if (_shrinkRoutine != null)
			{
				StopCoroutine(_shrinkRoutine);
			}

			_currentStickyActivation = null;
			_currentStickyField = null;

			if (_currentArenaSection != null)
			{
				_currentArenaSection.gameObject.SetActive(false);
				foreach (var field in _currentArenaSection.fields)
				{
					field.SetHidden();
				}
			}

			if (arenaIndex < 0)
				return;
				
			
			_currentArenaSection = arenaSections[arenaIndex];
			_currentArenaSection.gameObject.SetActive(true);
			waveRingObject.SetActive(false);
			// Each field of the new section is initialized, scaled up, and marked non-sticky and
			// intact before any sticky choice, so every field is again a candidate.
			foreach (var field in _currentArenaSection.fields)
			{
				field.Init();
				field.ScaleUp();
				field.SetIsSticky(false);
				field.SetIsDestroyed(false);
			}
			// The sticky state is cleared, then arenas 3 and 4 request their first sticky field
			// from the new section's fields.
			_currentStickyField = null;
			// Arena 4 waits 8 seconds before its first sticky field; arena 3 waits 4. Other
			// indices wait for IncrementFieldsDestroyed.
			if (arenaIndex == 4)
			{
				CreateNewStickyField(8);
			}
			if (arenaIndex == 3)
			{
				CreateNewStickyField(4);
			}
		}

		/// <summary>
		/// Hides every battle section and makes the tutorial section current. It does not reset
		/// field states; TutorialArena.OnEnter does that.
		/// </summary>
		public void ActivateTutorialArena()
		{
			foreach (var section in arenaSections)
			{
				section.gameObject.SetActive(false);
			}
			tutorialArenaSection.gameObject.SetActive(true);
			_currentArenaSection = tutorialArenaSection;
		}
		
		/// <summary>
		/// Picks a random destroyed field from the current section and regrows it after a delay.
		/// The field is made non-sticky immediately, before the wait.
		/// </summary>
		void CreateNewNormalField()
		{
			List<BossBulletDashOrbField> destroyedFields = new List<BossBulletDashOrbField>(8);
			foreach (var field in _currentArenaSection.fields)
			{
				if (field.IsDestroyed)
				{
					destroyedFields.Add(field);
				}
			}

			var fieldToCreate = destroyedFields[Random.Range(0, destroyedFields.Count)];
			fieldToCreate.SetIsSticky(false);
			_newFieldRoutine = StartCoroutine(DoCreateNormalField(fieldToCreate));
		}

		private Coroutine _newFieldRoutine;
		private int _currentDestroyedFields;
		private int _currentArenaIndex;

		IEnumerator DoCreateNormalField(BossBulletDashOrbField field)
		{
			// The integer overload of Random.Range excludes its maximum, so the wait is 1 or 2
			// seconds.
			yield return new WaitForSeconds(Random.Range(1,3));
			field.SetIsDestroyed(false);
			field.ScaleUp();
			field.SetIsSticky(false);
		}

		private DelayedStickyActivation _currentStickyActivation;
		/// <summary>
		/// Prefers the intact, sticky-capable field farthest from the player. If there are no
		/// candidates, the random pick from all fields stands, whatever its state. The choice is
		/// recorded at once, but the field becomes sticky only after delay seconds.
		/// </summary>
		public void CreateNewStickyField(float delay = 0)
		{
			if(_currentStickyField != null)
				return;
			
			List<BossBulletDashOrbField> stickyCandidateFields = new List<BossBulletDashOrbField>(8);
			stickyCandidateFields.AddRange(_currentArenaSection.fields.Where(field => field.canBecomeSticky && !field.IsDestroyed));
			
			var fieldToCreate = _currentArenaSection.fields[Random.Range(0,_currentArenaSection.fields.Count)];

			float bestDistance = 0;
			foreach (var candidateField in stickyCandidateFields)
			{
				var dist = Vector3.Distance(Globals.player.transform.position, candidateField.transform.position);
				if (dist > bestDistance)
				{
					bestDistance = dist;
					fieldToCreate = candidateField;
				}
			}

			_currentStickyField = fieldToCreate;
			_currentStickyActivation = new DelayedStickyActivation(_currentStickyField, delay);
		}

		/// <summary>
		/// Once the arena's threshold is reached, every further destroyed field requests a sticky
		/// field after 2 seconds. Requests made while one is still current return early. For
		/// example, with a threshold of 3, the third destroyed field makes the first request.
		/// </summary>
		public void IncrementFieldsDestroyed()
		{
			_currentDestroyedFields++;
			if (_currentDestroyedFields >= legPhaseDelayForSticky[_currentArenaIndex])
			{
				CreateNewStickyField(2);
			}
		}

		[System.Serializable]
		protected class Idle : MiniStateBase<BossBulletLevelHandler>
		{
			public override void OnInit()
			{
				
			}

			public override void OnExit()
			{
			}

			/// <summary>
			/// Idle lasts no time: entering it moves straight on to ArenaLaunch.
			/// </summary>
			public override void OnEnter()
			{
				stateMachine.ChangeState<ArenaLaunch>();
			}
		}

		[System.Serializable]
		protected class BattleArena : MiniStateBase<BossBulletLevelHandler>
		{
			private List<BossBulletDashOrbField> _unActivatedFields = new List<BossBulletDashOrbField>();
			private bool _bossActivated;
			private float _nextActivation;

			public override void OnInit()
			{
				// The landing event fires whatever the current state is, so OnPlayerLanded checks
				// that BattleArena is current before moving the camera.
				stateMachine.arenaLauncher.onPlayerLandedInArena += OnPlayerLanded;
			}

			public override void OnEnter()
			{
				_bossActivated = false;
				// Falls back to section 3 when no section was chosen before entering.
				if (stateMachine._currentArenaSection == null)
				{
					stateMachine._currentArenaSection = stateMachine.arenaSections[3];
				}
				_unActivatedFields.AddRange(stateMachine._currentArenaSection.fields);
				foreach (var field in _unActivatedFields)
				{
					field.SetHidden();
					field.SetIsSticky(false);
					field.SetIsDestroyed(false);
				}
				// Reveal times are compared with stateTime. The first field appears after 1 to 1.5
				// seconds, then one more every 0.1 to 0.3 seconds.
				_nextActivation = Random.Range(1f, 1.5f);
				stateMachine.dashOrb.SetFrozen(false);
			}

			void OnPlayerLanded()
			{
				if (stateMachine.GetCurrentState() == this)
				{
					stateMachine.cameraHandler.TransitionToBattleCamera(5);
				}
			}

			public override void OnUpdate(float stateTime)
			{
				if (_unActivatedFields.Count > 0)
				{
					if (stateTime > _nextActivation)
					{
						var firstField = _unActivatedFields[Random.Range(0, _unActivatedFields.Count)];
						_unActivatedFields.Remove(firstField);
						firstField.SetInitialSize();
						_nextActivation += Random.Range(0.1f, 0.3f);
					}
				}

				// Checked every frame, so while the boss is throwing out the player the taunt and
				// first sticky request wait. They happen once per entry: taunt level 3 after an
				// earlier launch, otherwise 2, plus a sticky field after 4 seconds.
				if (stateTime > 2 && !_bossActivated && !stateMachine.chaseBoss.IsThrowingOutPlayer)
				{
					stateMachine.chaseBoss.SetTauntState(stateMachine._arenaActivated ? 3 : 2);
					stateMachine.CreateNewStickyField(4);
					_bossActivated = true;
				}
			}
		}

		[System.Serializable]
		protected class TutorialArena : MiniStateBase<BossBulletLevelHandler>
		{
			public BossBulletWakeUpTarget wakeUpTarget;
			public CollisionEvents activateAmberTargetsTrigger;

			private List<BossBulletDashOrbField> _unActivatedFields = new List<BossBulletDashOrbField>();
			/// <summary>
			/// Starting at -1 keeps OnUpdate from revealing anything until the player lands.
			/// Landing reveals the first field, and each reveal re-arms this countdown for the
			/// next.
			/// </summary>
			float _activationCounter = -1;
			private bool _amberTargetActivationStarted;

			public override void OnInit()
			{
				wakeUpTarget.OnDestroyTarget += WakeUpTargetOnDestroy;
				wakeUpTarget.OnAllTargetsDestroyed += WakeUpTargetOnWillActivate;
				wakeUpTarget.OnActivateAmberTargets += OnActivateAmberTargets;
				wakeUpTarget.OnAllAmberTargetsWoken += OnAllAmberTargetsWoken;
				wakeUpTarget.OnBossWoken += OnBossWoken;
				activateAmberTargetsTrigger.OnTriggerEnterEvent += ActivateAmberTargetsTrigger;
				
				stateMachine.arenaLauncher.onPlayerLandedInArena += OnPlayerLandedInArena;
			}

			void OnPlayerLandedInArena()
			{
				ActivateField(0);
			}

			public override void OnEnter()
			{
				wakeUpTarget.SetActiveState(false);
				stateMachine.ActivateTutorialArena();
				if (stateMachine._currentArenaSection == null)
				{
					stateMachine._currentArenaSection = stateMachine.tutorialArenaSection;
				}
				_unActivatedFields.AddRange(stateMachine._currentArenaSection.fields);
				foreach (var field in _unActivatedFields)
				{
					field.SetHidden();
					field.SetIsSticky(false);
					field.SetIsDestroyed(false);
				}
				stateMachine.cameraHandler.TransitionToIdleCam(5);
			}

			public override void OnUpdate(float stateTime)
			{
				if (_unActivatedFields.Count > 0)
				{
					if (_activationCounter > 0)
					{
						_activationCounter -= Time.deltaTime;
						if (_activationCounter <= 0)
						{
							// Each countdown of 0.8 to 1.5 seconds reveals a random remaining
							// field. This chains until the list is empty.
							ActivateField(Random.Range(0, _unActivatedFields.Count));
						}
					}
				}
			}

			void ActivateField(int index)
			{
				if(_unActivatedFields.Count == 0)
					return;
				var firstField = _unActivatedFields[index];
				firstField.SetInitialSize();
				_unActivatedFields.Remove(firstField);
				_activationCounter = Random.Range(0.8f, 1.5f);
			}

			void OnBossWoken()
			{
				stateMachine.cameraHandler.TransitionToBossWakeUpAnticipation();
			}
			/// <summary>
			/// Runs the amber target activation at most once, and only while TutorialArena is
			/// current.
			/// </summary>
			void ActivateAmberTargetsTrigger(Collider coll)
			{
				if(_amberTargetActivationStarted)
					return;
				if(!(stateMachine.GetCurrentState() is TutorialArena))
					return;

				_amberTargetActivationStarted = true;
				wakeUpTarget.ActivateAmberTargets();
				stateMachine.cameraHandler.TransitionToSpawnAmberTargets();
			}

			void OnActivateAmberTargets()
			{
				
			}

			void OnAllAmberTargetsWoken()
			{
			}

			void WakeUpTargetOnWillActivate()
			{
				stateMachine.cameraHandler.TransitionToWakeUpTargetWillActivate();
			}

			/// <summary>
			/// The boss wakes up, and its completion callback moves the handler into BattleArena.
			/// </summary>
			void WakeUpTargetOnDestroy()
			{
				stateMachine.cameraHandler.TransitionToWakeUpCamera(4);
				stateMachine.chaseBoss.WakeUpBoss(() => { stateMachine.ChangeState<BattleArena>(); });
			}

			public override void OnExit()
			{
			}
		}

		[System.Serializable]
		protected class AmberWalk : MiniStateBase<BossBulletLevelHandler>
		{
			public override void OnInit()
			{
			}

			public override void OnExit()
			{
			}

			public override void OnEnter()
			{
			}
		}

		[System.Serializable]
		protected class ArenaLaunch : MiniStateBase<BossBulletLevelHandler>
		{
			public CollisionEvents arenaTrigger;
			private bool _activatedBossTrigger;
			private bool _isTriggered;

			public override void OnInit()
			{
				arenaTrigger.OnTriggerEnterEvent += OnArenaTriggerEnter;
				stateMachine.arenaLauncher.onChargeStart += OnChargeStart;
				stateMachine.arenaLauncher.onLaunch += OnLaunch;
				stateMachine.arenaLauncher.onPlayerLandedInArena += OnPlayerLandedInArena;
			}

			/// <summary>
			/// Ignored until the player has entered the arena trigger. A returning player goes to
			/// section 3. A debug Active start, or one foot left, goes to section 0 without the
			/// wake-up target. Otherwise the tutorial starts.
			/// </summary>
			void OnLaunch()
			{
				if(!_activatedBossTrigger)
					return;
				stateMachine.cameraHandler.TransitionToLauncherLaunch();
				
				if (stateMachine._arenaActivated)
				{
					foreach (var arena in stateMachine.arenaSections)
					{
						arena.gameObject.SetActive(false);
					}
					stateMachine.tutorialArenaSection.gameObject.SetActive(false);
					stateMachine._currentArenaSection = stateMachine.arenaSections[3];
					stateMachine._currentArenaSection.gameObject.SetActive(true);
					// Start battle
					stateMachine.ChangeState<BattleArena>();
					// The section is set before this call, so the sticky candidates come from the
					// battle section, chosen after 5 seconds.
					stateMachine.CreateNewStickyField(5);
				}
				else if (stateMachine.debug_startState == StartState.Active || stateMachine.debug_startWithFeet == 1)
				{
					foreach (var arena in stateMachine.arenaSections)
					{
						arena.gameObject.SetActive(false);
					}
					stateMachine.tutorialArenaSection.gameObject.SetActive(false);
					stateMachine.tutorialArena.wakeUpTarget.gameObject.SetActive(false);
					stateMachine._currentArenaSection = stateMachine.arenaSections[0];
					stateMachine._currentArenaSection.gameObject.SetActive(true);
					// Start battle
					stateMachine.ChangeState<BattleArena>();
					stateMachine.CreateNewStickyField(5);
				}
				else
				{
					stateMachine.ChangeState<TutorialArena>();
				}
			}

			void OnChargeStart()
			{
				if(!_activatedBossTrigger)
					return;
				stateMachine.cameraHandler.TransitionToLauncherCharge();
			}

			/// <summary>
			/// Only the player's collider counts, only during ArenaLaunch, and only once per entry
			/// into this state. Clearing _currentStickyField here lets the next battle choose a
			/// fresh sticky field. _activatedBossTrigger stays true afterwards, so later launches
			/// are not gated again.
			/// </summary>
			void OnArenaTriggerEnter(Collider coll)
			{
				if(_isTriggered)
					return;
				if (stateMachine.GetCurrentState() is ArenaLaunch && coll == Globals.player.collider)
				{
					_activatedBossTrigger = true;
					stateMachine.cameraHandler.EnableBossCamera();
					stateMachine.cameraHandler.TransitionToInitialCam();
					stateMachine._currentStickyField = null;
					_isTriggered = true;
				}
			}

			void OnPlayerLandedInArena()
			{
				stateMachine.outOfArenaWorms.SetIsActive(true);
			}

			public override void OnExit()
			{
				stateMachine._arenaActivated = true;
			}

			/// <summary>
			/// Re-arms the trigger flag so that a player thrown out can enter the arena again.
			/// </summary>
			public override void OnEnter()
			{
				stateMachine.outOfArenaWorms.SetIsActive(false);
				stateMachine.cameraHandler.DisableBossCamera();
				_isTriggered = false;
			}
		}
	}
}
