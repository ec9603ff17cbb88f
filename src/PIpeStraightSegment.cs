/*
 * Moves an orb in a straight line between the pipe's two attach points through the pipe system's
 * follow transform, applies an optional speed boost, then hands the orb to the next pipe with any
 * leftover time.
 */
using UnityEngine;

public class PIpeStraightSegment : Pipe {
    public PipeBooster temporarySpeedBoost = new PipeBooster();

    protected override void UpdateOrbPosition(float dt) {

        // Scaled by the system's local time speed, so a scale of 2 halves the real time spent in
        // this segment.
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

            // The overflow carries on; e.g. a timer of 0.52 s against 0.5 s of travel gives the
            // next pipe a start of 0.02 s.
            nextPipe.GiveOrb(orbInsideSegment, this, timer - travelTime);
            orbInsideSegment = null;
        }
    }
}
