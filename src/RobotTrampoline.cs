/*
 * When a jumping OrbBot enters this trigger, its vertical velocity is reversed and its horizontal
 * velocity cut to 80% before JumpPadJump relaunches it.
 */
using Gameplay;
using UnityEngine;

public class RobotTrampoline : MonoBehaviour
{
    void OnTriggerEnter(Collider other)
    {
        OrbBot orbBot = other.GetComponentInParent<OrbBot>();
        if (orbBot == null) return;

        if (!orbBot.IsInJumpingState()) return;
        
        Vector3 rigidbodyVelocity = orbBot.GetRigidbodyVelocity();
        rigidbodyVelocity.y *= -1;
        rigidbodyVelocity.x *= 0.8f;
        rigidbodyVelocity.z *= 0.8f;
        orbBot.JumpPadJump(rigidbodyVelocity);
    }
}
