/*
 * Opens a two-leaf door a set delay after a pressure plate goes down or the player enters an
 * optional trigger, then closes it when the player walks into a second trigger. The callbacks only
 * set a flag or check state: Update performs the timed opening and OnTriggerEnter performs the
 * closing, and each raises its own event.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

public class Ch1FirstDoor : MonoBehaviour
{
    private void Start()
    {
        // Keeping animator state on disable leaves the leaves where they are if the object is
        // disabled and enabled again.
        animators[0].keepAnimatorStateOnDisable = true;
        animators[1].keepAnimatorStateOnDisable = true;
        pressurePlateInteractive.plateDown += OnButtonPressed;
        trigger.OnTriggerEnterEvent += OnTriggerEnter;
        // The trailer trigger is optional, so it is only subscribed when one is assigned.
        if (trailer_trigger_open)
        {
            trailer_trigger_open.OnTriggerEnterEvent += OnTrailer_trigger_open;
        }
    }

    private void OnTrailer_trigger_open(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            buttonPressed = true;
        }
    }

    private void OnButtonPressed()
    {
        buttonPressed = true;
    }

    private void Update()
    {
        if (buttonPressed)
        {
            // delayTimer is not reset after opening, so a later press would open on the next frame
            // without waiting openDelay again.
            delayTimer += Time.deltaTime;
            if (delayTimer > openDelay)
            {
                animators[0].SetTrigger("_Open");
                animators[1].SetTrigger("_Open");
                _isClosed = false;
                buttonPressed = false;
                UniverseEvent.Trigger(opening, this);
                RumbleManager.Rumble(rumbleOpen, gameObject);
            }
        }
    }

    private void OnTriggerEnter(Collider coll)
    {
        // _isClosed starts true, so entering the trigger before the door has opened does nothing.
        if (_isClosed)
            return;
        if (coll == Globals.player.collider)
        {
            animators[0].SetTrigger("_Close");
            animators[1].SetTrigger("_Close");
            _isClosed = true;
            // This collider is only turned on here, and nothing in this class turns it off again.
            extraColliderAfterDoorCloses.enabled = true;
            UniverseEvent.Trigger(closing, this);
        }
    }

    public Animator[] animators = new Animator[2];
    public PressurePlateInteractive pressurePlateInteractive;
    public CollisionEvents trigger;
    public Collider extraColliderAfterDoorCloses;
    public float openDelay;
    public UniverseEvent opening;
    public UniverseEvent closing;
    public CollisionEvents trailer_trigger_open;
    public RumbleSettings rumbleOpen;
    private bool buttonPressed;
    private float delayTimer;
    private bool _isClosed = true;
}
