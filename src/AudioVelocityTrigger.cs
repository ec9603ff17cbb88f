using FMODUnity;
using UnityEngine;

// This audio trigger plays a Global Events object event and sets its parameter from the player's speed
public class AudioVelocityTrigger : MonoBehaviour
{
    public string parameterName = "velocity";

    private int _globalParameterIndex;
    public AudioGlobalEvents.GlobalEventType globalEventType;

    private bool _playerIsInside;
    private bool _audioPlayed;

    // speeds for scaling the parameter
    private readonly float minSpeed = 10;
    /// <summary>
    /// The bounds are compared against sqrMagnitude, so they act as squared speeds: a clamp of
    /// 10..63 covers speeds of roughly 3.2 to 7.9.
    /// </summary>
    private readonly float maxSpeed = 63;
    private bool _playerIdleInZone;

    private AudioGlobalEvents audGlobals;

    private void Start()
    {
        // GetComponent GlobalEvents in AudioGlobals
        if (AudioGlobals.instance != null)
        {
            audGlobals = AudioGlobals.instance.GetComponent<AudioGlobalEvents>();

            // Get the global parameter index from the type
            _globalParameterIndex = audGlobals.GetIndexFromType(globalEventType);
        }

        var sphereCollider = GetComponent<SphereCollider>();
        if(sphereCollider != null)
        {
            return;
        }

        var capsuleCollider = GetComponent<CapsuleCollider>();
        if(capsuleCollider != null)
        {
            return;
        }

        var boxCollider = GetComponent<BoxCollider>();
    }

    // When player enter
    private void OnTriggerEnter(Collider other)
    {
        if (other == Globals.player.collider)
        {
            // Without the global events component nothing is played and the player is never marked
            // inside, so Update stays idle.
            if (audGlobals == null)
            {
                return;
            }

            _playerIsInside = true;

            audGlobals.PlayGlobalEvent(_globalParameterIndex, null);

            // The value passed is the squared velocity, matching the squared bounds of
            // NormalizedVelocity.
            float normVelocity = NormalizedVelocity(Globals.player.GetVelocity().sqrMagnitude);
            audGlobals.SetGlobalEventParameter(_globalParameterIndex, parameterName, normVelocity);

            _audioPlayed = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other == Globals.player.collider)
        {
            if (audGlobals == null)
            {
                return;
            }

            _playerIsInside = false;
            _audioPlayed = false;
            // All three flags are reset so a later entry starts again from the first-play path.
            _playerIdleInZone = false;
        }    
    }

    // WHILE ENTER AND EXIST!
    private void Update()
    {
        if(!_playerIsInside)
        {
            return;
        }

        if(_audioPlayed)
        {
            float playerVelocity = Globals.player.GetVelocity().sqrMagnitude;
            // Once the player has dropped below minSpeed, the first frame above it plays the event
            // again with the parameter scaled to 40%, and the idle flag is cleared here.
            if(_playerIdleInZone)
            {
                if (playerVelocity > minSpeed)
                {
                    audGlobals.PlayGlobalEvent(_globalParameterIndex, null);

                    float normVelocity = NormalizedVelocity(Globals.player.GetVelocity().sqrMagnitude);
                    audGlobals.SetGlobalEventParameter(_globalParameterIndex, parameterName, normVelocity * 0.4f);
                    _playerIdleInZone = false;
                }
            }
            else
            {
                // This branch only tracks whether the player has dropped below minSpeed; it never
                // touches the audio.
                if(playerVelocity < minSpeed)
                {
                    _playerIdleInZone = true;
                }
                else
                {
                    _playerIdleInZone = false;
                }
            }
        }
    }

    private float NormalizedVelocity(float vel)
    {
        // Maps a squared speed to 0..1 after clamping, for example 36.5 gives (36.5 - 10) / 53 =
        // 0.5; anything at or below 10 gives 0.
        return (Mathf.Clamp(vel, minSpeed, maxSpeed) - minSpeed) / (maxSpeed - minSpeed);
    }
}
