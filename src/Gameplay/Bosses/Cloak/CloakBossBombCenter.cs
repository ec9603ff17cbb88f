/*
 * Runs one center bomb through a single timed attack: DoShoot arms it, and Update then steps a
 * state machine from Starting through Ascending, ChargeDelay, Charging and Shooting back to Idle.
 * A shared timer drives every state and is reset to zero on each transition, so each state
 * measures time from its own entry. On release the bubble is detached from its parent and eased
 * toward a fixed shoot height, drawing a short arc along the direction the bomb was moving.
 * OnShoot then fires a ring of center bullets aimed relative to the player, with the bool pattern
 * choosing which ring slots fire.
 */
namespace Gameplay.Bosses.Cloak {
    using System;
    using System.Collections;
    using static Audio;
    using CameraShake;
    using UnityEngine;
    using UnityEngine.Rendering.Universal;

    public class CloakBossBombCenter : CloakBossBombBase {
        private static int ANIM_ID_RESET = Animator.StringToHash("Reset");
        private static int ANIM_ID_RELEASE = Animator.StringToHash("Release");
        private static int ANIM_ID_GROW = Animator.StringToHash("Grow");
        private static int ANIM_ID_CHARGE = Animator.StringToHash("Charge");
        private static int ANIM_ID_SHOW = Animator.StringToHash("Show");
        /// <summary>
        /// Repeated around the ring: slot i reads entry i modulo the array length, so an 8-entry
        /// pattern with 16 bullets is read twice. A false entry leaves that slot empty.
        /// </summary>
        public bool[] bulletPattern;


        private CloakBossBombCenter _nextBomb;
        private bool _playRelease = true;

        public int bulletCount = 16;

        /// <summary>
        /// Resets the timer and sets the ascend delay to zero, so Starting releases the bomb on the
        /// first frame with a positive timer. Only the y of the target is overridden, set to
        /// shootHeight; x and z come from the caller. burstDelay sets how long ChargeDelay waits.
        /// </summary>
        public void DoShoot(Vector3 position, BossCloak boss, float delay, bool playRelease) {
            bossCloak = boss;
            timer = 0f;
            _ascendDelay = 0f;
            burstDelay = delay;
            _currentState = States.Starting;
            _shootPosition = position;
            _shootPosition.y = shootHeight;
            isUsed = true;
            _playRelease = playRelease;
        }

        /// <summary>
        /// The timer keeps growing in every state except Idle, which pins it to zero. _prevPosition
        /// is saved after the switch, so the next frame can read how far the bomb moved over the
        /// last frame.
        /// </summary>
        protected override void Update() {
            timer += Time.deltaTime;
            switch (_currentState) {
                case States.Idle:
                    timer = 0f;
                    break;
                case States.Starting:
                    if (timer > _ascendDelay) {
                        // The explode particles are moved under the boss's parent and keep their
                        // world pose, so they no longer follow this bomb.
                        explodeParticles.transform.SetParent(bossCloak.transform.parent, true);

                        bubbleObject.transform.SetParent(null, true);
                        bubbleObject.transform.localScale = _initialScale;
                        _startPosition = transform.position;
                        _startRotation = transform.rotation;
                        _targetRotation = Quaternion.Euler(new Vector3(0f, UnityEngine.Random.Range(0f, 360f), 0f));
                        // The bomb's movement over the last frame. Ascending uses it to push the
                        // bubble outward before it settles at the shoot position.
                        _releaseDirection = _startPosition - _prevPosition;
                        _currentState = States.Ascending;
                        if (_shouldPlayerAppearAudio) {
                            Audio.Play(audAppear, this);
                        }

                        timer = 0f;
                        // When the release is not played, the mesh is hidden now and only comes
                        // back through Show at the end of Ascending.
                        if (_playRelease) {
                            PlayAnimRelease();
                        } else {
                            PlayAnimReset();
                            meshRenderer.enabled = false;
                        }
                    }

                    break;
                case States.Ascending:
                    // The curve output weights both the outward push and the blend toward the
                    // target. With a value of 0.5, the first point is the start plus 10 units
                    // along the release direction, and the bubble sits halfway from there to the
                    // shoot position. Once the curve reaches 1, the bubble is exactly at
                    // _shootPosition.
                    float normalizedTime = ascendCurve.Evaluate(timer / ascendDuration);
                    bubbleObject.transform.position =
                        Vector3.Lerp(_startPosition + _releaseDirection.normalized * (20f * normalizedTime), _shootPosition, normalizedTime);
                    bubbleObject.transform.rotation = Quaternion.Slerp(_startRotation, _targetRotation, normalizedTime);
                    if (timer > ascendDuration) {
                        if (!_playRelease) {
                            // ChargeDelay lasts burstDelay, so the hidden mesh reappears 0.5 s
                            // before charging starts. With burstDelay 2, it shows 1.5 s into the
                            // delay.
                            Show(burstDelay - 0.5f);
                        }

                        _currentState = States.ChargeDelay;
                        timer = 0f;
                    }

                    break;
                case States.ChargeDelay:
                    if (timer > burstDelay) {
                        _currentState = States.Charging;
                        timer = 0f;
                        PlayAnimCharge();
                        Audio.Play(audPrePop, this);
                    }

                    break;
                case States.Charging:
                    if (timer > chargeTime) {
                        _currentState = States.Shooting;
                        timer = 0f;
                    }

                    break;
                case States.Shooting:
                    // Fires 0.2 s after Charging ends. The bubble is then hidden and its scale
                    // restored, ready for the next DoShoot.
                    if (timer > 0.2f) {
                        OnShoot();
                        timer = 0f;
                        meshRenderer.enabled = false;
                        bubbleObject.transform.localScale = _initialScale;
                        bubbleObject.transform.localPosition = _startPosition;
                        _currentState = States.Idle;
                        CameraShakeManager.Shake(shootShakeAsset);
                    }

                    break;
                case States.Growing:
                    if (timer / growDuration >= 1f) {
                        _currentState = States.Idle;
                    }

                    break;
                case States.Cancelling:
                    // After one second the bubble is re-parented under the bomb and hidden.
                    if (timer > 1f) {
                        bubbleObject.transform.SetParent(transform);
                        meshRenderer.enabled = false;
                        _currentState = States.Idle;
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            _prevPosition = transform.position;
        }

        /// <summary>
        /// Returns as soon as GetCenterBullet yields null, so the slots left in that volley do not
        /// fire.
        /// </summary>
        public override void OnShoot() {
            explodeParticles.transform.position = bubbleObject.transform.position;
            explodeParticles.Play(true);
            Audio.Play(audPop, this);
            for (int i = 0; i < bulletCount; i++) {
                if (!bulletPattern[(int) Mathf.Repeat(i, bulletPattern.Length)]) {
                    continue;
                }

                CloakBossBullet bullet = bossCloak.GetCenterBullet();
                if (bullet == null) {
                    return;
                }

                // Vector3.SignedAngle about the up axis gives the heading to the player on either
                // side of the bomb. The spacing uses integer division: 16
                // bullets gives 22 degrees, slot i at base + 22*i - 22.
                float angle = Vector3.SignedAngle(Vector3.forward, (Globals.player.transform.position - transform.position).Flattened().normalized, Vector3.up) +
                              360 / bulletCount * i - 360 / bulletCount;
                Vector3 direction = new Vector3(Mathf.Sin(Mathf.Deg2Rad * angle), 0f, Mathf.Cos(Mathf.Deg2Rad * angle));
                bullet.Shoot(_shootPosition, direction, !bulletPattern[(int) Mathf.Repeat(i, bulletPattern.Length)]);
            }
        }

        /// <summary>
        /// Plays the Reset state at once, with no crossfade.
        /// </summary>
        public override void PlayAnimReset() {
            animator.Play(ANIM_ID_RESET);
        }

        public override void PlayAnimRelease() {
            // A bomb armed with playRelease false falls back to Reset, even if the release
            // animation is requested from outside this class.
            if (!_playRelease) {
                PlayAnimReset();
                return;
            }

            animator.CrossFadeInFixedTime(ANIM_ID_RELEASE, 0.2f);
        }

        public override void PlayAnimGrow() {
            animator.Play(ANIM_ID_RESET);
        }

        public override void PlayAnimCharge() {
            animator.CrossFadeInFixedTime(ANIM_ID_CHARGE, 0.1f);
        }

        /// <summary>
        /// Waits the delay in scaled time, then turns the mesh on and plays the Show state.
        /// </summary>
        private IEnumerator WaitAndShow(float delay) {
            yield return new WaitForSeconds(delay);
            meshRenderer.enabled = true;
            animator.Play(ANIM_ID_SHOW);
        }

        public void Show(float delay) {
            StartCoroutine(WaitAndShow(delay));
        }
    }
}
