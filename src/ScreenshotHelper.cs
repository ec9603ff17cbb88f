/*
 * Every frame activates only the camera at index; an index past the end selects the last camera,
 * and -1 deactivates all of them.
 */
using UnityEngine;

[ExecuteAlways]
public class ScreenshotHelper : MonoBehaviour {

    [Range(-1, 30)]
    public int index;
    public Camera[] cameras;

    void Start() {



    }

    void Update() {

        for (int i = 0; i < cameras.Length; i++) {

            cameras[i].gameObject.SetActive(i == Mathf.Min(index, cameras.Length - 1));

        }

    }

}
