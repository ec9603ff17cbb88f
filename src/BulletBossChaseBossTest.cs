/*
 * Moves this object along world +z each frame: at minimum speed when it is within 10 units of the
 * player in z, rising to maximum speed at 30 units or more.
 */
using UnityEngine;

public class BulletBossChaseBossTest : MonoBehaviour
{
    public float chaseSpeedMax;
    public float chaseSpeedMin;
    private void Update()
    {
        transform.position += Vector3.forward * (Mathf.Lerp(chaseSpeedMin,chaseSpeedMax,PlayerDistanceFrac()) * Time.deltaTime);
    }

    float PlayerDistanceFrac()
    {
        return Mathf.InverseLerp(10, 30f, Mathf.Abs(transform.position.z - Globals.player.transform.position.z));
    }
}
