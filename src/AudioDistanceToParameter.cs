/*
 * Maps the player's distance from a detection point to a 0..1 value, which a curve can optionally
 * reshape, and sets the result on a named parameter of an audio source each frame.
 */
using UnityEngine;

public class AudioDistanceToParameter : MonoBehaviour
{
    public string parameter;
    
    public AudioSourceController audioSource;
    
    private AudioParameter distanceParam;

    [Space()]
    public Transform detection;
    public float     maxDistance;

    [Space()]
    public bool useCurve;
    public AnimationCurve curve;

    [Space()]
    [ReadOnly]
    public float currentFrac;

    void Start()
    {
        this.distanceParam = new AudioParameter(audioSource, parameter, this);
    }

    void Update()
    {
        float dist = Vector3.Distance(Globals.player.transform.position, this.detection.position);
        float clampedDist = Mathf.Clamp(dist, 0.0f, maxDistance);
        // Example: with maxDistance 20, a player 5 units away gives 0.25, and one 30 units away
        // clamps to 1.
        float normDist = clampedDist / maxDistance;

        if(useCurve)
        {
            // The curve receives the normalized distance, so the output covers whatever range the
            // curve spans.
            this.currentFrac = this.curve.Evaluate(normDist);
        }
        else
        {
            this.currentFrac = normDist;
        }

        this.distanceParam.Set(this.currentFrac);

    }

}
