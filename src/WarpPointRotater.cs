/*
 * Turns the rotater from 0 to -180 degrees about local Z while an orb sits in the OrbSwitch, and
 * back again when it leaves. Start subscribes to the attach and detach events. Each handler sets
 * the flag and makes spinCollider solid. Update moves rotFrac at 0.5 per second, so a full turn
 * takes two seconds, shapes it with rotationCurve, and turns the collider back into a trigger once
 * either end is reached.
 */
using UnityEngine;
public class WarpPointRotater : MonoBehaviour
{
    private void Start()
    {
        this.orbSwitch.orbAttached += new OrbSwitch.OrbSwitchEvent(this.OnOrbAttached);
        this.orbSwitch.orbDetached += new OrbSwitch.OrbSwitchEvent(this.OnOrbDetached);
    }

    private void OnOrbAttached()
    {
        this.orbIsAttached = true;
        this.spinCollider.isTrigger = false;
    }

    private void OnOrbDetached()
    {
        this.orbIsAttached = false;
        this.spinCollider.isTrigger = false;
    }

    private void Update()
    {
        if (this.orbIsAttached)
        {
            // rotFrac moves before the collider check, so a turn that has just started is not
            // mistaken for one at rest.
            this.rotFrac = Mathf.MoveTowards(this.rotFrac, 1f, Time.deltaTime * 0.5f);
        }
        else
        {
            this.rotFrac = Mathf.MoveTowards(this.rotFrac, 0f, Time.deltaTime * 0.5f);
        }
        float curvedRotFrac = this.rotationCurve.Evaluate(this.rotFrac);
        Vector3 euler = new Vector3(0f, 0f, -180f * curvedRotFrac);
        this.rotater.localRotation = Quaternion.Euler(euler);
        // The collider stays solid only while the turn is under way and becomes a trigger again
        // once rotFrac is exactly 0 or 1.
        if (!this.spinCollider.isTrigger && (this.rotFrac >= 1f || this.rotFrac <= 0f))
        {
            this.spinCollider.isTrigger = true;
        }
    }

    public OrbSwitch orbSwitch;

    public WarpPoint warpPoint;

    public Transform rotater;

    public Collider spinCollider;

    public AnimationCurve rotationCurve;

    private bool orbIsAttached;

    private float rotFrac;
}
