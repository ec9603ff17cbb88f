/*
 * Runs the sun boss lava attack. A warning mesh fades in during the charge, then blinks from white
 * to red, with blinks and pauses that shorten as the warning runs out. A jump by the player
 * shortens the warning. The lava object then rises by a set amount, spins, damages a player inside
 * its trigger and sinks back, and the boss goes idle. OnInit clones the warning material and hooks
 * up the trigger events, and Setup supplies the tuning asset. OnUpdate runs the current sub-state
 * and then writes lavaColor to the material.
 */
using Gameplay.Bosses;
using System;
using UnityEngine;

namespace Gameplay.Bosses.Sun
{
	[Serializable]
	public class LavaState : SunBossAttackState
	{
		public GameObject lavaWarning;
		public GameObject lavaHolder;
		public CollisionEvents trigger;

		private float blinkTimer;
		private float blinkPauseTimer;
		private Vector3 lavaPosOriginal;
		private Color lavaColor;
		/// <summary>
		/// Copy of the warning material for this state alone, so colour changes do not alter the
		/// shared asset.
		/// </summary>
		private Material lavaMaterialInstance;
		private int baseColorId;
		private int emissionColorId;
		/// <summary>
		/// Set and cleared by trigger events from the player collider only; DamageCheck reads it.
		/// </summary>
		private bool playerInside;

		private float subStateTimer;
		private float currentBlinkDuration;
		/// <summary>
		/// Jump state from the previous frame, so only the frame on which a jump starts counts.
		/// </summary>
		private bool playerPreviouslyJumping;
		private SunBossLavaSetting setting;
		private State state;

		private enum State
		{
			Unknown,
			Charge,
			Warning,
			Raise,
			Lower,
			Cancel
		}

		// ---------------------------------------------------------------------------------------------------------
		public override void OnInit()
		{
			var renderer = lavaWarning.GetComponent<Renderer>();
			// Cloning the material and assigning it back to sharedMaterial gives this renderer its
			// own copy without touching other users of the original.
			lavaMaterialInstance = new Material(renderer.sharedMaterial);
			renderer.sharedMaterial = lavaMaterialInstance;

			// Property IDs are looked up once here and reused for every colour write.
			baseColorId = Shader.PropertyToID("_BaseColor");
			emissionColorId = Shader.PropertyToID("_EmissionColor");

			trigger.OnTriggerEnterEvent += TriggerEnter;
			trigger.OnTriggerExitEvent += TriggerExit;

			// Rest position, read once. The raise target and the reset in OnExit both build on it.
			lavaPosOriginal = lavaHolder.transform.position;
			lavaWarning.SetActive(false);
			lavaHolder.SetActive(false);
		}

		// ---------------------------------------------------------------------------------------------------------
		public void Setup(SunBossLavaSetting attackSetting)
		{
			setting = attackSetting;
		}

		// ---------------------------------------------------------------------------------------------------------
		// State Machine Interfaces --------------------------------------------------------------------------------
		// ---------------------------------------------------------------------------------------------------------

		public override void OnEnter()
		{
			SetChargeState();
		}

		// ---------------------------------------------------------------------------------------------------------
		public override void OnExit()
		{
			lavaHolder.transform.position = lavaPosOriginal;
			lavaWarning.SetActive(false);
			lavaHolder.SetActive(false);
			// Cleared so that a stale flag from this run cannot cause damage in the next one.
			playerInside = false;
		}

		// ---------------------------------------------------------------------------------------------------------
		private void SetChargeState()
		{
			lavaWarning.SetActive(true);

			stateMachine.SetEyeVisuals(stateMachine.eyeWhite);
			stateMachine.SetLookAtUp();

			lavaColor = Color.white;
			// Alpha starts at the curve's value for time 0, so the first frame matches the fade.
			lavaColor.a = setting.lavaAlphaCurve.Evaluate(0);
			lavaMaterialInstance.SetColor(baseColorId, lavaColor);
			lavaMaterialInstance.SetColor(emissionColorId, lavaColor);

			subStateTimer = 0;
			state = State.Charge;
		}

		// ---------------------------------------------------------------------------------------------------------
		private void ChargeState()
		{
			subStateTimer += Time.deltaTime;
			// Charge progress; the alpha follows lavaAlphaCurve at this point and is written to
			// the material in OnUpdate.
			float time = subStateTimer / setting.chargeDuration;

			lavaColor.a = setting.lavaAlphaCurve.Evaluate(time);

			if (time >= 1f)
				SetWarning();
		}

		// ---------------------------------------------------------------------------------------------------------
		private void SetWarning()
		{
			lavaWarning.SetActive(true);
			blinkTimer = 0;
			blinkPauseTimer = 0;

			subStateTimer = 0;
			// Blinks start at their longest and shorten toward blinkDurationMin as the warning
			// goes on.
			currentBlinkDuration = setting.blinkDurationMax;
			// Seeds the previous jump flag, so a jump already under way on entry does not count as
			// a new one.
			playerPreviouslyJumping = stateMachine.player.IsJumping();
			state = State.Warning;
		}

		// ---------------------------------------------------------------------------------------------------------
		private void WarningState()
		{
			subStateTimer += Time.deltaTime;

			bool isPlayerJumping = stateMachine.player.IsJumping();
			// Only the start of a jump moves the warning timer forward.
			if (isPlayerJumping && !playerPreviouslyJumping)
			{
				// A jump near the end finishes the warning at once. With warningDuration 5.5 and
				// jumpWarningDurationMin 0.2, a jump after 5.1 s sets the timer to 5.5. An earlier
				// jump adds jumpWarningSubtraction but stops at warningDuration minus the minimum:
				// at 4.8 s, adding 1 gives 5.8, which is clamped to 5.3 and leaves 0.2 s.
				if (setting.warningDuration - subStateTimer < setting.jumpWarningDurationMin * 2f)
					subStateTimer = setting.warningDuration;
				else
				{
					subStateTimer += setting.jumpWarningSubtraction;
					subStateTimer = Mathf.Min(subStateTimer, setting.warningDuration - setting.jumpWarningDurationMin);
				}
			}

			playerPreviouslyJumping = isPlayerJumping;
			float time = subStateTimer / setting.warningDuration;

			// In the last half second the warning holds solid red and blinking stops.
			if (subStateTimer > setting.warningDuration - 0.5f)
			{
				lavaColor = Color.red;
			}
			else if (blinkPauseTimer > 0f)
			{
				// During a pause the colour stays at whatever the last blink frame set.
				blinkPauseTimer -= Time.deltaTime;
			}
			else
			{
				blinkTimer += Time.deltaTime;
				// Progress through the current blink; the warning curve maps it to a white-to-red
				// blend.
				float subTime = blinkTimer / currentBlinkDuration;
				float lavaWarning = setting.lavaWarningCurve.Evaluate(subTime);

				lavaColor = Color.Lerp(Color.white, Color.red, lavaWarning);

				if (subTime >= 1)
				{
					blinkTimer = 0;
					// The pause and the next blink both shrink linearly with warning progress.
					// With blinkPauseMax 1 and blinkPauseMin 0, halfway through gives a 0.5 s
					// pause.
					blinkPauseTimer = Mathf.Lerp(setting.blinkPauseMax, setting.blinkPauseMin, time);
					currentBlinkDuration = Mathf.Lerp(setting.blinkDurationMax, setting.blinkDurationMin, time);
				}
			}

			// Uses the timer after any jump adjustment, so a jump that sets it to warningDuration
			// raises the lava on this same frame.
			if (time >= 1f)
				SetRaiseState();
		}

		// ---------------------------------------------------------------------------------------------------------
		private void SetRaiseState()
		{
			lavaWarning.SetActive(false);
			lavaHolder.SetActive(true);

			subStateTimer = 0;
			state = State.Raise;
		}

		// ---------------------------------------------------------------------------------------------------------
		private void RaiseState()
		{
			// Damage is checked every frame while the lava moves or stays up, not only when the
			// player enters the trigger.
			DamageCheck();
			lavaHolder.transform.Rotate(0, setting.lavaRotateSpeed * Time.deltaTime, 0);

			Vector3 position = lavaHolder.transform.position;
			Vector3 targetPosition = lavaPosOriginal + Vector3.up * setting.lavaRaiseAmount;
			// Only the Y gap is compared. MoveTowards lands exactly on the target, so the gap does
			// reach zero and the movement ends.
			float positionDifference = Mathf.Abs(targetPosition.y - position.y);

			// Move the lava up unless it has reached the target Y position
			if (positionDifference > 0)
				lavaHolder.transform.position = Vector3.MoveTowards(position, targetPosition, setting.lavaRaiseSpeed * Time.deltaTime);
			// Lava is up, then count time until duration around and then lower
			else
			{
				// Active time counts only once the lava has fully risen.
				subStateTimer += Time.deltaTime;

				// Lowering waits while the player is dead, so the lava stays up until then.
				if (subStateTimer > setting.lavaActiveDuration && !stateMachine.arenaHandler.IsPlayerDead())
					SetLowerState();
			}
		}

		// ---------------------------------------------------------------------------------------------------------
		private void SetLowerState()
		{
			// subStateTimer is not reset; the lower phase ends on position alone.
			state = State.Lower;
		}

		// ---------------------------------------------------------------------------------------------------------
		private void LowerState()
		{
			DamageCheck();
			lavaHolder.transform.Rotate(0, setting.lavaRotateSpeed * Time.deltaTime, 0);

			Vector3 position = lavaHolder.transform.position;
			Vector3 targetPosition = lavaPosOriginal;
			float positionDifference = Mathf.Abs(targetPosition.y - position.y);

			if (positionDifference > 0)
				lavaHolder.transform.position = Vector3.MoveTowards(position, targetPosition, setting.lavaLowerSpeed * Time.deltaTime);
			else
			{
				// Once the lava is back at its rest height, the attack ends in idle.
				stateMachine.idleState.PrepareState(-1, -1);
				stateMachine.ChangeState<IdleState>();
			}
		}

		// ---------------------------------------------------------------------------------------------------------
		private void SetCancelState()
		{
			// Only records the cancel; the defend state is entered on the next OnUpdate.
			state = State.Cancel;
		}

		// ---------------------------------------------------------------------------------------------------------
		private void CancelState()
		{
			stateMachine.arenaHandler.boss.ChangeState<DefendState>();
		}

		// ---------------------------------------------------------------------------------------------------------
		public override void OnUpdate(float stateTime)
		{
			switch (state)
			{
				case State.Charge: ChargeState(); break;
				case State.Warning: WarningState(); break;
				case State.Raise: RaiseState(); break;
				case State.Lower: LowerState(); break;
				case State.Cancel: CancelState(); break;
			}
			// Written after the sub-state runs on every frame. During raise and lower, lavaColor
			// keeps its last value.
			lavaMaterialInstance.SetColor(baseColorId, lavaColor);
			lavaMaterialInstance.SetColor(emissionColorId, lavaColor);
		}

		// ---------------------------------------------------------------------------------------------------------
		public override void OnFixedUpdate(float stateTime)
		{
		}

		// ---------------------------------------------------------------------------------------------------------
		private void DamageCheck()
		{
			bool playerDead = stateMachine.arenaHandler.IsPlayerDead();
			// A player who is already dead takes no more damage.
			if (playerInside && !playerDead)
			{
				// The kill flag passed to DamagePlayer is true only for the Kill danger type; the
				// type itself is passed as well.
				bool kill = setting.damageType == SunBossDanger.Type.Kill;
				stateMachine.arenaHandler.DamagePlayer(lavaHolder, Vector3.up * setting.playerUpwardsForce, setting.playerImpactAngularForce, 0.75f, 6, false, kill, 4, setting.damageType);
			}
		}

		// ---------------------------------------------------------------------------------------------------------
		public override void CancelAttack()
		{
			SetCancelState();
		}

		// ---------------------------------------------------------------------------------------------------------
		private void TriggerEnter(Collider coll)
		{
			// Events from any collider other than the player's are ignored.
			if (coll != Globals.player.collider)
				return;

			playerInside = true;
		}

		// ---------------------------------------------------------------------------------------------------------
		private void TriggerExit(Collider coll)
		{
			if (coll != Globals.player.collider)
				return;

			playerInside = false;
		}
		// ---------------------------------------------------------------------------------------------------------
	}
}
