/*
 * Merges envelope-zone outputs into global audio parameters, giving each parameter the highest
 * value among the zones currently active for it. Callers register a parameter name with
 * AddParameter and keep the returned index. Zones are then added to and removed from activeZones.
 * Each Update takes the largest output per index and pushes it to the matching EnvelopeParameter.
 */
using System.Collections.Generic;
using UnityEngine;

public class AudioEnvelopeZoneManager : MonoBehaviour
{

    [System.Serializable]
    public class EnvelopeParameter
    {
        public string parameterName;
        private AudioParameterGlobal _parameterRef;

        public void Setup()
        {
            _parameterRef = AudioGlobals.instance.system.GetGlobalParameter(parameterName);
        }

        public void SetValue(float v)
        {
            _parameterRef.Set(v);
        }
    }

    public List<EnvelopeParameter> envelopedParameters;
    private List<float> highestEnvelopeValues;

    public List<AudioEnvelopeZone.EnvZoneParameter> activeZones;

    public float[] highestValues;

    private bool _initialized;
    private bool _isActive;

    private void Awake()
    {
        envelopedParameters = new List<EnvelopeParameter>();
        highestEnvelopeValues = new List<float>();
        activeZones = new List<AudioEnvelopeZone.EnvZoneParameter>();
    }

    /// <summary>
    /// Returns the index of the named parameter and creates it on first request. A repeated name
    /// returns its existing index. The index is also the slot in highestValues that Update fills
    /// for zones using that parameter.
    /// </summary>
    public int AddParameter(string param)
    {
        if (envelopedParameters.Count < 1)
        {
            EnvelopeParameter p = new EnvelopeParameter();
            p.parameterName = param;
            p.Setup();
            highestEnvelopeValues.Add(0f);
            envelopedParameters.Add(p);
            return 0;
        }

        for (int i = 0; i < envelopedParameters.Count; i++)
        {
            if (param == envelopedParameters[i].parameterName)
            {
                return i;
            }
        }

        EnvelopeParameter ep = new EnvelopeParameter();
        ep.parameterName = param;
        ep.Setup();
        envelopedParameters.Add(ep);
        highestEnvelopeValues.Add(0f);
        return envelopedParameters.Count - 1;
    }

    public void AddActiveEnvelopeZone(AudioEnvelopeZone.EnvZoneParameter envZone)
    {
        activeZones.Add(envZone);
        _isActive = true;
    }

    public void RemoveActiveEnvelopeZone(AudioEnvelopeZone.EnvZoneParameter envZone)
    {
        if (activeZones.Contains(envZone))
        {
            activeZones.Remove(envZone);
        }
    }

    private void Update()
    {
        // The !_initialized test comes first, so on the first frame the Length of a
        // still-unassigned highestValues is never read.
        if (!_initialized || highestValues.Length != envelopedParameters.Count)
        {
            // The array is sized on the first Update and again whenever the parameter count
            // changes, so parameters added after that frame still get a slot.
            highestValues = new float[envelopedParameters.Count];

            _initialized = true;
        }
        if (!_isActive) return;

        for (int c = 0; c < highestValues.Length; c++)
        {
            highestValues[c] = 0f;
        }
        // Keeps the largest output per parameter index; for example, two zones on index 0 with
        // outputs 0.3 and 0.7 leave 0.7 in that slot.
        for (int i = 0; i < activeZones.Count; i++)
        {
            float f = highestValues[activeZones[i]._index];
            if (activeZones[i].output > f)
            {
                highestValues[activeZones[i]._index] = activeZones[i].output;
            }
        }

        for (int b = 0; b < envelopedParameters.Count; b++)
        {
            // A maximum of 0 is not written, so a parameter with no positive zone output keeps its
            // last set value.
            if (highestValues[b] > 0f) envelopedParameters[b].SetValue(highestValues[b]);
        }

        // Processing stops only after a frame with no zones, because RemoveActiveEnvelopeZone does
        // not clear _isActive itself.
        if (activeZones.Count < 1) _isActive = false;
    }
}
