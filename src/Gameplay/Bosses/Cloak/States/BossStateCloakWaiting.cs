/*
 * Idle boss state that parks the cloak boss submerged at the arena anchor and waits for the
 * player. The arena trigger is subscribed for the component's whole life, but the handler acts
 * only between OnStateEnter and OnStateExit. When the player enters, it switches to the battle
 * camera, opens the door and resets the boss to submerged. Separately, Update leaves for surface
 * chase once the player is within 18 units.
 */
using CameraShake;
using Gameplay.Bosses.BossStateMachine;
using UnityEngine;

namespace Gameplay.Bosses.Cloak.States
{
    public class BossStateCloakWaiting : BossStateBase
    {
        public BossTrigger initiateArenaTrigger;
        
        private BossCloak _bossCloak;
        private bool _isStateActive;

        /// <summary>
        /// The subscription happens once, in Start; _isStateActive is what gates it.
        /// </summary>
        private void Start()
        {
            initiateArenaTrigger.onBossTriggerEnter += OnBossTriggerEnter;
        }

        private void OnBossTriggerEnter(GameObject obj)
        {
            if (!_isStateActive)
            {
                return;   
            }
            
            // Any collider whose parents include no Player is ignored.
            if (obj.GetComponentInParent<Player>() == null)
            {
                return;   
            }
            
            // The component is fetched here if it has not been cached yet.
            if (_bossCloak == null)
            {
                _bossCloak = GetComponent<BossCloak>();
            }
            
            _bossCloak.cameraLogic.TransitionToGroundBattleCam(3f);
            _bossCloak.cloakBossArenaHandler.OpenArenaDoor();
            _bossCloak.cloakBossAnimInterface.ResetToSubmerged();
        }

        public override void OnStateEnter()
        {
            _bossCloak = GetComponent<BossCloak>();
            
            _bossCloak.bossModel.transform.localRotation = Quaternion.identity;
            // The boss is moved to the submerged point below the arena anchor each time this state
            // is entered.
            transform.position = _bossCloak.GetSubmergedPosition(_bossCloak.bossArea.anchor.position);
            _bossCloak.cloakBossArenaHandler.DeactivateOrbContainer();
            _bossCloak.cloakBossArenaHandler.HidePillars();
            _bossCloak.cloakBossAnimInterface.PlayIdle();
            _isStateActive = true;
        }

        public override void OnStateExit()
        {
            _isStateActive = false;
        }

        public override void OnStateUpdate(float globalStateTime)
        {
            // A plain 3D distance check, so height differences count toward the 18-unit radius.
            if (Vector3.Distance(transform.position, Globals.player.transform.position) < 18f)
            {
                _bossCloak.ChangeState<BossStateCloakSurfaceChase>();
                return;
            }
        }

        /// <summary>
        /// Turns the model toward the player's flat direction at no more than 100 degrees per
        /// second.
        /// </summary>
        private void RotateTowardsPlayer()
        {
            Quaternion targetRot = Quaternion.LookRotation(_bossCloak.GetPlayerDirection2D(), Vector3.up);
            Quaternion currentRot = _bossCloak.bossModel.transform.localRotation;
            _bossCloak.bossModel.transform.localRotation = Quaternion.RotateTowards(currentRot, targetRot, 100f * Time.deltaTime);
        }
    }
}
