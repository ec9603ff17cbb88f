/*
 * An expanding ring wave. Each frame it grows its radius, can catch a grounded player when the
 * ring's edge passes near them, drags the caught player along the ring, and then fades out and
 * switches itself off. Init resets it for reuse. Update does the growth, the catch and release,
 * the height changes through fade-in, hold and fade-out, and finally calls ResetWave once the
 * particles have died. While the player is held, BossBulletStateChase.playerCaughtInWave is set,
 * so other waves sharing that boss do not catch, and the boss's dash orb is frozen.
 */
using System.Collections.Generic;
using AnimationCurveClamped;
using UnityEngine;

namespace Gameplay.Bosses.Bullet
{
    public class BossBulletStickyWave : MonoBehaviour
    {
        public float scaleSpeed;
        [ClampedCurve]
        public AnimationCurve scaleSpeedCurve;
        public float speedUpDuration;
        public float waveWidth = 1.5f;
        public float waveHeight;
        /// <summary>
        /// Added to the radius for both the x and z scale, so the visible ring can be sized apart
        /// from the catch radius.
        /// </summary>
        public float waveWidthVisualOffset;
        public float waveDuration;
        public float fadeInDuration;
        public float fadeOutDuration;
        public Vector2 widthStartEnd;
        public Vector2 normalSoftnessStartEnd;

        [Header("Visuals")]
        public AnimationCurve impactAddCurve;
        public AnimationCurve scaleToHeightCurve;
        public ParticleSystem particles;
        public List<ParticleSystem> particlesThatNeedTriggerVolume;
        public Transform spinTransform;
        public GameObject playerCaughtBlob;
        private BossBulletStateChase _bulletStateChase;
        private float _currentScaleSpeed;
        private float _timer;
        private bool _playerCaught;
        private float _playerCaughtTimer;
        private bool _playerWasCaught;

        /// <summary>
        /// A catch happens when the radius and the player's distance differ by less than this. With
        /// radius 9.5 and the player at 10, the difference is 0.5, which is below 1, so the player
        /// is caught.
        /// </summary>
        public float pushPlayerThreshold = 1f;

        public float currentRadius => _currentRadius;

        public float currentHeight => _currentHeight;

        public float currentTime => _timer;

        private float _currentRadius;
        private float _currentHeight;
        /// <summary>
        /// True only after ResetWave has deactivated the wave; Init clears it while the wave runs.
        /// </summary>
        public bool isReady { get; private set; }
        private bool _hasSetParticleTriggerVolume;

        private float _waveDurationDefault;
        private bool _useFixedRadius;
        private float _fixedRadius;

        private void Start()
        {
            ResetWave();

            playerCaughtBlob.transform.parent = playerCaughtBlob.transform.parent.parent;
            // Keeps the inspector value before any Init overrides it, so a later Init without a
            // duration goes back to it.
            _waveDurationDefault = waveDuration;
        }

        public void Init(float startRadius, BossBulletStateChase boss, Vector3 position, float duration = -1)
        {
            gameObject.SetActive(true);
            isReady = false;
            _playerWasCaught = false;

            transform.position = position;

            // -1 means "use the default". Init(r, boss, pos, 4) runs a 4-second hold, and a later
            // Init without a duration restores the stored default.
            if(duration != -1)
                waveDuration = duration;
            else
                waveDuration = _waveDurationDefault;

            _bulletStateChase = boss;

            _currentRadius = startRadius;
            _timer = 0f;
            _currentHeight = 0f;
            _currentScaleSpeed = 0f;

            _playerCaughtTimer = 0f;

            _useFixedRadius = false;

            particles.Play();

            // The trigger collider in slot 0 is assigned only on the first Init, using that call's
            // boss kill volume.
            if(!_hasSetParticleTriggerVolume)
                for(int i = 0; i < particlesThatNeedTriggerVolume.Count; i++)
                {
                    particlesThatNeedTriggerVolume[i].trigger.SetCollider(0, boss.arenaParticleKillVolume);
                }

            _hasSetParticleTriggerVolume = true;
        }

        public void SetFixedRadius(float radius)
        {
            _useFixedRadius = true;
            _fixedRadius = radius;
        }

        private void Update()
        {
            Transform playerTransform = Globals.player.transform;
            Vector3 distToPlayer = playerTransform.position - transform.position;
            // Init clears _useFixedRadius, so SetFixedRadius only takes effect when called after
            // Init.
            if(_useFixedRadius)
                _currentRadius = _fixedRadius;
            else
                _currentRadius += Time.deltaTime * _currentScaleSpeed;

            bool isPlayerOnGround = Globals.player.IsOnGround;

            // The player is caught only if no catch has happened yet in this wave, the ring edge
            // is near, the orb is neither dashing nor charging, no other wave holds the player,
            // and the player is grounded.
            if(_playerCaught == false
                && _playerWasCaught == false
                && Mathf.Abs(_currentRadius - distToPlayer.magnitude) < pushPlayerThreshold
                && _bulletStateChase.bossBulletDashOrb.IsDashing == false
                && _bulletStateChase.bossBulletDashOrb.IsChargingDash == false
                && _bulletStateChase.playerCaughtInWave == false
                && isPlayerOnGround)
            {
                CatchPlayer();
            }

            if(_playerCaught)
            {
                playerCaughtBlob.transform.position = playerTransform.position;
                // Pulls the player toward the point on the ring in their own direction. The rate
                // grows from 1 to 6 over the first 2 seconds; at 1 second InverseLerp gives 0.5,
                // so the rate is deltaTime × 3.5.
                playerTransform.position = Vector3.Lerp(playerTransform.position, transform.position + distToPlayer.normalized * _currentRadius, Time.deltaTime * (1 + (Mathf.InverseLerp(0f, 2f, _playerCaughtTimer) * 5)));
                _playerCaughtTimer += Time.deltaTime;

                if(_playerCaughtTimer > 3f)
                {
                    ReleasePlayer();
                }

                // Releases the player once they come within 2 units of the middle zone's edge, so
                // the drag cannot carry them out of it.
                if(Vector3.Distance(playerTransform.position, _bulletStateChase.levelHandler.arenaCenterTransform.position) > _bulletStateChase.levelHandler.middleZoneRadius - 2f)
                {
                    ReleasePlayer();
                }
            }

            _timer += Time.deltaTime;
            // Uses the updated timer, so the radius change made on the next frame follows this
            // speed.
            _currentScaleSpeed = scaleSpeedCurve.Evaluate(_timer / speedUpDuration) * scaleSpeed;

            // If the boss dies during the hold, the timer jumps straight to the start of the
            // fade-out.
            if(_bulletStateChase.animInterface.IsDead() && _timer < waveDuration && _timer > fadeInDuration)
            {
                _timer = waveDuration;
            }

            // Height rises linearly. With fadeInDuration 0.5 and the timer at 0.25, the height is
            // waveHeight / 2.
            if(_timer < fadeInDuration)
            {
                _currentHeight = Mathf.Lerp(0f, waveHeight, _timer / fadeInDuration);
            }

            if(_timer > waveDuration)
            {
                // Mathf.Lerp clamps t, so the height stays at 0 once fadeOutDuration has passed.
                _currentHeight = Mathf.Lerp(waveHeight, 0f, (_timer - waveDuration) / fadeOutDuration);

                if(particles.isPlaying)
                    particles.Stop(true);
            }

            if(_timer > waveDuration + fadeOutDuration)
            {
                if(_playerCaught)
                    ReleasePlayer();

                // The wave stays active until the particles and their children have died, so
                // trails finish before deactivation.
                if(particles.IsAlive(true) == false)
                {
                    ResetWave();
                }
            }

            transform.localScale = new Vector3(_currentRadius + waveWidthVisualOffset, 1, _currentRadius + waveWidthVisualOffset);

            spinTransform.rotation = Quaternion.Euler(0, _timer * 10, 0);
        }

        private void ResetWave()
        {
            isReady = true;
            // Deactivating the GameObject stops Update until the next Init.
            gameObject.SetActive(false);

            playerCaughtBlob.SetActive(false);
        }

        private void CatchPlayer()
        {
            _bulletStateChase.playerCaughtInWave = true;
            _playerCaught = true;

            _bulletStateChase.bossBulletDashOrb.SetFrozen(true);
            Globals.player.Freeze();
            Globals.player.FreezePhysics();

            playerCaughtBlob.SetActive(true);
            playerCaughtBlob.transform.position = Globals.player.transform.position;
            playerCaughtBlob.transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Does nothing unless the player is currently held, so extra calls are harmless.
        /// </summary>
        public void ReleasePlayer()
        {
            if(_playerCaught == false)
                return;

            _bulletStateChase.playerCaughtInWave = false;
            // Blocks any further catch by this wave until the next Init resets the flag.
            _playerWasCaught = true;

            if(_timer < waveDuration)
            {
                _timer = waveDuration;
            }

            _bulletStateChase.bossBulletDashOrb.SetFrozen(false);
            Globals.player.UnFreeze();
            Globals.player.UnFreezePhysics();
            _playerCaught = false;

            playerCaughtBlob.SetActive(false);
            playerCaughtBlob.transform.localScale = Vector3.one;
            // Sets the fade-out length to 1 second on this instance, and the value stays in place
            // for its later waves too.
            fadeOutDuration = 1f;
            particles.Stop(true);
        }
    }
}
