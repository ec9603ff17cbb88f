/*
 * An orbiting arena hazard that knocks the player away on contact, with behaviour set by its Type.
 * If a pillar is assigned, each enable runs Warning, Rising and then Danger, and the pillar stays
 * up until SetLoweringState lowers it to Inactive; without a pillar the hazard is live at once.
 * Contact comes either from the trigger's enter event or, when radialTriggerSize is not negative,
 * from a ring test in FixedUpdate. Both routes call Impact, which finds a reflection normal,
 * builds a push and hands it to the arena handler's DamagePlayer. Non-permanent instances stay in
 * the shared SunBossArenaHandler.dangers list while enabled.
 */
using UnityEngine;

namespace Gameplay.Bosses.Sun
{
    public class SunBossDanger : SunBossObstacle
    {
        [Header("--- Setup ---")]
        public CollisionEvents trigger;
        public Transform visuals;
        public Transform pillarHolder;
        public Transform pillarDown;
        public Transform pillarUp;
        public GameObject pillarWarning;
        public AnimationCurve riseCurve;
        public AnimationCurve lowerCurve;


		[Space]
        public Vector3 angularSpeed = Vector3.zero;
        /// <summary>
        /// Permanent dangers are never added to the arena handler's dangers list.
        /// </summary>
        public bool permanentDanger = false;

        [Space]
        public float warningDuration = 1;
        [Space]
        public float riseDuration = 2;
        /// <summary>
        /// The warning marker is hidden once rise time passes this value; with the defaults it
        /// disappears 0.3 s before the pillar is fully up.
        /// </summary>
        public float riseWarningDuration = 1.7f;
        [Space]
        public float lowerDuration = 2;


        [Space]
        public float reflectForceFactor = 2;
        public float reflectForceMin = 17;
        public float reflectForceMax = 45;
        
        [Space]
        public float forceVertical = 15;
        public float angularForce = 1300;
        public float horizontalFriction = 4;

        [Space]
        public bool collisionRequired = true;

        [Space]
        public float radialTriggerSize = -1;
        public float radialDangerRadius = -1;

        [Space]
        public float minimumImpact = 28;
        public float velocityForceFactor = 5;
        public float maxImpactAngleDifference = 55;

        private Collider triggerCollider;
        /// <summary>
        /// The hazard's own world velocity, measured from frame-to-frame positions while it orbits
        /// and added to the push in Impact.
        /// </summary>
        private Vector3 velocity;
        private Vector3 previousPos;

        private float stateTimer;
        /// <summary>
        /// Used for edge detection so the ring test fires once per entry into the band.
        /// </summary>
        private bool previousPlayerInside;

        [Space]
        public float airThreshold = 1.2f;
        public float playerSpeedThreshold = 10;

	    [Space]
        public Type type = Type.Kill;

        public enum State
        {
            Inactive,
            Warning,
            Rising,
            Danger,
            Lowering,
        }
        private State state = State.Inactive;

        public enum Type
        {
            Kill,
            Stun,
            Push,
        }

        protected override void Awake()
        {
            // The warning marker starts hidden.
            if (pillarWarning) pillarWarning.SetActive(false);

	        base.Awake();

	        if (trigger)
	        {
		        // Entering the trigger calls Impact; the collider is kept so Impact can raycast
		        // against it.
		        trigger.OnTriggerEnterEvent += TriggerEnter;
		        triggerCollider = trigger.GetComponent<Collider>();
			}
	    }

	    private void OnEnable()
        {
            if (!permanentDanger) SunBossArenaHandler.dangers.Add(this);

            // Each enable restarts the pillar sequence from Warning.
            if (pillarHolder) SetWarningState();
            else SetDangerState();
        }

        private void OnDisable()
        {
            if (!permanentDanger) SunBossArenaHandler.dangers.Remove(this);
        }
        private void SetInactiveState()
        {
            // Parks the pillar down and hidden; Update never leaves Inactive on its own.
            pillarHolder.transform.position = pillarDown.position;
            pillarWarning.SetActive(false);
            pillarHolder.gameObject.SetActive(false);
            state = State.Inactive;
        }
        private void InactiveState()
        {
		}

        private void SetWarningState()
        {
            pillarWarning.SetActive(true);
            // During Warning only the marker shows; the pillar waits hidden at its down point.
            pillarHolder.transform.position = pillarDown.position;
            pillarHolder.gameObject.SetActive(false);
            stateTimer = 0;
            state = State.Warning;
		}
        private void WarningState()
        {
            stateTimer += Time.deltaTime;
            if (stateTimer > warningDuration) SetRisingState();
        }

        private void SetRisingState()
        {
            pillarHolder.gameObject.SetActive(true);
            stateTimer = 0;
            state = State.Rising;
        }
        private void RisingState()
        {
            stateTimer += Time.deltaTime;

            if (stateTimer > riseWarningDuration && pillarWarning.activeSelf) pillarWarning.SetActive(false);

            float stateTime = stateTimer / riseDuration;
            float curveTime = riseCurve.Evaluate(stateTime);
            // The rise follows riseCurve between the two pivots.
            pillarHolder.transform.position = Vector3.Lerp(pillarDown.position, pillarUp.position, curveTime);

            if (stateTime >= 1)
            {
                // Snaps to the top so the end position does not depend on the curve's final value.
                pillarHolder.transform.position = pillarUp.position;
                SetDangerState();
			}
        }

        private void SetDangerState()
        {
            // Danger does nothing per frame and lasts until SetLoweringState is called.
            state = State.Danger;
		}
        private void DangerState()
        {

        }

		public void SetLoweringState()
        {
            stateTimer = 0;
            state = State.Lowering;
        }
        private void LoweringState()
        {
            stateTimer += Time.deltaTime;

            float stateTime = stateTimer / lowerDuration;
            float curveTime = lowerCurve.Evaluate(stateTime);
            // Lowering follows lowerCurve from the up pivot toward the down pivot.
            pillarHolder.transform.position = Vector3.Lerp(pillarUp.position, pillarDown.position, curveTime);

            if (stateTime >= 1)
            {
                SetInactiveState();
            }
        }

        private void Update()
        {
	        // The visuals spin only when the arena handler exists, because their speed scales with
	        // the boss's orbit speed.
	        if (visuals && SunBossArenaHandler.Instance)
	        {
		        Vector3 orbitAngularSpeed = angularSpeed * SunBossArenaHandler.Instance.boss.orbitSpeedFactor;
		        visuals.Rotate(orbitAngularSpeed * Time.deltaTime);
			}

	        UpdateOrbit();

            switch (state)
            {
                case State.Inactive:
                    InactiveState();
                    break;

                case State.Warning:
                    WarningState();
                    break;

                case State.Rising:
                    RisingState();
                    break;

                case State.Danger:
                    DangerState();
                    break;

                case State.Lowering:
                    LoweringState();
                    break;
            }

            // Velocity is sampled only while orbiting; otherwise it keeps its last value, which is
            // zero if the hazard has never moved.
            if (Mathf.Abs(orbitSpeed) > 0)
            {
                var pos = transform.position;
                velocity = (pos - previousPos) / Time.deltaTime;
                previousPos = pos;
            }
        }

        private void FixedUpdate()
        {
            // A size of exactly zero still runs the test, but the strict band check below can then
            // never be met.
            if (radialTriggerSize < 0) return;
            if (!SunBossArenaHandler.Instance) return;

            var player = SunBossArenaHandler.Instance.player;
            var relativePos = transform.position;
            var relativePlayerPos = (player.GetPlayerPositionFixed() - relativePos).Flattened();
            float distance = relativePlayerPos.magnitude;
            bool playerInside = false;
            // Inside means grounded and within the band; radius 10 and size 1 give 9 < distance <
            // 11.
            if (distance > radialDangerRadius - radialTriggerSize && distance < radialDangerRadius + radialTriggerSize && player.GetPlayerHeight() < airThreshold) playerInside = true;

	        if (playerInside != previousPlayerInside)
	        {
		        // Impact fires on entering the band; leaving only updates the flag.
		        if (playerInside) Impact(player);
		        previousPlayerInside = playerInside;
			}
        }

        public State GetState()
        {
            return state;
        }

        private void TriggerEnter(Collider coll)
        {
            if (coll != Globals.player.collider) return;

            var playerMovement = SunBossArenaHandler.Instance.player;
            Impact(playerMovement);
        }

        public void Impact(SunBossPlayerMovement player)
        {
            Vector3 playerPos = player.GetPlayerPositionFixed();
            Vector3 playerVelocity = player.GetVelocityHorizontal();
            float playerVelocityMag = playerVelocity.magnitude;
            var pos = transform.position;

            // radial
            Vector3 refNormal;
            // The contact point moves to the spot on the ring nearest the player, so the normal
            // pushes inward from inside the ring and outward from outside it.
            if (radialDangerRadius > 0)
            {
                var posToPlayer = (playerPos - pos).Flattened().normalized;
                pos += posToPlayer * radialDangerRadius;

                refNormal = (playerPos - pos).Flattened().normalized;
            }
            else
            {
                Vector3 dir;
                // Slow players are traced toward the hazard centre and fast ones along their full
                // velocity; the ray starts 2 units behind them and reaches 10 units against this
                // trigger only, with a flat centre-to-player direction used on a miss.
                if (playerVelocityMag < playerSpeedThreshold) dir = pos - playerPos;
                else dir = player.GetVelocity();
                Vector3 start = playerPos - dir.normalized * 2;
                var ray = new Ray(start, dir);
                if (triggerCollider.Raycast(ray, out RaycastHit rayHit, 10)) refNormal = rayHit.normal;
                else refNormal = (playerPos - pos).Flattened().normalized;
            }

            // A zero normal, from a player exactly on the contact point, is replaced by a random
            // horizontal direction.
            if (refNormal.magnitude <= 0) refNormal = Random.onUnitSphere.Flattened();

            var velocityFlat = playerVelocity.Flattened();
            float forceAmount = Mathf.Clamp(velocityFlat.magnitude * reflectForceFactor, reflectForceMin, reflectForceMax);
            Vector3 force;
            // Airborne or slow players are pushed straight along the normal; otherwise their flat
            // velocity is reflected off the normal, and a reflection more than
            // maxImpactAngleDifference from the normal is rotated back to exactly that angle, so
            // 80° with a cap of 55° becomes 55°.
            if (player.GetPlayerHeight() > airThreshold || playerVelocityMag < playerSpeedThreshold) force = refNormal * forceAmount;
            else
            {
                var refDir = Vector3.Reflect(velocityFlat, refNormal).normalized;
                if (Vector3.Angle(refNormal, refDir) > maxImpactAngleDifference) refDir = Vector3.RotateTowards(refNormal, refDir, Mathf.Deg2Rad * maxImpactAngleDifference, 99);
                force = refDir * forceAmount;
            }
            // The push includes the negated horizontal velocity plus the chosen force; the
            // vertical part is replaced separately below.
            Vector3 playerForce = -playerVelocity + force;
            if (playerForce.magnitude < minimumImpact) playerForce = playerForce.normalized * minimumImpact;
            playerForce.y = -player.GetVelocityVertical() + forceVertical;

            // When the hazard moves toward the player's side of the normal, its own velocity is
            // added, so 4 units/s with a factor of 5 adds 20.
            if (Vector3.Dot(velocity.normalized, refNormal) > 0) playerForce += velocity * velocityForceFactor;

            SunBossArenaHandler.Instance.DamagePlayer(gameObject, playerForce, angularForce, 0.75f, 6, collisionRequired, false, horizontalFriction, type);
        }

        private void OnDrawGizmosSelected()
        {
            // Draws the danger ring and, in green, the inner and outer edges of the trigger band,
            // each as 32 segments of 11.25°.
            if (radialDangerRadius > 0)
            {
                Vector3 center = transform.position;
                Vector3 relativePos = Vector3.forward * radialDangerRadius;
                Vector3 drawPos = center + relativePos;
                for (int i = 0; i < 32; i++)
                {
                    relativePos = Quaternion.AngleAxis(360 / 32f, Vector3.up) * relativePos;
                    Vector3 nextDrawPos = center + relativePos;
                    Debug.DrawLine(drawPos, nextDrawPos);
                    drawPos = nextDrawPos;
                }
            }
            if (radialTriggerSize > 0)
            {
                Vector3 center = transform.position;
                Vector3 relativePos = Vector3.forward * (radialDangerRadius + radialTriggerSize);
                Vector3 drawPos = center + relativePos;
                for (int i = 0; i < 32; i++)
                {
                    relativePos = Quaternion.AngleAxis(360 / 32f, Vector3.up) * relativePos;
                    Vector3 nextDrawPos = center + relativePos;
                    Debug.DrawLine(drawPos, nextDrawPos, Color.green);
                    drawPos = nextDrawPos;
                }
                relativePos = Vector3.forward * (radialDangerRadius - radialTriggerSize);
                drawPos = center + relativePos;
                for (int i = 0; i < 32; i++)
                {
                    relativePos = Quaternion.AngleAxis(360 / 32f, Vector3.up) * relativePos;
                    Vector3 nextDrawPos = center + relativePos;
                    Debug.DrawLine(drawPos, nextDrawPos, Color.green);
                    drawPos = nextDrawPos;
                }
            }
        }
    }
}
