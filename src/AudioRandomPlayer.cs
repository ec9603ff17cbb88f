/*
 * Plays the controller again and again at random gaps of minInterval to maxInterval seconds of
 * game time, starting once Time.time passes a random value in that range.
 */
using UnityEngine;

public class AudioRandomPlayer : MonoBehaviour
{
    public AudioSourceController controller;
    public float minInterval = 1f;
    public float maxInterval = 10f;

    private float nextPlayTime = -1f;

    void Start()
    {
        nextPlayTime = Random.Range(minInterval, maxInterval);
    }

    void Update() 
    {
        float currentTime = Time.time;
        if(currentTime > nextPlayTime)
        {
            Audio.Play(controller, this);
            nextPlayTime = currentTime + Random.Range(minInterval, maxInterval);
        }
    }
}
