/*
 * After each physics step, sphere-casts along the path the body moved since the previous step. On
 * a hit, it pulls the body back from the hit point along that path.
 */
using UnityEngine;

public class CollisionFixTest : MonoBehaviour
{
    public LayerMask layerMask;
    public bool interpolateReste = false;

    private bool clipInterpolate = false;
    private Rigidbody rb;
    private Vector3 currentPos;
    private Vector3 previousPos;

    private void Start()
    {
        rb = GetComponent<Rigidbody>();
        this.previousPos = rb.position;
    }

    private void FixedUpdate()
    {
        currentPos = rb.position;
        // Skips stationary steps, which also avoids normalizing a zero vector.
        if (Vector3.Distance(currentPos, this.previousPos) > 0)
        {
            float sphereRadius = 0.264f;
            float alphaMul = 1f;

            Vector3 velocity2 = currentPos - this.previousPos;

            // With radius 0.264 and a 1.0 move, the cast starts 0.132 behind the previous
            // position, uses radius 0.0792 and reaches 1.0 + 0.132 - 0.0792 = 1.0528.
            Vector3 start_pos = this.previousPos - velocity2.normalized * (sphereRadius / 2f);

            float sphere_cast_radiius = sphereRadius * 0.3f;
            float max_distance = velocity2.magnitude + (sphereRadius / 2f) - sphere_cast_radiius;

            var isHit = Physics.SphereCast(
                start_pos,
                sphere_cast_radiius,
                velocity2,
                out RaycastHit hit,
                max_distance,
                layerMask,
                QueryTriggerInteraction.Ignore);

            if (isHit)
            {
                // Places the body one full radius short of the hit point and adds the same offset
                // to its velocity.
                Vector3 newPos = hit.point - velocity2.normalized * sphereRadius * alphaMul;
                rb.velocity += newPos - currentPos;
                rb.position = newPos;
            }
        }
        this.previousPos = rb.position;
    }

    void LateUpdate()
    {
        if (clipInterpolate)
        {
            if (interpolateReste)
                rb.transform.position = rb.position;
            clipInterpolate = false;
        }
    }
}
