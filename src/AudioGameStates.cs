using UnityEngine;
using FMOD.Studio;

public class AudioGameStates : UniverseBehaviour
{

    private void Awake ()
    {
		// Holds this object asleep until the scenes have loaded, so Start does not run before the
		// loaded state can be looked up.
		SceneActivator.SleepUntilScenesLoaded ( this, null );
	}

	private void Start ()
	{
		StartEventForCurrentState ();
	}

	/// <summary>
	/// Runs only when the audio system exists and debug is enabled, and does nothing when no
	/// matching event is found.
	/// </summary>
	private void StartEventForCurrentState ()
	{
		AudioSystem aSystem = AudioSystem.instance;
		if ( aSystem != null ) {
			if ( aSystem.debugEnabled ) {
				// find the LoadGameStateSystem script in the scene
				var loadGameStateSys = Object.FindObjectOfType<LoadGameStateSystem>();
				if (loadGameStateSys != null) {
					// cache the current game state enum and get it converted into a string, plus an int for the enum value
					var currentGameState = loadGameStateSys.debugGameState;
					string gameStateString = currentGameState.ToString ();
					int gameStateCode = (int)currentGameState;

					// use the string and the enum int to build the FMOD event path of an equivalent system-specific event
					string eventPath = string.Format ("event:/load_states/{0:D3}-{1}", gameStateCode, gameStateString);

					// look up the event description in FMOD using the above event path
					EventDescription description;
					if ( aSystem.TryGetEventDescription(eventPath, out description) ) {
						// create the one-shot event instance from the description
						EventInstance instance;
						// The instance is started but never released or stored.
						if ( Audio.CheckError ( description.createInstance ( out instance ), this ) ) {
							instance.start ();
						}					
					}
				}			
				
			}
		}
	}

}
