/*
 * Sets the attached light's color every frame, edit mode included, to white with alpha -1.
 */
using UnityEngine;

[ExecuteAlways]
public class OcclusionLight : MonoBehaviour {

    void Update() {

        GetComponent<Light>().color = new Color(1, 1, 1, -1);

    }

}
