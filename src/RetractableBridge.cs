/*
 * Drives a bridge that extends and retracts in response to a pressure plate, a pair of pressure
 * plates, an orb switch or a bullet target. Start records the full length, subscribes the toggle
 * handlers and runs one toggle so the bridge animates into its starting state. OpenBridge and
 * RetractBridge only set the start values, targets, duration, curve and a negative timer for the
 * delay. FixedUpdate then advances the timer and drives everything else from one curve value:
 * collider sizes, shader parameters, ground tint and the stretch sound's progress and speed
 * parameters. The stretch sound starts only after the first animation has finished.
 */
using static Audio;
using UnityEngine;
using UnityEngine.Serialization;

public class RetractableBridge : MonoBehaviour
{
	[Header("Activation")]
	public PressurePlate pressurePlate;

	public PressurePlate pressurePlate_second;

	public OrbSwitch orbSwitch;

	public Gameplay.BulletAbilityBulletTarget bulletSwitch;

	[Header("Timings")]
	public float retractDuration;

	public float openDuration;

	private float _currentDuration;

	public float retractDelay;

	public float openDelay;

	[FormerlySerializedAs("animateCurve")]
	public AnimationCurve animateCurveOpen;

	public AnimationCurve animateCurveClose;

	private AnimationCurve _currentCurve;

	private float _timer;

	private float _initialWidth;

	[Header("Misc")]
	public bool hidePrototypeCollider;

	public Transform bridgeEndTransform;

	public Transform bridgeStartTransform;

	public GameObject bridgeSideCollider1;

	public GameObject bridgeSideCollider2;

	public GameObject bridgeEndCollider;

	public bool startRetracted;

	public GameObject groundCollider;

	private bool _animating;

	private bool _currentState;

	private Renderer _renderer;

	private MaterialPropertyBlock _materialPropertyBlock;

	public Color activeColor;

	public Color idleColor;

	private Color _currentColor;

	public Renderer bridgeRenderer;

	private MaterialPropertyBlock _bridgeMaterialBlock;

	public float _bridgeWidth = 5f;

	private float _bridgeLength;

	private float _currentBridgeMoveDirection;

	private float _bridgeExtendedLength;

	private float _bridgeERetractedLength;

	public float retractedLength = 2f;

	public float bridgeGraphicsLength;

	public float armStretchLerpSpeed = 3f;

	private float _currentBridgeGrowStart;

	private float _currentBridgeGrowTarget;

	private float _currentBridgeGrowValue;

	private float _currentBridgeLength;

	private float _clampedBridgeLength;

	private float _currentBridgeLengthTarget;

	private float _currentBridgeLengthStart;

	private Vector3 _groundColliderNormalScale;

	private Vector3 _groundColliderNormalPosition;

	private Vector3 _endWallColliderNormalScale;

	private Vector3 _endWallColliderNormalPosition;

	public AudioSourceController audStretch;

	private AudioParameter paramProgress;

	private AudioParameter paramSpeed;

	private bool audioWaitComplete;

	private float previousGrowValue;

	private float bridgeDistance;

	private float highestSpeedValue;

	private bool stretchAudIsPlaying;

	private void Start()
	{
		_materialPropertyBlock = new MaterialPropertyBlock();
		_bridgeMaterialBlock = new MaterialPropertyBlock();
		_renderer = groundCollider.GetComponent<Renderer>();
		_renderer.GetPropertyBlock(_materialPropertyBlock);
		_bridgeLength = bridgeEndTransform.localPosition.x;
		_groundColliderNormalScale = new Vector3(0f, 1f, _bridgeWidth);
		_groundColliderNormalPosition = new Vector3(0f, -0.5f, 0f);
		_endWallColliderNormalScale = new Vector3(0f, 5f, _bridgeWidth);
		_endWallColliderNormalPosition = new Vector3(0f, 2f, 0f);
		// A single plate is handled through its events here; when a second plate is assigned,
		// neither plate is subscribed and FixedUpdate polls both instead.
		if ((bool)pressurePlate && pressurePlate_second == null)
		{
			pressurePlate.plateDown += ToggleState;
			pressurePlate.plateUp += ToggleState;
		}
		if ((bool)orbSwitch)
		{
			orbSwitch.orbAttached += ToggleState;
			orbSwitch.orbDetached += ToggleState;
		}
		if ((bool)bulletSwitch)
		{
			bulletSwitch.OnBulletImpact += BulletHit;
		}
		// ToggleState flips this value before acting, so startRetracted true leads to
		// RetractBridge and false leads to OpenBridge.
		_currentState = startRetracted;
		bridgeStartTransform.gameObject.SetActive(false);
		bridgeEndTransform.gameObject.SetActive(false);
		if (hidePrototypeCollider)
		{
			_renderer.enabled = false;
		}
		// Runs before the audio parameters below exist, which works because audio is only touched
		// in FixedUpdate.
		ToggleState();
		paramProgress = new AudioParameter(audStretch, "progress", this);
		paramSpeed = new AudioParameter(audStretch, "filtered_speed", this);
	}

	private void BulletHit(Gameplay.Bullet bullet)
	{
		ToggleState();
	}

	/// <summary>
	/// Shared handler for plate, orb and bullet events: each call flips the state, so a down/up or
	/// attach/detach pair opens and then closes the bridge.
	/// </summary>
	private void ToggleState()
	{
		_currentState = !_currentState;
		if (_currentState)
		{
			OpenBridge();
		}
		else
		{
			RetractBridge();
		}
	}

	private void OpenBridge()
	{
		// A negative timer holds the animation in its delay: with openDelay 0.5 the curve input
		// stays below zero for the first 0.5 seconds.
		_timer = openDelay * -1f;
		_currentBridgeLengthStart = _currentBridgeLength;
		_currentBridgeLengthTarget = bridgeGraphicsLength;
		_currentDuration = openDuration;
		_animating = true;
		_currentColor = activeColor;
		_currentBridgeGrowStart = _currentBridgeGrowValue;
		_currentBridgeGrowTarget = 1f;
		_currentCurve = animateCurveOpen;
		// The arm direction is reset to fully extending only when the bridge starts from zero
		// grow; otherwise it keeps easing from its current value.
		if (_currentBridgeGrowValue == 0f)
		{
			_currentBridgeMoveDirection = 1f;
		}
	}

	private void RetractBridge()
	{
		_timer = retractDelay * -1f;
		_currentDuration = retractDuration;
		_animating = true;
		// Both directions flash activeColor, which FixedUpdate then fades toward idleColor.
		_currentColor = activeColor;
		_currentCurve = animateCurveClose;
		_currentBridgeGrowStart = _currentBridgeGrowValue;
		// The grow target is a fraction of the full graphics length, e.g. retractedLength 2 and
		// bridgeGraphicsLength 10 give 0.2.
		_currentBridgeGrowTarget = retractedLength / bridgeGraphicsLength;
		_currentBridgeLengthStart = _currentBridgeLength;
		_currentBridgeLengthTarget = retractedLength;
	}

	private void FixedUpdate()
	{
		// Two-plate mode: the bridge stays open only while both plates report a bot and retracts
		// as soon as either does not.
		if (pressurePlate != null && pressurePlate_second != null)
		{
			if (_currentState)
			{
				if (!pressurePlate.GetISBotOnPlateCounter() || !pressurePlate_second.GetISBotOnPlateCounter())
				{
					_currentState = !_currentState;
					RetractBridge();
				}
			}
			else if (!_currentState && pressurePlate.GetISBotOnPlateCounter() && pressurePlate_second.GetISBotOnPlateCounter())
			{
				_currentState = !_currentState;
				OpenBridge();
			}
		}
		if (!_animating)
		{
			return;
		}
		_timer += Time.deltaTime;
		Vector3 previousEndPosition = bridgeEndCollider.transform.localPosition;
		// Each segment starts from the values captured when it began, so reversing mid-way
		// continues from the current length instead of jumping.
		float progress = _currentCurve.Evaluate(_timer / _currentDuration);
		_currentBridgeLength = Mathf.Lerp(_currentBridgeLengthStart, _currentBridgeLengthTarget, progress);
		// The physical length is capped at the distance to the end marker captured in Start, even
		// if the graphics length is longer.
		_clampedBridgeLength = Mathf.Min(_currentBridgeLength, _bridgeLength);
		groundCollider.transform.localScale = _groundColliderNormalScale + Vector3.right * _clampedBridgeLength;
		// Ground collider spans from the origin to the current length, centred at half of it.
		groundCollider.transform.localPosition = _groundColliderNormalPosition + Vector3.right * _clampedBridgeLength / 2f;
		// The end wall fills the gap up to the full length, e.g. full length 10 and clamped 4 give
		// a wall 6 wide centred at 4 + 3 = 7, covering 4 to 10; the next line reads the scale just
		// set here, so the two must stay in this order.
		bridgeEndCollider.transform.localScale = _endWallColliderNormalScale + Vector3.right * (_bridgeLength - _clampedBridgeLength);
		bridgeEndCollider.transform.localPosition = _endWallColliderNormalPosition + Vector3.right * (_clampedBridgeLength + bridgeEndCollider.transform.localScale.x / 2f);
		bridgeRenderer.GetPropertyBlock(_bridgeMaterialBlock);
		_currentBridgeGrowValue = Mathf.Lerp(_currentBridgeGrowStart, _currentBridgeGrowTarget, progress);
		// Eases toward +1 while opening (target 1) and toward a negative value while retracting,
		// e.g. target 0.2 gives 0.2 * 2 - 1 = -0.6, at a rate set by armStretchLerpSpeed.
		_currentBridgeMoveDirection = Mathf.Lerp(_currentBridgeMoveDirection, _currentBridgeGrowTarget * 2f - 1f, Time.deltaTime * armStretchLerpSpeed);
		_bridgeMaterialBlock.SetFloat("_BridgeGrow", _currentBridgeGrowValue);
		_bridgeMaterialBlock.SetFloat("_ArmReachAmount", _currentBridgeMoveDirection);
		bridgeRenderer.SetPropertyBlock(_bridgeMaterialBlock);
		// Lerps from the already faded colour each step, so the tint approaches idleColor faster
		// than progress alone would suggest.
		_currentColor = Color.Lerp(_currentColor, idleColor, progress);
		_materialPropertyBlock.SetColor("_BaseColor", _currentColor);
		_renderer.SetPropertyBlock(_materialPropertyBlock);
		// The end wall is disabled once the bridge reaches full length and its width drops to
		// zero.
		bridgeEndCollider.SetActive(bridgeEndCollider.transform.localScale.x > 0f);
		// Only grow values inside 0 to 1 are sent to the progress parameter; curve overshoot is
		// ignored.
		if (_currentBridgeGrowValue >= 0f && _currentBridgeGrowValue <= 1f)
		{
			Mathf.Abs(_currentBridgeGrowValue - previousGrowValue);
			paramProgress.Set(_currentBridgeGrowValue);
			previousGrowValue = _currentBridgeGrowValue;
		}
		Vector3 endPosition = bridgeEndCollider.transform.localPosition;
		float distance = (previousEndPosition - endPosition).magnitude;
		// Speed is the end wall's per-step movement times 10, clamped to 0 to 1, e.g. 0.05 units
		// gives 0.5; near-still and very large jumps are skipped.
		if (distance < 1f && distance > 0.01f)
		{
			float speed = Mathf.Clamp(distance * 10f, 0f, 1f);
			paramSpeed.Set(speed);
		}
		// The animation ends only when the curve output reaches 1, so a close or open curve that
		// never reaches 1 keeps this running.
		if (progress >= 1f)
		{
			_animating = false;
			// Set on the first completion, so the animation started from Start plays no stretch
			// sound.
			audioWaitComplete = true;
			if (stretchAudIsPlaying)
			{
				paramSpeed.Set(0f);
				Audio.Stop(audStretch, this);
				stretchAudIsPlaying = false;
			}
		}
		else
		{
			if (!audioWaitComplete)
			{
				return;
			}
			if (!stretchAudIsPlaying)
			{
				Audio.Play(audStretch, this);
				stretchAudIsPlaying = true;
			}
		}
	}
}
