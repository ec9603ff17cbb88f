/*
 * First segment: EnterOrb starts an orb here, fades its graphics into the pipe and can close the
 * entrance behind it. Movement then drives the pipe system's follow transform between the attach
 * points with an optional boost, and hands the orb on with any overflow.
 */
using UnityEngine;

public class PipeEntrance : Pipe {
    /// <summary>
    /// When set, the entrance closes after one orb, and the container then refuses put-downs.
    /// </summary>
    public bool closeAfterUse;
    public OrbContainer orbContainer;
    public Animator closerAnimator;
    public ParticleSystem vfx;
    public float travelTime = 0.5f;
    public PipeBooster temporarySpeedBoost = new PipeBooster();

    int _closePipe = Animator.StringToHash("_ClosePipe");

    void Awake() {
        // Keeps the closed pose when the object is disabled and enabled again.
        closerAnimator.keepAnimatorStateOnDisable = true;
    }

    /// <summary>
    /// On load, a closeAfterUse entrance is shown closed and blocks put-downs.
    /// </summary>
    public void LoadCompleted() {
        if (closeAfterUse) {
            closerAnimator.Play("PipeClosed_Idle");
            orbContainer.disablePutDown = true;
        }
    }

    public void EnterOrb(Orb orb) {
        orbInsideSegment = orb;
        // Starts at zero; unlike GiveOrb, this path neither carries overflow nor reports entry to
        // the pipe system.
        timer = 0;
        orb.FadeGfxIntoPipe();
        if (vfx)
            vfx.Play();
        if (closeAfterUse) {
            closerAnimator.SetTrigger(_closePipe);
            orbContainer.disablePutDown = true;
        }
    }

    protected override void UpdateOrbPosition(float dt) {

        // Scaled by the orb's pipe system's local time speed, like the straight segment.
        timer += dt * orbInsideSegment.GetCurrentPipeSystem().localTimeSpeedScale;
        var travelTime = GetTravelTime();

        if (timer <= travelTime) {

            var frac = timer / travelTime;

            if (isMirrored) {
                frac = 1f - frac;
            }

            orbInsideSegment.GetCurrentPipeSystem().followTranform.position = Vector3.Lerp(attachPoint1.position, attachPoint2.position, frac);

            temporarySpeedBoost.UpdateBoost(this, frac);

        } else {

            nextPipe.GiveOrb(orbInsideSegment, this, timer - travelTime);
            orbInsideSegment = null;
        }
    }
}
