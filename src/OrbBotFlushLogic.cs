/*
 * Moves the orb bot through a pipe in a fixed sequence. In idle, Update waits for the key hole to
 * report that the bot reached its orb container, then moves to orbBotAttached and unseals the
 * pressure plate. Pressing the plate starts flushActive. In that state the bot is pinned to
 * followTransform each frame, rings play their Pass animation as the follow point reaches them,
 * and timed steps switch the bot's render layer and spit it out. When the pipe's Travel state
 * finishes, the bot is released to follow again. The pipe's emission colour copies the plate cable
 * colour throughout the flush.
 */
using Gameplay;
using UnityEngine;

public class OrbBotFlushLogic : MonoBehaviour
{
	private void Start()
	{
		this.pressurePlateInteractive.plateDown += this.PressurePlateInteractive_plateDown;
		this.orbRobotKeyHole.botGoToReceiverEvent += this.RobotTrigger;
		// The three ring arrays are sized from this one lookup, so index i means the same ring in
		// all of them.
		this._ringAnimators = this.ringParentTransform.GetComponentsInChildren<Animator>();
		this._ringPositions = new Vector3[this._ringAnimators.Length];
		this._ringsStarted = new bool[this._ringAnimators.Length];
		int offsetHash = Animator.StringToHash("offset");
		for (int i = 0; i < this._ringAnimators.Length; i++)
		{
			// Ring positions are cached once here, and the later distance checks all use these
			// cached values.
			this._ringPositions[i] = this._ringAnimators[i].transform.position;
			float ringFraction = (float)i / this._ringAnimators.Length;
			// This staggers the ring animations. With 4 rings, ring 0 gets Repeat(2,1)=0, ring 1
			// gets Repeat(1.5,1)=0.5, ring 2 gets 0 and ring 3 gets 0.5.
			this._ringAnimators[i].SetFloat(offsetHash, Mathf.Repeat((1f - ringFraction) * 2f, 1f));
		}
		bool keepStateOnDisable = true;
		this.pipeAnimator.keepAnimatorStateOnDisable = keepStateOnDisable;
		this.pipeAnimator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
		this.pipeAnimator.Play("RobotFlushPipe_Dormant");
		// The additive idle runs on layer 1 from time 0, and the next line gives that layer full
		// weight so it plays over the dormant base state.
		this.pipeAnimator.Play("RobotFlushPipe_AdditiveIdle", 1, 0f);
		this.pipeAnimator.SetLayerWeight(1, 1f);
		// A zero-time update applies the dormant and idle poses right away instead of on the next
		// animator tick.
		this.pipeAnimator.Update(0f);
		this._skinnedLigthPropertyBlock = new MaterialPropertyBlock();
		this._shaderID_Emission = Shader.PropertyToID("_EmissionColor");
	}

	public void LoadCompleted()
	{
		// This snaps the pipe to the end of Travel (normalized time 1) and syncs the emission
		// colour. It does not change myState or move the bot.
		this._skinnedLigthPropertyBlock.SetColor(this._shaderID_Emission, this.pressurePlateCable.GetCurrentColor());
		// The property block is applied only to material index 1 of the pipe renderer.
		this.pipeSkinnedMeshRenderer.SetPropertyBlock(this._skinnedLigthPropertyBlock, 1);
		this.pipeAnimator.Play("RobotFlushPipe_Travel", 0, 1f);
	}

	private void RobotTrigger(OrbBot orbBot)
	{
		// The bot argument is not used; any receiver event wakes the pipe with a 0.2 s crossfade.
		this.pipeAnimator.CrossFadeInFixedTime("RobotFlushPipe_Awaken", 0.2f);
	}

	private void PressurePlateInteractive_plateDown()
	{
		this.myState = OrbBotFlushLogic.MyState.flushActive;
		this.pipeAnimator.CrossFadeInFixedTime("RobotFlushPipe_Travel", 0.1f);
		// The zero-time update starts the Travel crossfade at once, so Update reads the new state
		// info from the first active frame.
		this.pipeAnimator.Update(0f);
		// The travel sound follows the bot, which moves with the pipe's follow point.
		this.travelAud.transformToFollow = this.orbBot.transform;
		Audio.Play(this.travelAud, this);
	}

	private void Update()
	{
		switch (this.myState)
		{
			case OrbBotFlushLogic.MyState.idle:
			{
				// Idle polls this every frame until the bot has finished moving into the orb
				// container.
				if (this.orbRobotKeyHole.GetTransformToOrbContainerFinished())
				{
					this.myState = OrbBotFlushLogic.MyState.orbBotAttached;
					// The plate becomes pressable only after the bot is attached, which is what
					// leads into flushActive.
					this.pressurePlateInteractive.SetIsSealedOff(false);
					this.pipeAnimator.Play("RobotFlushPipe_GrabBot");
				}
				break;
			}
			case OrbBotFlushLogic.MyState.flushActive:
			{
				this._flushTimer += Time.deltaTime;
				for (int i = 0; i < this._ringAnimators.Length; i++)
				{
					if (!this._ringsStarted[i])
					{
						Vector3 ringToFollow = this.followTransform.position - this._ringPositions[i];
						// A squared distance of at most 4 means within 2 units. _ringsStarted
						// makes each ring fire only once.
						if (ringToFollow.sqrMagnitude <= 4f)
						{
							this._ringAnimators[i].CrossFadeInFixedTime(this._animID_Pass, 0.2f);
							this._ringsStarted[i] = true;
						}
					}
				}
				// The check on the current state keeps the spit animation, its sound and its
				// particles from restarting on every frame after 7.33 s.
				if (this._flushTimer >= 7.33f && this.orbBot.animator.GetCurrentAnimatorStateInfo(0).shortNameHash != this._animID_SpitOutOfPipe)
				{
					this.orbBot.animator.Play(this._animID_SpitOutOfPipe, 0, 0f);
					Audio.PlayAtTransform(this.orbBotExitShakeAud, this.orbBot.transform, this);
					if (this.orbBotFlushParticles != null)
					{
						this.orbBotFlushParticles.Play(true);
					}
					// This arms the delayed speak line handled after the switch.
					this._prepareSpeakAud = true;
				}
				// The layer switches to Refraction at 2 s and back to Default at 6.33 s. Because
				// of the else-if and the phase counter, each switch happens once and at most one
				// happens per frame.
				if (this._robotLayerSwitchPhase == 0 && this._flushTimer >= 2f)
				{
					this._robotLayerSwitchPhase++;
					this.orbBotRenderer.gameObject.layer = LayerMask.NameToLayer("Refraction");
				}
				else if (this._robotLayerSwitchPhase == 1 && this._flushTimer >= 6.33f)
				{
					this._robotLayerSwitchPhase++;
					this.orbBotRenderer.gameObject.layer = LayerMask.NameToLayer("Default");
				}
				this._skinnedLigthPropertyBlock.SetColor(this._shaderID_Emission, this.pressurePlateCable.GetCurrentColor());
				this.pipeSkinnedMeshRenderer.SetPropertyBlock(this._skinnedLigthPropertyBlock, 1);
				float normalizedTime = this.pipeAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime;
				this.orbBot.transform.position = this.followTransform.position;
				this.orbBot.transform.rotation = this.followTransform.rotation;
				// During a crossfade, the current state info is the source state. The hash check
				// makes sure the finish is taken only from Travel itself reaching normalized time
				// 1.
				if (normalizedTime >= 1f && this.pipeAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash == this._animID_RobotFlushPipe_Travel)
				{
					this.myState = OrbBotFlushLogic.MyState.finished;
					this.orbBot.SetClosedLidState(false);
					this.orbBot.FollowTarget();
				}
				break;
			}
		}
		// This countdown runs outside the switch, so it still completes after myState becomes
		// finished.
		if (this._prepareSpeakAud)
		{
			this._exitSpeakTimer += Time.deltaTime;
			// With the default delay of 1.8 s, the bot speaks 1.8 s after it is spat out.
			if (this._exitSpeakTimer >= this.exitSpeakAudDelay)
			{
				Audio.Play(this.orbBot.audSpeakGeneral, this);
				this._prepareSpeakAud = false;
				return;
			}
		}
	}

	public OrbBot orbBot;

	public SkinnedMeshRenderer orbBotRenderer;

	public OrbRobotKeyHole orbRobotKeyHole;

	public PressurePlateInteractive pressurePlateInteractive;

	public Animator pipeAnimator;

	public ParticleSystem orbBotFlushParticles;

	public Transform followTransform;

	public Transform ringParentTransform;

	public SkinnedMeshRenderer pipeSkinnedMeshRenderer;

	public PressurePlateCable pressurePlateCable;

	[Header("Audio")]
	public AudioSourceController travelAud;

	public AudioSourceController orbBotExitShakeAud;

	private bool _prepareSpeakAud;

	private float _exitSpeakTimer;

	private Animator[] _ringAnimators;

	private Vector3[] _ringPositions;

	private bool[] _ringsStarted;

	private float _flushTimer;

	private int _robotLayerSwitchPhase;

	private int _shaderID_Emission;

	private Material _skinnedLightsMaterialInstance;

	private MaterialPropertyBlock _skinnedLigthPropertyBlock;

	/// <summary>
	/// These state hashes are computed once when the object is constructed and are compared against
	/// shortNameHash.
	/// </summary>
	private int _animID_Pass = Animator.StringToHash("Pass");

	private int _animID_SpitOutOfPipe = Animator.StringToHash("SpitOutOfPipe");

	private int _animID_RobotFlushPipe_Travel = Animator.StringToHash("RobotFlushPipe_Travel");

	[Space]
	public float exitSpeakAudDelay = 1.8f;

	private OrbBotFlushLogic.MyState myState;

	/// <summary>
	/// orbBotAttached and finished have no case in Update. While the bot is attached it just waits
	/// for the plate, and once finished only the speak countdown still runs.
	/// </summary>
	private enum MyState
	{
		idle,
		orbBotAttached,
		flushActive,
		finished
	}
}
