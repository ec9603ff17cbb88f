/*
 * Runs one pooled boss bullet: Init records its graphics scale and hides it, and Shoot resets all
 * its per-shot state and fires it again. Update speeds the bullet from a quarter of its initial
 * velocity up to maxVelocity, spins it about its flight axis and lifts the graphics along local
 * up, so the visuals spiral. A bullet fired cloaked keeps its collider off for
 * stayCloakedDuration. At lifeTime it shrinks over 0.5 s and then disables itself. On touching the
 * player or the orb it hits the carried orb, parks under the boss and stops updating until the
 * next Shoot.
 */
namespace Gameplay.Bosses.Cloak {
    using System;
    using UnityEngine;

    public class CloakBossBullet : MonoBehaviour {
        public float maxVelocity = 1f;
        public float initialVelocity = 0.5f;
        public float lifeTime;
        private float _timer;
        private Vector3 _moveDelta;
        private bool _attached;
        private Vector3 _initialVelocity;
        private Vector3 _targetVelocity;
        public float accelerateDuration;
        public float uncloakDuration;
        private bool _cloaked;
        private bool _startCloaked;
        public float stayCloakedDuration = 1.2f;
        private float _cloakStartTime;
        public Collider thisCollider;
        private bool _toggled;
        private float _toggleTime;
        public float rotateSpeed = 3f;
        public float rotateAmount = 1f;
        public bool doRotate = true;

        private BossCloak _bossCloak;
        private bool _isDead;
        private bool _dying;
        public GameObject bulletGfxHolder;
        private float _rotateRandom;
        private bool _isActive;
        public ParticleSystem particles;
        private float _dieStartTime = -1f;
        private Vector3 _bulletGFXInitialScale;
        private bool _enableParticlesNextFrame;
        private float _addedLifeTime;

        public void Init(BossCloak bossCloak) {
            _bossCloak = bossCloak;
            SetActive(false);
            _bulletGFXInitialScale = bulletGfxHolder.transform.localScale;
        }

        /// <summary>
        /// On activation the particles and their sub-emitters are cleared. Sub-emitter emission
        /// stays off until LateUpdate turns it back on and calls Play on the next LateUpdate; the
        /// main emission flag ends this call equal to state.
        /// </summary>
        private void SetActive(bool state) {
            bulletGfxHolder.SetActive(state);
            _isActive = state;
            if (particles != null) {
                if (state) {
                    _enableParticlesNextFrame = true;
                    var particlesEmission = particles.emission;
                    particlesEmission.enabled = false;
                    particles.Clear();
                    for (int i = 0; i < particles.subEmitters.subEmittersCount; i++) {
                        particles.subEmitters.GetSubEmitterSystem(i).Clear();
                        var particlesEmissionSub = particles.subEmitters.GetSubEmitterSystem(i).emission;
                        particlesEmissionSub.enabled = false;
                    }
                } else {
                    particles.Stop();
                }

                var particlesEmissionNew = particles.emission;
                particlesEmissionNew.enabled = state;
            }
        }

        public void Shoot(Vector3 startPosition, Vector3 direction, bool startCloaked = false) {
            // Reactivates a bullet that SetDead turned off. The position is set before
            // SetActive(true) clears the particles.
            gameObject.SetActive(true);
            enabled = true;
            if (particles != null) {
                var particlesEmission = particles.emission;
                particlesEmission.enabled = false;
            }

            transform.position = startPosition;
            SetActive(true);
            Vector3 shootDirection = direction;
            transform.rotation = Quaternion.LookRotation(shootDirection, Vector3.up);
            _moveDelta = Vector3.zero;
            _initialVelocity = shootDirection * initialVelocity;
            _targetVelocity = shootDirection * maxVelocity;
            _timer = 0f;
            // _cloaked is set true first, so the uncloaked branch below counts as a state change
            // and turns the collider on.
            _cloaked = true;
            _startCloaked = startCloaked;
            thisCollider.enabled = false;
            _isDead = false;
            _dying = false;
            _attached = false;
            // Integer overload, giving 0 to 9 extra degrees of spin per 1/60 s.
            _rotateRandom = UnityEngine.Random.Range(0, 10);
            _dieStartTime = -1f;
            bulletGfxHolder.transform.localScale = _bulletGFXInitialScale;
            // Takes off the extension from the previous hidden shot. With lifeTime 3 and
            // stayCloakedDuration 1.2, a hidden shot lives 4.2 s, and the next shot starts again
            // from 3.
            lifeTime -= _addedLifeTime;
            _addedLifeTime = 0f;
            if (_startCloaked) {
                SetCloaked(true, true);

                // lifeTime is extended for a hidden shot; the extension is removed on the next shot.
                lifeTime += stayCloakedDuration;
                _addedLifeTime = stayCloakedDuration;
            } else {
                SetCloaked(false, false);
            }
        }

        private void Update() {
            if (!_isActive) {
                return;
            }

            if (_isDead) {
                return;
            }

            _timer += Time.deltaTime;

            // Ends the hidden phase and enables the collider.
            if (_startCloaked && _timer > stayCloakedDuration) {
                _startCloaked = false;
                SetCloaked(false, false);
            }

            if (_timer > lifeTime && !_dying) {
                Die();
            }

            // The particles stop 0.27 s before death, so the trail fades out before the bullet
            // begins to shrink.
            if (_timer > lifeTime - 0.27f && !_dying) {
                if (particles != null && particles.isPlaying) {
                    particles.Stop();
                }
            }


            if (_dieStartTime > -1f && _dying) {
                // The shrink runs on the bullet's own timer and lasts 0.5 s. It scales from one
                // down to zero and ignores the recorded initial scale; Shoot restores that scale.
                float deltaScale = Mathf.InverseLerp(_dieStartTime, _dieStartTime + 0.5f, _timer);
                bulletGfxHolder.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, deltaScale);
                if (deltaScale >= 1f) {
                    if (_dying) {
                        SetActive(false);
                        SetDead();
                        _dying = false;
                        _dieStartTime = -1f;
                    }
                }
            }

            if (_cloakStartTime > -1f && Mathf.InverseLerp(_cloakStartTime, _cloakStartTime + uncloakDuration, _timer) >= 1f) {
                _cloakStartTime = -1f;
            }

            // Slerp clamps its fraction, so the velocity reaches _targetVelocity once
            // accelerateDuration has passed.
            _moveDelta = Vector3.Slerp(_initialVelocity, _targetVelocity, (_timer) / accelerateDuration);

            // Scales speed from a quarter to full over the first 0.5 s. At 0.25 s the factor is
            // 0.625.
            _moveDelta *= Mathf.Lerp(0.25f, 1f, _timer * 2f);
            transform.position += _moveDelta * Time.deltaTime;
            if (doRotate) {
                // Scaled to degrees per 1/60 s. A rotateSpeed of 3 with an extra 4 spins 7 degrees
                // per 1/60 s, which is 420 degrees per second.
                float rotateScale = (rotateSpeed + _rotateRandom) * (Time.deltaTime * 60);
                transform.Rotate(Vector3.forward, rotateScale);
            }

            // The offset lies along the local up of a transform that spins about its forward axis,
            // so the graphics trace a widening spiral around the flight line.
            bulletGfxHolder.transform.localPosition = Vector3.up * (_timer * rotateAmount);
            if (particles != null) {
                particles.transform.localPosition = bulletGfxHolder.transform.localPosition;
            }
        }

        /// <summary>
        /// When ignorePreviousState is true, the state is applied even if it matches the current
        /// one. The collider is on only while the bullet is uncloaked.
        /// </summary>
        private void SetCloaked(bool state, bool ignorePreviousState = false) {
            if (!ignorePreviousState) {
                if (state == _cloaked) {
                    return;
                }
            }

            _cloakStartTime = _timer;

            _cloaked = state;
            thisCollider.enabled = !state;
        }

        /// <summary>
        /// Starts the 0.5 s shrink that Update finishes with SetDead.
        /// </summary>
        public void Die() {
            _dying = true;
            _dieStartTime = _timer;
            if (particles != null) {
                particles.Stop();
            }
        }

        private void SetDead() {
            _isDead = true;

            enabled = false;
            gameObject.SetActive(false);
        }

        private void OnCollisionEnter(Collision other) {
            if (_cloaked) {
                return;
            }

            if (_attached) {
                return;
            }

            if (other.collider != Globals.player.collider && other.collider != Globals.player.orb_collider) {
                return;
            }

            // The carried orb takes the hit only when the player carries one.
            var carriedOrb = Globals.player.GetCarriedOrb();
            if (carriedOrb != null) {
                carriedOrb.GetComponentInChildren<WaterThruster>().TakeHit(_moveDelta.normalized, transform.position);
            }
            // SetActive(false) clears _isActive, so Update returns early from here on and the
            // bullet stays parked under the boss until Shoot reuses it.
            _timer = 0f;
            _attached = true;
            SetActive(false);
            transform.SetParent(_bossCloak.transform);
            _bossCloak.OnBulletHitsPlayerAudio();
        }

        private void LateUpdate() {
            // Only set when particles exist, so particles is not null here.
            if (_enableParticlesNextFrame == true) {
                _enableParticlesNextFrame = false;
                var particlesEmission = particles.emission;
                particlesEmission.enabled = true;
                particles.Play();
                for (int i = 0; i < particles.subEmitters.subEmittersCount; i++) {
                    var particlesEmissionSub = particles.subEmitters.GetSubEmitterSystem(i).emission;
                    particlesEmissionSub.enabled = true;
                }
            }
        }
    }
}
