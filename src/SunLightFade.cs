using UnityEngine;

using UnityEngine.Rendering;

using Unity.Mathematics;

using static Unity.Mathematics.math;



/// <summary>

/// Pretty simple script - we're just switching between two sun light sources.

/// </summary>



[ExecuteAlways]

public class SunLightFade : MonoBehaviour

{

    /// <summary>

    /// The transform that we determine if we're close enough to 

    /// </summary>

    public Transform borderA;
    public Transform borderB;



    public Light sunA;

    public Light sunB;

    public Light sunC;



    /// <summary>

    /// The sun that will change depending on where you are.

    /// </summary>

    public Light sunTarget;



    void OnEnable()

    {

        RenderPipelineManager.beginCameraRendering += BeginCameraRendering;

    }



    void OnDisable()

    {

        RenderPipelineManager.beginCameraRendering -= BeginCameraRendering;

    }

	

    /// <summary>
    /// Runs once per rendering camera, so a scene or preview camera can overwrite sunTarget with
    /// its own position.
    /// </summary>
    void BeginCameraRendering(ScriptableRenderContext context, Camera camera)

    {

	    // borderA and sunTarget are not checked here and must be assigned.
	    if (!sunA || !sunB) return;

	

	    var cameraPosition = camera.transform.position;

		float3 localPoint;



		//local points are all relative to ZERO - not borderA.transform.position

		//this means you need to drag on a transform at the sun transition

		//and position that where you want it first...

        localPoint = borderA.InverseTransformPoint(cameraPosition);

		

		// The blend runs 0 to 1 as the camera's local z goes from -0.5 to 0.5, the depth of the
		// unit gizmo cube; while super warping it is forced to 1.
		var blend = BlitRendererFeature.isSuperWarping ? 1 : smoothstep(-0.5f, 0.5f, localPoint.z);



		var color = Color.Lerp(sunA.color, sunB.color, blend);

		var intensity = lerp(sunA.intensity, sunB.intensity, blend);

		

		if (sunC && borderB)

		{

			localPoint = borderB.InverseTransformPoint(cameraPosition);



			// Same ramp against borderB, applied on top of the A/B result, so past borderB sunC
			// wins regardless of where the camera is relative to borderA.
			blend = BlitRendererFeature.isSuperWarping ? 1 : smoothstep(-0.5f, 0.5f, localPoint.z);



			color = Color.Lerp(color, sunC.color, blend);

			intensity = lerp(intensity, sunC.intensity, blend);

		}



        sunTarget.color = color;

        sunTarget.intensity = intensity;

    }



    void OnDrawGizmosSelected()

    {

	    if (borderA)

	    {

		    // Drawn in border space, the unit cube spans exactly the -0.5 to 0.5 blend zone.
		    Gizmos.matrix = borderA.localToWorldMatrix;

		    Gizmos.DrawWireCube(Vector3.zero, Vector3.one);

	    }

	    if (borderB)

	    {

		    Gizmos.matrix = borderB.localToWorldMatrix;

		    Gizmos.DrawWireCube(Vector3.zero, Vector3.one);

	    }

    }

}
