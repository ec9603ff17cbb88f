/*
 * Static helpers that schedule play or stop on an AudioSourceController only when it is non-null,
 * active and enabled, so callers can pass unset or inactive controllers. Plain and transform
 * variants use the RoundRobin play mode, and the IfAvailable ones use CheckForAvailable.
 * Positional variants pass a zero velocity with world up and forward as the orientation.
 * CheckError reduces an FMOD result to a bool.
 */
using UnityEngine;

public static class Audio
{
    /// <summary>
    /// Declared as an extension, so both controller.Play(this) and Audio.Play(controller, this)
    /// compile.
    /// </summary>
    public static void Play(this AudioSourceController srcCtrl, MonoBehaviour script)
    {
        if (srcCtrl != null && srcCtrl.isActiveAndEnabled)
        {
            srcCtrl.SchedulePlay(AudioSourceController.PlayMode.RoundRobin);
        }
    }
    public static void PlayIfAvailable(AudioSourceController srcCtrl, MonoBehaviour script)
    {
        if (srcCtrl != null && srcCtrl.isActiveAndEnabled)
        {
            srcCtrl.SchedulePlay(AudioSourceController.PlayMode.CheckForAvailable);
        }
    }

    public static void PlayAtPos(AudioSourceController srcCtrl, Vector3 position, MonoBehaviour script)
    {
        if (srcCtrl != null && srcCtrl.isActiveAndEnabled)
        {
            srcCtrl.SchedulePlayAt(position, Vector3.zero, Vector3.up, Vector3.forward, AudioSourceController.PlayMode.RoundRobin);
        }
    }
    public static void PlayAtTransform(this AudioSourceController srcCtrl, Transform transform, MonoBehaviour script)
    {
        if (srcCtrl != null && srcCtrl.isActiveAndEnabled)
        {
            srcCtrl.SchedulePlayAt(transform.position,  Vector3.zero, Vector3.up, Vector3.forward, AudioSourceController.PlayMode.RoundRobin);
        }
    }

    public static void PlayAtTransformIfInstanceAvailable(AudioSourceController srcCtrl, Transform transform, MonoBehaviour script)
    {
        if (srcCtrl != null && srcCtrl.isActiveAndEnabled)
        {
            srcCtrl.SchedulePlayAt(transform.position, Vector3.zero, Vector3.up, Vector3.forward, AudioSourceController.PlayMode.CheckForAvailable);
        }
    }

    public static void Stop(this AudioSourceController srcCtrl, MonoBehaviour script)
    {
        if (srcCtrl != null && srcCtrl.isActiveAndEnabled)
        {
            srcCtrl.ScheduleStop();
        }
    }

    /// <summary>
    /// True only for FMOD.RESULT.OK; every other result gives false.
    /// </summary>
    public static bool CheckError(FMOD.RESULT result, Object context)
    {
        if (result != FMOD.RESULT.OK)
        {
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// The same check without a context object.
    /// </summary>
    public static bool CheckError(FMOD.RESULT result)
    {
        return CheckError(result, null);
    }
}
