/*
 * Drives three blend shapes of a skinned mesh from one progress value, frac, in edit mode and play
 * mode. Each update maps frac through three curves to spherify, amplitude and frequency, advances
 * an oscillator by frequency and splits amplitude between two opposing shapes. In play mode it
 * also feeds two audio parameters and stops the wobble sound once frac reaches 1.
 */
using Unity.Mathematics;
using UnityEngine;

[ExecuteAlways]
public class AmberWobble : MonoBehaviour
{
    [Range(0f,1f)]
    public float spherify;
    [Range(0f,1f)]
    public float amplitude;
    public float frequency;

    public AnimationCurve spherifyCurve;
    public AnimationCurve amplitudeCurve;
    public AnimationCurve frequencyCurve;
    float time;

    public float frac;
    [Range(0f, 1f)]
    public float phaseOffset;

    [Space]
    [Header("Audio")]
    public AudioSourceController audAmberWobble;
    public AudioParameter paramWobble;
    public AudioParameter paramSpherify;
    bool audioWobbleStop = false;
    void Start()
    {
        if (Application.isPlaying)
        {
            paramWobble = new AudioParameter(audAmberWobble, "Amberpod_Wobble", this);
            paramSpherify = new AudioParameter(audAmberWobble, "Amberpod_Harden", this);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // At 0 the pod rests fully spherified with no wobble, and the stop flag is cleared so
        // reaching 1 again stops the sound again.
        if (frac == 0)
        {
            spherify = 1;
            amplitude = 0;
            frequency = 0;
            audioWobbleStop = false;
        }
        else
        {
            spherify = spherifyCurve.Evaluate(frac);
            amplitude = amplitudeCurve.Evaluate(frac);
            frequency = frequencyCurve.Evaluate(frac);
        }

        time += Time.deltaTime * frequency;
        
        float sin = math.sin(time + phaseOffset)* 0.5f + 0.5f;
        
        GetComponent<SkinnedMeshRenderer>().SetBlendShapeWeight(0, spherify * (1 - amplitude) * 100);
        // Shapes 1 and 2 always sum to amplitude * 100; amplitude 0.5 with sin 0.25 gives 12.5 and
        // 37.5.
        GetComponent<SkinnedMeshRenderer>().SetBlendShapeWeight(1, sin * amplitude * 100);
        GetComponent<SkinnedMeshRenderer>().SetBlendShapeWeight(2, (1.0f - sin) * amplitude * 100);
        
        if (Application.isPlaying)
        {
            paramWobble.Set(sin * amplitude * 100);
            paramSpherify.Set(spherify * 100);

            if (frac >= 1.0f && !audioWobbleStop)
            {
                Audio.Stop(audAmberWobble, this);
                audioWobbleStop = true;
            }
        }
    }
}
