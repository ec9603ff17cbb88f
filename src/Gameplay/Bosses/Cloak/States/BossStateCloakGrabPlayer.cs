/*
 * Handles the Cloak boss catching the player. On entry it freezes the player, detaches any carried
 * orb's water thruster, resets the arena, bridge and thruster, blocks orb pickup and marks the
 * player as grabbed. OnStateUpdate damps a copy of the boss velocity, starts a single warp-out to
 * warpPoint after 1.5 s, and after 2.5 s sends the boss back to the waiting state, sets bossPhase
 * to 0 and deactivates it. OnStateExit lifts the pickup block again.
 */
using Gameplay.Bosses.BossStateMachine;
using UnityEngine;

namespace Gameplay.Bosses.Cloak.States
{
    public class BossStateCloakGrabPlayer : BossStateBase
    {
        private BossCloak _bossCloak;
        private Vector3 _currentVelocity;
        public GuidReference warpPoint_ref;
        private WarpPoint _warpPoint;
        
        // Warping properties
        private bool _isWarping;
        
        private float _grabRotationZ;

        private void Awake()
        {
            SceneActivator.SleepUntilScenesLoaded(this, null);
        }

        /// <summary>
        /// References are resolved in Start, so OnStateEnter relies on Start having run first;
        /// warpPoint_ref must point at an object that has a WarpPoint.
        /// </summary>
        private void Start()
        {
            // Set references
            _warpPoint = warpPoint_ref.gameObject.GetComponent<WarpPoint>();
            _bossCloak = GetComponent<BossCloak>();
        }

        public override void OnStateEnter()
        {
            _currentVelocity = _bossCloak.BossVelocity;
            
            _bossCloak.cloakBossArenaHandler.ResetArena();
            
            Globals.player.Freeze();
            Globals.player.FreezePhysics();
            Globals.player.playerAnimation.PlayGrabbedByBoss();

            Audio.Play(_bossCloak.audCatchPlayer, _bossCloak);
            _bossCloak.ResetAudio();
            
            // Detach player's orb if carried.
            Orb orb = Globals.player.GetCarriedOrb();
            // Only a carried orb with a WaterThruster child is detached: the beam is removed, the
            // orb released and its container cleared.
            if (orb != null)
            {
                var waterBeam = orb.GetComponentInChildren<WaterThruster>();
                if (waterBeam != null)
                {
                    waterBeam.Remove();
                    waterBeam.pullPhysicsOrb.OrbReleased();
                    waterBeam.pullPhysicsOrb.orbContainer.SetOrbToNull();
                }
            }
            
            _bossCloak.cameraLogic.TransitionToWarpCam();
            _bossCloak.SetCloaked(false);
            _isWarping = false;
            _bossCloak.cloakBossAnimInterface.PlayGrab();
            
            _bossCloak.GetBossBridge().CloakBossBridgeReset();
            _bossCloak.waterThruster.Reset();
            _bossCloak.playerIsGrabbed = true;
            
            _bossCloak.cloakBossArenaHandler.waterThruster.pullPhysicsOrb.orbContainer.disablePickUp = true;
            _bossCloak.cloakBossArenaHandler.waterThruster.pullPhysicsOrb.DisablePickUp();

            // Stores the player animation's current z rotation at the moment of the grab.
            _grabRotationZ = Globals.player.playerAnimation.transform.localRotation.eulerAngles.z;
        }

        public override void OnStateExit()
        {
            _bossCloak.cloakBossArenaHandler.waterThruster.pullPhysicsOrb.orbContainer.disablePickUp = false;
        }

        /// <summary>
        /// Reverses the stored velocity, scales it by 15 and drops the vertical part, e.g. (2, 1,
        /// 0) becomes (-30, 0, 0).
        /// </summary>
        public void BounceVelocity()
        {
            _currentVelocity *= -15f;
            _currentVelocity.y = 0;
        }

        public override void OnStateUpdate(float globalStateTime)
        {
            // Adds a small upward push, then multiplies by 0.9 once per frame, so the damping
            // depends on frame rate: at 60 fps about 0.2% of the speed is left after one second.
            _currentVelocity += Time.deltaTime * 0.5f * Vector3.up;
            _currentVelocity *= 0.9f;

            // _isWarping makes the warp start only once, and the grabbed flag is cleared as the
            // warp begins.
            if (globalStateTime > 1.5f && !_isWarping)
            {
                Globals.warpManager.StartWarpOut(_warpPoint, false, true);
                Globals.player.SetDesiredLookAt(Globals.player.transform.position + Globals.player.playerAnimation.transform.up);
                _isWarping = true;
                _bossCloak.playerIsGrabbed = false;
            }

            if (globalStateTime > 2.5f)
            {
	            _bossCloak.ChangeState<BossStateCloakWaiting>();
                // The phase is reset after the state change is requested, then the boss is
                // deactivated.
                _bossCloak.bossPhase = 0;
                _bossCloak.DeactivateBoss();
            }
        }
    }
}
