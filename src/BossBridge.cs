/*
 * Runs a staged bridge sequence as the player moves along this object's local Z axis. Trigger
 * enter and exit callbacks from the CollisionEvents component set playerInside. While it is true,
 * Update watches the next stage's trigger point, and once the player is behind it, Update enables
 * that stage's collider and fires its animator trigger and event. Reset rewinds the counter and
 * turns off the door and all stage colliders. SetLoad_Finished re-enables the door collider and
 * tells the animator that loading ended.
 */
using UnityEngine;

public class BossBridge : MonoBehaviour
{
    public Animator animator;
    public Collider door;

    public Transform[] triggerPoints;
    public Collider[] colliders;


    public CollisionEvents trigger;
    public UniverseEvent part1Event;
    public UniverseEvent part2Event;
    public UniverseEvent part3Event;
    public UniverseEvent part4Event;

    bool playerInside;

    /// <summary>
    /// Hashed once per instance so each SetTrigger call passes an int id instead of hashing a
    /// string.
    /// </summary>
    int _reset = Animator.StringToHash("_Reset");
    int _part1 = Animator.StringToHash("_Part1");
    int _part2 = Animator.StringToHash("_Part2");
    int _part3 = Animator.StringToHash("_Part3");
    int _part4 = Animator.StringToHash("_Part4");
    int _loadFinished = Animator.StringToHash("_LoadFinished");

    /// <summary>
    /// Index of the next stage. Only Update advances it, by at most one stage per frame, and Reset
    /// returns it to zero.
    /// </summary>
    int triggerCounter;

    void Start()
    {
        animator.keepAnimatorStateOnDisable = true;
        trigger.OnTriggerEnterEvent += OnOtherTriggerEnter;
        trigger.OnTriggerExitEvent += OnOtherTriggerExit;
    }

    void OnOtherTriggerEnter(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            playerInside = true;
        }
    }

    void OnOtherTriggerExit(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            playerInside = false;
            // Separate exit path for the fourth collider: if it is still off and the player leaves
            // behind triggerPoints[2], it is enabled and _Part4 fires, but part4Event is not
            // raised and triggerCounter does not move.
            if (!colliders[3].enabled)
            {
                Transform triggerPoint = triggerPoints[2];
                // Both points go through this transform's world-to-local matrix, so the comparison
                // runs along the bridge's own Z axis whatever its world rotation.
                Vector3 localTriggerPoint = this.transform.worldToLocalMatrix.MultiplyPoint(triggerPoint.position);
                float playerLocalZ = this.transform.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position).z;
                if (playerLocalZ < localTriggerPoint.z)
                {
                    colliders[3].enabled = true;
                    animator.SetTrigger(_part4);
                }
            }
        }
    }

    public void SetLoad_Finished()
    {
        this.door.enabled = true;
        animator.SetTrigger(_loadFinished);
    }

    public void Reset()
    {
        this.door.enabled = false;
        animator.SetTrigger(_reset);
        triggerCounter = 0;
        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = false;
        }
    }

    void Update()
    {
        if (playerInside && triggerCounter < colliders.Length)
        {
            Transform triggerPoint = triggerPoints[triggerCounter];
            Vector3 localTriggerPoint = this.transform.worldToLocalMatrix.MultiplyPoint(triggerPoint.position);
            float playerLocalZ = this.transform.worldToLocalMatrix.MultiplyPoint(Globals.player.transform.position).z;
            // Example: with the trigger point at local z 10, a player at 9.5 fires the stage; at
            // 10.5 nothing happens and the check repeats next frame.
            if (playerLocalZ < localTriggerPoint.z)
            {
                colliders[triggerCounter].enabled = true;
                if (triggerCounter == 0)
                {
                    door.enabled = true;
                    animator.SetTrigger(_part1);
                    UniverseEvent.Trigger(part1Event, this);
                }

                if (triggerCounter == 1)
                {
                    animator.SetTrigger(_part2);
                    UniverseEvent.Trigger(part2Event, this);
                }

                if (triggerCounter == 2)
                {
                    animator.SetTrigger(_part3);
                    UniverseEvent.Trigger(part3Event, this);
                }

                if (triggerCounter == 3)
                {
                    animator.SetTrigger(_part4);
                    UniverseEvent.Trigger(part4Event, this);
                }

                triggerCounter++;
            }
        }
    }
}
