/*
 * Runs the bullet orb's aim, charge and shoot cycle each frame while the ability is unlocked and
 * the bullet orb is carried. Pressing the warp button while the ability is active freezes the
 * player, takes a bullet from the fixed pool and starts aiming; releasing fires if the button was
 * held past the charge duration and otherwise cancels. Aim comes from move input snapped to eight
 * directions, with gamepad assist toward targets and a short diagonal hold for other input, and is
 * softened for the aim marker. After a shot the player stays frozen for the stun duration before
 * control returns.
 */
using System;
using BitCode;
using UnityEngine;

namespace Gameplay.OrbAndAbilities
{
    public class BulletAbility : MonoBehaviour
    {
        public Orb bulletOrb;
        public float aimInputThreshold = 0.5f;

        public BulletAbilityAimMarker aimMarker;

        /// <summary>
        /// Fixed pool reused by GetOldestBullet; Start reads index 0, so it needs at least one
        /// entry.
        /// </summary>
        public Bullet[] _bullets;

        private bool _aimIsRotating;
        private Vector3 _orbitPos;
        private Bullet _currentBullet;
        private bool _isAbilityActive;
        private bool _isCharging;
        private bool _shootButtonActive;
        private bool _isAiming;
        private float _chargeTimer;
        private bool _didPlayShootAnimation;
        public float bulletShootAnimationDelay;
        private bool _waitToRegainControl;
        private int _currentBulletIndex;
        private float _shootTime;
        private float _shootStunDuration = 0.5f;
        private float _chargeDuration = .25f;
        private float _aimStartTime;
        /// <summary>
        /// Starts large, so anything reading it before the first shot sees a long time since
        /// firing.
        /// </summary>
        private float _timeSinceBulletFired = 1000;

        public bool canHitPlayerOrb;

        [Space]
        public RumbleSettings rumbleCharge;
        public RumbleSettings rumbleShoot;

        public delegate void BulletAbilityEvent();
        public event BulletAbilityEvent bulletFired;

        private Vector3 _aimDirection;
        public Bullet currentBullet => _currentBullet;

        BulletAbilityBulletTarget[] _aimTargets;
        private bool _autoAimActive;
        private bool isAbilityUnlocked;

        public bool IsAiming => _isAiming;

        private Vector3 _softAim;
        private Vector3 _lastInputDirection;
        private Vector3 _lastDiagonalInput;
        private float _diagonalTime;

        bool withinMiniGameZone;

        private void Awake()
        {
            Globals.bulletAbility = this;
        }

        void Start()
        {
            aimMarker.Init(bulletOrb.transform);
            _currentBullet = _bullets[_currentBulletIndex];
            SetAimMarker();
            aimMarker.SetActive(false);
            aimMarker.gameObject.SetActive(false);
        }

        public bool IsAbilityUnlocked()
        {
            return isAbilityUnlocked;
        }

        public void Unlock()
        {
            isAbilityUnlocked = true;
        }

        public Bullet GetBulletFromCollider(Collider coll)
        {
            for (int i = 0; i < _bullets.Length; i++)
            {
                if (_bullets[i].GetCollider() == coll)
                {
                    return _bullets[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Eases the softened aim toward _aimDirection by deltaTime × 25 per call, about 0.42 of
        /// the remaining angle at 60 fps. It turns the player to face that aim only while the
        /// bullet orb is being carried.
        /// </summary>
        public void SetAimMarker()
        {
            _softAim = Vector3.Slerp(_softAim, _aimDirection, Time.deltaTime * 25);
            _softAim = _softAim.normalized;

            aimMarker.SetAimDirection(_softAim);

            if (_softAim != Vector3.zero && Globals.player != null && Globals.player.GetCarriedOrb() == bulletOrb)
            {
                Globals.player.SetDesiredLookAt(Globals.player.transform.position + _softAim);
            }
        }

        void Update()
        {
            // Counts even while the ability is locked or the orb is not carried.
            _timeSinceBulletFired += Time.deltaTime;

            if (!IsAbilityUnlockedAndOrbCarried()) return;

            aimMarker.SetIsUnlocked(true);

            _orbitPos = bulletOrb.PullOrbGFX.transform.position;
            // Holding the button counts only while SetIsActive has enabled the ability.
            _shootButtonActive = PlayerInput.GetWarpButton() && _isAbilityActive;

            // _waitToRegainControl blocks a new charge during the post-shot stun.
            if (_shootButtonActive && !_isAiming && !_waitToRegainControl)
            {
                StartCharge();
                _aimStartTime = Time.time;
                Globals.player.Freeze();
                _isAiming = true;
                _waitToRegainControl = false;
            }

            if (_isAiming)
            {
                _autoAimActive = PlayerInput.GetMoveInput().magnitude >= aimInputThreshold;
                if (GetSnappedPlayerAim().magnitude > 0)
                    _aimDirection = GetSnappedPlayerAim();
                SetAimMarker();
                // The charge fills linearly over _chargeDuration, and Mathf.Lerp clamps it: 0.125
                // s in gives 0.5, and anything past 0.25 s gives 1.
                SetChargedAmount(Mathf.Lerp(0, 1, (Time.time - _aimStartTime) / _chargeDuration));
            }

            if (!_shootButtonActive && _isAiming)
            {
                // Held longer than _chargeDuration fires; shorter presses cancel without firing.
                if (Time.time - _chargeDuration > _aimStartTime)
                {
                    Shoot(true);
                    Globals.player.playerAnimation.SetShootTrigger();
                    _waitToRegainControl = true;
                    aimMarker.SetIsInUse(true);
                }
                else
                {
                    RumbleManager.StopRumble(rumbleCharge, bulletOrb.gameObject);
                    _currentBullet.CancelCharge();
                    Globals.player.playerAnimation.BulletOrbCancelCharge();
                }

                aimMarker.Charge(0);

                // After a shot the player stays frozen; the check below unfreezes once
                // _shootStunDuration has passed since _shootTime.
                if (!_waitToRegainControl)
                {
                    Globals.player.UnFreeze();
                }
                _isAiming = false;
            }

            if (_waitToRegainControl && Time.time > _shootTime + _shootStunDuration)
            {
                _waitToRegainControl = false;
                Globals.player.UnFreeze();
            }
        }

        /// <summary>
        /// The carried orb is converted to bool first, so with no orb the check stops there.
        /// </summary>
        private bool IsAbilityUnlockedAndOrbCarried()
        {
            return (Globals.player.GetCarriedOrb() &&
                    Globals.player.GetCarriedOrb().IsAbilityUnlocked() &&
                    Globals.player.GetCarriedOrb().orbAbility == OrbAbility.OrbAbilityTypes.Bullet);
        }

        public void SetAimAssistTargets(BulletAbilityBulletTarget[] targets)
        {
            _aimTargets = targets;
        }

        /// <summary>
        /// Below the input threshold the last snapped direction is reused, so letting go of the
        /// stick keeps the aim. The direction is rounded to the nearest multiple of 45°: input (1,
        /// 0, 0.2), about 79° right of forward, rounds to 90° and yields (1, 0, 0).
        /// </summary>
        private Vector3 GetSnappedPlayerAim()
        {
            var moveInput = PlayerInput.GetMoveInput();

            if (moveInput.magnitude < aimInputThreshold)
            {
                moveInput = _lastInputDirection;
            }

            moveInput.Normalize();

            var inputToUse = moveInput;

            if (_autoAimActive)
            {
                inputToUse = GetBestAimDirection(moveInput);
            }

            var dir = Quaternion.AngleAxis((int)(Mathf.Round(Vector3.SignedAngle(inputToUse, Vector3.forward, Vector3.up) / 45) * 45), Vector3.down) * Vector3.forward;

            #region diagonal aim fix
            if (!PlayerInput.isGamePadInput)
            {
                const float diagonalTimeThreshold = 0.2f;
                const float diagonalChargeTimeThreshold = 0.1f;
                // Snapped directions have components of 0, ±0.707 or ±1, so both above 0.7 means
                // one of the four diagonals.
                if (Mathf.Abs(dir.x) > 0.7f && Mathf.Abs(dir.z) > 0.7f)
                {
                    _diagonalTime = Time.time;
                    _lastDiagonalInput = dir;
                }
                //keep the last diagonal for 200 ms when not charging, 100 ms while charging
                if (Time.time < _diagonalTime + diagonalTimeThreshold && !PlayerInput.GetWarpButton())
                {
                    dir = _lastDiagonalInput;
                }
                else if (Time.time < _diagonalTime + diagonalChargeTimeThreshold && PlayerInput.GetWarpButton())
                {
                    dir = _lastDiagonalInput;
                }
            }            
            #endregion

            // Stored even while the stick is idle, so the next below-threshold call returns this
            // same direction.
            _lastInputDirection = dir;

            return dir;
        }

        /// <summary>
        /// Aim assist that applies to gamepad input only. Among active targets it picks the
        /// flattened direction with the highest dot product against the input, starting from 0.707
        /// so only targets within 45° qualify; with no qualifying target the input comes back
        /// unchanged, and the caller still snaps the result to 45°.
        /// </summary>
        private Vector3 GetBestAimDirection(Vector3 inputDirection)
        {
            if (_aimTargets == null)
            {
                return inputDirection;
            }

            Vector3 bestDir = inputDirection;
            if (!PlayerInput.isGamePadInput) return bestDir;

            var minDot = .707f;

            foreach (BulletAbilityBulletTarget target in _aimTargets)
            {
                if (target.GetIsAimActive())
                {
                    var dir = (target.transform.position - Globals.player.transform.position).Flattened().normalized;
                    var dot = Vector3.Dot(inputDirection.normalized, dir);
                    if (dot > minDot)
                    {
                        minDot = dot;
                        bestDir = dir;
                    }
                }
            }

            return bestDir;
        }

        /// <summary>
        /// Seeds the aim from the player's look direction, so an idle stick aims where the player
        /// faces. A turret charge skips the player animation and rumble but still takes and
        /// positions a pool bullet.
        /// </summary>
        public void StartCharge(bool turretCharge = false)
        {
            _autoAimActive = false;
            _lastInputDirection = Globals.player.GetLookDir().normalized;
            _softAim = _lastInputDirection;
            _aimDirection = GetSnappedPlayerAim();
            SetAimMarker();

            if (!turretCharge)
            {
                Globals.player.playerAnimation.BulletOrbStartCharge();
                RumbleManager.Rumble(rumbleCharge, bulletOrb.gameObject, false);
            }

            _currentBullet = GetOldestBullet();
            _currentBullet.transform.position = aimMarker.transform.position;
            _currentBullet.StartCharge(turretCharge);
            _currentBullet.LateActivateParticles();
        }

        public void StopCharge()
        {
            RumbleManager.StopRumble(rumbleCharge, bulletOrb.gameObject);
            aimMarker.Charge(0);
        }

        public void CancelCharge()
        {
            Globals.player.playerAnimation.BulletOrbCancelCharge();
            RumbleManager.StopRumble(rumbleCharge, bulletOrb.gameObject);
            aimMarker.Charge(0);
            _currentBullet.CancelCharge();
            _isAiming = false;
        }

        /// <summary>
        /// Sets the raw aim and points the marker directly; _softAim is untouched, so the next
        /// SetAimMarker eases from its old value.
        /// </summary>
        public void SetAimDirection(Vector3 shootDirection)
        {
            _aimDirection = shootDirection;
            aimMarker.SetAimDirection(_aimDirection);
        }

        public Vector3 GetAimDirection()
        {
            return _aimDirection;
        }

        /// <summary>
        /// Keeps the charging bullet on the marker and facing the aim.
        /// </summary>
        public void SetChargedAmount(float amount)
        {
            aimMarker.Charge(amount);
            _currentBullet.transform.position = aimMarker.transform.position;
            _currentBullet.transform.rotation = Quaternion.LookRotation(_aimDirection);
        }

        public float GetTimeSinceBulletFired()
        {
            return _timeSinceBulletFired;
        }

        public void SetWithinBulletBulletMiniGameZone(bool b)
        {
            withinMiniGameZone = b;
        }

        /// <summary>
        /// A player shot keeps the marker's horizontal position but sits 1.77 units above the
        /// player's transform height; other callers fire from the marker as is. Bullets fly 1.25
        /// times faster inside the mini-game zone, and _shootTime set here starts the post-shot
        /// stun checked in Update.
        /// </summary>
        public void Shoot(bool isPlayerShooting = false)
        {
            _timeSinceBulletFired = 0;

            if (isPlayerShooting)
            {
                var targetPos = aimMarker.transform.position;
                targetPos.y = Globals.player.transform.position.y + 1.77f;
                _currentBullet.transform.position = targetPos;
            }
            else
            {
                _currentBullet.transform.position = aimMarker.transform.position;
            }

            _currentBullet.Fire(_aimDirection, null, bulletOrb.GetParentUniverse());

            if (!withinMiniGameZone)
                _currentBullet.SetDynamicFlySpeedScale(1f);
            else
                _currentBullet.SetDynamicFlySpeedScale(1.25f);

            RumbleManager.Rumble(rumbleShoot, bulletOrb.gameObject, false);
            _shootTime = Time.time;
            StopCharge();
            bulletFired?.Invoke();
        }

        /// <summary>
        /// Returns the first idle bullet, and only when none is idle recycles the one with the
        /// longest fly time. For example, fly times 0.4, 1.2 and 0.9 pick the second, and an empty
        /// pool returns null.
        /// </summary>
        private Bullet GetOldestBullet()
        {
            float maxTime = float.MinValue;
            Bullet oldestBullet = null;

            foreach (var bullet in _bullets)
            {
                if (bullet.IsInIdleState()) // Found bullet in the pool
                {
                    return bullet;
                }

                if (bullet.GetFlyTime() > maxTime) // Search for the oldest bullet
                {
                    maxTime = bullet.GetFlyTime();
                    oldestBullet = bullet;
                }
            }

            return oldestBullet; // Found no unused bullets, return oldest one instead
        }

        /// <summary>
        /// Gates whether the warp button starts a charge in Update.
        /// </summary>
        public void SetIsActive(bool state)
        {
            SetAimMarker();
            _isAbilityActive = state;
        }

        public void SetSwitchAudioPlayAllowance(bool b)
        {
            foreach (var bullet in _bullets)
            {
                bullet.SetAllowSwitchSound(b);
            }
        }
    }
}
