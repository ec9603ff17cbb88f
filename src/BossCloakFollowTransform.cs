/*
 * Snaps this object's world position and rotation to the followed transform every frame.
 */
using UnityEngine;

public class BossCloakFollowTransform : MonoBehaviour
{
    public Transform transformToFollow;

    private void Update()
    {
        transform.position = transformToFollow.position;
        transform.rotation = transformToFollow.rotation;
    }
}
