/*
 * Each NewEvent call can play the next sound of a cycling sequence, the single event sound, and a
 * universe event when useEvent is set.
 */
using UnityEngine;

public class AudioAnimEventHandler : UniverseBehaviour
{
	[Header("General")]
	public AudioSourceController eventSound;
	public bool isFootsteps = false;

	[Header("Sequence")]
	public bool eventSequence = false;
	public AudioSourceController[] eventSoundSequence;

	[Header("Universe Event")]
	public UniverseEvent triggerEvent;
	public bool useEvent = false;

	int eventIdx;

	public void NewEvent()
	{
		if(eventSequence)
		{
			Audio.Play(eventSoundSequence[eventIdx], this);

			// Modulo wraps the index: with three sounds, calls play 0, 1, 2, 0, and so on.
			eventIdx = (eventIdx + 1) % eventSoundSequence.Length;
		}

		if(eventSound != null)
		{
			Audio.Play(eventSound, this);
		}

		if (this.useEvent)
		{
			UniverseEvent.Trigger(this.triggerEvent, this, "[unknown]");
		}
	}
}
