/*
 * Plays the sound at this transform every frame, using the if-instance-available call when
 * onlyIfAvailable is set.
 */
using UnityEngine;

public class TestPlayMode : MonoBehaviour
{
    public AudioSourceController sound;
    public bool onlyIfAvailable;

    void Update()
    {
        if(onlyIfAvailable)
            Audio.PlayAtTransformIfInstanceAvailable(sound, transform, this);
        else
            Audio.PlayAtTransform(sound, transform, this);
    }
}
