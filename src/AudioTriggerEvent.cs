/*
 * Starts or stops an audio source when the player's collider enters this object's box trigger,
 * after a configurable delay. OnTriggerEnter only arms the schedule and resets the timer. Update
 * then advances the timer, runs HandleAction once the delay has elapsed and disarms the schedule.
 * With playOnce set, only the first entry ever arms it.
 */
using FMODUnity;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;

[RequireComponent(typeof(BoxCollider))]
public class AudioTriggerEvent : MonoBehaviour
{
    #region Static Variables
    public enum ActionType
    {
        Start,
        Stop
    }
    #endregion

    [FormerlySerializedAs("startAud")]
    public AudioSourceController        targetAudioEvent;
    public bool                         playOnce = true;

    private bool                        isScheduled            = false;
    private bool                        hasPlayed              = false;

    [Space]
    public ActionType                   triggerType            = ActionType.Start;
    public float                        triggerDelay           = 0f;
    private float                       timer                  = 0f;

    #region MonoBehaviour Functions
    // Start is called before the first frame update
    void Start()
    {
        // Forces the collider into trigger mode so that OnTriggerEnter is raised instead of a
        // physical collision.
        if(!GetComponent<Collider>().isTrigger)
        {
            GetComponent<Collider>().isTrigger = true;
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other == Globals.player.collider)
        {
            if (playOnce)
            {
                if (hasPlayed == false)
                {
                    // hasPlayed is set when the action is scheduled, not when it runs, so a second
                    // entry during the delay is ignored.
                    isScheduled = true;
                    timer = 0f;
                    hasPlayed = true;
                }
            }
            else
            {
                // Re-entering before the delay has elapsed restarts the countdown from zero and
                // pushes the action later.
                isScheduled = true;
                timer = 0f;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!isScheduled)
        {
            return;
        }
        timer += Time.deltaTime;

        // With a triggerDelay of 0 the action runs on the first Update after entry, and it runs
        // once per arming.
        if (timer >= triggerDelay)
        {
            HandleAction();          
            isScheduled = false;
        }
    }

    private void HandleAction()
    {
        switch (triggerType)
        {
            case ActionType.Start:
                Audio.Play(targetAudioEvent, this);
                break;
            case ActionType.Stop:
                Audio.Stop(targetAudioEvent, this);
                break;
        }
    }
    #endregion
}
