/*
 * Animates a three-bodied boss by driving Unity animators, transforms, shader property blocks and
 * audio; a controller calls Init once, then OnUpdate every frame with a target position, and the
 * Play*, Saw*, Shield* and grab methods when fight events happen. Most motion runs through
 * LerpWeight values that OnUpdate advances together; they feed position follow, height, body yaw,
 * shield cutoff, armor lights and each arm's idle layer weight. Timed steps are queued on a
 * StateEventManager that OnUpdate ticks. Some queued steps carry ids (arm index +100 for weights,
 * +200 and +300 for animations) so later calls can replace or cancel them. PlayImpact advances the
 * phase counter on body-killing hits, and its last kill sets the death state that LateUpdate then
 * plays out.
 */
using System.Collections.Generic;
using AnimUtils;
using FMODUnity;
using UnityEngine;

public class TeleportBossAnim : MonoBehaviour
{
	[SerializeField]
	private Animator _mainAnimator;

	[SerializeField]
	private AnimationCurve _playerThrowRotCurve;

	[Header(" ---- Bodies ---- ")]
	[SerializeField]
	private TeleportBossThirdAnim[] _thirds;

	[SerializeField]
	private Mesh _canopyUndamagedMesh;

	[ColorUsage(true, true)]
	public Color armorLightColor;

	[ColorUsage(true, true)]
	public Color armorLightImpactColor;

	[ColorUsage(true, true)]
	public Color armorLightTeleportColor;

	public AnimationCurve armorLightImpactLerpCurve;

	public AnimationCurve armorLightTeleportLerpCurve;

	[Header(" ---- Arm Ring ---- ")]
	[SerializeField]
	private float _armRingMaxSpeed = 500f;

	[SerializeField]
	private float _armRingWindupSpeed = 300f;

	/// <summary>
	/// One ring Y angle per arm, indexed by the grabbing arm's index in OnUpdate, so up to six arm
	/// animators can grab.
	/// </summary>
	private float[] _armRingPlayerGrabRot = new float[6] { 150f, 210f, 90f, 30f, 330f, 270f };

	[Header(" ---- Eye Flares ---- ")]
	public AnimationCurve eyeFlareAwakenCurve;

	[ColorUsage(true, true)]
	public Color eyeFlareAwakenColor;

	[ColorUsage(true, true)]
	public Color eyeAwakenColor;

	[Space]
	public AnimationCurve eyeFlarePhase2IntroCurve;

	[ColorUsage(true, true)]
	public Color eyeFlarePhase2IntroColor;

	[ColorUsage(true, true)]
	public Color eyePhase2IntroColor;

	[Space]
	public AnimationCurve eyeFlarePhase3IntroCurve;

	[ColorUsage(true, true)]
	public Color eyeFlarePhase3IntroColor;

	[ColorUsage(true, true)]
	public Color eyePhase3IntroColor;

	[Space]
	public AnimationCurve eyeFlareDeathCurve;

	[ColorUsage(true, true)]
	public Color eyeFlareDeathColor;

	[SerializeField]
	private Transform _armRingYRotTransform;

	[SerializeField]
	private Transform _armRingAxisTransform;

	[SerializeField]
	private Animator[] _armRingAnimators;

	[SerializeField]
	private Transform[] _armRingForwardTransforms;

	[SerializeField]
	private Renderer[] _armRingBlurredRenderers;

	[SerializeField]
	private AnimationCurve _armRingGrabPlayerRotCurve;

	[Header(" ---- Bomb Impact ---- ")]
	[SerializeField]
	private float _impactStrength;

	[SerializeField]
	private AnimationCurve _impactRotateCurve;

	[SerializeField]
	private AnimationCurve _impactRingSpeedCurve;

	[SerializeField]
	private AnimationCurve _deathImpactRingSpeedCurve;

	[Header(" ---- Shield ---- ")]
	[SerializeField]
	private Renderer[] _shieldRenderers;

	[SerializeField]
	private AnimationCurve _shieldGrowCurve;

	[SerializeField]
	private Renderer _shieldImpactRenderer;

	[SerializeField]
	private AnimationCurve _shieldImpactCurve;

	[SerializeField]
	private AnimationCurve _shieldImpactGrowCurve;

	/// <summary>
	/// Colour read from the impact renderer's shared material in Init; OnUpdate scales it and sets
	/// its alpha through the property block instead of changing the material.
	/// </summary>
	private Color _shieldImpactColor;

	[Header(" ---- Death ---- ")]
	[SerializeField]
	private Transform[] _deathOrbTargets;

	[SerializeField]
	private Cloakify _deathCloakify;

	[SerializeField]
	private AnimationCurve _cloakifyAmountCurve;

	[SerializeField]
	private AnimationCurve _cloakifyVacuumCurve;

	[SerializeField]
	private AnimationCurve _cloakifyHardnessCurve;

	[SerializeField]
	private CameraShake.CameraShakeSettingsBase _cloakifyVortexShake;

	[Header(" ---- Scene references ---- ")]
	[SerializeField]
	private SpringPosition _springPos;

	[SerializeField]
	private SpringPosition _springRot;

	[SerializeField]
	private Transform _dynRotateTargetTransform;

	[SerializeField]
	private Transform _dynPositionTargetTransform;

	[SerializeField]
	private bool _debug_showStateEvents;

	/// <summary>
	/// Extra yaw set from outside and added to the awake spin in OnUpdate; ResetToArenaCenter puts
	/// it back to 0.
	/// </summary>
	[HideInInspector]
	public float dashYRot;

	[Space]
	[Header("Audio")]
	public AudioSourceController audioEventBossEmerge;

	public AudioSourceController audioEventPhaseOne;

	public AudioSourceController audioEventPhaseTwo;

	public AudioSourceController audioEventPhaseThree;

	public AudioSourceController audioEventArmorCharge;

	public AudioSourceController audioEventArmorHit;

	public AudioSourceController audioEventArmorBreak;

	public AudioSourceController audioEventEnergyShieldCharge;

	public AudioSourceController audioEventEnergyShieldLoop;

	public AudioSourceController audioEventSpinAttack;

	public AudioSourceController audioEventStompCharge;

	public AudioSourceController audioEventStompAttack;

	public AudioSourceController audioEventTeleportCharge;

	public AudioSourceController audioEventTeleportHit;

	public AudioSourceController audioEventBodyDeath;

	public AudioSourceController audioEventMoveLoop;

	public AudioSourceController audioEventArmMoveShort;

	public AudioSourceController audGrabAndThrowPlayer;

	public AudioSourceController audDeath;

	public AudioParameter audioParamMoveSpeed;

	public AudioParameter audioParamRotSpeed;

	public GameObject audMaterialMembrane;

	public UniverseEvent evtEmerge;

	public UniverseEvent evtPhaseTwo;

	public UniverseEvent evtPhaseThree;

	public UniverseEvent evtArmorCharge;

	public UniverseEvent evtArmorHit;

	public UniverseEvent evtArmorBreak;

	public UniverseEvent evtSpinAttack;

	public UniverseEvent evtSpinStop;

	public UniverseEvent evtStompCharge;

	public UniverseEvent evtStompAttack;

	public UniverseEvent evtTeleportCharge;

	public UniverseEvent evtTeleportHit;

	public UniverseEvent evtDeath;

	public UniverseEvent evtEject;

	/// <summary>
	/// Previous frame's world position and Euler angles, compared in OnUpdate to derive the move
	/// and rotation audio parameters.
	/// </summary>
	private Vector3 _positionLastFrame;

	private Vector3 _rotationLastFrame;

	[ParamRef]
	public string bobAttenParameterName;

	private AudioParameterGlobal paramBobAtten;

	public AudioEnv envelopeBobAtten;

	/// <summary>
	/// Number of bodies killed so far. It chooses the ring wobble strength, picks between
	/// single-body and full death in PlayImpact, and is raised after each such kill.
	/// </summary>
	private int _bossPhase;

	/// <summary>
	/// Current ring spin in degrees per second; it moves toward _ringTargetSpeed unless an impact
	/// curve is overriding it.
	/// </summary>
	private float _ringSpeed;

	private float _ringTargetSpeed;

	private Color _ringBlurredColor;

	/// <summary>
	/// Runs from 0 to _impactDuration after each PlayImpact; while it is below the duration the
	/// body tilts and the ring speed follows the impact curves.
	/// </summary>
	private float _impactTimer;

	private float _impactDuration;

	private Vector3 _impactDirection;

	private bool _isAwake;

	private float _awakeTimer;

	private bool _playerIsGrabbed;

	private int _playerGrabArmIndex;

	private float _armGrabStartYRot;

	private float _grabbedTimer;

	/// <summary>
	/// Yaw taken from the body that died last. PlayEndPhase and ResetBodyRot move it by whole turns
	/// so the blend toward it and back away from it does not snap.
	/// </summary>
	private float _bodyYRotOverride;

	private int _lastDeadBodyIndex;

	private float _bodyYRot;

	private bool _isDead;

	private float _deathTimer;

	private MaterialPropertyBlock _shieldMaterialBlock;

	private MaterialPropertyBlock _shieldImpactMaterialBlock;

	private MaterialPropertyBlock _armRingBlurredMaterialBlock;

	/// <summary>
	/// Every weight OnUpdate advances each frame; a weight that is not added here keeps its value
	/// forever.
	/// </summary>
	private List<LerpWeight> _lerpWeights;

	private List<LerpWeight> _armRingIdleWeights;

	private LerpWeight _lerpWeight_dynFollowStiffness;

	private LerpWeight _lerpWeight_yOffset;

	private LerpWeight _lerpWeight_shieldAlphaClip;

	private LerpWeight _lerpWeight_shieldImpact;

	private LerpWeight _lerpWeight_bodyYRot;

	private LerpWeight _lerpWeight_bodyYRotOverride;

	public LerpWeight lerpWeight_armorLightImpact;

	public LerpWeight lerpWeight_armorLightTeleport;

	private StateEventManager _stateEventManager;

	/// <summary>
	/// Builds all lerp weights, property blocks and audio parameters, sets the renderers to their
	/// starting state and, for startPhase above 0, jumps straight into the fight with earlier
	/// bodies already dead. It must run before OnUpdate, because OnUpdate reads every weight and
	/// block created here.
	/// </summary>
	public void Init(int startPhase)
	{
		// startPhase 0 and 1 both give phase 0, and 3 gives phase 2, so the phase counts bodies
		// already killed.
		_bossPhase = Mathf.Max(0, startPhase - 1);
		_impactDirection = Vector3.right;
		// The tilt lasts as long as the impact curve's last key. The timer starts equal to it, so
		// no tilt happens until PlayImpact resets the timer.
		_impactDuration = _impactRotateCurve.keys[_impactRotateCurve.length - 1].time;
		_impactTimer = _impactDuration;
		_lerpWeight_dynFollowStiffness = new LerpWeight(1f);
		_lerpWeight_yOffset = new LerpWeight(0f);
		_lerpWeight_shieldAlphaClip = new LerpWeight(1f);
		_lerpWeight_shieldImpact = new LerpWeight(1f);
		_lerpWeight_bodyYRot = new LerpWeight(0f);
		_lerpWeight_bodyYRotOverride = new LerpWeight(0f);
		lerpWeight_armorLightImpact = new LerpWeight(0f);
		lerpWeight_armorLightTeleport = new LerpWeight(0f);
		_lerpWeights = new List<LerpWeight>();
		// Each body gets a look-at weight starting at 0 and a tail weight starting at 1, both
		// registered so OnUpdate advances them.
		for (int i = 0; i < _thirds.Length; i++)
		{
			_thirds[i].canopyMeshFilter.mesh = _canopyUndamagedMesh;
			_thirds[i].lookAtWeight = new LerpWeight(0f);
			_thirds[i].tailWeight = new LerpWeight(1f);
			_lerpWeights.Add(_thirds[i].lookAtWeight);
			_lerpWeights.Add(_thirds[i].tailWeight);
			_thirds[i].Init(this);
		}
		_lerpWeights.Add(_lerpWeight_dynFollowStiffness);
		_lerpWeights.Add(_lerpWeight_yOffset);
		_lerpWeights.Add(_lerpWeight_shieldAlphaClip);
		_lerpWeights.Add(_lerpWeight_shieldImpact);
		_lerpWeights.Add(_lerpWeight_bodyYRot);
		_lerpWeights.Add(_lerpWeight_bodyYRotOverride);
		_lerpWeights.Add(lerpWeight_armorLightImpact);
		_lerpWeights.Add(lerpWeight_armorLightTeleport);
		_armRingIdleWeights = new List<LerpWeight>();
		// One idle weight per arm animator, kept in the same index order; OnUpdate writes it to
		// that animator's layer 1 weight.
		for (int j = 0; j < _armRingAnimators.Length; j++)
		{
			_armRingIdleWeights.Add(new LerpWeight(1f));
			_lerpWeights.Add(_armRingIdleWeights[j]);
		}
		_stateEventManager = new StateEventManager();
		_armRingBlurredMaterialBlock = new MaterialPropertyBlock();
		// Takes the base colour from the first blurred renderer, so at least one is required.
		// Alpha is forced to 1 so that the per-frame alpha in OnUpdate alone decides visibility.
		_ringBlurredColor = _armRingBlurredRenderers[0].sharedMaterial.GetColor("_BaseColor");
		_ringBlurredColor.a = 1f;
		// Both springs are stepped only from OnUpdate, between the position and rotation writes,
		// so they follow the values set that frame.
		_springPos.updateManually = true;
		_springRot.updateManually = true;
		_springPos.ManualUpdate();
		_springRot.ManualUpdate();
		base.transform.localPosition = Vector3.zero;
		_shieldMaterialBlock = new MaterialPropertyBlock();
		UpdateShieldRenderers();
		_shieldImpactMaterialBlock = new MaterialPropertyBlock();
		_shieldImpactMaterialBlock.SetVector("_MainTex_ST", new Vector4(1f, 1f, 0f, -1f));
		_shieldImpactColor = _shieldImpactRenderer.sharedMaterial.color;
		// The impact overlay starts fully transparent until ShieldDeflectBomb runs its weight.
		Color color = _shieldImpactColor;
		color.a = 0f;
		_shieldImpactMaterialBlock.SetColor("_BaseColor", color);
		_shieldImpactRenderer.SetPropertyBlock(_shieldImpactMaterialBlock);
		audioParamMoveSpeed = new AudioParameter(audioEventMoveLoop, "TeleBoss_MoveSpeed", this);
		audioParamRotSpeed = new AudioParameter(audioEventMoveLoop, "TeleBoss_RotSpeed", this);
		// The bob attenuation parameter is fetched only when the global audio object exists.
		if (AudioGlobals.instance != null)
		{
			paramBobAtten = AudioGlobals.instance.system.GetGlobalParameter(bobAttenParameterName);
		}
		Audio.Play(audioEventMoveLoop, this);
		_deathCloakify.enabled = false;
		// Starting mid-fight: the boss is awake, the yaw weights are set, and the first
		// startPhase-1 bodies are killed, so startPhase 3 kills bodies 0 and 1.
		if (startPhase > 0)
		{
			_isAwake = true;
			PlayEndPhase();
			_lerpWeight_yOffset.Start(1f, 0f);
			_lerpWeight_bodyYRot.Start(1f, 0f);
			_lerpWeight_bodyYRotOverride.Start(1f, 0f);
			for (int k = 0; k < startPhase - 1; k++)
			{
				BodyDeath(k);
			}
		}
		// Keeps each animator's current state when its object is disabled and enabled again, for
		// the main, body and arm animators alike.
		_mainAnimator.keepAnimatorStateOnDisable = true;
		for (int l = 0; l < _thirds.Length; l++)
		{
			_thirds[l].bodyAnimator.keepAnimatorStateOnDisable = true;
		}
		for (int m = 0; m < _armRingAnimators.Length; m++)
		{
			_armRingAnimators[m].keepAnimatorStateOnDisable = true;
		}
	}

	/// <summary>
	/// Per-frame driver: advances timers and weights, places and rotates the boss, spins and
	/// wobbles the arm ring, updates shield and blur shaders, and feeds the audio parameters. The
	/// steps are ordered: the springs are stepped before their transforms are read, and the weights
	/// are advanced before their values are written to the renderers.
	/// </summary>
	public void OnUpdate(Vector3 targetPos)
	{
		if (_isAwake)
		{
			_awakeTimer += Time.deltaTime;
		}
		Quaternion impactTilt = Quaternion.identity;
		// The tilt axis is perpendicular to the hit: a direction of (1,0,0) produces a pure Z roll
		// of the curve value times _impactStrength.
		if (_impactTimer < _impactDuration)
		{
			_impactTimer += Time.deltaTime;
			float impactTiltAngle = _impactRotateCurve.Evaluate(_impactTimer) * _impactStrength;
			impactTilt = Quaternion.Euler((0f - _impactDirection.z) * impactTiltAngle, 0f, _impactDirection.x * impactTiltAngle);
		}
		_springPos.ManualUpdate();
		// A stiffness of 1 puts the boss exactly on targetPos, and 0 leaves it on the
		// spring-driven transform. The height weight adds up to 5 units upward.
		base.transform.position = Vector3.Lerp(_dynPositionTargetTransform.position, targetPos, _lerpWeight_dynFollowStiffness.value) + Vector3.up * _lerpWeight_yOffset.value * 5f;
		_springRot.ManualUpdate();
		// The gap between the boss and the rotation spring target becomes a lean of 3 degrees per
		// unit; a lag of (0,0,2) gives a pitch of 6 degrees.
		Vector3 springLag = base.transform.position - _dynRotateTargetTransform.position;
		Quaternion lagTilt = Quaternion.Euler(springLag.z * 3f, 0f, (0f - springLag.x) * 3f);
		// With the yaw weight at 1 the body spins 20 degrees per awake second: after 10 s the
		// angle is 200 plus dashYRot.
		_bodyYRot = _awakeTimer * (20f * _lerpWeight_bodyYRot.value) + dashYRot;
		// The override weight blends from the free spin toward the yaw chosen at the last body
		// death.
		float blendedBodyYRot = Mathf.Lerp(_bodyYRot, _bodyYRotOverride, _lerpWeight_bodyYRotOverride.value);
		Quaternion throwPitch = Quaternion.Euler(_playerThrowRotCurve.Evaluate(_grabbedTimer), 0f, 0f);
		// The throw pitch from the curve applies only while the player is held.
		throwPitch = (_playerIsGrabbed ? throwPitch : Quaternion.identity);
		// The rightmost factor acts first, so the yaw is applied before the impact tilt, the lag
		// lean and the throw pitch.
		base.transform.localRotation = throwPitch * lagTilt * impactTilt * Quaternion.Euler(0f, blendedBodyYRot, 0f);
		_stateEventManager.Update(Time.deltaTime);
		for (int i = 0; i < _lerpWeights.Count; i++)
		{
			_lerpWeights[i].Update();
		}
		// During an impact window the ring speed comes from a curve; once the boss is dead it uses
		// the death curve on the death timer.
		if (_impactTimer > 0f && _impactTimer < _impactDuration)
		{
			if (_isDead)
			{
				_ringSpeed = _deathImpactRingSpeedCurve.Evaluate(_deathTimer);
			}
			else
			{
				_ringSpeed = _impactRingSpeedCurve.Evaluate(_impactTimer);
			}
		}
		else
		{
			// Otherwise the speed eases toward its target at the windup rate, which doubles while
			// grabbing: 300 becomes 600 degrees per second per second.
			_ringSpeed = Mathf.MoveTowards(_ringSpeed, _ringTargetSpeed, Time.deltaTime * _armRingWindupSpeed * (_playerIsGrabbed ? 2f : 1f));
		}
		// Ring wobble is stronger in later phases. Frequency t and amplitude wobbleAmplitude scale with
		// normalised ring speed, so at 250 of 500 in phase 2 the amplitude is 11 degrees. Phase 0
		// has no wobble.
		float ringSpeedRatio = _ringSpeed / _armRingMaxSpeed;
		float t = 0f;
		float wobbleAmplitude = 0f;
		switch (_bossPhase)
		{
		case 1:
			t = 6f;
			wobbleAmplitude = 11f * ringSpeedRatio;
			break;
		case 2:
			t = 12f;
			wobbleAmplitude = 22f * ringSpeedRatio;
			break;
		}
		float grabTurnFrac = 0f;
		if (_playerIsGrabbed)
		{
			t = 12f;
			wobbleAmplitude = 22f * ringSpeedRatio;
			// Aims the grabbing arm at its fixed angle in body space, then raises the target by
			// whole turns until it is at least 360 beyond the start. With a start of 100 and a raw
			// target of -50, it goes -50, 310, 670, so the arm always swings forward by more than
			// one turn.
			float grabTargetYRot = _armRingPlayerGrabRot[_playerGrabArmIndex] - blendedBodyYRot;
			for (; grabTargetYRot - _armGrabStartYRot < 360f; grabTargetYRot += 360f)
			{
			}
			_grabbedTimer += Time.deltaTime;
			grabTurnFrac = _armRingGrabPlayerRotCurve.Evaluate(_grabbedTimer);
			// The unclamped lerp lets the curve overshoot past 1 and come back.
			_armRingYRotTransform.localEulerAngles = new Vector3(0f, Mathf.LerpUnclamped(_armGrabStartYRot, grabTargetYRot, grabTurnFrac), 0f);
		}
		else
		{
			// When not grabbing, the ring accumulates rotation at the current speed.
			_armRingYRotTransform.localRotation *= Quaternion.Euler(0f, _ringSpeed * Time.deltaTime, 0f);
		}
		// The wobble fades as the grab turn completes and is gone at a fraction of 1.
		wobbleAmplitude *= 1f - grabTurnFrac;
		// Sine on X and cosine on Z make the ring axis trace a circle at frequency t with the
		// amplitude as its radius.
		_armRingAxisTransform.localRotation = Quaternion.Euler(Mathf.Sin(Time.time * t) * wobbleAmplitude, 0f, Mathf.Cos(Time.time * t) * wobbleAmplitude);
		for (int i = 0; i < _armRingAnimators.Length; i++)
		{
			_armRingAnimators[i].SetLayerWeight(1, _armRingIdleWeights[i].value);
		}
		UpdateShieldRenderers();
		// The impact overlay sweeps its Y offset from -1.5 to 1 while it fades: at fraction 0.5
		// the colour is multiplied by 1 and its alpha is 0.5.
		float shieldImpactFrac = _shieldImpactCurve.Evaluate(_lerpWeight_shieldImpact.value);
		_shieldImpactMaterialBlock.SetVector("_BaseMap_ST", new Vector4(1f, 2f, 0f, Mathf.Lerp(-1.5f, 1f, shieldImpactFrac)));
		Color color = _shieldImpactColor * (2f * (1f - shieldImpactFrac));
		color.a = Mathf.Max(0f, 1f - shieldImpactFrac);
		_shieldImpactMaterialBlock.SetColor("_BaseColor", color);
		_shieldImpactRenderer.SetPropertyBlock(_shieldImpactMaterialBlock);
		// The blurred ring is invisible below half the max speed and fully visible at max; with a
		// max of 500, a speed of 375 gives an alpha of 0.5.
		float blurredRingAlpha = Mathf.InverseLerp(_armRingMaxSpeed / 2f, _armRingMaxSpeed, _ringSpeed);
		_armRingBlurredMaterialBlock.SetColor("_BaseColor", _ringBlurredColor * new Color(1f, 1f, 1f, blurredRingAlpha));
		for (int j = 0; j < _armRingBlurredRenderers.Length; j++)
		{
			_armRingBlurredRenderers[j].SetPropertyBlock(_armRingBlurredMaterialBlock);
		}
		for (int k = 0; k < _thirds.Length; k++)
		{
			// Each body's tail animation strength follows its tail weight, which PlayEndPhase and
			// ResetBodyRot change.
			_thirds[k].tailAnimator.TailAnimatorAmount = _thirds[k].tailWeight.value;
		}
		float audioSpeedScale = 100f;
		// Per-frame distance scaled by 100 and by deltaTime; for example, 0.1 units moved at a
		// deltaTime of 0.02 gives 0.2.
		float moveSpeed = Vector3.Distance(base.transform.position, _positionLastFrame) * audioSpeedScale * Time.deltaTime;
		audioParamMoveSpeed.Set(moveSpeed);
		// DeltaAngle per axis handles wrap-around, so a change from 359 to 1 counts as 2 degrees,
		// not 358.
		float rotSpeed = Vector3.Magnitude(new Vector3(Mathf.Abs(Mathf.DeltaAngle(_rotationLastFrame.x, base.transform.eulerAngles.x)), Mathf.Abs(Mathf.DeltaAngle(_rotationLastFrame.y, base.transform.eulerAngles.y)), Mathf.Abs(Mathf.DeltaAngle(_rotationLastFrame.z, base.transform.eulerAngles.z)))) * audioSpeedScale * Time.deltaTime;
		audioParamRotSpeed.Set(rotSpeed);
		// Stored only after the speeds are computed, so the next frame compares against this
		// frame's pose.
		_positionLastFrame = base.transform.position;
		_rotationLastFrame = base.transform.eulerAngles;
		// The bob attenuation parameter follows its envelope only while that envelope, started by
		// impacts, is running.
		if (envelopeBobAtten.IsRunning())
		{
			paramBobAtten.Set(envelopeBobAtten.EvaluateEnvelope());
		}
	}

	/// <summary>
	/// Runs only after the final kill. It moves detached orbs onto their death targets, detaches
	/// others as the animator allows, and drives the cloak shader from the death timer.
	/// </summary>
	private void LateUpdate()
	{
		if (_isDead)
		{
			_deathTimer += Time.deltaTime;
			if (_thirds[0].bossOrb.OrbRendererIsVisible())
			{
				for (int i = 0; i < _thirds.Length; i++)
				{
					// A detached orb copies the full pose of its target transform every frame.
					if (_thirds[i].orbHasDetached)
					{
						_thirds[i].bossOrb.transform.position = _deathOrbTargets[i].position;
						_thirds[i].bossOrb.transform.rotation = _deathOrbTargets[i].rotation;
						_thirds[i].bossOrb.transform.localScale = _deathOrbTargets[i].localScale;
						// Once any detached orb drops below a height of 19, all three orbs are
						// hidden.
						if (_thirds[i].bossOrb.transform.position.y < 19f)
						{
							_thirds[0].bossOrb.HideOrb();
							_thirds[1].bossOrb.HideOrb();
							_thirds[2].bossOrb.HideOrb();
						}
					}
					else if (_mainAnimator.GetFloat("deathOrbLerp" + (i + 1)) < 1f)
					{
						_thirds[i].orbHasDetached = true;
						_thirds[i].bossOrb.StartFlareColorAnim(eyeFlareDeathColor, 1f, eyeFlareDeathCurve);
						_thirds[i].bossOrb.burstParticleSystem.Play();
						_thirds[i].bossOrb.loopParticleSystem.Play();
					}
				}
			}
			else
			{
				bool noLivingParticles = true;
				for (int j = 0; j < _thirds.Length; j++)
				{
					if (_thirds[j].bossOrb.HasLivingParticles())
					{
						noLivingParticles = false;
					}
				}
				if (!noLivingParticles)
				{
					_thirds[0].bossOrb.gameObject.SetActive(false);
				}
			}
			// The cloak amount, vacuum and hardness each read their own curve at the same death
			// time.
			_deathCloakify.cloakify = _cloakifyAmountCurve.Evaluate(_deathTimer);
			_deathCloakify.vacuum = _cloakifyVacuumCurve.Evaluate(_deathTimer);
			_deathCloakify.transitionHardness = _cloakifyHardnessCurve.Evaluate(_deathTimer);
		}
	}

	/// <summary>
	/// Writes the shield's cutoff and scroll offset into one property block shared by all shield
	/// renderers.
	/// </summary>
	private void UpdateShieldRenderers()
	{
		// The cutoff is the sum of the grow curve on the alpha-clip weight and the impact grow
		// curve on the impact weight, so a deflect briefly shifts it on top of the on/off state.
		_shieldMaterialBlock.SetFloat("_Cutoff", _shieldGrowCurve.Evaluate(_lerpWeight_shieldAlphaClip.value) + _shieldImpactGrowCurve.Evaluate(_lerpWeight_shieldImpact.value));
		// The scroll offset runs down 0.15 per second and wraps into [0,1); at a time of 2 s it is
		// 0.7.
		_shieldMaterialBlock.SetVector("_ScrollTilingOffset", new Vector4(1f, 1f, 0f, Mathf.Repeat((0f - Time.time) * 0.15f, 1f)));
		for (int i = 0; i < _shieldRenderers.Length; i++)
		{
			_shieldRenderers[i].SetPropertyBlock(_shieldMaterialBlock);
		}
	}

	/// <summary>
	/// Meant to be polled: it switches to TeleportWait once the Teleport state is at least 67%
	/// played and the animator is not already playing or heading to TeleportWait.
	/// </summary>
	public void TeleportWaitForImpact()
	{
		AnimatorStateInfo currentAnimatorStateInfo = _mainAnimator.GetCurrentAnimatorStateInfo(0);
		if (!_mainAnimator.IsPlayingOrTransitioningToState("TeleportWait") && currentAnimatorStateInfo.IsName("Teleport") && currentAnimatorStateInfo.normalizedTime >= 0.67f)
		{
			PlayTeleportWaitForImpact();
		}
	}

	private void OnGUI()
	{
	}

	private void ArmorAppear()
	{
		for (int i = 0; i < _thirds.Length; i++)
		{
			_thirds[i].armorAnimatorTop.Play("Appear");
			_thirds[i].armorAnimatorBot.Play("Appear");
		}
	}

	/// <summary>
	/// Returns the living body whose forward axis points most against the impact direction, since
	/// the lowest dot product wins: -1 beats 0.5. If no body is alive the result stays 0.
	/// </summary>
	private int GetIndexOfClosestLivingBody(Vector3 impactDirection)
	{
		int result = 0;
		float lowestDot = float.MaxValue;
		for (int i = 0; i < _thirds.Length; i++)
		{
			if (Vector3.Dot(_thirds[i].transform.forward, impactDirection) < lowestDot && _thirds[i].isAlive)
			{
				result = i;
				lowestDot = Vector3.Dot(_thirds[i].transform.forward, impactDirection);
			}
		}
		return result;
	}

	/// <summary>
	/// Hits 1 and 2 break the armor on every body. Hits 3 to 5 kill the body facing the hit, and
	/// the kill at phase 2 starts the full death. Every hit value, including others, then resets
	/// the armor lights, schedules the arm reaction, starts the tilt and releases the player.
	/// </summary>
	public void PlayImpact(int hit, Vector3 impactDirection)
	{
		switch (hit)
		{
		case 1:
		case 2:
			for (int i = 0; i < _thirds.Length; i++)
			{
				_mainAnimator.Play("Idle");
				string name = ((hit == 1) ? "Break1" : "Break2");
				_thirds[i].armorAnimatorTop.Play(name);
				_thirds[i].armorAnimatorBot.Play(name);
				// Dead bodies play the corpse version of the break, restarting at time 0.
				_thirds[i].bodyAnimator.Play(_thirds[i].isAlive ? "ArmorBreak" : "ArmorBreakCorpse", 0, 0f);
				_thirds[i].lookAtWeight.Start(0f, 0f);
				// The look-at weight drops to 0 at once and is queued to return to 1 after a delay
				// of 120.
				_stateEventManager.Add(new StateEventLerpWeight(120, 2f, 1f, _thirds[i].lookAtWeight));
				if (hit == 1)
				{
					Audio.Play(audioEventArmorHit, this);
					envelopeBobAtten.StartEnvelope(0f);
					Audio.Stop(audGrabAndThrowPlayer, this);
					UniverseEvent.Trigger(evtArmorHit, this, "evtArmorHit");
				}
				if (hit == 2)
				{
					Audio.Play(audioEventArmorBreak, this);
					envelopeBobAtten.StartEnvelope(0f);
					Audio.Stop(audGrabAndThrowPlayer, this);
					UniverseEvent.Trigger(evtArmorBreak, this, "evtArmorBreak");
				}
			}
			break;
		case 3:
		case 4:
		case 5:
			{
				for (int j = 0; j < _thirds.Length; j++)
				{
					// The body whose index equals the current phase skips the break animation.
					if (j == _bossPhase)
					{
						continue;
					}
					_thirds[j].bodyAnimator.Play(_thirds[j].isAlive ? "ArmorBreak" : "ArmorBreakCorpse", 0, 0f);
				}
				int indexOfClosestLivingBody = GetIndexOfClosestLivingBody(impactDirection);
				BodyDeath(indexOfClosestLivingBody);
				// Phases 0 and 1 kill a single body; at phase 2 the whole boss dies and LateUpdate
				// takes over through _isDead.
				if (_bossPhase < 2)
				{
					_mainAnimator.Play("Impact");
					_thirds[indexOfClosestLivingBody].bodyAnimator.Play("Death");
					Audio.Play(audioEventBodyDeath, this);
					envelopeBobAtten.StartEnvelope(0f);
				}
				else
				{
					_mainAnimator.Play("Death");
					for (int k = 0; k < _thirds.Length; k++)
					{
						_thirds[k].bodyAnimator.CrossFadeInFixedTime("FullBossDeath0" + (k + 1), 0.2f);
					}
					_isDead = true;
					_deathCloakify.enabled = true;
					_lerpWeight_yOffset.Start(0f, 4f);
					_stateEventManager.Add(new StateEventShake(390, _cloakifyVortexShake));
					Audio.Play(audDeath, this);
					if ((bool)audMaterialMembrane)
					{
						audMaterialMembrane.SetActive(false);
					}
					UniverseEvent.Trigger(evtDeath, this, "evtDeath");
				}
				// Incremented after the branch, so the death check above uses the phase as it was
				// before this hit.
				_bossPhase++;
				break;
			}
		}
		lerpWeight_armorLightTeleport.Start(0f, 0f);
		// The impact light is forced back to 0 before it rises, so repeated hits always flash
		// again.
		lerpWeight_armorLightImpact.SetCurrentValue(0f);
		lerpWeight_armorLightImpact.Start(1f, 2f);
		// Uses the already-incremented phase. Ids +100, +200 and +300 replace arm events queued
		// earlier, for example by SawStop, so the contract sequence restarts instead of stacking.
		if (_bossPhase < 2)
		{
			for (int l = 0; l < _armRingAnimators.Length; l++)
			{
				_stateEventManager.Add(new StateEventLerpWeight(120 + l * 5, 1f, 1f, _armRingIdleWeights[l], l + 100), overrideExisting: true);
				_stateEventManager.Add(new StateEventPlayAnimation(40 + l * 5, _armRingAnimators[l], "Contract", l + 200), overrideExisting: true);
				_stateEventManager.Add(new StateEventPlayAnimation(180 + l * 5, _armRingAnimators[l], "Contract_To_Default", l + 300), overrideExisting: true);
			}
		}
		else
		{
			for (int m = 0; m < _armRingAnimators.Length; m++)
			{
				_stateEventManager.Add(new StateEventLerpWeight(m * 5, 1f, 1f, _armRingIdleWeights[m], m + 100), overrideExisting: true);
			}
		}
		Audio.Play(audioEventArmMoveShort, this);
		Audio.Stop(audioEventTeleportCharge, this);
		Audio.Stop(audioEventStompCharge, this);
		UniverseEvent.Trigger(evtTeleportCharge, this, "evtTeleportCharge");
		// Restarting the timer at 0 triggers both the tilt and the impact ring curves in OnUpdate.
		_impactTimer = 0f;
		_impactDirection = impactDirection;
		_playerIsGrabbed = false;
	}

	/// <summary>
	/// Turns a body into a corpse. It swaps its canopy mesh for baked entry 10+index, moves the orb
	/// onto the tentacle joint, hides the living renderers, and records the index and yaw that
	/// PlayEndPhase, PlayPhaseIntro and ResetBodyRot use next.
	/// </summary>
	private void BodyDeath(int index)
	{
		_lastDeadBodyIndex = index;
		TeleportBossThirdAnim body = _thirds[index];
		body.canopyMeshFilter.mesh = _deathCloakify.claokRenderers[10 + index].baked;
		body.bossOrb.transform.parent = body.tentacleEyeJoint;
		body.bossOrb.transform.localPosition = Vector3.zero;
		body.bossOrb.transform.localEulerAngles = new Vector3(0f, -90f, 0f);
		// Enables every corpse renderer of the body.
		for (int j = 0; j < body.renderersCorpse.Length; j++)
		{
			body.renderersCorpse[j].enabled = true;
		}
		for (int i = 0; i < body.renderersAlive.Length; i++)
		{
			body.renderersAlive[i].enabled = false;
		}
		body.lookAtWeight.Start(0f, 0f);
		body.isAlive = false;
		body.bossOrb.flareIsBillboard = true;
		body.canopyShatterParticles.Play();
		_bodyYRotOverride = body.targetYRot;
		Audio.Stop(audGrabAndThrowPlayer, this);
	}

	/// <summary>
	/// Hands body yaw over to the last dead body's yaw and fades that body's tail.
	/// </summary>
	public void PlayEndPhase()
	{
		_lerpWeight_bodyYRotOverride.Start(1f, 3f);
		_thirds[_lastDeadBodyIndex].tailWeight.Start(0f, 1f);
		// Raises the override by whole turns until it is not below the current yaw, so the blend
		// moves forward: an override of 90 against a yaw of 500 becomes 450 and then 810.
		while (_bodyYRotOverride < _bodyYRot)
		{
			_bodyYRotOverride += 360f;
		}
	}

	/// <summary>
	/// Plays the intro on the main animator and on the last corpse, and removes all armor. A phase
	/// of 2 uses the phase-2 colours and sound, and any other value uses the phase-3 set.
	/// </summary>
	public void PlayPhaseIntro(int phase)
	{
		_mainAnimator.CrossFadeInFixedTime("Phase2Intro", 0.2f);
		_thirds[_lastDeadBodyIndex].bodyAnimator.CrossFadeInFixedTime("Phase2IntroCorpse", 0.2f);
		for (int i = 0; i < _thirds.Length; i++)
		{
			_thirds[i].armorAnimatorTop.gameObject.SetActive(value: false);
			_thirds[i].armorAnimatorBot.gameObject.SetActive(value: false);
		}
		if (phase == 2)
		{
			_thirds[_lastDeadBodyIndex].bossOrb.StartOrbColorAnim(eyePhase2IntroColor, 1f, 4f, 2f);
			_thirds[_lastDeadBodyIndex].bossOrb.StartFlareColorAnim(eyeFlarePhase2IntroColor, 1f, eyeFlarePhase2IntroCurve);
			Audio.Play(audioEventPhaseTwo, this);
			UniverseEvent.Trigger(evtPhaseTwo, this, "evtPhaseTwo");
		}
		else
		{
			_thirds[_lastDeadBodyIndex].bossOrb.StartOrbColorAnim(eyePhase3IntroColor, 1f, 4f, 2f);
			_thirds[_lastDeadBodyIndex].bossOrb.StartFlareColorAnim(eyeFlarePhase3IntroColor, 1f, eyeFlarePhase3IntroCurve);
			Audio.Play(audioEventPhaseThree, this);
			UniverseEvent.Trigger(evtPhaseThree, this, "evtPhaseThree");
		}
		// Body yaw is handed back after a delay of 300, the same time the arm idle weights start
		// returning to 1.
		_stateEventManager.Add(new StateEventCallFunction(300, ResetBodyRot));
		for (int j = 0; j < _armRingAnimators.Length; j++)
		{
			// At staggered delays of j*10, arm idle weights go to 0 and the intro plays; these use
			// the +100 and +200 ids, so they replace earlier arm steps.
			_stateEventManager.Add(new StateEventLerpWeight(j * 10, 1f, 0f, _armRingIdleWeights[j], j + 100), overrideExisting: true);
			_stateEventManager.Add(new StateEventLerpWeight(300 + j * 10, 2f, 1f, _armRingIdleWeights[j]));
			_stateEventManager.Add(new StateEventPlayAnimation(j * 10, _armRingAnimators[j], "Phase2Intro", j + 200), overrideExisting: true);
		}
		Audio.Play(audioEventArmMoveShort, this);
	}

	/// <summary>
	/// Lowers the override by whole turns until it is not above the free yaw, then blends back to
	/// the free spin and restores the last corpse's tail. An override of 810 against a yaw of 600
	/// becomes 450.
	/// </summary>
	private void ResetBodyRot()
	{
		while (_bodyYRotOverride > _bodyYRot)
		{
			_bodyYRotOverride -= 360f;
		}
		_lerpWeight_bodyYRotOverride.Start(0f, 4f);
		_thirds[_lastDeadBodyIndex].tailWeight.Start(1f, 2f);
	}

	public void PlayStompChase()
	{
		_mainAnimator.CrossFadeInFixedTime("StompChase", 0.2f, 0);
		// The boss locks onto the target position after a delay of 60, and PlayStompChaseImpact
		// releases it after another 60.
		_stateEventManager.Add(new StateEventLerpWeight(60, 1f, 1f, _lerpWeight_dynFollowStiffness));
		Audio.Play(audioEventStompCharge, this);
		UniverseEvent.Trigger(evtStompCharge, this, "evtStompCharge");
	}

	public void PlayStompChaseImpact()
	{
		_mainAnimator.Play("StompChaseImpact", 0);
		_stateEventManager.Add(new StateEventLerpWeight(60, 1f, 0f, _lerpWeight_dynFollowStiffness));
		Audio.Stop(audioEventStompCharge, this);
		Audio.Play(audioEventStompAttack, this);
		UniverseEvent.Trigger(evtStompAttack, this, "evtStompAttack");
	}

	/// <summary>
	/// Starts the teleport wind-up; the arms contract under ids +300, and the teleport light rises
	/// over the given duration.
	/// </summary>
	public void PlayTeleportCharge(float duration)
	{
		_mainAnimator.CrossFadeInFixedTime("Teleport", 1f);
		for (int i = 0; i < _armRingAnimators.Length; i++)
		{
			_stateEventManager.Add(new StateEventPlayAnimation(i * 5, _armRingAnimators[i], "Contract", i + 300), overrideExisting: true);
		}
		Audio.Play(audioEventArmMoveShort, this);
		lerpWeight_armorLightTeleport.Start(1f, duration);
		Audio.Play(audioEventTeleportCharge, this);
		UniverseEvent.Trigger(evtTeleportCharge, this, "evtTeleportCharge");
	}

	public void PlayTeleportArrive()
	{
		// Arrive, cancel and wait all snap the follow stiffness and both springs to the target so
		// nothing lags, then queue the stiffness back to 0 after 50 and push the teleport light up
		// to 2.
		_lerpWeight_dynFollowStiffness.SetCurrentValue(1f);
		_lerpWeight_dynFollowStiffness.SetTarget(1f);
		_springPos.SetCurrentToTarget();
		_springRot.SetCurrentToTarget();
		_stateEventManager.Add(new StateEventLerpWeight(50, 1f, 0f, _lerpWeight_dynFollowStiffness));
		lerpWeight_armorLightTeleport.Start(2f, 1.5f);
		Audio.Stop(audioEventTeleportCharge, this);
		Audio.Play(audioEventTeleportHit, this);
		UniverseEvent.Trigger(evtTeleportHit, this, "evtTeleportHit");
	}

	public void PlayTeleportCancel()
	{
		_mainAnimator.CrossFadeInFixedTime("TeleportCancel", 0.05f);
		_lerpWeight_dynFollowStiffness.SetCurrentValue(1f);
		_lerpWeight_dynFollowStiffness.SetTarget(1f);
		_springPos.SetCurrentToTarget();
		_springRot.SetCurrentToTarget();
		_stateEventManager.Add(new StateEventLerpWeight(50, 1f, 0f, _lerpWeight_dynFollowStiffness));
		lerpWeight_armorLightTeleport.Start(2f, 1.5f);
		Audio.Stop(audioEventTeleportCharge, this);
		UniverseEvent.Trigger(evtTeleportCharge, this, "evtTeleportCharge");
	}

	public void PlayTeleportWaitForImpact()
	{
		_mainAnimator.CrossFadeInFixedTime("TeleportWait", 0.1f);
		_lerpWeight_dynFollowStiffness.SetCurrentValue(1f);
		_lerpWeight_dynFollowStiffness.SetTarget(1f);
		_springPos.SetCurrentToTarget();
		_springRot.SetCurrentToTarget();
		_stateEventManager.Add(new StateEventLerpWeight(50, 1f, 0f, _lerpWeight_dynFollowStiffness));
		lerpWeight_armorLightTeleport.Start(2f, 1.5f);
	}

	/// <summary>
	/// Begins the saw attack with the ring target at 0 while the arms play SawStart. The spin-up is
	/// queued under id 22 so SawStop can cancel it if it has not fired yet.
	/// </summary>
	public void SawStart()
	{
		_ringTargetSpeed = 0f;
		_stateEventManager.Add(new StateEventCallFunction(30, SawStartSpin, 22));
		for (int i = 0; i < _armRingAnimators.Length; i++)
		{
			_stateEventManager.Add(new StateEventLerpWeight(i * 5, 0f, 0f, _armRingIdleWeights[i]));
			_stateEventManager.Add(new StateEventPlayAnimation(i * 5, _armRingAnimators[i], "SawStart"));
		}
		Audio.Play(audioEventArmMoveShort, this);
		_lerpWeight_dynFollowStiffness.Start(0f, 1f);
		Audio.Play(audioEventSpinAttack, this);
		UniverseEvent.Trigger(evtSpinAttack, this, "evtSpinAttack");
	}

	private void SawStartSpin()
	{
		_ringTargetSpeed = _armRingMaxSpeed;
	}

	/// <summary>
	/// Stops the spin, drops any pending spin-up and queues contract, return-to-default and
	/// idle-weight steps per arm under ids that replace earlier ones.
	/// </summary>
	public void SawStop()
	{
		_ringTargetSpeed = 0f;
		_stateEventManager.Cancel(22);
		for (int i = 0; i < _armRingAnimators.Length; i++)
		{
			_stateEventManager.Add(new StateEventLerpWeight(100 + i * 5, 0.5f, 1f, _armRingIdleWeights[i], i + 100), overrideExisting: true);
			_stateEventManager.Add(new StateEventPlayAnimation(20 + i * 5, _armRingAnimators[i], "Contract", i + 200), overrideExisting: true);
			_stateEventManager.Add(new StateEventPlayAnimation(100 + i * 5, _armRingAnimators[i], "Contract_To_Default", i + 300), overrideExisting: true);
		}
		Audio.Play(audioEventArmMoveShort, this);
		Audio.Stop(audioEventSpinAttack, this);
		UniverseEvent.Trigger(evtSpinStop, this, "evtSpinStop");
	}

	public void PlayDash()
	{
		// Stiffness rises toward 1 and is queued back to 0 after 100, so the dash briefly tracks
		// the target position.
		_lerpWeight_dynFollowStiffness.Start(1f, 0.1f);
		_stateEventManager.Add(new StateEventLerpWeight(100, 1f, 0f, _lerpWeight_dynFollowStiffness));
	}

	/// <summary>
	/// Expands or relaxes the arms on animator layer 2, widens the blurred ring by 1.3 on X and Z
	/// while shielded, and moves the alpha-clip weight that UpdateShieldRenderers turns into the
	/// shield cutoff.
	/// </summary>
	public void ShieldSetState(bool enabled)
	{
		if (enabled)
		{
			for (int i = 0; i < _armRingAnimators.Length; i++)
			{
				_armRingAnimators[i].Play("Expand", 2);
			}
			Audio.Play(audioEventEnergyShieldCharge, this);
			Audio.Play(audioEventEnergyShieldLoop, this);
		}
		else
		{
			for (int j = 0; j < _armRingAnimators.Length; j++)
			{
				_armRingAnimators[j].CrossFadeInFixedTime("Default", 1f, 2);
			}
			Audio.Stop(audioEventEnergyShieldLoop, this);
		}
		for (int k = 0; k < _armRingBlurredRenderers.Length; k++)
		{
			_armRingBlurredRenderers[k].transform.localScale = (enabled ? new Vector3(1.3f, 1f, 1.3f) : Vector3.one);
		}
		// The weight goes to 0 when enabled and back to 1, its Init value, when disabled.
		_lerpWeight_shieldAlphaClip.Start(enabled ? 0f : 1f, enabled ? 2f : 1f);
	}

	public void ShieldDeflectBomb(Transform bombTransform)
	{
		_mainAnimator.Play("Deflect");
		// Points the impact overlay at the bomb, so OnUpdate's sweep plays on that side.
		_shieldImpactRenderer.transform.rotation = Quaternion.LookRotation(bombTransform.position - _shieldImpactRenderer.transform.position);
		// Reset to 0 and run to 1; OnUpdate maps this through the impact curves for the overlay
		// and the cutoff bump.
		_lerpWeight_shieldImpact.SetCurrentValue(0f);
		_lerpWeight_shieldImpact.Start(1f, 3f);
		Audio.Play(audioEventEnergyShieldCharge, this);
	}

	/// <summary>
	/// Returns the boss to a dormant, intact state at the arena centre: timers, yaw, grab and phase
	/// are cleared, bodies get living renderers and undamaged canopies, orbs go back to the main
	/// eye, and the shield is switched off.
	/// </summary>
	public void ResetToArenaCenter()
	{
		_isAwake = false;
		_awakeTimer = 0f;
		_bossPhase = 0;
		_grabbedTimer = 0f;
		_playerIsGrabbed = false;
		_mainAnimator.Play("ReDormant");
		_lerpWeight_bodyYRot.Start(0f, 0f);
		_bodyYRot = 0f;
		dashYRot = 0f;
		_springPos.SetCurrentToTarget();
		_springRot.SetCurrentToTarget();
		_armRingYRotTransform.localRotation = Quaternion.identity;
		for (int i = 0; i < _armRingAnimators.Length; i++)
		{
			_armRingAnimators[i].Play("Contract");
			// Each arm's idle layer starts at its own normalized time, i/n; with 6 arms these are
			// 0, 1/6, 2/6 and so on, so the arms do not move in step.
			_armRingAnimators[i].Play("Idle", 1, (float)i / _armRingAnimators.Length);
		}
		for (int j = 0; j < _thirds.Length; j++)
		{
			TeleportBossThirdAnim teleportBossThirdAnim = _thirds[j];
			teleportBossThirdAnim.bodyAnimator.Play("Dormant");
			teleportBossThirdAnim.canopyMeshFilter.mesh = _canopyUndamagedMesh;
			teleportBossThirdAnim.bossOrb.transform.parent = teleportBossThirdAnim.mainEyeTransform;
			teleportBossThirdAnim.bossOrb.transform.localPosition = Vector3.zero;
			teleportBossThirdAnim.bossOrb.transform.localEulerAngles = Vector3.zero;
			for (int k = 0; k < teleportBossThirdAnim.renderersCorpse.Length; k++)
			{
				teleportBossThirdAnim.renderersCorpse[k].enabled = false;
			}
			for (int l = 0; l < teleportBossThirdAnim.renderersAlive.Length; l++)
			{
				teleportBossThirdAnim.renderersAlive[l].enabled = true;
			}
			teleportBossThirdAnim.lookAtWeight.Start(0f, 0f);
			teleportBossThirdAnim.isAlive = true;
			teleportBossThirdAnim.bossOrb.flareIsBillboard = false;
			teleportBossThirdAnim.armorAnimatorTop.gameObject.SetActive(value: false);
			teleportBossThirdAnim.armorAnimatorBot.gameObject.SetActive(value: false);
		}
		ShieldSetState(enabled: false);
	}

	/// <summary>
	/// Poses every body dormant, with its armor shown at the end of Break2 and its arms at the end
	/// of Contract.
	/// </summary>
	public void PlayDormant()
	{
		_mainAnimator.Play("Dormant");
		for (int i = 0; i < _thirds.Length; i++)
		{
			_thirds[i].bodyAnimator.Play("Dormant");
			_thirds[i].armorAnimatorTop.gameObject.SetActive(value: true);
			_thirds[i].armorAnimatorBot.gameObject.SetActive(value: true);
			_thirds[i].armorAnimatorTop.Play("Break2", 0, 1f);
			_thirds[i].armorAnimatorBot.Play("Break2", 0, 1f);
			_thirds[i].lookAtWeight.Start(0f, 0f);
		}
		for (int j = 0; j < _armRingAnimators.Length; j++)
		{
			_armRingAnimators[j].Play("Contract", 0, 1f);
		}
	}

	/// <summary>
	/// The first awaken queues a timeline offset by 80: the Awaken animation plays at 80, the rise
	/// at 200, bodies 0, 2 and 1 wake at 290, 340 and 390, the arms at 320, yaw spin and release at
	/// 420, and the armor appears at 460. Later awakens use a shorter sequence starting from
	/// ReAwaken.
	/// </summary>
	public void PlayAwaken(bool firstAwaken = true)
	{
		_isAwake = true;
		if (firstAwaken)
		{
			Audio.Play(audioEventBossEmerge, this);
			UniverseEvent.Trigger(evtEmerge, this, "evtEmerge");
			int awakenStartFrame = 80;
			_stateEventManager.Add(new StateEventPlayAnimation(awakenStartFrame, _mainAnimator, "Awaken"));
			_stateEventManager.Add(new StateEventLerpWeight(awakenStartFrame + 120, 2f, 1f, _lerpWeight_yOffset));
			_stateEventManager.Add(new StateEventCallFunction(awakenStartFrame + 120 + 90, _thirds[0].Awaken));
			_stateEventManager.Add(new StateEventCallFunction(awakenStartFrame + 120 + 140, _thirds[2].Awaken));
			_stateEventManager.Add(new StateEventCallFunction(awakenStartFrame + 120 + 190, _thirds[1].Awaken));
			for (int i = 0; i < _thirds.Length; i++)
			{
				_stateEventManager.Add(new StateEventPlayAnimation(awakenStartFrame + 380, _thirds[i].armorAnimatorBot, "Appear"));
				_stateEventManager.Add(new StateEventPlayAnimation(awakenStartFrame + 380, _thirds[i].armorAnimatorTop, "Appear"));
			}
			_stateEventManager.Add(new StateEventCallFunction(awakenStartFrame + 240, ArmsAwaken));
			_stateEventManager.Add(new StateEventLerpWeight(awakenStartFrame + 340, 2f, 1f, _lerpWeight_bodyYRot));
			_stateEventManager.Add(new StateEventLerpWeight(awakenStartFrame + 340, 1f, 0f, _lerpWeight_dynFollowStiffness));
			return;
		}
		_mainAnimator.CrossFadeInFixedTime("ReAwaken", 0.5f);
		_stateEventManager.Add(new StateEventLerpWeight(60, 2f, 1f, _lerpWeight_yOffset));
		_stateEventManager.Add(new StateEventLerpWeight(60, 2f, 1f, _lerpWeight_bodyYRot));
		for (int j = 0; j < _thirds.Length; j++)
		{
			_thirds[j].bodyAnimator.Play("ReAwaken");
			_stateEventManager.Add(new StateEventLerpWeight(400, 2f, 1f, _thirds[j].lookAtWeight));
		}
		// The armor objects are re-enabled before Appear plays, because ResetToArenaCenter and
		// PlayPhaseIntro deactivate them.
		_stateEventManager.Add(new StateEventCallFunction(100, delegate
		{
			for (int k = 0; k < _thirds.Length; k++)
			{
				_thirds[k].armorAnimatorTop.gameObject.SetActive(value: true);
				_thirds[k].armorAnimatorBot.gameObject.SetActive(value: true);
				_thirds[k].armorAnimatorTop.Play("Appear");
				_thirds[k].armorAnimatorBot.Play("Appear");
			}
			Audio.Play(audioEventArmorCharge, this);
		}));
		_stateEventManager.Add(new StateEventCallFunction(120, ArmsAwaken));
		Audio.Play(audioEventPhaseOne, this);
		UniverseEvent.Trigger(evtArmorCharge, this, "evtArmorCharge");
	}

	/// <summary>
	/// Crossfades each arm over 3 seconds into Default on layer 0 and Idle on layer 1, while its
	/// idle weight rises to 1.
	/// </summary>
	private void ArmsAwaken()
	{
		for (int i = 0; i < _armRingAnimators.Length; i++)
		{
			_armRingAnimators[i].CrossFadeInFixedTime("Default", 3f, 0);
			_armRingAnimators[i].CrossFadeInFixedTime("Idle", 3f, 1);
			_armRingIdleWeights[i].Start(1f, 2f);
		}
	}

	/// <summary>
	/// Picks the arm whose outward axis points most toward the player, as the lowest dot against
	/// the player-to-boss direction. The axis is the forward transform's right vector times the
	/// negated X scale, so a mirrored arm flips sign; _armRingForwardTransforms must match the
	/// animators by index.
	/// </summary>
	private int GetIndexOfClosestArm()
	{
		Vector3 fromPlayer = (base.transform.position - Globals.player.transform.position).normalized;
		int result = 0;
		float lowestDot = float.MaxValue;
		for (int i = 0; i < _armRingAnimators.Length; i++)
		{
			if (Vector3.Dot(_armRingForwardTransforms[i].transform.right * (0f - _armRingAnimators[i].transform.localScale.x), fromPlayer) < lowestDot)
			{
				result = i;
				lowestDot = Vector3.Dot(_armRingForwardTransforms[i].transform.right * (0f - _armRingAnimators[i].transform.localScale.x), fromPlayer);
			}
		}
		return result;
	}

	/// <summary>
	/// A fixed offset in the grabbing arm's local space, so the held player follows the arm's
	/// motion.
	/// </summary>
	public Vector3 GetPlayerTargetPosOnArm()
	{
		Vector3 position = new Vector3(-1f, -0.5f, -0.5f);
		return _armRingForwardTransforms[_playerGrabArmIndex].TransformPoint(position);
	}

	public Quaternion GetPlayerTargetRotOnArm(Quaternion grabbedRot)
	{
		return _armRingForwardTransforms[_playerGrabArmIndex].rotation * grabbedRot;
	}

	/// <summary>
	/// Starts the grab on the arm nearest the player. That arm's pending +200 and +300 animation
	/// steps are cancelled so a queued Contract cannot override PlayerGrab. The ring's current yaw
	/// is stored as the start of the swing that OnUpdate drives.
	/// </summary>
	public void PlayPlayerGrab()
	{
		_mainAnimator.CrossFadeInFixedTime("PlayerGrab", 0.05f);
		_playerGrabArmIndex = GetIndexOfClosestArm();
		_armRingAnimators[_playerGrabArmIndex].Play("PlayerGrab");
		_armRingAnimators[_playerGrabArmIndex].Play("Default", 1);
		_stateEventManager.Cancel(_playerGrabArmIndex + 200);
		_stateEventManager.Cancel(_playerGrabArmIndex + 300);
		_playerIsGrabbed = true;
		_armGrabStartYRot = _armRingYRotTransform.localEulerAngles.y;
		_grabbedTimer = 0f;
		Audio.Play(audGrabAndThrowPlayer, this);
		UniverseEvent.Trigger(evtEject, this, "evtEject");
	}

	/// <summary>
	/// Plays the release animation only; the grabbed flag stays set until PlayImpact or
	/// ResetToArenaCenter clears it.
	/// </summary>
	public void PlayPlayerRelease()
	{
		_armRingAnimators[_playerGrabArmIndex].Play("PlayerRelease");
	}
}
