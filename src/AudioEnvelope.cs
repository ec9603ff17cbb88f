using UnityEngine;

/// <summary>
/// A one-shot envelope: when triggered (Trigger, or the trigger event) the value rises from 0 to
/// peak over attack seconds, holds for hold seconds and falls back to 0 over release seconds.
/// AudioSetEnvelopeParameter reads it into an event parameter.
/// </summary>
public class AudioEnvelope : MonoBehaviour
{
    public float peak = 1f;
    public float attack = 0.05f;
    public float hold = 0f;
    public float release = 0.3f;
    public UniverseEvent triggerEvent;

    private float time = -1f;
    private float currentValue;

    private void Start()
    {
        if (triggerEvent != null)
        {
            triggerEvent.TryAddHandler((src, evtId) => Trigger());
        }
    }

    private void OnDestroy()
    {
        if (triggerEvent != null)
        {
            triggerEvent.RemoveAllHandlersOnBehaviour(this);
        }
    }

    /// <summary>
    /// Starts the envelope over from 0.
    /// </summary>
    public void Trigger()
    {
        time = 0f;
        currentValue = 0f;
    }

    public float GetValue()
    {
        return currentValue;
    }

    private void Update()
    {
        if (time < 0f)
        {
            return;
        }
        time += Time.deltaTime;
        currentValue = Evaluate(time);
        if (time >= attack + hold + release)
        {
            time = -1f;
            currentValue = 0f;
        }
    }

    private float Evaluate(float t)
    {
        if (t < attack)
        {
            return peak * (t / attack);
        }
        t -= attack;
        if (t < hold)
        {
            return peak;
        }
        t -= hold;
        if (t < release)
        {
            return peak * (1f - t / release);
        }
        return 0f;
    }
}
