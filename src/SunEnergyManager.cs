/*
 * Before each camera renders, sorts the sun energy volumes by distance to the camera, keeps up to
 * eight whose padded box touches the camera frustum, and uploads their inverse transforms,
 * half-extents and radii to global shader arrays with a count. Property ids are resolved on
 * enable, where the render callback is also subscribed.
 */
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
public class SunEnergyManager : MonoBehaviour
{
	int sunEnergy_PrimitiveTransforms;
	int sunEnergy_PrimitiveBounds;
	int sunEnergy_PrimitiveRadii;
	int sunEnergy_PrimitiveCount;
	/// <summary>
	/// Reused on every call, so slots past the uploaded count keep whatever an earlier call wrote
	/// there.
	/// </summary>
	Matrix4x4[] primitiveTransforms = new Matrix4x4[8];
	Vector4[] primitiveBounds = new Vector4[8];
	Vector4[] primitiveRadii = new Vector4[8];

	Plane[] frustrumPlanes = new Plane[6];

	private void OnEnable()
	{
		sunEnergy_PrimitiveTransforms = Shader.PropertyToID("sunEnergy_PrimitiveTransforms");
		sunEnergy_PrimitiveBounds = Shader.PropertyToID("sunEnergy_PrimitiveBounds");
		sunEnergy_PrimitiveRadii = Shader.PropertyToID("sunEnergy_PrimitiveRadii");
		sunEnergy_PrimitiveCount = Shader.PropertyToID("sunEnergy_PrimitiveCount");
		RenderPipelineManager.beginCameraRendering += BeginCameraRendering;
	}

	private void OnDisable()
	{
		RenderPipelineManager.beginCameraRendering -= BeginCameraRendering;
	}

	private void BeginCameraRendering(ScriptableRenderContext context, Camera camera)
	{
		var cullingMatrix = camera.cullingMatrix;
		int counter = 0;
		int maxShapeCount = 8; // set in an assert in the shader
		// Sorting first lets the nearest visible volumes take the eight slots when more are in
		// view.
		SunEnergy.SortForCameraPosition(camera.transform.position);
		for (int i = 0, count = SunEnergy.energies.Count; i < count; i++)
		{
			var sunBox = SunEnergy.energies[i];
			var position = sunBox.transform.position;
			var rotation = sunBox.transform.rotation;
			// Combining the culling matrix with the volume's unscaled transform gives frustum
			// planes in its local space, so an origin-centred axis-aligned box can be tested even
			// when the volume is rotated.
			var localCullingMatrix = cullingMatrix * Matrix4x4.TRS(position, rotation, Vector3.one);
			// Size is the scale plus the inner radius on every side; scale 4 and inner 1 gives 6.
			Bounds localBounds = new Bounds(Vector3.zero, sunBox.transform.localScale + sunBox.inner * Vector3.one * 2);

			GeometryUtility.CalculateFrustumPlanes(localCullingMatrix, frustrumPlanes);
			if (GeometryUtility.TestPlanesAABB(frustrumPlanes, localBounds))
			{
				var scale = sunBox.transform.localScale;
				primitiveTransforms[counter] = Matrix4x4.TRS(position, rotation, Vector3.one).inverse;
				// xyz is the half-extent of the box, and w repeats the inner radius.
				primitiveBounds[counter] = new Vector4(scale.x / 2, scale.y / 2, scale.z / 2, sunBox.inner);
				primitiveRadii[counter] = new Vector4(sunBox.inner, sunBox.outter, 0, 0);
				counter++;
				if (counter >= maxShapeCount)
					break;
			}
		}

		// Uploaded even when counter is 0, so a camera with no visible volumes sets the count to
		// zero.
		Shader.SetGlobalMatrixArray(sunEnergy_PrimitiveTransforms, primitiveTransforms);
		Shader.SetGlobalVectorArray(sunEnergy_PrimitiveBounds, primitiveBounds);
		Shader.SetGlobalVectorArray(sunEnergy_PrimitiveRadii, primitiveRadii);
		Shader.SetGlobalInt(sunEnergy_PrimitiveCount, counter);
	}
}
