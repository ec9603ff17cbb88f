/*
 * Before each camera renders, in edit mode too, copies rotation, intensity and colour from light a
 * or b into the target light. It uses a when the camera lies on the positive local z side of the
 * plane transform, so each camera with CompositorParams gets the light for its side.
 */
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteAlways]
public class EndingLightToggle : MonoBehaviour {
	public      Light      a, b;
	public      Light      target;
	public      Transform  plane;

	private void OnEnable () {
		// subscribe to render events
		RenderPipelineManager.beginCameraRendering += BeginCameraRendering;
	}

	private void OnDisable () {
		// unsubscribe to render events
		RenderPipelineManager.beginCameraRendering -= BeginCameraRendering;
	}

	private void BeginCameraRendering (ScriptableRenderContext context, Camera camera) {
		if (!camera) return;
		if (!a || !b || !target || !plane) return;
		if (!camera.GetComponent<CompositorParams>()) return;

		var cameraPos = camera.transform.position;
		var zDot  = plane.InverseTransformPoint(cameraPos).z;

		var l = zDot > 0 ? a : b;

		target.transform.rotation = l.transform.rotation;
		target.intensity          = l.intensity;
		target.color              = l.color;
	}
}
