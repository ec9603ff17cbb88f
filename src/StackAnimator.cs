/*
 * Rotates every listed transform about its own X axis at _rotationSpeed degrees per second while
 * _autoStart is set and the optional CullingObject reports that it is culled in; Awake passes the
 * component to SceneActivator.
 */
using System.Collections.Generic;
using UnityEngine;

public class StackAnimator : MonoBehaviour
{
    public float _rotationSpeed = 2f;
    public List<Transform> _stackTransforms = new List<Transform>();
    public bool _autoStart = true;
    public CullingObject cullingObject;

    private void Awake()
    {
        SceneActivator.SleepUntilScenesLoaded(this);
    }

    void Update()
    {
        if (_autoStart && _stackTransforms.Count > 0)
        {
            // Unity's null check treats a missing or destroyed cullingObject as absent, and
            // rotation then runs without the culling test.
            if (!cullingObject || cullingObject.GetCulledIn())
            {
                foreach (var t in _stackTransforms)
                {
                    t.Rotate(Vector3.right, _rotationSpeed * Time.deltaTime, Space.Self);
                }
            }
        }
    }
}
