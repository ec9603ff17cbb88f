/*
 * Carries the frozen player out of the arena along a path. When every carrying drone has reported
 * through DroneAttached, or when StartFlyUp is called directly, the player is frozen and a state
 * machine in Update takes over. It lifts the player 3 units, flies them to the path's first point
 * while spinning them, and follows smoothPath for flyPathTime seconds. It then unfreezes the
 * player and hides the drones, and one second later it goes back to inactive. stateTimer is shared
 * by all states and is reset at each change.
 */
using UnityEngine;

public class BossTransversiumFlyOut : MonoBehaviour
{
    public SmoothPath smoothPath;
    public float flyPathTime = 6f;
    public Transform firstTransformInPath;
    public Transform groundTransformAtReleasePlayer;

    public BossTranversiumCameraLogic bossCamLogic;

    public BossTranversiumDrone[] dronesCarryingPlayer;

    public AnimationCurve flyUpCurve;
    public AnimationCurve flyPathCurve;
    public AnimationCurve flyToFirstPointCurve;

    MyState myState;
    float stateTimer;

    Vector3 flyUpStartPos;

    float distanceToStartPoint;

    int dronesAttachedCounter;

    void Start()
    {
        myState = MyState.inactive;
    }

    public void DroneAttached()
    {
        // This counts calls, not distinct drones. StartFlyUp runs when the count equals the array
        // length; later calls overshoot and never match again.
        dronesAttachedCounter++;
        if (dronesAttachedCounter == dronesCarryingPlayer.Length)
            StartFlyUp();
    }

    public void StartFlyUp()
    {
        // This guard stops a second call from restarting a flight that is already running.
        if (myState != MyState.inactive)
            return;

        stateTimer = 0f;
        myState = MyState.flyUp;

        Globals.player.Freeze();
        Globals.player.FreezePhysics();
        flyUpStartPos = Globals.player.transform.position;
        // The distance is measured from the lifted point, 3 units above the start. It stretches
        // the second leg; for example, 6 units makes that leg run from 3 s to 4 + 6/3 = 6 s.
        distanceToStartPoint = (firstTransformInPath.position - (flyUpStartPos + Vector3.up * 3f)).magnitude;

        bossCamLogic.BossKilled();
    }

    void UpdateFlyUp()
    {
        // For the first second nothing moves. The lift then rises from 0 to 3 units between 1 s
        // and 3 s, shaped by flyUpCurve.
        float t1 = Mathf.InverseLerp(1f, 3f, stateTimer);
        t1 = flyUpCurve.Evaluate(t1);

        Vector3 playerPos = flyUpStartPos + Vector3.up * 3f * t1;

        float t2 = Mathf.InverseLerp(3f, 4f + distanceToStartPoint / 3f, stateTimer);
        t2 = flyToFirstPointCurve.Evaluate(t2);

        // Once the curved progress is above zero, the graphics spin 72 degrees per second about
        // local z, and the position blends from the lifted point to the path's start.
        if (t2 > 0f)
        {
            Vector3 euler = Globals.player.gfx.localRotation.eulerAngles;
            euler.z += 360f * Time.deltaTime * 0.2f;
            Globals.player.gfx.localRotation = Quaternion.Euler(euler);

            playerPos = Vector3.Lerp(flyUpStartPos + Vector3.up * 3f * t1, firstTransformInPath.position, t2);

        }

        Globals.player.transform.position = playerPos;

        // The state advances only when flyToFirstPointCurve outputs at least 1, so its last key
        // must reach 1.
        if (t2 >= 1f)
        {
            myState = MyState.flyPath;
            stateTimer = 0f;
        }
    }

    void UpdateFlyPath()
    {
        // InverseLerp clamps its result, so t stays in 0..1 before the curve is applied.
        float t = Mathf.InverseLerp(0f, flyPathTime, stateTimer);
        t = flyPathCurve.Evaluate(t);

        Vector3 playerPos = smoothPath.GetPosition(t);

        Globals.player.transform.position = playerPos;

        Vector3 euler = Globals.player.gfx.localRotation.eulerAngles;
        // The graphics spin at 360 × 0.35 = 126 degrees per second along the path.
        euler.z += 360 * Time.deltaTime * 0.35f;
        Globals.player.gfx.localRotation = Quaternion.Euler(euler);

        if (t >= 1f)
        {
            stateTimer = 0f;
            myState = MyState.releasePlayer;
            Globals.player.UnFreeze();
            Globals.player.UnFreezePhysics();
            Globals.player.SetCustomSpeedScale(1f, 0f);
            for (int i = 0; i < dronesCarryingPlayer.Length; ++i)
                dronesCarryingPlayer[i].gameObject.SetActive(false);
        }
    }

    void UpdateReleasePlayer()
    {
        // This state only waits one second before going back to inactive.
        if (stateTimer > 1f)
            myState = MyState.inactive;
    }

    void Update()
    {
        // The timer also runs in the inactive state, which is why StartFlyUp zeroes it.
        stateTimer += Time.deltaTime;

        switch (myState)
        {
            case MyState.flyUp:
                UpdateFlyUp();
                break;
            case MyState.flyPath:
                UpdateFlyPath();
                break;
            case MyState.releasePlayer:
                UpdateReleasePlayer();
                break;
        }
    }

    enum MyState
    {
        inactive,
        flyUp,
        flyPath,
        releasePlayer
    }

}
