using UnityEngine;

[ExecuteInEditMode]
public class RT_camPosSca : MonoBehaviour
{
	public Material[] materials;
	//Scene Camera
	public Transform theCam;
	// the orto camera with a scale
	public Camera m_OrthographicCamera;
	public float ortoScale;
	//Scene Camera position
	private Vector3 theCamPosition;

	float m_ViewPositionX;
	float m_ViewPositionY;
	float m_ViewWidth;
	float m_ViewHeight;

	void Start()
	{
		// The size is applied once. _orto below reads the camera's current size every frame.
		if (m_OrthographicCamera)
            m_OrthographicCamera.orthographicSize = ortoScale;
	}

	// Update is called once per frame
	void Update()
	{
		theCamPosition = theCam.transform.position;
		for (int i = 0; i < materials.Length; ++i)
		{
			// Unlike Start, this loop dereferences m_OrthographicCamera without a check whenever
			// materials is non-empty.
			materials[i].SetVector("_CameraPosition", theCamPosition);

			// get the ortho camera scale size

			materials[i].SetFloat("_orto", m_OrthographicCamera.orthographicSize);
		}
	}
}
