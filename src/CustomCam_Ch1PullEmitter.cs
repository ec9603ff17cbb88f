/*
 * While the player carries a specific pull orb, takes over the camera target with a helper that
 * slides toward a bridge along Z as the pull force builds. After the orb is released, the slide
 * decays at a rate set by player speed, and the target is handed back at zero.
 */
using UnityEngine;

public class CustomCam_Ch1PullEmitter : MonoBehaviour
{
    public Transform customCameraPivot;

    public Orb pullOrb;

    public PullPhysicsOrb pullPhysics;

    public Transform bridge;

    private bool isActive;

    private float lockFrac;

    private void Start()
    {
    }

    private void Update()
    {
        if (!isActive && Globals.player.GetCarriedOrb() == pullOrb)
        {
            isActive = true;
            customCameraPivot.position = Globals.player.transform.position;
            Globals.cameraScript.SetCameraTarget(customCameraPivot);
        }
        else if (isActive && Globals.player.GetCarriedOrb() == null)
        {
            isActive = false;
        }
        if (isActive)
        {
            float pullStrength = pullPhysics.GetPullbackForce();
            // Pullback force from 0 to 3 sets the rate: a force of 1.5 fills lockFrac at 0.5 per
            // second, and zero force freezes it.
            pullStrength = Mathf.InverseLerp(0f, 3f, pullStrength);
            lockFrac = Mathf.MoveTowards(lockFrac, 1f, Time.deltaTime * pullStrength);
        }
        else if (!isActive && Globals.cameraScript.target == customCameraPivot)
        {
            // Standing still holds lockFrac in place; at speed 5 or more it drains at 0.4 per
            // second.
            float t = Globals.player.GetVelocity().magnitude;
            t = Mathf.InverseLerp(0f, 5f, t);
            lockFrac = Mathf.MoveTowards(lockFrac, 0f, Time.deltaTime * t * 0.4f);
            if (lockFrac <= 0f)
            {
                Globals.cameraScript.SetCameraTarget(null);
            }
        }
        if (Globals.cameraScript.target == customCameraPivot)
        {
            Vector3 toBridge = bridge.position - Globals.player.transform.position;
            // Only Z is kept, so the helper moves toward the bridge on Z alone, by up to 35% of
            // that distance.
            toBridge.y = 0f;
            toBridge.x = 0f;
            customCameraPivot.position = Globals.player.transform.position + toBridge * lockFrac * 0.35f;
        }
    }
}
