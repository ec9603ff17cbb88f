/*
 * Each LateUpdate keeps this object level and facing its parent's horizontal heading, and spins
 * each orbit transform about its local up axis at its own speed.
 */
using UnityEngine;

public class SpaceOrb : MonoBehaviour
{
    [SerializeField] private Transform orbParent;
    [SerializeField] private Transform[] orbits;

    [Space]
    [SerializeField] private bool keepUpright = true;
    [SerializeField] private float orbitSpeed = 30f;
    [SerializeField] [Range(0f, 1f)] private float orbitSpeedVariation = 0.5f;

    private static readonly float[] randomNumbers = {0.21f, 0.53f, 1.00f, 0.68f, 0.37f, 0.78f, 0.43f, 0.97f};

    private void LateUpdate()
    {
        if (keepUpright)
        {
            Vector3 forward = orbParent.forward;
            forward.y = 0f;
            // Zeroing the y of the parent's forward keeps only its yaw, so the parent's pitch and
            // roll do not tilt the orb.
            transform.rotation = Quaternion.LookRotation(forward, Vector3.up);
        }

        for (int i = 0; i < orbits.Length; i++)
        {
            // Example: orbitSpeed 30, variation 0.5 and factor 0.21 give 30 − 15 × 0.21 = 26.85
            // degrees per second; the factors repeat every eight orbits.
            float speed = orbitSpeed - (orbitSpeed * orbitSpeedVariation) * randomNumbers[i % randomNumbers.Length];
            orbits[i].localRotation *= Quaternion.AngleAxis(speed * Time.deltaTime, Vector3.up);
        }
    }

    private void Reset()
    {
        orbParent = transform.parent;
    }
}
