/*
 * Switches an object between a solid state and a cloaked, passable state each time the orb rhythm
 * ability raises its toggle event, fading CloakifyNew shader values, switching colliders and
 * shifting a NavMeshObstacle. Update subscribes to that ability once it exists, then each frame
 * eases _cloakFrac toward the target state and drives the shader and collider updates. When the
 * player is inside the area triggers, or a stomp was flagged, a toggle first raycasts for a
 * landing point and then lifts the frozen player onto or up through the object over 0.65 scaled
 * seconds. A bot in the robot trigger is lifted the same way, and its target is nudged toward the
 * center during the following physics steps.
 */
using System;
using System.Diagnostics;
using BitCode;
using DG.Tweening;
using Gameplay;
using UnityEngine;
using Debug = UnityEngine.Debug;
using UnityEngine.Serialization;
using UnityEngine.AI;
using UnityEngine.Rendering;

public class CloakToggleObject : MonoBehaviour, iStompable
{
	/// <summary>
	/// Raised by OnToggle after the flip, carrying the new cloaked state.
	/// </summary>
	public delegate void CloakEvent(bool b);
	public event CloakEvent cloakedEvent;

	public bool startCloaked = false;
	public Cloakify cloakify;
	public Cloakify cloakify_roots;
	public CloakifyNew[] cloakifyNew;
	public Cloakify[] extraCloakifies;
	public Collider myCollider;
	public AnimationCurve cloakCurve;
	public AnimationCurve cloakCurve_down;
	public CloakShiftPosition cloakShift;
	[FormerlySerializedAs("trigger")] public CollisionEvents playerTrigger;
	public CollisionEvents robotTrigger;

	public CollisionEvents[] extratriggers;

	/// <summary>
	/// Resolved once in Start to the Orb and OrbBot components; a missing target leaves the cached
	/// field null.
	/// </summary>
	public GuidReference cloakOrb_Ref;
	public Collider[] topColliders;
	public GuidReference orbBot_Ref;

	private Orb _cloakOrb;

	/// <summary>
	/// Target state, flipped by OnToggle; _cloakFrac follows it over time.
	/// </summary>
	bool _isCloaked;

	public bool workForRobot;

	NavMeshObstacle _navMeshObstacle;

	bool _liftPlayerActive;
	bool _liftRobotActive;

	/// <summary>
	/// Player lift endpoints are kept in myTransform's local space so the lift follows the object
	/// if it moves; robot endpoints are kept in world space.
	/// </summary>
	Vector3 _liftTargetPlayerPos_local;
	Vector3 _liftTargetRobotPos;

	Vector3 _liftStartPlayerPos_local;
	Vector3 _liftStartRobotPos;

	public Transform rotatePlayerViThisTransform;

	bool hookedOntoEvent = false;

	/// <summary>
	/// 0 means fully solid and 1 fully cloaked; Update moves it toward the target at
	/// cloakSpeedScale units per second, so a full fade takes one second at scale 1.
	/// </summary>
	float _cloakFrac;

	public AnimationCurve liftPlayerCurve;
	public AnimationCurve liftPlayerCurve_down;

	private float timeSinceToggle;
	/// <summary>
	/// Reset to 0 by both stomp starts and read by UpdatePlayerLift; the large starting value keeps
	/// its fraction at 1 until a stomp begins.
	/// </summary>
	private float timeSinceInsideObjectStomp = 100000;

	private bool playerInsideArea;

	private OrbBot _currentBot;
	private OrbBot _refBot;
	private bool _botInsideTrigger;

	/// <summary>
	/// -1 means idle; OnToggle resets it to 0, and FixedUpdate counts it past 20 before setting it
	/// back to -1.
	/// </summary>
	private int _robotTargetPositionTestCounter;

	/// <summary>
	/// Shared by every instance; each enabled instance registers its own transform.
	/// </summary>
	static DistanceAnalyzer analyzer = new DistanceAnalyzer();
	public static DistanceAnalyzer distanceAnalyzer { get { return analyzer; } }

	Color cloakifyGlowStartColor;

	private float _height;

	private Transform myTransform;

	public bool debugMe2;

	Vector3 hitNormal;

	public Transform cloakDownPushToPositiveLocalXOnThis;
	public bool movePlayerTowardsCenterABit;
	public float distanceRequiredToMoveABit = 2f;
	public float moveplayerAbitAmount = 0.75f;

	public Transform customCenterTransform;

	/// <summary>
	/// Counts overlapping player triggers, the main one and the extras, so leaving one while still
	/// in another keeps playerInsideArea set.
	/// </summary>
	private int insideTriggersCounter;

	private LayerMask _pushRobotLayer;
	private Transform _robotTriggerTransform;

	public UniverseEvent evtPlayerLiftActivate;

	/// <summary>
	/// Multiplies every time advance; at 2 the fade takes 0.5 s and a lift takes 0.325 s.
	/// </summary>
	public float cloakSpeedScale = 1;

	public bool cloakMoverRoots;

	private void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this, null);
	}


	private void OnEnable()
	{
		analyzer.Register(transform);
	}

	private void OnDisable()
	{
		analyzer.Unregister(transform);
	}

	/// <summary>
	/// Writes the same value to every CloakifyNew; callers pass negative values, down to -1 when
	/// fully cloaked.
	/// </summary>
	void SetCloakifyValue(float f)
	{
		if (cloakifyNew != null)
		{
			for (int n = 0; n < cloakifyNew.Length; n++)
			{
				cloakifyNew[n].cloakify = (f);
			}
		}
	}

	void Start()
	{
		if (robotTrigger)
		{
			_robotTriggerTransform = robotTrigger.transform;
		}

		_pushRobotLayer = LayerMask.GetMask("PlayerOnly");

		if (myCollider)
		{
			// World-space bounds height, passed to the player animation when a lift starts.
			_height = myCollider.bounds.size.y;
		}

		// Center used for every above/below test and for the lift's local space; a custom
		// transform overrides the object's own.
		myTransform = customCenterTransform ? customCenterTransform : transform;

		if (myCollider != null)
		{
			if (myCollider.enabled == true)
			{
				myCollider.enabled = true;
			}
		}

		// Starting cloaked snaps straight to the end state without a fade; top colliders are
		// switched only when myCollider is assigned.
		if (startCloaked)
		{
			SetCloakifyValue(-1);
			_isCloaked = true;
			_cloakFrac = 1;
			if (myCollider != null)
			{
				myCollider.enabled = false;

				if (topColliders != null)
				{
					for (int n = 0; n < topColliders.Length; n++)
					{
						topColliders[n].enabled = false;
					}
				}
			}
		}

		if (playerTrigger != null)
		{
			playerTrigger.OnTriggerEnterEvent += OnAreaPlayerTriggerEnter;
			playerTrigger.OnTriggerExitEvent += OnAreaPlayerTriggerExit;
		}

		// Extra triggers feed the same handlers and share insideTriggersCounter with
		// playerTrigger.
		if (extratriggers.Length > 0)
		{
			for (int n = 0; n < extratriggers.Length; n++)
			{
				extratriggers[n].OnTriggerEnterEvent += OnAreaPlayerTriggerEnter;
				extratriggers[n].OnTriggerExitEvent += OnAreaPlayerTriggerExit;
			}
		}

		if (orbBot_Ref != null && orbBot_Ref.gameObject != null)
		{
			_refBot = orbBot_Ref.gameObject.GetComponentNoAlloc<OrbBot>();
		}

		if (cloakOrb_Ref != null)
		{
			if (cloakOrb_Ref.gameObject != null)
			{
				_cloakOrb = cloakOrb_Ref.gameObject.GetComponentNoAlloc<Orb>();
			}
		}

		// Needs a NavMeshObstacle child and robotTrigger. The obstacle sits at its local origin
		// when solid; when cloaked it is raised by one unit, or by the local y scale when
		// CloakifyNew entries exist.
		if (workForRobot)
		{
			_navMeshObstacle = GetComponentInChildren<NavMeshObstacle>();

			if (cloakifyNew.Length == 0)
				_navMeshObstacle.transform.localPosition = _isCloaked ? Vector3.up : Vector3.zero;
			else
				_navMeshObstacle.transform.localPosition = _isCloaked ? Vector3.up * myTransform.localScale.y : Vector3.zero;

			robotTrigger.OnTriggerEnterEvent += OnAreaRobotTriggerEnter;
			robotTrigger.OnTriggerExitEvent += OnAreaRobotTriggerExit;
		}
	}

	/// <summary>
	/// Unsubscribes only if Update managed to subscribe.
	/// </summary>
	private void OnDestroy()
	{
		if (Globals.orbRhythmAbility != null)
		{
			if (hookedOntoEvent)
			{
				Globals.orbRhythmAbility.toggleObjectsEvent -= OnToggle;
				Globals.orbRhythmAbility.loadToggle -= OnLoadToggle;
			}
		}
	}

	/// <summary>
	/// Brings the colliders and the obstacle offset in line with _isCloaked, using the same
	/// obstacle rule as Start.
	/// </summary>
	void SetColliders()
	{
		if (myCollider)
		{
			myCollider.enabled = (!_isCloaked);

			if (topColliders != null)
			{
				for (int n = 0; n < topColliders.Length; n++)
				{
					topColliders[n].enabled = (!_isCloaked);
				}
			}
		}

		if (_navMeshObstacle)
		{
			if (cloakifyNew.Length == 0)
			{
				_navMeshObstacle.transform.localPosition = _isCloaked ? Vector3.up : Vector3.zero;
			}
			else
			{
				_navMeshObstacle.transform.localPosition = _isCloaked ? Vector3.up * myTransform.localScale.y : Vector3.zero;
			}
		}
	}

	/// <summary>
	/// Snaps to the state opposite startCloaked with no fade; the obstacle is not moved here.
	/// </summary>
	void OnLoadToggle()
	{
		_isCloaked = !startCloaked;

		_cloakFrac = _isCloaked == true ? 1 : 0;

		if (myCollider != null)
		{
			myCollider.enabled = !_isCloaked;

			if (topColliders != null)
			{
				for (int n = 0; n < topColliders.Length; n++)
				{
					topColliders[n].enabled = !_isCloaked;
				}
			}
		}
	}

	/// <summary>
	/// The stomp checks run before the flip, so they compare against the state being left. Above
	/// the center while solid starts an on-top lift, and below the center while cloaked starts an
	/// inside lift. Both checks are skipped when the carried orb is this object's cloak orb
	/// reference.
	/// </summary>
	public void OnToggle()
	{
		if (Globals.player.GetCarriedOrb() != _cloakOrb)
		{
			if (_iStartedAStomp || playerInsideArea)
			{
				Vector3 centerPos = myTransform.position;
				if (customCenterTransform)
				{
					centerPos = customCenterTransform.position;
				}

				if (Globals.player.transform.position.y > centerPos.y && _isCloaked == false)
				{
					StartOnTopOfObjectStomp();
				}
				else if (Globals.player.transform.position.y < centerPos.y && _isCloaked == true)
				{
					StartInsideObjectStomp();
				}
			}
		}

		timeSinceToggle = 0;

		_isCloaked = !_isCloaked;
		
		if (workForRobot)
		{
			if (_navMeshObstacle != null && _currentBot != null)
			{
				if (_botInsideTrigger)
				{
					_liftStartRobotPos = _currentBot.transform.position;

					// The robot target height is the object's base when it becomes cloaked, and
					// base plus local y scale when it becomes solid, raised by 0.38; for example,
					// base 2 and scale 3, becoming solid, gives 5.38.
					float height = _isCloaked ? transform.position.y : transform.position.y + myTransform.localScale.y;

					height += 0.38f;
					_liftTargetRobotPos = new Vector3(_liftStartRobotPos.x, height, _liftStartRobotPos.z);
					DebugUtils.DrawCross(_liftTargetRobotPos, Color.yellow, 10);

					_robotTargetPositionTestCounter = 0;

					// The bot's own movement stays blocked until UpdateRobotLift calls
					// CloakBlockMoveEnd.
					_currentBot.CloakBlockMoveStart();

					_liftRobotActive = true;
				}
			}
		}

		// Clears the stomp flag, so the next toggle needs a new flag or the player inside the
		// area.
		_iStartedAStomp = false;
		cloakedEvent?.Invoke(_isCloaked);

		// Fires whenever a player lift is running at this point, including one started above in
		// this call.
		if (_liftPlayerActive && ObjectUtils.HasObjectValue(evtPlayerLiftActivate))
		{
			UniverseEvent.Trigger(evtPlayerLiftActivate, this, "evtPlayerLiftActivate");
		}
	}

	/// <summary>
	/// Progress runs from 0 to 1 over 0.65 scaled seconds, for example 0.5 at 0.325 s; the down
	/// curve is used when the world target lies below the start. Interpolating in local space and
	/// converting back each frame keeps the player attached to a moving object. When progress
	/// reaches 1, the player is released and the landing animation plays.
	/// </summary>
	void UpdatePlayerLift()
	{
		float frac = Mathf.InverseLerp(0.0f, 0.65f, timeSinceInsideObjectStomp);

		Matrix4x4 toWorld = myTransform.localToWorldMatrix;

		float val;

		Vector3 worldTargetPos = toWorld.MultiplyPoint(_liftTargetPlayerPos_local);
		Vector3 worldStartPos = toWorld.MultiplyPoint(_liftStartPlayerPos_local);

		if (worldTargetPos.y < worldStartPos.y)
			val = liftPlayerCurve_down.Evaluate(frac);
		else
			val = liftPlayerCurve.Evaluate(frac);

		Globals.player.playerAnimation.SetCloakLiftFrac(val);

		Vector3 targetPos = Vector3.Lerp(_liftStartPlayerPos_local, _liftTargetPlayerPos_local, val);

		Globals.player.transform.position = myTransform.localToWorldMatrix.MultiplyPoint(targetPos);

		// The rotation captured into this transform at stomp start is reapplied each frame, and
		// the look-at target is re-aimed along the player's look direction.
		if (rotatePlayerViThisTransform)
		{
			Transform playerAnimTransform = Globals.player.playerAnimation.transform;
			playerAnimTransform.rotation = rotatePlayerViThisTransform.rotation;

			Vector3 targetlookAt = playerAnimTransform.position + Globals.player.GetLookDir();
			Globals.player.SetDesiredLookAt(targetlookAt);
		}

		if (frac >= 1.0f)
		{
			_liftPlayerActive = false;
			Globals.player.UnFreeze();
			Globals.player.UnFreezePhysics();
			Globals.player.playerAnimation.SetCloakLiftLand();
		} 
	}

	/// <summary>
	/// While the counter runs, a robot target lying more than 0.3 from the robot trigger's origin
	/// on its local x or z moves 0.1 per step horizontally toward the object. Over the 21 steps
	/// this adds up to at most 2.1 units.
	/// </summary>
	private void FixedUpdate()
	{
		if (_robotTargetPositionTestCounter > -1 && workForRobot)
		{
			Vector3 local = _robotTriggerTransform.InverseTransformPoint(_liftTargetRobotPos);

			const float res = 0.3f;
			if (Mathf.Abs(local.x) > res || Mathf.Abs(local.z) > res)
			{
				Vector3 centerNoHeight = transform.position;
				centerNoHeight.y = _liftTargetRobotPos.y;

				Vector3 dir = (centerNoHeight - _liftTargetRobotPos).normalized;

				_liftTargetRobotPos += (dir * 0.1f);
				DebugUtils.DrawCross(_liftTargetRobotPos, Color.green, 10);
			}

			_robotTargetPositionTestCounter++;
			if (_robotTargetPositionTestCounter > 20)
			{
				_robotTargetPositionTestCounter = -1;
			}
		}
	}

	/// <summary>
	/// Uses the same 0.65 s timing as the player lift, but measured from timeSinceToggle. On
	/// completion the bot regains movement, and it is forgotten if it left the trigger during the
	/// lift.
	/// </summary>
	void UpdateRobotLift()
	{
		if (_currentBot == null)
			return;

		float frac = Mathf.InverseLerp(0.0f, 0.65f, timeSinceToggle);

		 Vector3 newPos;

		if (_liftTargetRobotPos.y - _liftStartRobotPos.y < 0)
		{
			newPos = Vector3.Lerp(_liftStartRobotPos, _liftTargetRobotPos, liftPlayerCurve_down.Evaluate(frac));
		}
		else
		{
			newPos = Vector3.Lerp(_liftStartRobotPos, _liftTargetRobotPos, liftPlayerCurve.Evaluate(frac));
		}

		_currentBot.MovePosition(newPos);

		if (frac >= 1.0f)
		{
			_currentBot.CloakBlockMoveEnd();
			_liftRobotActive = false;

			if (!_botInsideTrigger)
			{
				_currentBot = null;
			}
		}
	}

	public bool IsCloaked()
	{
		return _isCloaked;
	}

	public float GetCloakedFrac()
	{
		return _cloakFrac;
	}

	/// <summary>
	/// Colliders switch only when they disagree with _isCloaked and the fade has left its resting
	/// end. Update advances _cloakFrac after this call, so after a completed fade the switch lands
	/// on the frame after a toggle.
	/// </summary>
	void UpdateColliders()
	{
		if (myCollider == null)
			return;

		if (myCollider.enabled == true && _isCloaked == true && _cloakFrac > 0.0f)
		{
			SetColliders();
		}
		else if (myCollider.enabled == false && _isCloaked == false && _cloakFrac < 1.0f)
		{
			SetColliders();
		}
	}

	/// <summary>
	/// Order matters: colliders use last frame's fraction, lifts run before the timers advance, and
	/// the shader reads the freshly moved fraction.
	/// </summary>
	void Update()
	{
		UpdateColliders();

		if (_liftPlayerActive)
			UpdatePlayerLift();

		if (_liftRobotActive)
			UpdateRobotLift();

		timeSinceToggle += Time.deltaTime * cloakSpeedScale;
		timeSinceInsideObjectStomp += Time.deltaTime * cloakSpeedScale;

		if (_isCloaked == true)
		{
			_cloakFrac = Mathf.MoveTowards(_cloakFrac, 1.0f, Time.deltaTime * cloakSpeedScale);
		}
		else
		{
			_cloakFrac = Mathf.MoveTowards(_cloakFrac, 0.0f, Time.deltaTime * cloakSpeedScale);	
		}

		// Uncloaking evaluates cloakCurve and cloaking evaluates cloakCurve_down, both at the
		// current fraction; the result is negated for the shader.
		float t = cloakCurve.Evaluate(_cloakFrac);

		if (_isCloaked == true)
			t = cloakCurve_down.Evaluate(_cloakFrac); 

		SetCloakifyValue(-t);

		if (Globals.orbRhythmAbility != null)
		{
			// Subscription waits for Globals.orbRhythmAbility to exist and happens once. Objects
			// on the Mirror layer also apply the loaded toggle at once if the ability's toggle is
			// on.
			if (hookedOntoEvent == false)
			{
				hookedOntoEvent = true;

				Globals.orbRhythmAbility.toggleObjectsEvent += OnToggle;
				Globals.orbRhythmAbility.loadToggle += OnLoadToggle;

				if (gameObject.layer == LayerMask.NameToLayer("Mirror"))
				{
					if (Globals.orbRhythmAbility != null)
					{
						if (Globals.orbRhythmAbility.GetToggleIsOn())
						{
							OnLoadToggle();
						}
					}
				}
			}
		}

		// The roots value wobbles with time: without cloakMoverRoots it is -_cloakFrac times 0.4
		// to 0.6, and with it +_cloakFrac times 0.75 to 0.85.
		if (!cloakMoverRoots)
		{
			if (cloakifyNew != null)
			{
				for (int n = 0; n < cloakifyNew.Length; n++)
					cloakifyNew[n].cloakifyRoots = -_cloakFrac * (0.5f+(0.1f* Mathf.Sin(Time.time * 1.33f)));
			}
		}
		else
		{
			if (cloakifyNew != null)
			{
				for (int n = 0; n < cloakifyNew.Length; n++)
					cloakifyNew[n].cloakifyRoots = _cloakFrac * (0.8f + (0.05f * Mathf.Sin(Time.time * 2.33f)));

			}
		}

	}

	/// <summary>
	/// Tests only myCollider, from 50 units below the point upward for 65 units, so the ray reaches
	/// 15 above the point; Vector3.zero stands for no hit.
	/// </summary>
	Vector3 OnTopStompRayCast(Vector3 playerPos)
	{
		RaycastHit hit = new RaycastHit();
		Ray ray = new Ray(playerPos - Vector3.up * 50f, Vector3.up);

		if (myCollider.Raycast(ray, out hit, 65f))
		{
			return hit.point;
		}

		return Vector3.zero;
	}

	public bool IsLiftingPlayer()
	{
		return _liftPlayerActive;
	}

	/// <summary>
	/// Samples 8 points stepping 0.45 horizontally toward the center, from 0 to 3.15 away from the
	/// player; a hit past the first sample is pushed 0.4 further inward. If none hits, one ray at
	/// the center's x and z is tried, and with no hit at all no lift starts.
	/// </summary>
	public void StartOnTopOfObjectStomp()
	{
		Vector3 hit = Vector3.zero;

		Vector3 dir = myTransform.position - Globals.player.transform.position;
		dir.y = 0;
		dir.Normalize();

		for (int n = 0; n < 8; n++)
		{
			hit = OnTopStompRayCast(Globals.player.transform.position + (dir * 0.45f * (n)));

			if (hit != Vector3.zero)
			{
				if (n > 0)
				{
					hit += dir * 0.4f;
				}

				break;
			}
		}

		if (hit == Vector3.zero)
		{
			Vector3 evalPos = Globals.player.transform.position;
			evalPos.x = myTransform.position.x;
			evalPos.z = myTransform.position.z;

			hit = OnTopStompRayCast(evalPos);
		}

		if (hit != Vector3.zero)
		{
			// Clamps the landing point to the non-negative local x side of that transform.
			if (cloakDownPushToPositiveLocalXOnThis)
			{
				Vector3 local = cloakDownPushToPositiveLocalXOnThis.worldToLocalMatrix.MultiplyPoint(hit);
				if (local.x < 0)
				{
					local.x = 0;
				}
				hit = cloakDownPushToPositiveLocalXOnThis.localToWorldMatrix.MultiplyPoint(local);
			}

			_liftPlayerActive = true;

			if (movePlayerTowardsCenterABit)
			{
				hit = MoveHitOnObjectTowardsCenter(hit);
			}
			

			_liftTargetPlayerPos_local = myTransform.worldToLocalMatrix.MultiplyPoint(hit);
			_liftStartPlayerPos_local = myTransform.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position);

			if(rotatePlayerViThisTransform)
			{
				rotatePlayerViThisTransform.position = Globals.player.playerAnimation.transform.position;
				rotatePlayerViThisTransform.rotation = Globals.player.playerAnimation.transform.rotation;
			}

			timeSinceInsideObjectStomp = 0;

			Globals.player.Freeze();
			Globals.player.FreezePhysics();
			Globals.player.playerAnimation.SetCloakLift(false, _height, cloakSpeedScale);

			if (cloakShift)
			{
				cloakShift.Shift();
			}
		}
	}

	/// <summary>
	/// Keeps only hits on myCollider with an upward-facing normal (y above 0.5); among several such
	/// hits, the last in the returned array wins. No hit yields the default point, Vector3.zero.
	/// </summary>
	Vector3 InsideStompRaycast(Vector3 playerPos)
	{
		RaycastHit[] hits = Physics.RaycastAll(new Ray(playerPos + Vector3.up * 50f, Vector3.down), 100f);

		RaycastHit hitNearest = new RaycastHit();

		for (int n = 0; n < hits.Length; n++)
		{
			RaycastHit hit = hits[n];
			if (hit.collider == myCollider)
			{
				if (hit.normal.y > 0.5f)
				{
					hitNearest = hit;
				}
			}
		}

		return hitNearest.point;
	}

	/// <summary>
	/// Picks the lift by height alone, without checking the cloaked state.
	/// </summary>
	public void StartCloakStomp()
	{
		Vector3 centerPos = myTransform.position;

		if (Globals.player.transform.position.y > centerPos.y)
		{
			StartOnTopOfObjectStomp();
		}
		else
		{
			StartInsideObjectStomp();
		}
	}

	/// <summary>
	/// Works in the horizontal plane around transform.position, not myTransform; for example, a
	/// point 3 units out with a threshold of 2 moves 0.75 inward, to 2.25.
	/// </summary>
	Vector3 MoveHitOnObjectTowardsCenter(Vector3 hit)
	{
		Vector3 v = hit;

		Vector3 delta = transform.position - v;
		delta = delta.Flattened();
		if (delta.sqrMagnitude > (distanceRequiredToMoveABit * distanceRequiredToMoveABit))
		{
			v += (delta.normalized * moveplayerAbitAmount);
		}

		return v;
	}

	private void StartInsideObjectStomp()
	{
		// Falls back to the on-top lift when the player is above the center.
		Vector3 centerPos = myTransform.position;

		if (Globals.player.transform.position.y > centerPos.y)
		{
			StartOnTopOfObjectStomp();
			return;
		}

		// The collider is switched on only for the raycasts, because a cloaked object's collider
		// is off and would not be hit; it is switched off again afterwards.
		if (myCollider)
		{
			myCollider.enabled = true;
		}

		Vector3 hit = Vector3.zero;

		Vector3 dir = myTransform.position - Globals.player.transform.position;
		dir.y = 0;
		dir.Normalize();

		for (int n = 0; n < 8; n++)
		{
			hit = InsideStompRaycast(Globals.player.transform.position + (dir * 0.45f * (n)));

			if (hit != Vector3.zero)
			{
				if (n > 0)
				{
					hit += dir * 0.4f;
				}

				break;
			}
		}

		if (hit == Vector3.zero)
		{
			Vector3 evalPos = Globals.player.transform.position;
			evalPos.x = myTransform.position.x;
			evalPos.z = myTransform.position.z;

			hit = InsideStompRaycast(evalPos);
		}

		if (myCollider)
		{
			myCollider.enabled = false;
		}

		if (hit != Vector3.zero)
		{
			_liftPlayerActive = true;

			if (movePlayerTowardsCenterABit)
			{
				hit = MoveHitOnObjectTowardsCenter(hit);
			}

			_liftTargetPlayerPos_local = myTransform.worldToLocalMatrix.MultiplyPoint(hit);
			_liftStartPlayerPos_local = myTransform.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position);

			if (rotatePlayerViThisTransform)
			{
				rotatePlayerViThisTransform.position = Globals.player.playerAnimation.transform.position;
				rotatePlayerViThisTransform.rotation = Globals.player.playerAnimation.transform.rotation;
			}

			timeSinceInsideObjectStomp = 0;

			Globals.player.Freeze();
			Globals.player.FreezePhysics();
			Globals.player.playerAnimation.SetCloakLift(true, _height, cloakSpeedScale);

			if (cloakShift)
			{
				cloakShift.Shift();
			}
		}
	}

	public bool cantEnterTriggerWithBulletOrb;

	/// <summary>
	/// Counts only the player's collider. While a Bullet orb is carried and
	/// cantEnterTriggerWithBulletOrb is set, both enter and exit are ignored. Registration with the
	/// player and the rhythm ability happens on the first overlap only.
	/// </summary>
	void OnAreaPlayerTriggerEnter(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			if (cantEnterTriggerWithBulletOrb)
			{
				if (Globals.player.GetCarriedOrb() != null)
				{
					if (Globals.player.GetCarriedOrb().orbAbility == OrbAbility.OrbAbilityTypes.Bullet)
					{
						return;
					}
				}
			}

			insideTriggersCounter++;

			if (insideTriggersCounter == 1)
			{
				playerInsideArea = true;
				Globals.player.AddInsideStompable(this);
				if (Globals.orbRhythmAbility)
				{
					Globals.orbRhythmAbility.AddInsideCollider(this);
				}
			}
			CloakStamp.randomIndex = 0;
		}	
	}

	void OnAreaPlayerTriggerExit(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			if (cantEnterTriggerWithBulletOrb)
			{
				if (Globals.player.GetCarriedOrb() != null)
				{
					if (Globals.player.GetCarriedOrb().orbAbility == OrbAbility.OrbAbilityTypes.Bullet)
					{
						return;
					}
				}
			}

			insideTriggersCounter--;

			if (insideTriggersCounter == 0)
			{
				playerInsideArea = false;
				Globals.player.RemoveStompable(this);
				if (Globals.orbRhythmAbility)
				{ 
					Globals.orbRhythmAbility.RemoveInsideCollider(this);
				}
			}
		}
	}

	/// <summary>
	/// Only solid colliders count; the latest bot to enter replaces any earlier one.
	/// </summary>
	void OnAreaRobotTriggerEnter(Collider coll)
	{
		if (coll.isTrigger == true)
			return;

		var bot = coll.GetComponentInParent<OrbBot>();
		if (bot == null)
			return;

		_currentBot = bot;
		_botInsideTrigger = true;
		_currentBot.SetInsideToggleObject(true);
	}

	void OnAreaRobotTriggerExit(Collider coll)
	{
		if (coll.isTrigger == true)
			return;

		var bot = coll.GetComponentInParent<OrbBot>();
		if (bot == null)
			return;

		// Keeps the bot while a lift is running, so UpdateRobotLift can finish and release it.
		if (!_liftRobotActive)
		{
			_currentBot = null;
		}

		_botInsideTrigger = false;
		bot.SetInsideToggleObject(false);
	}

	/// <summary>
	/// True when the player is inside, carrying this object's unlocked cloak orb, and stands on the
	/// side a toggle would carry them across: below the center while cloaked, above it while solid.
	/// </summary>
	public bool IsPlayerInsideWithCloakOrb()
	{
		if (playerInsideArea)
		{
			if (Globals.player.GetCarriedOrb() == _cloakOrb)
			{
				if (_cloakOrb.IsAbilityUnlocked())
				{
					Vector3 centerPos = myTransform.position;

					if (_isCloaked == true)
					{
						if (Globals.player.transform.position.y < centerPos.y)
						{
							return true;
						}
					}
					else
					{
						if (Globals.player.transform.position.y > centerPos.y)
						{
							return true;
						}
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Same test as IsPlayerInsideWithCloakOrb, but also false when stomping is force-disabled.
	/// </summary>
	public bool ShowHover()
	{
		if (stompDisabled)
			return false;

		Vector3 centerPos = myTransform.position;

		if (playerInsideArea)
		{
			if (Globals.player.GetCarriedOrb() == _cloakOrb)
			{
				if (_cloakOrb.IsAbilityUnlocked())
				{
					if (_isCloaked == true)
					{
						if (Globals.player.transform.position.y < centerPos.y)
						{
							return true;
						}
					}
					else
					{
						if (Globals.player.transform.position.y > centerPos.y)
						{
							return true;
						}
					}
				}
			}
		}

		return false;
	}

	private bool stompDisabled;

	public void SetStompForceDisabled(bool disable)
	{
		stompDisabled = disable;
	}

	/// <summary>
	/// Identical to ShowHover.
	/// </summary>
	public bool IsStompEnabled()
	{
		if (stompDisabled)
			return false;

		Vector3 centerPos = myTransform.position;

		if (playerInsideArea)
		{
			if (Globals.player.GetCarriedOrb() == _cloakOrb)
			{
				if (_cloakOrb.IsAbilityUnlocked())
				{
					if (_isCloaked == true)
					{
						if (Globals.player.transform.position.y < centerPos.y)
						{
							return true;
						}
					}
					else
					{
						if (Globals.player.transform.position.y > centerPos.y)
						{
							return true;
						}
					}
				}
			}
		}

		return false;
	}

	public bool AlwaysAllowForwardJumpingStomp()
	{
		return false;
	}

	public PlayerAnimation.StompType GetStompType()
	{
		return PlayerAnimation.StompType.fast;
	}

	/// <summary>
	/// Set by IStartedAStomp and cleared by the next OnToggle, which lets that toggle lift the
	/// player even from outside the area.
	/// </summary>
	private bool _iStartedAStomp;

	public bool DidIStartAStomp()
	{
		return _iStartedAStomp;
	}

	public bool IsPlayerInside()
	{
		return playerInsideArea;
	}

	public void IStartedAStomp()
	{
		_iStartedAStomp = true;
	}
}
