/*
 * Raises the orb egg's gravity to 1000 while its primary collider is inside this trigger and
 * restores the earlier value on exit.
 */
using UnityEngine; 

public class OrbEggFakeHangTimeTRigger : MonoBehaviour
{
    public RemoteControlledOrbEggNew remoteControlledOrbEggNew;

    private float startGravity = 0f;

    private void Start()
    {
        // Gravity is read once in Start, so exit restores this value and discards any change made
        // to it later.
        startGravity = remoteControlledOrbEggNew.gravity;
    }

    private void OnTriggerEnter(Collider other)
    {
        if(other == remoteControlledOrbEggNew.primaryCollider)
        {
            remoteControlledOrbEggNew.gravity = 1000f;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if(other == remoteControlledOrbEggNew.primaryCollider)
        {
            remoteControlledOrbEggNew.gravity = startGravity;
        }
    }
}
