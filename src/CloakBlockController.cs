/*
 * Makes a block solid and physical only while the player carries pullOrb's orb, and otherwise
 * leaves it a kinematic trigger. Each frame it drives the block against the orb's horizontal
 * ground velocity at 0.66 of its speed when that speed exceeds 1.5, and otherwise stops it.
 */
using UnityEngine;

public class CloakBlockController : MonoBehaviour
{
    public PullPhysicsOrb pullOrb;

    public Collider moveColl;


    private Rigidbody myRigidBody;

    private void Start()
    {
        myRigidBody = GetComponent<Rigidbody>();
    }

    private void Update()
    {
        if (Globals.player.GetCarriedOrb() == pullOrb.pullOrb)
        {
            moveColl.isTrigger = false;
            myRigidBody.isKinematic = false;
        }
        else
        {
            moveColl.isTrigger = true;
            myRigidBody.isKinematic = true;
        }

        Vector3 pos = transform.position;
        Vector3 moveTo = pos;

        // Compares squared lengths, avoiding a square root.
        if (pullOrb.GetGroundVelocity().sqrMagnitude > 1.5f * 1.5f)
        {
            moveTo.x -= pullOrb.GetGroundVelocity().x * Time.deltaTime * 0.66f;
            moveTo.z -= pullOrb.GetGroundVelocity().z * Time.deltaTime * 0.66f;
        }

        // A zero deltaTime would divide by zero, so the velocity is zeroed instead.
        if (Time.deltaTime > 0f)
            myRigidBody.velocity = (moveTo - pos) / Time.deltaTime;
        else
            myRigidBody.velocity = Vector3.zero;
    }
}
