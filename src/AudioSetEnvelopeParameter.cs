using FMOD.Studio;
using UnityEngine;

/// <summary>
/// Writes an AudioEnvelope's current value into a parameter of the event of the source that holds
/// this component: Init finds the parameter in the event description, UpdateParameters sets it on
/// an instance (called on every source update and when an instance starts).
/// </summary>
public class AudioSetEnvelopeParameter : MonoBehaviour
{
    public AudioEnvelope envelope;
    public string parameterName;

    private PARAMETER_ID parameterId;
    private bool hasParameter;

    public void Init(EventDescription description)
    {
        hasParameter = false;
        if (!description.isValid() || string.IsNullOrEmpty(parameterName))
        {
            return;
        }
        PARAMETER_DESCRIPTION parameter;
        if (Audio.CheckError(description.getParameterDescriptionByName(parameterName, out parameter), this))
        {
            parameterId = parameter.id;
            hasParameter = true;
        }
    }

    public void UpdateParameters(EventInstance instance)
    {
        if (!hasParameter || envelope == null || !instance.isValid())
        {
            return;
        }
        Audio.CheckError(instance.setParameterByID(parameterId, envelope.GetValue()), this);
    }
}
