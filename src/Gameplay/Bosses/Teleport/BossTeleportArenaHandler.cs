/*
 * Runs a teleport boss arena as a small state machine. Entry triggers move it from Idle into a
 * tutorial, a restart wait or a restart countdown. From there it goes through Battle,
 * ArenaTransition and BossIntroduction for each phase, then FinalBattle and the end sequence. The
 * nested state classes read and write the handler's private fields (phase counter, tutorial flag,
 * membrane property block) through stateMachine, while the boss, orbs and tiles call back into the
 * public Handle methods. A single bomb orb instance is reused for every charge pickup, and tiles
 * report player contact so sticky floors can slow the player.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gameplay.StateMachine;
using Welbelor.Save;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Gameplay.Bosses.Teleport
{
    public class BossTeleportArenaHandler : MiniStateMachine<BossTeleportArenaHandler>
    {
        /// <summary>
        /// Used only by RestartBoss after its countdown; Death is handled exactly like Phase3, and
        /// any value other than None also plays the membrane Destroy animation.
        /// </summary>
        public enum DebugStartPhases
        {
            None,
            Phase1,
            Phase2,
            Phase3,
            Death
        }

        /// <summary>
        /// The one bomb orb instance in the scene; it is moved, activated and deactivated rather
        /// than instantiated, which is why active-orb counts here are always 0 or 1.
        /// </summary>
        public BossTeleportBombOrb bombOrbPrefab;

        /// <summary>
        /// Each state is a serialized instance registered in Start; the nested classes reach back
        /// into the handler through stateMachine.
        /// </summary>
        [Header("States")] [SerializeField] private Idle idle;
        [SerializeField] private RestartBoss restartBoss;
        [SerializeField] private Battle battle;
        [SerializeField] private Tutorial tutorial;
        [SerializeField] private BossDamaged bossDamaged;
        [SerializeField] private ArenaTransition arenaTransition;
        [SerializeField] private FinalBattle finalBattle;
        [SerializeField] private BossFightEndSequence bossFightEndSequence;
        [SerializeField] private BossIntroduction bossIntroduction;
        [SerializeField] private RestartWaitForPlayer restartWaitForPlayer;

        public BossTeleportOrb bossTeleportOrb;
        public BossTeleport bossTeleport;
        public BossTeleportCameraHandler cameraHandler;

        /// <summary>
        /// Tiles the player currently overlaps; the player can stand on several at once near a
        /// border, and the sticky check in UpdateArenaTiles scans all of them.
        /// </summary>
        private List<BossTeleportArenaTile> _playerActiveArenaFields = new List<BossTeleportArenaTile>();

        /// <summary>
        /// Set when the Tutorial state exits or by the debug skip; decides whether entering the
        /// arena again goes to RestartWaitForPlayer instead of Tutorial.
        /// </summary>
        private bool _didCompleteTutorial;

        public BossTeleportArenaTile[] arenaTiles;
        public OrbContainer orbContainer;

        private BossBridgePoweredByOrbs _bossBridge;
        public GuidReference bossBridge_ref;
        public GameObject middleCollider;

        /// <summary>
        /// Zero-based phase counter: finishing phase 0 or 1 leads to ArenaTransition, finishing
        /// phase 2 ends the fight.
        /// </summary>
        private int _currentPhase;

        private WarpPoint _warpPoint;
        public GuidReference warpPoints_ref;

        public CollisionEvents shutDoorTrigger;
        public Collider enterArenaCameraBlendCollider;

        public Animator arenaMembraneAnimator;
        public ParticleSystem arenaMembraneParticles;
        public Renderer arenaMembraneClosedRenderer;
        public Renderer arenaMembraneOpenRenderer;
        public Renderer[] arenaMembraneParticleRenderers;
        /// <summary>
        /// Shared by the closed, open and particle membrane renderers; only Tutorial writes to it,
        /// so values set during the tutorial stay on the renderers after it ends.
        /// </summary>
        private MaterialPropertyBlock _arenaMembraneMaterialBlock;

        private bool _didIntroduceBlueFloor;
        public bool DidIntroduceBlueFloor => _didIntroduceBlueFloor;

        public bool IsTutorialState => GetCurrentState() is Tutorial;
        /// <summary>
        /// True only while FinalBattle is current and has switched on assist after repeated misses.
        /// </summary>
        public bool IsAssistMode => GetCurrentState() is FinalBattle finalBattle && finalBattle.IsAssistMode;

        public Collider[] arenaOpeningColliders;
        /// <summary>
        /// Vertical offset added when the teleport orb is placed 12 units back from a state's
        /// position.
        /// </summary>
        float orbSpawnHeight = -0.35f;
        /// <summary>
        /// Speed scale for sticky tiles; SetSlowTilesExtraSlow drops it to 0.1 and Update pulls it
        /// back toward 0.5.
        /// </summary>
        private float _slowTilesSpeed;

        [Header("Audio")]
        public AudioSourceController audioEventMembraneHitOne;
        public AudioSourceController audioEventMembraneHitTwo;
        public AudioSourceController audioEventMembraneHitThree;
        
        public AudioSourceController audioEventMembraneVibrationsOne;
        public AudioSourceController audioEventMembraneVibrationsTwo;
        public AudioSourceController audioEventMembraneVibrationsThree;
        public Transform fixedMicrophoneTarget;
        /// <summary>
        /// Keeps ShutDoors from restarting the microphone blend on every trigger entry;
        /// StartWarpOut clears it.
        /// </summary>
        private bool listenerPositionLocked;

        /// <summary>
        /// Counts tutorial bomb hits for audio only, separately from Tutorial's own hit counter;
        /// nothing in this class resets it.
        /// </summary>
        private int tutorialBombHit;
        
        [Header("Debug")] 
        public bool debugSkipTutorial;

        public DebugStartPhases debugStartPhase;
        public bool debugQuickBombSpawn;

        [RuntimeInfo]
        private string EditorInfo()
        {
            return GetEditorInfo();
        }

        private void Awake()
        {
            // The bomb orb is hidden before anything can query IsActive.
            bombOrbPrefab.DeActivate();
            
            SceneActivator.SleepUntilScenesLoaded(this);
        }

        void Start()
        {
            // Registration happens in Start so the serialized states and referenced components
            // exist; Idle must be registered before the ChangeState below enters it.
            AddState(idle, this);
            AddState(restartBoss, this);
            AddState(battle, this);
            AddState(tutorial, this);
            AddState(bossDamaged, this);
            AddState(arenaTransition, this);
            AddState(finalBattle, this);
            AddState(bossFightEndSequence, this);
            AddState(bossIntroduction, this);
            AddState(restartWaitForPlayer, this);

            // Entering Idle runs its OnEnter, which disables the arena opening colliders and
            // re-arms the entry triggers.
            ChangeState<Idle>();

            cameraHandler.Init();
            middleCollider.SetActive(false);

            // The warp point and bridge are resolved once here and used later by StartWarpOut,
            // FailBossFight and HandlePhaseFinished.
            _warpPoint = warpPoints_ref.gameObject.GetComponentNoAlloc<WarpPoint>();
            _bossBridge = bossBridge_ref.gameObject.GetComponentNoAlloc<BossBridgePoweredByOrbs>();

            // Base sticky-tile speed scale: players on sticky tiles move at half speed.
            _slowTilesSpeed = 0.5f;
            
            arenaMembraneClosedRenderer.enabled = true;
            arenaMembraneOpenRenderer.enabled = false;
            _arenaMembraneMaterialBlock = new MaterialPropertyBlock();

            // Particle renderers take the closed membrane's material so the property block written
            // in Tutorial affects them the same way.
            for (int i = 0; i < arenaMembraneParticleRenderers.Length; i++)
            {
                arenaMembraneParticleRenderers[i].material = arenaMembraneClosedRenderer.material;
            }

            // The first membrane vibration loop starts here; HandleBombOrbImpact swaps it for the
            // next loops as tutorial hits land.
            if (!debugSkipTutorial)
            {
                Audio.Play(audioEventMembraneVibrationsOne, this);   
            }

        }

        /// <summary>
        /// Seals the arena when the player's collider enters the door trigger: the opening
        /// colliders are enabled, the camera blend collider is turned off, and the audio listener
        /// is moved toward fixedMicrophoneTarget unless the player is caught or it is already
        /// locked. Other colliders are ignored.
        /// </summary>
        void ShutDoors(Collider coll)
        {
            if (Globals.player.collider != coll)
            {
                return;
            }

            foreach (var c in arenaOpeningColliders)
            {
                c.enabled = true;
            }
            
            enterArenaCameraBlendCollider.enabled = false;

            if (!bossTeleport.IsPlayerCaught() && !listenerPositionLocked)
            {
                if (Globals.player.audioMicrophone != null)
                {
                    Globals.player.audioMicrophone.SetListenerPositionOverTime(fixedMicrophoneTarget);   
                }

                listenerPositionLocked = true;
            }
        }

        /// <summary>
        /// Places and activates the shared bomb orb on a requested tile, with two corrections. If
        /// the tile is the one nearest the teleport orb's destination, it moves one index left or
        /// right at random. If the chosen tile is destroyed, the tiles are scanned in wrap-around
        /// order for the first intact one that is not the destination tile; if none qualifies, the
        /// destroyed tile is used.
        /// </summary>
        public void CreateNewBombOrb(BossTeleportArenaTile tile, bool shouldMove)
        {
            var currentTile = GetArenaTileAtPosition(bossTeleportOrb.TeleportDestination);
            if (tile == currentTile)
            {
                int direction = Random.Range(0, 2) == 0 ? -1 : 1;
                tile = GetArenaTileFromIndex(currentTile.fieldIndex + direction);
            }

            if (tile.IsDestroyed())
            {
                int tileIndex = tile.fieldIndex;
                // The loop treats fieldIndex as an array position, runs arenaTiles.Length times
                // and wraps: with 8 tiles and fieldIndex 6 it checks positions 6, 7, 0, 1 and on
                // up to 5.
                for (int i = tileIndex; i < arenaTiles.Length + tileIndex; i++)
                {
                    int index = i;
                    if (index >= arenaTiles.Length)
                    {
                        index -= arenaTiles.Length;
                    }

                    if (!arenaTiles[index].IsDestroyed() && arenaTiles[index] != currentTile)
                    {
                        tile = arenaTiles[index];
                        break;
                    }
                }
            }

            bombOrbPrefab.SetPosition(tile, shouldMove);
            bombOrbPrefab.Activate();
            
            // Cleared each time the orb is placed, so an earlier avoid-player setting does not
            // carry over.
            bombOrbPrefab.SetAvoidPlayer(false);
        }

        /// <summary>
        /// Always 0 or 1 because only the single shared instance is tracked.
        /// </summary>
        int GetActivatedBombOrbs()
        {
            return bombOrbPrefab.IsActive ? 1 : 0;
        }

        /// <summary>
        /// Called by tiles on contact; the list holds no duplicates, and UpdateArenaTiles reapplies
        /// the player's speed right away.
        /// </summary>
        public void AddPlayerToArenaTile(BossTeleportArenaTile tile)
        {
            if (!_playerActiveArenaFields.Contains(tile))
            {
                _playerActiveArenaFields.Add(tile);
            }

            UpdateArenaTiles();
        }

        public void RemovePlayerFromArenaTile(BossTeleportArenaTile tile)
        {
            if (_playerActiveArenaFields.Contains(tile))
            {
                _playerActiveArenaFields.Remove(tile);
            }

            UpdateArenaTiles();
        }

        public bool IsPlayerOnTile(BossTeleportArenaTile tile)
        {
            return _playerActiveArenaFields.Any(field => field == tile);
        }

        /// <summary>
        /// Speed is applied only when this runs (tile enter or exit and after a teleport), not
        /// every frame, so a change to _slowTilesSpeed takes effect at the next such call. The
        /// first sticky tile found applies the slow speed and returns; with no sticky tile, speed 1
        /// is restored. Both paths pass 0.3 as the second argument of SetCustomSpeedScale.
        /// </summary>
        public void UpdateArenaTiles()
        {
            foreach (var arenaField in _playerActiveArenaFields)
            {
                if (arenaField.IsSticky)
                {
                    Globals.player.playerAnimation.SetDeepWater(true, _slowTilesSpeed);
                    Globals.player.SetCustomSpeedScale(_slowTilesSpeed, 0.3f);
                    return;
                }
            }

            Globals.player.playerAnimation.SetDeepWater(false, 1);
            Globals.player.SetCustomSpeedScale(1, 0.3f);
        }

        /// <summary>
        /// The base Update drives the current state; the sticky speed then recovers toward 0.5 at
        /// 0.05 per second, so after SetSlowTilesExtraSlow it takes 8 seconds to climb from 0.1
        /// back to 0.5.
        /// </summary>
        public override void Update()
        {
            base.Update();

            _slowTilesSpeed = Mathf.MoveTowards(_slowTilesSpeed, 0.5f, Time.deltaTime * 0.05f);
        }

        /// <summary>
        /// Nearest tile by straight-line distance; returns null only when arenaTiles is empty, and
        /// ties keep the earlier tile because the comparison is strict.
        /// </summary>
        public BossTeleportArenaTile GetArenaTileAtPosition(Vector3 position)
        {
            BossTeleportArenaTile nearestTile = null;
            float minDist = float.MaxValue;
            foreach (var t in arenaTiles)
            {
                float dist = Vector3.Distance(t.Position, position);
                if (dist < minDist)
                {
                    minDist = dist;
                    nearestTile = t;
                }
            }

            return nearestTile;
        }

        /// <summary>
        /// Wraps the index into range before matching by fieldIndex, so with 8 tiles -1 becomes 7
        /// and 9 becomes 1; returns null if no tile carries that fieldIndex.
        /// </summary>
        public BossTeleportArenaTile GetArenaTileFromIndex(int index)
        {
            index = (int) Mathf.Repeat(index, arenaTiles.Length);
            return arenaTiles.FirstOrDefault(arenaTile => arenaTile.fieldIndex == index);
        }

        /// <summary>
        /// Picks the tile lying on the far side of the arena center from position: the direction
        /// from position to the center is compared with each tile's direction out from the center,
        /// and the largest dot product wins.
        /// </summary>
        public BossTeleportArenaTile GetTileAtOppositeDirection(Vector3 position)
        {
            BossTeleportArenaTile tile = null;
            float dot = -1;
            Vector3 directionToOrb = (transform.position - position).normalized;

            foreach (var arenaTile in arenaTiles)
            {
                var directionToTile = (arenaTile.Position - transform.position).normalized;
                var newDot = Vector3.Dot(directionToOrb, directionToTile);
                if (newDot > dot)
                {
                    dot = newDot;
                    tile = arenaTile;
                }
            }

            if (tile != null)
            {
                tile.Position.DrawCross(Color.red, 3);
            }

            return tile;
        }

        /// <summary>
        /// Pure distance checks against the shared orb, within 6 units here and 5 in
        /// TileHasBombOrb, made whether or not the orb is active.
        /// </summary>
        public BossTeleportBombOrb GetBombOrbAtPosition(Vector3 position)
        {
            if (Vector3.Distance(bombOrbPrefab.transform.position, position) < 6f)
            {
                return bombOrbPrefab;
            }

            return null;
        }

        public BossTeleportBombOrb TileHasBombOrb(BossTeleportArenaTile tile)
        {
            if (Vector3.Distance(bombOrbPrefab.transform.position, tile.Position) < 5)
            {
                return bombOrbPrefab;
            }

            return null;
        }

        /// <summary>
        /// Returns the array position, not the fieldIndex, of the nearest tile, and 0 when
        /// arenaTiles is empty. Battle adds an offset to it and passes the sum to
        /// GetArenaTileFromIndex, which matches by fieldIndex.
        /// </summary>
        public int GetDashPositionIndex(Vector3 position)
        {
            float minDist = float.MaxValue;
            int dashIndex = 0;
            
            for (int i = 0; i < arenaTiles.Length; i++)
            {
                var dist = Vector3.Distance(position, arenaTiles[i].Position);
                if (dist < minDist)
                {
                    minDist = dist;
                    dashIndex = i;
                }
            }

            return dashIndex;
        }

        /// <summary>
        /// Opens the ring: the middle collider becomes active and the closed membrane renderer is
        /// swapped for the open one.
        /// </summary>
        public void DestroyRingMiddle()
        {
            middleCollider.SetActive(true);
            
            arenaMembraneClosedRenderer.enabled = false;
            arenaMembraneOpenRenderer.enabled = true;
        }


        /// <summary>
        /// Throws the player out through the stored warp point, turns the look target upward along
        /// the player animation, and releases the audio listener at once so ShutDoors can lock it
        /// again on the next entry.
        /// </summary>
        public void StartWarpOut()
        {
            Globals.warpManager.StartWarpOut(_warpPoint, warpWithIntro: false, isBossThrowOut: true);
            Globals.player.SetDesiredLookAt(Globals.player.transform.position + Globals.player.playerAnimation.transform.up);
            if (Globals.player.audioMicrophone != null)
            {
                Globals.player.audioMicrophone.ResetListenerPosition(0);
            }

            listenerPositionLocked = false;
        }

        /// <summary>
        /// Everything is reset before ChangeState&lt;Idle&gt;, so Idle's OnEnter runs on restored
        /// tiles and re-arms the entry triggers for the next attempt.
        /// </summary>
        public void FailBossFight()
        {
            _bossBridge.Activate();
            cameraHandler.CompletelyDisableCameraLogic();
            bossTeleport.RestartBoss();
            bossTeleport.WaitInCenter();
            DisableAllChargePickups();

            ResetAllTiles();
            
            ChangeState<Idle>();
        }

        /// <summary>
        /// Restores every tile and turns off its sticky state; UnDestroyAllTiles does the same
        /// without touching sticky.
        /// </summary>
        public void ResetAllTiles()
        {
            float arenaMemberRadiusDegree = 100;
            foreach (var tile in arenaTiles)
            {
                if (tile.IsDestroyed())
                {
                    arenaMemberRadiusDegree += 25;
                }
                tile.SetDestroyed(false);
                tile.SetStickyDisabled();
            }
        }

        public void StopAllTileWarnings()
        {
            foreach (var tile in arenaTiles)
            {
                tile.SetTelegrafDangerState(false);
            }
        }

        public void RemoveTeleportOrbFromPlayer()
        {
            bossTeleportOrb.Remove();
        }

        private IEnumerator WaitAndCreateOrb(Vector3 position, float delay)
        {
            yield return new WaitForSeconds(delay);
            DoCreateTeleportOrb(position);
        }

        /// <summary>
        /// A positive delay defers creation through a coroutine on this component; zero or a
        /// negative delay creates the orb immediately.
        /// </summary>
        public void CreateTeleportOrb(Vector3 position, float delay = 0)
        {
            if (delay > 0)
            {
                StartCoroutine(WaitAndCreateOrb(position, delay));
                return;
            }

            DoCreateTeleportOrb(position);
        }

        /// <summary>
        /// Moves the orb container to position, attaches the teleport orb at its attach point and
        /// makes it follow that point. The teleport target is then set to the point mirrored
        /// through the arena center using the flattened offset from the center to position, and the
        /// orb goes idle.
        /// </summary>
        private void DoCreateTeleportOrb(Vector3 position)
        {
            orbContainer.transform.position = position;
            bossTeleportOrb.transform.position = orbContainer.orbAttachPos.position;
            bossTeleportOrb.orb.SetTransformToFollow(orbContainer.orbAttachPos);
            orbContainer.AttachOrb(bossTeleportOrb.orb);

            //Calculate teleport target and set orb to idle
            var arenaCenter = bossTeleportOrb.arenaCenter.position;
            var teleportTarget = arenaCenter - (position - arenaCenter).Flattened();
            bossTeleportOrb.teleportTarget.transform.position = teleportTarget;
            bossTeleportOrb.SetIdle();
        }

        /// <summary>
        /// During the tutorial, an orb exploding within 16 units of the boss wakes it; farther away
        /// it only resets the tutorial's teleport counter, so the charge field has to be earned
        /// again. Outside the tutorial nothing happens.
        /// </summary>
        public void HandleOrbExploded()
        {
            if (Vector3.Distance(Globals.player.transform.position, bossTeleport.transform.position) < 16f)
            {
                if (GetCurrentState() is Tutorial)
                {
                    bossTeleport.WakeUpBoss();
                }
            }
            else
            {
                if (GetCurrentState() is Tutorial tutorial)
                {
                    tutorial.ResetTeleportCounter();
                }
            }
        }

        public void DisableAllChargePickups()
        {
            bombOrbPrefab.DeActivate();
        }

        public void HandleBossDamaged()
        {
            ChangeState<BossDamaged>();
        }

        public void HandleBossRestart()
        {
            ChangeState<Battle>();
        }

        public void HandleBossWoken()
        {
            ChangeState<Battle>();
        }

        /// <summary>
        /// During the tutorial each hit advances the membrane audio. The first hit plays hit one
        /// and swaps vibration loop one for two, the second plays hit two and swaps two for three,
        /// the third stops loop three, and later hits play nothing. Outside the tutorial the boss
        /// takes the hit and the listener is pinned again. In every state FinalBattle's bomb delay
        /// and assist mode are reset.
        /// </summary>
        public void HandleBombOrbImpact(Vector3 impactDirection)
        {
            if (GetCurrentState() is Tutorial tutorial)
            {
                tutorial.BombOrbImpact();
                switch (tutorialBombHit)
                {
                    case 0:
                        Audio.Play(audioEventMembraneHitOne, this);   
                        Audio.Stop(audioEventMembraneVibrationsOne, this); 
                        Audio.Play(audioEventMembraneVibrationsTwo, this); 
                        break;
                    case 1:
                        Audio.Play(audioEventMembraneHitTwo, this); 
                        Audio.Stop(audioEventMembraneVibrationsTwo, this);  
                        Audio.Play(audioEventMembraneVibrationsThree, this);   
                        break;
                    case 2:
                        Audio.Stop(audioEventMembraneVibrationsThree, this);   
                        break;
                }

                tutorialBombHit++;
                
            }
            else
            {
                bossTeleport.ReceiveBombOrb(impactDirection);
                if (Globals.player.audioMicrophone != null)
                {
                    Globals.player.audioMicrophone.SetListenerPositionOverTime(fixedMicrophoneTarget);   
                }
            }

            finalBattle.BossGotDamaged();
        }


        /// <summary>
        /// Only misses during FinalBattle count toward assist mode.
        /// </summary>
        public void HandleBombOrbMiss()
        {
            if (GetCurrentState() is FinalBattle)
            {
                finalBattle.RegisterMissHit();
            }
        }


        public void HandleChargePickupInitiated()
        {
            if (GetCurrentState() is Tutorial tutorial)
            {
                tutorial.BombOrbStarted();
            }
            else
            {
                cameraHandler.TransitionToBombLaunched();
            }
        }

        public void HandlePlayerDidTeleport()
        {
            UpdateArenaTiles();
            bossTeleport.HandlePlayerDidTeleport();
        }

        /// <summary>
        /// Phases run 0, 1, 2. Finishing 0 or 1 increments the counter and enters ArenaTransition,
        /// which starts the new phase. Finishing 2 enters the end sequence, marks the bridge,
        /// triggers the teleport-ability save point, blends the listener back over 2 seconds and
        /// stops the mirror movement audio.
        /// </summary>
        public void HandlePhaseFinished()
        {
            if (_currentPhase == 2)
            {
                ChangeState<BossFightEndSequence>();
                _bossBridge.CloakOrTeleportBossDefeated();
                SaveSystem.Instance.TriggerSavePoint(LoadGameStateSystem.GameStates.teleportAbilityUnlocked);

                if (Globals.player.audioMicrophone != null)
                {
                    Globals.player.audioMicrophone.ResetListenerPosition(2f);
                }
                
                Audio.Stop(bossTeleportOrb.audioEventMirrorMovement, bossTeleportOrb);

                return;
            }

            _currentPhase++;

            ChangeState<ArenaTransition>();
        }

        /// <summary>
        /// In the final phase, the boss entering its spin schedules the next bomb orb, but only
        /// when none is active.
        /// </summary>
        public void HandleBossStartSpinState()
        {
            if (bossTeleport.IsFinalPhase)
            {
                if (GetActivatedBombOrbs() == 0)
                {
                    finalBattle.SpawnNextBombOrb();
                }
            }
        }

        public void OnBossDidSuperDash()
        {
            if (bossTeleport.IsFinalPhase)
            {
                if (GetActivatedBombOrbs() == 0)
                {
                    finalBattle.OnBossDidSuperDash();
                }
            }
        }

        /// <summary>
        /// Battle always receives the flag, so it still holds when Battle is entered later;
        /// FinalBattle receives it only while current, and its OnEnter clears it.
        /// </summary>
        public void SetBombOrbSpawnPaused(bool pause)
        {
            battle.SetSpawnChargePickups(pause);
            if (GetCurrentState() == finalBattle)
            {
                finalBattle.SetSpawnPickupsPaused(pause);
            }
        }

        public void HandlePickupDestroyed(BossTeleportBombOrb chargeObject)
        {
            chargeObject.DestroyThis();
            if (GetCurrentState() is FinalBattle battle)
            {
                battle.PickupDestroyed();
            }
        }
        
        /// <summary>
        /// Does not change state; only restores phase 0 and lowers the boss shield.
        /// </summary>
        public void ResetBossFight()
        {
            _currentPhase = 0;
            bossTeleport.SetShieldActive(false);
        }


        public Vector3 GetArenaCenterDirection(Vector3 fromPosition)
        {
            return (transform.position - fromPosition).normalized;
        }

        public void UnDestroyAllTiles()
        {
            float arenaMemberRadiusDegree = 100;
            foreach (var tile in arenaTiles)
            {
                if (tile.IsDestroyed())
                {
                    arenaMemberRadiusDegree += 25;
                }
                tile.SetDestroyed(false);
            }
        }

        /// <summary>
        /// Counts with IsDestroyState, a different predicate from the IsDestroyed used elsewhere
        /// here.
        /// </summary>
        public int GetDestroyedTilesCount()
        {
            return arenaTiles.Count(tile => tile.IsDestroyState());
        }

        public BossTeleportBombOrb GetCurrentBombOrb()
        {
            return bombOrbPrefab.IsActive ? bombOrbPrefab : null;
        }

        public void SetSlowTilesExtraSlow()
        {
            _slowTilesSpeed = 0.1f;
        }
        
        public void SetBlueFloorIntroduced()
        {
            _didIntroduceBlueFloor = true;
        }

        public void SetBattleArena()
        {
            ChangeState<Battle>();
        }

        public void SetFinalArena()
        {
            ChangeState<FinalBattle>();
        }


        public void SetBattleCamera()
        {
            cameraHandler.TransitionToBattleCam(3f);
        }
        
        /// <summary>
        /// Waiting state whose two triggers are subscribed once in OnInit and both react only to
        /// the player's collider. Entering it disarms the arena openings, clears sticky tiles and
        /// re-enables the pre-arena and camera-blend colliders.
        /// </summary>
        [Serializable]
        protected class Idle : MiniStateBase<BossTeleportArenaHandler>
        {
            public CollisionEvents arenaTrigger;
            public CollisionEvents preArenaTrigger;
            private Collider preArenaTriggerCollider;
            
            public override void OnInit()
            {
                arenaTrigger.OnTriggerEnterEvent += ArenaTriggerOnTriggerEnterEvent;
                preArenaTrigger.OnTriggerEnterEvent += ResetBeforeArenaIsVisible;
                preArenaTriggerCollider = preArenaTrigger.GetComponent<Collider>();
            }

            public override void OnEnter()
            {
                foreach (var c in stateMachine.arenaOpeningColliders)
                {
                    c.enabled = false;
                }

                foreach (var tile in stateMachine.arenaTiles)
                {
                    tile.SetStickyDisabled();
                }

                preArenaTriggerCollider.enabled = true;
                stateMachine.enterArenaCameraBlendCollider.enabled = true;
            }

            /// <summary>
            /// Runs once per Idle entry because it disables its own trigger collider. Unless the
            /// boss is dormant it places the teleport orb 12 units toward -z from this state's
            /// position at orbSpawnHeight, and it hides the bomb orb's plant animator.
            /// </summary>
            void ResetBeforeArenaIsVisible(Collider coll)
            {
                if(coll == Globals.player.collider)
                {
                    if(!stateMachine.bossTeleport.IsDormant())
                    {
                        stateMachine.CreateTeleportOrb(transform.position - Vector3.forward * 12 + Vector3.up * stateMachine.orbSpawnHeight, 0);
                    }
                    stateMachine.bombOrbPrefab.plantAnimator.gameObject.SetActive(false);
                    preArenaTriggerCollider.enabled = false;
                }

            }

            /// <summary>
            /// Ignored unless Idle is current. The debug skip marks the tutorial done, goes to
            /// RestartBoss and opens the ring; otherwise a completed tutorial leads to
            /// RestartWaitForPlayer and a first visit to Tutorial.
            /// </summary>
            void ArenaTriggerOnTriggerEnterEvent(Collider coll)
            {
                if(stateMachine.GetCurrentState() is Idle && coll == Globals.player.collider)
                {
                    if(stateMachine.debugSkipTutorial)
                    {
                        stateMachine._didCompleteTutorial = true;
                        stateMachine.ChangeState<RestartBoss>();
                        stateMachine.DestroyRingMiddle();
                    }
                    else if (stateMachine._didCompleteTutorial)
                    {
                        stateMachine.ChangeState<RestartWaitForPlayer>();
                    }
                    else
                    {
                        stateMachine.ChangeState<Tutorial>();
                    }
                }
            }
        }

        [Serializable]
        protected class BossWoken : MiniStateBase<BossTeleportArenaHandler>
        {
        }
        
        /// <summary>
        /// The state adds no behaviour; leaving it depends on calls such as HandleBossRestart.
        /// </summary>
        [Serializable]
        protected class BossDamaged : MiniStateBase<BossTeleportArenaHandler>
        {
        }
        
        [Serializable]
        protected class BossFightEndSequence : MiniStateBase<BossTeleportArenaHandler>
        {
            public BossTeleportAbilityMachine abilityMachine;
            public float sequenceDuration;
            public float cameraReturnTime;

            private bool _didEndBossFight;
            private bool _didReturnCamera;
            
            public override void OnEnter()
            {
                _didEndBossFight = false;
                _didReturnCamera = false;
                stateMachine.bossTeleportOrb.Remove();
            }

            /// <summary>
            /// Each timed check repeats every frame once its time has passed, until both flags are
            /// set. EndBossFight guards itself so its effects happen once, while DisableBossCamera
            /// may be called on several frames. The two times are independent, so the camera can
            /// return before or after the fight ends.
            /// </summary>
            public override void OnUpdate(float stateTime)
            {
                if (_didEndBossFight && _didReturnCamera)
                {
                    return;
                }

                if (stateTime > sequenceDuration)
                {
                    EndBossFight();
                    _didEndBossFight = true;
                }

                if (stateTime > cameraReturnTime)
                {
                    stateMachine.cameraHandler.DisableBossCamera();
                    _didReturnCamera = true;
                }
            }

            /// <summary>
            /// Triggers the ability explosion at the middle collider, hides the orb's target
            /// visual, and marks the boss and every tile defeated.
            /// </summary>
            private void EndBossFight()
            {
                if (_didEndBossFight)
                {
                    return;
                }
                
                abilityMachine.ExplosionHappened(stateMachine.middleCollider);
                stateMachine.bossTeleportOrb.SetTargetVisual(false);
                stateMachine.bossTeleport.SetBossDefeated();

                foreach (var tile in stateMachine.arenaTiles)
                {
                    tile.SetBossDefeated();
                }
            }
        }

        /// <summary>
        /// Pause between phases. HandlePhaseFinished has already incremented _currentPhase, so
        /// after duration seconds the boss starts that new phase and the machine moves to
        /// BossIntroduction; leaving resets all tiles.
        /// </summary>
        [Serializable]
        protected class ArenaTransition : MiniStateBase<BossTeleportArenaHandler>
        {
            public float duration = 3;

            public override void OnExit()
            {
                stateMachine.ResetAllTiles();
            }

            public override void OnUpdate(float stateTime)
            {
                if (stateTime > duration)
                {
                    stateMachine.bossTeleport.StartNewPhase(stateMachine._currentPhase);
                    stateMachine.ChangeState<BossIntroduction>();
                }
            }
        }

        /// <summary>
        /// Only switches the camera to the intro view; the state defines no exit of its own, so a
        /// call such as SetBattleArena or SetFinalArena moves on.
        /// </summary>
        [Serializable]
        protected class BossIntroduction : MiniStateBase<BossTeleportArenaHandler>
        {
            public float duration = 3;

            public override void OnEnter()
            {
                stateMachine.cameraHandler.TransitionToBossIntro();
            }
        }

        /// <summary>
        /// First-visit tutorial: the player carries the orb, teleports twice away from the center
        /// to get a bomb target, and breaks the membrane with three bomb hits, after which the boss
        /// wakes.
        /// </summary>
        [Serializable]
        protected class Tutorial : MiniStateBase<BossTeleportArenaHandler>
        {
            public OrbContainer orbContainer;

            private int _currentTeleports;
            private bool _chargeFieldCreated;
            private bool _bossWoken;
            private bool _orbPickedUp;

            private bool _createChargeTargets;
            private float _createNextTargetTime;
            private int _targetIndex;

            private int _bombHits;

            public override void OnInit()
            {
                orbContainer.orbPickUpEvent += OrbPickUpEvent;

                stateMachine.shutDoorTrigger.OnTriggerEnterEvent += stateMachine.ShutDoors;
            }

            void OrbPickUpEvent()
            {
                _orbPickedUp = true;
            }

            /// <summary>
            /// Called by HandleOrbExploded when the orb explodes far from the boss; it also allows
            /// a new charge field to be created.
            /// </summary>
            public void ResetTeleportCounter()
            {
                _currentTeleports = 0;
                _chargeFieldCreated = false;
            }

            /// <summary>
            /// Hooked to the teleport orb once the tutorial camera switches to battle view.
            /// Teleports are ignored after the field is created or when the player lands within 5
            /// units of the arena center. The second counted teleport schedules the first bomb
            /// target one second later at tile array position 0.
            /// </summary>
            void OnTeleport()
            {
                if (_chargeFieldCreated)
                {
                    return;
                }

                if (Vector3.Distance(Globals.player.transform.position, stateMachine.transform.position) < 5)
                {
                    //Player teleported too close to the center, do not spawn field
                    return;
                }

                _currentTeleports++;

                if (_currentTeleports >= 2)
                {
                    if (!_createChargeTargets)
                    {
                        _createNextTargetTime = Time.time + 1;
                        _createChargeTargets = true;
                        _targetIndex = 0;
                        _chargeFieldCreated = true;
                    }
                }
            }

            /// <summary>
            /// Puts the boss to sleep, enables the boss camera and delays the first target timer by
            /// 5 seconds; the target position and hit count restart at 0.
            /// </summary>
            public override void OnEnter()
            {
                stateMachine.bossTeleport.SetDormant();
                stateMachine.cameraHandler.EnableBossCamera();
                stateMachine.cameraHandler.TempTransitionToInitialCam();
                _createNextTargetTime = Time.time + 5f;
                _chargeFieldCreated = false;
                _targetIndex = 0;
                _bombHits = 0;
            }

            /// <summary>
            /// The hit count drives the membrane shader each frame. The bump map offset is (1 +
            /// hits) × stateTime × 0.05, and bump scale is 0.15 + 0.05 × hits², giving 0.15, 0.2
            /// and 0.35 for 0, 1 and 2 hits. The iridescence scroll is 1 + 10 × hits. The amplitude
            /// colour is written only at 1 and 2 hits and otherwise keeps its last value.
            /// </summary>
            public override void OnUpdate(float stateTime)
            {
                stateMachine._arenaMembraneMaterialBlock.SetVector("_BumpMap_ST",
                    new Vector4(0.5f, 10, 0, (1 + _bombHits) * stateTime * 0.05f));
                stateMachine._arenaMembraneMaterialBlock.SetFloat("_BumpScale",
                    0.15f + 0.05f * _bombHits * _bombHits);
                stateMachine._arenaMembraneMaterialBlock.SetVector("_IridecenceSpectrum_Scroll",
                    new Vector4(1 + _bombHits * 10, 0, 0, 0));
                if (_bombHits == 1)
                {
                    stateMachine._arenaMembraneMaterialBlock.SetColor("_IridecenceSpectrum_Amplitude",
                        new Vector4(0, 0.5f, 0.5f, 1f));
                }
                else if (_bombHits == 2)
                {
                    stateMachine._arenaMembraneMaterialBlock.SetColor("_IridecenceSpectrum_Amplitude",
                    new Vector4(0, 0.5f, 0.75f, 1.25f));
                }

                stateMachine.arenaMembraneClosedRenderer.SetPropertyBlock(stateMachine._arenaMembraneMaterialBlock);
                stateMachine.arenaMembraneOpenRenderer.SetPropertyBlock(stateMachine._arenaMembraneMaterialBlock);
                for (int i = 0; i < stateMachine.arenaMembraneParticleRenderers.Length; i++)
                {
                    stateMachine.arenaMembraneParticleRenderers[i].SetPropertyBlock(stateMachine._arenaMembraneMaterialBlock);
                }

                // Everything below waits until the orb has been picked up.
                if (!_orbPickedUp)
                {
                    return;
                }

                // Target creation is one-shot per schedule: OnTeleport or BombOrbImpact sets the
                // flag and time, and this clears the flag after placing the bomb orb on
                // arenaTiles[_targetIndex].
                if (_createChargeTargets && Time.time > _createNextTargetTime)
                {
                    stateMachine.CreateNewBombOrb(stateMachine.arenaTiles[_targetIndex], false);
                    _createChargeTargets = false;
                }

                // Once the Destroy animation has played through, the open membrane renderer is
                // hidden.
                if (stateMachine.arenaMembraneAnimator.GetCurrentAnimatorStateInfo(0).IsName("Destroy"))
                {
                    if (stateMachine.arenaMembraneAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1f)
                    {
                        stateMachine.arenaMembraneOpenRenderer.enabled = false;
                    }
                }

                if (_bossWoken)
                {
                    return;
                }

                // The first time the player moves more than 1 unit from this state's position
                // after pickup, the camera switches to battle view and teleports start counting;
                // _bossWoken keeps this from repeating.
                if (Vector3.Distance(Globals.player.transform.position, transform.position) > 1f)
                {
                    stateMachine.cameraHandler.TransitionToBattleCam();
                    stateMachine.bossTeleportOrb.OnTeleport += OnTeleport;
                    _bossWoken = true;
                }
            }
            
            /// <summary>
            /// Marks the tutorial done so the next arena entry from Idle skips it.
            /// </summary>
            public override void OnExit()
            {
                stateMachine._didCompleteTutorial = true;
            }

            /// <summary>
            /// Hits 1 and 2 play the impact animation and schedule the next target two array
            /// positions further on (2, then 4) after 2 seconds. The third hit wakes the boss,
            /// switches the camera to the intro view and breaks the membrane.
            /// </summary>
            public void BombOrbImpact()
            {
                _bombHits++;

                if (_bombHits == 3)
                {
                    stateMachine.cameraHandler.TransitionToBossIntro(6f);
                    stateMachine.bossTeleport.WakeUpBoss();
                    
                    _bossWoken = true;

                    stateMachine.arenaMembraneParticles.Play();
                    stateMachine.arenaMembraneAnimator.Play("Destroy");
                }
                else
                {
                    _createChargeTargets = true;
                    _targetIndex += 2;
                    _createNextTargetTime = Time.time + 2;
                    stateMachine.arenaMembraneAnimator.Play("BombImpact");
                }
            }

            /// <summary>
            /// Zooms out as hits accumulate: 4.5 + (hits + 1) × 0.85 gives 5.35, 6.2 and 7.05 for
            /// the first three bombs.
            /// </summary>
            public void BombOrbStarted()
            {
                stateMachine.cameraHandler.tutorialCameraSettings.SetZoom(4.5f + ((_bombHits + 1) * 0.85f));
            }
        }

        /// <summary>
        /// Countdown before the fight restarts; the timer only advances while the player is within
        /// 20 units of this state's position, so walking away pauses it.
        /// </summary>
        [Serializable]
        protected class RestartBoss : MiniStateBase<BossTeleportArenaHandler>
        {
            public float duration;

            private float _timer;

            public override void OnEnter()
            {
                _timer = 0;
            }

            public override void OnUpdate(float stateTime)
            {
                if (Vector3.Distance(Globals.player.transform.position, transform.position) < 20)
                {
                    _timer += Time.deltaTime;
                }

                // After the countdown, the debug start phase picks where the fight resumes. None
                // wakes the boss into Battle with the intro camera, and Phase1 restarts phase 0 in
                // Battle. Phase2 starts phase 1 in Battle, and Phase3 or Death start phase 2 in
                // FinalBattle.
                if (_timer > duration)
                {
                    switch (stateMachine.debugStartPhase)
                    {
                        case DebugStartPhases.None:
                            stateMachine.ChangeState<Battle>();
                            stateMachine.cameraHandler.TransitionToBossIntro(6f);
                            stateMachine.bossTeleport.WakeUpBoss();
                            break;
                        case DebugStartPhases.Phase1:
                            stateMachine._currentPhase = 0;
                            stateMachine.ChangeState<Battle>();
                            stateMachine.bossTeleport.RestartBoss();
                            break;
                        case DebugStartPhases.Phase2:
                            stateMachine._currentPhase = 1;
                            stateMachine.bossTeleport.StartNewPhase(stateMachine._currentPhase);
                            stateMachine.ChangeState<Battle>();
                            break;
                        case DebugStartPhases.Phase3:
                        case DebugStartPhases.Death:
                            stateMachine._currentPhase = 2;
                            stateMachine.bossTeleport.StartNewPhase(stateMachine._currentPhase);
                            stateMachine.ChangeState<FinalBattle>();
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    // Any debug start phase other than None goes straight past the membrane, so
                    // its Destroy animation is played here.
                    if (stateMachine.debugStartPhase != DebugStartPhases.None)
                    {
                        stateMachine.arenaMembraneAnimator.Play("Destroy");
                    }
                    // With the tutorial skipped, the boss object is activated, the orb's stringy
                    // holder hidden and the teleport orb placed where Idle would have placed it.
                    if (stateMachine.debugSkipTutorial)
                    {
                        stateMachine.bossTeleport.gameObject.SetActive(true);
                        stateMachine.bossTeleportOrb.stringyHolder.SetActive(false);
                        if (!stateMachine.bossTeleport.IsDormant())
                        {
                            stateMachine.CreateTeleportOrb(transform.position - Vector3.forward * 12 +
                                                           Vector3.up * stateMachine.orbSpawnHeight, 0);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Waits until the player has carried an orb for orbPickUpWaitDuration seconds before
        /// entering RestartBoss. Carried time adds up across pickups, is not cleared when the orb
        /// is dropped, and resets only on entry.
        /// </summary>
        [Serializable]
        protected class RestartWaitForPlayer : MiniStateBase<BossTeleportArenaHandler>
        {
            public float orbPickUpWaitDuration;

            private float _timer;

            public override void OnEnter()
            {
                _timer = 0;
                stateMachine.cameraHandler.EnableBossCamera();
                stateMachine.cameraHandler.TransitionToBattleCam(3);
            }

            public override void OnUpdate(float stateTime)
            {
                if (Globals.player.GetCarriedOrb())
                {
                    _timer += Time.deltaTime;
                    if (_timer > orbPickUpWaitDuration)
                    {
                        stateMachine.ChangeState<RestartBoss>();
                    }
                }
            }
        }

        /// <summary>
        /// Regular phase: spawns the shared bomb orb two tiles to either side of the player on a
        /// shortening schedule.
        /// </summary>
        [Serializable]
        protected class Battle : MiniStateBase<BossTeleportArenaHandler>
        {
            private float _timer;
            private float _nextBombOrbSpawn;

            private bool _spawnPickupsPaused;

            private int _spawnCounter;

            public override void OnInit()
            {
                stateMachine.shutDoorTrigger.OnTriggerEnterEvent += stateMachine.ShutDoors;
            }

            public override void OnEnter()
            {
                _spawnCounter = 0;
                _nextBombOrbSpawn = GetSpawnDelay();
                stateMachine.cameraHandler.TransitionToBattleCam();
            }

            /// <summary>
            /// The spawn timer only advances while no bomb orb is active, so the delay counts from
            /// when the last one is gone. If the chosen tile is destroyed, the timer is left as is
            /// and the spawn is retried next frame with a new random side.
            /// </summary>
            public override void OnUpdate(float stateTime)
            {
                if (_spawnPickupsPaused)
                {
                    return;
                }

                if (GetActiveChargeObjects() == 0)
                {
                    _timer += Time.deltaTime;
                }

                if (_timer > _nextBombOrbSpawn)
                {
                    if (GetTileForBombObject().IsDestroyed())
                    {
                        return;
                    }

                    stateMachine.CreateNewBombOrb(GetTileForBombObject(), false);
                    _timer = 0;
                    _spawnCounter++;
                    _nextBombOrbSpawn = GetSpawnDelay();
                }
            }

            /// <summary>
            /// Starts at 7 seconds, or 20 for the first spawn when the boss has taken 3 damage
            /// hits, then shortens by 2 per spawn with a floor of 4: spawn counts 0, 1 and 2 give
            /// 7, 5 and 4.
            /// </summary>
            float GetSpawnDelay()
            {
                float delay = 7;
                if (stateMachine.bossTeleport.DamageHits == 3 && _spawnCounter == 0)
                {
                    delay = 20;
                }

                delay -= 2 * _spawnCounter;
                return Mathf.Max(delay, 4);
            }

            int GetActiveChargeObjects()
            {
                return stateMachine.bombOrbPrefab.IsActive ? 1 : 0;
            }

            /// <summary>
            /// Player's nearest tile array position plus or minus 2, wrapped by
            /// GetArenaTileFromIndex; with 8 tiles, position 7 and direction +1 gives 9, which
            /// wraps to fieldIndex 1.
            /// </summary>
            BossTeleportArenaTile GetTileForBombObject()
            {
                var playerTile = stateMachine.GetDashPositionIndex(Globals.player.transform.position);
                var randomDirection = Random.Range(-1f, 1f) < 0 ? -1 : 1; 
                return stateMachine.GetArenaTileFromIndex(playerTile + 2 * randomDirection);
            }

            /// <summary>
            /// Resuming restarts the wait from zero, except when the boss has 3 damage hits, where
            /// the accumulated time is kept.
            /// </summary>
            public void SetSpawnChargePickups(bool state)
            {
                _spawnPickupsPaused = state;
                if (_spawnPickupsPaused == false && stateMachine.bossTeleport.DamageHits != 3)
                {
                    _timer = 0;
                }
            }
        }

        /// <summary>
        /// Final phase: bomb orbs are spawned on request near the boss rather than on a timer, and
        /// repeated misses switch on assist mode, which adds a spawn on super dashes.
        /// </summary>
        [Serializable]
        protected class FinalBattle : MiniStateBase<BossTeleportArenaHandler>
        {
            public int[] spawnIndexes;
            
            float _nextSpawnTime;
            
            bool _pausePickups;
            private float _bombDelay;
            private bool _spawnBomb;

            private int _missHits;

            private bool _assistMode;
            private bool _superAssistMode;

            public float pickUpTimeFrame = 4;
            public int missHitsToAssistMode = 4;
            public bool IsAssistMode => _assistMode;
            
            public override void OnInit()
            {
                _bombDelay = 0.25f;
            }

            public override void OnEnter()
            {
                _pausePickups = false;
                stateMachine.cameraHandler.TransitionToBattleCam();
            }

            public void SetSpawnPickupsPaused(bool state)
            {
                _pausePickups = state;
            }
            
            /// <summary>
            /// Spawns once per SpawnNextBombOrb request, after its time has passed, while not
            /// paused and with no orb active; the orb goes on the tile nearest the boss, subject to
            /// CreateNewBombOrb's corrections.
            /// </summary>
            public override void OnUpdate(float stateTime)
            {
                if (!_spawnBomb || _pausePickups || Time.time <= _nextSpawnTime ||
                    stateMachine.GetActivatedBombOrbs() != 0)
                {
                    return;
                }

                _spawnBomb = false;
                stateMachine.CreateNewBombOrb(
                    stateMachine.GetArenaTileAtPosition(stateMachine.bossTeleport.transform.position), false);
            }

            void ResetPickups()
            {
                stateMachine.DisableAllChargePickups();
            }

            /// <summary>
            /// Schedules a spawn _bombDelay seconds from now; the delay is set to 0.25 in OnInit
            /// and BossGotDamaged, and the Min keeps it at most 6.
            /// </summary>
            public void SpawnNextBombOrb()
            {
                _nextSpawnTime = Time.time + _bombDelay;
                _bombDelay = Mathf.Min(_bombDelay, 6);
                _spawnBomb = true;
            }

            /// <summary>
            /// In assist mode, places the bomb orb on the first intact tile in array order that the
            /// player is not standing on.
            /// </summary>
            public void OnBossDidSuperDash()
            {
                if (_assistMode)
                {
                    foreach (var tile in stateMachine.arenaTiles)
                    {
                        if (!tile.IsDestroyed() && !stateMachine.IsPlayerOnTile(tile))
                        {
                            stateMachine.CreateNewBombOrb(tile, false);
                            break;
                        }
                    }
                }
            }

            /// <summary>
            /// Pushes the next spawn 4 seconds away after a pickup is destroyed.
            /// </summary>
            public void PickupDestroyed()
            {
                _nextSpawnTime = Time.time + 4;
            }

            /// <summary>
            /// Called from HandleBombOrbImpact in every state. It clears assist mode but leaves
            /// _missHits, so once the threshold has been reached the next miss turns assist back
            /// on.
            /// </summary>
            public void BossGotDamaged()
            {
                _bombDelay = 0.25f;
                _assistMode = false;
            }

            /// <summary>
            /// With the default threshold of 4, the fourth registered miss enables assist mode.
            /// </summary>
            public void RegisterMissHit()
            {
                _missHits++;
                if (_missHits >= missHitsToAssistMode)
                {
                    _assistMode = true;
                }
            }
        }
    }
}
