using FMOD.Studio;
using UnityEngine;

/// <summary>
/// A global FMOD parameter, obtained from AudioSystem.GetGlobalParameter. An owner can Lock it for
/// exclusive use: while locked, only Set calls naming that owner write it. A destroyed owner no
/// longer holds the lock.
/// </summary>
public class AudioParameterGlobal
{
    private readonly AudioSystem system;
    private readonly string name;
    private readonly PARAMETER_ID id;
    private readonly bool valid;
    private MonoBehaviour lockOwner;

    public string parameterName { get { return name; } }
    public bool isValid { get { return valid; } }
    public bool isLocked { get { return lockOwner != null; } }
    public MonoBehaviour owner { get { return lockOwner; } }

    public AudioParameterGlobal(AudioSystem system, string name, PARAMETER_ID id, bool valid)
    {
        this.system = system;
        this.name = name;
        this.id = id;
        this.valid = valid;
    }

    public void Set(float value)
    {
        if (isLocked)
        {
            return;
        }
        Write(value);
    }

    public void Set(float value, MonoBehaviour owner)
    {
        if (isLocked && lockOwner != owner)
        {
            return;
        }
        Write(value);
    }

    public void SetLabeled(string label)
    {
        if (!valid || isLocked)
        {
            return;
        }
        Audio.CheckError(system.studioSystem.setParameterByIDWithLabel(id, label), system);
    }

    public float Get()
    {
        float value = 0f;
        if (valid)
        {
            Audio.CheckError(system.studioSystem.getParameterByID(id, out value), system);
        }
        return value;
    }

    /// <summary>
    /// Takes the lock when it is free (or its owner destroyed); a held lock is kept.
    /// </summary>
    public void Lock(MonoBehaviour owner)
    {
        if (!isLocked)
        {
            lockOwner = owner;
        }
    }

    /// <summary>
    /// Frees the lock when owner holds it; other callers leave it as it is.
    /// </summary>
    public void Unlock(MonoBehaviour owner)
    {
        if (!isLocked || lockOwner == owner)
        {
            lockOwner = null;
        }
    }

    private void Write(float value)
    {
        if (valid)
        {
            Audio.CheckError(system.studioSystem.setParameterByID(id, value), system);
        }
    }
}
