/*
 * Draws editor gizmos for a cone of the given full angle along the transform's forward and
 * backward axes, each as a chain of spheres plus four edge lines of length delta.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ConeSampling : MonoBehaviour {

    [Range(0, 180)]
    public float angle;
    [Range(0f, 1f)]
    public float delta;
    // Use this for initialization
    void Start() {

    }
    void OnDrawGizmos()
    {
        // Uses half the angle; sin is the radius-to-distance ratio of a sphere that touches the
        // cone's sides.
        float radian = angle / 2 * Mathf.Deg2Rad;
        float sin = Mathf.Sin(radian);
        float cos = Mathf.Cos(radian);

        for (int i = 0; i < 8; i++)
        {
            // Each step multiplies the distance by 1 / (1 - sin), so each sphere's near edge lands
            // on the previous sphere's centre. An angle of 60 gives centres at 1, 2, 4 and 8.
            float dist = Mathf.Pow(1 - sin, -i);
            Gizmos.DrawWireSphere(transform.position + transform.forward * dist, sin * dist);
        }
        Gizmos.DrawLine(transform.position, transform.position + (transform.forward * cos + transform.right * sin) * delta);
        Gizmos.DrawLine(transform.position, transform.position + (transform.forward * cos - transform.right * sin) * delta);
        Gizmos.DrawLine(transform.position, transform.position + (transform.forward * cos + transform.up * sin) * delta);
        Gizmos.DrawLine(transform.position, transform.position + (transform.forward * cos - transform.up * sin) * delta);
        for (int i = 0; i < 8; i++)
        {
            // The backward chain steps by 1 / delta instead; a delta of 1 stacks all eight spheres
            // at distance 1.
            float dist = Mathf.Pow(delta, -i);
            Gizmos.DrawWireSphere(transform.position - transform.forward * dist, sin * dist);
        }
        Gizmos.DrawLine(transform.position, transform.position - (transform.forward * cos + transform.right * sin) * delta);
        Gizmos.DrawLine(transform.position, transform.position - (transform.forward * cos - transform.right * sin) * delta);
        Gizmos.DrawLine(transform.position, transform.position - (transform.forward * cos + transform.up * sin) * delta);
        Gizmos.DrawLine(transform.position, transform.position - (transform.forward * cos - transform.up * sin) * delta);
    }
}
