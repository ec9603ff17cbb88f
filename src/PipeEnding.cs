/*
 * Final segment: moves the pipe system's follow transform from attachPoint1 to attachPoint2, then
 * places the orb in orbContainer. It plays vfx once per orb and fades the orb's graphics near the
 * end. When pipeIsEndingSoon is set, it holds the orb's height until late in the trip. On exit it
 * detaches the orb from its pipe system, resets the per-orb flags and plays an optional sound.
 */
using UnityEngine;

public class PipeEnding : Pipe {
    public OrbContainer orbContainer;
    public OrbGrabTrigger grabTrigger;
    public ParticleSystem vfx;
    bool fadedOrbGfxBackOut;
    bool hasplayed;

    public AudioSourceController audOptionalExitPipe;

    protected override void Start() {
        base.Start();
        if (grabTrigger) {
            // The grab trigger gets this pipe's system.
            grabTrigger.pipeSystem = pipeSystem;
        }
    }

    protected override void UpdateOrbPosition(float dt) {

        // Unlike the other segments, time here is not scaled by the local time speed.
        timer += dt;
        var travelTime = GetTravelTime();

        if (vfx && !hasplayed) {
            vfx.Play();
            hasplayed = true;
        }

        if (timer <= travelTime) {

            var frac = timer / travelTime;

            if (isMirrored) {
                frac = 1f - frac;
            }

            // Fires once per pass, after 90% of the path.
            if (!fadedOrbGfxBackOut && frac > 0.9f) {
                orbInsideSegment.FadeGfxOutOfPipe();
                fadedOrbGfxBackOut = true;
            }

            var pos = Vector3.Lerp(attachPoint1.position, attachPoint2.position, frac);

            float f = 1f;
            if (pipeIsEndingSoon)
                f = Mathf.InverseLerp(GetTravelTime() * pipeEndingStartFrac, GetTravelTime(), timer);
            pos.y = Mathf.Lerp(attachPoint1.position.y, attachPoint2.position.y, f);

            orbInsideSegment.GetCurrentPipeSystem().followTranform.position = pos;

        } else {
            // Stops following and leaves the pipe system before attaching, then snaps to the
            // container's attach point.
            orbInsideSegment.SetTransformToFollow(null);
            orbInsideSegment.SetCurrentPipeSystem(null);
            orbContainer.AttachOrb(orbInsideSegment);
            orbInsideSegment.SetTransformToFollow(orbContainer.orbAttachPos);
            orbInsideSegment.transform.position = orbContainer.orbAttachPos.position;
            orbInsideSegment = null;
            // Reset so the next orb gets the fade and vfx again.
            fadedOrbGfxBackOut = false;
            hasplayed = false;
            if (audOptionalExitPipe != null)
                Audio.Play(audOptionalExitPipe, this);
        }
    }
}
