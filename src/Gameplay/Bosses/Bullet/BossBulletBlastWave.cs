/*
 * Expands a blast ring that pushes the dash orb away from its centre. Init places the ring, sets a
 * 20-unit blast lasting 0.3 seconds from a starting radius of 5, clears isReady, activates the
 * object and plays its particles. FixedUpdate grows the radius and pushes the orb while the blast
 * lasts. SetDone deactivates the object and sets isReady when the particles die or no orb is
 * assigned; Start also calls SetDone, so the wave begins idle.
 */
using UnityEngine;

namespace Gameplay.Bosses.Bullet
{
	public class BossBulletBlastWave : MonoBehaviour
    {
        public ParticleSystem particles;

        private float _blastSize;
        private float _blastDuration;
        public float blastForce;
		
		private float _timer;
		private BossBulletDashOrb _dashOrb;
        private float _initialBlastRadius;
        public GameObject ringObject;
        private BossBulletStateChase _bossBullet;

        public bool isReady { get; private set; }

        //DEBUG:
        public bool debugLooping;
        public BossBulletDashOrb debugDashOrb;
        public BossBulletStateChase debugBoss;

        private void Start()
        {
            SetDone();
        }

        public void Init(BossBulletDashOrb dashOrb, BossBulletStateChase bulletBoss, Vector3 position)
        {
            transform.position = position;
            _blastSize = 20f;
            // With _blastSize at 20, the duration is max(0.1, 0.3 * 1) = 0.3 seconds.
            _blastDuration = Mathf.Max(0.1f, 0.3f * (_blastSize / 20f));
            _dashOrb = dashOrb;
            _initialBlastRadius = _blastSize / 4f;
            _bossBullet = bulletBoss;
            _timer = 0;
            isReady = false;

            gameObject.SetActive(true);
            particles.Play();
        }
		
		private void FixedUpdate()
		{
			if (_dashOrb == null && !debugLooping)
			{
				SetDone();
				return;
			}

            _timer += Time.deltaTime;
            // The radius grows from 5 to 20 over the duration, and because Lerp clamps it stays at
            // 20 afterwards.
            float currentRadius = Mathf.Lerp(_initialBlastRadius, _blastSize, _timer / _blastDuration);

            bool pushOrb = _timer < _blastDuration;

            Vector3 vecToOrb = _dashOrb.transform.position - transform.position;
            
            if (pushOrb)
            {
                // There is no push while the orb's flat velocity points back toward the centre
                // within about 60 degrees, that is, a dot above 0.5.
                if (Vector3.Dot(_dashOrb.DashVelocity.Flattened().normalized, -vecToOrb.Flattened().normalized) > 0.5f)
                {
                    pushOrb = false;
                }
            }

            if (vecToOrb.magnitude < currentRadius && pushOrb)
            {
                vecToOrb.y = 0;
                // Push strength rises from 0 at currentRadius - 2 to 1 at currentRadius / 3.5.
                // With radius 20, an orb 10 units away gets (10-18)/(5.71-18), about 0.65.
                float lerpMagValue = Mathf.InverseLerp(currentRadius - 2f, currentRadius / 3.5f, vecToOrb.magnitude);
                Vector3 pushVelocity = vecToOrb.normalized * (blastForce * lerpMagValue);
                
                float aimDot = Vector3.Dot(pushVelocity.normalized, (_bossBullet.levelHandler.transform.position - _dashOrb.transform.position).normalized);
                //If the push force is opposite the boss direction, reduce its power when far from the boss
                pushVelocity *= Mathf.Lerp(1f, (aimDot + 1f) / 2, Mathf.InverseLerp(25f, 35f, (_bossBullet.levelHandler.transform.position - _dashOrb.transform.position).magnitude));

                if (_bossBullet.playerCaughtInWave)
                {
                    pushVelocity.y = 0;
                }

                if (Globals.player.IsOnGround)
                {
                    pushVelocity.y = 0;
                }

                _dashOrb.Push(transform.position, pushVelocity);
            }

            if (!particles.IsAlive())
            {
                SetDone();
            }
        }

        private void SetDone()
        {
            gameObject.SetActive(false);
            isReady = true;
        }
    }
}
