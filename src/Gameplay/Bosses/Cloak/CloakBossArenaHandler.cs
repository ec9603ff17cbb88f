/*
 * Runs the Cloak boss arena across phases. It owns the BossWallContainers, each tagged with a
 * connectedBossPhase, and SetArenaPhase swaps which of them are up. For each phase it hides an orb
 * container inside a chosen pillar and drives the water thruster. It also closes or opens the
 * arena door and plays enter or exit sounds as the player crosses triggers. Setup is handed to
 * SceneActivator as a callback from Awake. _isOrbContainerActive allows only one orb placement
 * until DeactivateOrbContainer clears it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;
using Random = System.Random;


namespace Gameplay.Bosses.Cloak
{
	public class CloakBossArenaHandler : MonoBehaviour
	{
		bool _isOrbContainerActive = false;
		private int _currentArenaPhase = -1;
		public BossWallContainer[] phaseObjects;
		public GameObject orbContainer;
		public WaterThruster waterThruster;
		public CloakBossWall CurrentOrbPillar => _currentOrbPillar;

		CloakBossWall _unstablePillar;

		public BossTrigger closeArenaTrigger;

		public BossTrigger openArenaTrigger;
		public CloakBossArenaDoor arenaDoor;
		public AudioSourceController audArenaEnter;
		public AudioSourceController audArenaExit;
		bool _isPlayerInArena;

		CloakBossWall _currentOrbPillar;

		public GuidReference outsideWaterReflection_ref;

		private MirrorReflection outsideWaterReflection;

		public CloakBossWall[] finalRoundOrbWalls;

		void Awake()
		{
			SceneActivator.SleepUntilScenesLoaded(this, Setup);
		}

		public BossTrigger bossArenaTrigger;

		void Setup()
		{
			for (var i = 0; i < phaseObjects.Length; i++)
			{
				phaseObjects[i].Setup();
			}

			_currentArenaPhase = -1;
			foreach (var phaseObject in phaseObjects)
			{
				phaseObject.Init();

				// turn off wall containers that should be off in first stage
				if (phaseObject.connectedBossPhase != _currentArenaPhase)
				{
					phaseObject.DeActivate(true);
				}
			}

			// reset orb start pillars
			SetArenaPhase(-1);

			if (closeArenaTrigger != null && openArenaTrigger != null)
			{
				closeArenaTrigger.onBossTriggerEnter += OnCloseArenaTriggerEnter;
				openArenaTrigger.onBossTriggerEnter += OnOpenArenaTriggerEnter;
			}

			// Plain assignment replaces any handlers already on these trigger delegates, unlike
			// the += used above.
			bossArenaTrigger.onBossTriggerEnter = o =>
			{
				var player = o.GetComponentInParent<Player>();
				if (player)
				{
					SetPlayerInArenaState(true);
				}
			};
			bossArenaTrigger.onBossTriggerExit = o =>
			{
				var player = o.GetComponentInParent<Player>();
				if (player)
				{
					SetPlayerInArenaState(false);
				}
			};
		}

		void OnCloseArenaTriggerEnter(GameObject obj)
		{
			var player = obj.GetComponentInParent<Player>();
			if (player == null)
				return;

			arenaDoor.CloseDoor();
		}

		void OnOpenArenaTriggerEnter(GameObject obj)
		{
			var player = obj.GetComponentInParent<Player>();
			if (player == null)
				return;

			OpenArenaDoor();
		}

		public void OpenArenaDoor()
		{
			if (arenaDoor != null)
				arenaDoor.OpenDoor();
		}
		
		/// <summary>
		/// Phases are offset by one here, so phase -1 returns phaseObjects[0] and phase 1 returns
		/// phaseObjects[2].
		/// </summary>
		public BossWallContainer GetCurrentPhaseObject()
		{
			return phaseObjects[_currentArenaPhase + 1];
		}

		public void SetArenaPhase(int newPhase)
		{
			if (newPhase == _currentArenaPhase)
			{
				return;
			}
			
			// Detaching moves the orb container to the scene root, so it stops following the
			// transform of a pillar that is about to be hidden.
			orbContainer.transform.SetParent(null);
			
			// Containers of the old phase fade out with staggered delays; those of the new phase
			// then fade in.
			foreach (var phaseObject in phaseObjects)
			{
				if (phaseObject.connectedBossPhase == _currentArenaPhase)
				{
					phaseObject.DeActivate(false);
				}
			}

			foreach (var phaseObject in phaseObjects)
			{
				if (phaseObject.connectedBossPhase == newPhase)
				{
					phaseObject.Activate();
				}
			}

			this._currentArenaPhase = newPhase;

			if (newPhase == 2)
			{
				HideFinalOrbWalls(true);
			}
		}

		public void HidePillars()
		{
			// int.MaxValue matches no container unless one is tagged with it. The next
			// SetArenaPhase call therefore never returns early and deactivates nothing extra.
			_currentArenaPhase = int.MaxValue;

			foreach (var phaseObject in phaseObjects)
			{
				phaseObject.DeActivate(false);
			}
			
			orbContainer.transform.SetParent(null);
		}

		public void ShowPillars(int phase)
		{
			// Here phase is a direct array index, not a connectedBossPhase value.
			phaseObjects[phase].Activate();
		}

		/// <summary>
		/// Rebuilds the start orb in the first wall of phaseObjects[0]. It restores the wall, waits
		/// until the wall reports faded in plus 0.25 s, and breaks it. It then shows the thruster
		/// and grows its parent from zero scale; t rises by 4 per second, so growth takes about
		/// 0.25 s.
		/// </summary>
		IEnumerator WaitAndReActivateStartOrb(float delay)
		{
			yield return new WaitForSeconds(delay);

			var targetWall = phaseObjects[0].bossWalls[0];

			targetWall.UnBreak();

			while (!targetWall.IsFadedInNormal())
				yield return 0;

			yield return new WaitForSeconds(0.25f);

			targetWall.Break(false);

			waterThruster.SetWaterThrusterIsHidden(false);

			waterThruster.transform.parent.localScale = Vector3.zero;

			float t = 0;

			while (t < 1)
			{
				t += Time.deltaTime * 4;

				waterThruster.transform.parent.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, t);

				yield return 0;
			}

			waterThruster.transform.parent.localScale = Vector3.one;
		}

		BossWallContainer GetWallsForPhase(int phase)
		{
			return phaseObjects.FirstOrDefault(o => o.connectedBossPhase == phase);
		}

		public void ReActivateStartOrb(float delay)
		{
			// The flag is set before the delay, so any ActivateOrbPhase call made while waiting
			// does nothing.
			_isOrbContainerActive = true;
			waterThruster.InitThruster();
			
			StartCoroutine(WaitAndReActivateStartOrb(delay));
		}

		public void ActivateOrbStart()
		{
			_isOrbContainerActive = true;
			waterThruster.InitThruster();
			waterThruster.SetWaterThrusterIsHidden(false);
			phaseObjects[0].bossWalls[0].AddHiddenOrb(orbContainer);
			phaseObjects[0].bossWalls[0].Break();
		}

		public void ActivateOrbPhase0()
		{
			if(_isOrbContainerActive)
				return;
			
			_isOrbContainerActive = true;
			
			var walls = GetWallsForPhase(_currentArenaPhase);

			var wallArray = walls.bossWalls;
			// Wall positions are shuffled among the walls while the orb always goes into
			// wallArray[0]. The orb's host object is fixed, but its place in the arena is random.
			var wallPositions = wallArray.Select(t => t.transform.position).ToList();

			wallPositions = Shuffle(wallPositions);

			for (var i = 0; i < wallArray.Length; i++)
			{
				wallArray[i].transform.position = wallPositions[i];
			}
			
			var targetWall = wallArray[0];

			targetWall.AddHiddenOrb(orbContainer);

			_currentOrbPillar = targetWall;
			
			orbContainer.SetActive(true);
			waterThruster.InitThruster();
			targetWall.SetUnstable(true);
			
		}

		public void ActivateOrbPhase1()
		{
			if(_isOrbContainerActive)
				return;

			if (_unstablePillar != null)
				_unstablePillar.SetUnstable(false);
			
			_isOrbContainerActive = true;

			var walls = GetWallsForPhase(_currentArenaPhase);

			var wallArray = walls.bossWalls;
			// Makes up to 21 random picks in all, moving on while the pick has a nonzero
			// SmashCount. If every try hits a smashed pillar, the last pick is used anyway.
			var pillar = wallArray[UnityEngine.Random.Range(0, wallArray.Length)];
			for (int i = 0; pillar.SmashCount > 0 && i < 20; i++)
				pillar = wallArray[UnityEngine.Random.Range(0, wallArray.Length)];
			pillar.AddHiddenOrb(orbContainer);
			_unstablePillar = pillar;
			
			orbContainer.SetActive(true);
			waterThruster.InitThruster();

			_unstablePillar.SetUnstable(true);
		}

		public void ActivateOrbPhase2(float delay = 0)
		{
			if(_isOrbContainerActive)
				return;

			// The flag is set only inside the coroutine, after the delay.
			StartCoroutine(WaitAndActivateFinalThruster(delay));
		}

		IEnumerator WaitAndActivateFinalThruster(float delay)
		{
			waterThruster.SetWaterThrusterIsHidden(true);

			yield return new WaitForSeconds(delay);
			
			_isOrbContainerActive = true;
			
			// Picks the final wall farthest from the player; if every distance is 0, the first
			// wall is kept.
			float maxDistance = 0;
			var targetWall = finalRoundOrbWalls[0];
			foreach (var finalArenaObject in finalRoundOrbWalls)
			{
				var distance = Vector3.Distance(Globals.player.transform.position, finalArenaObject.transform.position); 
				if (distance > maxDistance)
				{
					targetWall = finalArenaObject;
					maxDistance = distance;
				}
			}

			orbContainer.SetActive(true);
			targetWall.Activate(false);
			targetWall.AddHiddenOrb(orbContainer);

			while (!targetWall.IsFadedInNormal())
				yield return 0;

			yield return new WaitForSeconds(0.25f);
			
			targetWall.Break(false);

			waterThruster.InitThruster();

			waterThruster.SetWaterThrusterIsHidden(false);

			waterThruster.transform.parent.localScale = Vector3.zero;

			float t = 0;

			// t rises by 2 per second, so the thruster grows over about 0.5 s.
			while (t < 1)
			{
				t += Time.deltaTime*2;

				waterThruster.transform.parent.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, t);

				yield return 0;
			}

			waterThruster.transform.parent.localScale = Vector3.one;

		}

		/// <summary>
		/// Calms any unstable pillar, then clears the flag so the next ActivateOrbPhase call can
		/// place the orb again.
		/// </summary>
		public void DeactivateOrbContainer()
		{
			orbContainer.SetActive(false);
			
			if (_unstablePillar != null)
			{
				_unstablePillar.SetUnstable(false);
				_unstablePillar = null;
			}

			_isOrbContainerActive = false;
		}

		/// <summary>
		/// An in-place Fisher–Yates shuffle that returns the same list. Each step swaps slot i with
		/// a random slot r in [i, n); for example, n = 3, i = 0 and NextDouble 0.7 give r =
		/// (int)2.1 = 2.
		/// </summary>
		public static List<T> Shuffle<T>(List<T> aList)
		{
			var rng = new Random();

			int n = aList.Count;
			for (int i = 0; i < n; i++)
			{
				int r = i + (int)(rng.NextDouble() * (n - i));
				T t = aList[r];
				aList[r] = aList[i];
				aList[i] = t;
			}

			return aList;
		}

		public void HideFinalOrbWalls(bool instant)
		{
			foreach (var finalOrbWall in finalRoundOrbWalls)
			{
				finalOrbWall.DeActivate(instant);
			}
		}

		public void ResetArena()
		{
			// Stops only this handler's pending orb and thruster coroutines; wall coroutines
			// started by the containers keep running.
			StopAllCoroutines();
			
			foreach (var finalOrbWall in finalRoundOrbWalls)
			{
				finalOrbWall.DeActivate(false);
			}
		}
		
		public void SetPlayerInArenaState(bool state)
		{
			// Enter and exit sounds play only when the state actually changes, so repeated trigger
			// events stay silent.
			if (state == _isPlayerInArena)
			{
				return;
			}

			_isPlayerInArena = state;
			Audio.Play(state ? audArenaEnter : audArenaExit, this);
		}
	}
}
