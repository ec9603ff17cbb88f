/*
 * Before each camera renders, this samples one animation state at a time equal to the camera's
 * local z offset from origo. The sampled pose therefore follows how far the camera sits along
 * origo's forward axis, and this also happens in the editor.
 */
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class MinigameLighting : MonoBehaviour
{
    public Animation animation;
    public Transform origo;
    public string state;
    
    void OnEnable()
    {
        // Pairing this with the removal in OnDisable keeps the handler from staying registered
        // after the component is disabled.
        RenderPipelineManager.beginCameraRendering += BeginCameraRendering;
    }

    void OnDisable()
    {
        RenderPipelineManager.beginCameraRendering -= BeginCameraRendering;
    }
    
    void BeginCameraRendering(ScriptableRenderContext context, Camera camera)
    {
        if(origo == null)
            return;

        float dt = origo.InverseTransformPoint(camera.transform.position).z;
            
        if(animation == null)
            return;

        animation.Play();
            
        if(animation[state] == null)
            return;
            
        animation[state].time = dt;
        animation.Sample();
    }
}
