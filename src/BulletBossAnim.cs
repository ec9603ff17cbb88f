/*
 * Animates a multi-legged boss by blending Animator states with procedural leg, body and drill
 * motion, and follows it through leg loss down to death. A controller calls Init once, then
 * OnUpdate and OnLateUpdate each frame. OnUpdate advances every registered LerpWeight, the queued
 * state events and sinking debris. OnLateUpdate turns those weights into leg-parent rotation, body
 * bob and sway, leg IK, drill spin and the death fade. The Play methods cross-fade an Animator
 * state and queue timed events that later move weights or call back into the boss AI, while the
 * active leg count picks the BodySetup and the branches taken.
 */
using System;
using System.Collections.Generic;
using FIMSpace.FTail;
using UnityEngine;
using UnityEngine.Serialization;

public class BulletBossAnim : MonoBehaviour
{
	public Animator animator;

	[SerializeField]
	private List<BulletBossLeg> _legs;

	[SerializeField]
	private Transform[] _bodySquishJoints;

	[SerializeField]
	private Vector3[] _bodySquishJointPositions;

	[SerializeField]
	public Transform _bodyParent;

	[SerializeField]
	private Transform _legsParent;

	[SerializeField]
	private Transform _bodyAnimTransform;

	[SerializeField]
	private Transform _wormShieldPrefab;

	[SerializeField]
	private Transform _pivotTopParent;

	[SerializeField]
	private Transform _coreMeshAnimTransform;

	[SerializeField]
	private Transform _orbArenaSmashTarget;

	public BossOrb bossOrb;

	public Transform grabPlayerTransform;

	[FormerlySerializedAs("animatedLegJointList")]
	public Transform[] animatedLegJoints;

	public Transform[] animatedLastLegJoints;

	public Transform[] drillPieces;

	[SerializeField]
	private TailAnimator2 _dynAnimLowerBody;

	[SerializeField]
	private TailAnimator2 _dynAnimDrillBody;

	public CollisionEvents bodyCollisionEvent;

	public Collider obscureCollider;

	[Header("Movement curves")]
	[SerializeField]
	private AnimationCurve _bodyYCurve;

	[SerializeField]
	private AnimationCurve _body3LegYCurve;

	[SerializeField]
	private AnimationCurve _body2LegSideToSideCurve;

	[Space]
	public BulletBossAnim.BodySetup[] bodySetups;

	public BulletBossAnim.DrillArmor[] drillArmors;

	[HideInInspector]
	public int legMovingCount;

	[HideInInspector]
	public int legStep;

	[HideInInspector]
	public bool legMoveEven;

	[HideInInspector]
	public Transform[] _stickyIKTargets;

	/// <summary>
	/// Field the sticky attack last targeted; the amber faces from the body toward it.
	/// </summary>
	private Gameplay.Bosses.Bullet.BossBulletDashOrbField _lastStickyField;

	[Header("Camera shakes")]
	public CameraShake.CameraShakeSettingsBase loseLegShake;

	public CameraShake.CameraShakeSettingsBase jumpLandShake;

	[Header("Amber Effect")]
	[SerializeField]
	private Transform _amberEffectParent;

	[SerializeField]
	private Animator _amberSolidAnimator;

	[SerializeField]
	private Animator _amberShatterAnimator;

	[SerializeField]
	private ParticleSystem _amberExplosion;

	[Header("Death")]
	[SerializeField]
	private Cloakify _deathCloakify;

	[SerializeField]
	private AnimationCurve _cloakifyAmountCurve;

	[SerializeField]
	private AnimationCurve _cloakifyVacuumCurve;

	[SerializeField]
	private AnimationCurve _lerpToArenaCenterCurve;

	[Header("Debug")]
	public bool debug_hideLegs;

	private float _squishTimer;

	private List<BulletBossLeg> _legsInactive;

	private Quaternion _lookRotation;

	private Vector3 _bodyIdleStartPos;

	private Vector3 _weightShiftPos;

	private Vector3 _weightShiftTargetPos;

	private float _weightShiftOffset;

	/// <summary>
	/// -1 means no leg is driven by animation; Play methods that index _legs with it need it set to
	/// an active leg first.
	/// </summary>
	private int _followAnimLegIndex = -1;

	/// <summary>
	/// Squared velocity from the previous late update, kept to detect the frame movement starts.
	/// </summary>
	private float _prevSqrMag;

	private float _drillTimer;

	private Transform _wormShieldTransform;

	/// <summary>
	/// While true and a follow index is set, SetLegTopRotations keeps the current target angles
	/// instead of spreading the legs evenly.
	/// </summary>
	private bool _legFormationActive = false;

	/// <summary>
	/// Gates per-frame leg updates and IK solving in OnLateUpdate.
	/// </summary>
	private bool _updateLegs;

	private BulletBossLeg _latestLostLeg;

	/// <summary>
	/// Height of the boss root at Init, used as the floor height for the sticky IK target.
	/// </summary>
	private float _groundPlaneY;

	private float _drillYRot;

	[Header("Lerp Weights")]
	public AnimUtils.LerpWeight lerpWeight_bodyPosMultiplier;

	public AnimUtils.LerpWeight lerpWeight_dynLowerBody;

	public AnimUtils.LerpWeight lerpWeight_dynDrillBody;

	public AnimUtils.LerpWeight lerpWeight_legCheckDistScalar;

	public AnimUtils.LerpWeight lerpWeight_legParentRotation;

	public AnimUtils.LerpWeight lerpWeight_legParentFollowAnim;

	public AnimUtils.LerpWeight lerpWeight_layerAdditive;

	public AnimUtils.LerpWeight lerpWeight_drillSpinScalar;

	/// <summary>
	/// Every weight advanced in OnUpdate; a weight replaced with a new instance after Init stops
	/// advancing unless it is added here.
	/// </summary>
	private List<AnimUtils.LerpWeight> _lerpWeights;

	/// <summary>
	/// Pending timed events; each is updated until it reports hasHappened and is then dropped.
	/// </summary>
	private readonly List<AnimUtils.StateEventBase> _stateEvents = new List<AnimUtils.StateEventBase>(30);

	private int _movingLegIndexDuring2Legs;

	private int _groundedLegIndexDuring2Legs;

	/// <summary>
	/// Local pose of the animated chain root before LoseLeg reparents it, restored by
	/// ReAttachAnimatedLeg.
	/// </summary>
	private Vector3 _preDetachPos;

	private Quaternion _preDetachRot;

	private Transform _lastDetachTransform;

	/// <summary>
	/// Debris waiting to sink; finished entries are hidden and removed in OnUpdate.
	/// </summary>
	private List<BulletBossAnim.PartToRemove> _partsToRemove;

	private float _speedMultiplier;

	private Vector3 _lastFieldPosition;

	private LayerMask _obscureColliderLayerMask;

	private bool _rotateAmber;

	private bool _deathStarted;

	private float _deathTimer;

	private Vector3 _deathPosition;

	/// <summary>
	/// Holder that keeps a lost leg's animated joints at the body pose from the moment of loss
	/// while the real body moves on.
	/// </summary>
	private Transform _detachedBodyParentDummy;

	/// <summary>
	/// Set by DeathOrbSlamImpact; OnLateUpdate then disables the boss once the ground explosion
	/// ends.
	/// </summary>
	private bool _bossIsDeadAndOrbHasSlammed;

	public Transform fieldTransform { get; private set; }

	public bool isLegAttacking { get; private set; }

	public bool isDormant { get; private set; }

	public bool debugHugeLegColliders;

	public Gameplay.Bosses.Bullet.BossBulletStateChase BossAI { get; private set; }

	private int _animID_LegAttackSticky_Idle = Animator.StringToHash("LegAttackSticky_Idle");

	public void Init(Gameplay.Bosses.Bullet.BossBulletStateChase newBossAI)
	{
		// Leg collider doubling only happens in the editor; builds always clear the flag.
		if (!Application.isEditor)
		{
			this.debugHugeLegColliders = false;
		}
		if (this.debugHugeLegColliders)
		{
			foreach (BulletBossLeg bulletBossLeg in this._legs)
			{
				bulletBossLeg.legCollider.radius = bulletBossLeg.legCollider.radius * 2f;
			}
		}
		this.BossAI = newBossAI;
		this._legsInactive = new List<BulletBossLeg>();
		this._bodyIdleStartPos = this._bodyParent.localPosition;
		this._groundPlaneY = base.transform.position.y;
		// Inspector values of these weights are replaced by fresh instances at their start values,
		// and each instance is registered so OnUpdate advances it.
		this.lerpWeight_dynDrillBody = new AnimUtils.LerpWeight(1f);
		this.lerpWeight_dynLowerBody = new AnimUtils.LerpWeight(1f);
		this.lerpWeight_bodyPosMultiplier = new AnimUtils.LerpWeight(1f);
		this.lerpWeight_legCheckDistScalar = new AnimUtils.LerpWeight(1f);
		this.lerpWeight_legParentRotation = new AnimUtils.LerpWeight(0f);
		this.lerpWeight_legParentFollowAnim = new AnimUtils.LerpWeight(0f);
		this.lerpWeight_layerAdditive = new AnimUtils.LerpWeight(0f);
		this.lerpWeight_drillSpinScalar = new AnimUtils.LerpWeight(0f);
		this._lerpWeights = new List<AnimUtils.LerpWeight>();
		this._lerpWeights.Add(this.lerpWeight_dynDrillBody);
		this._lerpWeights.Add(this.lerpWeight_dynLowerBody);
		this._lerpWeights.Add(this.lerpWeight_bodyPosMultiplier);
		this._lerpWeights.Add(this.lerpWeight_legCheckDistScalar);
		this._lerpWeights.Add(this.lerpWeight_legParentRotation);
		this._lerpWeights.Add(this.lerpWeight_legParentFollowAnim);
		this._lerpWeights.Add(this.lerpWeight_layerAdditive);
		this._lerpWeights.Add(this.lerpWeight_drillSpinScalar);
		// Every leg present at Init registers its weights here, including legs later moved to
		// _legsInactive, so legs that SetNumberOfLegs brings back keep updating.
		for (int i = 0; i < this._legs.Count; i++)
		{
			this._legs[i].Init(this);
			this._legs[i].index = i;
			this._legs[i].lerpWeight_IK = new AnimUtils.LerpWeight(1f);
			this._legs[i].lerpWeight_IK2Override = new AnimUtils.LerpWeight(0f);
			// Step distance weight starts at the leg's default pivot offset length rather than at
			// 1.
			this._legs[i].lerpWeight_stepDistFromBodyScalar = new AnimUtils.LerpWeight(this._legs[i].pivotDefaultOffsetLength);
			this._lerpWeights.Add(this._legs[i].lerpWeight_IK);
			this._lerpWeights.Add(this._legs[i].lerpWeight_IK2Override);
			this._lerpWeights.Add(this._legs[i].lerpWeight_stepDistFromBodyScalar);
			if (this.debug_hideLegs)
			{
				this._legs[i].GetComponentInChildren<SkinnedMeshRenderer>().enabled = false;
			}
		}
		// Armor rest poses are captured before InitializeNewLegCount, which puts armors back to
		// these values when the leg count rises above the Animator's stored LegCount.
		for (int j = 0; j < this.drillArmors.Length; j++)
		{
			this.drillArmors[j].startParent = this.drillArmors[j].midJoint.parent;
			this.drillArmors[j].startPosition = this.drillArmors[j].midJoint.localPosition;
			this.drillArmors[j].startRotation = this.drillArmors[j].midJoint.localRotation;
			this.drillArmors[j].rigidBody = this.drillArmors[j].midJoint.GetComponent<Rigidbody>();
			this.drillArmors[j].collider = this.drillArmors[j].midJoint.GetComponent<BoxCollider>();
			this.drillArmors[j].armorAudio = this.drillArmors[j].midJoint.GetComponent<AudioBulletBossArmor>();
			this.drillArmors[j].armorAudio.SetBossAI(this.BossAI);
		}
		this.InitializeNewLegCount();
		// Player trigger hits on the body go straight to the AI.
		this.bodyCollisionEvent.OnTriggerEnterEvent += newBossAI.OnPlayerTriggerEvent;
		this._partsToRemove = new List<BulletBossAnim.PartToRemove>();
		// Mask holds only the obscuring collider's own layer, for the raycast in IsFieldObscured.
		this._obscureColliderLayerMask = LayerMask.GetMask(new string[]
		{
			LayerMask.LayerToName(this.obscureCollider.gameObject.layer)
		});
		// Parenting the sticky target to the boss's parent keeps it still in the world while the
		// boss moves; the amber effect sits on it at zero offset.
		this._stickyIKTargets[0].parent = base.transform.parent;
		this._amberEffectParent.parent = this._stickyIKTargets[0];
		this._amberEffectParent.localPosition = Vector3.zero;
		this._amberEffectParent.localRotation = Quaternion.identity;
		// The Animator keeps its current state if the object is disabled and enabled again.
		this.animator.keepAnimatorStateOnDisable = true;
		this._amberSolidAnimator.gameObject.SetActive(false);
		this._amberShatterAnimator.gameObject.SetActive(false);
		this._deathCloakify.enabled = false;
		this.bossOrb.Init();
		this.bossOrb.flareIsBillboard = true;
		this.bossOrb.SetFlareColor(Color.white * 1.5f);
		// Dummy starts at the scene root and only gets a parent when LoseLeg first uses it.
		this._detachedBodyParentDummy = new GameObject("BossDummyBodyParent").transform;
		this._detachedBodyParentDummy.transform.position = this._bodyParent.position;
	}

	public void OnUpdate(Transform fieldTransform)
	{
		// Field may be null; the last non-null position is kept in _lastFieldPosition.
		this.fieldTransform = fieldTransform;
		if (fieldTransform != null)
		{
			this._lastFieldPosition = fieldTransform.position;
		}
		// Weights advance once per frame here, and OnLateUpdate reads their values afterwards.
		for (int i = 0; i < this._lerpWeights.Count; i++)
		{
			this._lerpWeights[i].Update();
		}
		// Walks backwards so removing an event does not shift entries still to visit; an event is
		// removed on the update after it reports hasHappened.
		for (int j = this._stateEvents.Count - 1; j >= 0; j--)
		{
			AnimUtils.StateEventBase stateEvent = this._stateEvents[j];
			if (stateEvent.hasHappened)
			{
				this._stateEvents.Remove(stateEvent);
			}
			else
			{
				stateEvent.Update(Time.deltaTime);
			}
		}
		// Parts first advance their timers; finished ones are then hidden and dropped from the
		// queue.
		for (int k = 0; k < this._partsToRemove.Count; k++)
		{
			this._partsToRemove[k].Update(Time.deltaTime);
		}
		for (int l = 0; l < this._partsToRemove.Count; l++)
		{
			if (this._partsToRemove[l].isDone)
			{
				this._partsToRemove[l].transform.gameObject.SetActive(false);
				this._partsToRemove.RemoveAt(l);
			}
		}
	}

	public void OnLateUpdate(Vector3 velocity, Vector3 moveDir, float speedMultiplierTarget)
	{
		// Taken as given each frame; it is passed to leg stepping and divides the body bob height.
		this._speedMultiplier = speedMultiplierTarget;
		// True only on the frame squared speed rises from below 0.0001 to at least that: 0 then
		// 0.01 gives true, while 0.01 twice gives false.
		bool isMoving = this._prevSqrMag < 0.0001f && velocity.sqrMagnitude >= 0.0001f;
		this._prevSqrMag = velocity.sqrMagnitude;
		// Procedural body motion needs at least two legs; with one leg the body only holds the
		// first setup's height.
		if (this._legs.Count > 1)
		{
			// Slerp runs from target toward the current rotation: legParentFollowAnim at 0 snaps
			// the legs parent to the boss yaw plus legParentRotation degrees, and at 1 it keeps
			// its existing rotation.
			this._legsParent.rotation = Quaternion.Slerp(base.transform.rotation * Quaternion.Euler(0f, this.lerpWeight_legParentRotation.value, 0f), this._legsParent.rotation, this.lerpWeight_legParentFollowAnim.value);
			// During HuntDown, whenever the rotation lerp is idle and the boss is moving, the gap
			// between two legs turns toward the player over 0.75 seconds.
			if (this.IsPlayingOrTransitioningToState(Animator.StringToHash("HuntDown")))
			{
				if (!this.lerpWeight_legParentRotation.isOnGoing && velocity.sqrMagnitude >= 0.0001f)
				{
					Vector3 dirToPlayer = (Globals.player.transform.position - base.transform.position).Flattened();
					this.StartLegParentRotation(dirToPlayer, 0.75f, false, -1);
				}
			}
			else if (this._legs.Count == 2 && !this.lerpWeight_legParentRotation.isOnGoing && velocity.sqrMagnitude >= 0.0001f && this.fieldTransform && !this.isLegAttacking)
			{
				// With exactly two legs and no attack, a leg turns to lead toward the current
				// field over 2 seconds.
				Vector3 dirToField = (this.fieldTransform.position - base.transform.position).Flattened();
				this.StartLegParentRotation(dirToField, 2f, true, -1);
			}
			// Top pivots copy the legs parent, then each leg eases toward its own target angle.
			this._pivotTopParent.rotation = this._legsParent.rotation;
			this.SetLegTopRotations(this._followAnimLegIndex);
			if (moveDir != Vector3.zero)
			{
				this._lookRotation = Quaternion.LookRotation(moveDir);
			}
			// Shared step phase, wrapped with Repeat so the bob and sway curves loop over 0 to 1.
			float stepFrac = this.EvaluateStepFrac();
			if (this._legs.Count == 2 && !this.isLegAttacking)
			{
				// Defaults assume leg 0 moves and leg 1 stands; the first leg found in the MOVING
				// state overrides them.
				this._movingLegIndexDuring2Legs = 0;
				this._groundedLegIndexDuring2Legs = 1;
				for (int i = 0; i < this._legs.Count; i++)
				{
					if (this._legs[i].GetState() == BulletBossLeg.State.MOVING)
					{
						this._movingLegIndexDuring2Legs = i;
						this._groundedLegIndexDuring2Legs = ((i == 0) ? 1 : 0);
						break;
					}
				}
				// Phase offset eases toward 0.1 while any leg moves and back toward 0 when none
				// do.
				this._weightShiftOffset = Mathf.Lerp(this._weightShiftOffset, (this.legMovingCount == 0) ? 0f : 0.1f, Time.deltaTime * 2.5f);
				float sideToSide = this._body2LegSideToSideCurve.Evaluate(Mathf.Repeat(stepFrac + this._weightShiftOffset, 1f));
				Vector3 toMovingLeg = this._bodyParent.parent.position - this._legs[this._movingLegIndexDuring2Legs].ikPivotTransform.position;
				Vector3 toGroundedLeg = this._bodyParent.parent.position - this._legs[this._groundedLegIndexDuring2Legs].ikPivotTransform.position;
				toMovingLeg.y = 0f;
				toGroundedLeg.y = 0f;
				// A factor of 0.5 puts the body midway between the two flattened leg offsets; Lerp
				// clamps 0.5 plus the curve to 0..1, so a curve value of 0.5 or more leans fully
				// to the grounded leg's offset and -0.5 or less to the moving leg's.
				this._weightShiftTargetPos = Vector3.Lerp(toMovingLeg, toGroundedLeg, 0.5f + sideToSide);
				// The body multiplier is folded into the stored value each frame, so a multiplier
				// of 0 clears the shift and values below 1 shrink it again every frame.
				this._weightShiftPos = Vector3.Lerp(this._weightShiftPos, this._weightShiftTargetPos, Time.deltaTime * 3f) * this.lerpWeight_bodyPosMultiplier.value;
			}
			else
			{
				// Outside two-leg walking the shift returns to zero at 5 units per second.
				this._weightShiftPos = Vector3.MoveTowards(this._weightShiftPos, Vector3.zero, Time.deltaTime * 5f);
			}
			// Three legs use their own bob curve; the bob shrinks as the speed multiplier grows,
			// so a curve value of 0.2 at multiplier 2 gives 0.1.
			float bodyYOffset = ((this._legs.Count == 3) ? this._body3LegYCurve : this._bodyYCurve).Evaluate(Mathf.Repeat(stepFrac, 1f)) / this._speedMultiplier;
			// Setup height and bob both scale with the body multiplier, so 0 leaves the body at
			// its idle start position plus the weight shift.
			Vector3 bodyYOffsetVector = Vector3.up * ((this.GetCurrentBodySetup().yPosition + bodyYOffset) * this.lerpWeight_bodyPosMultiplier.value);
			Vector3 bodyPos = this._bodyIdleStartPos + bodyYOffsetVector + this._weightShiftPos;
			this._bodyParent.localPosition = bodyPos;
			// Legs parent follows the animated body so the leg pivots track body animation.
			this._legsParent.position = this._bodyAnimTransform.position;
		}
		else
		{
			Vector3 bodyPos = this._bodyIdleStartPos + Vector3.up * this.bodySetups[0].yPosition;
			this._bodyParent.localPosition = bodyPos;
		}
		// Set by LegAttackAmberEffect when several legs remain, so the amber keeps facing from the
		// body toward the sticky field.
		if (this._rotateAmber)
		{
			this._stickyIKTargets[0].rotation = this.GetRotationFromStickyField();
		}
		// Inactive legs still update so a lost leg keeps following its animation; IK solving is
		// skipped entirely with one leg.
		if (this._updateLegs)
		{
			for (int j = 0; j < this._legs.Count; j++)
			{
				this._legs[j].OnUpdate(moveDir, this._speedMultiplier, isMoving);
			}
			for (int k = 0; k < this._legsInactive.Count; k++)
			{
				this._legsInactive[k].OnUpdate(moveDir, this._speedMultiplier, isMoving);
			}
			if (this._legs.Count != 1)
			{
				for (int l = 0; l < this._legs.Count; l++)
				{
					this._legs[l].UpdateIKSolvers();
				}
			}
		}
		// Tail weights combine the setup for the current count with their lerp weights each frame.
		this._dynAnimLowerBody.TailAnimatorAmount = this.GetCurrentBodySetup().dynWeightLowerBody * this.lerpWeight_dynLowerBody.value;
		this._dynAnimDrillBody.TailAnimatorAmount = this.GetCurrentBodySetup().dynWeightDrillBody * this.lerpWeight_dynDrillBody.value;
		for (int m = 0; m < this._bodySquishJoints.Length; m++)
		{
			this._bodySquishJoints[m].localPosition = this._bodySquishJointPositions[m];
			// Each joint is phase-shifted by its index over the count, giving a travelling wave:
			// 5π radians per second repeats every 0.4 seconds and scales joints between 0.97 and
			// 1.03.
			float squish = Mathf.Sin((this._squishTimer + (float)m / this._bodySquishJoints.Length) * 3.1415927f * 5f);
			this._bodySquishJoints[m].localScale = Vector3.one + Vector3.one * squish * 0.03f;
		}
		this._squishTimer += Time.deltaTime;
		for (int n = 0; n < this.drillArmors.Length; n++)
		{
			// Detached armor keeps its flaps at the random angles chosen in LoseArmors.
			if (this.drillArmors[n].state == BulletBossAnim.DrillArmor.State.Detached)
			{
				this.drillArmors[n].detachedTimer += Time.deltaTime;
				this.drillArmors[n].leftJoint.localEulerAngles = this.drillArmors[n].leftEuler;
				this.drillArmors[n].rightJoint.localEulerAngles = this.drillArmors[n].rightEuler;
				bool isQueuedForRemoval = false;
				for (int p = 0; p < this._partsToRemove.Count; p++)
				{
					if (this._partsToRemove[p].transform == this.drillArmors[n].midJoint)
					{
						isQueuedForRemoval = true;
						break;
					}
				}
				// Armor detached for over a second that has nearly stopped (speed under about
				// 0.32) is halted, loses its collider and is queued to sink after 5 seconds; the
				// scan above keeps it from being queued twice.
				if (!isQueuedForRemoval && this.drillArmors[n].detachedTimer > 1f && this.drillArmors[n].rigidBody.velocity.sqrMagnitude < 0.1f)
				{
					this.drillArmors[n].rigidBody.velocity = Vector3.zero;
					this.drillArmors[n].collider.enabled = false;
					BulletBossAnim.PartToRemove part = new BulletBossAnim.PartToRemove(this.drillArmors[n].midJoint, 5f);
					this._partsToRemove.Add(part);
				}
			}
		}
		// Layer 2 of the Animator carries the additive blend.
		this.animator.SetLayerWeight(2, this.lerpWeight_layerAdditive.value);
		// 0 with four legs and 0.25 more per lost leg: four legs spin at 150 degrees per second at
		// full scalar, while two legs spin at 225 with a 5 degree wobble.
		float lostLegsFrac = 1f - this._legs.Count / 4f;
		this._drillYRot = Mathf.Repeat(this._drillYRot + Time.deltaTime * ((150f + lostLegsFrac * 150f) * this.lerpWeight_drillSpinScalar.value), 360f);
		float wobble = lostLegsFrac * 10f;
		for (int piece = 0; piece < this.drillPieces.Length; piece++)
		{
			this.drillPieces[piece].localPosition = Vector3.zero;
			// Alternate pieces spin in opposite directions; the wobble traces a circle on X and Z
			// driven by the drill timer.
			this.drillPieces[piece].localEulerAngles = new Vector3(Mathf.Sin(this._drillTimer * 20f) * wobble, this._drillYRot * ((piece % 2 == 0) ? 1f : -1f), Mathf.Cos(this._drillTimer * 20f) * wobble);
		}
		this._drillTimer += Time.deltaTime * this.lerpWeight_drillSpinScalar.value;
		// During death the boss slides from where it died to the smash target along the curve,
		// while the cloak amount and vacuum follow their own curves.
		if (this._deathStarted)
		{
			this._deathTimer += Time.deltaTime;
			base.transform.position = Vector3.Lerp(this._deathPosition, this._orbArenaSmashTarget.position, this._lerpToArenaCenterCurve.Evaluate(this._deathTimer));
			this._deathCloakify.enabled = true;
			this._deathCloakify.cloakify = this._cloakifyAmountCurve.Evaluate(this._deathTimer);
			this._deathCloakify.vacuum = this._cloakifyVacuumCurve.Evaluate(this._deathTimer);
		}
		this.bossOrb.OnUpdate();
		// The object is disabled only once the orb has slammed and its ground explosion particles
		// have all finished.
		if (this._bossIsDeadAndOrbHasSlammed && !this.bossOrb.groundExplodeParticleSystem.IsAlive())
		{
			base.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// With two or four legs, returns the step fraction of the first leg strictly mid-step, or 0 if
	/// none is. With three legs it adds legStep to the summed fractions, divides by the count and
	/// doubles the result, so fractions 0.5, 0, 0 with legStep 1 give (0.5 + 1) / 3 * 2 = 1. Any
	/// other count returns 0.
	/// </summary>
	private float EvaluateStepFrac()
	{
		int count = this._legs.Count;
		if (count == 2 || count == 4)
		{
			for (int i = 0; i < this._legs.Count; i++)
			{
				if (this._legs[i].GetStepFrac() > 0f && this._legs[i].GetStepFrac() < 1f)
				{
					return this._legs[i].GetStepFrac();
				}
			}
		}
		else if (count == 3)
		{
			float sum = 0f;
			for (int j = 0; j < this._legs.Count; j++)
			{
				sum += this._legs[j].GetStepFrac();
			}
			sum = (sum + this.legStep) / this._legs.Count;
			return sum * 2f;
		}
		return 0f;
	}

	/// <summary>
	/// Returns the first active leg that is stepping or following animation, or null if none is.
	/// </summary>
	public BulletBossLeg GetSingleMovingOrAnimatingLeg()
	{
		for (int i = 0; i < this._legs.Count; i++)
		{
			if (this._legs[i].GetState() == BulletBossLeg.State.MOVING || this._legs[i].GetState() == BulletBossLeg.State.FOLLOWING_ANIMATED_LEG)
			{
				return this._legs[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Restores a four-leg idle: legs come back from the inactive list, queued debris stops being
	/// processed, and the gap between legs turns to face back over one second.
	/// </summary>
	public void Reset()
	{
		this.animatedLegJoints[0].parent.localRotation = Quaternion.identity;
		this.animatedLastLegJoints[0].parent.localRotation = Quaternion.identity;
		this._partsToRemove.Clear();
		this.animator.Play("Idle");
		this.SetNumberOfLegs(4);
		this.StartLegParentRotation(Vector3.back, 1f, false, -1);
	}

	/// <summary>
	/// Grows by taking legs from the end of _legsInactive, so enough inactive legs must exist;
	/// shrinks by deactivating legs from the end of _legs. Leg-count setup always runs again, even
	/// when the count is unchanged.
	/// </summary>
	public void SetNumberOfLegs(int numberOfLegs)
	{
		if (numberOfLegs > this._legs.Count)
		{
			for (int i = this._legs.Count + 1; i <= numberOfLegs; i++)
			{
				BulletBossLeg addedLeg = this._legsInactive[this._legsInactive.Count - 1];
				this._legs.Add(addedLeg);
				this._legsInactive.Remove(addedLeg);
				addedLeg.gameObject.SetActive(true);
			}
		}
		while (this._legs.Count > numberOfLegs)
		{
			BulletBossLeg removedLeg = this._legs[this._legs.Count - 1];
			removedLeg.gameObject.SetActive(false);
			removedLeg.SetState(BulletBossLeg.State.INACTIVE);
			this._legsInactive.Add(removedLeg);
			this._legs.RemoveAt(this._legs.Count - 1);
		}
		this.InitializeNewLegCount();
	}

	/// <summary>
	/// Freezes the animated chain at the body's current pose under the dummy, then moves the leg
	/// from _legs to _legsInactive. Leg-count setup runs only when legs remain, since its
	/// single-leg branch reads _legs[0].
	/// </summary>
	private void LoseLeg(int index)
	{
		// With two legs the last-leg chain is frozen; otherwise the general leg chain is.
		this._lastDetachTransform = ((this._legs.Count == 2) ? this.animatedLastLegJoints[0] : this.animatedLegJoints[0]);
		this._preDetachPos = this._lastDetachTransform.parent.transform.localPosition;
		this._preDetachRot = this._lastDetachTransform.parent.transform.localRotation;
		this._detachedBodyParentDummy.parent = base.transform.parent;
		this._detachedBodyParentDummy.transform.position = this._bodyParent.position;
		this._detachedBodyParentDummy.transform.rotation = this._bodyParent.rotation;
		this._lastDetachTransform.parent.parent = this._detachedBodyParentDummy;
		this._latestLostLeg = this._legs[index];
		this._legsInactive.Add(this._latestLostLeg);
		this._legs.RemoveAt(index);
		this._latestLostLeg.detachedFromBody = true;
		if (this._legs.Count > 0)
		{
			this.InitializeNewLegCount();
		}
	}

	/// <summary>
	/// Puts the frozen chain back under the body at its saved local pose; it does nothing before
	/// the first leg loss.
	/// </summary>
	private void ReAttachAnimatedLeg()
	{
		if (this._lastDetachTransform)
		{
			this._lastDetachTransform.parent.parent = this._bodyParent;
			this._lastDetachTransform.parent.transform.localPosition = this._preDetachPos;
			this._lastDetachTransform.parent.transform.localRotation = this._preDetachRot;
		}
	}

	/// <summary>
	/// Targets are evenly spaced and offset by half a gap: four legs get -45, -135, -225 and -315,
	/// three get -60, -180 and -300, two get -90 and -270. Legs then turn the shorter way toward
	/// their targets at up to 80 degrees per second.
	/// </summary>
	private void SetLegTopRotations(int attackIndex = -1)
	{
		if (!this._legFormationActive || attackIndex == -1)
		{
			float halfSpacing = 180f / this._legs.Count;
			for (int i = 0; i < this._legs.Count; i++)
			{
				this._legs[i].even = (i % 2 == 0);
				this._legs[i].index = i;
				this._legs[i].topTransformTargetAngle = -(halfSpacing + i * (360f / this._legs.Count));
			}
		}
		for (int j = 0; j < this._legs.Count; j++)
		{
			float angle = Mathf.MoveTowardsAngle(this._legs[j].transform.localEulerAngles.y, this._legs[j].topTransformTargetAngle, Time.deltaTime * 80f);
			this._legs[j].transform.localEulerAngles = new Vector3(0f, angle, 0f);
		}
	}

	/// <summary>
	/// Applies a new active leg count. With several legs it resets them to walking with no attack
	/// leg; a single leg becomes the animated one. It then writes LegCount to the Animator and
	/// restores every drill armor when the count has risen, as when Reset returns to four legs.
	/// </summary>
	private void InitializeNewLegCount()
	{
		if (this._legs.Count > 1)
		{
			this.isLegAttacking = false;
			this.SetFollowAnimLegIndex(-1);
			for (int i = 0; i < this._legs.Count; i++)
			{
				this._legs[i].Reset();
			}
			this.SetLegTopRotations(-1);
		}
		else
		{
			this.SetFollowAnimLegIndex(0);
			this._legs[this._followAnimLegIndex].SetState(BulletBossLeg.State.FOLLOWING_ANIMATED_LEG);
		}
		int previousLegCount = this.animator.GetInteger("LegCount");
		this.animator.SetInteger("LegCount", this._legs.Count);
		this._dynAnimLowerBody.TailAnimatorAmount = this.GetCurrentBodySetup().dynWeightLowerBody * this.lerpWeight_dynLowerBody.value;
		this._dynAnimDrillBody.TailAnimatorAmount = this.GetCurrentBodySetup().dynWeightDrillBody * this.lerpWeight_dynDrillBody.value;
		// Both tail weights drop almost at once, then later events bring them back to 1 over one
		// second.
		this._stateEvents.Add(new AnimUtils.StateEventLerpWeight(0, 0f, 0.01f, this.lerpWeight_dynLowerBody, -1));
		this._stateEvents.Add(new AnimUtils.StateEventLerpWeight(0, 0f, 0.01f, this.lerpWeight_dynDrillBody, -1));
		this._stateEvents.Add(new AnimUtils.StateEventLerpWeight(10, 1f, 1f, this.lerpWeight_dynLowerBody, -1));
		this._stateEvents.Add(new AnimUtils.StateEventLerpWeight(10, 1f, 1f, this.lerpWeight_dynDrillBody, -1));
		if (this._legs.Count > previousLegCount)
		{
			foreach (BulletBossAnim.DrillArmor drillArmor in this.drillArmors)
			{
				drillArmor.collider.enabled = false;
				drillArmor.rigidBody.isKinematic = true;
				drillArmor.midJoint.gameObject.SetActive(true);
				drillArmor.midJoint.parent = drillArmor.startParent;
				drillArmor.midJoint.localPosition = drillArmor.startPosition;
				drillArmor.midJoint.localRotation = drillArmor.startRotation;
				drillArmor.mesh.enabled = true;
				drillArmor.armorAudio.ResetAudio();
				drillArmor.state = BulletBossAnim.DrillArmor.State.Attached;
			}
		}
	}

	/// <summary>
	/// Throws off the armors listed for the current leg count: each is unparented and given
	/// physics, then pushed away from the body's forward by 1000 to 3000 plus 250 to 1000 upward.
	/// It is spun mostly around Z, and its flaps are fixed at random 25 to 75 degree angles.
	/// </summary>
	private void LoseArmors()
	{
		int[] drillArmorsToLose = this.GetCurrentBodySetup().drillArmorsToLose;
		for (int i = 0; i < drillArmorsToLose.Length; i++)
		{
			BulletBossAnim.DrillArmor drillArmor = this.drillArmors[drillArmorsToLose[i]];
			drillArmor.midJoint.SetParent(null);
			drillArmor.rigidBody.isKinematic = false;
			drillArmor.rigidBody.AddForce(-this._bodyParent.forward * UnityEngine.Random.Range(1000f, 3000f) + Vector3.up * UnityEngine.Random.Range(250f, 1000f));
			drillArmor.rigidBody.AddTorque(new Vector3(UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-0.1f, 0.1f), UnityEngine.Random.Range(-2f, 2f)) * 500f);
			drillArmor.leftEuler = new Vector3(0f, UnityEngine.Random.Range(-25f, -75f), 0f);
			drillArmor.rightEuler = new Vector3(180f, UnityEngine.Random.Range(25f, 75f), 0f);
			drillArmor.collider.enabled = true;
			drillArmor.armorAudio.SetAudioArmorActive();
			drillArmor.detachedTimer = 0f;
			drillArmor.state = BulletBossAnim.DrillArmor.State.Detached;
		}
	}

	/// <summary>
	/// Zero legs reuse the first entry; three legs, for example, read bodySetups[2].
	/// </summary>
	public BulletBossAnim.BodySetup GetCurrentBodySetup()
	{
		if (this._legs.Count == 0)
		{
			return this.bodySetups[0];
		}
		return this.bodySetups[this._legs.Count - 1];
	}

	public int GetActiveLegCount()
	{
		return this._legs.Count;
	}

	/// <summary>
	/// Picks the leg whose forward best matches dir by dot product; ties keep the lower index, and
	/// at least one leg must exist.
	/// </summary>
	public int GetIndexOfClosestLegToDirection(Vector3 dir)
	{
		int result = 0;
		float bestDot = Vector3.Dot(this._legs[0].transform.forward, dir);
		for (int i = 1; i < this._legs.Count; i++)
		{
			float dot = Vector3.Dot(this._legs[i].transform.forward, dir);
			if (dot > bestDot)
			{
				bestDot = dot;
				result = i;
			}
		}
		return result;
	}

	public void SetFollowAnimLegIndex(int i)
	{
		this._followAnimLegIndex = i;
	}

	/// <summary>
	/// Starts lerping the legs parent yaw so the chosen leg points along targetDir. The result is
	/// shifted by 360 toward the current value to take the short way, so a current 350 and target
	/// 10 becomes 370. Without leadWithLeg it moves half a leg gap further, to whichever side is
	/// nearer the current value, so the gap between legs faces the direction instead.
	/// </summary>
	public void StartLegParentRotation(Vector3 targetDir, float duration, bool leadWithLeg = true, int legIndexOverride = -1)
	{
		// Starting a rotation clears the leg attack flag.
		this.isLegAttacking = false;
		targetDir = targetDir.normalized;
		int legIndex = legIndexOverride;
		if (legIndexOverride == -1)
		{
			legIndex = this.GetIndexOfClosestLegToDirection(targetDir);
		}
		float targetAngle = Vector3.SignedAngle(Vector3.forward, targetDir, Vector3.up);
		float rotation = -this._legs[legIndex].transform.localEulerAngles.y + targetAngle + base.transform.localEulerAngles.y;
		float current = this.lerpWeight_legParentRotation.value;
		if (Mathf.Abs(current - (rotation + 360f)) < Mathf.Abs(current - rotation))
		{
			rotation += 360f;
		}
		else if (Mathf.Abs(current - (rotation - 360f)) < Mathf.Abs(current - rotation))
		{
			rotation -= 360f;
		}
		if (!leadWithLeg)
		{
			float halfSpacing = 180f / this._legs.Count;
			float side = (Mathf.Abs(current - (rotation + halfSpacing)) < Mathf.Abs(current - (rotation - halfSpacing))) ? 1f : -1f;
			rotation += halfSpacing * side;
		}
		this.lerpWeight_legParentRotation.Start(rotation, duration);
	}

	/// <summary>
	/// True once the body is within 2 degrees of the last move direction.
	/// </summary>
	public bool IsBodyRotationDone()
	{
		return Mathf.Abs(Quaternion.Angle(this._bodyParent.rotation, this._lookRotation)) < 2f;
	}

	public bool IsAttackLeg(BulletBossLeg leg)
	{
		return this._followAnimLegIndex == leg.index;
	}

	/// <summary>
	/// Flat direction from the body to the stored sticky field, or identity when no field is
	/// stored.
	/// </summary>
	public Quaternion GetRotationFromStickyField()
	{
		if (!this._lastStickyField)
		{
			return Quaternion.identity;
		}
		Vector3 dirToField = (this._lastStickyField.transform.position - this._bodyParent.position).Flattened().normalized;
		return Quaternion.LookRotation(dirToField, Vector3.up);
	}

	/// <summary>
	/// True only when the first hit on the obscuring layer along the camera ray toward the field is
	/// the obscuring collider itself; no hit, or a different collider on that layer, gives false.
	/// </summary>
	public bool IsFieldObscured(Vector3 fieldPosition)
	{
		RaycastHit raycastHit;
		return Physics.Raycast(Globals.cameraScript.transform.position, fieldPosition - Globals.cameraScript.transform.position, out raycastHit, float.MaxValue, this._obscureColliderLayerMask) && raycastHit.collider == this.obscureCollider;
	}

	/// <summary>
	/// Freezes the boss in its dormant pose: body offset and leg IK weights are queued to drop to
	/// 0, the legs parent follows the animation, and leg updates stop.
	/// </summary>
	public void PlayDormant()
	{
		this.PlayAnimation("Dormant", 0f);
		this.isDormant = true;
		this._stateEvents.Add(new AnimUtils.StateEventLerpWeight(0, 0f, 0f, this.lerpWeight_bodyPosMultiplier, -1));
		this._stateEvents.Add(new AnimUtils.StateEventLerpWeight(0, 0f, 1f, this.lerpWeight_legParentFollowAnim, -1));
		for (int i = 0; i < this._legs.Count; i++)
		{
			this._stateEvents.Add(new AnimUtils.StateEventLerpWeight(0, 0f, 0f, this._legs[i].lerpWeight_IK, -1));
		}
		this._updateLegs = false;
		this.lerpWeight_layerAdditive.SetCurrentValue(0f);
	}

	/// <summary>
	/// Wakes the boss: it shakes, clears dormancy later and ramps up the additive layer and drill
	/// spin. Leg IK drops to 0, then returns to full over 0.2 seconds as the legs parent goes back
	/// under procedural control.
	/// </summary>
	public void PlayAwaken()
	{
		this.PlayAnimation("Awaken", 0f);
		this._stateEvents.Add(new AnimUtils.StateEventShake(0, this.loseLegShake, -1));
		this._stateEvents.Add(new AnimUtils.StateEventCallFunction(20, new Action(this.SetNotDormant), -1));
		this._stateEvents.Add(new AnimUtils.StateEventLerpWeight(100, 2f, 1f, this.lerpWeight_layerAdditive, -1));
		this._stateEvents.Add(new AnimUtils.StateEventLerpWeight(0, 6f, 1f, this.lerpWeight_drillSpinScalar, -1));
		this._stateEvents.Add(new AnimUtils.StateEventCallFunction(0, new Action(this.ActivateLegUpdate), -1));
		this._stateEvents.Add(new AnimUtils.StateEventLerpWeight(340, 0.2f, 0f, this.lerpWeight_legParentFollowAnim, -1));
		for (int i = 0; i < this._legs.Count; i++)
		{
			this._stateEvents.Add(new AnimUtils.StateEventLerpWeight(0, 0f, 0f, this._legs[i].lerpWeight_IK, -1));
			this._stateEvents.Add(new AnimUtils.StateEventLerpWeight(340, 0.2f, 1f, this._legs[i].lerpWeight_IK, -1));
		}
		this._updateLegs = true;
	}

	/// <summary>
	/// Brings the body offset, additive layer and drill spin to full and returns the legs parent to
	/// procedural rotation; a later event allows throwing again.
	/// </summary>
	public void PlayTaunt()
	{
		this.PlayAnimation("Taunt", 0.2f);
		this.SetNotDormant();
		this._stateEvents.Add(new AnimUtils.StateEventLerpWeight(0, 0.5f, 1f, this.lerpWeight_bodyPosMultiplier, -1));
		this._stateEvents.Add(new AnimUtils.StateEventCallFunction(70, new Action(this.CanThrowPlayerEnable), -1));
		this._stateEvents.Add(new AnimUtils.StateEventLerpWeight(0, 2f, 1f, this.lerpWeight_layerAdditive, -1));
		this._stateEvents.Add(new AnimUtils.StateEventLerpWeight(0, 2f, 1f, this.lerpWeight_drillSpinScalar, -1));
		this._stateEvents.Add(new AnimUtils.StateEventLerpWeight(0, 0.5f, 0f, this.lerpWeight_legParentFollowAnim, -1));
	}

	private void SetNotDormant()
	{
		this.isDormant = false;
	}

	/// <summary>
	/// Several legs blend into Idle only when not already there, so repeat calls do not restart it,
	/// and their IK returns to full. One leg plays OneLegIdle with IK off, so animation drives it.
	/// </summary>
	public void PlayIdle(float crossFadeTime = 0.25f)
	{
		this.SetNotDormant();
		if (this._legs.Count > 1)
		{
			if (!this.IsPlayingOrTransitioningToState(Animator.StringToHash("Idle")))
			{
				this.PlayAnimation("Idle", crossFadeTime);
			}
			for (int i = 0; i < this._legs.Count; i++)
			{
				this._legs[i].lerpWeight_IK.Start(1f, 0.5f);
				this._legs[i].awakenFullyDone = true;
			}
		}
		else
		{
			this.PlayAnimation("OneLegIdle", crossFadeTime);
			this._legs[0].lerpWeight_IK.Start(0f, 0f);
			this._legs[0].SetState(BulletBossLeg.State.FOLLOWING_ANIMATED_LEG);
		}
		this._stateEvents.Add(new AnimUtils.StateEventLerpWeight(0, 0.5f, 1f, this.lerpWeight_bodyPosMultiplier, -1));
		this._stateEvents.Add(new AnimUtils.StateEventCallFunction(0, new Action(this.ActivateLegUpdate), -1));
		this._stateEvents.Add(new AnimUtils.StateEventCallFunction(20, new Action(this.CanThrowPlayerEnable), -1));
		this._stateEvents.Add(new AnimUtils.StateEventLerpWeight(0, 0.5f, 0f, this.lerpWeight_legParentFollowAnim, -1));
	}

	/// <summary>
	/// Requires _followAnimLegIndex to point at an active leg. That leg follows the animation and
	/// cannot grab; later events stick it to the field and make it vulnerable, while body motion
	/// and tail weights drop and leg checks reach twice as far.
	/// </summary>
	public void PlayLegAttackSticky(Gameplay.Bosses.Bullet.BossBulletDashOrbField field)
	{
		this._lastStickyField = field;
		this.isLegAttacking = true;
		this.PlayAnimation("LegAttackSticky", 0.25f);
		this._legs[this._followAnimLegIndex].SetState(BulletBossLeg.State.FOLLOWING_ANIMATED_LEG);
		this._legs[this._followAnimLegIndex].SetCanGrabPlayer(false);
		this._stateEvents.Add(new AnimUtils.StateEventCallFunction(50, new Action(this.LegAttachToField), -1));
		this._stateEvents.Add(new AnimUtils.StateEventCallFunction(75, delegate()
		{
			this._legs[this._followAnimLegIndex].isVulnerable = true;
		}, -1));
		this.lerpWeight_dynLowerBody.Start(0.01f, 0.2f);
		this.lerpWeight_dynDrillBody.Start(0.01f, 0.2f);
		this.lerpWeight_bodyPosMultiplier.Start(0f, 0.2f);
		this.lerpWeight_legCheckDistScalar.Start(2f, 0.2f);
	}

	/// <summary>
	/// Runs from a queued event: grows the amber, hands the leg to IK on the field and switches to
	/// the attack formation.
	/// </summary>
	private void LegAttachToField()
	{
		this.LegAttackAmberEffect();
		this._legs[this._followAnimLegIndex].SetState(BulletBossLeg.State.IK_ATTACHED);
		this._legs[this._followAnimLegIndex].lerpWeight_IK2Override.Start(1f, 0.2f);
		this._legFormationActive = true;
		for (int i = 0; i < this._legs.Count; i++)
		{
			this._legs[i].lerpWeight_stepDistFromBodyScalar.Start(this._legs[i].pivotDefaultOffsetLength);
		}
	}

	/// <summary>
	/// Requires a valid _followAnimLegIndex. The attack leg follows the animation while body motion
	/// dips; later events restore the weights, allow throwing, clear the attack flag, end the
	/// attack on the leg and return it to the ground.
	/// </summary>
	public void PlayLegAttack()
	{
		this.isLegAttacking = true;
		this.PlayAnimation("LegAttack", 0.25f);
		BulletBossLeg attackLeg = this._legs[this._followAnimLegIndex];
		attackLeg.SetState(BulletBossLeg.State.FOLLOWING_ANIMATED_LEG);
		attackLeg.SetAttackStart();
		this.lerpWeight_dynLowerBody.Start(0.2f, 0.2f);
		this.lerpWeight_dynDrillBody.Start(0.2f, 0.2f);
		this.lerpWeight_bodyPosMultiplier.Start(0f, 0.5f);
		this._stateEvents.Add(new AnimUtils.StateEventLerpWeight(80, 1f, 1f, this.lerpWeight_dynLowerBody, -1));
		this._stateEvents.Add(new AnimUtils.StateEventLerpWeight(80, 1f, 1f, this.lerpWeight_dynDrillBody, -1));
		this._stateEvents.Add(new AnimUtils.StateEventLerpWeight(80, 0.8f, 1f, this.lerpWeight_bodyPosMultiplier, -1));
		this._stateEvents.Add(new AnimUtils.StateEventCallFunction(80, new Action(this.CanThrowPlayerEnable), -1));
		this._stateEvents.Add(new AnimUtils.StateEventCallFunction(80, delegate()
		{
			this.isLegAttacking = false;
		}, -1));
		this._stateEvents.Add(new AnimUtils.StateEventCallFunction(70, new Action(this.StopFollowingAnimatedLeg), -1));
		// This delegate is bound to the leg at the current index now, not when the event fires.
		this._stateEvents.Add(new AnimUtils.StateEventCallFunction(70, new Action(this._legs[this._followAnimLegIndex].SetAttackEnd), -1));
	}

	private void ActivateLegUpdate()
	{
		this._updateLegs = true;
	}

	/// <summary>
	/// Places the sticky target on the ground under the field and grows the amber there. With one
	/// leg the amber is attached to the boss and aligned with the body; with several it rides on
	/// the sticky target, faces from the body to the field and keeps turning each late update.
	/// </summary>
	private void LegAttackAmberEffect()
	{
		this._stickyIKTargets[0].position = new Vector3(this._lastStickyField.transform.position.x, this._groundPlaneY, this._lastStickyField.transform.position.z);
		if (this._legs.Count == 1)
		{
			this._amberEffectParent.parent = base.transform;
			this._amberEffectParent.localPosition = Vector3.zero;
			this._amberEffectParent.rotation = this._bodyParent.rotation;
			this._amberSolidAnimator.transform.localEulerAngles = new Vector3(9.836f, 0f, 0f);
			this._amberSolidAnimator.transform.localScale = new Vector3(1.16f, 1.02f, 1.1f);
		}
		else
		{
			this._amberEffectParent.parent = this._stickyIKTargets[0];
			this._amberEffectParent.localPosition = Vector3.zero;
			this._amberEffectParent.localRotation = Quaternion.identity;
			this._stickyIKTargets[0].rotation = this.GetRotationFromStickyField();
			this._amberSolidAnimator.transform.localEulerAngles = new Vector3(-33.33235f, 0f, 0f);
			this._amberSolidAnimator.transform.localScale = new Vector3(1f, 1f, 1.1f);
			this._rotateAmber = true;
		}
		this._amberSolidAnimator.gameObject.SetActive(true);
		this._amberSolidAnimator.Play("Grow", 0, 0f);
		// Updating with zero time applies the first frame of Grow at once.
		this._amberSolidAnimator.Update(0f);
		this.isLegAttacking = false;
	}

	/// <summary>
	/// Hands the animated leg back to the ground and clears the follow index.
	/// </summary>
	private void StopFollowingAnimatedLeg()
	{
		this._legs[this._followAnimLegIndex].SetState(BulletBossLeg.State.ON_GROUND);
		this.SetFollowAnimLegIndex(-1);
	}

	/// <summary>
	/// Ends a sticky attack: the amber shatters, any worm shield is destroyed, and the stuck leg
	/// drops its IK override to follow the exit animation. ReleaseLegDone later returns it to the
	/// ground.
	/// </summary>
	public void PlayReleaseLeg()
	{
		this.PlayAnimation("LegAttackSticky_Exit", 0.1f);
		this._stateEvents.Add(new AnimUtils.StateEventCallFunction(100, new Action(this.ReleaseLegDone), -1));
		this._stateEvents.Add(new AnimUtils.StateEventLerpWeight(0, 0.6f, 1f, this.lerpWeight_dynLowerBody, -1));
		this._stateEvents.Add(new AnimUtils.StateEventLerpWeight(0, 0.6f, 1f, this.lerpWeight_dynDrillBody, -1));
		this._stateEvents.Add(new AnimUtils.StateEventLerpWeight(0, 1.5f, 1f, this.lerpWeight_bodyPosMultiplier, -1));
		this.DestroyAmber();
		if (this._wormShieldTransform)
		{
			UnityEngine.Object.Destroy(this._wormShieldTransform.gameObject);
		}
		this._legs[this._followAnimLegIndex].SetState(BulletBossLeg.State.FOLLOWING_ANIMATED_LEG);
		this._legs[this._followAnimLegIndex].SetCanGrabPlayer(true);
		this._legs[this._followAnimLegIndex].lerpWeight_IK2Override.Start(0f, 0f);
		this._legFormationActive = false;
		for (int i = 0; i < this._legs.Count; i++)
		{
			this._legs[i].lerpWeight_stepDistFromBodyScalar.Start(this._legs[i].pivotDefaultOffsetLength, 1f);
			this._legs[i].SetVulnerable(false);
		}
		this.lerpWeight_legCheckDistScalar.Start(1f, 0.2f);
	}

	/// <summary>
	/// Runs from a queued event once the exit animation reaches its trigger; the leg may grab again
	/// and every leg's step distance eases back to its default.
	/// </summary>
	private void ReleaseLegDone()
	{
		this.isLegAttacking = false;
		BulletBossLeg releasedLeg = this._legs[this._followAnimLegIndex];
		releasedLeg.SetState(BulletBossLeg.State.ON_GROUND);
		releasedLeg.SetCanGrabPlayer(true);
		for (int i = 0; i < this._legs.Count; i++)
		{
			this._legs[i].lerpWeight_stepDistFromBodyScalar.Start(this._legs[i].pivotDefaultOffsetLength, 1f);
		}
	}

	/// <summary>
	/// Removes the animation-driven leg, or the last leg if the follow index is invalid. Afterwards
	/// several remaining legs play LoseLeg, while one remaining leg plays TwoLegLoseLeg with both
	/// the lost and the remaining leg driven by animation. Armor loss runs from an event, so it
	/// reads the setup for the new count: going from four legs to three uses bodySetups[2].
	/// </summary>
	public void PlayLoseLeg()
	{
		this.isLegAttacking = false;
		// An earlier frozen chain is restored before LoseLeg freezes a new one.
		this.ReAttachAnimatedLeg();
		if (this._followAnimLegIndex == -1 || this._followAnimLegIndex >= this._legs.Count)
		{
			this.SetFollowAnimLegIndex(this._legs.Count - 1);
		}
		BulletBossLeg lostLeg = this._legs[this._followAnimLegIndex];
		lostLeg.lerpWeight_IK2Override.Start(0f, 0f);
		this.LoseLeg(this._followAnimLegIndex);
		this._stateEvents.Add(new AnimUtils.StateEventCallFunction(5, new Action(this.LoseArmors), -1));
		if (this._legs.Count > 1)
		{
			this.PlayAnimation("LoseLeg", 0.1f);
			lostLeg.SetState(BulletBossLeg.State.FOLLOWING_ANIMATED_LEG);
		}
		else if (this._legs.Count == 1)
		{
			this.PlayAnimation("TwoLegLoseLeg", 0f);
			lostLeg.followLastLeg = true;
			lostLeg.SetState(BulletBossLeg.State.FOLLOWING_ANIMATED_LEG);
			this._legs[0].SetState(BulletBossLeg.State.FOLLOWING_ANIMATED_LEG);
		}
		this._stateEvents.Add(new AnimUtils.StateEventCallFunction(100, new Action(this.LoseLegDone), -1));
		this._stateEvents.Add(new AnimUtils.StateEventCallFunction(90, new Action(this.CanThrowPlayerEnable), -1));
		this._stateEvents.Add(new AnimUtils.StateEventLerpWeight(0, 1.5f, 1f, this.lerpWeight_bodyPosMultiplier, -1));
		// DestroyAmber picks its shatter animation from the count after the loss.
		this.DestroyAmber();
		if (this._wormShieldTransform)
		{
			UnityEngine.Object.Destroy(this._wormShieldTransform.gameObject);
		}
		for (int i = 0; i < this._legs.Count; i++)
		{
			// Remaining legs step closer, to 0.8 of their default distance, then a later event
			// eases them back to the default.
			this._legs[i].lerpWeight_stepDistFromBodyScalar.Start(this._legs[i].pivotDefaultOffsetLength * 0.8f, 1f);
			this._stateEvents.Add(new AnimUtils.StateEventLerpWeight(90, 1.5f, this._legs[i].pivotDefaultOffsetLength, this._legs[i].lerpWeight_stepDistFromBodyScalar, -1));
		}
		this._legFormationActive = false;
		this.lerpWeight_legCheckDistScalar.Start(1f, 0.2f);
	}

	/// <summary>
	/// Starts the death sequence: records the start point for the slide, queues shakes and orb
	/// bursts, and fades out the additive layer and drill spin. It then loses armor and the current
	/// animated leg and calls bossCompletelyGone from a late event.
	/// </summary>
	public void PlayDeath(Action bossCompletelyGone)
	{
		this.isLegAttacking = false;
		this._deathStarted = true;
		this._deathPosition = base.transform.position;
		this.PlayAnimation("Death", 0.1f);
		this._stateEvents.Add(new AnimUtils.StateEventShake(0, this.loseLegShake, -1));
		this._stateEvents.Add(new AnimUtils.StateEventShake(85, this.loseLegShake, -1));
		this._stateEvents.Add(new AnimUtils.StateEventShake(170, this.loseLegShake, -1));
		this._stateEvents.Add(new AnimUtils.StateEventShake(320, this.loseLegShake, -1));
		this._stateEvents.Add(new AnimUtils.StateEventCallFunction(85, delegate()
		{
			this.bossOrb.transform.parent = this._coreMeshAnimTransform;
			this.bossOrb.transform.localPosition = Vector3.zero;
			this.bossOrb.transform.localRotation = Quaternion.identity;
			this.bossOrb.burstParticleSystem.Play(true);
		}, -1));
		this._stateEvents.Add(new AnimUtils.StateEventCallFunction(320, delegate()
		{
			this.bossOrb.burstParticleSystem.Play();
		}, -1));
		this._stateEvents.Add(new AnimUtils.StateEventCallFunction(540, delegate()
		{
			Audio.Play(this.BossAI.audBossOrbImpact, this);
		}, -1));
		this.lerpWeight_layerAdditive.Start(0f, 3f);
		this.lerpWeight_drillSpinScalar.Start(0f, 4f);
		this.DestroyAmber();
		if (this._wormShieldTransform)
		{
			UnityEngine.Object.Destroy(this._wormShieldTransform.gameObject);
		}
		this._stateEvents.Add(new AnimUtils.StateEventCallFunction(5, new Action(this.LoseArmors), -1));
		// Uses _followAnimLegIndex as it stands, so it must index an active leg.
		this.LoseLeg(this._followAnimLegIndex);
		this._stateEvents.Add(new AnimUtils.StateEventCallFunction(140, new Action(this.LoseLegDone), -1));
		this._stateEvents.Add(new AnimUtils.StateEventCallFunction(360, bossCompletelyGone, -1));
	}

	/// <summary>
	/// Once this runs, OnLateUpdate disables the boss after the ground explosion particles finish.
	/// </summary>
	public void DeathOrbSlamImpact()
	{
		this.bossOrb.loopParticleSystem.Stop(true);
		this.bossOrb.groundExplodeParticleSystem.Play(true);
		this.bossOrb.HideOrb(false);
		this._bossIsDeadAndOrbHasSlammed = true;
	}

	/// <summary>
	/// Swaps the solid amber for its shatter animation and plays the explosion with a shake; it
	/// runs whether or not amber was shown.
	/// </summary>
	private void DestroyAmber()
	{
		this._rotateAmber = false;
		this._amberSolidAnimator.gameObject.SetActive(false);
		this._amberShatterAnimator.gameObject.SetActive(true);
		this._amberShatterAnimator.Play((this._legs.Count > 1) ? "Shatter" : "Shatter02", 0, 0f);
		this._amberShatterAnimator.Update(0f);
		this._amberExplosion.Play();
		this._stateEvents.Add(new AnimUtils.StateEventShake(0, this.loseLegShake, -1));
	}

	/// <summary>
	/// Leaves a copy of the lost leg at its current pose with its leg component removed, queued to
	/// sink and be hidden. The original leg is hidden, and its chain is reattached if legs remain.
	/// </summary>
	private void LoseLegDone()
	{
		this.isLegAttacking = false;
		GameObject legCopy = UnityEngine.Object.Instantiate<GameObject>(this._latestLostLeg.gameObject, this._latestLostLeg.transform.position, this._latestLostLeg.transform.rotation, base.transform.parent);
		UnityEngine.Object.Destroy(legCopy.GetComponent<BulletBossLeg>());
		BulletBossAnim.PartToRemove part = new BulletBossAnim.PartToRemove(legCopy.transform, 5f);
		this._partsToRemove.Add(part);
		if (this._latestLostLeg)
		{
			this._latestLostLeg.followLastLeg = false;
			this._latestLostLeg.gameObject.SetActive(false);
		}
		if (this._legs.Count > 0)
		{
			this.ReAttachAnimatedLeg();
		}
	}

	/// <summary>
	/// Shake and throw enable are timed against OneLegJump.
	/// </summary>
	public void StartJump()
	{
		this._stateEvents.Add(new AnimUtils.StateEventShake(70, this.jumpLandShake, -1));
		this._stateEvents.Add(new AnimUtils.StateEventCallFunction(90, new Action(this.CanThrowPlayerEnable), -1));
		this.PlayAnimation("OneLegJump", 0.1f);
	}

	/// <summary>
	/// A sticky field gives the sticky single-leg attack with amber and vulnerability; any other or
	/// missing field plays the plain attack, which turns throwing on, off and on again.
	/// </summary>
	public void StartJumpAttack(Gameplay.Bosses.Bullet.BossBulletDashOrbField field)
	{
		this._lastStickyField = field;
		if (field && field.isSticky)
		{
			this._legs[0].SetCanGrabPlayer(false);
			this.PlayAnimation("OneLegAttackSticky", 0.2f);
			this._stateEvents.Add(new AnimUtils.StateEventCallFunction(60, new Action(this.BossAI.AudioPlayStiltJump), -1));
			this._stateEvents.Add(new AnimUtils.StateEventCallFunction(110, new Action(this.LegAttackAmberEffect), -1));
			this._stateEvents.Add(new AnimUtils.StateEventCallFunction(0, new Action(this.CanThrowPlayerDisable), -1));
			this._stateEvents.Add(new AnimUtils.StateEventCallFunction(90, delegate()
			{
				this._legs[0].SetVulnerable(true);
			}, -1));
			return;
		}
		this.PlayAnimation("OneLegAttack", 0.2f);
		this._stateEvents.Add(new AnimUtils.StateEventCallFunction(60, new Action(this.BossAI.AudioPlayStiltJump), -1));
		this._stateEvents.Add(new AnimUtils.StateEventCallFunction(20, new Action(this.CanThrowPlayerEnable), -1));
		this._stateEvents.Add(new AnimUtils.StateEventCallFunction(50, new Action(this.CanThrowPlayerDisable), -1));
		this._stateEvents.Add(new AnimUtils.StateEventCallFunction(90, new Action(this.CanThrowPlayerEnable), -1));
	}

	public void PlayLegAttackAnticipation()
	{
		this.PlayAnimation("LegAttackAnticipation", 0.2f);
	}

	public void PlayBodySlam()
	{
		this.PlayAnimation("BodySlam", 0.2f);
		this._stateEvents.Add(new AnimUtils.StateEventLerpWeight(0, 0.5f, 0f, this.lerpWeight_bodyPosMultiplier, -1));
		this._stateEvents.Add(new AnimUtils.StateEventLerpWeight(80, 0.67f, 1f, this.lerpWeight_bodyPosMultiplier, -1));
		this._stateEvents.Add(new AnimUtils.StateEventCallFunction(80, new Action(this.CanThrowPlayerEnable), -1));
	}

	public void PlayHuntDown()
	{
		this.PlayAnimation("HuntDown", 0.2f);
		this._stateEvents.Add(new AnimUtils.StateEventCallFunction(20, new Action(this.CanThrowPlayerEnable), -1));
	}

	/// <summary>
	/// Picks the sticky variant when the sticky attack or its idle is current or next.
	/// </summary>
	public void PlayPlayerCaughtInLeg()
	{
		if (this.IsPlayingOrTransitioningToState("LegAttackSticky") || this.IsPlayingOrTransitioningToState("LegAttackSticky_Idle"))
		{
			this.PlayAnimation("PlayerCaughtInLegWhileSticky", 0.1f);
		}
		else
		{
			this.PlayAnimation("PlayerCaughtInLeg", 0.1f);
		}
		this._stateEvents.Add(new AnimUtils.StateEventCallFunction(120, new Action(this.BossAI.LegCaughtPlayer.ResetAfterThrowAnimation), -1));
	}

	public void PlayGrabPlayer()
	{
		this.PlayAnimation("GrabPlayer", 0.1f);
	}

	public void PlayOneLegGrabPlayer()
	{
		this.PlayAnimation("OneLegGrabPlayer", 0.125f);
	}

	private void CanThrowPlayerEnable()
	{
		this.BossAI.canThrowPlayer = true;
	}

	private void CanThrowPlayerDisable()
	{
		this.BossAI.canThrowPlayer = false;
	}

	/// <summary>
	/// Position of the amber solid, which sits on the stuck leg's target.
	/// </summary>
	public Vector3 GetPosOfStuckLeg()
	{
		return this._amberSolidAnimator.gameObject.transform.position;
	}

	/// <summary>
	/// True while the amber solid is shown.
	/// </summary>
	public bool ObvalorIsLegStuck()
	{
		return this._amberSolidAnimator.gameObject.activeSelf;
	}

	public bool IsDead()
	{
		return this._deathStarted;
	}

	public bool IsDeadAndOrbHasSlammed()
	{
		return this._bossIsDeadAndOrbHasSlammed;
	}

	/// <summary>
	/// True when any active leg has a nonzero IK override weight.
	/// </summary>
	public bool IsLegStuck()
	{
		foreach (BulletBossLeg leg in this._legs)
		{
			if (leg.lerpWeight_IK2Override.value > 0f)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Checks layer 0: true if a transition is heading to the state; otherwise it compares the
	/// current state, which still counts while transitioning away.
	/// </summary>
	public bool IsPlayingOrTransitioningToState(int nameHash)
	{
		if (this.animator.IsInTransition(0) && this.animator.GetNextAnimatorStateInfo(0).shortNameHash == nameHash)
		{
			return true;
		}
		return this.animator.GetCurrentAnimatorStateInfo(0).shortNameHash == nameHash;
	}

	public bool IsPlayingOrTransitioningToState(string name)
	{
		return this.IsPlayingOrTransitioningToState(Animator.StringToHash(name));
	}

	/// <summary>
	/// Every animation start queues a throw disable, so throwing stays off until a later event from
	/// the caller enables it.
	/// </summary>
	private void PlayAnimation(string animationName, float transitionDuration)
	{
		this._stateEvents.Add(new AnimUtils.StateEventCallFunction(0, new Action(this.CanThrowPlayerDisable), -1));
		this.animator.CrossFadeInFixedTime(animationName, transitionDuration);
	}

	/// <summary>
	/// Tuning for one active leg count, selected by GetCurrentBodySetup.
	/// </summary>
	[Serializable]
	public class BodySetup
	{
		/// <summary>
		/// Height added to the body's idle position, scaled by the body multiplier.
		/// </summary>
		public float yPosition;

		/// <summary>
		/// Indices into drillArmors thrown off by LoseArmors.
		/// </summary>
		public int[] drillArmorsToLose;

		public AnimationCurve stepLerpCurve;

		public float legDistance = 1f;

		[FormerlySerializedAs("stepMaxDist")]
		public float stepCheckDist = 3f;

		public float stepForwardDist = 3f;

		public float stepSpeed = 5f;

		public float dynWeightLowerBody = 1f;

		public float dynWeightDrillBody = 1f;
	}

	/// <summary>
	/// One drill armor plate and its two flaps; the rest-pose fields are filled in Init.
	/// </summary>
	[Serializable]
	public class DrillArmor
	{
		public SkinnedMeshRenderer mesh;

		public Transform midJoint;

		public Transform leftJoint;

		public Transform rightJoint;

		/// <summary>
		/// Seconds since detaching; cleanup waits until this passes 1.
		/// </summary>
		public float detachedTimer;

		public BulletBossAnim.DrillArmor.State state;

		public BoxCollider collider;

		public Rigidbody rigidBody;

		public Vector3 startPosition;

		public Quaternion startRotation;

		public Transform startParent;

		public Vector3 leftEuler;

		public Vector3 rightEuler;

		public AudioBulletBossArmor armorAudio;

		public enum State
		{
			Attached,
			Detached,
			Dead
		}
	}

	/// <summary>
	/// A left-behind piece that waits, then sinks 5 units over 3 seconds and reports done; a stay
	/// time of 5 finishes about 8 seconds after creation.
	/// </summary>
	[Serializable]
	public class PartToRemove
	{
		public Transform transform { get; private set; }

		public bool isDone { get; private set; }

		public PartToRemove(Transform transform, float stayTime)
		{
			this.transform = transform;
			this.stayTime = stayTime;
			this.moveTimer = 0f;
		}

		public void Update(float deltaTime)
		{
			this.stayTime -= Time.deltaTime;
			if (this.stayTime < 0f)
			{
				// Start position is captured when sinking begins, not at creation, so any movement
				// before then is kept.
				if (!this.hasSetStartPos)
				{
					this.hasSetStartPos = true;
					this.startPos = this.transform.position;
				}
				this.moveTimer += Time.deltaTime;
				// Lerp clamps past the move duration, so the part rests 5 units below where
				// sinking began.
				this.transform.position = Vector3.Lerp(this.startPos, this.startPos - Vector3.up * 5f, this.moveTimer / moveDuration);
			}
			if (this.stayTime + moveDuration < 0f)
			{
				this.isDone = true;
			}
		}

		private float stayTime;

		private float moveTimer;

		private Vector3 startPos;

		private const float moveDuration = 3f;

		private bool hasSetStartPos;
	}
}
