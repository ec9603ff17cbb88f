/*
 * Animates a bridge that extends and retracts according to the isExtended flag. Pressure-plate
 * events toggle the flag, and the player entering closeTrigger clears it. Each frame Update moves
 * extendTimer between 0 and animLength at a signed speed that blends toward plus or minus one, so
 * a reversal mid-motion eases instead of snapping. The resulting fraction scrubs the animator,
 * scales the center piece and end wall through extendCurve, and fires rumble at both ends. When
 * isDynamic is set, it also plays threshold-based one-shot and loop sounds.
 */
using FMODUnity;
using UnityEngine;


public class ExtendingBridge : MonoBehaviour
{
	public PressurePlate pressurePlate;
	public CollisionEvents closeTrigger;


	[Space]
	public Transform bridgeEndPiece;
	public Transform bridgeCenterPiece;
	public Transform endWallCollider;
	public Transform extendedPivot;
	public Transform closedPivot;

	[Space]
	public Animator bridgeAnimator;

	[Space]
	public RumbleSettings rumbleImpact;

	[Space]
	public bool isExtended;
	public AnimationCurve extendCurve;
	public float extendBlendSpeed = 5.0f;
	
	private float extendAnimSpeed;
	private float extendTimer;

	static float animLength = 1.65f;
	static int _extend = Animator.StringToHash("Extend");

	[Header("Audio")] 
	public AudioSourceController audOneshot;
	private bool hasPlayedAudOneshot;

	public bool isDynamic;

	[Header("Dynamic Audio")] 
	public AudioSourceController audStartClosed;
	private bool hasPlayedAudStartClosed;
	
	[Space]
	public AudioSourceController audImpactOpen;
	private bool hasPlayedAudImpactOpen;
	[Range(0.0f, 1.0f)] public float impactOpenThreshold;

	[Space]
	public AudioSourceController audImpactClose;
	private bool hasPlayedAudImpactClose;
	[Range(0.0f, 1.0f)] public float impactCloseThreshold;
	
	[Space]
	public AudioSourceController audImpactStepsClose;
	private bool hasPlayedImpactStepsClose;
	[Range(0.0f, 1.0f)] public float impactStepsCloseThreshold;

	[Space]
	public AudioSourceController audLoop;
	private bool hasPlayedAudLoop;

	private AudioParameter paramLoopFrac;

	void Start()
	{
		// Keeps the scrubbed Extend pose when the object is disabled, so re-enabling does not
		// reset the bridge's look.
		bridgeAnimator.keepAnimatorStateOnDisable = true;

		if (pressurePlate)
		{
			// Press and release both toggle, so each plate transition flips the bridge direction.
			pressurePlate.plateDown += ToggleState;
			pressurePlate.plateUp += ToggleState;
		}

		if (closeTrigger)
		{
			closeTrigger.OnTriggerEnterEvent += TriggerEnter;
		}

		// Snaps to the serialized start state without animating; the timer is set to the matching
		// end, so Update begins at rest.
		SetBridgePos(isExtended);
		
		
		if (audLoop)
		{
			paramLoopFrac = new AudioParameter(audLoop, "frac_filtered", this);
		}
	}

	public void SetBridgePos(bool extended)
	{
		if (extended)
		{
			isExtended = true;
			extendTimer = animLength;
			UpdateBridgePos(1.0f);
		}
		else
		{
			isExtended = false;
			extendTimer = 0.0f;
			UpdateBridgePos(0.0f);
		}
	}

	void Update()
	{
		if (isExtended)
		{
			// At the closed end, a fresh extension starts at full speed; otherwise speed eases.
			// For example, going from -1 to +1 with extendBlendSpeed 5 takes 0.4 s.
			if (extendTimer <= 0.0f)
			{
				extendAnimSpeed = 1.0f;
			}
			else
			{
				extendAnimSpeed = Mathf.MoveTowards(extendAnimSpeed, 1.0f, extendBlendSpeed * Time.deltaTime);
			}
		}
		else
		{
			if (extendTimer >= animLength)
			{
				extendAnimSpeed = -1.0f;
			}
			else
			{
				extendAnimSpeed = Mathf.MoveTowards(extendAnimSpeed, -1.0f, extendBlendSpeed * Time.deltaTime);
			}
		}

		float prevTimer = extendTimer;

		extendTimer += extendAnimSpeed * Time.deltaTime;
		extendTimer = Mathf.Clamp(extendTimer, 0.0f, animLength);

		// Crossing 0.9 s on the way out fires the rumble once; with animLength 1.65 that is about
		// 55% open.
		if (isExtended && extendTimer >= 0.9f && prevTimer < 0.9f)
		{
			RumbleManager.Rumble(rumbleImpact, bridgeEndPiece.gameObject);
		}

		if (!isExtended && extendTimer <= 0.0f && prevTimer > 0.0f)
		{
			RumbleManager.Rumble(rumbleImpact, bridgeEndPiece.gameObject);
		}

		// Zero-duration CrossFade jumps the Extend state to this normalized time every frame; for
		// example, timer 0.825 gives 0.5.
		float openFraction = extendTimer / animLength;
		bridgeAnimator.CrossFade(_extend, 0.0f, 0, openFraction);

		// Geometry and audio update only while the timer moves, so a bridge at rest does no work
		// here.
		if (Mathf.Abs(extendTimer - prevTimer) > Mathf.Epsilon)
		{
			float positionValue = extendCurve.Evaluate(openFraction);
			UpdateBridgePos(positionValue);

			if (isDynamic)
			{
				HandleDynamicAudio(openFraction);
			}
		}
	}

	private void UpdateBridgePos(float openFraction)
	{
		if (bridgeCenterPiece)
		{
			Vector3 scale;
			// The center piece shrinks to half width and zero depth when closed.
			scale.x = Mathf.Lerp(0.5f, 1.0f, openFraction);
			scale.y = 1.0f;
			scale.z = openFraction;
			bridgeCenterPiece.localScale = scale;
		}

		Vector3 endWalllScale = Vector3.one;
		// InverseLerp clamps, so the wall has full depth at fraction 0, shrinks linearly, and is
		// disabled at 1 or above.
		endWalllScale.z = Mathf.InverseLerp(1.0f, 0.0f, openFraction);
		endWallCollider.localScale = endWalllScale;

		bool endWallActive = endWalllScale.z > 0.0f;
		endWallCollider.gameObject.SetActive(endWallActive);
	}

	public void HandleDynamicAudio(float frac)
	{
		if (isExtended)
		{
			// Clearing the close flags while extending re-arms them for the next retraction; the
			// else branch re-arms the open impact the same way.
			hasPlayedAudImpactClose = false;
			hasPlayedImpactStepsClose = false;
			
			if (!hasPlayedAudImpactOpen && frac >= impactOpenThreshold)
			{
				Audio.Play(audImpactOpen, this);				
				hasPlayedAudImpactOpen = true;
			}
		}
		else
		{
			hasPlayedAudImpactOpen = false;
			
			if (!hasPlayedImpactStepsClose && frac <= impactStepsCloseThreshold)
			{
				Audio.Play(audImpactStepsClose, this);				
				hasPlayedImpactStepsClose = true;
			}
			
			if (!hasPlayedAudImpactClose && frac <= impactCloseThreshold)
			{
				Audio.Play(audImpactClose, this);				
				hasPlayedAudImpactClose = true;
			}
		}

		// The loop runs only strictly between the ends; reaching 0 or 1 stops it and re-arms the
		// start-closed cue.
		if (audLoop && frac > 0.0f && frac < 1.0f)
		{
			paramLoopFrac.Set(frac);

			if (!hasPlayedAudLoop)
			{
				Audio.Play(audLoop, this);				
				hasPlayedAudLoop = true;


				// The start-closed cue plays only when the loop begins below half open.
				if (!hasPlayedAudStartClosed && frac < 0.5f)
				{
					Audio.Play(audStartClosed, this);				
					hasPlayedAudStartClosed = true;
				}
			}
		}
		else
		{
			if (hasPlayedAudLoop)
			{
				Audio.Stop(audLoop, this);
				hasPlayedAudLoop = false;
				hasPlayedAudStartClosed = false;
			}
		}
	}

	public void SetExtended(bool value)
	{
		isExtended = value;
	}

	void ToggleState()
	{
		isExtended = !isExtended;
	}

	void TriggerEnter(Collider coll)
	{
		// Only the player's collider retracts the bridge; the non-dynamic one-shot plays once per
		// component, since its flag is never cleared.
		if (coll == Globals.player.collider)
		{
			isExtended = false;

			if (!isDynamic && audOneshot && !hasPlayedAudOneshot)
			{
				Audio.Play(audOneshot, this);
				hasPlayedAudOneshot = true;
			}
		}
	}
}
