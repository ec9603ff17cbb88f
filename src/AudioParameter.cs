using FMOD.Studio;
using UnityEngine;

/// <summary>
/// A named parameter of one AudioSourceController's event. Set and SetByLabel write it to every
/// event instance of the source, so an instance started later keeps the value. The parameter id is
/// looked up from the event description the first time the source has one; until then writes are
/// dropped.
/// </summary>
public class AudioParameter
{
    private readonly AudioSourceController source;
    private readonly string name;
    private readonly MonoBehaviour owner;
    private PARAMETER_ID id;
    private bool resolved;
    private float lastValue;

    public string parameterName { get { return name; } }
    public float value { get { return lastValue; } }

    public AudioParameter(AudioSourceController src, string paramName, MonoBehaviour owner)
    {
        source = src;
        name = paramName;
        this.owner = owner;
    }

    public void Set(float value)
    {
        lastValue = value;
        if (Resolve())
        {
            source.SetParameterInternal(id, value);
        }
    }

    public void SetByLabel(string label)
    {
        if (Resolve())
        {
            source.SetParameterInternalByLabel(id, label);
        }
    }

    private bool Resolve()
    {
        if (resolved)
        {
            return true;
        }
        if (source == null || string.IsNullOrEmpty(name))
        {
            return false;
        }
        EventDescription description = source.evtDesc;
        if (!description.isValid())
        {
            return false;
        }
        PARAMETER_DESCRIPTION parameter;
        if (Audio.CheckError(description.getParameterDescriptionByName(name, out parameter), owner))
        {
            id = parameter.id;
            resolved = true;
        }
        return resolved;
    }
}
