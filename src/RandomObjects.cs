/*
 * Editor tool run from the context menu. Spawn clears all children, then creates 1000 each of
 * cubes, spheres, capsules and cylinders, 4000 in all, with random local positions and rotations.
 * Delete only clears the children.
 */
using UnityEngine;

public class RandomObjects : MonoBehaviour {

    public Vector3 distance;

    [ContextMenu("Spawn")]
    void Spawn() {

        // Children are removed from the last index down, because destroying one shifts the indices
        // of those after it.
        for (int i = transform.childCount - 1; i >= 0; i--) {

            DestroyImmediate(transform.GetChild(i).gameObject);

        }

        for (int i = 0; i < 1000; i++) {

            GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Cube);
            // Parenting comes before localPosition, so the position is relative to this object.
            sphere.transform.parent = transform;
            // The unit-sphere point is scaled per axis into an ellipsoid: distance (10,2,10) keeps
            // x and z in [-10,10] and y in [-2,2].
            sphere.transform.localPosition = Vector3.Scale(Random.insideUnitSphere, distance);
            sphere.transform.localRotation = Random.rotation;

        }

        for (int i = 0; i < 1000; i++) {

            GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            sphere.transform.parent = transform;
            sphere.transform.localPosition = Vector3.Scale(Random.insideUnitSphere, distance);
            sphere.transform.localRotation = Random.rotation;

        }

        for (int i = 0; i < 1000; i++) {

            GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Capsule);
            sphere.transform.parent = transform;
            sphere.transform.localPosition = Vector3.Scale(Random.insideUnitSphere, distance);
            sphere.transform.localRotation = Random.rotation;

        }

        for (int i = 0; i < 1000; i++) {

            GameObject sphere = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            sphere.transform.parent = transform;
            sphere.transform.localPosition = Vector3.Scale(Random.insideUnitSphere, distance);
            sphere.transform.localRotation = Random.rotation;

        }

    }

    [ContextMenu("Delete")]
    void Delete() {

        for (int i = transform.childCount - 1; i >= 0; i--) {

            DestroyImmediate(transform.GetChild(i).gameObject);

        }

    }

}
