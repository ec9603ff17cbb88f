/*
 * Launches one standard bomb whose volley comes from a bullet pattern held by the boss's
 * bomb-launching state. DoShoot stores the boss, looks up that state and picks a pattern index,
 * and the pattern's own delay is added to the charge wait. The CurrentBulletPattern property
 * chooses the pattern list for the boss phase and wraps the stored index into range on every read.
 * OnShoot spreads one bullet per pattern entry in a fan centered on the player.
 */
namespace Gameplay.Bosses.Cloak {
    using static Audio;
    using CameraShake;
    using Gameplay.Bosses.Cloak.States;
    using Unity.Mathematics;
    using UnityEngine;

    public class CloakBossBombStandard : CloakBossBombBase {
        private static int ANIM_ID_RESET = Animator.StringToHash("Reset");
        private static int ANIM_ID_RELEASE = Animator.StringToHash("Release");
        private static int ANIM_ID_GROW = Animator.StringToHash("Grow");
        private static int ANIM_ID_CHARGE = Animator.StringToHash("Charge");

        private int _currentBulletPattern;
        /// <summary>
        /// Phase 0 selects the phase-1 list and phase 1 the phase-2 list; any other phase keeps
        /// whichever list was chosen last. The wrapped index is written back, so an index of 5 with
        /// 3 patterns becomes 2, and -1 becomes 2.
        /// </summary>
        private BossStateCloakBombLaunching.BulletPattern CurrentBulletPattern {
            get {
                if (bossCloak.bossPhase == 0) {
                    _currentBulletPatternList = _bombLaunchingState.bulletPatternsPhase1;
                } else if (bossCloak.bossPhase == 1) {
                    _currentBulletPatternList = _bombLaunchingState.bulletPatternsPhase2;
                }

                _currentBulletPattern = (int) Mathf.Repeat(_currentBulletPattern, _currentBulletPatternList.Length);
                return _currentBulletPatternList[_currentBulletPattern];
            }
        }

        private BossStateCloakBombLaunching.BulletPattern[] _currentBulletPatternList;
        private BossStateCloakBombLaunching _bombLaunchingState;

        private float GetBurstDelay() {
            return CurrentBulletPattern.delay;
        }

        public override void Start() {
            base.Start();
            // -1 is a placeholder index; if read before DoShoot sets one, it wraps to the last
            // pattern in the list.
            _currentBulletPattern = -1;
        }

        public void DoShoot(Vector3 position, int bulletPattern, BossCloak boss, float delay, float burstDelay) {
            timer = 0f;
            _ascendDelay = delay;
            bossCloak = boss;
            // Must run before GetBurstDelay below, because the pattern lookup reads both bossCloak
            // and this component.
            _bombLaunchingState = bossCloak.GetComponent<BossStateCloakBombLaunching>();
            _currentBulletPattern = bulletPattern;
            // The charge wait is the caller's delay plus the chosen pattern's delay. Passing 1
            // with a pattern delay of 0.5 gives 1.5 s.
            this.burstDelay = burstDelay + GetBurstDelay();
            _shootPosition = position;
            _shootPosition.y = shootHeight;
            isUsed = true;
            _currentState = States.Starting;
        }

        public override void OnShoot() {
            explodeParticles.transform.position = bubbleObject.transform.position;
            explodeParticles.Play(true);

            // j is the number of bullet states in the pattern, and each one fires one bullet.
            for (int i = 0, j = CurrentBulletPattern.bulletStates.Length; i < j; i++) {
                Vector3 direction = (Globals.player.transform.position - _shootPosition).normalized;
                direction.y = 0f;
                Debug.DrawLine(_shootPosition, _shootPosition + direction * 10f, Color.magenta, 2f);
                CloakBossBullet bullet = bossCloak.GetNormalBullet();
                if (bullet == null) {
                    return;
                }

                // Spreads the bullets evenly from -spread/2 to +spread/2 around the player
                // heading. A spread of 60 with 4 bullets gives -30, -10, 10 and 30 degrees.
                float angle = CurrentBulletPattern.spread / (j - 1) * i - CurrentBulletPattern.spread / 2f;
                Vector3 velocity = Quaternion.Euler(0f, angle, 0f) * direction;
                bullet.Shoot(_shootPosition, velocity);
            }
        }

        public override void PlayAnimReset() {
            animator.Play(ANIM_ID_RESET);
        }

        public override void PlayAnimRelease() {
            animator.Play(ANIM_ID_RELEASE);
        }

        public override void PlayAnimGrow() {
            animator.Play(ANIM_ID_GROW);
        }

        public override void PlayAnimCharge() {
            animator.Play(ANIM_ID_CHARGE);
        }
    }
}
