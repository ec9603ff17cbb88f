/*
 * Morphs this object's mesh by blending vertex positions linearly between the target meshes, with
 * keyFrames[i] giving the time at which meshes[i] is reached. Awake caches every vertex array, so
 * it must run before Update. PlayAnimation resets the timer and starts playback. Each Update
 * advances the time, optionally reshapes it through the speed curve, finds the two keyframes
 * around it, and GenerateMeshFromIndex writes the blended vertices back.
 */
using System.Collections.Generic;
using UnityEngine;

public class MeshBlendAnimation : UniverseBehaviour {
    
    public List<Mesh> meshes;

    public float[] keyFrames;

    public bool recalculateNormals;
    public bool loopAnimation;
    public float animSpeedScale = 1f;
    public AnimationCurve animSpeedCurve;
    
    Vector3[][] animationVertices;
    Mesh dynamicMeshInstance;
    Vector3[] dynamicMeshInstance_vertices;

    private bool animationPlaying;
    private float timer;
    
    private void Awake() {
        // MeshFilter.mesh returns this renderer's own mesh instance, so the shared asset is not
        // changed.
        dynamicMeshInstance = GetComponent<MeshFilter>().mesh;
        dynamicMeshInstance_vertices = dynamicMeshInstance.vertices;
        if(recalculateNormals)
            dynamicMeshInstance.RecalculateNormals();
        
        animationVertices = new Vector3[meshes.Count][];
        
        for (int i = 0; i < animationVertices.Length; i++) {
            animationVertices[i] = meshes[i].vertices;
            if(recalculateNormals)
                meshes[i].RecalculateNormals();
        }
    }

    [Button]
    public void PlayAnimation() {
        animationPlaying = true;
        timer = 0f;
    }
    
    private void Update() {
        if (!animationPlaying)
            return;
        
        timer += Time.deltaTime * animSpeedScale;
        float t = timer;
        
        if (animSpeedCurve.keys.Length > 0) {
            // The curve takes time as a fraction of the last keyframe, and its output is scaled
            // back to seconds; with a last keyframe of 2 and timer 1, q is 0.5.
            float q = timer / keyFrames[keyFrames.Length - 1];
            t = animSpeedCurve.Evaluate(q) * keyFrames[keyFrames.Length - 1];
        }
        
        
        if (t >= keyFrames[keyFrames.Length - 1]) {
            if (loopAnimation) {
                // Subtracting keeps the overshoot: with a last keyframe of 2 and timer 2.1,
                // playback resumes at 0.1.
                timer -= keyFrames[keyFrames.Length - 1];
                t = animSpeedCurve.keys.Length > 0 ? animSpeedCurve.Evaluate(timer / keyFrames[keyFrames.Length - 1]) * keyFrames[keyFrames.Length - 1] : timer;
            }
            else {
                animationPlaying = false;
                timer = keyFrames[keyFrames.Length - 1];
                t = timer;
            }
        }

        int _index0 = 0;
        int _index1 = -1;
        int _lastIndex = -1;
        
        // The search starts at index 1 and stops at the first keyframe not below t; for keyFrames
        // {0,1,3} and t=2 it gives _index1=1 and _lastIndex=2.
        while (_index1 < 0) {
            _index0 += 1;

            if (t <= keyFrames[_index0]) {
                _index1 = _index0 - 1;
                _lastIndex = _index0;
            }
        }

        if (_index1 < keyFrames.Length - 1) {
            // For the 1 to 3 interval with t=2, frac is 0.5.
            float frac =  Mathf.InverseLerp(keyFrames[_index1], keyFrames[_lastIndex], t);
            GenerateMeshFromIndex(_index1, _lastIndex, frac);
        }
    }

    void GenerateMeshFromIndex(int index, int nextIndex, float frac) {
        // Each target mesh must have at least as many vertices as this mesh, in the same order.
        for (int i = 0; i < dynamicMeshInstance_vertices.Length; i++) {
            dynamicMeshInstance_vertices[i] = (1-frac) * animationVertices[index][i] +
                                              frac * animationVertices[nextIndex][i];
        }

        dynamicMeshInstance.vertices = dynamicMeshInstance_vertices;
        if(recalculateNormals)
            dynamicMeshInstance.RecalculateNormals();
    }
}
