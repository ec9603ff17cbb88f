/*
 * Plays the start and impact sounds of a slam dunk and keeps a flag, set by the start call and
 * cleared by the impact call, that HasDunkStarted reports.
 */
using UnityEngine;

public class AudioSlamDunk : MonoBehaviour
{
    [SerializeField]
    private AudioSourceController slamDunkStartAud;
    [SerializeField]
    private AudioSourceController slamDunkImpactAud;

    bool hasStarted = false;

    public void StartSlamDunkAud()
    {
        Audio.Play(slamDunkStartAud, this);
        hasStarted = true;
    }

    public void SlamDunkImpactAud()
    {
        Audio.Play(slamDunkImpactAud, this);
        hasStarted = false;
    }

    public bool HasDunkStarted()
    {
        return hasStarted;
    }
}
