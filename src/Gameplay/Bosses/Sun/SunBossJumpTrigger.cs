/*
 * An orbiting jump pad. When the player's collider enters the trigger, the pad registers itself as
 * the player's currentJumpTrigger and switches to Inside, and it can jump automatically after
 * autoJumpDelay. Jump gives the player upward velocity, reduces their horizontal velocity and
 * starts a cooldown measured against Time.timeSinceLevelLoad. Each frame Update shows readiness
 * through the particle emission colour and squashes scaleHolder by cooldown progress. Enabling
 * grows the pad from zero over 0.5 s and adds it to the arena's jumpTriggers list, while
 * SetShrinkState stops emission and shrinks it over 0.75 s.
 */
using UnityEngine;

namespace Gameplay.Bosses.Sun
{
    public class SunBossJumpTrigger : SunBossObstacle
    {
		[Header("--- Setup ---")]
        public CollisionEvents trigger;
        public ParticleSystem particles;
        public Transform scaleHolder;
        public AnimationCurve scaleCurve;
        public Renderer ringRenderer;
        public Material ringInsideMaterial;

		[Header("--- Idle ---")]
        public float idleParticleStartSize = 0.12f;
        public float particleIdleSpeed = 0.3f;

		[Header("--- Inside ---")]
        public float insideParticleStartSize = 0.23f;
        public float particleInsideSpeed = 1.0f;

        /// <summary>
        /// Upward velocity that Jump passes to AddVelocity together with verticalVelocityScale.
        /// </summary>
        public float jumpAmount = 5.0f;
        public float coolDownDuration = 1;
        public bool autoJump = false;
        public float autoJumpDelay = 0.1f;
        public float verticalVelocityScale = 0.5f;
        /// <summary>
        /// Jump passes the negated horizontal velocity scaled by this to AddVelocityHorizontal; the
        /// default of 0 passes zero.
        /// </summary>
        public float horizontalVelocityBreakFactor = 0;

        /// <summary>
        /// 0 is white, shown when idle and ready, and 1 is green; the previous value lets the
        /// material be updated only when the fraction changes.
        /// </summary>
        private float currentColorFraction = 0.0f;
        private float previousColorFraction = 0.0f;
        private Material particlesMaterialInstance;

        /// <summary>
        /// The jump is allowed once level time passes this; it starts at 0, so the pad is ready at
        /// once.
        /// </summary>
        private float jumpReadyTime;

        private float autoJumpTimer;
        private float scaleTimer;
	    private float stateTimer;
	    private Material ringMaterial;

	    [ReadOnly]
	    public State state = State.Unknown;
        public enum State
        {
            Unknown,
            Idle,
            Inside,
            Shrink,
        }

        private void Awake()
        {
	        base.Awake();

	        trigger.OnTriggerEnterEvent += TriggerEnter;
            trigger.OnTriggerExitEvent += TriggerExit;

            var particleRenderer = particles.GetComponent<Renderer>();
            // A private copy, so colour changes affect only this pad's particles and not other
            // renderers using the asset; OnDestroy releases it.
            particlesMaterialInstance = new Material(particleRenderer.sharedMaterial);
            particlesMaterialInstance.SetColor("_BaseColor", Color.white);
            particleRenderer.sharedMaterial = particlesMaterialInstance;

	        // The original ring material, restored whenever the pad leaves Inside.
	        ringMaterial = ringRenderer.sharedMaterial;
		}

        private void OnDestroy()
        {
            if (particlesMaterialInstance) Destroy(particlesMaterialInstance);
        }

        private void OnEnable()
        {
            transform.localScale = Vector3.zero;
            scaleTimer = 0;

            var emission = particles.emission;
            // Emission is turned back on because SetShrinkState turns it off.
            emission.enabled = true;

            SunBossArenaHandler.jumpTriggers.Add(this);

            SetIdleState();
        }

        private void OnDisable()
        {
            SunBossArenaHandler.jumpTriggers.Remove(this);
        }

        private void SetIdleState()
        {
            if (particles)
            {
                particles.gameObject.SetActive(true);
                var particleVelocity = particles.velocityOverLifetime;
                particleVelocity.speedModifierMultiplier = particleIdleSpeed;

                var particleMain = particles.main;
                particleMain.startSize = idleParticleStartSize;
            }
            ringRenderer.sharedMaterial = ringMaterial;
            state = State.Idle;
        }
        private void IdleState()
        {
        }

        private void SetInsideState()
        {
            if (particles)
            {
                particles.gameObject.SetActive(true);
                var particleVelocity = particles.velocityOverLifetime;
                particleVelocity.speedModifierMultiplier = particleInsideSpeed;

                var particleMain = particles.main;
                particleMain.startSize = insideParticleStartSize;
            }
            ringRenderer.sharedMaterial = ringInsideMaterial;
            autoJumpTimer = 0;
            state = State.Inside;
        }
        private void InsideState()
        {
            if (autoJump)
            {
                autoJumpTimer += Time.deltaTime;
                // Jump checks the cooldown itself, and the timer is not reset, so while the player
                // stays inside the pad jumps after the delay and then again each time the cooldown
                // ends.
                if (autoJumpTimer > autoJumpDelay) Jump();
            };
        }

        public void SetShrinkState()
        {
            if (particles)
            {
                var emission = particles.emission;
                emission.enabled = false;
            }
            ringRenderer.sharedMaterial = ringMaterial;
            stateTimer = 0;
            state = State.Shrink;
        }
        private void ShrinkState()
        {
            stateTimer += Time.deltaTime;
            // Shrinks over 0.75 s; Lerp clamps, so the pad then stays at zero in Shrink.
            float animationTime = stateTimer / 0.75f;
            transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, animationTime);
        }
        private void Update()
        {
            UpdateOrbit();

            switch (state)
            {
                case State.Idle:
                    IdleState();
                    break;

                case State.Inside:
                    InsideState();
                    break;

                case State.Shrink:
                    ShrinkState();
                    break;
            }

            // Fades to white at 4 per second, taking 0.25 s, and to green at 8 per second, taking
            // 0.125 s.
            if (state == State.Idle && IsJumpReady())
            {
                if (currentColorFraction > 0) currentColorFraction = Mathf.MoveTowards(currentColorFraction, 0, Time.deltaTime * 4);
            }
            else
            {
                if (currentColorFraction < 1) currentColorFraction = Mathf.MoveTowards(currentColorFraction, 1, Time.deltaTime * 8);
            }

            if (currentColorFraction != previousColorFraction)
            {
                particlesMaterialInstance.SetColor("_EmissionColor", Color.Lerp(Color.white, Color.green, currentColorFraction));
                previousColorFraction = currentColorFraction;
            }

            // Grows from zero to full size over the first 0.5 s after an enable.
            if (scaleTimer < 0.5f)
            {
                scaleTimer += Time.deltaTime;
                float stateTime = scaleTimer / 0.5f;
                transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, stateTime);
            }

            // Cooldown progress runs from 0 just after a jump to 1 when ready; with a cooldown of
            // 1 and a jump at 10 s, it is 0.25 at 10.25 s. Before any jump it clamps to 1, and y
            // is kept at 1.
            float fraction = Mathf.Clamp01(1 - (jumpReadyTime - Time.timeSinceLevelLoad) / coolDownDuration);
            var newScale = Vector3.one * scaleCurve.Evaluate(fraction);
            newScale.y = 1;
            scaleHolder.localScale = newScale;
        }

        public void Jump()
        {
            if (!IsJumpReady()) return;
            jumpReadyTime = Time.timeSinceLevelLoad + coolDownDuration;

            var player = SunBossArenaHandler.Instance.player;
            player.AddVelocity(Vector3.up * jumpAmount, verticalVelocityScale);

            var horizontalVelocity = player.GetVelocityHorizontal() * horizontalVelocityBreakFactor;
            player.AddVelocityHorizontal(-horizontalVelocity);
        }

        public bool IsJumpReady()
        {
            return Time.timeSinceLevelLoad > jumpReadyTime;
        }

        private void TriggerEnter(Collider coll)
        {
            // A shrinking pad can no longer be entered, and leaving it keeps it shrinking.
            if (coll != Globals.player.collider || state == State.Shrink) return;

            // Registers this pad with the player movement before switching to Inside.
            SunBossArenaHandler.Instance.player.currentJumpTrigger = this;
            SetInsideState();
        }

        private void TriggerExit(Collider coll)
        {
            if (coll != Globals.player.collider || state == State.Shrink) return;

            // Leaving the pad restores the idle particles and the original ring material.
            SetIdleState();
        }
    }
}
