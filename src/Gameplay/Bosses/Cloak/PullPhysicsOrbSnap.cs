/*
 * Breaks a PullPhysicsOrb's link once the player has pulled it hard enough for long enough. Each
 * frame the orb's pullback force is compared with pullForceToBreak. While it is above, _pullTimer
 * grows when GetSameDirFrac is positive and drains ten times faster otherwise, and it resets once
 * the force drops below. Passing pullDurationToSnap fires OnSnap, disables the pull, plays
 * particles and rumble, and pauses checking for one second. Pick-up and put-down events from the
 * orb container switch the attach audio, whose progress parameter follows the timer, and a pull
 * rumble follows the player as the force rises.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Gameplay.Bosses.Cloak
{
    public class PullPhysicsOrbSnap : MonoBehaviour
    {
        private PullPhysicsOrb _pullPhysicsOrb;
        private bool _isCollected;
        private float _timer;
        public float pullForceToBreak = 0.8f;
        public System.Action OnSnap;

        public float pullDurationToSnap;
        private float _pullTimer;
        public ParticleSystem snapParticles;
        public AudioSourceController audOrbAttach;
        public AudioSourceController audOrbRelease;
        private AudioParameter _paramOrbAttach;
        private bool _playerHasPuller;
        public RumbleSettings pullRumble;
        public RumbleSettings snapRumble;
        private bool _isRumbling;
        public GameObject rumbleTarget;
        private float _rumbleStartTime;
        
        
        void Start()
        {
            _pullPhysicsOrb = GetComponent<PullPhysicsOrb>();
            // Expects a PullPhysicsOrb on the same object, since its container events are
            // subscribed right away.
            _pullPhysicsOrb.orbContainer.orbPickUpEvent += OrbPickUpEvent;
            _pullPhysicsOrb.orbContainer.orbPutDownEvent += OrbPutDownEvent;
            _paramOrbAttach = new AudioParameter(audOrbAttach, "progress", this);
        }

        private void OrbPutDownEvent()
        {
            _playerHasPuller = false;
            Audio.Play(audOrbRelease, this);
            _isRumbling = false;
            if (pullRumble != null)
            RumbleManager.StopRumble(pullRumble, rumbleTarget);
        }

        private void OrbPickUpEvent()
        {
            Audio.Play(audOrbAttach, this);
            _playerHasPuller = true;
            _isRumbling = false;
        }

        void Update()
        {
            if (_isCollected)
            {
                _timer += Time.deltaTime;
                // One-second lockout after a snap, during which no pull is measured.
                if (_timer > 1f)
                {
                    _isCollected = false;
                }
                
                return;
            }
            
            if (pullRumble != null && GetCurrentPullStrength() > 0.1f && !_isRumbling)
            {
                RumbleManager.Rumble(pullRumble, rumbleTarget, false);
                _isRumbling = true;
                _rumbleStartTime = Time.time;
            }

            if (_isRumbling)
            {
                if (Time.time > _rumbleStartTime + 15f)
                {
                    RumbleManager.StopRumble(pullRumble, rumbleTarget);
                    RumbleManager.Rumble(pullRumble, rumbleTarget, false);
                }
                var playerPos = Globals.player.transform.position;
                // The rumble source moves from 10 units above the player at zero force down to the
                // player at force 1. For example, a force of 0.5 puts it 5 units above.
                rumbleTarget.transform.position = Vector3.Lerp(playerPos + Vector3.up * 10, playerPos, GetCurrentPullStrength());
            }

            if (GetCurrentPullStrength() > pullForceToBreak)
            {
                if (_pullPhysicsOrb.GetSameDirFrac() > 0f)
                {
                    _pullTimer += Time.deltaTime;
                }
                else
                {
                    //decrease at a higher rate when no pull force is being applied
                    _pullTimer -= Time.deltaTime * 10f;
                }

                // For example, with pullDurationToSnap at 2, two seconds of aligned pull above the
                // threshold snap the orb. A single frame without aligned pull removes about ten
                // frames of progress.
                if (_pullTimer > pullDurationToSnap)
                {
                    OhSnap();
                }
            }
            else
            {
                _pullTimer = 0f;
            }
            
            // Timer is kept from going below zero.
            _pullTimer = Mathf.Max(0f, _pullTimer);
            
            if (_playerHasPuller)
            {
                _paramOrbAttach.Set(GetSnapProgress());
            }
        }

        private void OhSnap()
        {
            if (snapRumble != null)
            {
                RumbleManager.Rumble(snapRumble, gameObject, false);
            }
            
            if (pullRumble != null)
            RumbleManager.StopRumble(pullRumble, rumbleTarget);
            _isRumbling = false;
            
            // Listeners run before the pull is disabled; CloakBossWall hides itself in response.
            OnSnap?.Invoke();
            
            _pullPhysicsOrb.DisablePull();
            _isCollected = true;
            _playerHasPuller = false;
            _timer = 0f;
            _pullTimer = 0f;
            
            if (snapParticles != null)
            {
                var orbPos = transform.position;
                var orbPos2 = _pullPhysicsOrb.pullOrb.transform.position;
                // The particles sit halfway between this object and pullOrb, facing toward
                // pullOrb.
                snapParticles.transform.position = (orbPos + orbPos2) / 2f;
                snapParticles.transform.rotation = Quaternion.LookRotation(orbPos2 - orbPos, Vector3.up);

                snapParticles.Play(true);

            }
            
        }

        float GetCurrentPullStrength()
        {
            return _pullPhysicsOrb.GetPullbackForce();
        }

        public float GetTimeToBreak()
        {
            // Seconds of aligned pull still needed; this equals the full duration while idle.
            return pullDurationToSnap - _pullTimer;
        }

        private float GetSnapProgress()
        {
            // Progress from 0 to 1 that feeds the attach audio's progress parameter.
            return _pullTimer / pullDurationToSnap;
        }

        public bool GetIsPulling()
        {
            return _pullPhysicsOrb.GetSameDirFrac() > 0.95f;
        }
    }
}
