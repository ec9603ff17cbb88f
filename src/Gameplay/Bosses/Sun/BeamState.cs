/*
 * Runs the sun boss's beam attack as a small state machine of its own, advanced once per frame by
 * OnUpdate. The usual flow is Align, then Charge, then Warning, an optional AttackAvoid, then
 * Attack and PrepareNext, which loops back to Charge. The loop ends by handing over to IdleState
 * once totalAttackCount beams have fired. Each sub-state writes beamScale and beamColor, and
 * OnUpdate pushes both to the beam's material instance at the end of the frame. The end of
 * OnUpdate also stores the player's dash and jump timers, so the next frame can tell when one
 * crosses its stare threshold. Setup must supply the setting before OnEnter runs, because
 * SetAlignState reads it at once.
 */
using UnityEngine;

namespace Gameplay.Bosses.Sun
{
    [System.Serializable]
	public class BeamState : SunBossAttackState
    {
        /// <summary>
        /// Every shakeInterval seconds the boss is moved to a random x/z offset of up to ±shakeSize
        /// from the position it had on entry.
        /// </summary>
        [Space]
        public float shakeInterval = 0.1f;
        public float shakeSize = 0.2f;

        public Transform beam;
        public Transform beamCharge;
        public CollisionEvents trigger;
        
        /// <summary>
        /// beamColor and beamScale are only written to the beam by OnUpdate, after the sub-state
        /// has run.
        /// </summary>
        private Color beamColor;
        private float beamScale = 1f;
        /// <summary>
        /// aviodAttackReady arms AviodAttackCheck; while it is false, a dash or jump cannot divert
        /// Warning or PrepareNext into AttackAvoid.
        /// </summary>
        private bool ignoreDash;
        private bool ignoreJump;
        private bool aviodAttackReady;
        /// <summary>
        /// Seconds left before PrepareNext may realign and recharge; it counts down only after the
        /// avoid check has passed.
        /// </summary>
        private float damageCooldownTimer;

        /// <summary>
        /// One material instance is shared by the beam and the charge sphere, so each SetColor call
        /// tints both.
        /// </summary>
        private Material beamMaterialInstance;
        private int baseColorId;
        private int emissionColorId;

        // Dash / Jump "Avoid Attack" values
        private float currentDashTimer;
        private float currentJumpTimer;

        /// <summary>
        /// Values from the previous frame, used to find the exact frame on which a timer crosses
        /// dashStareTime or jumpStareTime.
        /// </summary>
        private float previousDashTimer;
        private float previousJumpTimer;

        /// <summary>
        /// The first charge of an attack starts at the large size, and every charge in PrepareNext
        /// starts at the small one.
        /// </summary>
        private float chargeSizeLarge = 15f;
        private float chargeSizeSmall = 10f;

        // Attack counter of how often attacked done on the same target
        private int currentAttackCount;

        /// <summary>
        /// Set by the trigger events and read by AttackState to decide whether the beam can hit
        /// this frame.
        /// </summary>
        private bool playerInside;
        private bool playerDamaged;

        /// <summary>
        /// Once the player has dashed for dashStareTime, the beam fires when the dash reaches
        /// dashAttackTime; the jump values work the same way.
        /// </summary>
        private const float dashStareTime = 0.15f;
        private const float dashAttackTime = 0.35f;
        private const float jumpStareTime = 0.15f;
        private const float jumpAttackTime = 0.33f;

        #region SubState

        private enum State
        {
            Unknown,
            Align,
            Charge,
            Warning,
            AttackAvoid,
            Attack,
            PrepareNext,
            Cancel
        }
        
        
		private SunBossBeamSetting setting;
		private State state;
		private float currentChargeDuration;
		private float subStateTimer;
		private Vector3 bossPosOrignal;
		private Vector3 offset;
        private float shakeTimer;
        private float currentChargeMaxSize;

        /// <summary>
        /// Clones the beam's shared material so colour changes here affect only this boss, and
        /// caches the shader property IDs used each frame.
        /// </summary>
        public override void OnInit()
        {
            var renderer = beam.GetComponent<Renderer>();
            beamMaterialInstance = new Material(renderer.sharedMaterial);
            renderer.material = beamMaterialInstance;
            beamCharge.GetComponent<Renderer>().material = beamMaterialInstance;
            baseColorId = Shader.PropertyToID("_BaseColor");
            emissionColorId = Shader.PropertyToID("_EmissionColor");
            
            // The trigger's enter and exit events are subscribed once here, so only playerInside
            // changes while the state is inactive.
            trigger.OnTriggerEnterEvent += TriggerEnter;
            trigger.OnTriggerExitEvent += TriggerExit;
            beam.gameObject.SetActive(false);
        }

        public void Setup(SunBossBeamSetting attackSetting)
        {
            setting = attackSetting;
        }

		/// <summary>
		/// Resets the attack count and the stored dash and jump timers, then records the boss
		/// position as the base for shaking and restoring.
		/// </summary>
		public override void OnEnter()
        {
            currentAttackCount = 0;
            
            previousDashTimer = 0f;
            previousJumpTimer = 0f;

            shakeTimer = 0;
            bossPosOrignal = stateMachine.bossTransform.position;

            currentChargeMaxSize = chargeSizeLarge;
            SetAlignState();
		}

		/// <summary>
		/// Restores the boss visuals and hides the beam and charge. It also moves the boss back to
		/// its recorded position, which undoes the last shake offset.
		/// </summary>
		public override void OnExit()
        {
            stateMachine.bossVisualsAggressive.SetActive(true);
            stateMachine.bossVisualsAttack.SetActive(false);
            stateMachine.SetEyeVisuals(stateMachine.eyePupil);
            beam.gameObject.SetActive(false);
            beamCharge.gameObject.SetActive(false);
            stateMachine.bossTransform.position = bossPosOrignal;
		}

        // Subs
        private void SetAlignState()
        {
            // The angle between the boss's look direction and the player, scaled by 0.03. For
            // example, an angle of 90 gives 2.7, and a fastAttackFactor below 1 makes it smaller
            // while the player charges a bullet.
            var lookAtAngle = (stateMachine.GetLookAtAngleBetween() * 0.03f);

            if (stateMachine.IsPlayerChargingBullet())
            {
                lookAtAngle *= setting.fastAttackFactor;
            }

            stateMachine.SetLookAtAlignState(lookAtAngle);

            state = State.Align;
        }

        /// <summary>
        /// Waits for the look-at align to finish before the first, full-length charge.
        /// </summary>
        private void AlignState()
        {
            if (stateMachine.LookAtAlignComplete())
            {
                SetChargeState(setting.chargeDuration);
            }
        }

        private void SetChargeState(float nextChargeDuration)
        {
            // The charge sphere starts at currentChargeMaxSize and shrinks towards 1.3 as the
            // charge runs.
            subStateTimer = 0f;

            currentChargeDuration = nextChargeDuration;

            stateMachine.SetEyeVisuals(stateMachine.eyeWhite);

            beamCharge.localScale = Vector3.one * currentChargeMaxSize;
            beamCharge.gameObject.SetActive(true);
            beamColor = Color.white;
            // A full-length charge takes its alpha from the curve. A fast repeat starts at 0.1,
            // which ChargeState keeps as a floor under the curve.
            if (nextChargeDuration > setting.chargeDurationFast)
            {
                beamColor.a = setting.beamAlphaCurve.Evaluate(0);
            }
            else
            {
                beamColor.a = 0.1f;
            }
            beamScale = setting.beamScaleCurve.Evaluate(0f);
            stateMachine.SetLookAtFixed();

            ignoreDash = true;
            ignoreJump = true;
            aviodAttackReady = false;
            state = State.Charge;
        }

        private void ChargeState()
        {
            // The charge length is recomputed every frame, so a player who starts or stops
            // charging a bullet speeds up or slows down the charge partway through.
            subStateTimer += Time.deltaTime;

            var chargeDuration = currentChargeDuration;

            if (stateMachine.IsPlayerChargingBullet())
            {
                chargeDuration *= setting.fastAttackFactor;
            }

            // For example, with chargeDuration 2 and fastAttackFactor 0.5 while the player
            // charges, the length is 1 s. At 0.5 s the time is 0.5 and the sphere scale is
            // Lerp(15, 1.3, 0.5) = 8.15.
            var normalizedTime = subStateTimer / chargeDuration;
            
            var beamScaleFilter = setting.beamScaleCurve.Evaluate(normalizedTime);

            beamScale = beamScaleFilter;
            beamCharge.localScale = Vector3.one * Mathf.Lerp(currentChargeMaxSize, 1.3f, normalizedTime);

            if (currentChargeDuration > setting.chargeDurationFast)
            {
                beamColor.a = setting.beamAlphaCurve.Evaluate(normalizedTime);
            }
            else
            {
                beamColor.a = 0.1f + setting.beamAlphaCurve.Evaluate(normalizedTime);
            }
            
            // normalizedTime can pass 1 when the factor drops mid-charge or the frame is long, so
            // the check uses >= rather than ==.
            if (normalizedTime >= 1)
            {
                SetWarningState();
            }
        }

        private void SetWarningState()
        {
            subStateTimer = 0;

            // Arms the avoid check for the warning, so a dash or jump that crosses its stare time
            // during the warning moves the fire time to the dash or jump timing.
            AvoidAttackReady();
            
			beam.gameObject.SetActive(true);
            beamCharge.gameObject.SetActive(false);
            stateMachine.SetLookAtFixed();

            state = State.Warning;
        }

		private void WarningState()
        {
            subStateTimer += Time.deltaTime;

            // Check look at stare state now
            if(AviodAttackCheck())
            {
                return;
            }

            var warningDuration = setting.warningDuration;

			// With no dash or jump in time, the beam fires after warningDuration seconds.
			if(subStateTimer > warningDuration)
            {
                SetAttackState();
                return;
            }
		}

        /// <summary>
        /// The duration is the time left until the dash or jump reaches its attack time, clamped at
        /// zero so a late crossing fires on the next frame.
        /// </summary>
        private void SetAttackAvoidState(float duration)
        {
            stateMachine.SetLookAtStareState();
            subStateTimer = Mathf.Max(duration, 0);
            state = State.AttackAvoid;
        }

        private void AttackAvoidState()
        {
            // Counts down rather than up, because subStateTimer was loaded with the remaining
            // time.
            subStateTimer -= Time.deltaTime;

            if(subStateTimer <= 0)
            {
                SetAttackState();
                return;
            }
        }
        
        private void SetAttackState()
        {
            stateMachine.bossVisualsAggressive.SetActive(false);
            stateMachine.bossVisualsAttack.SetActive(true);
            stateMachine.SetEyeVisuals(stateMachine.eyeRed);

            // The beam restarts from the curve's scale at 0, turns opaque red and counts as one
            // attack towards totalAttackCount.
            beamScale = setting.beamScaleCurve.Evaluate(0);
            beamColor = Color.red;
            beamColor.a = 0.95f;
            beam.gameObject.SetActive(true);
            beamCharge.gameObject.SetActive(false);

            subStateTimer = 0f;
            currentAttackCount++;
            // Cleared for each beam so the player can take at most one hit from it.
            playerDamaged = false;

            aviodAttackReady = false;

            stateMachine.SetLookAtStareState();

            state = State.Attack;
        }

		private void AttackState()
		{
            subStateTimer += Time.deltaTime;

            // While the player is dead, the beam follows the player and the timer is held at zero.
            if (stateMachine.arenaHandler.IsPlayerDead())
            {
                stateMachine.SetLookAtFollow();
                subStateTimer = 0;
            }
            else
            {
                // Damage is tried every frame the player is inside the trigger until DamagePlayer
                // reports success. The impact pushes the player straight away from the boss with
                // setting.playerImpactForce.
                if (playerInside && !playerDamaged)
                {
                    Vector3 bossPos = stateMachine.GetBossPosition();
                    Vector3 impact =
                        (stateMachine.player.GetPlayerPosition() - bossPos).normalized * setting.playerImpactForce;

                    if (stateMachine.arenaHandler.DamagePlayer(beam.gameObject, impact,
                            setting.playerImpactAngularForce, setting.stunDuration))
                    {
                        playerDamaged = true;
                    }
                }
            }

            var attackDuration = setting.attackDuration;

            // As with the charge, the player charging a bullet scales the attack time by
            // fastAttackFactor every frame.
            if (stateMachine.IsPlayerChargingBullet())
            {
                attackDuration *= setting.fastAttackFactor;
            }
            if(subStateTimer > attackDuration)
            {
                
                // The attack sequence ends once the player is dead or currentAttackCount reaches
                // totalAttackCount; otherwise the boss gets ready for another beam.
                if (stateMachine.arenaHandler.IsPlayerDead() || currentAttackCount >= setting.totalAttackCount)
                {
                    stateMachine.idleState.PrepareState();
                    stateMachine.ChangeState<IdleState>();
                }
                else
                {
                    SetPrepareNextState();
                }
            }
        }

        private void SetPrepareNextState()
        {
            // Uses the configured prepareAlignDurationFactor rather than the 0.03 that
            // SetAlignState uses.
            var lookAtAngle = (stateMachine.GetLookAtAngleBetween() * setting.prepareAlignDurationFactor);

            if (stateMachine.IsPlayerChargingBullet())
            {
                lookAtAngle *= setting.fastAttackFactor;
            }

            stateMachine.SetEyeVisuals(stateMachine.eyeWhite);
            beamScale = setting.beamScaleCurve.Evaluate(1f);

            // After a hit the boss does not start realigning yet and waits damageCooldownDuration.
            // After a miss it starts aligning at once and waits cooldownDuration.
            if (playerDamaged)
            {
                damageCooldownTimer = setting.damageCooldownDuration;
            }
            else
            {
                stateMachine.SetLookAtAlignState(lookAtAngle);
                damageCooldownTimer = setting.cooldownDuration;
            }

            if (stateMachine.IsPlayerChargingBullet())
            {
                damageCooldownTimer *= setting.fastAttackFactor;
            }
            
            beamColor = Color.white;
            beamColor.a = 0.1f;

            // Repeat charges use the smaller sphere, which SetChargeState then keeps through
            // currentChargeMaxSize.
            currentChargeMaxSize = chargeSizeSmall;
            beamCharge.localScale = Vector3.one * currentChargeMaxSize;
            
            beam.gameObject.SetActive(false);
            beamCharge.gameObject.SetActive(true);

            ignoreDash = true;
            ignoreJump = true;
            
            state = State.PrepareNext;
        }

        private void PrepareNextState()
        {
            // The avoid check is armed only once the player comes within 1 unit of the line
            // through the beam's position along beam.up.
            if (!aviodAttackReady)
            {
                var playerPos = stateMachine.GetPlayerPosition();
                var pointToLineDistance =
                    stateMachine.PointToLineDistance(playerPos, beam.position, beam.up);

                if (pointToLineDistance < 1f)
                {
                    AvoidAttackReady();
                }
            }

            // Check look at stare state now
            if(AviodAttackCheck())
            {
                return;
            }

            // The cooldown does not tick on a frame when the avoid check has just switched state,
            // because of the return above.
            if (damageCooldownTimer > 0f)
            {
                damageCooldownTimer -= Time.deltaTime;
                return;
            }

            // Starts the align again if the look-at state left Align during the cooldown, using
            // the player's current angle.
            if (stateMachine.GetLookAtState() != SunBoss.LookAtState.Align)
            {
                var lookAtAngle = (stateMachine.GetLookAtAngleBetween() * setting.prepareAlignDurationFactor);

                if (stateMachine.IsPlayerChargingBullet())
                {
                    lookAtAngle *= setting.fastAttackFactor;
                }

                stateMachine.SetLookAtAlignState(lookAtAngle);
            }

            if (stateMachine.LookAtAlignComplete())
            {
                // Repeat charges use chargeDurationFast, which also selects the 0.1 alpha floor in
                // ChargeState.
                SetChargeState(setting.chargeDurationFast);
            }
        }

		private void SetCancelState()
        {
            state = State.Cancel;
        }

        /// <summary>
        /// Asks the boss to switch to DefendState on each frame that this sub-state is current.
        /// </summary>
        private void CancelState()
        {
            stateMachine.arenaHandler.boss.ChangeState<DefendState>();
        }

		public override void OnUpdate(float stateTime)
        {
            // Shake
            shakeTimer -= Time.deltaTime;
            // The offset replaces the previous one instead of adding to it, so the boss stays
            // within shakeSize of the position recorded in OnEnter.
            if (shakeTimer < 0)
            {
                shakeTimer = shakeInterval;
                offset.x = Random.Range(-shakeSize, shakeSize);
                offset.z = Random.Range(-shakeSize, shakeSize);

                stateMachine.bossTransform.position = bossPosOrignal + offset;
            }
            
            // Both timers are read before the sub-state runs, so AviodAttackCheck compares this
            // frame's values with the ones stored at the end of the last frame.
            currentDashTimer = stateMachine.player.dashState.GetDashTimer();
            currentJumpTimer = stateMachine.player.GetJumpTimer();

            if (ignoreDash && !stateMachine.player.IsDashing())
            {
                ignoreDash = false;
            }

            if (ignoreJump && !stateMachine.player.IsJumping())
            {
                ignoreJump = false;
            }

            switch (state)
            {
                case State.Align:
                    AlignState();
                    break;

                case State.Charge:
                    ChargeState();
                    break;

                case State.Warning:
                    WarningState();
                    break;

                case State.AttackAvoid:
                    AttackAvoidState();
                    break;

                case State.Attack:
                    AttackState();
                    break;

                case State.PrepareNext:
                    PrepareNextState();
                    break;

                case State.Cancel:
                    CancelState();
                    break;
            }

            // Only the x and z scale follow beamScale; the beam keeps its y scale.
            Vector3 beamScaleTransform = Vector3.one * beamScale;
            beamScaleTransform.y = beam.localScale.y;

            beam.localScale = beamScaleTransform;
            beamMaterialInstance.SetColor(baseColorId, beamColor);
            beamMaterialInstance.SetColor(emissionColorId, beamColor);

            // Update previous values of all stats
            previousDashTimer = currentDashTimer;
            previousJumpTimer = currentJumpTimer;
        }

        private void AvoidAttackReady()
        {
            aviodAttackReady = true;
        }

        private bool AviodAttackCheck()
        {
            if (aviodAttackReady)
            {
                // Triggers only on the frame the dash timer crosses dashStareTime. For example, a
                // timer going from 0.12 to 0.16 gives 0.35 − 0.16 = 0.19 s before the beam fires.
                if (currentDashTimer >= dashStareTime &&
                    previousDashTimer < dashStareTime)
                {
                    var remainingTime = dashAttackTime - currentDashTimer;
                    SetAttackAvoidState(remainingTime);
                    return true;
                }
                else if (currentJumpTimer >= jumpStareTime &&
                    previousJumpTimer < jumpStareTime)
                {
                    var remainingTime = jumpAttackTime - currentJumpTimer;
                    SetAttackAvoidState(remainingTime);
                    return true;
                }
            }

            return false;
        }

		/// <summary>
		/// Cancelling only changes the sub-state; the hand-off to DefendState happens on the next
		/// OnUpdate.
		/// </summary>
		public override void CancelAttack()
        {
            SetCancelState();
        }

        /// <summary>
        /// Only the player's collider counts; other colliders entering the trigger are ignored.
        /// </summary>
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

        
        #endregion
        
        /// <summary>
        /// Draws debug labels only while this is the boss's current state, and returns the GUI
        /// position moved past any labels drawn.
        /// </summary>
        public Vector2 DrawGUI(Vector2 guiPos)
        {
            if (stateMachine.GetState() == this)
            {
                guiPos = SunBossArenaHandler.DrawLabel("Sub State " + state.ToString(), guiPos);
                guiPos = SunBossArenaHandler.DrawLabel("Attack Ready " + aviodAttackReady.ToString(), guiPos);
                guiPos = SunBossArenaHandler.DrawLabel("Look At State " + stateMachine.GetLookAtState().ToString(), guiPos);
            }
            return guiPos;
        }
	}
}
