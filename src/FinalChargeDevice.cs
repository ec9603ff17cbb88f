/*
 * Lets the player charge a device by holding the warp button inside its trigger, and shows the
 * charge as glowing sticks and a glowing ring. Pressing warp while inside freezes the player and
 * starts the charge audio; releasing it unfreezes them. The charge value arrives through
 * SetCharge, which decides how many sticks light up, and Update fades the ring and each stick
 * towards their targets at a rate set by transitionTime. Each renderer gets its own material copy,
 * which OnDestroy destroys. As a stompable, the device reports hover while the player is inside,
 * and stomping is off.
 */
using System;
using UnityEngine;

public class FinalChargeDevice : MonoBehaviour, iStompable
{
	[Space]
	[SerializeField]
	[ColorUsage(false, true)]
	private Color glowColor = Color.white;
	
	[SerializeField]
	[Min(float.Epsilon)]
	private float transitionTime = 0.1f;

	public CollisionEvents trigger;

	[Header("Rumble")]
	public RumbleSettings startChargeRumble;

	[Header("Audio")]
	public AudioSourceController audChargeLoop;
	public AudioSourceController audStickEnable;
	public AudioSourceController audStickDisable;

	private AudioParameter paramStickSeqStep;
	
	[Space]
	[SerializeField]
	private Renderer ring = null!;
	
	[SerializeField]
	private Renderer[] topSticks = null!;
	
	[SerializeField]
	private Renderer[] bottomSticks = null!;

	public bool isCharging { get; private set; }

	public float charge { get; private set; }

	private Material _ringMaterial = null!;
	private Color _initialRingColor;
	private float _ringProgress;
	private Stick[] _topSticks = Array.Empty<Stick>();
	private Stick[] _bottomSticks = Array.Empty<Stick>();
	private int _enabledSticksCount;
	private bool _isPlayerInside;
	private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");

	void Awake()
	{
		SceneActivator.SleepUntilScenesLoaded(this, null);
	}
	
	void Start()
	{
		trigger.OnTriggerEnterEvent += OnPlayerEnter;
		trigger.OnTriggerExitEvent += OnPlayerExit;

		// Copies the shared material so that changing its emission affects only this ring. The
		// original emission colour is the unlit end of the blend.
		_ringMaterial = new Material(ring.sharedMaterial);
		ring.sharedMaterial = _ringMaterial;
		_initialRingColor = _ringMaterial.GetColor(EmissionColor);
	
		_topSticks = new Stick[topSticks.Length];
		_bottomSticks = new Stick[bottomSticks.Length];

		for (int i = 0; i < topSticks.Length; i++)
		{
			_topSticks[i] = new Stick(topSticks[i]);
		}
		
		for (int i = 0; i < bottomSticks.Length; i++)
		{
			_bottomSticks[i] = new Stick(bottomSticks[i]);
		}

		paramStickSeqStep = new AudioParameter(audStickEnable, "FinalChargeStep", this);
	}

	void OnDestroy()
	{
		trigger.OnTriggerEnterEvent -= OnPlayerEnter;
		trigger.OnTriggerExitEvent -= OnPlayerExit;

		if (_ringMaterial != null!)
		{
			Destroy(_ringMaterial);
		}
		
		foreach (Stick stick in _topSticks)
		{
			if (stick.material != null!)
			{
				Destroy(stick.material);
			}
		}
		
		foreach (Stick stick in _bottomSticks)
		{
			if (stick.material != null!)
			{
				Destroy(stick.material);
			}
		}
	}

	void OnDisable()
	{
		// Clearing the inside flag stops input handling. StopCharge then unfreezes the player if
		// the device is disabled in the middle of a charge.
		_isPlayerInside = false;
		
		if (Globals.player != null!)
		{
			Globals.player.RemoveStompable(this);
		}
		
		StopCharge();
	}
	
	void Update()
	{
		PlayerInputHandler();

		// The ring glows while the player is inside or once the charge is full. With
		// transitionTime 0.1, a full fade takes 0.1 seconds, and the material is written only when
		// the value has changed.
		float progress = Mathf.MoveTowards(_ringProgress, _isPlayerInside || charge > 0.999f ? 1f : 0f, Time.deltaTime / transitionTime);
		if (progress != _ringProgress)
		{
			_ringProgress = progress;
			_ringMaterial.SetColor(EmissionColor, Color.LerpUnclamped(_initialRingColor, glowColor, _ringProgress));
		}

		UpdateSticks(_topSticks);
		UpdateSticks(_bottomSticks);
	}

	private void UpdateSticks(Stick[] sticks)
	{
		foreach (Stick stick in sticks)
		{
			float target = stick.enabled ? 1f : 0f;
			float progress = Mathf.MoveTowards(stick.progress, target, Time.deltaTime / transitionTime);
			stick.SetProgress(progress, glowColor);
		}
	}
	
	void OnPlayerEnter(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			_isPlayerInside = true;
			
			Globals.player.AddInsideStompable(this);
		}
	}

	void OnPlayerExit(Collider coll)
	{
		if (coll == Globals.player.collider)
		{
			_isPlayerInside = false;

			Globals.player.RemoveStompable(this);
		}
	}
	
	private void PlayerInputHandler()
	{
		if (!_isPlayerInside)
		{
			return;
		}
		
		// The button is read only while the player is inside the trigger.
		if (PlayerInput.GetWarpButton())
		{
			StartCharge();
		}

		if (PlayerInput.GetWarpButtonReleased())
		{
			StopCharge();
		}
	}

	private void StartCharge()
	{
		// This guard makes repeated button reports start the charge only once.
		if (isCharging)
		{
			return;
		}

		Globals.player.playerAnimation.SetStartWarpCharge();
		
		Globals.player.Freeze();

		if (startChargeRumble != null!)
		{
			RumbleManager.Rumble(startChargeRumble, gameObject, false);
		}

		Audio.Play(audChargeLoop, this);

		// The step parameter is set to the current number of lit sticks before the enable sound
		// plays.
		paramStickSeqStep.Set(_enabledSticksCount);
		Audio.Play(audStickEnable, this);
		
		isCharging = true;
	}

	private void StopCharge()
	{
		if (!isCharging)
		{
			return;
		}
		
		// Player and animation are null-checked here, so StopCharge can run from OnDisable without
		// a player present.
		if (Globals.player != null!)
		{
			if (Globals.player.playerAnimation != null!)
			{
				Globals.player.playerAnimation.SetStopWarpCharge();
			}

			Globals.player.UnFreeze();
		}
		
		isCharging = false;

		Audio.Stop(audChargeLoop, this);
		Audio.Stop(audStickEnable, this);
	}

	public void SetCharge(float value)
	{
		charge = Mathf.Clamp01(value);
		Globals.player.playerAnimation.SetChargeFrac(charge);

		// The number of lit sticks rounds up: with 8 top sticks, charge 0.3 gives ceil(2.4) = 3,
		// and any charge above 0 lights at least one. The top row's length sets the count for both
		// rows.
		int count = Mathf.CeilToInt(charge * _topSticks.Length);
		if (_enabledSticksCount == count)
		{
			return;
		}

		// A rising count updates the step parameter, and a falling count plays the disable sound.
		if (count > _enabledSticksCount)
		{
			paramStickSeqStep.Set(count);
		}

		if (count < _enabledSticksCount)
		{
			Audio.Play(audStickDisable, this);
		}
		
		_enabledSticksCount = count;
		for (int i = 0; i < _topSticks.Length; i++)
		{
			_topSticks[i].enabled = i < count;
		}
		
		for (int i = 0; i < _bottomSticks.Length; i++)
		{
			_bottomSticks[i].enabled = i < count;
		}
	}

	/// <summary>
	/// Holds one renderer's own material copy and blends its emission from the initial colour to
	/// the given colour.
	/// </summary>
	class Stick
	{
		public float progress { get; private set; }

		public bool enabled;

		public readonly Material material;
		private readonly Color initialColor;

		public Stick(Renderer stick)
		{
			material = new Material(stick.sharedMaterial);
			stick.sharedMaterial = material;

			initialColor = material.GetColor(EmissionColor);
		}

		public void SetProgress(float p, Color stickColor)
		{
			p = Mathf.Clamp01(p);
			
			// Skips the material write when the clamped value has not changed, so sticks at rest
			// cause no material updates.
			if (p == progress)
			{
				return;
			}

			progress = p;
			
			material.SetColor(EmissionColor, Color.LerpUnclamped(initialColor, stickColor, p));
		}
	}

	public bool ShowHover()
	{
		return _isPlayerInside;
	}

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
}
