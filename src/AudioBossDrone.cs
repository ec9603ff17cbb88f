/*
 * Groups a drone's audio source controllers so they can all be stopped at once or set to follow
 * one transform.
 */
using UnityEngine;

public class AudioBossDrone : MonoBehaviour
{
    public AudioSourceController buzz;
    public AudioSourceController attach;
    public AudioSourceController blink;
    public AudioSourceController detach;
    public AudioSourceController shatter;
    public AudioSourceController burrow;
    public AudioSourceController expand;

    public void StopAll()
    {
        ForEachAudioEvent(delegate (AudioSourceController asc)
        {
            Audio.Stop(asc, this);
        });
    }

    public void SetDroneTransform(Transform t)
    {
        ForEachAudioEvent(delegate (AudioSourceController asc)
        {
            asc.transformToFollow = t;
        });
    }

    void ForEachAudioEvent(System.Action<AudioSourceController> action)
    {
        // Applies the action to each assigned controller and skips unassigned fields, so callers
        // need not check for null.
        if (attach != null) { action(attach); }
        if (buzz != null) { action(buzz); }
        if (blink != null) { action(blink); }
        if (detach != null) { action(detach); }
        if (shatter != null) { action(shatter); }
        if (burrow != null) { action(burrow); }
        if (expand != null) { action(expand); }
    }
}
