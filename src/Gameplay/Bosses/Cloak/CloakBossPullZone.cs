/*
 * Pulls the player horizontally toward the zone's centre while it is active. It does this by
 * registering itself as the player's forced moving ground and rewriting its inherited velocity
 * every frame. SetActiveState(true) attaches the player, restarts the timer and plays the
 * particles. Update then ramps an effect factor, samples playerPullCurve by how close the player
 * is, optionally cuts the pull when an obstacle ray hits, and adds the pull orb's ground velocity
 * while the player carries that orb. After activeDuration seconds the zone switches itself off,
 * and the player's forced ground passes to the pull orb or is cleared.
 */
using UnityEngine;

namespace Gameplay.Bosses.Cloak
{
    public class CloakBossPullZone : MovingGround
    {
        public float size;

        public float maxPullForce;

        private bool _hasPlayer;
        private CloakBossArenaHandler _cloakBossArenaHandler;

        public float activeDuration;
        private float _timer;
        public AnimationCurve playerPullCurve;
        public LayerMask obstacleLayer;
        private bool _isActive;
        public ParticleSystem[] particleSystems;
        /// <summary>
        /// Ramp factor that moves by at most Time.deltaTime per frame toward 1 while the player is
        /// attached, so a full ramp takes one second (0.5 after half a second).
        /// </summary>
        private float _effectAmount;
        public bool objectsObstructPull;
        /// <summary>
        /// 1 when the path to the player is clear and 0 when the obstacle ray hits; AddPlayer
        /// resets it to 1.
        /// </summary>
        private float _obstructedAmount = 1f;

        public PullPhysicsOrb pullPhysicsOrb;

        public void Init(CloakBossArenaHandler arenaHandler)
        {
            _cloakBossArenaHandler = arenaHandler;
        }

        private void AddPlayer()
        {
            Globals.player.SetForcedCustomMovingGround(this);
            _obstructedAmount = 1f;
            _hasPlayer = true;
        }

        private void RemovePlayer()
        {
            // Update calls this on every inactive frame, so the guard limits the hand-off of the
            // player's forced ground to once per deactivation.
            if (!_hasPlayer) return;
            _hasPlayer = false;
            // If the player holds the pull orb, the orb becomes the forced ground so its pull
            // continues after this zone lets go.
            if (Globals.player.GetCarriedOrb() == pullPhysicsOrb.pullOrb)
            {
                Globals.player.SetForcedCustomMovingGround(pullPhysicsOrb);
            }
            else
            {
                Globals.player.SetForcedCustomMovingGround(null);
            }
        }

        private void Update()
        {
            if (!_isActive)
            {
                RemovePlayer();
                return;
            }
            _effectAmount = Mathf.MoveTowards(_effectAmount, _hasPlayer ? 1 : 0, Time.deltaTime);
            _timer += Time.deltaTime;
            if (_timer > activeDuration)
            {
                // The rest of this frame's pull is still computed after switching off; the next
                // frame takes the inactive branch.
                SetActiveState(false);
            }
            
            // Until Init supplies an arena handler, the timer runs but no pull velocity is
            // written.
            if (_cloakBossArenaHandler == null) return;

            float playerDist = Vector3.Distance(transform.position.Flattened(), Globals.player.transform.position.Flattened());

            if (objectsObstructPull)
            {
                var pos = transform.position;
                var playerDir = Globals.player.transform.position - pos;
                playerDir.y = 0;
                // The ray starts one unit up and one unit toward the player and is as long as the
                // flat distance. Any hit on obstacleLayer, including a trigger, counts as blocked.
                bool sawPlayer = Physics.Raycast(new Ray(pos + Vector3.up + playerDir.normalized, playerDir.normalized),
                    out RaycastHit hit, playerDir.magnitude, obstacleLayer, QueryTriggerInteraction.Collide);
                _obstructedAmount = sawPlayer ? 0 : 1;
            }
            
            Vector3 pullDirection = (transform.position.Flattened() - Globals.player.transform.position.Flattened()).normalized;
            // InverseLerp(size, 0, dist) gives 0 at the rim and 1 at the centre. For example, with
            // size 10 and the player 4 away, the curve is sampled at 0.6 and then scaled by
            // maxPullForce.
            float pull = playerPullCurve.Evaluate(Mathf.InverseLerp(size, 0f, playerDist)) * maxPullForce;
            velocity = pullDirection * (pull * _effectAmount * _obstructedAmount);

            if (Globals.player.GetCarriedOrb() == pullPhysicsOrb.pullOrb)
            {
                velocity += pullPhysicsOrb.GetGroundVelocity();
            }
        }

        public void SetActiveState(bool state)
        {
            if (state)
            {
                AddPlayer();
                _timer = 0f;
                foreach (var ps in particleSystems)
                {
                    ps.Play();
                }
            }
            else
            {
                RemovePlayer();
                foreach (var ps in particleSystems)
                {
                    ps.Stop();
                }
            }
            _isActive = state;
        }
    }
}
