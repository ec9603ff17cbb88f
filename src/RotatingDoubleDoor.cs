/*
 * Swings a pair of door leaves between closeAngle and openAngle, aiming for openAngle while an orb
 * is attached to orbSwitch and for closeAngle after it is detached. Each Update pushes a velocity
 * toward the target angle, applies friction, and moves the angle by that velocity. Hitting either
 * limit makes the door bounce back or settle there. The right leaf's angle is mirrored onto the
 * left leaf. The moving sound starts with motion and is replaced by an opened or closed sound when
 * the door settles.
 */
using UnityEngine;

public class RotatingDoubleDoor : MonoBehaviour
{
	[Space]
	public float acceleration = 1f;

	public float maxSpeed = 1f;

	public float friction = 0.05f;

	[Space]
	public float openAngle = 10f;

	/// <summary>
	/// Share of the velocity kept, with its sign reversed, when the door hits openAngle faster than
	/// bounceThreshold; for example, a velocity of 2 with 0.5 becomes -1.
	/// </summary>
	public float bounceOpen = 0.5f;

	public float bounceClose = 0.5f;

	[Space]
	public float bounceThreshold = 0.5f;

	public OrbSwitch orbSwitch;

	public Transform doorRight;

	public Transform doorLeft;

	[Space]
	public float closeAngle;

	[Space]
	public GameObject rumbleTarget;

	public RumbleSettings rumbleImpact;

	[Header("Particles")]
	public ParticleSystem openParticles;

	public ParticleSystem closeParticles;

	[Header("Audio")]
	public AudioSourceController audMove;

	/// <summary>
	/// Stops audMove from being restarted every frame, and lets StopMoveAudio play an arrival sound
	/// only once per stop.
	/// </summary>
	private bool isAudMovePlaying;

	private AudioParameter paramSpeed;

	public AudioSourceController audOpened;

	public AudioSourceController audClosed;

	[Range(0f, 1f)]
	public float audSpeedMultiplier = 1f;

	private float currentAngle;

	private bool isOpen;

	private float velocity;

	private void Start()
	{
		if (orbSwitch)
		{
			orbSwitch.orbAttached += OnOrbAttached;
			orbSwitch.orbDetached += OnOrbDetached;
		}
		velocity = 0f;
		paramSpeed = new AudioParameter(audMove, "speed", this);
		// Starts the simulated angle from the right leaf's current yaw, so the first Update
		// doesn't snap the door.
		currentAngle = doorRight.localEulerAngles.y;
	}

	private void Update()
	{
		float desiredAngle = isOpen ? openAngle : closeAngle;
		float angleToTarget = Mathf.DeltaAngle(currentAngle, desiredAngle);
		float pushDirection = Mathf.Sign(angleToTarget);
		// Within 0.01 degrees of the target no push is applied, so a door at rest stays still and
		// doesn't jitter around the target.
		if (System.Math.Abs(angleToTarget) < 0.01f)
		{
			pushDirection = 0f;
		}
		velocity += pushDirection * acceleration * Time.fixedDeltaTime;
		if (Mathf.Abs(velocity) > maxSpeed)
		{
			velocity = Mathf.Sign(velocity) * maxSpeed;
		}
		if (Mathf.Abs(velocity) > 0f)
		{
			velocity -= Mathf.Sign(velocity) * friction * Time.fixedDeltaTime;
		}
		float newAngle = currentAngle + velocity * Time.deltaTime;
		// The angle is kept between closeAngle and openAngle. A fast hit reverses the velocity,
		// while a slow hit settles and fires the stop effects. Later frames land exactly on the
		// limit without passing it, so those effects don't repeat.
		if (newAngle > openAngle)
		{
			if (bounceOpen > 0f && Mathf.Abs(velocity) > bounceThreshold)
			{
				newAngle = openAngle;
				velocity *= 0f - bounceOpen;
			}
			else
			{
				newAngle = openAngle;
				velocity = 0f;
				StopMoveAudio(audOpened);
				RumbleManager.Rumble(rumbleImpact, rumbleTarget);
			}
		}
		if (newAngle < closeAngle)
		{
			if (bounceClose > 0f && Mathf.Abs(velocity) > bounceThreshold)
			{
				newAngle = closeAngle;
				velocity *= 0f - bounceClose;
			}
			else
			{
				newAngle = closeAngle;
				velocity = 0f;
				StopMoveAudio(audClosed);
				RumbleManager.Rumble(rumbleImpact, rumbleTarget);
			}
		}
		float speed = Mathf.Clamp(Mathf.Abs(velocity), 0f, maxSpeed);
		// Speeds under 0.01 count as zero, so a tiny leftover velocity doesn't start the moving
		// sound.
		if (speed < 0.01f)
		{
			speed = 0f;
		}
		if (speed > 0f && !isAudMovePlaying)
		{
			Audio.Play(audMove, this);
			isAudMovePlaying = true;
		}
		// Normalised value for the speed audio parameter; for example, a speed of 0.5 with
		// maxSpeed 1 and audSpeedMultiplier 1 sets 0.5.
		paramSpeed.Set(speed / maxSpeed * audSpeedMultiplier);
		doorRight.localEulerAngles = new Vector3(0f, newAngle, 0f);
		if ((bool)doorLeft)
		{
			// The left leaf gets the negated angle, so the two leaves swing as mirror images.
			doorLeft.localEulerAngles = new Vector3(0f, 0f - newAngle, 0f);
		}
		currentAngle = newAngle;
	}

	private void OnOrbDetached()
	{
		isOpen = false;
		// Particles only switch when the door is resting at the end it is leaving. A detach during
		// a swing changes only the target angle.
		if (Mathf.Approximately(currentAngle, openAngle))
		{
			if (openParticles != null)
			{
				openParticles.Stop();
			}
			if (closeParticles != null)
			{
				closeParticles.Play();
			}
		}
	}

	private void OnOrbAttached()
	{
		isOpen = true;
		if (Mathf.Approximately(currentAngle, closeAngle))
		{
			if (closeParticles != null)
			{
				closeParticles.Stop();
			}
			if (openParticles != null)
			{
				openParticles.Play();
			}
		}
	}

	private void StopMoveAudio(AudioSourceController asc = null)
	{
		// If the moving sound isn't playing, nothing is played, so a repeated arrival with no
		// motion makes no sound.
		if (isAudMovePlaying)
		{
			Audio.Stop(audMove, this);
			isAudMovePlaying = false;
			if (asc != null)
			{
				Audio.Play(asc, this);
			}
		}
	}
}
