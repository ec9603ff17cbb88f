/*
 * Boss state that plays the cloak boss taking damage. On entry it raises the phase and switches to
 * the damage camera and animation. During the state it flags the boss as taking damage each frame
 * and may move the camera to ground chase once. When stateDuration is up it hands over to surface
 * chase, and exit clears the flag.
 */
using Gameplay.Bosses.BossStateMachine;

namespace Gameplay.Bosses.Cloak.States
{
    public class BossStateCloakTakeDamage : BossStateBase
    {
        public float stateDuration = 5f;
        public float transitionToGroundCamTime = 3f;

        private BossCloak _bossCloak;
        private bool _didTransitionToGroundCam;

        public override void OnStateEnter()
        {
            _bossCloak = GetComponent<BossCloak>();
            // The phase goes up on every entry, so the phase-2 check below matches the hit that
            // moves the boss into phase 2.
            _bossCloak.bossPhase++;
            _bossCloak.cameraLogic.TransitionToTakeDamageCam();
            _bossCloak.cloakBossAnimInterface.PlayDamaged01();
            _didTransitionToGroundCam = false;
        }

        public override void OnStateExit()
        {
            _bossCloak.UpdateIsTakingDamage(false);
        }

        public override void OnStateUpdate(float globalStateTime)
        {
            _bossCloak.UpdateIsTakingDamage(true);
            
            // The flag keeps this block to a single run per entry.
            if (globalStateTime > transitionToGroundCamTime && !_didTransitionToGroundCam)
            {
                _didTransitionToGroundCam = true;

                if (_bossCloak.bossPhase == 2)
                {
                    _bossCloak.cameraLogic.TransitionToPhase3GroundChaseCam(3f);
                }
            }
            
            if (globalStateTime > stateDuration)
            {
                _bossCloak.ChangeState<BossStateCloakSurfaceChase>();
            }
        }
    }
}
