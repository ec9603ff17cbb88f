/*
 * Each physics step, casts two rays from this object along checkDirection1 and checkDirection2,
 * turned from local into world space, and passes every hit on checkLayer within checkDistance to
 * onProximity with the sensor position, hit point and closeness.
 */
using UnityEngine;

public class OrbVehicleCollision : MonoBehaviour
{
    public Vector3 checkDirection1;
    public Vector3 checkDirection2;
    public float checkDistance = 5f;
    public LayerMask checkLayer;

    public System.Action<Vector3, Vector3, float> onProximity;

    private void FixedUpdate()
    {
        var ray = new Ray(transform.position, transform.TransformDirection(checkDirection1));
        DoRaycast(ray);

        ray = new Ray(transform.position, transform.TransformDirection(checkDirection2));
        DoRaycast(ray);
    }

    private void DoRaycast(Ray ray)
    {
        Debug.DrawRay(ray.origin, ray.direction, Color.red);

        if (Physics.Raycast(ray, out var result, checkDistance, checkLayer.value))
        {
            // Closeness runs from 1 at the sensor down to 0 at checkDistance; with checkDistance 5
            // and a hit 2 away, InverseLerp(5, 0, 2) gives 0.6.
            var proximity = Mathf.InverseLerp(checkDistance, 0f, Vector3.Distance(transform.position, result.point));
            onProximity.Invoke(transform.position, result.point, proximity);
        }
    }

    private void OnDrawGizmosSelected()
    {
        var ray = new Ray(transform.position, transform.TransformDirection(checkDirection1));
        Debug.DrawRay(ray.origin, ray.direction, Color.red);

        ray = new Ray(transform.position, transform.TransformDirection(checkDirection2));
        Debug.DrawRay(ray.origin, ray.direction, Color.red);
    }
}
