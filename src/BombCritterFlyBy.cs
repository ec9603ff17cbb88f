/*
 * Moves this object along a smooth path once the player's collider enters the trigger, firing the
 * start and stop universe events. After flyTimeTotal seconds it disables itself and the animator.
 */
using UnityEngine;
using FMODUnity;
public class BombCritterFlyBy : MonoBehaviour
{

    public SmoothPath smoothPath;
    public CollisionEvents trigger;
    public Animator animator;
    public float flyTimeTotal = 20;
    public float cycleOffset;
    public UniverseEvent evtStartFlying;
    public UniverseEvent evtStopFlying;

    bool flyingActive;
    float timer;

    void Start()
    {
        trigger.OnTriggerEnterEvent += Trigger_OnTriggerEnterEvent;
        animator.SetFloat(_cycleOffset, cycleOffset);
    }

    private void Trigger_OnTriggerEnterEvent(Collider coll)
    {
        // Only the first player entry starts the flight.
        if ( flyingActive )
        {
            return;
        }

        if ( coll == Globals.player.collider )
        {
            flyingActive = true;
            UniverseEvent.Trigger( evtStartFlying, this, "evtStartFlying" );
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (flyingActive)
        {
            timer += Time.deltaTime;
            if ( timer > flyTimeTotal )
            {
                enabled = false;
                animator.enabled = false;

                UniverseEvent.Trigger( evtStopFlying, this, "evtStopFlying" );
            }
            // The path parameter is elapsed time over flyTimeTotal, so 5 s of 20 gives 0.25. This
            // still runs on the frame that disables the component.
            transform.position = smoothPath.GetPosition( timer / flyTimeTotal );
            transform.forward = smoothPath.GetDirection( timer / flyTimeTotal );
        }
    }

    /// <summary>
    /// Hashed once at field initialisation, before Start uses it.
    /// </summary>
    int _cycleOffset = Animator.StringToHash("_cycleOffset");
}
