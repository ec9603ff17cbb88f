/*
 * Opens a key door, or failing that an ancestor room, once the key's path has finished and the
 * player stands in the trigger. PathFinished arms it, or debugTest does in Start. The first frame
 * both conditions hold, it fades the path and raises doorTriggered; 0.33 s later it opens once and
 * stops updating.
 */
using BitCode;
using UnityEngine;


public class KeyDoorTrigger : MonoBehaviour
{
    public KeyPathToDoor pathToDoor;
    public KeyDoorBehavior keyDoor;
    public AncestorRoomLogicTeleport ancestorRoom;

    public bool debugTest;
    private bool pathFinished; 
    private bool triggered;
    /// <summary>
    /// Set and cleared only by the player collider's enter and exit.
    /// </summary>
    private bool playerInsideTrigger;

    private float timer;

    private bool finished;

    public delegate void KeyDoorTriggerEVent();
    public event KeyDoorTriggerEVent doorTriggered;

    private void Start()
    {
        if (debugTest)
        {
            pathFinished = true;
        }
    }

    public void PathFinished()
    {
        pathFinished = true;
    }

    private void OnTriggerEnter(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            playerInsideTrigger = true;
        }
    }

    private void OnTriggerExit(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            playerInsideTrigger = false;
        }
    }

    private void Update()
    {
        if (finished)
        {
            return;   
        }

        // This runs once, when the player first stands in the trigger after the path is finished.
        if (pathFinished && playerInsideTrigger && !triggered)
        {
            triggered = true;
            pathToDoor.FadePathBackToNormal();

            if (doorTriggered != null)
            {
                doorTriggered.Invoke();   
            }
        }

        if (triggered)
        {
            // The delay lets the path fade begin before opening; finished then makes Update return
            // at once, so opening happens only once.
            timer += Time.deltaTime;
            if (timer > 0.33F)
            {
                finished = true;
                // keyDoor takes priority; if neither is assigned nothing opens, but finished is
                // still set.
                if (keyDoor)
                {
                    keyDoor.OpenDoor();
                }
                else if (ancestorRoom)
                {
                    ancestorRoom.OpenAncestorRoom();
                }
                
            }
        }
    }
}
