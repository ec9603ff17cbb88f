/*
 * When the egg's primary collider enters this trigger, passes the configured rigidbody to the egg
 * as its moving ground.
 */
using UnityEngine;

public class RemoveControlledEggSetMovingGroundTrigger : MonoBehaviour
{
    public RemoteControlledOrbEggNew orbEggNew;
    public Rigidbody movingGroundRigidBody;

    void OnTriggerEnter(Collider coll)
    {
        if (orbEggNew.primaryCollider == coll)
        {
            orbEggNew.ExternalSetMovingGround(movingGroundRigidBody);
        }
    }
}
