/*
 * Plays the Cloak boss's death. On entry it starts the death camera, animation, rumble and shake,
 * reports the defeat through the boss bridge, switches the rain, triggers a save point and, when
 * orbGroundHitEvent is set, adds a handler that turns off the orb light. OnStateUpdate waits until
 * the state has run longer than stateDuration, then plays the explosion once, stops the ripples
 * and boss camera and tells the ability machine.
 */
using UnityEngine;
using CameraShake;
using Welbelor.Save;
using Gameplay.Bosses;
using Gameplay.Bosses.BossStateMachine;

namespace Gameplay.Bosses.Cloak.States
{
    public class BossStateCloakDie : BossStateBase
    {
        /// <summary>
        /// Seconds of globalStateTime before the explosion and cleanup run.
        /// </summary>
        public float stateDuration = 5;
        
        private BossCloak _bossCloak;
        /// <summary>
        /// Latches after the cleanup so later updates return at once; entry does not reset it.
        /// </summary>
        private bool _isTotallyDead;

        public CameraShakeSettingsRumble camRumbleSettings;
        
        public float bossExplodeTime;
        private bool _didBossExplosion;
        
        public BossCloakAbilityMachine abilityMachine;

        public ParticleSystem explosionVFX;
        
        public UniverseEvent orbGroundHitEvent;
        

        
        public RumbleSettings rumbleBossDie;

        public BossCloakFollowTransform bossCloakFollowTransform;

        public override void OnStateEnter()
        {
            _bossCloak = GetComponent<BossCloak>();
            _bossCloak.cameraLogic.TransitionToBossDeathCam();
            _bossCloak.cloakBossAnimInterface.PlayDeath();


            RumbleManager.Rumble(rumbleBossDie, gameObject);
            CameraShakeManager.Shake(camRumbleSettings);
            
            _didBossExplosion = false;

            _bossCloak.GetBossBridge().CloakOrTeleportBossDefeated();
            RainController.instance.SetRainState(RainController.RainState.postBossSoftRain);

            SaveSystem.Instance.TriggerSavePoint(LoadGameStateSystem.GameStates.cloakAbilityUnlocked,false);
            if (orbGroundHitEvent != null)
            {
                // The handler ignores both its source and event id arguments.
                orbGroundHitEvent.TryAddHandler(((source, evtId) => { DisableOrb(); }));
            }

        }

        public override void OnStateExit()
        {

        }

        private void DisableOrb()
        {
            _bossCloak.orbLight.enabled = false;
        }
        
        public override void OnStateUpdate(float globalStateTime)
        {
            if (_isTotallyDead)
                return;
            
            if (globalStateTime > bossExplodeTime & !_didBossExplosion)
            {
                _didBossExplosion = true;
            }

            // Everything below runs on the first update after stateDuration (5 s by default) has
            // passed, and only once because of _isTotallyDead.
            if (globalStateTime <= stateDuration)
                return;
            
            bossCloakFollowTransform.enabled = false;
            explosionVFX.Play();
            
            _isTotallyDead = true;
            
            _bossCloak.rippleParticles.Stop();
            _bossCloak.cameraLogic.DisableBossCamera();

            abilityMachine.ExplosionHappened();
        }
    }
}
