/*
 * Guards a global audio parameter so that one MonoBehaviour at a time may write it. Lock claims it
 * when there is no holder or the holder is destroyed. Set writes only for the holder. Unlock frees
 * it for the holder, or when the holder is gone. The parameter handle is fetched on the first
 * successful Lock and kept after that.
 */
using FMODUnity;
using UnityEngine;

public class AudioParamGlobalExclusive : UniverseBehaviour
{
    [ParamRef]
    public string paramName;

    AudioParameterGlobal param;

    [ReadOnly]
    public MonoBehaviour exclusiveUser;

    void Awake() 
    {
        exclusiveUser = null;
    }

    public void Lock(MonoBehaviour user)
    {
        // A live holder keeps the lock, and this call then does nothing and reports nothing back
        // to the caller.
        bool canLock = ObjectUtils.IsNull(exclusiveUser);
        if(!canLock)
        {
            canLock |= ObjectUtils.IsDestroyed(exclusiveUser);
        }
        if(canLock)
        {
            if(param == null) 
            {
                param = AudioGlobals.instance.system.GetGlobalParameter(paramName);
            }
            exclusiveUser = user;
        }
    }

    public void Unlock(MonoBehaviour user)
    {
        bool canUnlock = ObjectUtils.IsNull(exclusiveUser);
        if(!canUnlock)
        {
            canUnlock |= ObjectUtils.IsDestroyed(exclusiveUser);
        }
        if(!canUnlock)
        {
            // While the holder is alive, an Unlock from any other caller is ignored.
            canUnlock |= ObjectUtils.IsSameObject(user, exclusiveUser);
        }
        if(canUnlock)
        {
            exclusiveUser = null;
        }
    }

    public float GetValue()
    {
        return param.Get();
    }

    public void Set(float value, MonoBehaviour user)
    {
        if(ObjectUtils.IsSameObject(user, exclusiveUser))
        {
            param.Set(value);
        }
    }

    [RuntimeInfo]
    string DebugInfo()
    {
        return "exclusiveUser: " + ObjectUtils.ObjectInfo(exclusiveUser) + "\n" 
            + (param == null ? "param is null" : string.Format("Current value: {0}", param.Get()));
    }
}
