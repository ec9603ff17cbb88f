/*
 * Wraps the FMOD Studio system for the rest of the audio code: other classes get shared
 * AudioParameterGlobal objects and cached event descriptions from it, claim numbered listener
 * slots and mute the master bus. Global parameters and event descriptions are kept in dictionaries
 * that fill on first request. The event cache is shared by path keys and GUID keys, and
 * SetBufferSize empties it when it restarts the mixer. Listener slots live in a bool array, and
 * each claim or release recomputes how many listeners FMOD runs. The debug methods only read this
 * state and the FMOD runtime, appending text to a MutableString.
 */
using System.Collections.Generic;
using FMOD;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

/// <summary>
/// The game's side of the FMOD Studio runtime: global parameters (one AudioParameterGlobal per
/// name), event descriptions (looked up once and cached), listener slots, master mute and the DSP
/// buffer setup. A scene component; instance is set in Awake.
/// </summary>
public class AudioSystem : MonoBehaviour
{
    /// <summary>
    /// FMOD Studio supports up to 8 listeners.
    /// </summary>
    public const int maxListeners = 8;
    /// <summary>
    /// FMOD Studio path of the master bus, used by SetMute and GetMeteringInfo.
    /// </summary>
    private const string masterBusPath = "bus:/";

    /// <summary>
    /// The last AudioSystem to run Awake; OnDestroy clears it only when called on that same object.
    /// </summary>
    public static AudioSystem instance;

    /// <summary>
    /// Enables debug-only audio, such as the per-state events of AudioGameStates.
    /// </summary>
    public bool debugEnabled;

    /// <summary>
    /// Holds every parameter ever requested, invalid ones included, so callers asking for the same
    /// name share one object and one lock state.
    /// </summary>
    private readonly Dictionary<string, AudioParameterGlobal> globalParameters = new Dictionary<string, AudioParameterGlobal>();
    /// <summary>
    /// Keyed by event path or by GUID string, so one event may sit under two keys; emptied by
    /// SetBufferSize.
    /// </summary>
    private readonly Dictionary<string, EventDescription> eventDescriptions = new Dictionary<string, EventDescription>();
    /// <summary>
    /// One flag per listener slot; UpdateListenerCount derives FMOD's listener count from the
    /// highest set flag.
    /// </summary>
    private readonly bool[] listenerUsed = new bool[maxListeners];
    /// <summary>
    /// Requested mute state, stored by SetMute even when the master bus could not be found.
    /// </summary>
    private bool muted;
    /// <summary>
    /// Current DSP buffer setup as the core system reports it; both fields stay 0 if Awake could
    /// not reach the core system.
    /// </summary>
    private uint bufferLength;
    private int bufferCount;
    /// <summary>
    /// Counts successful buffer changes, shown by ToDebugString.
    /// </summary>
    private int restartCount;

    public FMOD.Studio.System studioSystem { get { return RuntimeManager.StudioSystem; } }

    private void Awake()
    {
        instance = this;
        FMOD.System core;
        // Reads the starting buffer setup so SetBufferSize can skip a request that would change
        // nothing.
        if (studioSystem.getCoreSystem(out core) == RESULT.OK)
        {
            core.getDSPBufferSize(out bufferLength, out bufferCount);
        }
    }

    private void OnDestroy()
    {
        // A second AudioSystem being destroyed must not clear the instance set by the one whose
        // Awake ran later.
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// The parameter named name, created on first request. An unknown or empty name gives a
    /// parameter whose writes do nothing.
    /// </summary>
    public AudioParameterGlobal GetGlobalParameter(string name)
    {
        // A null name is stored under the empty key, so it shares the invalid parameter made for
        // an empty name.
        string key = name ?? string.Empty;
        AudioParameterGlobal param;
        if (globalParameters.TryGetValue(key, out param))
        {
            return param;
        }
        PARAMETER_DESCRIPTION description = default;
        // The empty key skips the FMOD lookup, and a failed lookup gives valid false; the
        // parameter is cached either way, so a bad name is looked up only once.
        bool valid = key.Length > 0 && Audio.CheckError(studioSystem.getParameterDescriptionByName(key, out description), this);
        param = new AudioParameterGlobal(this, key, description.id, valid);
        globalParameters[key] = param;
        return param;
    }

    public void SetGlobalParameter(AudioParameterGlobal param, float value)
    {
        if (param != null)
        {
            // Unlocked write only: a locked parameter ignores this call, as
            // AudioParameterGlobal.Set without an owner does.
            param.Set(value);
        }
    }

    /// <summary>
    /// Claims listener slot idx; false when idx is out of range or the slot is taken.
    /// </summary>
    public bool AddListener(int idx)
    {
        if (idx < 0 || idx >= maxListeners || listenerUsed[idx])
        {
            return false;
        }
        listenerUsed[idx] = true;
        UpdateListenerCount();
        return true;
    }

    public void RemoveListener(int idx)
    {
        if (idx < 0 || idx >= maxListeners)
        {
            return;
        }
        // Clears the slot whether or not it was claimed, then recounts.
        listenerUsed[idx] = false;
        UpdateListenerCount();
    }

    /// <summary>
    /// Moves listener idx to the GameObject's position and orientation.
    /// </summary>
    public void SetListenerLocation(int idx, GameObject go)
    {
        if (idx < 0 || idx >= maxListeners || !listenerUsed[idx] || go == null)
        {
            return;
        }
        Audio.CheckError(studioSystem.setListenerAttributes(idx, RuntimeUtils.To3DAttributes(go.transform)), this);
    }

    public bool IsMuted()
    {
        return muted;
    }

    public void SetMute(bool mute)
    {
        Bus master;
        if (Audio.CheckError(studioSystem.getBus(masterBusPath, out master), this))
        {
            Audio.CheckError(master.setMute(mute), this);
        }
        // Set after the attempt whatever the FMOD results, so IsMuted reports what was asked for.
        muted = mute;
    }

    public bool TryGetEventDescription(string path, out EventDescription description)
    {
        description = default;
        if (string.IsNullOrEmpty(path))
        {
            return false;
        }
        // A cached description that is no longer valid falls through to a fresh lookup, which
        // replaces the stale entry.
        if (eventDescriptions.TryGetValue(path, out description) && description.isValid())
        {
            return true;
        }
        // Failures return false without going through Audio.CheckError, so an absent path is not
        // reported from here.
        if (studioSystem.getEvent(path, out description) != RESULT.OK || !description.isValid())
        {
            return false;
        }
        eventDescriptions[path] = description;
        return true;
    }

    /// <summary>
    /// The description of the referenced event, found by GUID when the reference has one, else by
    /// path; an invalid description when the event does not exist.
    /// </summary>
    public EventDescription GetEventDescription(EventReference evtRef, AudioSourceController asc)
    {
        EventDescription description = default;
        if (evtRef.IsNull)
        {
            return description;
        }
        // The GUID string and the path are keys into the same cache TryGetEventDescription uses; a
        // null key (no GUID and a null path) turns off caching for this call.
        string key = evtRef.Guid.IsNull ? evtRef.Path : evtRef.Guid.ToString();
        if (key != null && eventDescriptions.TryGetValue(key, out description) && description.isValid())
        {
            return description;
        }
        RESULT result = evtRef.Guid.IsNull ? studioSystem.getEvent(evtRef.Path, out description) : studioSystem.getEventByID(evtRef.Guid, out description);
        // Only valid results are cached; the description is returned either way, so callers check
        // isValid themselves.
        if (Audio.CheckError(result, asc) && description.isValid() && key != null)
        {
            eventDescriptions[key] = description;
        }
        return description;
    }

    /// <summary>
    /// Applies a new DSP buffer setup. The mixer takes it only by restarting, which invalidates the
    /// cached event descriptions; returns true when that happened, so the sources get rebuilt.
    /// </summary>
    public bool SetBufferSize(uint length, int count)
    {
        // Zero length, a non-positive count or the setup already in use returns false before
        // touching FMOD; with 1024 x 4 in use, (1024, 4) returns false while (512, 4) goes on.
        if (length == 0 || count <= 0 || (length == bufferLength && count == bufferCount))
        {
            return false;
        }
        FMOD.System core;
        if (!Audio.CheckError(studioSystem.getCoreSystem(out core), this) || !Audio.CheckError(core.setDSPBufferSize(length, count), this))
        {
            return false;
        }
        // Reads the setup back instead of storing the arguments, so the fields show what the core
        // system reports.
        core.getDSPBufferSize(out bufferLength, out bufferCount);
        eventDescriptions.Clear();
        restartCount++;
        return true;
    }

    public void GlobalParametersToDebugString(MutableString mstr)
    {
        List<string> names = new List<string>(globalParameters.Keys);
        // Ordinal sort gives a fixed order, independent of culture and of dictionary order.
        names.Sort(System.StringComparer.Ordinal);
        for (int i = 0; i < names.Count; i++)
        {
            AudioParameterGlobal param = globalParameters[names[i]];
            mstr.Add("\n");
            mstr.AddStringFixed(names[i], 18);
            if (param.isValid)
            {
                // Each valid parameter is read live from FMOD on every call.
                mstr.AddFloat(param.Get(), 3, 3);
            }
            else
            {
                mstr.Add("  n/a");
            }
            if (param.isLocked)
            {
                // L marks a parameter whose lock is held by a live owner.
                mstr.AddChar('L');
            }
        }
    }

    public void ToDebugString(MutableString mstr)
    {
        mstr.Add("\nStudio system: ");
        mstr.Add(studioSystem.isValid() ? "valid" : "INVALID");
        mstr.Add(muted ? " MUTED" : "");
        mstr.Add("\nListeners: ");
        for (int i = 0; i < maxListeners; i++)
        {
            // Claimed slots show their digit and free ones a dash; slots 0 and 2 claimed give
            // 0-2-----.
            mstr.AddChar(listenerUsed[i] ? (char)('0' + i) : '-');
        }
        mstr.Add("\nDSP buffer: ");
        mstr.AddInt((int)bufferLength);
        mstr.Add(" x ");
        mstr.AddInt(bufferCount);
        mstr.Add(" (restarts: ");
        mstr.AddInt(restartCount);
        mstr.Add(")\nEvents cached: ");
        mstr.AddInt(eventDescriptions.Count);
        mstr.Add("\nGlobal params: ");
        mstr.AddInt(globalParameters.Count);
    }

    public void GetMeteringInfo(MutableString mstr)
    {
        FMOD.Studio.CPU_USAGE studioUsage;
        FMOD.CPU_USAGE coreUsage;
        studioSystem.getCPUUsage(out studioUsage, out coreUsage);
        mstr.Add("\nCPU studio update: ");
        mstr.AddFloat(studioUsage.update, 3, 2);
        mstr.Add("\nCPU dsp:           ");
        mstr.AddFloat(coreUsage.dsp, 3, 2);
        mstr.Add("\nCPU core update:   ");
        mstr.AddFloat(coreUsage.update, 3, 2);

        Bus master;
        if (studioSystem.getBus(masterBusPath, out master) == RESULT.OK)
        {
            float volume;
            float finalVolume;
            master.getVolume(out volume, out finalVolume);
            mstr.Add("\nMaster volume:     ");
            mstr.AddFloat(volume, 3, 2);
            mstr.Add(" final ");
            mstr.AddFloat(finalVolume, 1, 2);
        }

        FMOD.System core;
        int channels;
        int realChannels;
        if (studioSystem.getCoreSystem(out core) == RESULT.OK && core.getChannelsPlaying(out channels, out realChannels) == RESULT.OK)
        {
            mstr.Add("\nChannels (real/all): ");
            mstr.AddInt(realChannels);
            mstr.AddChar('/');
            mstr.AddInt(channels);
        }
    }

    public void DebugGetDriverInfo(MutableString mstr)
    {
        FMOD.System core;
        if (studioSystem.getCoreSystem(out core) != RESULT.OK)
        {
            mstr.Add("\nNo core system");
            return;
        }
        int driverCount;
        int current;
        core.getNumDrivers(out driverCount);
        core.getDriver(out current);
        for (int i = 0; i < driverCount; i++)
        {
            string driverName;
            System.Guid guid;
            int rate;
            SPEAKERMODE speakerMode;
            int speakerChannels;
            // 256 is the buffer length for the driver name; a driver whose info cannot be read is
            // left out of the list.
            if (core.getDriverInfo(i, out driverName, 256, out guid, out rate, out speakerMode, out speakerChannels) != RESULT.OK)
            {
                continue;
            }
            // An asterisk marks the driver the core system is using now.
            mstr.Add(i == current ? "\n* " : "\n  ");
            mstr.Add(driverName);
            mstr.Add(" ");
            mstr.AddInt(rate);
            mstr.Add(" Hz ");
            mstr.Add(speakerMode.ToString());
            mstr.Add(" ");
            mstr.AddInt(speakerChannels);
            mstr.Add(" ch");
        }
    }

    private void UpdateListenerCount()
    {
        // Starts at 1 so FMOD keeps at least one listener even when no slot is claimed.
        int count = 1;
        for (int i = 0; i < maxListeners; i++)
        {
            if (listenerUsed[i])
            {
                // The count runs up to the highest claimed slot, because FMOD listeners are
                // indexed 0 to count-1; slots 1 and 4 claimed give 5.
                count = i + 1;
            }
        }
        Audio.CheckError(studioSystem.setNumListeners(count), this);
    }
}
