/*
 * Plays two one-shot key sounds at a given transform and marks each one as played in a public
 * flag, hidden from the inspector, that other code can read. Both methods point the source at the
 * transform before playing it, so the sound follows that transform.
 */
using UnityEngine;
using FMODUnity;

public class AudioBulletBossKeys : MonoBehaviour
{
    public AudioSourceController speakingAud;
    [HideInInspector]
    public bool hasPlayedSpeakingAud;

    public AudioSourceController intoRecieversAud;
    [HideInInspector]
    public bool hasPlayedIntoRecieversAud;


    public void PlaySpeakingAudio(Transform tf)
    {
        this.speakingAud.transformToFollow = tf;
        Audio.Play(this.speakingAud, this);
        this.hasPlayedSpeakingAud = true;
    }

    public void PlayIntoRecieversAud(Transform tf)
    {
        this.intoRecieversAud.transformToFollow = tf;
        Audio.Play(this.intoRecieversAud, this);
        this.hasPlayedIntoRecieversAud = true;
    }
}
