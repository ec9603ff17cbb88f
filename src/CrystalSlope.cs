/*
 * Switches a crystal slope between a blocking, broken form and a traversable one each time a
 * linked bullet switch or pressure plate fires. OnSwitchHit picks the direction from _active. The
 * Set*State methods start the animator crossfade, audio, particles and timer. Update then advances
 * the Opening or Closing state each frame, fading the shared light material and changing the
 * blocking collider once removeColliderTime passes. LoadFinished forces the open form directly.
 */
using System;
using Gameplay;
using UnityEngine;
using UnityEngine.Serialization;

public class CrystalSlope : MonoBehaviour
{
	public BulletSwitch bulletSwitch;
	public PressurePlateInteractive pressurePlateInteractive;

	[Space]
	public Animator animator;
	public GameObject blockingCollider;
	public Renderer[] lights;
	
	[Space]
	public ParticleSystem openParticles;
	public ParticleSystem closeParticles;
	
	[Space]
	[FormerlySerializedAs("formSlopeAud")]
	public AudioSourceController audActivateSlope;
	public AudioSourceController audDeactivateSlope;
	public AudioSourceController audIdle;

	[Header("Rumble"), Space] public RumbleSettings openRumble;
		
	public bool startBroken = true;
	public float removeColliderTime = 1f;
	
	Material lightMaterialInstance;
	Color baseColorTarget;
	Color emmissionColorTarget;

	float timer;

	private static int emissionColorId = Shader.PropertyToID("_EmissionColor");

	// Use this for initialization
	void Start ()
	{
		if (lights.Length > 0)
		{
			// All lights share one material copy, so a single color change fades them together;
			// with no lights, lightMaterialInstance stays null and UpdateLight does nothing.
			lightMaterialInstance = new Material(lights[0].sharedMaterial);
			for (int i = 0, l = lights.Length; i < l; ++i)
			{
				lights[i].sharedMaterial = lightMaterialInstance;
			}
			
			// The authored colors are kept as fade targets, and then the lights start black.
			baseColorTarget = lightMaterialInstance.color;
			emmissionColorTarget = lightMaterialInstance.GetColor(emissionColorId);
		
			lightMaterialInstance.color = Color.black;
			lightMaterialInstance.SetColor(emissionColorId, Color.black);
		}

		// Keeps the slope's animator pose when the object is disabled and re-enabled.
		animator.keepAnimatorStateOnDisable = true;
		
		if (bulletSwitch)
		{
			bulletSwitch.switchActivated += OnSwitchHit;
			// A hit on an already active switch also toggles, so every hit flips the slope.
			bulletSwitch.switchActivated_alreadyActive += OnSwitchHit;
		}

		if (pressurePlateInteractive)
		{
			pressurePlateInteractive.plateDown += OnSwitchHit;
		}

		// A slope that starts intact jumps to the end (normalized time 1) of the traversable
		// animation, with full lights and no collider.
		if (startBroken)
		{
			blockingCollider.SetActive(true);
			state = State.Closed;

			Audio.Play(audIdle, this);
		}
		else
		{
			animator.Play(Anims.TraversableSlope, 0, 1);
			blockingCollider.SetActive(false);
			UpdateLight(1);
			state = State.Open;
		}

		_active = state == State.Open; // needs to check state is equal in case loading from save
	}

	private void OnDestroy()
	{
		if (bulletSwitch)
		{
			try
			{
				bulletSwitch.switchActivated -= OnSwitchHit;
				bulletSwitch.switchActivated_alreadyActive -= OnSwitchHit;
			}
			catch (Exception) { /* no-op */ }
		}
	}

	/// <summary>
	/// Puts the slope straight into the open form with no crossfade, activation sound or particles,
	/// and stops the idle sound.
	/// </summary>
	public void LoadFinished()
	{
		animator.Play(Anims.TraversableSlope, 0, 1);
		blockingCollider.SetActive(false);
		UpdateLight(1);
		state = State.Open;
		_active = true;
		Audio.Stop(audIdle, this);
	}

	/// BUNCH OF ANIMATOR CONTROL STUFF
	void SetOpenState()
	{
		animator.CrossFadeInFixedTime(Anims.FormSlope, 0.25f);
		
		Audio.Stop(audIdle, this);
		Audio.Play(audActivateSlope, this);
		
		if (openParticles != null) {
			// Stopping emission before Play restarts the effect even if it was already running;
			// particles already emitted are left to finish.
			openParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
			openParticles.Play(true);
		}

		if (closeParticles != null) {
			closeParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
		}

		if (openRumble != null) {
			RumbleManager.Rumble(openRumble, gameObject);
		}
		
		timer = 0;
		state = State.Openening;
		_active = true;
	}
	
	void OpeningState()
	{
		timer += Time.deltaTime;

		// Lights reach full brightness at 0.5 s, and Color.Lerp clamps larger fractions to 1, but
		// the collider is removed only after removeColliderTime, which is 1 s by default.
		var fraction = (timer / 0.5f);
		UpdateLight(fraction);

		if (timer > removeColliderTime)
		{
			blockingCollider.SetActive(false);
			state = State.Open;
		}
	}

	void SetCloseState()
	{
		animator.CrossFadeInFixedTime(Anims.BreakSlope, 0.25f);

		timer = 0;
		state = State.Closing;
		// Closing restores the collider at its start, whereas opening removes it only at its end.
		blockingCollider.SetActive(true);
		_active = false;
		
		Audio.Play(audIdle, this);
		Audio.Play(audDeactivateSlope, this);
		
		if (openParticles != null) {
			openParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
		}

		if (closeParticles != null) {
			closeParticles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
			closeParticles.Play(true);
		}
	}

	void ClosingState()
	{
		timer += Time.deltaTime;

		// Fades from full at 0 s to black at 0.5 s; at 0.25 s the fraction is 0.5.
		float fraction = 1 - (timer / 0.5f);
		UpdateLight(fraction);

		if (timer > removeColliderTime)
		{
			state = State.Closed;
		}
	}

	private static class Anims
	{
		internal static readonly int TraversableSlope = Animator.StringToHash("TraversableSlope");
		internal static readonly int ImpassableSlope = Animator.StringToHash("ImpassableSlope");
		internal static readonly int FormSlope = Animator.StringToHash("Form Slope Anim");
		internal static readonly int BreakSlope = Animator.StringToHash("Break Slope Anim");
	}

	enum State
	{
		Unknown,
		Closed,
		Openening,
		Open,
		Closing,
	}
	/// <summary>
	/// Update acts only in Openening and Closing; the other states are resting states.
	/// </summary>
	State state;
	bool _active; // This only changes once the hit switch changes state, NOT when the animation is completed.

	// Update is called once per frame
	void Update ()
	{
		switch (state)
		{
			case State.Openening:
				OpeningState();
				break;
			case State.Closing:
				ClosingState();
				break;
		}
	}

	void UpdateLight( float fraction)
	{
	    if (lightMaterialInstance == null) return;
        
		lightMaterialInstance.color = Color.Lerp(Color.black, baseColorTarget, fraction);
		Color emmissionColor = Color.Lerp(Color.black, emmissionColorTarget, fraction);
		lightMaterialInstance.SetColor(emissionColorId, emmissionColor);
	}

	/// <summary>
	/// Chooses by _active rather than state, so a hit during a transition reverses its direction.
	/// </summary>
	void OnSwitchHit ()
	{
		if (_active) {
			SetCloseState();
		} else {
			SetOpenState();
		}
	}
}
