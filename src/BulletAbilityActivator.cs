/*
 * Drives a pad that lights up and hands over the bullet ability while the player stands inside its
 * triggers carrying an unlocked bullet orb. Awake subscribes to each CollisionEvents trigger and
 * starts the pad in AbilityLocked. Update polls Globals.bulletAbility until it reports the ability
 * unlocked, then moves the pad to AbilityUnlocked, or to Inside if the triggers already count the
 * player. Trigger enter and exit events keep insideTriggerCount up to date, switch between
 * AbilityUnlocked and Inside, toggle the ability and register the pad with the player. Update also
 * compares the aiming flag with the previous frame to drive three lerp weights that shape the
 * particles and the force field, and TurnOff and TurnOn freeze and revive the pad.
 */
using System.Collections.Generic;
using Gameplay;
using UnityEngine;

[RequireComponent(typeof(CollisionEvents))]
public class BulletAbilityActivator : MonoBehaviour, iStompable
{
	/// <summary>
	/// AbilityLocked lasts until the ability unlocks. AbilityUnlocked and Inside differ only in
	/// whether the player counts as inside. TurnedOff ignores triggers and fades the circuit to
	/// black.
	/// </summary>
	public enum State
	{
		AbilityLocked,
		AbilityUnlocked,
		Inside,
		TurnedOff
	}

	public float particleUnlockedSpeed = 0.33f;
	public float particleInsideSpeed = 1f;
	public float particleInsideForceFieldStrength = 16f;
	public float unlockedColorBlendSpeed = 5f;
	public float insideColorBlendSpeed = 10f;
	/// <summary>
	/// Scales only the upper end of the orbital Y speed that Update applies as the inside weight
	/// rises, from 1 up to 4 times this factor.
	/// </summary>
	public float orbitalSpeedFactor { get; set; } = 1f;

	/// <summary>
	/// Extra trigger volumes whose enter and exit events Awake routes to the same handlers as this
	/// object's own trigger callbacks; null entries are skipped.
	/// </summary>
	public CollisionEvents[] triggers;

	public Renderer circuitRenderer;

	public Material abilityLockedMaterial;

	public Material abilityUnlockedMaterial;

	[Space]
	public bool dontPlayParticles;

	public ParticleSystem particlesUnlocked;

	public ParticleSystemForceField particleForceField;

	[ReadOnly]
	public int insideTriggerCount;

	[ReadOnly]
	public State state = State.AbilityLocked;

	/// <summary>
	/// Per-pad copy of abilityUnlockedMaterial, so colour changes don't reach other renderers that
	/// share the asset; OnDestroy destroys it.
	/// </summary>
	private Material unlockedMaterialInstance;

	[Space]
	public Color unlockedColor = Color.green;

	[Space]
	public Color insideColor = Color.white;

	/// <summary>
	/// Colour last written to the material instance; BlendColor eases it toward a target and the
	/// TurnedOff fade starts from it.
	/// </summary>
	private Color currentColor;

	private int baseColorId;

	private int emissionColorId;

	/// <summary>
	/// Seconds spent in TurnedOff across every turn-off, since nothing here resets it; the fade
	/// reaches black once it passes one.
	/// </summary>
	private float turnedOffTimer;

	/// <summary>
	/// Aiming flag from the previous Update, used to detect the frame where aiming starts and the
	/// frame where it is released.
	/// </summary>
	private bool _prevFrameIsAiming;

	[Header("Audio")]
	public AudioSourceController activateBulletCircleAud;

	public AudioSourceController deactivateBulletCircleAud;

	[Space]
	public bool isSpecialSwitchesPad;

	/// <summary>
	/// Aim-assist targets handed to the bullet ability while inside; only the first entry's
	/// GetIsAimActive decides whether the whole list is passed.
	/// </summary>
	public List<Gameplay.BulletAbilityBulletTarget> aimTargets = new List<Gameplay.BulletAbilityBulletTarget>(4);

	/// <summary>
	/// Charge follows the aiming state, inside follows whether the player is inside, and fire jumps
	/// to 1 when aiming is released and then falls; Update advances all three each frame.
	/// </summary>
	private List<AnimUtils.LerpWeight> _lerpWeights;

	private AnimUtils.LerpWeight _lerpWeight_charge;

	private AnimUtils.LerpWeight _lerpWeight_inside;

	private AnimUtils.LerpWeight _lerpWeight_fire;

	private ParticleSystem.Particle[] _currentParticles;

	private void Awake()
	{
		// Hooks the external triggers so they feed the shared counter; the pad's own collider
		// reaches the same handlers through OnTriggerEnter and OnTriggerExit.
		for (int i = 0; i < triggers.Length; i++)
		{
			CollisionEvents trigger = triggers[i];
			if ((bool)trigger)
			{
				trigger.OnTriggerEnterEvent += TriggerEnter;
				trigger.OnTriggerExitEvent += TriggerExit;
			}
		}
		_lerpWeight_charge = new AnimUtils.LerpWeight(0f);
		_lerpWeight_inside = new AnimUtils.LerpWeight(0f);
		_lerpWeight_fire = new AnimUtils.LerpWeight(0f);
		_lerpWeights = new List<AnimUtils.LerpWeight>();
		_lerpWeights.Add(_lerpWeight_charge);
		_lerpWeights.Add(_lerpWeight_inside);
		_lerpWeights.Add(_lerpWeight_fire);
		// Because of this copy every pad colours independently; circuitRenderer shows the copy
		// until SetLockedState below swaps in the locked material.
		unlockedMaterialInstance = new Material(abilityUnlockedMaterial);
		currentColor = unlockedColor;
		baseColorId = Shader.PropertyToID("_BaseColor");
		emissionColorId = Shader.PropertyToID("_EmissionColor");
		unlockedMaterialInstance.SetColor(emissionColorId, currentColor);
		unlockedMaterialInstance.SetColor(baseColorId, currentColor);
		if (circuitRenderer != null)
		{
			circuitRenderer.sharedMaterial = unlockedMaterialInstance;
		}
		if (particlesUnlocked != null)
		{
			// Particles stay hidden until the ability unlocks, and the force field starts with no
			// pull.
			particlesUnlocked.gameObject.SetActive(false);
			if (particleForceField != null)
			{
				particleForceField.gravity = 0f;
				particleForceField.rotationAttraction = 0f;
			}
			// Buffer sized to the system's maximum so GetParticles can read every live particle
			// when aiming is released.
			_currentParticles = new ParticleSystem.Particle[particlesUnlocked.main.maxParticles];
		}
		insideTriggerCount = 0;
		SetLockedState();
	}

	private void OnDestroy()
	{
		if ((bool)unlockedMaterialInstance)
		{
			Object.Destroy(unlockedMaterialInstance);
		}
	}

	private void OnDisable()
	{
		if (state == State.Inside)
		{
			insideTriggerCount = 0;
			if (Globals.player != null)
			{
				Globals.player.RemoveStompable(this);
			}
			if (Globals.bulletAbility != null)
			{
				Globals.bulletAbility.SetIsActive(false);
				Globals.bulletAbility.SetAimAssistTargets(null);
			}
			SetBulletAbilityActiveState();
		}
	}

	private void Update()
	{
		bool hasParticles = particlesUnlocked != null;
		switch (state)
		{
		case State.AbilityLocked:
			LockedState();
			break;
		case State.AbilityUnlocked:
			UnlockedState();
			break;
		case State.Inside:
			// Aim targets are re-checked every frame while inside because the first target's
			// aim-active flag can change; the force field follows the player's orb carry point.
			HandleAimTargets();
			BlendColor(insideColor, insideColorBlendSpeed);
			if (particleForceField != null)
			{
				particleForceField.transform.position = Globals.player.orbCarryTransform.position;
			}
			break;
		case State.TurnedOff:
		{
			// InverseLerp over 0..1 turns the timer into a fade fraction: at 0.25 s the circuit
			// shows 0.75 of currentColor blended with black, and from 1 s on it stays black.
			turnedOffTimer += Time.deltaTime;
			float t = Mathf.InverseLerp(0f, 1f, turnedOffTimer);
			Color fadedColor = Color.Lerp(currentColor, Color.black, t);
			unlockedMaterialInstance.SetColor(emissionColorId, fadedColor);
			unlockedMaterialInstance.SetColor(baseColorId, fadedColor);
			break;
		}
		}
		// Reacts only on the frame the aiming flag changes. Starting to aim while inside starts
		// charge toward 1 and restarts the particles; any other change starts it toward 0.
		if (_prevFrameIsAiming != Globals.bulletAbility.IsAiming)
		{
			if (state == State.Inside && Globals.bulletAbility.IsAiming)
			{
				_lerpWeight_charge.Start(1f, 1f);
				if (!dontPlayParticles && hasParticles)
				{
					ParticleSystem.MainModule main = particlesUnlocked.main;
					main.playOnAwake = true;
					particlesUnlocked.Play(true);
				}
			}
			else
			{
				_lerpWeight_charge.Start(0f, 0f);
			}
		}
		// Releasing aim while inside sets fire to 1 and starts it back toward 0. It also trims the
		// live particles: indexes 0 to 40 (41 particles) keep 0.5 to 1 s of life, and the rest die
		// at once.
		if (state == State.Inside && _prevFrameIsAiming && !Globals.bulletAbility.IsAiming)
		{
			_lerpWeight_fire.SetCurrentValue(1f);
			_lerpWeight_fire.Start(0f, 3f);
			if (hasParticles)
			{
				int particleCount = particlesUnlocked.GetParticles(_currentParticles);
				for (int i = 0; i < particleCount; i++)
				{
					ref ParticleSystem.Particle particle = ref _currentParticles[i];
					particle.remainingLifetime = ((i <= 40) ? Random.Range(0.5f, 1f) : 0f);
				}
				particlesUnlocked.SetParticles(_currentParticles, particleCount);
			}
		}
		// The weights are mapped onto particle modules every frame. At inside weight 0.5, emission
		// is 22.5 per second and orbital Y sits halfway between 1 and 4 times orbitalSpeedFactor.
		// The fire weight shortens lifetime toward a tenth and raises noise and damping.
		if (hasParticles)
		{
			ParticleSystem.EmissionModule emission = particlesUnlocked.emission;
			emission.rateOverTime = Mathf.Lerp(15f, 30f, _lerpWeight_inside.value);
			ParticleSystem.VelocityOverLifetimeModule velocityOverLifetime = particlesUnlocked.velocityOverLifetime;
			velocityOverLifetime.orbitalY = Mathf.Lerp(1f, 4f * orbitalSpeedFactor, _lerpWeight_inside.value);
			ParticleSystem.MainModule main = particlesUnlocked.main;
			main.startLifetimeMultiplier = Mathf.Lerp(1f, 0.1f, _lerpWeight_fire.value);
			ParticleSystem.NoiseModule noise = particlesUnlocked.noise;
			noise.strength = Mathf.Lerp(0.2f, 3f, _lerpWeight_fire.value);
			ParticleSystem.LimitVelocityOverLifetimeModule limitVelocityOverLifetime = particlesUnlocked.limitVelocityOverLifetime;
			limitVelocityOverLifetime.dampen = Mathf.Lerp(0f, 0.05f, _lerpWeight_fire.value);
		}
		// Stored after both checks on the aiming flag, so next frame they compare against this
		// frame's value.
		_prevFrameIsAiming = Globals.bulletAbility.IsAiming;
		if (particleForceField != null)
		{
			// Pull scales with charge: with the default strength of 16, half charge gives a
			// gravity of 8.
			particleForceField.gravity = particleInsideForceFieldStrength * _lerpWeight_charge.value;
			particleForceField.rotationAttraction = _lerpWeight_charge.value;
		}
		// All three weights are advanced once per frame, after this frame's values have been
		// applied.
		for (int j = 0; j < _lerpWeights.Count; j++)
		{
			_lerpWeights[j].Update();
		}
	}

	/// <summary>
	/// Shows the locked material if one is assigned and marks the pad locked; Update then polls
	/// LockedState until the ability unlocks.
	/// </summary>
	private void SetLockedState()
	{
		if (abilityLockedMaterial != null && circuitRenderer != null)
		{
			circuitRenderer.sharedMaterial = abilityLockedMaterial;
		}
		state = State.AbilityLocked;
	}

	/// <summary>
	/// Once the global bullet ability reports unlocked, the pad moves to an active state on this
	/// same frame.
	/// </summary>
	private void LockedState()
	{
		if ((bool)Globals.bulletAbility && Globals.bulletAbility.IsAbilityUnlocked())
		{
			SetBulletAbilityActiveState();
		}
	}

	/// <summary>
	/// Settles the pad in AbilityUnlocked, or in Inside while the player still overlaps a trigger.
	/// Particles are shown and the unlocked material restored only when the pad is not already
	/// Inside, while particle speed, force field and the inside weight are always reset to the
	/// unlocked look. The callers that leave Inside zero or decrement insideTriggerCount first, so
	/// the pad lands on AbilityUnlocked. Reaching Inside here bypasses SetInsideState, so no
	/// activation sound plays and the ability is not switched on.
	/// </summary>
	private void SetBulletAbilityActiveState()
	{
		if (state != State.Inside)
		{
			if (particlesUnlocked != null && (bool)particlesUnlocked)
			{
				particlesUnlocked.gameObject.SetActive(true);
				if (!dontPlayParticles)
				{
					ParticleSystem.MainModule main = particlesUnlocked.main;
					main.playOnAwake = true;
					particlesUnlocked.Play(true);
				}
			}
			if (unlockedMaterialInstance != null && circuitRenderer != null)
			{
				circuitRenderer.sharedMaterial = unlockedMaterialInstance;
			}
		}
		if (particlesUnlocked != null)
		{
			ParticleSystem.VelocityOverLifetimeModule velocityOverLifetime = particlesUnlocked.velocityOverLifetime;
			velocityOverLifetime.speedModifierMultiplier = particleUnlockedSpeed;
			if (particleForceField != null)
			{
				particleForceField.gravity = 0f;
				particleForceField.rotationAttraction = 0f;
			}
			_lerpWeight_inside.Start(0f, 1f);
		}
		if (insideTriggerCount > 0)
		{
			state = State.Inside;
		}
		else
		{
			state = State.AbilityUnlocked;
		}
		// Called every time so aim assist is cleared whenever the resulting state is not Inside.
		HandleAimTargets();
	}

	/// <summary>
	/// Ends any inside session (deactivation sound, switch audio, ability off) before freezing the
	/// pad in TurnedOff, where triggers are ignored and Update fades the circuit out.
	/// </summary>
	public void TurnOff()
	{
		if (insideTriggerCount > 0)
		{
			insideTriggerCount = 0;
			Globals.player.RemoveStompable(this);
			if (state == State.Inside)
			{
				Audio.Play(deactivateBulletCircleAud, this);
				if (isSpecialSwitchesPad)
				{
					Globals.bulletAbility.SetSwitchAudioPlayAllowance(true);
				}
				SetBulletAbilityActiveState();
				SetAbilityActivation(false);
			}
		}
		state = State.TurnedOff;
		if (particlesUnlocked != null)
		{
			particlesUnlocked.Stop();
		}
	}

	/// <summary>
	/// Coming out of TurnedOff, it captures the faded colour so blending resumes from what is
	/// visible. It then returns the pad to AbilityUnlocked or Inside; with withParticles false,
	/// existing particles finish but no new ones are emitted.
	/// </summary>
	public void TurnOn(bool withParticles = true)
	{
		if (state == State.TurnedOff)
		{
			currentColor = unlockedMaterialInstance.GetColor(baseColorId);
		}
		SetBulletAbilityActiveState();
		if (!(particlesUnlocked != null))
		{
			return;
		}
		if (withParticles)
		{
			particlesUnlocked.Play(true);
		}
		else
		{
			particlesUnlocked.Stop(true, ParticleSystemStopBehavior.StopEmitting);
		}
	}

	private void UnlockedState()
	{
		BlendColor(unlockedColor, unlockedColorBlendSpeed);
	}

	/// <summary>
	/// Runs only on the enter that flips AbilityUnlocked to Inside. It plays the activation sound,
	/// mutes switch audio on the special pad, turns the ability on and speeds up the particles.
	/// </summary>
	private void SetInsideState()
	{
		Audio.Play(activateBulletCircleAud, this);
		if (isSpecialSwitchesPad)
		{
			Globals.bulletAbility.SetSwitchAudioPlayAllowance(false);
		}
		SetAbilityActivation(true);
		if (particlesUnlocked != null)
		{
			ParticleSystem.VelocityOverLifetimeModule velocityOverLifetime = particlesUnlocked.velocityOverLifetime;
			velocityOverLifetime.speedModifierMultiplier = particleInsideSpeed;
			_lerpWeight_inside.Start(1f, 1f);
		}
		state = State.Inside;
		HandleAimTargets();
	}

	/// <summary>
	/// Exponential ease: each frame it covers blendSpeed times deltaTime of the remaining gap, for
	/// example about a sixth of the way at speed 10 and 60 fps. The material is rewritten only
	/// while the colours still differ.
	/// </summary>
	private void BlendColor(Color targetColor, float blendSpeed)
	{
		if (currentColor != targetColor)
		{
			currentColor = Color.Lerp(currentColor, targetColor, blendSpeed * Time.deltaTime);
			if (currentColor == targetColor)
			{
				currentColor = targetColor;
			}
			unlockedMaterialInstance.SetColor(emissionColorId, currentColor);
			unlockedMaterialInstance.SetColor(baseColorId, currentColor);
		}
	}

	/// <summary>
	/// This object's own trigger collider feeds the same counter as the external triggers.
	/// </summary>
	private void OnTriggerEnter(Collider other)
	{
		TriggerEnter(other);
	}

	private void OnTriggerExit(Collider other)
	{
		TriggerExit(other);
	}

	/// <summary>
	/// Counts an overlap only for the player's collider, only while the player carries an unlocked
	/// bullet orb, and only when the pad is not turned off. Only the enter that finds the pad in
	/// AbilityUnlocked switches it to Inside; later enters just raise the count and register the
	/// pad with the player again.
	/// </summary>
	private void TriggerEnter(Collider coll)
	{
		if (state != State.TurnedOff && !(coll != Globals.player.collider))
		{
			Orb carriedOrb = Globals.player.GetCarriedOrb();
			if (!(carriedOrb == null) && carriedOrb.orbAbility == OrbAbility.OrbAbilityTypes.Bullet && carriedOrb.IsAbilityUnlocked())
			{
				insideTriggerCount++;
				Globals.player.AddInsideStompable(this);
				if (state == State.AbilityUnlocked)
				{
					SetInsideState();
				}
			}
		}
	}

	/// <summary>
	/// Uses the same checks as TriggerEnter, so an exit made after the orb was dropped is not
	/// counted. When the count drops to zero, the session ends in this order: switch audio,
	/// deactivation sound, back to an active state, then the ability turned off.
	/// </summary>
	private void TriggerExit(Collider coll)
	{
		if (state != State.TurnedOff && !(coll != Globals.player.collider))
		{
			Orb carriedOrb = Globals.player.GetCarriedOrb();
			if (!(carriedOrb == null) && carriedOrb.orbAbility == OrbAbility.OrbAbilityTypes.Bullet && carriedOrb.IsAbilityUnlocked())
			{
				insideTriggerCount--;
				// A count that would go negative is clamped to zero without running the leave
				// logic.
				if (insideTriggerCount < 0)
				{
					insideTriggerCount = 0;
				}
				else if (insideTriggerCount < 1)
				{
					Globals.player.RemoveStompable(this);
					if (state == State.Inside)
					{
						if (isSpecialSwitchesPad)
						{
							Globals.bulletAbility.SetSwitchAudioPlayAllowance(true);
						}
						Audio.Play(deactivateBulletCircleAud, this);
						SetBulletAbilityActiveState();
						SetAbilityActivation(false);
					}
				}
			}
		}
	}

	/// <summary>
	/// Toggles the global ability only if the player still carries a bullet orb, then refreshes the
	/// aim targets for the new state.
	/// </summary>
	private void SetAbilityActivation(bool stateActive)
	{
		Orb carriedOrb = Globals.player.GetCarriedOrb();
		if ((bool)carriedOrb && carriedOrb.orbAbility == OrbAbility.OrbAbilityTypes.Bullet)
		{
			Globals.bulletAbility.SetIsActive(stateActive);
			HandleAimTargets();
		}
	}

	/// <summary>
	/// Passes the whole list as aim-assist targets only while Inside and the first target reports
	/// aim active; every other case clears the targets, including an empty list.
	/// </summary>
	private void HandleAimTargets()
	{
		if (aimTargets.Count > 0)
		{
			if (state == State.Inside && aimTargets[0].GetIsAimActive())
			{
				if (Globals.bulletAbility != null)
				{
					Globals.bulletAbility.SetAimAssistTargets(aimTargets.ToArray());
				}
			}
			else if (Globals.bulletAbility != null)
			{
				Globals.bulletAbility.SetAimAssistTargets(null);
			}
		}
		else if (Globals.bulletAbility != null)
		{
			Globals.bulletAbility.SetAimAssistTargets(null);
		}
	}

	public void AbilityUnlockedInHub()
	{
	}

	/// <summary>
	/// Shows the hover only when the carried orb is an unlocked bullet orb, and never while the pad
	/// is turned off.
	/// </summary>
	public bool ShowHover()
	{
		if (state == State.TurnedOff)
		{
			return false;
		}
		Orb carriedOrb = Globals.player.GetCarriedOrb();
		if (carriedOrb != null && carriedOrb.IsAbilityUnlocked())
		{
			return carriedOrb.orbAbility == OrbAbility.OrbAbilityTypes.Bullet;
		}
		return false;
	}

	/// <summary>
	/// The pad can't be stomped; it is still registered with the player through AddInsideStompable
	/// while inside.
	/// </summary>
	public bool IsStompEnabled()
	{
		return false;
	}

	public bool AlwaysAllowForwardJumpingStomp()
	{
		return false;
	}

	public PlayerAnimation.StompType GetStompType()
	{
		return PlayerAnimation.StompType.standard;
	}

	public void IStartedAStomp()
	{
	}

	/// <summary>
	/// Duplicates are ignored; the change reaches the bullet ability at the next HandleAimTargets
	/// call, such as the next Update while inside.
	/// </summary>
	public void AddAimTarget(Gameplay.BulletAbilityBulletTarget target)
	{
		if (!aimTargets.Contains(target))
		{
			aimTargets.Add(target);
		}
	}

	public void RemoveAimTarget(Gameplay.BulletAbilityBulletTarget target)
	{
		if (aimTargets.Contains(target))
		{
			aimTargets.Remove(target);
		}
	}

	private void OnDrawGizmos()
	{
		Vector3 position = base.transform.position;
		foreach (Gameplay.BulletAbilityBulletTarget aimTarget in aimTargets)
		{
			if (!(aimTarget == null) && aimTarget.shouldAssistAim)
			{
				Vector3 directionToTarget = Vector3Extensions.Flattened(aimTarget.transform.position - position).normalized;
				Gizmos.DrawLine(position, position + directionToTarget * 8f);
			}
		}
	}
}
