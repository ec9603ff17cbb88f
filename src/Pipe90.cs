/*
 * Moves an orb through a 90-degree bend in a fixed time. The first quarter of the trip runs from
 * attachPoint1 toward point2, the middle half swings around rotCenter from point2 to point3, and
 * the last quarter runs from point3 to attachPoint2. While rounding the corner, it pushes the pipe
 * system's local time speed scale up or down according to speedBoost. It then hands the orb on
 * with the leftover time.
 */
using UnityEngine;

public class Pipe90 : Pipe {
    public Transform point2;
    public Transform point3;
    public Transform rotCenter;
    /// <summary>
    /// Seconds at speed scale 1; replaces the length-based time from Pipe.
    /// </summary>
    public float travelTime = 0.5f;
    public float speedBoost = 1f;

    protected override void UpdateOrbPosition(float dt) {

        timer += dt * pipeSystem.localTimeSpeedScale;
        var travelTime = GetTravelTime();

        if (timer <= travelTime) {

            var frac = timer / travelTime;

            if (isMirrored) {
                frac = 1f - frac;
            }

            // The constant 0.25 serves here as the fraction where the first leg ends.
            if (frac < standardTravelTimePerUnit) { // straight down
                var p1 = attachPoint1.position;
                var p2 = point2.transform.position;
                var fracLocal = frac / 0.2f;
                orbInsideSegment.transform.position = Vector3.Lerp(p1, p2, fracLocal);

            } else if (frac < 0.75f) { // around corner
                // Maps frac 0.25 to 0.75 onto 0 to 1; e.g. frac 0.5 gives 0.5.
                var localFrac = (frac - standardTravelTimePerUnit) / 0.5f;
                var p1 = point2.transform.position;
                var p2 = point3.transform.position;
                var v1 = p1 - rotCenter.position;
                var v2 = p2 - rotCenter.position;
                // Interpolating the offsets from rotCenter, not the points themselves, keeps the
                // orb on a circular arc.
                var slerp = Vector3.Slerp(v1, v2, localFrac);
                var functionFrac = localFrac;
                // Flipped back so the boost grows along the direction of travel even when
                // mirrored.
                if (isMirrored) {
                    functionFrac = 1f - localFrac;
                }
                if (speedBoost >= 0) {
                    // Max never lowers a higher scale set elsewhere. E.g. speedBoost 1 at
                    // functionFrac 0.5 asks for 1.5; a negative boost uses Min and can only lower
                    // the scale.
                    pipeSystem.SetLocalTimeSpeedScale(Mathf.Max(pipeSystem.localTimeSpeedScale, 1f + functionFrac * speedBoost));
                } else {
                    pipeSystem.SetLocalTimeSpeedScale(Mathf.Min(pipeSystem.localTimeSpeedScale, 1f + functionFrac * speedBoost));
                }
                orbInsideSegment.transform.position = rotCenter.position + slerp;

            } else { // final straight part
                var p1 = point3.position;
                var p2 = attachPoint2.position;
                // Maps frac 0.75 to 1 onto 0 to 1.
                var straightFrac = (frac - 0.75f) / standardTravelTimePerUnit;
                orbInsideSegment.transform.position = Vector3.Lerp(p1, p2, straightFrac);

            }

        } else {

            nextPipe.GiveOrb(orbInsideSegment, this, timer - travelTime);
            orbInsideSegment = null;
        }
    }

    public override float GetTravelTime() {
        return travelTime / pipeSystem.speedScale;
    }

    protected override float GetPipeLength() {
        var p2 = point2.position;
        var p3 = point3.position;

        var straightPartLength = Vector3.Distance(attachPoint1.position, p2) + Vector3.Distance(attachPoint2.position, p3);
        var diffX = Mathf.Abs(p3.x - p2.x);
        // Treats the bend as a quarter circle whose radius is the X distance between point2 and
        // point3; e.g. 2 units gives about 3.14.
        var curvedPartLength = Mathf.PI / 2f * diffX;

        return straightPartLength + curvedPartLength;
    }
}
