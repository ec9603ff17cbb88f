/*
 * Moves the pipe system's follow transform along a smooth path over this pipe's travel time,
 * scaled by the system's speed, and at the end hands the orb and its leftover time to the next
 * pipe.
 */
using UnityEngine;

[RequireComponent(typeof(SmoothPath))]
public class PipeSpline : Pipe
{
	SmoothPath smoothPath;

    public PipeBooster temporarySpeedBoost = new PipeBooster();

    private void Awake()
    {
		smoothPath = GetComponent<SmoothPath>();
    }

    protected override void UpdateOrbPosition(float dt)
	{
        timer += dt * orbInsideSegment.GetCurrentPipeSystem().localTimeSpeedScale;

        float travelTime = GetTravelTime();
        if (timer <= travelTime)
        {
            float frac = timer / travelTime;
            // A mirrored pipe is run from the path's end back to its start.
            if (isMirrored)
            {
                frac = 1.0f - frac;
            }

            Vector3 pos = smoothPath.GetPosition(frac);
            orbInsideSegment.GetCurrentPipeSystem().followTranform.position = pos;

            temporarySpeedBoost.UpdateBoost(this, frac);
        }
        else
        {
            // For example, with a travel time of 2 s and a timer of 2.1 s, the next pipe starts
            // with 0.1 s already spent.
            nextPipe.GiveOrb(orbInsideSegment, this, timer - travelTime);
            orbInsideSegment = null;
        }
	}

    protected override float GetPipeLength()
    {
        return smoothPath.GetLength();
    }

    protected override float GetPipeLengthEditor()
    {
        return GetComponent<SmoothPath>().GetLength();
    }

    public void RefreshSmoothPath()
    {
        smoothPath.HandleModification(SmoothPath.Modification.All);
    }

}
