/*
 * Changes the remote-controlled orb egg's container while the egg's primary collider is inside
 * this trigger. Two flags pick one of three modes. setRequiredYDistInstead takes priority and
 * switches minimumYDist between 0.2 inside and 3 outside. Otherwise setCustomGrabRangeInstead lets
 * Update blend a custom container radius from the egg's position. With neither flag set, pickup is
 * disabled while the egg is inside.
 */
using UnityEngine;

public class OrbEggDisableOrbContainerTRigger : MonoBehaviour
{
    public RemoteControlledOrbEggNew remoteControlledOrbEggNew;

    public bool setCustomGrabRangeInstead;
    public Transform blendXAxisForGrabRadius;
    public bool setRequiredYDistInstead;

    /// <summary>
    /// Only grab-range mode sets this; while it is true, Update rewrites the radius every frame.
    /// </summary>
    private bool orbEggInside = false;

    private void OnTriggerEnter(Collider other)
    {
        if (other == remoteControlledOrbEggNew.primaryCollider)
        {
            if (setRequiredYDistInstead)
                remoteControlledOrbEggNew.orbContainer.minimumYDist = 0.2f;
            else
            {
                if (setCustomGrabRangeInstead)
                {
                    orbEggInside = true;
                }
                else
                    remoteControlledOrbEggNew.orbContainer.disablePickUp = true;
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other == remoteControlledOrbEggNew.primaryCollider)
        {
            if (setRequiredYDistInstead)
                remoteControlledOrbEggNew.orbContainer.minimumYDist = 3f;
            else
            {
                if (setCustomGrabRangeInstead)
                {
                    // On exit the radius goes back to 0, and clearing orbEggInside stops Update
                    // from overwriting it.
                    remoteControlledOrbEggNew.orbContainer.SetCustomContainerRadius(0f);
                    orbEggInside = false;
                }
                else
                    remoteControlledOrbEggNew.orbContainer.disablePickUp = false;
            }
        }
    }

    private void Update()
    {
        if(orbEggInside)
        {
            // f is the egg's x coordinate in the local space of blendXAxisForGrabRadius.
            float f = blendXAxisForGrabRadius.worldToLocalMatrix.MultiplyPoint(remoteControlledOrbEggNew.transform.position).x;

            float f2 = Mathf.InverseLerp(0f, 2f, f);
            // Example: a local x of 1 gives f2 = 0.5 and a radius of 3.5. An x of 0 or less gives
            // 3, and an x of 2 or more gives 4.
            float blendedRadius = Mathf.Lerp(3f, 4f, f2);

            remoteControlledOrbEggNew.orbContainer.SetCustomContainerRadius(blendedRadius);
        }
    }
}
