/*
 * Pulses local scale around its starting size with a sine of Time.time. frequency scales the
 * sine's argument and offset shifts its phase.
 */
using UnityEngine;

public class SineScaler : MonoBehaviour

{
    public float scaleAmount = 0.1f;
    public float frequency = 0.1f;
    public bool onlyScaleSmaller = false;
    public float offset = 0;

    Vector3 startLocalScale;

    void Start()
    {
        startLocalScale = transform.localScale;
        SceneActivator.SleepUntilScenesLoaded(this);
    }
    
    void Update()
    {
        if (!onlyScaleSmaller)
        {
            transform.localScale = startLocalScale * (1 + scaleAmount * Mathf.Sin(Time.time * frequency + offset));
        }
        else
        {
            // This mode only ever shrinks. Each axis loses between 0 and scaleAmount; with 0.1 the
            // scale swings from the start size down to start minus 0.1.
            transform.localScale = startLocalScale - Vector3.one * scaleAmount * (1 + Mathf.Sin(Time.time * frequency + offset)) * 0.5f;
        }
    }
}
