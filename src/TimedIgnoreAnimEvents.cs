/*
 * Makes the handler ignore all animation events from Awake until more than ignoreDuration seconds
 * of frame time have passed. It then turns events back on once and stops counting.
 */
using UnityEngine;

public class TimedIgnoreAnimEvents : MonoBehaviour
{
    public AnimEventHandler animEventHandler;
    public float ignoreDuration;
    float _timer;
    bool _didCancelIgnore;

    void Awake()
    {
        animEventHandler.ignoreAllEvents = true;
    }

    void Update()
    {
        if (_didCancelIgnore)
        {
            return;
        }

        _timer += Time.deltaTime;
        if (_timer > ignoreDuration)
        {
            animEventHandler.ignoreAllEvents = false;
            _didCancelIgnore = true;
        }
    }
}
