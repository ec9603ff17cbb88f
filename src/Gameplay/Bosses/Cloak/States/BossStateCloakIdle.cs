/*
 * Runs the cloak boss's dormant opening phase: on entry it poses the model, starts the arena orb,
 * opens the door and enables the initial collider while the arm and pillar colliders stay off.
 * Until a hit lands, each update watches the water thruster, switching camera when it first hovers
 * and cleaning up once it goes inactive after a flight. TakeDamage starts the wake-up effects and
 * a timer, and once wakeUpDuration passes the update moves the boss to the surface chase state.
 * Exiting swaps the initial collider for the arm colliders.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Gameplay.Bosses.Cloak.States
{
    public class BossStateCloakIdle : BossStateMachine.BossStateBase
    {
        /// <summary>
        /// Fetched in OnStateEnter; OnStateExit, OnStateUpdate and TakeDamage use it, so they
        /// assume the state was entered first.
        /// </summary>
        private BossCloak _bossCloak;

        public LayerMask damageLayer;

        public Collider initialCollider;

        public Collider[] armColliders;
        public Collider pillarCollider;

        private bool _gotHit;
        private float _timer;

        /// <summary>
        /// Seconds counted from the first hit; with the default 5, the state changes on the first
        /// update where the summed frame times exceed 5.
        /// </summary>
        public float wakeUpDuration = 5f;

        private Vector3 _startEulerAngles;

        [FormerlySerializedAs("_waterThruster")] public WaterThruster waterThruster;

        private bool _pillarsActivated;

        /// <summary>
        /// Set when the thruster reaches Hover, so the first-flight camera fires once per flight
        /// and the inactive branch can tell that a flight has just ended.
        /// </summary>
        private bool _waterThrusterWasActive;

        public CloakBossWall[] otherWalls;

        public GameObject waterBeamEnd;
        public BossTrigger waterBeamTrigger;

        public RumbleSettings rumbleWakeUp;


        public override void OnStateEnter()
        {
            _bossCloak = GetComponent<BossCloak>();
            _bossCloak.bossModel.transform.localRotation = Quaternion.Euler(0, 180, 0);
            _bossCloak.cloakBossArenaHandler.ActivateOrbStart();
            initialCollider.enabled = true;
            _pillarsActivated = true;
            _gotHit = false;
            _timer = 0f;
            
            // Only waterBeamEnd entering or leaving this trigger changes whether the thruster
            // counts as over its target; the handlers ignore other objects.
            waterBeamTrigger.onBossTriggerEnter += OnWaterBeamTriggerEnter;
            waterBeamTrigger.onBossTriggerExit += OnWaterBeamTriggerExit;
            
            _bossCloak.cloakBossArenaHandler.OpenArenaDoor();
            _bossCloak.cloakBossAnimInterface.PlayDormant();

            // Arms and pillar cannot be hit while dormant; OnStateExit turns the arm colliders
            // back on.
            foreach (Collider armCollider in armColliders)
            {
                armCollider.enabled = false;
            }

            pillarCollider.enabled = false;
            
            waterThruster.SetIsOverTarget(false);
        }

        private void OnWaterBeamTriggerEnter(GameObject obj)
        {
            if (obj == waterBeamEnd)
            {
                waterThruster.SetIsOverTarget(true);
            }
        }

        private void OnWaterBeamTriggerExit(GameObject obj)
        {
            if (obj == waterBeamEnd)
            {
                waterThruster.SetIsOverTarget(false);
            }
        }

        public override void OnStateExit()
        {
            initialCollider.enabled = false;
            // Clears the boss's taking-damage flag on leaving, whether or not a hit occurred.
            _bossCloak.UpdateIsTakingDamage(false);

            foreach (Collider armCollider in armColliders)
            {
                armCollider.enabled = true;
            }

            _bossCloak.cloakBossArenaHandler.HidePillars();

            _pillarsActivated = false;
        }

        public override void OnStateUpdate(float globalStateTime)
        {
            if (_gotHit)
            {
                // The timer is not reset by a hit, so the delay counts from the first hit and later hits
                // do not extend it.
                _timer += Time.deltaTime;

                if (_timer > wakeUpDuration)
                {
                    _bossCloak.ChangeState<BossStateCloakSurfaceChase>();
                    Audio.Play(_bossCloak.audBossRisen, _bossCloak);
                }
            }
            else
            {
                if (waterThruster.ThrusterState == WaterThruster.ThrusterStates.Hover && !_waterThrusterWasActive)
                {
                    _waterThrusterWasActive = true;
                    _bossCloak.cameraLogic.TransitionToFirstFlight(2.6f);
                }

                // This branch runs on every update while the thruster is inactive, so the orb
                // reactivation is requested each frame. The cleanup inside runs only on the first
                // inactive update after a flight, because the flag is cleared below.
                if (waterThruster.ThrusterState == WaterThruster.ThrusterStates.InActive)
                {
                    _bossCloak.cloakBossArenaHandler.ReActivateStartOrb(2f);

                    if (_waterThrusterWasActive)
                    {
                        waterThruster.SetWaterThrusterIsHidden(true);
                        
                        foreach (CloakBossWall wall in otherWalls)
                        {
                            wall.Activate(false);
                        }
                    
                        _bossCloak.cameraLogic.TransitionToInitialCam(4f);
                    }

                    _waterThrusterWasActive = false;
                }
            }
        }

        /// <summary>
        /// Only records the hit and starts effects; the state change is left to OnStateUpdate once
        /// the timer passes wakeUpDuration.
        /// </summary>
        public void TakeDamage()
        {
            _gotHit = true;
            _bossCloak.cloakBossAnimInterface.PlayAwaken();


            _bossCloak.cameraLogic.TransitionToBossWakeUpCam(3f);
            _bossCloak.cloakBossArenaHandler.HidePillars();
            
            RumbleManager.Rumble(rumbleWakeUp, gameObject, false);
        }
    }
}
