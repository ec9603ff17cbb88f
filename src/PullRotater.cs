/*
 * Moves objectToTranslate around a horizontal circle about rotationCenter while the player carries
 * the matching orb, and stores progress as a 0–1 fraction of angleRange degrees. Start measures
 * the radius and the starting angle at the lift's height. Each Update turns the orb's ground
 * velocity into a signed speed along the circle's tangent, or into auto-move and autocomplete
 * speeds when the orb isn't carried. It then eases currentSpeed toward that value and integrates
 * the fraction. An optional orb switch locks movement and drives a zipper animation, and the
 * fraction also feeds audio, rumble and the getters.
 */
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Order 10 makes this Update run after scripts left at the default order 0.
/// </summary>
[DefaultExecutionOrder(10)]
public class PullRotater : MonoBehaviour {
	public Transform rotationCenter;
	public Transform objectToTranslate;

	public PullPhysicsOrb pullPhysics;

	/// <summary>
	/// Flips the direction of travel: it multiplies both the tangent used to read the pull and the
	/// angle swept per unit of fraction.
	/// </summary>
	public float pullSign = 1f;
	/// <summary>
	/// Degrees swept between fraction 0 and fraction 1.
	/// </summary>
	public float angleRange = 291f;
	/// <summary>
	/// Pull speeds up to one unit below this count as nothing and fade in to full over that last
	/// unit. With 1.5, a speed of 0.5 gives 0, 1.0 gives half and 1.5 or more gives full.
	/// </summary>
	public float minimumPullThreshold = 1.5f;

	public float thresholdDot = .33f; //minimum dot product between joystick & tangent vector to active pulling. This value should be below 1

	public float pullSpeedScale = 1f;
	public float pullSpeedScaleWhenPositiveDOT = 1f;

	public float accel = 5f;

	[Space]
	public float autoMoveBackTo1Speed;

	/// <summary>
	/// Band near fraction 0 where a released lift is pushed down toward 0.
	/// autocompleteFractionUpper is the matching band below fraction 1, where the lift is pushed
	/// up.
	/// </summary>
	public float autocompleteFraction;
	public float autocompleteFractionUpper;

	public float autocompleteSpeedMax = 5;
	public float autocompleteSpeedMin = 1;
	[Space]
	public AnimationCurve dotCurve;
	[Space]
	public Transform parentTransformTakeRoationFrom;
    public OrbContainer orbSwitchToUnlock;
    int _normalizedTime = Animator.StringToHash("_normalizedTime");




    public Animator zipperLockAnimator;
    public UniverseEvent eventZipperShieldClose;
    public UniverseEvent eventZipperShieldOpen;

    //------

    private float currentFrac;
	private float previousFrac;
    private bool isRumbling;
	private float startAngle;
	private float radius;
	private float objectStartPosY_diff; // object start pos.y - rotation center pos.y

	private bool isMoving;
	private Vector3 centerPos;

	[Header("Audio")]
	public AudioSourceController audLiftMove;
	public AudioSourceController audLiftImpact;

	AudioParameter paramProgress;
	AudioParameter paramSpeed;

	//pull value normalized by max speed
	public float speed;              // 0 -> max speed
	public float speedNormalized;    // 0 -> 1

	// used to determine when we start playing move sound (over)
    bool liftSoundIsPlaying;

    public bool moveInLocalSpace;
    public bool useParentSpace;
	[Header("Rumble")]
	public RumbleSettings rumbleRotating;

	/// <summary>
	/// Caps speed for the audio values and divides GetNormalizedPullSpeed.
	/// </summary>
	float maxSpeed = 2.2f;

	private float currentSpeed;

	public bool isBeingCarried { get; private set; }


	void Start() {
		

		Vector3 currentLiftPos;
		Vector3 currentRotPos;
        if (useParentSpace) {
            Transform parent = transform.parent;

            currentLiftPos = parent.InverseTransformPoint(objectToTranslate.position);
            currentRotPos = parent.InverseTransformPoint(rotationCenter.position);
        }
        else {
            currentLiftPos = objectToTranslate.position;
			currentRotPos = rotationCenter.position;
		}

		// The center is raised to the lift's height so the radius and angle are measured in the
		// horizontal plane only.
		objectStartPosY_diff = currentLiftPos.y - currentRotPos.y;
		centerPos=currentRotPos;
		centerPos.y += objectStartPosY_diff;

 


        Vector3 diff = currentLiftPos - centerPos;
		radius = diff.magnitude;
		diff.Normalize();

		// Angle of the lift around the center at fraction 0, measured in the XZ plane in degrees.
		startAngle = Mathf.Atan2(diff.z, diff.x)*Mathf.Rad2Deg;


		// A lift tied to an orb switch starts locked until the orb is fully seated.
		if (orbSwitchToUnlock) {
            Lock();
		}

		paramProgress = new AudioParameter(audLiftMove, "progress", this);
		paramSpeed = new AudioParameter(audLiftMove, "speed", this);

        if (zipperLockAnimator) {
            zipperLockAnimator.keepAnimatorStateOnDisable = true;
        }

    }

	/// <summary>
	/// Jumps straight to the completed end; the next Update places the object there.
	/// </summary>
	public void LoadCompleted() {
		currentFrac = 1;

    }


    public float GetCurrentSpeed() {
		return currentSpeed;
	}

	private bool isLocked;

    public void Lock() {
		isLocked = true;
    }

    public void Unlock() {
		isLocked = false;
    }
	

	private float timeOrbHasBeenOnSwitch;
	private float timeOrbHasBeenOffSwitch;

	/// <summary>
	/// Lock state and the open or close events change at once when the orb arrives or leaves. The
	/// animator only moves after the same state has held for 0.1 s. It then moves 4 units per
	/// second, so a full 0–1 swing takes 0.25 s.
	/// </summary>
	private void UpdateOrbSwitchZipperLock() {



		float targetFrac = 1;
		if (orbSwitchToUnlock.OrbFullyInPlace()) {

			if (isLocked) {
				Unlock();
				UniverseEvent.Trigger(eventZipperShieldOpen, this, "eventZipperShieldOpen");
			}

			timeOrbHasBeenOffSwitch = 0;
			timeOrbHasBeenOnSwitch += Time.deltaTime;

			targetFrac = 0;
			if (timeOrbHasBeenOnSwitch < 0.1f ) {
				return;
			}

		}
		else {
			if (isLocked == false) {
				Lock();
				UniverseEvent.Trigger(eventZipperShieldClose, this, "eventZipperShieldClose");

			}

			timeOrbHasBeenOnSwitch = 0;
			timeOrbHasBeenOffSwitch += Time.deltaTime;
			if (timeOrbHasBeenOffSwitch < 0.1f ) {
				return;
			}

		}


		// lockFrac 1 is the closed pose and 0 the open pose.
		lockFrac = Mathf.MoveTowards(lockFrac, targetFrac, Time.deltaTime * 4);
		zipperLockAnimator.SetFloat(_normalizedTime, lockFrac);


	}

	float lockFrac = 1;


	void Update() {

        if (orbSwitchToUnlock) {
			UpdateOrbSwitchZipperLock();
        }



		float speedToUse = 0f; //joystick velocity along radial path + auto move velocity, converted to radial motion


		// Recomputed every frame so a moving rotation center carries the circle with it.
		centerPos = useParentSpace ? transform.parent.InverseTransformPoint(rotationCenter.position) : rotationCenter.position;
		centerPos.y += objectStartPosY_diff;




		float parentRot = 0f;
		if (pullPhysics.baseGfx) {
			Vector3 baseGfxPos = pullPhysics.baseGfx.transform.position;
			Vector3 unicronPos = transform.position;

			if (useParentSpace) {
				baseGfxPos = transform.parent.InverseTransformPoint(baseGfxPos);
				unicronPos = transform.parent.InverseTransformPoint(unicronPos);
			}

			Vector3 dirFromUnicronToBase = baseGfxPos - unicronPos;
			dirFromUnicronToBase.y = 0;
			dirFromUnicronToBase.Normalize();

			// The flattened direction to baseGfx, turned 90° about the y axis; baseGfx looks along
			// it.
			Vector3 above = new Vector3(-dirFromUnicronToBase.z, 0, dirFromUnicronToBase.x);

			pullPhysics.baseGfx.LookAt(pullPhysics.baseGfx.transform.position + above);

		}


		if (parentTransformTakeRoationFrom) {

			// Negated so the circle's angle follows the parent's local yaw.
			parentRot = -parentTransformTakeRoationFrom.localRotation.eulerAngles.y;
		}



		if (Globals.player.GetCarriedOrb() == pullPhysics.pullOrb) {

			isBeingCarried = true;
			// player is carrying correct orb, so... do things

			Vector3 groundVelocity = -pullPhysics.GetGroundVelocity();

			// Speeds below minimumPullThreshold − 1 scale to zero, so dirMove then normalizes a
			// zero vector and no pull is read.
			float factor = Mathf.InverseLerp(minimumPullThreshold - 1, minimumPullThreshold, groundVelocity.magnitude);
			groundVelocity *= factor; //made this roll in over 1 unit of speed
			Vector3 dirMove = useParentSpace ? transform.parent.InverseTransformDirection(groundVelocity.normalized) : groundVelocity.normalized;


			Vector3 dirFromCenter = (useParentSpace ? transform.parent.InverseTransformPoint(objectToTranslate.position) : objectToTranslate.position) - centerPos;
			dirFromCenter.Normalize();

			// Horizontal perpendicular to the radius, which is the direction of travel for a
			// positive speed.
			Vector3 tangent = new Vector3(dirFromCenter.z, 0, -dirFromCenter.x) * pullSign;
			float dot = Vector3.Dot(tangent, dirMove);

            float dir = Mathf.Sign(dot);
            // Reshapes the size of the alignment while keeping its sign; an empty curve leaves the
            // raw dot in use.
            if (dotCurve.length>0) {
                dot = dotCurve.Evaluate(Mathf.Abs(dot)) * dir;
            }


            Debug.DrawRay(centerPos, dirFromCenter * radius, Color.red);
			Debug.DrawRay(objectToTranslate.position, tangent, Color.green);
			Debug.DrawRay(objectToTranslate.position, dirMove, Color.blue);

			// Fades out weakly aligned pulls. With thresholdDot 0.33, |dot| at or below 0.165
			// gives 0, 0.25 gives about 0.5, and 0.33 or more gives full.
			float dotFactor = Mathf.InverseLerp(thresholdDot * .5f, thresholdDot, Mathf.Abs(dot));
			dot *= dotFactor;


			groundVelocity *= dot;
			// Equals pull magnitude × |dot| × the sign of dot. For example, 2 m/s at dot −0.5
			// gives −1.
			speedToUse = groundVelocity.magnitude * Mathf.Sign(dot);;

			// Mathf.Sign returns 1 for zero, so a dot of exactly 0 also takes this branch.
			if (dir > 0) {
				speedToUse *= pullSpeedScaleWhenPositiveDOT;
			}



			// Move audio and its parameters update only strictly between the ends. The speed comes
			// from last frame's currentSpeed.
			if (currentFrac > 0 && currentFrac < 1) {

				float currentSpeedToAdjust = currentSpeed;
				if (currentSpeed < 0) {
					currentSpeedToAdjust = currentSpeed * -1;
				}

				speed = Mathf.Clamp(currentSpeedToAdjust, 0, maxSpeed);
				// For example, a currentSpeed of −1.1 gives a speed of 1.1 and a normalized speed
				// of 0.5.
				speedNormalized = Mathf.Clamp(speed / maxSpeed, 0, 1);
				// Play move sound

				if (ObjectUtils.HasObjectValue(audLiftMove) && currentFrac > 0f) {
					if (liftSoundIsPlaying == false && speed > 0f) {
						Audio.Play(audLiftMove, this);
						liftSoundIsPlaying = true;
					}
					else if (liftSoundIsPlaying && speed <= 0f) {
						Audio.Stop(audLiftMove, this);
						liftSoundIsPlaying = false;
					}
				}

				paramProgress.Set(currentFrac);
				paramSpeed.Set(speedNormalized);
			}
			else if (liftSoundIsPlaying) {
				// end move sound
				Audio.Stop(audLiftMove, this);
				// Reaching either end while the move sound is playing swaps it for the impact
				// sound.
				Audio.Play(audLiftImpact, this);
				liftSoundIsPlaying = false;
			}



		}
		else {
			isBeingCarried = false;

			// When the orb is released the lift drifts at this speed; a positive value drives the
			// fraction up toward 1.
			speedToUse = autoMoveBackTo1Speed;


			// Inside a band the push grows with the square of the distance from the end. With
			// autocompleteFraction 0.2, min 1 and max 5, fraction 0.1 gives t = 0.5. Then 1 + 4 ×
			// 0.25 = 2 is subtracted.
			if (autocompleteFraction > 0 || autocompleteFractionUpper > 0) {
				if (currentFrac < autocompleteFraction) {
					float frac = Mathf.InverseLerp(0, autocompleteFraction, currentFrac);
					speedToUse -= Mathf.Lerp(autocompleteSpeedMin, autocompleteSpeedMax, frac * frac);
				} else if (currentFrac > 1f - autocompleteFractionUpper) {
					float frac = Mathf.InverseLerp(1f, 1f - autocompleteFractionUpper, currentFrac);
					speedToUse += Mathf.Lerp(autocompleteSpeedMin, autocompleteSpeedMax, frac * frac);
				}
			}

		}




		// Speed changes by at most accel per second, so pulls and releases ramp in rather than
		// snap.
		currentSpeed = Mathf.MoveTowards(currentSpeed, speedToUse, Time.deltaTime * accel);

        // Locking zeroes speed after the ramp, so on unlock the speed builds up again from zero.
        if (isLocked) {
			currentSpeed = 0;
        }


		// For example, a speed of 2 with angleRange 291, a 0.02 s frame and a scale of 1 adds
		// about 0.000137. The clamp then keeps the fraction in 0–1.
		currentFrac += currentSpeed / angleRange * Time.deltaTime * pullSpeedScale;
		currentFrac = Mathf.Clamp(currentFrac, 0f, 1f);




        bool shouldRumble = Mathf.Abs(currentSpeed) > 0.3f
            && currentFrac > 0f
            && currentFrac < 1f
        ;

        // Start or stop calls go out only when the wanted state changes, not every frame.
        if (shouldRumble != isRumbling) {
            if (rumbleRotating) {
                if (shouldRumble) {
                    RumbleManager.Rumble(rumbleRotating, gameObject);
                }
                else {
                    RumbleManager.StopRumble(rumbleRotating, gameObject);
                }
            }
            isRumbling = shouldRumble;
        }





        // For example, startAngle 90, fraction 0.5, range 291 and pullSign 1 give 90 − 145.5 =
        // −55.5 degrees, before parentRot is added.
        float degrees = (startAngle - angleRange * currentFrac * pullSign)  + (parentRot);

        float r = degrees * Mathf.Deg2Rad;

        Vector3 dif = new Vector3(Mathf.Cos(r), 0, Mathf.Sin(r)) * radius;
        if (useParentSpace) {
            dif = transform.parent.TransformVector(dif);
        }

        // In parent space both the offset and the center are mapped back to world space before
        // they are summed.
        Vector3 pos = (useParentSpace ? transform.parent.TransformPoint(centerPos) : centerPos) + dif;
        // This replaces the circle center with this object's own local origin.
        if (moveInLocalSpace) {
            pos = transform.TransformPoint(dif);
        }
        objectToTranslate.position = pos;

        // True whenever the fraction changed this frame, including auto-move and autocomplete
        // motion.
        isMoving = !Mathf.Approximately(currentFrac, previousFrac);
        previousFrac = currentFrac;

	}

	public float GetPullFracValue() {
        return currentFrac;
	}

	public bool IsMoving() {
		return isMoving;
	}



	/// <summary>
	/// currentSpeed isn't clamped here, so the result can exceed 1.
	/// </summary>
	public float GetNormalizedPullSpeed() {
		return Mathf.Abs(currentSpeed) / maxSpeed;
	}
}
