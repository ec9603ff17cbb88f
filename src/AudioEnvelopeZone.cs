/*
 * Drives a named global audio parameter with an AudioEnv envelope while the player is inside the
 * zone's trigger boxes. Child AudioEnvelopeZoneBox objects report entries and exits, which
 * PlayerEntered and PlayerExited count and, depending on the mode, use to activate the zone. Each
 * frame Update runs the envelope and registers its EnvZoneParameter with the
 * AudioEnvelopeZoneManager on the AudioGlobals object while it plays. It writes the envelope value
 * into that parameter and removes it when the envelope completes.
 */
using UnityEngine;

using FMODUnity;

public class AudioEnvelopeZone : MonoBehaviour {
    /*********************************************************************/
    /***                              VARIABLES                        ***/
    /*********************************************************************/

    public bool DrawGizmos = false;

    [Header ("Target Parameter")]
    [ParamRef]
    public string zoneParameter = null;

    [SpaceAttribute (30)]
    [HideInInspector]
    public AudioEnv zoneEnvelope = null;

    /// <summary>
    /// playOnce fires on the first entry only; playAfterInterval fires on entry once the interval
    /// after the last completion has passed; loop restarts on completion while the player stays
    /// inside.
    /// </summary>
    public enum PlayModes {
        playOnce,
        playAfterInterval,
        loop
    }

    [HideInInspector]
    public float interval = 5.0f;
    private bool _playerIsInside = false;
    private bool _zoneHasPlayed = false;
    private bool _zoneActivated = false;
    private bool _intervalRunning = false;
    private float _intervalCount;
    /// <summary>
    /// Number of child boxes currently touching the player, so overlapping boxes act as one zone.
    /// </summary>
    private int _activeTriggers = 0;

    [System.Serializable]
    public class EnvZoneParameter {
        public string parameterName = null;
        private AudioParameterGlobal _parameterRef;
        public int _index = 0;
        public float output;

        public void SetParameterRef (AudioParameterGlobal paramRef) {
            _parameterRef = paramRef;
        }

        public void SetValue(float v) {
            output = v;
        }
    }

    [HideInInspector]
    [SerializeField]
    private bool _named = false;

    [Header ("Mode")]
    [SpaceAttribute (10)]
    public PlayModes mode = PlayModes.playOnce;

    /// <summary>
    /// Editor hook that keeps at least one child box and renames the object after the parameter.
    /// </summary>
    void OnValidate () {
        if (GetNumberOfChildBoxes () < 1) {
            AddZoneBox ();
        }

        gameObject.name = "Audio Envelope Zone param: " + zoneParameter;
    }


    private AudioEnvelopeZoneManager _envManager;
    private EnvZoneParameter _envParam;

    void Awake () {
        // A parameter name shorter than two characters destroys the zone's object.
        if (zoneParameter.Length < 2) {
            Destroy(gameObject);
        }

        _envParam = new EnvZoneParameter ();
        _envParam.parameterName = zoneParameter;
    }

    // Use this for initialization
    void Start () {
        // Registration needs a child box and a manager on the AudioGlobals object; otherwise
        // _envManager stays null.
        if (GetNumberOfChildBoxes () >= 1) {
            if (AudioGlobals.instance.gameObject.GetComponent<AudioEnvelopeZoneManager>() != null) {
                _envManager = AudioGlobals.instance.gameObject.GetComponent<AudioEnvelopeZoneManager> ();
                _envParam._index = _envManager.AddParameter (zoneParameter);
            }
        }
    }

    // Update is called once per frame
    void Update () {
        //Interval
        if (_intervalRunning) {
            // Counts down whether or not the zone is active, so the interval also runs after the
            // player leaves.
            _intervalCount -= Time.deltaTime;
            if (_intervalCount < 0.0f) { _intervalRunning = false; }
        }

        if (!_zoneActivated) { return; }
        
        //Envelope
        if (!zoneEnvelope.IsRunning ()) {
            // A new run starts whenever the zone is activated and not running, which is also how
            // loop mode restarts after completion.
            zoneEnvelope.StartEnvelope ();
            _envManager.AddActiveEnvelopeZone(_envParam);
            _zoneHasPlayed = true;
        }

        _envParam.SetValue(zoneEnvelope.EvaluateEnvelope());
        
        // The zone stays active only while the envelope runs.
        _zoneActivated = zoneEnvelope.IsRunning ();

        // Runs on the frame the envelope finishes, since the zone is then deactivated unless loop
        // mode re-arms it.
        if (zoneEnvelope.IsComplete ()) {
            _envManager.RemoveActiveEnvelopeZone(_envParam);

            if (mode == PlayModes.playAfterInterval) {
                _intervalRunning = true;
                _intervalCount = interval;
            }

            if (mode == PlayModes.loop && _playerIsInside == true) {
                _zoneActivated = true;
            }
        }
    }

    public void PlayerEntered () {
        _activeTriggers++;
        // Only the first overlapping box's entry acts; later ones just raise the count.
        if (_activeTriggers > 1) { return; } 

        _playerIsInside = true;

        if (!_zoneActivated) {
            if (mode == PlayModes.playOnce && !_zoneHasPlayed) { _zoneActivated = true; _zoneHasPlayed = true; }

            if (mode == PlayModes.playAfterInterval) {
                if (!_intervalRunning) {
                    _zoneActivated = true;
                }
            }
        }

        // Loop mode activates on every first entry, even while a run is under way.
        if (mode == PlayModes.loop) {
            _zoneActivated = true;
        }
    }

    public void PlayerExited () {
        _activeTriggers--;
        // Inside stays true until every box has reported an exit.
        if (_activeTriggers <= 0) {
            _playerIsInside = false;
        }
    }

    public void AddZoneBox () {
        // Places the new box at the zone's origin; the box adds its own unit trigger collider in
        // Start.
        AudioEnvelopeZoneBox newBox = new GameObject ().AddComponent<AudioEnvelopeZoneBox> ();
        newBox.transform.parent = transform;
        newBox.transform.localPosition = Vector3.zero;
        newBox.name = "AudioEnvelopeZoneBox";
    }

    private int GetNumberOfChildBoxes () {
        int count = 0;

        foreach (Transform child in transform) {
            if (child.gameObject.GetComponent<AudioEnvelopeZoneBox> () != null) {
                count++;
            }
        }

        return count;
    }

    void OnDrawGizmosSelected () {
    }

    void OnDrawGizmos () {
    }
}
