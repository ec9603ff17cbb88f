/*
 * Moves a physics egg body that the player steers by pulling a carried orb, and keeps its separate
 * visuals, colliders, camera and audio in step with it. A state machine (Land, Move, Scrape,
 * Follow, MovingGround, Fly) runs its physics step from FixedUpdate and its matching visual step
 * from Update. The physics steps write a shared surface frame (surfacePos, surfaceUp,
 * surfaceForward, surfaceRight) that the visual steps read. Start must run first: it detaches the
 * visuals, snaps the body onto the ground below, and enters Land. After the visual step, Update
 * adds stretch, spring tilt, spin and audio, and LateUpdate drives the camera modifier and copies
 * the animated egg pose onto eggVisuals.
 */
using System.Collections.Generic;
using UnityEngine;

public class RemoteControlledOrbEggNew: MonoBehaviour
{
	[Header("---- Setup ----")]
	public bool showGizmos;
	public PullPhysicsOrb pullPhysicsOrb;
	public Transform         customJoystickCamTarget;
	[Space]
	public OrbEgg            orbEgg;
	public Transform         visuals;
	public Transform         feet;
	public Animator          feetAnimator;
	public Transform         eggVisuals;
	public Transform         eggAnimTransform;
	public Transform         spinVisuals;
	public Collider          primaryCollider;
	public GameObject        playerColliders;
	[Space]
	public Rigidbody         myRigidbody;
	public LayerMask         groundLayer;
	public LayerMask         surfaceLayer;
	
	[Header("---- Orb Container ----")]
	public OrbContainer      orbContainer;
	/// <summary>
	/// Applied in Start and again on landing. When it is zero or less, Start leaves the container
	/// radius alone, but landing sets it to 2.5.
	/// </summary>
	public float             customContainerRadius    = 3f;
	/// <summary>
	/// Applied only by SetFlyState, and only when above zero.
	/// </summary>
	public float             customContainerRadiusFlying = 3f;
	[Header("---- Movement ----")]
	public bool              inputCameraSpace         = true;
	public bool              inputCameraSpaceViewport;
	[Space]
	public bool              snapToSurface            = false;
	
	/// <summary>
	/// Ramps between 0 and 1 at 2 per second in FixedUpdate, depending on whether the orb is fully
	/// carried. Input therefore fades in and out over half a second.
	/// </summary>
	private float inputEaseIn;
	
	/// <summary>
	/// The pull distance is mapped from 0..this to 0..1 input strength. With the default 5, a pull
	/// of 2.5 gives half strength.
	/// </summary>
	public float             inputPullDistanceMax     = 5f;
	public float             moveSpeed                = 10f;
	public float             landDrag                 = 2f;
	/// <summary>
	/// Counts up in MoveState while the orb is not fully carried. After 0.5 s the body is grounded
	/// again and made kinematic.
	/// </summary>
	private float            timeNotControlled        = 100;
	public float             maxDrag                  = 10f;
	/// <summary>
	/// The fly drag ramps toward maxDrag as height approaches this value. The ramp starts at
	/// dragFadeInHeight while rising and at dragFadeOutHeight while falling, and the fraction is
	/// squared.
	/// </summary>
	public float             dragMaxHeight            = 27f;
	public float             dragFadeInHeight         = 20f;
	public float             dragFadeOutHeight        = 25f;
	public float             flyAlignSpeed            = 2f;
	
	[Header("---- Spin ----")]
	public bool              isSpinActive             = true;
	/// <summary>
	/// The sign sets the spin direction. The target spin is this value times InverseLerp(1, 3, body
	/// speed).
	/// </summary>
	public float             spinSpeed                = -250f;
	[Space]
	public float             spinAcceleration         = 20f;
	public float             spinDecceleration        = 0.5f;
	[Space]
	public float             bodySpinFraction         = -0.2f;
	
	[Header("---- Flying ----")]
	public float             gravity;
	public bool              adjustDrag;
	/// <summary>
	/// Captured from the rigidbody in Start, before SetLandState swaps in landDrag. Move and Scrape
	/// restore it, and it is the fly drag lower bound.
	/// </summary>
	private float            initialDrag;
	/// <summary>
	/// Scrape counts this up from 0. Fly counts it down from 0.3 before any landing checks.
	/// ExternalSetMovingGround reads it too.
	/// </summary>
	private float            stateTimer;
	private float            currentSpinSpeed         = 0f;
	
	[Header("---- Stretch ----")]
	public bool              stretchActive;
	/// <summary>
	/// Velocity, position and resulting scale of a damped spring that rests at a stretch of 1.
	/// stretchScale is multiplied into eggVisuals in LateUpdate.
	/// </summary>
	private float            stretchSpeed;
	private float            currentStretch;
	private Vector3          stretchScale;
	public float             stretchTension           = 10f;
	public float             stretchFriction          = 1f;
	public float             stretchVertcalSpeed      = 4f;
	public float             stretchMin               = 0.4f;
	public float             stretchMax               = 1.7f;
	/// <summary>
	/// Speed is multiplied by this whenever stretch hits stretchMin or stretchMax, so the spring
	/// keeps bouncing outward from the limit rather than stopping dead.
	/// </summary>
	public float             stretchClampFraction     = 0.95f;
	
	/// <summary>
	/// Spring tilt state for eggVisuals. Only x and z are pulled back and damped, and the kicks
	/// added have no y part.
	/// </summary>
	private Vector3          springAngularVelocity    = Vector3.zero;
	private Vector3          springEulerAngles        = Vector3.zero;
	[Header("---- Spring ----")]
	public float             springTension            = 20f;
	public float             springFriction           = 2f;
	public float             springFromInput          = 2750f;
	public float             springFromVelocity       = 150f;
	
	[Header("---- Scrape ----")]
	public float             scrapeForceStart         = 0.1f;
	public float             scrapeForceEnd           = 0.85f;
	public float             scrapeForce              = 0.032f;
	
	[Header("---- Visuals ----")]
	public float             positionBlendSpeed       = 12f;
	public float             surfacesSharpBlendSpeed  = 8f;
	
	[Header("---- Align ----")]
	public float             angleShift               = 35f;
	public float             moveSpeedThreshold       = 1.5f;
	[Space]
	public float             initiateAlignAngleThreshold = 5f;
	public float             alignDuration            = 0.3f;
	[Space]
	public float             alignSpeedMin            = 1.5f;
	public float             alignSpeedMax            = 4f;
	public float             alignAdjustSpeedMin      = 2f;
	public float             alignAdjustSpeedMax      = 4f;
	private Vector3          surfaceUpTarget;
	private float            adjustTimer              = 0;
	
	[Header("---- Camera ----")]
	public bool              autoEnableCamera;
	[Space]
	public CameraBlendBoxTranslateFromPivot cameraBlendBox;
	public CameraBlendBoxTranslateFromPivot cameraBlendBoxExtra;
	[Space]
	public float             cameraTrackScale         = 1f;
	public float             cameraTrackExtraScaleZ   = 2f;
	public float             cameraZoomOutAmount      = 0.5f;
	public float             zoomOutMaxDistance       = 30f;
	/// <summary>
	/// Once set true it is never cleared here, and the fraction then scales camera offset and zoom.
	/// </summary>
	private bool             customCameraActive;
	private float            customCameraFraction;
	/// <summary>
	/// Orb attach pose snapshot taken at pickup, held in world space until the orb is fully
	/// carried. After that, the local pose captured in Start is restored.
	/// </summary>
	private bool             orbAttachPosOverride;
	private Vector3          orbAttachPositionOverride;
	private Quaternion       orbAttachRotationOverride;
	private Vector3          orbAttachLocalPosition;
	private Quaternion       orbAttachLocalRotation;
	/// <summary>
	/// Only one edge is kept. The last trigger entered wins, and edgeSide starts at -1 until a
	/// trigger sets it.
	/// </summary>
	private EdgeTrigger      edge;
	private float            edgeFraction;
	private float            edgeSide                 = -1f;
	/// <summary>
	/// Height of playerColliders above the visuals' base point along the visual up.
	/// </summary>
	private float            playerColliderY          = 1.3f;
	
	/// <summary>
	/// The body centre sits this far above surfacePos along surfaceUp. Visuals are offset by minus
	/// this to rest on the contact point.
	/// </summary>
	public const float colliderRadius = 0.5f;
	
	[ReadOnly]
	public Rigidbody         movingGround;
	private Vector3          movingGroundPreviousPos;
	
	/// <summary>
	/// Surface frame shared by all states. Right is Cross(surfaceUp, world up) and forward is
	/// Cross(right, surfaceUp), rebuilt every time surfaceUp changes.
	/// </summary>
	private Vector3          scrapeDirection;
	private Vector3          surfacePos;
	private Vector3          surfaceUp                = Vector3.up;
	private Vector3          surfaceForward           = Vector3.forward;
	private Vector3          surfaceRight             = Vector3.right;
	
	[HideInInspector]
	public List<RemoteControlledOrbEggCollider> orbEggColliders = new List<RemoteControlledOrbEggCollider>();
	
	/// <summary>
	/// previousInput drives the spring tilt while grounded. previousPos gives MoveState its speed
	/// and its edge-crossing direction.
	/// </summary>
	private Vector3 previousInput;
	private Vector3 previousPos;
	
	private State state;
	/// <summary>
	/// Created in Start only when cameraBlendBox is set. LateUpdate returns before using it
	/// otherwise.
	/// </summary>
	private ExternalCameraBlendBoxModifier externalCameraBlendBoxModifier;
	
	[Header("--- Audio ---")]
	public AudioSourceController moveAud;
	private AudioParameter spinSpeedParam;
	private bool moveAudioIsPlaying = false;
	[Space]
	public AudioSourceController springAud;
	public float audioSpringVelocityThresh = 15000f;
	/// <summary>
	/// Both values are in milliseconds. UpdateAudio counts the cooldown down by deltaTime times
	/// 1000.
	/// </summary>
	public float springAudioCooldownTimeMS = 400f;
	public float maxRandomCooldownAddMS = 200f;
	[Space]
	public AudioSourceController activationJumpAud;
	[Space]
	public AudioSourceController surfaceChangeAud;
	public float surfaceChangeCooldown = 0.3f;
	[Space]
	public AudioSourceController launchAud;
	public AudioSourceController landEggAud;
	public AudioSourceController landNoEggAud;
	
	private float currentCooldownCount = 0f;
	private bool springAudioCooldownActive = false;
	private float surfaceChangeTime;
	
	/// <summary>
	/// Compared each Update to catch the frames where carrying starts or stops, which play the feet
	/// Activate or Deactivate animation.
	/// </summary>
	private bool _orbIsCarried;
	private bool _prevOrbIsCarried;
	
	private bool customJoystickCamSet;
	private float customJoystickCamFrac;
	
	private bool prevIsActive;
	
	private enum State
	{
		/// <summary>
		/// Unknown is the default until Start calls SetLandState, and both state switches do
		/// nothing for it.
		/// </summary>
		Unknown         = 0,
		Land            = 1,
		Move            = 2,
		Scrape          = 3,
		Follow          = 4,
		MovingGround    = 5,
		Fly             = 6
	}
	
	void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this);
	}
	
	void Start()
	{
		// Reparenting lets the visuals lag and blend toward the body instead of moving rigidly
		// with it.
		visuals.parent = transform.parent;
		
		orbContainer.orbPickUpEvent += OrbPickUp;
		
		// Captured before any pickup override so UpdateOrbAttachOverride can restore this local
		// pose afterwards.
		orbAttachLocalPosition = orbContainer.orbAttachPos.localPosition;
		orbAttachLocalRotation = orbContainer.orbAttachPos.localRotation;
		
		if (customContainerRadius > 0f)
		{
			orbContainer.SetCustomContainerRadius(customContainerRadius);
		}
		
		initialDrag = myRigidbody.drag;
		
		if (autoEnableCamera)
		{
			customCameraActive = true;
			customCameraFraction = 1f;
		}
		
		Vector3 upDirection = myRigidbody.transform.up;
		// Casts from one unit above the body along its own up, reaching 4 units below it. On a
		// miss, the current position and up are used as the surface instead.
		if (Physics.Raycast(myRigidbody.position + upDirection, -upDirection, out var hitInfo, 5f, groundLayer, QueryTriggerInteraction.Ignore))
		{
			surfacePos = hitInfo.point;
			surfaceUp = hitInfo.normal;
		}
		else
		{
			surfacePos = myRigidbody.position;
			surfaceUp = upDirection;
		}
		
		surfaceRight = Vector3.Cross(surfaceUp, Vector3.up);
		surfaceForward = Vector3.Cross(surfaceRight, surfaceUp);
		
		Vector3 playerPos = surfacePos + (surfaceUp * (colliderRadius));
		
		Debug.DrawLine(myRigidbody.position, playerPos, Color.magenta, 20f);
		
		myRigidbody.position = playerPos;
		
		// This puts the colliders playerColliderY (1.3) above the surface, since the body already
		// sits colliderRadius above it.
		Vector3 playerCollidersPos = playerPos + (surfaceUp * (playerColliderY - colliderRadius));
		
		playerColliders.transform.position = playerCollidersPos;
		
		SetLandState();
		
		if (cameraBlendBox)
		{
			externalCameraBlendBoxModifier = gameObject.AddComponent<ExternalCameraBlendBoxModifier>();
			cameraBlendBox.AddExternalModifier(externalCameraBlendBoxModifier);
			if (cameraBlendBoxExtra)
			{
				cameraBlendBoxExtra.AddExternalModifier(externalCameraBlendBoxModifier);
			}
		}
		
		spinSpeedParam = new AudioParameter(moveAud, "speed", this);
		
		// Starting at normalized time 1 shows the Deactivate pose fully from the first frame.
		feetAnimator.Play("Deactivate", 0, 1f);
	}
	
	/// <summary>
	/// Flips the stretch spring's velocity so a landing bounces the squash the other way, then
	/// re-grounds the body and waits in Land to settle.
	/// </summary>
	public void SetLandState()
	{
		myRigidbody.isKinematic = false;
		myRigidbody.drag = landDrag;
		
		stretchSpeed *= -1f;
		
		GroundDetection();
		
		state = State.Land;
	}
	
	private void LandState()
	{
		// Stays in Land until the body has nearly stopped, below 0.2 units per second.
		if (myRigidbody.velocity.magnitude < 0.2f)
		{
			SetMoveState();
		}
	}
	
	private void VisualsLandState()
	{
		visuals.position = myRigidbody.transform.position + (surfaceUp * (-colliderRadius));
		UpdateSpinVisuals();
	}
	
	/// <summary>
	/// Resetting timeNotControlled gives half a second of dynamic motion before an uncarried egg is
	/// pinned kinematic.
	/// </summary>
	public void SetMoveState()
	{
		myRigidbody.isKinematic = false;
		myRigidbody.drag = initialDrag;
		timeNotControlled = 0f;
		
		GroundDetection();
		
		state = State.Move;
	}
	
	/// <summary>
	/// Physics step for steering along surfaces of any angle. It handles crossings between the
	/// faces of an edge trigger, re-probes the surface normal, maps pulled input through the camera
	/// onto the surface, and sets the body velocity directly.
	/// </summary>
	private void MoveState()
	{
		// While the orb is fully carried the body is dynamic. Otherwise, after 0.5 s it is snapped
		// to the ground and frozen, and it moves to MovingGround if that ground has a rigidbody.
		if (Globals.player.GetCarriedOrb() == pullPhysicsOrb.pullOrb && Globals.player.IsOrbFullyCarried())
		{
			if (myRigidbody.isKinematic) myRigidbody.isKinematic = false;
			timeNotControlled = 0f;
		} else if (!myRigidbody.isKinematic) {
			timeNotControlled += Time.deltaTime;
			if (timeNotControlled > 0.5f) {
				GroundDetection();
				
				myRigidbody.isKinematic = true;
				if (movingGround)
				{
					SetMovingGroundState();
					return;
				}
			}
		}
		
		Vector3 currentPos = myRigidbody.position;
		Vector3 currentVelocity = myRigidbody.velocity;
		
		// Keeps the centre exactly colliderRadius above the plane through surfacePos.
		if (snapToSurface) {
			Vector3 offsetPos = surfacePos + Vector3.ProjectOnPlane(myRigidbody.position - surfacePos, surfaceUp);
			offsetPos += surfaceUp * colliderRadius;
			
			myRigidbody.position = offsetPos;
			
			currentPos = offsetPos;
		}
		
		if (edge)
		{
			float currentSide = edge.GetSide(currentPos);
			// On a side change, the line of motion is intersected with the edge's plane. The
			// overshoot past that point is rotated about the edge's right axis by the angle
			// between the two faces. For example, 0.1 past a 90° corner becomes 0.1 along the new
			// face. The surface frame then switches to that side.
			if (currentSide != edgeSide)
			{
				Vector3 posDelta = (currentPos - previousPos).normalized;
				Vector3 edgeCenterPos = edge.GetEdgePositionNormalOffset(surfaceUp, colliderRadius);
				Vector3 edgeForward = edge.GetEdgeForward();
				
				Vector3 intersectPos = default;
				if (MathUtils.LinePlaneIntersection(ref intersectPos, currentPos, posDelta, edgeForward, edgeCenterPos))
				{
					Vector3 dif = currentPos - intersectPos;
					
					Vector3 axis = edge.GetEdgeRight();
					
					float angle = Vector3.SignedAngle(surfaceUp, edge.GetSurfaceUp(currentSide), axis);
					
					Vector3 newPosition = intersectPos + (Quaternion.AngleAxis(angle, axis) * dif);
					myRigidbody.position = newPosition;
					currentPos = newPosition;
				}
				
				edgeSide = currentSide;
				surfacePos = edge.GetSurfacePos(edgeSide);
				surfaceUp = edge.GetSurfaceUp(edgeSide);
				surfaceForward = edge.GetSurfaceForward(edgeSide);
				surfaceRight = edge.GetSurfaceRight(edgeSide);
				
			}
		}
		
		// Recomputed every step while inside an edge. Values below 1 suppress surface probing and
		// switch the visuals to the edge curve.
		if (edge) edgeFraction = edge.GetEdgeFraction(currentPos, surfaceUp, colliderRadius);
		
		// Only align to surfaces while an input is present or movement is above threshold.
		Vector3 deltaPos = myRigidbody.position - previousPos;
		// This runs from FixedUpdate, so deltaTime here is the physics step.
		float speed = deltaPos.magnitude / Time.deltaTime;
		bool speedAboveThreshold = speed > moveSpeedThreshold;
		bool inputPresent = PlayerInput.GetMoveInput().magnitude > 0.0f;
		bool applySurfaceCheck = speedAboveThreshold || inputPresent;
		
		// Probes start 0.4 above the centre, and 1.1 units reaches 0.2 past the contact point.
		if (!myRigidbody.isKinematic && (!edge || edgeFraction >= 1f))
		{
			Vector3 upDirection = myRigidbody.position + (surfaceUp * 0.4f);
			Vector3 downDirection = -surfaceUp;
			float maxDistance = 1.1f;
			
			Debug.DrawLine(upDirection, upDirection + (downDirection * maxDistance), Color.magenta);
			
			bool surfaceHit = Physics.Raycast(upDirection, downDirection, out var hitInfo, maxDistance, surfaceLayer, QueryTriggerInteraction.Ignore);
			if (surfaceHit && applySurfaceCheck)
			{
				// For example, a speed of 2.75 gives a fraction of 0.5 and a turn rate of 3
				// radians per second with the defaults.
				float blendSpeedFraction = Mathf.InverseLerp(alignSpeedMin, alignSpeedMax, speed);
				float blendSpeed = Mathf.Lerp(alignAdjustSpeedMin, alignAdjustSpeedMax, blendSpeedFraction);
				
				surfacePos = hitInfo.point;
				Debug.DrawLine(surfacePos, surfacePos + hitInfo.normal, Color.red);
				surfaceUp = Vector3.RotateTowards(surfaceUp, hitInfo.normal, blendSpeed * Time.deltaTime, 1f);
				surfaceRight = Vector3.Cross(surfaceUp, Vector3.up);
				surfaceForward = Vector3.Cross(surfaceRight, surfaceUp);
				if (Vector3.Angle(surfaceUp, hitInfo.normal) > initiateAlignAngleThreshold)
				{
					surfaceUpTarget = hitInfo.normal;
					adjustTimer = alignDuration;
				}
			}
			else if (!surfaceHit)
			{
				// With no surface directly below, a slimmer sphere cast checks for ground nearby.
				// A tilted ray is cast only while moving or steering, or when the sphere finds
				// nothing and no alignment is pending.
				float radius = colliderRadius - 0.15f;
				bool col = Physics.SphereCast(upDirection, radius, downDirection, out var colHitInfo, maxDistance, surfaceLayer, QueryTriggerInteraction.Ignore);
				if ((applySurfaceCheck || (!col && adjustTimer < 0f)))
				{
					float distanceAngleScale = 0.1f;
					float colDistDown = 0.2f;
					// The ray starts 0.2 below the centre, nudged 0.1 along the motion, and is
					// tilted by angleShift about the axis across the motion. It can therefore
					// reach a face that bends away beneath the ball.
					upDirection = myRigidbody.position - (surfaceUp * colDistDown) + ((deltaPos.normalized * distanceAngleScale));
					Vector3 localAxis = Vector3.Cross(surfaceUp, deltaPos.normalized).normalized;
					Debug.DrawLine(upDirection, upDirection + localAxis, Color.green);
					downDirection = Quaternion.AngleAxis(angleShift, localAxis) * downDirection;
					Debug.DrawLine(upDirection, upDirection + (downDirection * 5f), Color.cyan);
					if (Physics.Raycast(upDirection, downDirection, out var colHitInfo2, 5f, surfaceLayer, QueryTriggerInteraction.Ignore))
					{
						Vector3 newSurfaceUp = colHitInfo2.normal;
						if (Vector3.Angle(surfaceUp, newSurfaceUp) > initiateAlignAngleThreshold)
						{
							surfaceUpTarget = newSurfaceUp;
							adjustTimer = alignDuration;
						}
						surfaceUp = Vector3.RotateTowards(surfaceUp, newSurfaceUp, surfacesSharpBlendSpeed * Time.deltaTime, 1f);
						surfaceRight = Vector3.Cross(surfaceUp, Vector3.up);
						surfaceForward = Vector3.Cross(surfaceRight, surfaceUp);
						OnSurfaceChange();
					}
				}
			}
			
			// When idle, a pending alignment keeps turning surfaceUp toward its target at 4
			// radians per second until adjustTimer runs out.
			if (!applySurfaceCheck && adjustTimer > 0f)
			{
				adjustTimer -= Time.deltaTime;
				surfaceUp = Vector3.RotateTowards(surfaceUp, surfaceUpTarget, 4f * Time.deltaTime, 1f);
				surfaceRight = Vector3.Cross(surfaceUp, Vector3.up);
				surfaceForward = Vector3.Cross(surfaceRight, surfaceUp);
			}
		}
		
		// Input is the horizontal opposite of the pull orb's ground velocity. Its strength is
		// scaled by the ease-in and by the pull distance over inputPullDistanceMax.
		Vector3 inputDirection = -pullPhysicsOrb.GetGroundVelocity();
		inputDirection.y = 0f;
		Vector3 input = inputDirection.normalized * inputEaseIn * Mathf.InverseLerp(0f, inputPullDistanceMax, inputDirection.magnitude);
		
		Vector3 forceDirection = Vector3.zero;
		// If inputCameraSpace is off, forceDirection stays zero and the velocity change below
		// brings the body to a stop.
		if (inputCameraSpace)
		{
			Camera mainCam = Globals.cameraScript.cameraComponent;
			Vector3 cameraForward = mainCam.transform.forward;
			Vector3 cameraUp = mainCam.transform.up;
			Vector3 cameraRight = mainCam.transform.right;
			
			Vector3 offset = Vector3.zero;
			offset += (input.z * cameraUp);
			offset += (input.x * cameraRight);
			
			Vector3 up = surfaceUp;
			
			float forwardDot = Vector3.Dot(cameraForward, up);
			float upDot = Vector3.Dot(Vector3.up, up);
			Vector3 directionPoint = default;
			// The surface is seen edge-on and is steep, like a side wall. Stick x moves along
			// surfaceForward and z along minus surfaceRight, each flipped by which side of the
			// camera the wall faces.
			if (Mathf.Abs(forwardDot) < 0.3f && Mathf.Abs(upDot) < 0.8f)
			{
				float rightDot = Vector3.Dot(-cameraRight, up);
				forceDirection += (input.x * surfaceForward * Mathf.Sign(rightDot));
				forceDirection += (-input.z * surfaceRight * Mathf.Sign(rightDot));
			}
			else if (MathUtils.LinePlaneIntersection(ref directionPoint, (currentPos + offset), cameraForward, up, currentPos))
			{
				forceDirection = (directionPoint - currentPos).normalized * input.magnitude;
			}
		}
		
		// A forward probe of 1.2 units in the steering direction lets the body turn up onto a wall
		// it is pushing into.
		if (!myRigidbody.isKinematic && (!edge || edgeFraction >= 1f) && forceDirection.magnitude > 0.1f && applySurfaceCheck)
		{
			Vector3 upDirection = myRigidbody.position + (surfaceUp * 0.4f);
			Vector3 forwardDirection = forceDirection.normalized;
			if (Physics.Raycast(upDirection, forwardDirection, out var surfaceHit, 1.2f, surfaceLayer, QueryTriggerInteraction.Ignore))
			{
				OnSurfaceChange();
				
				Debug.DrawLine(upDirection, surfaceHit.point, Color.red);
				surfaceUp = Vector3.RotateTowards(surfaceUp, surfaceHit.normal, surfacesSharpBlendSpeed * Time.deltaTime, 1f);
				surfaceRight = Vector3.Cross(surfaceUp, Vector3.up);
				surfaceForward = Vector3.Cross(surfaceRight, surfaceUp);
				if (Vector3.Angle(surfaceUp, surfaceHit.normal) > initiateAlignAngleThreshold)
				{
					surfaceUpTarget = surfaceHit.normal;
					adjustTimer = alignDuration;
				}
			}
			else
			{
				Debug.DrawLine(upDirection, upDirection + (forwardDirection * 1.2f), Color.black);
			}
		}
		
		float fractionalMoveSpeed = (edge && edgeFraction < 1f) ? 0.8f : 1f;
		// A VelocityChange of target minus current sets the velocity straight to the target. For
		// example, input 0.5 times moveSpeed 10 gives 5, or 4 while crossing an edge.
		Vector3 force = (forceDirection * moveSpeed * fractionalMoveSpeed) - currentVelocity;
		myRigidbody.AddForce(force, ForceMode.VelocityChange);
		
		Vector3 newPos = myRigidbody.position;
		
		previousInput = input;
		previousPos = newPos;
	}
	
	/// <summary>
	/// Eases the visuals toward the contact point and surface normal, or toward the edge curve
	/// point while crossing an edge. The player colliders are carried along.
	/// </summary>
	private void VisualsMoveState()
	{
		Vector3 currentVisualsPos = visuals.position;
		Vector3 bodyPosition = myRigidbody.position;
		Vector3 targetPos = bodyPosition + (surfaceUp * (-colliderRadius));
		Vector3 targetUp;
		
		if (edge && edgeFraction < 1f)
		{
			Vector3 curvePos = edge.GetCurvePos(edgeFraction, edgeSide, out Vector3 curveUp);
			Vector3 edgePos = edge.GetEdgePosition();
			Vector3 edgeRight = edge.GetEdgeRight();
			
			// Only the body's offset along the edge axis is kept, so the visuals slide along the
			// curve rather than cutting across it.
			Vector3 offset = Vector3.Project((bodyPosition - edgePos), edgeRight);
			
			targetPos = curvePos + offset;
			targetUp = curveUp;
		}
		else
		{
			targetUp = surfaceUp;
		}
		
		visuals.position = Vector3.Lerp(currentVisualsPos, targetPos, positionBlendSpeed * Time.deltaTime);
		Vector3 currentUp = visuals.up;
		visuals.up = Vector3.Lerp(currentUp, targetUp, 12f * Time.deltaTime);
		
		playerColliders.transform.position = visuals.position + (visuals.up * playerColliderY);
		
		UpdateSpinVisuals();
	}
	
	/// <summary>
	/// Makes the body kinematic, so physics no longer moves it while in Follow.
	/// </summary>
	public void SetFollowState()
	{
		myRigidbody.isKinematic = true;
		state = State.Follow;
	}
	
	private void FollowState()
	{
		// When moving vertically faster than 0.5 on a surface tilted from flat, a ray along the
		// vertical motion looks for a surface. If it hits one, the body scrapes toward it
		// horizontally.
		if (Mathf.Abs(myRigidbody.velocity.y) > 0.5f && surfaceUp.y < 0.9f)
		{
			Vector3 worldPos = myRigidbody.position;
			
			Vector3 upDirection = worldPos + (surfaceUp * 0.4f);
			Vector3 downDirection = Vector3.up * Mathf.Sign(myRigidbody.velocity.y);
			if (Physics.Raycast(upDirection, downDirection, out var surfaceHit, 1.2f, surfaceLayer, QueryTriggerInteraction.Ignore))
			{
				Vector3 scrapeDir = (surfaceHit.point - worldPos).Flattened().normalized;
				SetScrapeState(scrapeDir);
			}
		}
	}
	
	private void VisualsFollowState()
	{
		visuals.position = myRigidbody.transform.position + (surfaceUp * (-colliderRadius));
	}
	
	private void SetMovingGroundState()
	{
		myRigidbody.isKinematic = true;
		state = State.MovingGround;
	}
	
	/// <summary>
	/// Carries the kinematic body by the ground body's movement since the last step. On a tilted
	/// surface, a surface ahead of that movement starts a scrape. A fully carried orb returns
	/// control to Move.
	/// </summary>
	private void MovingGroundState()
	{
		Vector3 currentPos = movingGround.position;
		Vector3 posDelta = currentPos - movingGroundPreviousPos;
		
		if (posDelta.magnitude > 0f)
		{
			Vector3 newBodyPos = myRigidbody.position + posDelta;
			myRigidbody.MovePosition(newBodyPos);
			
			movingGroundPreviousPos = currentPos;
			
			if (surfaceUp.y < 0.9f)
			{
				Vector3 upDirection = newBodyPos + (surfaceUp * 0.4f);
				Vector3 forwardDirection = posDelta.normalized;
				if (Physics.Raycast(upDirection, forwardDirection, out var surfaceHit, 1.2f, surfaceLayer, QueryTriggerInteraction.Ignore))
				{
					Vector3 scrapeDir = (surfaceHit.point - newBodyPos).Flattened().normalized;
					SetScrapeState(scrapeDir);
					return;
				}
			}
		}
		
		if (Globals.player.GetCarriedOrb() == pullPhysicsOrb.pullOrb && Globals.player.IsOrbFullyCarried())
		{
			SetMoveState();
		}
	}
	
	private void VisualsMovingGroundState()
	{
		visuals.position = myRigidbody.transform.position + (surfaceUp * (-colliderRadius));
	}
	
	/// <summary>
	/// Makes the body dynamic, plays the surface sound if off cooldown, and restarts the scrape
	/// timer.
	/// </summary>
	private void SetScrapeState(Vector3 direction)
	{
		myRigidbody.isKinematic = false;
		myRigidbody.drag = initialDrag;
		
		OnSurfaceChange();
		
		stateTimer = 0f;
		scrapeDirection = direction;
		state = State.Scrape;
	}
	
	private void ScrapeState()
	{
		stateTimer += Time.deltaTime;
		
		surfaceUp = Vector3.RotateTowards(surfaceUp, Vector3.up, surfacesSharpBlendSpeed * Time.deltaTime, 1f);
		surfaceRight = Vector3.Cross(surfaceUp, Vector3.up);
		surfaceForward = Vector3.Cross(surfaceRight, surfaceUp);
		
		// For example, at stateTimer 0.475 the lerp is 0.5, so the step adds 0.25 × 0.032 along
		// scrapeDirection.
		float forceLerp = Mathf.InverseLerp(scrapeForceEnd, scrapeForceStart, stateTimer);
		
		myRigidbody.AddForce((scrapeDirection * Mathf.Pow(forceLerp, 2)) * scrapeForce, ForceMode.VelocityChange);
		
		float moveYMaxDistance = colliderRadius + 0.6f;
		// Lifts the ball to sit 0.05 above colliderRadius over any surface found directly below
		// within 1.1 units.
		if (Physics.Raycast(myRigidbody.position + (surfaceUp * 0.4f), Vector3.down, out var moveYHit, moveYMaxDistance, surfaceLayer, QueryTriggerInteraction.Ignore))
		{
			Vector3 newPlanePos = moveYHit.point;
			Vector3 newBallPos = myRigidbody.position;
			newBallPos.y = (newPlanePos.y + colliderRadius) + 0.05f;
			myRigidbody.position = newBallPos;
		}
		
		if (stateTimer > scrapeForceEnd)
		{
			SetMoveState();
		}
	}
	
	private void VisualsScrapeState()
	{
		Vector3 targetPos = myRigidbody.position + (surfaceUp * (-colliderRadius));
		visuals.position = Vector3.Lerp(visuals.position, targetPos, positionBlendSpeed * Time.deltaTime);
		Vector3 currentUp = visuals.up;
		visuals.up = Vector3.Lerp(currentUp, surfaceUp, 12f * Time.deltaTime);
		
		playerColliders.transform.position = visuals.position + (visuals.up * playerColliderY);
		
		UpdateSpinVisuals();
	}
	
	/// <summary>
	/// Starts a launch from rest. The ground body and player colliders are dropped, and the impulse
	/// is applied as a velocity change. The 0.3 s timer keeps landing checks off while the body
	/// leaves the ground.
	/// </summary>
	public void SetFlyState(Vector3 launchImpulse)
	{
		movingGround = null;
		myRigidbody.velocity = Vector3.zero;
		myRigidbody.isKinematic = false;
		playerColliders.SetActive(false);
		
		myRigidbody.AddForce(launchImpulse, ForceMode.VelocityChange);
		
		if (customContainerRadiusFlying > 0)
		{
			orbContainer.SetCustomContainerRadius(customContainerRadiusFlying);
		}
		
		stateTimer = 0.3f;
		
		Audio.Play(launchAud, this);
		
		state = State.Fly;
	}
	
	/// <summary>
	/// Applies optional height-based drag and a per-step downward gravity force. After the grace
	/// timer, it lands once the next step's predicted position would fall below colliderRadius
	/// above the ground.
	/// </summary>
	private void FlyState()
	{
		if (adjustDrag)
		{
			float yPos = myRigidbody.position.y;
			float vY = myRigidbody.velocity.y;
			
			float dragFraction = 0f;
			
			if (vY > 0)
			{
				// For example, rising at y 23.5 with the defaults gives InverseLerp 0.5, squared
				// to 0.25, so drag is a quarter of the way to maxDrag.
				dragFraction = Mathf.InverseLerp(dragFadeInHeight, dragMaxHeight, yPos);
				dragFraction *= dragFraction;
			}
			else
			{
				dragFraction = Mathf.InverseLerp(dragFadeOutHeight, dragMaxHeight, yPos);
				dragFraction *= dragFraction;
			}
			
			myRigidbody.drag = Mathf.Lerp(initialDrag, maxDrag, dragFraction);
		}
		
		Vector3 force = (Vector3.down * gravity) * Time.deltaTime;
		myRigidbody.AddForce(force);
		
		if (stateTimer > 0f)
		{
			stateTimer -= Time.deltaTime;
		} else
		{
			if (Physics.Raycast(myRigidbody.position, Vector3.down, out var hit, 5f, groundLayer, QueryTriggerInteraction.Ignore))
			{
				// Predicts one physics step ahead so the body is clamped onto the ground instead
				// of sinking into it.
				Vector3 nextPos = myRigidbody.position + myRigidbody.velocity * Time.fixedDeltaTime;
				Vector3 groundPos = hit.point + Vector3.up * colliderRadius;
				
				if (nextPos.y < groundPos.y)
				{
					Vector3 newPos = myRigidbody.position;
					newPos.y = groundPos.y;
					myRigidbody.position = newPos;
					visuals.position = myRigidbody.position + (surfaceUp * (-colliderRadius));
					
					Vector3 newVelocity = myRigidbody.velocity;
					newVelocity.y = 0f;
					myRigidbody.velocity = newVelocity;
					
					playerColliders.SetActive(true);
					if (customContainerRadius > 0)
					{
						orbContainer.SetCustomContainerRadius(customContainerRadius);
					}
					else
					{
						orbContainer.SetCustomContainerRadius(2.5f);
					}
					
					if (orbEgg.IsHidden())
					{
						Audio.Play(landNoEggAud, this);
					}
					else
					{
						Audio.Play(landEggAud, this);
					}
					
					SetLandState();
				}
			}
		}
	}
	
	/// <summary>
	/// Tilts the visuals toward world up at flyAlignSpeed and writes that tilt back into surfaceUp.
	/// Landing and the next ground detection therefore start from it.
	/// </summary>
	private void VisualsFlyState()
	{
		Vector3 surfaceUpVector = visuals.up;
		visuals.up = Vector3.MoveTowards(surfaceUpVector, Vector3.up, flyAlignSpeed * Time.deltaTime);
		surfaceUp = visuals.up;
		visuals.position = myRigidbody.transform.position + (surfaceUp * (-colliderRadius));
		playerColliders.transform.position = visuals.position + (visuals.up * playerColliderY);
		
		UpdateSpinVisuals();
	}
	
	/// <summary>
	/// Collider toggles and input ease-in run before the state step, so MoveState reads this step's
	/// inputEaseIn.
	/// </summary>
	private void FixedUpdate()
	{
		for (int i = 0; i < orbEggColliders.Count; i++)
		{
			orbEggColliders[i].ToggleCollider(surfaceUp);
		}
		
		if (Globals.player.GetCarriedOrb() == pullPhysicsOrb.pullOrb && Globals.player.IsOrbFullyCarried())
		{
			inputEaseIn = Mathf.MoveTowards(inputEaseIn, 1f, Time.deltaTime * 2f);
		} else
		{
			inputEaseIn = Mathf.MoveTowards(inputEaseIn, 0f, Time.deltaTime * 2f);
		}
		
		switch (state)
		{
			case State.Land:
				LandState();
				break;
			case State.Move:
				MoveState();
				break;
			case State.Scrape:
				ScrapeState();
				break;
			case State.Follow:
				FollowState();
				break;
			case State.MovingGround:
				MovingGroundState();
				break;
			case State.Fly:
				FlyState();
				break;
		}
	}
	
	/// <summary>
	/// When carrying starts, a camera target is placed at the player and handed to the camera. It
	/// slides toward the midpoint between player and container at 1 per second, and is released
	/// once it has slid back after carrying ends.
	/// </summary>
	private void UpdateCustomJoystickCamTarget()
	{
		if (!customJoystickCamSet && Globals.player.GetCarriedOrb() == pullPhysicsOrb.pullOrb)
		{
			customJoystickCamTarget.position = Globals.player.transform.position;
			Globals.cameraScript.SetCameraTarget(customJoystickCamTarget);
			customJoystickCamSet = true;
		}
		
		if (customJoystickCamSet)
		{
			if (Globals.player.GetCarriedOrb() == pullPhysicsOrb.pullOrb)
			{
				customJoystickCamFrac = Mathf.MoveTowards(customJoystickCamFrac, 1f, Time.deltaTime * 1f);
			} else
			{
				customJoystickCamFrac = Mathf.MoveTowards(customJoystickCamFrac, 0f, Time.deltaTime * 1f);
			}
			
			customJoystickCamTarget.position = Vector3.Lerp(Globals.player.transform.position, pullPhysicsOrb.orbContainer.transform.position, 0.5f * customJoystickCamFrac);
			if (customJoystickCamFrac <= 0f)
			{
				Globals.cameraScript.SetCameraTarget(null);
				customJoystickCamSet = false;
			}
		}
	}
	
	private void Update()
	{
		// For one second after OrbGrabberGrabbedEgg, the attach override update here and the egg
		// pose copy in LateUpdate are skipped.
		if (orbGrabberGrabbedTimerActive)
		{
			orbGrabberGrabbedTimer += Time.deltaTime;
			if (orbGrabberGrabbedTimer >= 1f)
			{
				orbGrabberGrabbedTimerActive = false;
				orbGrabberGrabbedTimer = 0f;
			}
		}
		
		_orbIsCarried = Globals.player.GetCarriedOrb() == pullPhysicsOrb.pullOrb;
		
		switch (state)
		{
			case State.Land:
				VisualsLandState();
				break;
			case State.Move:
				VisualsMoveState();
				break;
			case State.Scrape:
				VisualsScrapeState();
				break;
			case State.Follow:
				VisualsFollowState();
				break;
			case State.MovingGround:
				VisualsMovingGroundState();
				break;
			case State.Fly:
				VisualsFlyState();
				break;
		}
		
		if (!orbGrabberGrabbedTimerActive)
		{
			UpdateOrbAttachOverride();
		}
		UpdateEggScale();
		UpdateStretch();
		UpdateSpring();
		UpdateAudio();
		
		if (_orbIsCarried && !_prevOrbIsCarried)
		{
			feetAnimator.Play("Activate");
			Audio.Play(activationJumpAud, this);
		} else if (!_orbIsCarried && _prevOrbIsCarried)
		{
			feetAnimator.CrossFadeInFixedTime("Deactivate", 0.1f);
		}
		
		_prevOrbIsCarried = _orbIsCarried;
	}
	
	/// <summary>
	/// Camera offset follows the body relative to the player, with z weighted by
	/// cameraTrackExtraScaleZ. Zoom grows from distance 5 to zoomOutMaxDistance. Finally the
	/// animated egg transform, scaled by the stretch, is copied onto eggVisuals.
	/// </summary>
	private void LateUpdate()
	{
		if (customJoystickCamTarget != null)
		{
			UpdateCustomJoystickCamTarget();
		}
		
		if (!cameraBlendBox)
		{
			return;
		}
		
		if (!customCameraActive && Globals.player.GetCarriedOrb() == pullPhysicsOrb.pullOrb)
		{
			customCameraActive = true;
		}
		
		if (customCameraActive)
		{
			Vector3 cameraDirection = myRigidbody.position - Globals.player.transform.position;
			cameraDirection.z *= cameraTrackExtraScaleZ;
			float magnitude = cameraDirection.magnitude;
			cameraDirection.Normalize();
			
			if (Globals.player.GetCarriedOrb() == pullPhysicsOrb.pullOrb)
			{
				// Rises at 0.3 per second while carrying. Otherwise it falls only to 0.5, at a
				// rate scaled by the player's squared speed over 25, so a player standing still
				// holds it.
				customCameraFraction = Mathf.MoveTowards(customCameraFraction, 1f, 0.3f * Time.deltaTime);
			} else if (customCameraFraction > 0.5f) {
				customCameraFraction = Mathf.MoveTowards(customCameraFraction, 0.5f, 0.3f * Time.deltaTime * Mathf.InverseLerp(0f, 25f, Globals.player.GetVelocity().sqrMagnitude));
			}
			
			float fraction = customCameraFraction;
			float fraction2 = Mathf.InverseLerp(5f, zoomOutMaxDistance, magnitude);
			externalCameraBlendBoxModifier.externalZoom = cameraZoomOutAmount * fraction * fraction2;
			externalCameraBlendBoxModifier.externalOffset = cameraDirection * magnitude * 0.2f * customCameraFraction * cameraTrackScale;
		}
		
		if (!orbAttachPosOverride && !orbGrabberGrabbedTimerActive)
		{
			eggVisuals.position = eggAnimTransform.position;
			Vector3 localScale = eggAnimTransform.localScale;
			localScale.x *= stretchScale.x;
			localScale.y *= stretchScale.y;
			localScale.z *= stretchScale.z;
			eggVisuals.localScale = localScale;
		}
	}
	
	/// <summary>
	/// Holds the attach point at the world pose captured in OrbPickUp until the orb is fully
	/// carried, then restores the local pose captured in Start and ends the override.
	/// </summary>
	private void UpdateOrbAttachOverride()
	{
		if (orbAttachPosOverride)
		{
			orbContainer.orbAttachPos.position = orbAttachPositionOverride;
			orbContainer.orbAttachPos.rotation = orbAttachRotationOverride;
			
			if (Globals.player.IsOrbFullyCarried())
			{
				orbContainer.orbAttachPos.localPosition = orbAttachLocalPosition;
				orbContainer.orbAttachPos.localRotation = orbAttachLocalRotation;
				orbAttachPosOverride = false;
			}
		}
	}
	
	/// <summary>
	/// Toggles the player colliders only when the egg's active flag changes, and scales them to the
	/// egg scale every frame.
	/// </summary>
	private void UpdateEggScale()
	{
		if (orbEgg.IsActive() != prevIsActive)
		{
			playerColliders.SetActive(orbEgg.IsActive());
		}
		playerColliders.transform.localScale = Vector3.one * orbEgg.GetEggScale();
		
		prevIsActive = orbEgg.IsActive();
	}
	
	/// <summary>
	/// Damped spring tilt for eggVisuals. Outside an override, a kick is added about the horizontal
	/// axis across the fly velocity or the last input. Tension and friction then pull x and z back
	/// to zero, and the result becomes the local Euler angles.
	/// </summary>
	private void UpdateSpring()
	{
		if (!orbAttachPosOverride)
		{
			if (state == State.Fly)
			{
				Vector3 tangent = new Vector3(myRigidbody.velocity.z, 0, -myRigidbody.velocity.x);
				springAngularVelocity += -tangent * springFromVelocity * Time.deltaTime;
			} else
			{
				Vector3 tangent = new Vector3(previousInput.z, 0, -previousInput.x);
				springAngularVelocity += -tangent * springFromInput * Time.deltaTime;
			}
		}
		
		springAngularVelocity.x += -springEulerAngles.x * springTension * Time.deltaTime;
		springAngularVelocity.z += -springEulerAngles.z * springTension * Time.deltaTime;
		
		springAngularVelocity.x += -springAngularVelocity.x * springFriction * Time.deltaTime;
		springAngularVelocity.z += -springAngularVelocity.z * springFriction * Time.deltaTime;
		
		springEulerAngles += springAngularVelocity * Time.deltaTime;
		
		// The spring sound plays when angular speed passes the threshold. It then waits out a
		// cooldown of springAudioCooldownTimeMS plus up to maxRandomCooldownAddMS.
		if (springAngularVelocity.magnitude > audioSpringVelocityThresh && !springAudioCooldownActive)
		{
			Audio.Play(springAud, this);
			springAudioCooldownActive = true;
			currentCooldownCount = springAudioCooldownTimeMS + Random.Range(0f, maxRandomCooldownAddMS);
		}
		
		Vector3 newRot = springEulerAngles;
		eggVisuals.localEulerAngles = newRot;
	}
	
	private void UpdateStretch()
	{
		if (!stretchActive)
		{
			return;
		}
		
		// Outside Move and overrides, vertical velocity drives the stretch: falling lengthens it
		// and rising squashes it.
		if (!orbAttachPosOverride && state != State.Move)
		{
			float vY = myRigidbody.velocity.y;
			stretchSpeed += -vY * stretchVertcalSpeed * Time.deltaTime;
		}
		
		float offset = 1f - currentStretch;
		stretchSpeed += offset * stretchTension * Time.deltaTime;
		stretchSpeed += -stretchSpeed * stretchFriction * Time.deltaTime;
		
		currentStretch += stretchSpeed * Time.deltaTime;
		if (currentStretch <= stretchMin)
		{
			stretchSpeed *= stretchClampFraction;
			currentStretch = stretchMin;
		} else if (currentStretch > stretchMax)
		{
			stretchSpeed *= stretchClampFraction;
			currentStretch = stretchMax;
		}
		
		// Width changes inversely to height by up to 0.1: 0.9 at stretchMax 1.7, and 1.1 at
		// stretchMin 0.4.
		float desiredWidth = 1f;
		if (currentStretch > 1f)
		{
			desiredWidth -= 0.1f * Mathf.InverseLerp(1f, stretchMax, currentStretch);
		} else
		{
			desiredWidth += 0.1f * Mathf.InverseLerp(1f, stretchMin, currentStretch);
		}
		
		stretchScale.x = desiredWidth;
		stretchScale.y = currentStretch;
		stretchScale.z = desiredWidth;
	}
	
	/// <summary>
	/// Eases spin toward a target set by body speed, fast when speeding up and slow when slowing
	/// down. It rotates feet and body, drives move audio and its speed parameter, and swaps the
	/// feet animator between Idle and Spin around 80 degrees per second.
	/// </summary>
	private void UpdateSpinVisuals()
	{
		if (!isSpinActive) return;
		
		// For example, a speed of 2 gives 0.5, a target of -125, and the feet spin the same way
		// while the body turns back at 25.
		float spinFactor = Mathf.InverseLerp(1f, 3f, myRigidbody.velocity.magnitude);
		
		float desiredSpin = spinFactor * spinSpeed;
		
		// --- Lerp Speed Based on Acceleration vs Deceleration ---
		float lerpSpeed = Mathf.Abs(desiredSpin) > Mathf.Abs(currentSpinSpeed) ?
			spinAcceleration : // Accelerating
			spinDecceleration; // Decelerating
		
		// --- Smooth Current Spin Speed ---
		currentSpinSpeed = Mathf.Lerp(currentSpinSpeed, desiredSpin, lerpSpeed * Time.deltaTime);
		
		// Dividing by spinSpeed gives a 0 to 1 ratio regardless of spin direction.
		if (currentSpinSpeed / spinSpeed > 0.02f)
		{
			if (!moveAudioIsPlaying)
			{
				Audio.Play(moveAud, this);
				moveAudioIsPlaying = true;
			}
		} else
		{
			if (moveAudioIsPlaying)
			{
				Audio.Stop(moveAud, this);
				moveAudioIsPlaying = false;
			}
		}
		
		spinSpeedParam.Set(currentSpinSpeed / spinSpeed);
		
		feet.Rotate(0f, currentSpinSpeed * Time.deltaTime, 0f);
		spinVisuals.Rotate(0f, currentSpinSpeed * bodySpinFraction * Time.deltaTime, 0f);
		
		if (!feetAnimator.IsInTransition(0))
		{
			if (Mathf.Abs(currentSpinSpeed) > 80f)
			{
				if (feetAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
				{
					feetAnimator.CrossFadeInFixedTime("Spin", 0.3f);
				}
			} else
			{
				if (feetAnimator.GetCurrentAnimatorStateInfo(0).IsName("Spin"))
				{
					feetAnimator.CrossFadeInFixedTime("Idle", 1.5f);
				}
			}
		}
	}
	
	/// <summary>
	/// Counts the spring sound cooldown down in milliseconds.
	/// </summary>
	private void UpdateAudio()
	{
		if (springAudioCooldownActive)
		{
			currentCooldownCount -= Time.deltaTime * 1000f;
			if (currentCooldownCount < 0f)
			{
				springAudioCooldownActive = false;
			}
		}
		// Disable move sound if not in move state to prevent never ending sounds
		if (state != State.Move && moveAudioIsPlaying)
		{
			spinSpeedParam.Set(0f);
			Audio.Stop(moveAud, this);
			moveAudioIsPlaying = false;
		}
	}
	
	/// <summary>
	/// Plays the surface change sound at most once per surfaceChangeCooldown seconds since level
	/// load.
	/// </summary>
	private void OnSurfaceChange()
	{
		if (Time.timeSinceLevelLoad - surfaceChangeTime > surfaceChangeCooldown)
		{
			Audio.Play(surfaceChangeAud, this);
			surfaceChangeTime = Time.timeSinceLevelLoad;
		}
	}
	
	/// <summary>
	/// Calls made during Fly are ignored, since the fly timer starts at 0.3 and only decreases.
	/// Otherwise the ground body is stored with its current position as the baseline for
	/// MovingGroundState.
	/// </summary>
	public void ExternalSetMovingGround(Rigidbody body)
	{
		if (state == State.Fly && stateTimer < 0.5f) return;
		movingGround = body;
		if (body != null) movingGroundPreviousPos = body.position;
	}
	
	/// <summary>
	/// Casts 2 units along minus surfaceUp. On a hit, it snaps the body colliderRadius above it,
	/// adopts its point and normal, and records or clears a moving ground body. On a miss, nothing
	/// changes.
	/// </summary>
	private void GroundDetection()
	{
		if (Physics.Raycast(myRigidbody.position, -surfaceUp, out var hit, 2f, groundLayer, QueryTriggerInteraction.Ignore))
		{
			Vector3 targetPlaneInteractPos = hit.point + surfaceUp * colliderRadius;
			myRigidbody.position = targetPlaneInteractPos;
			
			surfacePos = hit.point;
			surfaceUp = hit.normal;
			
			if (hit.collider && hit.collider.attachedRigidbody)
			{
				movingGround = hit.collider.attachedRigidbody;
				
				movingGroundPreviousPos = movingGround.position;
			} else if (hit.collider)
			{
				movingGround = null;
			}
		}
	}
	
	private bool GetGroundHit(out RaycastHit hit, float maxDistance = 5f)
	{
		return Physics.Raycast(myRigidbody.position, -surfaceUp, out hit, maxDistance, groundLayer, QueryTriggerInteraction.Ignore);
	}
	
	/// <summary>
	/// Subscribed in Start to the container's pickup event. It freezes the attach point's current
	/// world pose until the orb is fully carried.
	/// </summary>
	private void OrbPickUp()
	{
		orbAttachPositionOverride = orbContainer.orbAttachPos.position;
		orbAttachRotationOverride = orbContainer.orbAttachPos.rotation;
		orbAttachPosOverride = true;
	}
	
	private bool orbGrabberGrabbedTimerActive;
	private float orbGrabberGrabbedTimer = 0f;
	public void OrbGrabberGrabbedEgg()
	{
		orbGrabberGrabbedTimerActive = true;
		orbGrabberGrabbedTimer = 0f;
	}
	
	/// <summary>
	/// Stores the edge and reads which side the body starts on, so MoveState only reacts to later
	/// side changes.
	/// </summary>
	private void OnTriggerEnter(Collider other)
	{
		EdgeTrigger edgeTrigger = other.GetComponent<EdgeTrigger>();
		if (edgeTrigger)
		{
			edge = edgeTrigger;
			Vector3 position = myRigidbody.position;
			edgeSide = edge.GetSide(position);
			edgeFraction = edge.GetEdgeFraction(position, surfaceUp, colliderRadius);
		}
	}
	
	private void OnTriggerExit(Collider other)
	{
		// Leaving any collider carrying an EdgeTrigger clears the stored edge.
		if (other.GetComponent<EdgeTrigger>())
		{
			edge = null;
		}
	}
	
	/// <summary>
	/// Shows the container radius as a translucent sphere when showGizmos is on.
	/// </summary>
	private void OnDrawGizmos()
	{
		if (showGizmos)
		{
			Color gizmosCol = Color.blue;
			gizmosCol.a = 0.3f;
			Gizmos.color = gizmosCol;
			Gizmos.DrawSphere(orbContainer.transform.position, orbContainer.GetContainerRadius());
		}
	}
}
