/*
 * One pipe segment of a multi-segment toilet route. Play starts the named animation state and
 * shows the bot holder; Update keeps the exit graphics on the exit point and finishes once the
 * holder comes within 0.1 of it. AnimationDone then hides the holder and calls onDone, which the
 * sequence uses to move to the next segment.
 */
using System;
using Gameplay;
using UnityEngine;

public class RobotToiletPathSegment : MonoBehaviour
{
	public string playAnimationString = "Path01";

	public Action onDone;

	public Transform exitTransform;

	private Animator _animator;

	private bool _playing;

	public Transform botHolder;

	public Transform pipeGFXExit;

	private bool _exitConnected;

	public bool ExitConnected => _exitConnected;

	private void Start()
	{
		TryGetComponent<Animator>(out _animator);
		botHolder.gameObject.SetActive(false);
	}

	public void Play(OrbBot orbBot)
	{
		_playing = true;
		_animator.Play(Animator.StringToHash(playAnimationString));
		botHolder.gameObject.SetActive(true);
	}

	public void AnimationDone()
	{
		// The playing flag limits onDone to once per Play, whether the finish comes from Update or
		// from an outside call.
		if (_playing)
		{
			_playing = false;
			_animator.StopPlayback();
			botHolder.gameObject.SetActive(false);
			onDone?.Invoke();
		}
	}

	private void Update()
	{
		pipeGFXExit.position = exitTransform.position;
		if (_playing && Vector3.Distance(botHolder.position, exitTransform.position) < 0.1f)
		{
			AnimationDone();
		}
	}

	public void SetExitConnected(bool state)
	{
		_exitConnected = state;
	}
}
