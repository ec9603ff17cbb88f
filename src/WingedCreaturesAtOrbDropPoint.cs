/*
 * Carries a creature along a SmoothPath once the player enters its trigger, while it spins
 * constantly about Y at 80 degrees per second. Start plays the idle animations and sets timer to
 * -delay. Entering the trigger starts the clock, which runs at 0.82 of real time. Leaving only
 * clears playerInsideTrigger, so the flight carries on. Entering again does not reset the timer.
 */
using UnityEngine;
public class WingedCreaturesAtOrbDropPoint : MonoBehaviour
{
    private void Start()
    {
        this.animator_orbBody.Play("DropOrb");
        this.animator_wings.Play("DroppedFlyIdle");
        this.animator_orbBody.keepAnimatorStateOnDisable = true;
        this.animator_wings.keepAnimatorStateOnDisable = true;
        this.trigger.OnTriggerEnterEvent += this.Trigger_OnTriggerEnterEvent;
        this.trigger.OnTriggerExitEvent += this.Trigger_OnTriggerExitEvent;
        // The wait is in timer units, e.g. delay 1 is about 1.22 real seconds. While the timer is
        // negative, InverseLerp clamps to 0 and the creature is held at the path start.
        this.timer = -this.delay;
    }

    private void Trigger_OnTriggerEnterEvent(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            this.playerInsideTrigger = true;
            this.isActive = true;
        }
    }

    private void Trigger_OnTriggerExitEvent(Collider coll)
    {
        if (coll == Globals.player.collider)
        {
            this.playerInsideTrigger = false;
        }
    }

    private void Update()
    {
        if (this.isActive)
        {
            // At this rate the default time of 10 spans about 12.2 real seconds.
            this.timer += Time.deltaTime * 0.82f;
            float t = Mathf.InverseLerp(0f, this.time, this.timer);
            t = this.animCurve.Evaluate(t);
            base.transform.position = this.smoothPath.GetPosition(t);
        }
        // The spin runs every frame, even before activation.
        Vector3 eulerAngles = base.transform.localRotation.eulerAngles;
        eulerAngles.y += Time.deltaTime * 80f;
        base.transform.localRotation = Quaternion.Euler(eulerAngles);
    }

    public Animator animator_orbBody;

    public Animator animator_wings;

    public CollisionEvents trigger;

    public float delay;

    public AnimationCurve animCurve;

    public SmoothPath smoothPath;

    public float time = 10f;

    public bool triggerWithCloakOrb;

    private bool isActive;

    private float timer;

    private bool playerInsideTrigger;
}
