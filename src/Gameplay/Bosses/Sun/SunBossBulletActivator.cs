/*
 * Runs a pad in the sun boss arena that the player charges while carrying an orb, and that can
 * start locked until enough orbs are delivered. Setup registers each pad in a static list, and
 * OnDisable removes it. Static helpers search that list and move pads between Idle and Inside from
 * the player's position, input direction and carried orb. Charge, Ready and Cooldown are entered
 * through the public setters. Each Update grows the pad in over one second, keeps delivered orbs
 * at their targets, runs the current state, and then writes scale and colours only where they
 * changed. Awake gives each pad its own copies of its materials, so colour changes never affect
 * other pads.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Gameplay.Bosses.Sun
{
    public class SunBossBulletActivator : SunBossObstacle
    {
        /// <summary>
        /// Shared across all pads; Setup adds to it and OnDisable removes from it, so only enabled,
        /// set-up pads are searched.
        /// </summary>
        public static List<SunBossBulletActivator> bulletActivators = new List<SunBossBulletActivator>();

        [Header("--- Setup ---")]
        public bool showGizmos;
        [Space]
        public CollisionEvents trigger;
        public Renderer circuitRenderer;
        public Renderer chargeRingRenderer;
        public Transform scaleHolder;
        public Transform playerHoverTarget;
        public Transform[] powerSphereTargets;
        [Space]
        public ParticleSystem particles;
        public Material activatorMaterial;
        public bool startUnlocked = false;
        [Header("--- Idle ---")]
        public Color idleColor;
        public float idleColorBlendSpeed = 5f;
        public float idleParticleStartSize = 0.12f;
        public float particleIdleSpeed = 0.3f;
        // Trigger
        [Space]
        public float triggerSmall = 2f;
        public float triggerMedium = 5f;
        public float triggerLarge = 5f;
        // Timers
        float stateTimer;
        // Visuals
        private Material circuitMaterialInstance;
        private Material chargeRingMaterialInstance;
        private Color currentCircuitColor;
        private Color currentChargeRingColor;
        private int baseColorId;
        private int emissionColorId;
        /// <summary>
        /// Drives the particle emission colour from white (0) to red (1). The previous values let
        /// Update skip material and transform writes when nothing changed.
        /// </summary>
        private float currentRedFraction;
        private float previousRedFraction;
        // Particles
        private Material particlesMaterialInstance;
        private float previousScale;
        // Pickup
        public float orbitPlayerFollowForce = 8f;
        public bool useGravity = true;
        public bool allowAiming = true;
        [Header("--- Inside ---")]
        // Values
        public Color insideColor;
        public float insideColorBlendSpeed = 10f;
        public float insideParticleStartSize = 0.23f;
        public float particleInsideSpeed = 1f;
        [Header("--- Charge ---")]
        public float chargeDuration = 2f;
        public AnimationCurve chargeScaleCurve;
        [Space]
        public Color ringColorStart;
        public Color ringColorEnd;
        public float releaseSpeed = 1.5f;
        public float ringScaleSmall = 0.1f;
        [Space]
        public float readyWobble = 0.1f;
        public float readyWobbleSpeed = 4f;
        [Header("--- Cooldown ---")]
        public float cooldownDuration = 8f;
        public float cooldownWobble = 0.1f;
        public float cooldownWobbleSpeed = 4f;
        [Header("--- Unlock ---")]
        public float unlockDuration = 1.4f;
        public Color lockedColor = Color.blue;

        /// <summary>
        /// Counts from 0 to 1 over one second after Setup to grow the pad from zero scale.
        /// </summary>
        float scaleTimer;
        public enum State
        {
            Unknown,
            Idle,
            Inside,
            Charge,
            Ready,
            Cooldown,
            Locked,
            Unlock
        }
        private float currentScale = 1f;
        // State
        private bool playerInside;
        // Wobble
        private float wobbleTimer;
        // Orb count to unlock
        private int unlockCount;
        [ReadOnly] public State state;

        /// <summary>
        /// Copies the circuit, ring and particle materials so each pad can recolour itself alone,
        /// then applies the idle colours and particle values.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // Instantiate unique material for this activator
            circuitMaterialInstance = new Material(activatorMaterial);
            circuitRenderer.sharedMaterial = circuitMaterialInstance;

            chargeRingMaterialInstance = new Material(chargeRingRenderer.sharedMaterial);
            chargeRingRenderer.sharedMaterial = chargeRingMaterialInstance;

            baseColorId = Shader.PropertyToID("_BaseColor");
            emissionColorId = Shader.PropertyToID("_EmissionColor");

            currentChargeRingColor = ringColorStart;
            currentCircuitColor = idleColor;

            // The particle copy exists only when particles is assigned, and Update writes to it
            // when the red fraction changes.
            if (particles)
            {
                // Instantiate unique material for this activator
                particlesMaterialInstance = new Material(particles.GetComponent<Renderer>().sharedMaterial);
                particles.GetComponent<Renderer>().sharedMaterial = particlesMaterialInstance;

                // Values
                var velocity = particles.velocityOverLifetime;
                velocity.speedModifierMultiplier = particleIdleSpeed;
                var main = particles.main;
                main.startSize = idleParticleStartSize;
            }

            circuitMaterialInstance.SetColor(emissionColorId, idleColor);
            circuitMaterialInstance.SetColor(baseColorId, idleColor);

            chargeRingMaterialInstance.SetColor(baseColorId, currentChargeRingColor);

            // Syncs the previous values so the first Update does not write scale or particle
            // colour unless something has changed.
            previousScale = currentScale;
            previousRedFraction = currentRedFraction;
        }

        private void Start()
        {
            trigger.OnTriggerEnterEvent += TriggerEnter;
            trigger.OnTriggerExitEvent += TriggerExit;
        }

        /// <summary>
        /// Resets the unlock count and the grow-in timer and registers the pad. It then starts the
        /// pad in Idle or Locked depending on startUnlocked.
        /// </summary>
        public override void Setup(Vector3 center, float offset)
        {
            base.Setup(center, offset);
            bulletActivators.Add(this);

            unlockCount = 0;

            transform.localScale = Vector3.zero;
            scaleTimer = 0f;

            if (startUnlocked)
            {
                SetIdleState();
            }
            else
            {
                SetLockedState();
            }
        }

        /// <summary>
        /// Also clears playerInside, because a trigger exit may not arrive while the object is
        /// disabled.
        /// </summary>
        private void OnDisable()
        {
            bulletActivators.Remove(this);
            playerInside = false;
        }

        // Idle
        public void SetIdleState()
        {
            if (particles)
            {
                particles.gameObject.SetActive(true);
                var emission = particles.emission;
                emission.enabled = false;
            }

            circuitRenderer.enabled = true;
            currentChargeRingColor = ringColorStart;

            stateTimer = 0f;

            state = State.Idle;
        }

        private void IdleState()
        {
            BlendColor(idleColor, idleColorBlendSpeed);

            // Grows the pad back towards full size at releaseSpeed per second. From 0.1 at 1.5 per
            // second this takes 0.6 s, after which IsChargeReady returns true.
            if (currentScale < 1f)
            {
                currentScale = Mathf.MoveTowards(currentScale, 1f, releaseSpeed * Time.deltaTime);
            }
        }

        // Inside

        public void SetInsideState()
        {
            if (particles)
            {
                particles.gameObject.SetActive(true);
                var velocity = particles.velocityOverLifetime;
                velocity.speedModifierMultiplier = particleInsideSpeed;
                var main = particles.main;
                main.startSize = insideParticleStartSize;
                var emission = particles.emission;
                emission.enabled = true;
            }

            circuitRenderer.enabled = true;
            currentChargeRingColor = ringColorStart;

            stateTimer = 0f;

            state = State.Inside;
        }

        private void InsideState()
        {
            BlendColor(insideColor, insideColorBlendSpeed);

            // Moves the particle colour towards full red at 12 per second, so it reaches red
            // within about 0.09 s.
            if (currentRedFraction < 1f)
            {
                currentRedFraction = Mathf.MoveTowards(currentRedFraction, 1f, 12f * Time.deltaTime);
            }

            if (currentScale < 1f)
            {
                currentScale = Mathf.MoveTowards(currentScale, 1f, releaseSpeed * Time.deltaTime);
            }
        }

        // Charge

        public void SetChargeState()
        {
            state = State.Charge;
        }

        private void ChargeState()
        {
            BlendColor(insideColor, insideColorBlendSpeed);

            if (currentRedFraction < 1f)
            {
                currentRedFraction = Mathf.MoveTowards(currentRedFraction, 1f, Time.deltaTime * 8f);
            }

            // The red ring and the hidden circuit and particles are applied once, on the frame the
            // timer reaches chargeDuration.
            if (stateTimer < chargeDuration)
            {
                stateTimer += Time.deltaTime;
                if (stateTimer >= chargeDuration)
                {
                    currentChargeRingColor = Color.red;
                    circuitRenderer.enabled = false;
                    particles.gameObject.SetActive(false);
                }
            }

            var normalizedStateTimer = Mathf.Clamp01(stateTimer / chargeDuration);

            // During the charge, the scale follows chargeScaleCurve and the ring colour blends
            // from ringColorStart to ringColorEnd.
            if (normalizedStateTimer < 1)
            {
                currentScale = chargeScaleCurve.Evaluate(normalizedStateTimer);
                currentChargeRingColor = Color.Lerp(ringColorStart, ringColorEnd, normalizedStateTimer);
            }
            else
            {
                // After the charge, the ring shrinks at 4 units per second. From 1 to 0.1 this
                // takes 0.225 s, and then the pad becomes Ready.
                currentScale = Mathf.MoveTowards(currentScale, ringScaleSmall, 4f * Time.deltaTime);
                if (currentScale <= ringScaleSmall)
                {
                    SetReadyState();
                }
            }
        }

        // Ready

        public void SetReadyState()
        {
            particles.gameObject.SetActive(false);
            wobbleTimer = 0f;

            state = State.Ready;
        }

        private void ReadyState()
        {
            wobbleTimer += Time.deltaTime;
            currentScale = ringScaleSmall + readyWobble + Mathf.Sin (wobbleTimer * readyWobbleSpeed) * readyWobble;

            BlendColor(Color.red, insideColorBlendSpeed);
        }

        // Cooldown

        public void SetCooldownState()
        {
            stateTimer = 0f;

            state = State.Cooldown;
        }

        private void CooldownState()
        {
            stateTimer += Time.deltaTime;
            wobbleTimer += Time.deltaTime;
            currentScale = ringScaleSmall + cooldownWobble + Mathf.Sin(wobbleTimer * cooldownWobbleSpeed) * cooldownWobble;

            // After cooldownDuration the pad returns to Inside if the player is still in the
            // trigger, and to Idle otherwise.
            if (stateTimer > cooldownDuration)
            {
                if (playerInside)
                {
                    SetInsideState();
                }
                else
                {
                    SetIdleState();
                }
            }
        }

        // Locked

        public void SetLockedState()
        {
            stateTimer = 0f;
            currentChargeRingColor = lockedColor;
            circuitRenderer.enabled = false;
            particles.gameObject.SetActive(false);

            state = State.Locked;
        }

        private void LockedState()
        {
            stateTimer += Time.deltaTime;
            wobbleTimer += Time.deltaTime;
            currentScale = ringScaleSmall + cooldownWobble + Mathf.Sin(wobbleTimer * cooldownWobbleSpeed) * cooldownWobble;

            var playerPos = SunBossArenaHandler.Instance.player.GetPlayerPosition();

            // Orbs are only claimed when the player is within 32 units of the pad.
            if (Vector3.Distance(transform.position, playerPos) > 32f)
            {
                return;
            }

            var count = SunBossPlayerPickup.powerSpheres.Count;
            for (var i = 0; i < count; i++)
            {
                var powerSphere = SunBossPlayerPickup.powerSpheres[i];
                var powerSphereState = powerSphere.GetState();
                // Every orb that is following or aligning is claimed on the same frame. For
                // example, two such orbs go to targets 0 and 1, and unlockCount becomes 2.
                if (powerSphereState == SunBossPlayerPickup.State.Follow || powerSphereState == SunBossPlayerPickup.State.Align)
                {
                    var nextIndex = unlockCount;
                    // Clamps the target index, so claims past the last target all share it.
                    if (nextIndex >= powerSphereTargets.Length)
                    {
                        nextIndex = powerSphereTargets.Length - 1;
                    }

                    var nextPosition = powerSphereTargets[nextIndex];
                    powerSphere.SetCompleteTransitionState(nextPosition);
                    unlockCount++;
                }
            }

            if (unlockCount >= 3)
            {
                SetUnlockState();
            }
        }

        private void SetUnlockState()
        {
            stateTimer = 0f;

            state = State.Unlock;
        }

        /// <summary>
        /// Waits unlockDuration seconds and then makes the pad usable as Idle.
        /// </summary>
        private void UnlockState()
        {
            stateTimer += Time.deltaTime;

            if (stateTimer > unlockDuration)
            {
                SetIdleState();
            }
        }

        // Misc stuff

        private void Update()
        {
            // Scale up as soon as the boss activates
            if (scaleTimer < 1)
            {
                scaleTimer += Time.deltaTime;
                var lerp = scaleTimer / 1f;
                transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one, lerp);
            }

            UpdateOrbit();

            // Fix orbs to core
            var count = SunBossPlayerPickup.powerSpheres.Count;
            for(var i = 0; i < count; i++)
            {
                var powerSphere = SunBossPlayerPickup.powerSpheres[i];
                if (powerSphere.GetState() == SunBossPlayerPickup.State.Complete)
                {
                    powerSphere.powerSphere.transform.position = powerSphere.completeTarget.position;
                }
            }

            switch (state)
            {
                case State.Idle:
                    IdleState();
                    break;

                case State.Inside:
                    InsideState();
                    break;

                case State.Charge:
                    ChargeState();
                    break;

                case State.Ready:
                    ReadyState();
                    break;

                case State.Cooldown:
                    CooldownState();
                    break;

                case State.Locked:
                    LockedState();
                    break;

                case State.Unlock:
                    UnlockState();
                    break;
            }

            // The scale and particle colour are written only when they change. The ring colour is
            // written on every frame.
            if (currentScale != previousScale)
            {
                scaleHolder.localScale = Vector3.one * currentScale;
                previousScale = currentScale;
            }

            if (currentRedFraction != previousRedFraction)
            {
                particlesMaterialInstance.SetColor("_EmissionColor", Color.Lerp(Color.white, Color.red, currentRedFraction));
                previousRedFraction = currentRedFraction;
            }

            chargeRingMaterialInstance.SetColor(baseColorId, currentChargeRingColor);
        }

        /// <summary>
        /// True only when the pad is at full size, so it stays false during the shrink, Ready,
        /// Cooldown and Locked, and until a release has grown it back.
        /// </summary>
        public bool IsChargeReady()
        {
            return currentScale >= 1f;
        }

        public float GetScale()
        {
            return currentScale;
        }

        /// <summary>
        /// Returns 0 to 1 while charging, and 0 in every other state.
        /// </summary>
        public float GetChargeFraction()
        {
            if (state == State.Charge)
            {
                return Mathf.Clamp01(stateTimer / chargeDuration);
            }

            return 0f;
        }

        private void BlendColor(Color targetColor, float blendSpeed)
        {
            // Moves a fraction blendSpeed × deltaTime of the way to the target each frame. At a
            // speed of 5 and 60 fps that is about 8% per frame.
            currentCircuitColor = Color.Lerp(currentCircuitColor, targetColor, blendSpeed * Time.deltaTime);
            circuitMaterialInstance.SetColor(emissionColorId, currentCircuitColor);
            circuitMaterialInstance.SetColor(baseColorId, currentCircuitColor);
        }

        private void SetCircuitColor(Color color)
        {
            circuitMaterialInstance.SetColor(emissionColorId, color);
            circuitMaterialInstance.SetColor(baseColorId, color);
        }

        /// <summary>
        /// Requires both the trigger flag and a Flattened distance from the pad centre below the
        /// radius chosen from the input direction.
        /// </summary>
        public bool IsPlayerInside(Vector3 playerPos, Vector3 inputDirection)
        {
            if (!playerInside)
            {
                return false;
            }
            var triggerSize = GetTriggerSize(playerPos, inputDirection);

            var distanceToShotMover = (playerPos - transform.position).Flattened();

            return distanceToShotMover.magnitude < triggerSize;
        }

        /// <summary>
        /// Clears the flag before disabling. OnDisable then removes the pad from the static list.
        /// </summary>
        public void Deactivate()
        {
            playerInside = false;
            gameObject.SetActive(false);
        }

        private void TriggerEnter(Collider coll)
        {
            if (coll != Globals.player.collider)
            {
                return;
            }
            playerInside = true;
        }

        private void TriggerExit(Collider coll)
        {
            if (coll != Globals.player.collider)
            {
                return;
            }
            playerInside = false;
        }

        // Static methods

        public static void UpdateBulletActivators(Vector3 playerPos, Vector3 inputDirection)
        {
            // Only moves Idle and Inside pads. A pad needs the player inside and an orb carried to
            // enter Inside, and falls back to Idle when either is lost.
            var count = bulletActivators.Count;
            for (var i = 0; i < count; i++)
            {
                var bulletActivator = bulletActivators[i];
                var playerPowerSphere = Globals.player.GetCarriedOrb();
                if (bulletActivator.state == State.Idle && bulletActivator.IsPlayerInside(playerPos, inputDirection) && playerPowerSphere)
                {
                    bulletActivator.SetInsideState();
                }
                else if (bulletActivator.state == State.Inside)
                {
                    if (!bulletActivator.IsPlayerInside(playerPos, inputDirection) || !playerPowerSphere)
                    {
                        bulletActivator.SetIdleState();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first pad in list order that the player is inside, whatever its state, or
        /// null if there is none.
        /// </summary>
        public static SunBossBulletActivator GetCurrentBulletActivator(Vector3 playerPos, Vector3 inputDirection)
        {
            var count = bulletActivators.Count;
            for (var i = 0; i < count; i++)
            {
                var bulletActivator = bulletActivators[i];
                if (bulletActivator.IsPlayerInside(playerPos, inputDirection))
                {
                    return bulletActivator;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first active pad in list order that is in Idle, or null if there is none.
        /// </summary>
        public static SunBossBulletActivator GetUnlockedBulletActivator()
        {
            var count = bulletActivators.Count;
            for (var i = 0; i < count; i++)
            {
                var bulletActivator = bulletActivators[i];
                if (bulletActivator.gameObject.activeSelf && bulletActivator.state == State.Idle)
                {
                    return bulletActivator;
                }
            }

            return null;
        }

        private float GetTriggerSize(Vector3 playerPos, Vector3 inputDirection)
        {
            // No input? Use default
            if (inputDirection.magnitude <= 0f)
            {
                return triggerMedium;
            }

            // Negating the input makes the dot product positive when the player moves towards the
            // pad and negative when moving away.
            Vector3 dirCenterToPlayer = (playerPos - transform.position).normalized;
            Vector3 dirPlayerInput = -inputDirection;

            float facingDot = Vector3.Dot(dirPlayerInput, dirCenterToPlayer);

            // Converts [0, ..., -0.6] into [0, ..., 1]
            float lerp = Mathf.InverseLerp(0.0f, -0.6f, facingDot);

            return Mathf.Lerp(triggerLarge, triggerSmall, lerp);
        }

        private void OnDrawGizmos()
        {
            // Draws only when enabled and when the arena handler and its player exist, since the
            // radius needs the player's position and input.
            if (!showGizmos || !SunBossArenaHandler.Instance || !SunBossArenaHandler.Instance.player)
            {
                return;
            }

            var playerPos = SunBossArenaHandler.Instance.player.GetPlayerPosition();
            var inputDirection = SunBossArenaHandler.Instance.player.GetMoveInput();
            var triggerSize = GetTriggerSize(playerPos, inputDirection);

            var distanceToShotMover = (playerPos - transform.position).Flattened();
            // Green means the player is within the radius for the current input, ignoring the
            // trigger flag; yellow means the player is outside it.
            var color = distanceToShotMover.magnitude < triggerSize ? Color.green : Color.yellow;
            color.a = 0.3f;

            Gizmos.color = color;
            Gizmos.DrawSphere(transform.position, triggerSize);
        }
    }
}
