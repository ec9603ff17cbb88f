/*
 * Each LateUpdate, copies a sphere transform's world position, mean lossy scale and both of its
 * matrices into this renderer's property block as _Sphere, _WorldToSphere and _SphereToWorld.
 * ExecuteAlways makes it run in the editor too. Only in play mode does it ask SceneActivator to
 * sleep until scenes are loaded.
 */
using UnityEngine;

[ExecuteAlways]
public class SphereToShader : MonoBehaviour
{
    
    public Transform sphere;
    MaterialPropertyBlock block;
    Renderer renderer;

    static readonly int sphereID = Shader.PropertyToID("_Sphere");
    static readonly int worldToSphereID = Shader.PropertyToID("_WorldToSphere");
    static readonly int sphereToWorldID = Shader.PropertyToID("_SphereToWorld");
    void Awake()
    {
        if (Application.isPlaying)
        {
            SceneActivator.SleepUntilScenesLoaded(this);
        }
    }
    void Start()
    {
        Setup();
    }

    void Setup()
    {
        renderer = GetComponent<Renderer>();
        renderer.SetPropertyBlock(block);

        block = new MaterialPropertyBlock();
    }

    void LateUpdate()
    {
        // Without a sphere the property block is left as last set.
        if (sphere == null) return;

        Vector3 pos = sphere.position;
        Vector3 lScale = sphere.lossyScale;
        // w holds the average of the three lossy scale axes: scale (2, 2, 5) gives 3.
        block.SetVector(sphereID, new Vector4(pos.x, pos.y, pos.z, (lScale.x + lScale.y + lScale.z) / 3));
        block.SetMatrix(worldToSphereID, sphere.worldToLocalMatrix);
        block.SetMatrix(sphereToWorldID, sphere.localToWorldMatrix);
        renderer.SetPropertyBlock(block);
    }
}
