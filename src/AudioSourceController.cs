/*
 * Plays one FMOD Studio event for a game object through a small pool of preallocated event
 * instances. Init resolves the event description and hooks the play and stop universe events, and
 * CreateInstances and InitInstances then fill the pool. Callers request playback with
 * SchedulePlay, SchedulePlayAt or ScheduleStop, which only set flags. UpdateSource, called each
 * frame by the owner, pushes 3D attributes to playing instances and then turns those flags into
 * PreparePlayback or Stop. PreparePlayback starts nothing unless state is Ready; it applies
 * distance culling and a time throttle, then picks an instance by round robin or by the first
 * stopped slot.
 */
using Unity.Mathematics;
using UnityEngine;

using FMOD;
using FMODUnity;
using FMOD.Studio;


public class AudioSourceController : UniverseBehaviour, IEventInstanceController
{
	/// <summary>
	/// Selects how PreparePlayback picks a pool slot. None is stored by ScheduleStop; if it reaches
	/// PreparePlayback, neither branch there matches it and nothing starts.
	/// </summary>
	public enum PlayMode
	{
		None = 0,
		// Play the next event slot in a round robin fashion, if the time difference is large enough
		RoundRobin,
		// Tries to find an available event slot. First slot that isn't playing is used.
		CheckForAvailable,
	}

	/// <summary>
	/// Lifecycle of the controller. Only Ready lets PreparePlayback, isPlaying and StopIfPlaying
	/// act, and StopIfPlaying moves Ready to one of the two Disabled values.
	/// </summary>
	public enum State
	{
		Uninitialized = 0,
		EventFound,
		InitFailed,
		SampleLoadError,
		LoadingSamples,
		SamplesLoaded,
		InstancesCreated,
		Ready,
		DisabledWhilePlaying,
		DisabledWhileStopped,
		UnloadingSamples,
		SamplesUnloaded,
		UnknownError,
	}

	/// <summary>
	/// Per-slot bookkeeping kept in evtInstances. Because it is a struct, code that changes a slot
	/// writes through evtInstances[i] rather than through a local copy.
	/// </summary>
	internal struct EvtInstanceState
	{
		public enum TransformUpdateMode
		{
			AutoUpdate = 0,
			Fixed,
		}

		/// <summary>
		/// AutoUpdate slots take their position from GetAudioTransform on each UpdateSource while
		/// playing. Fixed slots keep the scheduled3DAttrib they were given when started.
		/// </summary>
		public TransformUpdateMode transformUpdateMode;
		public EventInstance instance;
		/// <summary>
		/// Set when the slot is started and cleared by Stop or InitEventInstance. This lets
		/// StopIfPlaying skip querying slots that were never started.
		/// </summary>
		public bool maybePlaying;
	}

	/// <summary>
	/// Parameter description cached for the detailed debug text, with a display name that gets a
	/// "&gt; " prefix for "mus-part-" parameters.
	/// </summary>
	private struct CachedDebugParameter
	{
		public PARAMETER_DESCRIPTION desc;
		public string name;
	}

	// Tweakables
	// API
	[Header("Basics")]
	public EventReference audioEvt;     // The event prefab to use

	/// <summary>
	/// Size of the instance pool. It is also the bound of many per-slot loops and the modulus of
	/// the round robin index.
	/// </summary>
	[Range(1, 8)]
	public int preallocatedInstances = 1;

	public bool playOnStart = false;    // Will set up everything required to play the audio and play it automatically during start

    public bool useUnscaledTime;

	public float eventTimeOut = 0.02f; // For events that are played every frame (once per frame is automatic so the minimum time has to be < 1/30s on a 30 FPS system), this class handles it so that the caller doesn't have to

    /// <summary>
    /// When set, a successful Init registers handlers that route through Audio.Play or Audio.Stop
    /// with this controller.
    /// </summary>
    public UniverseEvent playOnEvent = null;
    public UniverseEvent stopOnEvent = null;

    public bool isStatic = false;

	[Header("Culling")]

	[Range(20.0f, 100.0f)]
	public float cullDistance = 50;
	/// <summary>
	/// Culling is applied only when this is set; cullDistance alone has no effect.
	/// </summary>
	public bool distanceCulling;

	[Header("Follow")]
	public bool followPlayer = false;

	/// <summary>
	/// Used as the audio position when set and followPlayer is off; otherwise the object's own
	/// transform is used.
	/// </summary>
	public Transform transformToFollow;

	[Header("Components")]
	public AudioMaterialSelector materialSelector;
	public AudioSetEnvelopeParameter setEnvelopeParameter;

    [Space]
	public bool disallowPlay = false; // If set, the result of Play*() calls will be ignored

    /// <summary>
    /// When set, OnDisable keeps the source registered while any instance is still playing.
    /// </summary>
    public bool ignoreCulling = false;

	[Header("Debug")]
	public bool debug = false;

    public bool noUniverse = false; // True if should not consider universe(warp) when displaying debug messages.

    private State _state;

	public bool isOneShot { get { return isOneShot_; } }
	public bool isValid { get { return eventDescription.isValid(); } }
    public bool isReady { get { return (state == State.Ready); } }

	public EventDescription evtDesc { get { return eventDescription; } }

    bool IEventInstanceController.isActiveAndEnabled { get { return base.isActiveAndEnabled; } }

    public string GetEventName()
    {
        return audioEvt.Path;
    }

    public State state
    {
        get { return _state; }
        set {
            if (_state != value)
            {
                _state = value;
            }
        }
    }

    /// <summary>
    /// Pending requests set by the Schedule methods and consumed in UpdateSource. A play or stop
    /// therefore takes effect on the next UpdateSource, not at the call.
    /// </summary>
    private bool playScheduled = false;
    private bool stopScheduled = false;

    private bool playScheduledAtPosition = false;
    private PlayMode playModeScheduled       = PlayMode.None;
    /// <summary>
    /// 3D attributes given to SchedulePlayAt. They are applied once to the started instance in
    /// Fixed mode.
    /// </summary>
    private ATTRIBUTES_3D scheduled3DAttrib;

    /// <summary>
    /// Becomes true once any slot is started in AutoUpdate mode, which enables the per-instance
    /// attribute loop in UpdateSource.
    /// </summary>
    private bool anInstanceNeedsTransformUpdate;
    private bool hasDebugBeenRegistered;
    private EventDescription eventDescription;
    /// <summary>
    /// Next slot for RoundRobin; it stays between 0 and preallocatedInstances minus 1.
    /// </summary>
    private int nextEvtInstanceRoundRobinIdx;
    private string eventNameShort;
    [System.NonSerialized]
    private string shortNameCached;
    private bool isOneShot_;
    private EvtInstanceState[] evtInstances;
    private CachedDebugParameter[] dbgParamDesc;
    /// <summary>
    /// Time of the last accepted play, in scaled or unscaled seconds depending on useUnscaledTime.
    /// The value -1 lets the first request pass the throttle.
    /// </summary>
    private float lastEventTime = -1f;
    /// <summary>
    /// -1 means the debug parameter descriptions have not been read yet; ToDebugStringDetailed
    /// fills them on first use.
    /// </summary>
    private int dbgParamCount = -1;

    /// <summary>
    /// Separators used by Init to cut the event path into parts for eventNameShort.
    /// </summary>
    private static char[] delimiterChars = { ' ', '\'', ':' };

    void OnEnable()
	{
        AudioGlobals.RegisterAudioSource(this);
	}

    void OnDisable()
    {
        // A playing source with ignoreCulling stays registered with AudioGlobals even while
        // disabled.
        if(ignoreCulling && isPlaying())
        {
            return;
        }

        AudioGlobals.UnRegisterAudioSource(this);
    }

	void OnDestroy()
	{
        // Releases each pooled instance and clears its handle, so later isValid checks on it fail.
        if(evtInstances != null)
        {
            for (int i = 0; i < preallocatedInstances; ++i)
            {
                evtInstances[i].instance.release();
                evtInstances[i].instance.clearHandle();
            }
        }
   }

    /// <summary>
    /// Must succeed before CreateInstances, which creates instances from the eventDescription set
    /// here. Returns false if no event is assigned or its description is invalid. Debug
    /// registration still runs when no event is assigned, but is skipped when the description is
    /// invalid, because that branch returns early.
    /// </summary>
    public bool Init()
    {
        bool result = false;

        if (!audioEvt.IsNull) // There is an assigned event to play
        {
            // Get the event description
            AudioSystem audioSystem = AudioGlobals.instance.system;
    		eventDescription = audioSystem.GetEventDescription(audioEvt, this);

    		if (eventDescription.isValid())
            {
                string path;
                eventDescription.getPath(out path);

                // For example, "event:/ui/pop_up" splits on ':' into two parts. Since there are
                // fewer than three parts, the full path becomes the short name.
                string[] pathParts = path.Split(delimiterChars);
                if(pathParts.Length >= 3)
                {
                    eventNameShort = pathParts[2];
                }
                else
                {
                    eventNameShort = path;
                }

                // Cache whether it is one shot or not, so that it won't have to stop previous plays next time
				Audio.CheckError(eventDescription.isOneshot(out isOneShot_), this);

                result = true;
    		}
            else
            {
                return false;
            }

            if (playOnEvent != null)
            {
                playOnEvent.TryAddHandler((src, evtId) => Audio.Play(this, this));
            }

            if (stopOnEvent != null)
            {
                stopOnEvent.TryAddHandler((src, evtId) => Audio.Stop(this, this));
            }
        }


		// Registration happens once per controller. With noUniverse, or when no universe
		// controller is found, it goes to the global debug list.
		if (debug && !hasDebugBeenRegistered)
        {
            if(noUniverse)
            {
                AudioGlobals.instance.RegisterDebugAudioSource(this);
            }
            else
            {
                AudioUniverseController auc = AudioGlobals.instance.GetAudioUniverseController(gameObject);

                if (auc != null)
                {
                    auc.RegisterDebugAudioSource(this);
                } else { // Not part of a universe
                    AudioGlobals.instance.RegisterDebugAudioSource(this);
        	    }
            }

            hasDebugBeenRegistered = true;
		}

        return result;
    }

	// Should be called while in Loading state or SamplesLoaded state
    public LOADING_STATE UpdateSampleLoadingState()
    {
        LOADING_STATE state;
        // FMOD errors go to Audio.CheckError, and the out value is returned regardless.
        Audio.CheckError(eventDescription.getSampleLoadingState(out state));
        return state;
    }

    /// <summary>
    /// With preallocatedInstances at 0 no array is created and evtInstances stays null, so later
    /// accepted play requests only advance lastEventTime.
    /// </summary>
    public void CreateInstances()
    {
        // Create event instances
		if(preallocatedInstances > 0)
		{
			evtInstances = new EvtInstanceState[preallocatedInstances];

			for (int i = 0; i < preallocatedInstances; ++i)
			{
				CreateEventInstance(ref evtInstances[i]);
			}
		}
    }

	/// <summary>
	/// Requires CreateInstances to have run, since it indexes evtInstances for each slot. With
	/// playOnStart it only schedules a round robin play; the sound starts on a later UpdateSource
	/// once state is Ready.
	/// </summary>
	public void InitInstances()
	{
		for (int i = 0; i < preallocatedInstances; ++i)
		{
			InitEventInstance(ref evtInstances[i]);
		}

        if (materialSelector != null)
        {
            materialSelector.Init(this);
        }

        if (setEnvelopeParameter != null)
        {
            setEnvelopeParameter.Init(eventDescription);
        }

        if (playOnStart)
        {
            SchedulePlay(PlayMode.RoundRobin);
        }
	}

	/// <summary>
	/// Squared distances avoid a square root. With cullDistance 50 the limit is 2500, so a player
	/// 60 units away (3600) is culled and one 40 units away (1600) is not.
	/// </summary>
	public bool IsCulledOut(Vector3 playerPos)
	{
		if (distanceCulling)
		{
			Vector3 soundPos = GetAudioTransform().position;

			float playerDistSq = (playerPos - soundPos).sqrMagnitude;
			float cullDistSq = cullDistance * cullDistance;

			return playerDistSq > cullDistSq;
		}

		return false;
	}

	/// <summary>
	/// Per-frame step. It first refreshes 3D attributes and envelope parameters of playing slots,
	/// then resolves pending play and stop requests.
	/// </summary>
	public void UpdateSource()
	{
		if (!eventDescription.isValid())
            return;

        if(preallocatedInstances > 0 && evtInstances == null)
        {
            DebugDump(string.Format("UpdateSource: preallocatedInstances = {0} but evtInstances == null", preallocatedInstances));
            return;
        }

        // The envelope component has its parameters refreshed each frame, so the loop runs for it
        // even when no slot uses AutoUpdate.
        bool doingWork = setEnvelopeParameter != null;

        // Update the instances that are flagged as "TransformUpdate.AutoUpdate"
        if (anInstanceNeedsTransformUpdate | doingWork)
        {
            // Computed at most once per call and shared by every AutoUpdate slot, since they all
            // follow the same transform.
            System.Nullable<ATTRIBUTES_3D> attrib = null;

            for (int i = 0; i < preallocatedInstances; ++i)
            {
                EvtInstanceState evtInstanceState = evtInstances[i];
                EventInstance instance = evtInstanceState.instance;

                PLAYBACK_STATE playbackState = PLAYBACK_STATE.STOPPED;

                bool isValid = instance.isValid();

                if (isValid)
                {
                    instance.getPlaybackState(out playbackState);
                }

                // Stopped or invalid slots are skipped, so their attributes and envelope
                // parameters keep their last values.
                if (isValid && (playbackState == PLAYBACK_STATE.PLAYING || playbackState == PLAYBACK_STATE.STARTING))
                {
                    if (evtInstanceState.transformUpdateMode == EvtInstanceState.TransformUpdateMode.AutoUpdate)
                    {
                        if (!attrib.HasValue)
                        {
                            Transform trans = GetAudioTransform();
                            attrib = RuntimeUtils.To3DAttributes(trans);
                        }

                        Audio.CheckError(instance.set3DAttributes(attrib.Value), this);
					}

                    if (setEnvelopeParameter != null)
                    {
                        setEnvelopeParameter.UpdateParameters(instance);
                    }
                }
            }
        }

        // A play and a stop both pending at the same UpdateSource cancel each other, and nothing
        // is started or stopped.
        if (playScheduled && stopScheduled)
        {
            playScheduled = false;
            playScheduledAtPosition = false;

            stopScheduled = false;
        }
        else if (playScheduled)
        {
            // SchedulePlayAt marks the play as positioned, which pins the started slot to the
            // scheduled attributes instead of following the transform.
            EvtInstanceState.TransformUpdateMode transformUpdateMode = EvtInstanceState.TransformUpdateMode.AutoUpdate;

            if(playScheduledAtPosition)
            {
                transformUpdateMode = EvtInstanceState.TransformUpdateMode.Fixed;
            }

            PreparePlayback(transformUpdateMode, playModeScheduled);
        }
        else if(stopScheduled)
        {
            Stop();
        }
    }

    /// <summary>
    /// Records a positioned play for the next UpdateSource. Position, velocity and orientation are
    /// converted to FMOD vectors now and applied only when the slot starts.
    /// </summary>
    public void SchedulePlayAt(Vector3 pos, Vector3 velocity, Vector3 forward, Vector3 up, PlayMode playMode)
    {
        playScheduled = true;
        playScheduledAtPosition = true;

        playModeScheduled = playMode;

        scheduled3DAttrib.position = RuntimeUtils.ToFMODVector(pos);
        scheduled3DAttrib.velocity = RuntimeUtils.ToFMODVector(velocity);
        scheduled3DAttrib.forward  = RuntimeUtils.ToFMODVector(forward);
        scheduled3DAttrib.up       = RuntimeUtils.ToFMODVector(up);
    }

    public void SchedulePlay(PlayMode playMode)
    {
        if(disallowPlay)
        {
            return; // Calls to play will be ignored
        }

        playScheduled = true;
        playModeScheduled = playMode;
    }

    public void SchedulePlay()
    {
        if(disallowPlay)
        {
            return; // Calls to play will be ignored
        }

        playScheduled = true;
        playModeScheduled = PlayMode.RoundRobin;
    }

    /// <summary>
    /// If a play is also pending when UpdateSource runs, both requests are dropped.
    /// </summary>
    public void ScheduleStop()
    {
        stopScheduled = true;

        playModeScheduled = PlayMode.None;
    }

    [System.Obsolete("Please use Audio.Play(mySound, this) instead of mySound.PlayInternal.", false)]
    public void PlayInternal()
	{
		// Just call play with default settings - its the same thing basically..
		PreparePlayback(EvtInstanceState.TransformUpdateMode.AutoUpdate, PlayMode.RoundRobin);
	}

    /// <summary>
    /// Early returns for a non-Ready state, a missing pool, culling or a missing AudioSystem leave
    /// playScheduled set, so UpdateSource tries again next frame. A throttled request still reaches
    /// the end and clears the flags, so it is dropped rather than delayed.
    /// </summary>
    internal void PreparePlayback(EvtInstanceState.TransformUpdateMode transformUpdateMode, PlayMode playMode)
    {
        if (state != State.Ready)
        {
            DebugDump(string.Format("PreparePlayback: state = {0}", state));
            return;
        }

        if (preallocatedInstances > 0 && evtInstances == null)
        {
            DebugDump(string.Format("PreparePlayback: preallocatedInstances = {0} but evtInstances == null", preallocatedInstances));
			return;
        }

        if(IsCulledOut(Globals.player.transform.position))
        {
            return;
        }

		// Throttle so we don't play too often

		// Get the minimum time required before we allow a new effect
        float time;
		if (useUnscaledTime)
		{
			time = Time.unscaledTime;
		}
		else
		{
			time = Time.time;
		}

        if ((AudioSystem.instance == null))
            return;

        EvtInstanceState instState;

		// Throttle example: with lastEventTime 1.00 and eventTimeOut 0.02, a request at 1.01 is
		// dropped and one at 1.03 plays.
		if (time > this.lastEventTime + eventTimeOut)
		{
			if(preallocatedInstances > 0)
			{
				EventInstance inst;

				// Example with 3 slots: successive plays use slots 0, 1, 2, 0, restarting a slot
				// that may still be sounding. The index advances even when the slot's handle is
				// invalid.
				if (playMode == PlayMode.RoundRobin)
				{
					instState = evtInstances[nextEvtInstanceRoundRobinIdx];
					inst = instState.instance;

					if (inst.isValid())
					{
                        StartEvtInstance(transformUpdateMode, time, inst, nextEvtInstanceRoundRobinIdx);
                        evtInstances[nextEvtInstanceRoundRobinIdx].maybePlaying = true;
					}

					nextEvtInstanceRoundRobinIdx = (nextEvtInstanceRoundRobinIdx + 1) % preallocatedInstances;
				}
				else if (playMode == PlayMode.CheckForAvailable)
				{
					// Uses the first slot whose playback state is STOPPED. If no slot is stopped,
					// the request is dropped and lastEventTime is not updated.
					for (int i = 0, instCount = evtInstances.Length; i < instCount; ++i)
					{
						instState = evtInstances[i];
						instState.instance.getPlaybackState(out PLAYBACK_STATE playbackState);

						if (playbackState == PLAYBACK_STATE.STOPPED)
						{
                            StartEvtInstance(transformUpdateMode, time, instState.instance, i);
                            evtInstances[i].maybePlaying = true;
                            break;
						}
					}
				}
			}
			else
			{
                // With no pool, an accepted request only moves the throttle window.
                lastEventTime = time;
            }
		}

        playScheduled = false;
        playScheduledAtPosition = false;
    }

    /// <summary>
    /// Pushes material and envelope parameters before start(), then records the slot's transform
    /// mode so UpdateSource knows whether to move it. AutoUpdate slots switch on the per-frame
    /// attribute loop.
    /// </summary>
    void StartEvtInstance(EvtInstanceState.TransformUpdateMode transformUpdateMode, float time, EventInstance evtInstance, int idx)
    {
        if (materialSelector != null)
        {
            materialSelector.UpdateParameters(this, evtInstance);
        }

        if(setEnvelopeParameter != null)
        {
            setEnvelopeParameter.UpdateParameters(evtInstance);
        }

        Audio.CheckError(evtInstance.start(), this);

        // Set transform update mode
        evtInstances[idx].transformUpdateMode = transformUpdateMode;

        if (transformUpdateMode == EvtInstanceState.TransformUpdateMode.Fixed)
        {
            Audio.CheckError(evtInstance.set3DAttributes(scheduled3DAttrib), this);
        }
        else if (transformUpdateMode == EvtInstanceState.TransformUpdateMode.AutoUpdate)
        {
            anInstanceNeedsTransformUpdate = true;
        }

        // Updating here means only a started slot moves the throttle window.
        lastEventTime = time;
    }

    /// <summary>
    /// Acts only from Ready with a pool. It sets DisabledWhileStopped first and switches to
    /// DisabledWhilePlaying if any slot marked maybePlaying is still PLAYING or STARTING, fading
    /// those out. Either way state leaves Ready, so PreparePlayback refuses until state is set
    /// back.
    /// </summary>
    public void StopIfPlaying()
    {
        if (state != State.Ready || evtInstances == null)
            return;

        // Need to check if any instances are playing..
        state = State.DisabledWhileStopped;
        PLAYBACK_STATE playbackState;

        for (int i = 0; i < preallocatedInstances; ++i)
        {
            if (evtInstances[i].maybePlaying)
            {
                EventInstance inst = evtInstances[i].instance;
                inst.getPlaybackState(out playbackState);

                if (playbackState == PLAYBACK_STATE.PLAYING || playbackState == PLAYBACK_STATE.STARTING)
                {
                    // Stop it and set state to playing the next time it is spawned
                    state = State.DisabledWhilePlaying;
                    Audio.CheckError(inst.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT), this);
                }
            }
        }
    }

    /// <summary>
    /// Fades out every slot and clears maybePlaying. Only the pending stop is cleared; a pending
    /// play stays set.
    /// </summary>
    public void Stop()
    {
		if(evtInstances != null)
		{
			for (int i = 0, instCount = evtInstances.Length; i < instCount; ++i)
			{
				evtInstances[i].maybePlaying = false;

				EventInstance inst = evtInstances[i].instance;

                if (inst.isValid()) // This can change if we switch scenes..
                {
				    Audio.CheckError(inst.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT), this);
                }
			}
        }

        stopScheduled = false;
	}

	/// <summary>
	/// A null pool yields a default handle.
	/// </summary>
	public EventInstance GetEventInstance(int idx)
	{
		if (evtInstances == null)
		{
			return new EventInstance();
		}

		return evtInstances[idx].instance;
	}

	/// <summary>
	/// Applies the labelled value to every slot, playing or not.
	/// </summary>
	public void SetParameterInternalByLabel(PARAMETER_ID id, string value)
	{
		if (evtInstances == null)
			return;

		for (int i = 0; i < preallocatedInstances; ++i)
		{
			EventInstance inst = evtInstances[i].instance;
			Audio.CheckError(inst.setParameterByIDWithLabel(id, value, false), this);
		}
	}

    public void SetParameterInternal(PARAMETER_ID id, float value)
    {
        if (evtInstances == null)
            return;

        for (int i = 0; i < preallocatedInstances; ++i)
        {
            EventInstance inst = evtInstances[i].instance;
            Audio.CheckError(inst.setParameterByID(id, value, false), this);
        }
    }

    /// <summary>
    /// True only in Ready state with at least one slot PLAYING or STARTING. Any other state reports
    /// false.
    /// </summary>
    public bool isPlaying()
	{
        if (state == State.Ready)
		{
			for (int i = 0; i < preallocatedInstances; ++i)
			{
				if (IsEventInstancePlaying(i))
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// An index past the pool returns false rather than throwing.
	/// </summary>
	public bool IsEventInstancePlaying(int idx)
	{
		if (evtInstances == null)
			return false;

		if (evtInstances.Length <= idx)
			return false;

		FMOD.Studio.PLAYBACK_STATE state;
		evtInstances[idx].instance.getPlaybackState(out state);

		return state == PLAYBACK_STATE.PLAYING || state == PLAYBACK_STATE.STARTING;
	}

	/// <summary>
	/// Times the creation through DebugUtils.GetTimer and overwrites the slot with a new handle
	/// from the event description.
	/// </summary>
	private void CreateEventInstance(ref EvtInstanceState eic)
	{
        using (DebugUtils.GetTimer())
        {
		    eic.instance = new EventInstance();
		
		    Audio.CheckError(eventDescription.createInstance(out eic.instance), this);

		    eic.maybePlaying = false;
        }
	}

	private void InitEventInstance(ref EvtInstanceState eic)
	{
		eic.maybePlaying = false;
	}

	/// <summary>
	/// Looks for an AudioUniverseController up the hierarchy first, then asks AudioGlobals for the
	/// one tied to the enclosing Universe. Returns null if neither exists.
	/// </summary>
	static AudioUniverseController GetAudioUniverseController(GameObject go)
	{
		AudioGlobals audioGlobals = AudioGlobals.instance;
		AudioUniverseController audioUniverseController = go.GetComponentInParent<AudioUniverseController>();

		if (audioUniverseController == null && audioGlobals != null)
		{
			Universe universe = Universe.GetUniverseInParent(go);

			if (universe != null)
			{
				audioUniverseController = audioGlobals.GetAudioUniverseController(universe);
            }
        }

		return audioUniverseController;
	}

    /// <summary>
    /// Starts slot 0 directly, skipping the state, culling and throttle checks and leaving
    /// maybePlaying and lastEventTime unchanged. The pool must hold at least one slot.
    /// </summary>
    internal void PlayImmediately()
    {
        // Play immediately, bypassing all checks..
        evtInstances[0].instance.start();
    }


    /// <summary>
    /// Acts on slot 0 only.
    /// </summary>
    public void SetPauseImmediately(bool shouldPause)
    {
        evtInstances[0].instance.setPaused(shouldPause);
    }

    /// <summary>
    /// followPlayer takes priority over transformToFollow, and outside play mode that case returns
    /// null.
    /// </summary>
    public Transform GetAudioTransform()
    {
        if (followPlayer)
        {
            if (Application.isPlaying)
			{
                return Globals.player.transform;
            }
            else
			{
                return null;
            }
        }
        else
        {
            if (transformToFollow == null)
            {
                return transform; // Position in the world
            }
            else
            {
                return transformToFollow; // Position of the object controlling the audio
            }
        }
    }

    /// <summary>
    /// Appends the event path, the state, one block per slot and the current parameter values of
    /// slot 0.
    /// </summary>
    public void ToDebugStringDetailed(MutableString mstr)
    {
        mstr += audioEvt.Path;

        Vector3 playerPos = Globals.player.transform.position;

        // Params
        if (dbgParamCount == -1)
        {
            // Parameter descriptions are read and sorted once, then reused on later calls.
            eventDescription.getParameterDescriptionCount(out dbgParamCount);
            dbgParamDesc = new CachedDebugParameter[dbgParamCount];

            for (int i = 0; i < dbgParamCount; ++i)
            {
                eventDescription.getParameterDescriptionByIndex(i, out dbgParamDesc[i].desc);
                string name = dbgParamDesc[i].desc.name;

                if (name.StartsWith("mus-part-"))
                    dbgParamDesc[i].name = "> " + name;
                else
                    dbgParamDesc[i].name = name;
            }

            System.Array.Sort(dbgParamDesc, ParameterComparison);
        }

        mstr.Add("\n- ASC state: ");
        mstr.Add(EnumNames<State>.GetName((int)state));

        if (preallocatedInstances > 0 && evtInstances != null) {
            
            for (int t = 0, count = evtInstances.Length; t < count; ++t)
            {
                DebugTextEventInstance(mstr, playerPos, t);
            }

            DebugParameters(mstr, 0);
        }
    }

    /// <summary>
    /// Sort comparison for the cached debug parameters. An entry whose display name starts with
    /// "mus-part-" is placed before the other; otherwise names compare as strings.
    /// </summary>
    private int ParameterComparison(CachedDebugParameter p0, CachedDebugParameter p1)
    {
        string name0 = p0.name;
        string name1 = p1.name;

        if (name0.StartsWith("mus-part-"))
            return -1;
        else if (name1.StartsWith("mus-part-"))
            return 1;

        return p0.name.CompareTo(p1.name);
    }

    /// <summary>
    /// One-line summary with path, GUID, state and pool size, or "null" when no pool exists.
    /// </summary>
    public string ToDebugString()
    {
        string evtInstanceCount = "evtInstances: ";
            
        if(evtInstances == null)
        {
            evtInstanceCount += "null";
        }
        else
        {
            evtInstanceCount += string.Format("{0} instances", evtInstances.Length);
        }

        return string.Format("ASC: '{0}' ({1}) state: {2} evt inst.: {3}", DebugUtils.GetStringNullCheck(audioEvt.Path), audioEvt.Guid, state, evtInstanceCount);
    }

    public string ToDebugStringShort()
    {
        return "'" + DebugUtils.GetStringNullCheck(eventNameShort) + "'";
    }

    /// <summary>
    /// Discrete parameters print as right-justified integers and continuous ones as floats. The
    /// printed value is FMOD's final value rather than the value last set.
    /// </summary>
    private void DebugParameters(MutableString mstr, int evtInstanceIdx)
    {
        EventInstance evtInstance = evtInstances[evtInstanceIdx].instance;

        for (int i = 0; i < dbgParamCount; ++i)
        {
            PARAMETER_DESCRIPTION desc = dbgParamDesc[i].desc;
            string name = dbgParamDesc[i].name;

            float finalValue = -1;
            float val = 0;
            evtInstance.getParameterByID(desc.id, out val, out finalValue);

            mstr.Add("\n  ");
            mstr.AddStringFixed(name, 18);

            if (desc.flags.HasFlag(PARAMETER_FLAGS.DISCRETE))
            {
                mstr.AddIntRightJustified((int)finalValue, 5);
            }
            else
            {
                mstr.AddFloat(finalValue, 4, 3);
            }
        }
    }

    /// <summary>
    /// CPU figures are zeroed for stopped slots and printed as "-".
    /// </summary>
    private void DebugTextEventInstance(MutableString mstr, Vector3 playerPos, int evtInstanceIdx)
    {
        PLAYBACK_STATE playbackState;

        EvtInstanceState eiState = evtInstances[evtInstanceIdx];
        EventInstance evtInstance = eiState.instance;

        evtInstance.getPlaybackState(out playbackState);

        uint cpuUsageSelf;
        uint cpuUsageInclInputs;
        evtInstance.getCPUUsage(out cpuUsageSelf, out cpuUsageInclInputs);

        if (playbackState == PLAYBACK_STATE.STOPPED)
        {
            cpuUsageSelf = 0;
            cpuUsageInclInputs = 0;
        }

        evtInstance.isVirtual(out bool isv);

        mstr.Add("\n- Instance ");
        mstr.AddInt(evtInstanceIdx);
        mstr.Add(": ");
        mstr.Add(EnumNames<PLAYBACK_STATE>.GetName((int)playbackState));
        mstr.Add("    \n  Transform update: ");
        mstr.Add(EnumNames<EvtInstanceState.TransformUpdateMode>.GetName((int)eiState.transformUpdateMode));
        mstr.Add("    \n  Pos:");

        ATTRIBUTES_3D attribs3D;
        evtInstance.get3DAttributes(out attribs3D);
        mstr.AddFloat(attribs3D.position.x, 4, 1);
        mstr.AddChar(',');
        mstr.AddFloat(attribs3D.position.y, 4, 1);
        mstr.AddChar(',');
        mstr.AddFloat(attribs3D.position.z, 4, 1);

        mstr.Add("\n  CPU self (us)     : ");
        if (playbackState != PLAYBACK_STATE.STOPPED)
        {
            mstr.AddIntRightJustified((int)cpuUsageSelf, 5);
        }
        else
        {
            mstr.Add("    -");
        }

        mstr.Add("\n  CPU inc.inp.proc  : ");
        if (playbackState != PLAYBACK_STATE.STOPPED)
        {
            mstr.AddIntRightJustified((int)cpuUsageInclInputs, 5);
        }
        else
        {
            mstr.Add("    -");
        }

        if (playbackState != PLAYBACK_STATE.STOPPED)
        {
            // A real count of -1 means no virtualization info, printed as a dash. Example: 2 real
            // and 1 virtual channel print 2/3 followed by "RRv".
            FMODUtils.GetVirtualizationInfo(evtInstance, out int real, out int virt);
            int total = real + virt;

            mstr.Add("\n  ch. (real/total)  : ");
            if (real != -1)
            {
                mstr.AddIntRightJustified(real, 2);
                mstr.AddChar('/');
                mstr.AddIntRightJustified(total, 2);
                mstr.Add(" | ");
                mstr.AddCharRepeated('R', real);
                mstr.AddCharRepeated('v', virt);
                mstr.Add("    ");
            }
            else
            {
                mstr.Add(" -         ");
            }
        }
    }

    #region get/set

    /// <summary>
    /// Takes the text after the last '/', so "event:/ui/pop_up" gives "pop_up". A null path caches
    /// "[N/A]" and a path ending in '/' caches "empty". The result is computed once and kept.
    /// </summary>
    public string GetShortEventName()
    {
        if (shortNameCached == null)
        {
            // Gets path that looks like: event:/ui/pop_up
            string path = audioEvt.Path;

            if (path != null)
            {
                int lastSlashIndex = path.LastIndexOf('/'); // -1 if no '/' found
                shortNameCached = path.Substring(lastSlashIndex + 1); // If -1 it will return the full path..
            }
            else
            {
                shortNameCached = "[N/A]";
            }

            if (string.IsNullOrEmpty(shortNameCached))
            {
                shortNameCached = "empty";
            }
        }

        return shortNameCached;
    }
    #endregion

    /// <summary>
    /// Collects the error message, the object's full hierarchy path and the detailed debug text
    /// into one string.
    /// </summary>
    void DebugDump(string errorMessage)
    {
        MutableString mstr = new MutableString(4096);
        string path = gameObject.GetFullPathName();

        string allTheThings = errorMessage + "\nGetFullPathName:\n" + path + "\nToDebugStringDetailed:\n";

        ToDebugStringDetailed(mstr);

        allTheThings += mstr.GetString();
    }

    /// <summary>
    /// Reads from slot 0 only; the return value is Audio.CheckError's verdict on the FMOD call.
    /// </summary>
    public bool GetParameterInternal(PARAMETER_ID paramIdx, out float value)
    {
        return Audio.CheckError(evtInstances[0].instance.getParameterByID(paramIdx, out value));
    }

    /// <summary>
    /// Used by the next GetAudioTransform call, and not consulted while followPlayer is set.
    /// </summary>
    public void SetTransformToFollow(Transform tf)
    {
        transformToFollow = tf;
    }
}
