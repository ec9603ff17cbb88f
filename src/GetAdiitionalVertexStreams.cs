using UnityEngine;

/// <summary>
/// Because Unity's debug menu can't display what additional vertex streams are actually set to a game object's mesh that uses the built in render pipeline
/// </summary>
[ExecuteInEditMode]
public class GetAdiitionalVertexStreams : MonoBehaviour {

	public Mesh additionalVertexStreams;
	
	/// <summary>
	/// Copied every frame so the inspector field shows the streams currently on the renderer.
	/// </summary>
	void LateUpdate () {
		additionalVertexStreams = GetComponent<MeshRenderer>().additionalVertexStreams;
	}
}
