/*
 * While the player carries pullPhysicsOrb's orb, each physics step places the blocker centerOffset
 * units past center. It sits along the horizontal direction pointing away from pullPhysicsOrb's
 * transform and faces that way. The blocker collider is enabled only while the orb is carried.
 */
using UnityEngine;

public class WalkAroundBlocker : MonoBehaviour
{
    public Collider blocker;
    public PullPhysicsOrb pullPhysicsOrb;
    public Transform center;
    public float centerOffset = 5f;
    public bool updateHeight;

    void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    private void FixedUpdate()
    {
        bool orbHeld = Globals.player.GetCarriedOrb() == pullPhysicsOrb.pullOrb;
        if (orbHeld)
        {
            var c = center.position;
            var v = c - pullPhysicsOrb.transform.position;
            v.y = 0;
            v.Normalize();
            Debug.DrawLine(c, c + (v * 10f), Color.red);

            var endPos = c + v * centerOffset;
            // Keeps the blocker's current height unless updateHeight is set.
            if (!updateHeight)
                endPos.y = blocker.transform.position.y;

            blocker.transform.position = endPos;
            blocker.transform.forward = v;
        }
        blocker.enabled = orbHeld;
    }
}
