/*
 * Runs a chosen audio action a set number of seconds after Trigger is called. Trigger records the
 * due time, and Update performs the action once Time.time has passed it. Play and Stop forward to
 * the assigned audio source controller. If no AudioGlobals instance exists, the GameObject
 * deactivates itself in Start.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using Debug = UnityEngine.Debug;

public class AudioUniverseAction : MonoBehaviour
{
    #region Static Variables
    public enum Action
    {
        SetOverrideStratum,
        UnsetOverrideStratum,
        Play,
        Stop
    }
    #endregion

    public AudioUniverseController  universeController;
    public AudioSourceController    audioSourceController;
    public Action                   action                  = Action.SetOverrideStratum;
    [Range(0.001f, 20f)]
    public float                    modifierTransitionDuration = 5f;
    [Range(0f, 20f)]
    public float                    delay                   = 0f;
    [Range(0f, 2f)]
    public float                    parameterValue          = 0f;
    private bool                    doPerform               = false;
    private float                   triggerTime;

    #region MonoBehaviour Functions
    void Start()
    {
        // Without the global audio object the GameObject is switched off, so Update never performs
        // a scheduled action.
        if(AudioGlobals.instance == null)
        {
            gameObject.SetActive(false);
            return;
        }

    }
         
    void Update()
    {
        // The strict comparison means that with a delay of 0 the action runs on a later frame than
        // the Trigger call, once Time.time has moved past the recorded time.
        if (doPerform && Time.time > triggerTime)
        {
            Perform();
            doPerform = false;
        }
    }

    /// <summary>
    /// Calling again before the action runs replaces the pending time instead of queueing a second
    /// action. Example: with a delay of 2, calls at t=10 and t=11 give one action after t=13.
    /// </summary>
    public void Trigger()
    {
        doPerform   = true;
        triggerTime = Time.time + delay;
    }

    private void Perform()
    {
        switch (action)
        {
            case Action.SetOverrideStratum:
            {
                break;
            }

            case Action.UnsetOverrideStratum:
            {
                break;
            }

            case Action.Play:
            {
                Audio.Play(audioSourceController, this);
                break;
            }
            case Action.Stop:
            {
                Audio.Stop(audioSourceController, this);
                break;
            }

            default:
            {
                break;
            }
        }


    }
    #endregion


}
