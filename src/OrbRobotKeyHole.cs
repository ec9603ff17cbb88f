/*
 * Runs a socket that a robot docks into. The trigger sends an OrbBot that enters to this receiver;
 * the bot calls ReceiveRobot when it arrives; an attach gradient then plays until attachDuration
 * passes, and the finished event fires. Until then, Update pulses the emission through
 * openingGradient, slowly before the trigger and faster after it, plays the blink sound once per
 * cycle and, after the trigger, shrinks the light sphere. LoadCompleted and SetLoad_OrbBotReceived
 * put the socket straight into its finished state. One MaterialPropertyBlock is reused for the
 * base mesh, the blobs and the sphere.
 */
using Gameplay;
using UnityEngine;

public class OrbRobotKeyHole : MonoBehaviour, IRobotReceiver
{
	public float attachDuration = 1f;
	public float blinkAudioThreshold = 0.96f;

	public CollisionEvents triggerForRobot;
	public bool onlyTriggerOnce;
	public bool robotShouldWaitForPlayer;
	public Transform robotDockTarget;
	public Transform robotAttachTarget;
	public Animator socketAnimator;
	public KeyHoleType keyHoleType;
	public bool transporterLeftSide;

	public Color baseColor;
	public Color emissionColorDim;
	public Gradient openingGradient;
	public Gradient attachingGradient;
	public Renderer baseMeshRenderer;
	public Renderer[] blobRenderers;
	public Transform jeppesExtraLightSphere;

	// Events
	public delegate void OrbRobotKeyHoleEvent(OrbBot orbBot);

	public event OrbRobotKeyHoleEvent botAttachedEvent;

	public event OrbRobotKeyHoleEvent transformToOrbContainerFinishedEvent;
	public event OrbRobotKeyHoleEvent botStartAttachEvent;
	public event OrbRobotKeyHoleEvent botGoToReceiverEvent;

	/// <summary>
	/// Set by ReceiveRobot. The attach timer only runs once this is true.
	/// </summary>
	private bool _didReceiveRobot;
	private float _timer;
	private float _gradientTimer;
	private bool _triggerUsed;
	private OrbBot _orbBotReceived;
	private MaterialPropertyBlock _materialBlock;
	/// <summary>
	/// Once true, Update does nothing more.
	/// </summary>
	private bool _allFinished;

	public enum KeyHoleType
	{
		Ground,
		Transporter
	}

	public AudioSourceController audBlink;
	private bool hasBlinked;

	private void Start()
	{
		if (triggerForRobot != null)
		{
			triggerForRobot.OnTriggerEnterEvent += TriggerForRobotOnOnTriggerForRobotEnterEvent;
		}

		_materialBlock = new MaterialPropertyBlock();
		_materialBlock.SetColor("_BaseColor", baseColor);
		_materialBlock.SetColor("_EmissionColor", emissionColorDim);
		baseMeshRenderer.SetPropertyBlock(_materialBlock);

		for (int i = 0; i < blobRenderers.Length; i++)
		{
			blobRenderers[i].SetPropertyBlock(_materialBlock);
		}

		// The block keeps the dim emission set above, and from here on it also keeps this
		// transparent black _BaseColor for every later SetPropertyBlock call.
		Color jeppesExtraLightSphereTransparent = Color.black;
		jeppesExtraLightSphereTransparent.a = 0f;
		_materialBlock.SetColor("_BaseColor", jeppesExtraLightSphereTransparent);
		jeppesExtraLightSphere.GetComponentNoAlloc<Renderer>().SetPropertyBlock(_materialBlock);

		// Keeps the socket animation's state across disable and enable.
		socketAnimator.keepAnimatorStateOnDisable = true;
	}

	public void LoadCompleted()
	{
		_allFinished = true;

		if (jeppesExtraLightSphere)
		{
			jeppesExtraLightSphere.localScale = Vector3.zero;
		}

		// The same colour the attach animation shows when _timer reaches attachDuration.
		_materialBlock.SetColor("_EmissionColor", attachingGradient.Evaluate(attachDuration));
		// Index 1 applies the block only to the base mesh's second material.
		baseMeshRenderer.SetPropertyBlock(_materialBlock, 1);

		for (int i = 0; i < blobRenderers.Length; i++)
		{
			blobRenderers[i].SetPropertyBlock(_materialBlock);
		}
	}

	public void SetLoad_OrbBotReceived(OrbBot orbBot)
	{
		_orbBotReceived = orbBot;
	}

	/// <summary>
	/// Returns null until a bot has been received or loaded.
	/// </summary>
	public Orb GetOrb()
	{
		if (_orbBotReceived != null)
		{
			return _orbBotReceived.orbContainer.GetOrb();
		}

		return null;
	}

	public OrbBot GetOrbBot()
	{
		return _orbBotReceived;
	}

	private void TriggerForRobotOnOnTriggerForRobotEnterEvent(Collider coll)
	{
		if (onlyTriggerOnce && _triggerUsed)
		{
			return;
		}

		OrbBot orbBot = coll.GetComponentInParent<OrbBot>();
		if (orbBot == null)
		{
			return;
		}

		// A bot already heading to a receiver is left alone, so entering the trigger again doesn't
		// send it a second time.
		if (orbBot.IsInGoToReceiverState())
		{
			return;
		}

		orbBot.GotoReceiver(this, keyHoleType, robotShouldWaitForPlayer);

		// Set whether or not onlyTriggerOnce is on, because it also speeds up the pulse and starts
		// the sphere shrinking.
		_triggerUsed = true;

		if (botGoToReceiverEvent != null)
		{
			botGoToReceiverEvent(orbBot);
		}
	}

	public Vector3 GetRobotDockPosition()
	{
		return robotDockTarget.position;
	}

	public Vector3 GetAttachPosition()
	{
		return robotAttachTarget.position;
	}

	public void ReceiveRobot(OrbBot robot)
	{
		_orbBotReceived = robot;

		_didReceiveRobot = true;

		if (botAttachedEvent != null)
		{
			botAttachedEvent(robot);
		}
	}

	public void StartAttachRobotEvent(OrbBot robot)
	{
		if (botStartAttachEvent != null)
		{
			botStartAttachEvent(robot);
		}
	}

	private bool transformToOrbContainerFinished;

	public bool GetTransformToOrbContainerFinished()
	{
		return transformToOrbContainerFinished;
	}

	private void Update()
	{
		if (_allFinished)
		{
			return;
		}

		float m = 0.35f;
		if (_triggerUsed)
		{
			m = 1f;
		}

		_gradientTimer += Time.deltaTime * m;
		// One pulse cycle per 0.5 of accumulated time. Before the trigger the timer grows at 0.35
		// per second, so a cycle takes about 1.43 seconds; after it, 0.5 seconds.
		float gradientTimer2 = Mathf.Repeat(_gradientTimer * 2f, 1f);
		_materialBlock.SetColor("_EmissionColor", openingGradient.Evaluate(gradientTimer2));
		// A latch that plays the sound once when the phase passes blinkAudioThreshold, then
		// re-arms when the phase wraps back to 0.5 or less.
		if (!hasBlinked)
		{
			if (gradientTimer2 >= blinkAudioThreshold)
			{
				Audio.Play(audBlink, this);
				hasBlinked = true;
			}
		}
		else if (gradientTimer2 <= 0.5f)
		{
			hasBlinked = false;
		}

		baseMeshRenderer.SetPropertyBlock(_materialBlock, 1);

		for (int i = 0; i < blobRenderers.Length; i++)
		{
			blobRenderers[i].SetPropertyBlock(_materialBlock);
		}

		jeppesExtraLightSphere.GetComponentNoAlloc<Renderer>().SetPropertyBlock(_materialBlock);

		if (!_triggerUsed)
		{
			return;
		}

		if (jeppesExtraLightSphere)
		{
			// Shrinks by a distance of 1 per second, so from unit scale (length √3) it reaches
			// zero after about 1.73 seconds.
			jeppesExtraLightSphere.localScale = Vector3.MoveTowards(jeppesExtraLightSphere.localScale, Vector3.zero, Time.deltaTime);
		}

		if (_didReceiveRobot)
		{
			_timer += Time.deltaTime;

			// This overrides the opening pulse colour written earlier in the same frame.
			_materialBlock.SetColor("_EmissionColor", attachingGradient.Evaluate(_timer));
			baseMeshRenderer.SetPropertyBlock(_materialBlock, 1);

			for (int i = 0; i < blobRenderers.Length; i++)
			{
				blobRenderers[i].SetPropertyBlock(_materialBlock);
			}

			// Setting both flags stops Update from the next frame on and lets
			// GetTransformToOrbContainerFinished report true.
			if (_timer > attachDuration)
			{
				_allFinished = true;
				transformToOrbContainerFinished = true;

				if (transformToOrbContainerFinishedEvent != null)
				{
					transformToOrbContainerFinishedEvent.Invoke(_orbBotReceived);
				}
			}
		}
	}

	private void OnDrawGizmosSelected()
	{
		Gizmos.DrawWireSphere(robotDockTarget.position, 0.5f);
	}
}
