/*
 * Turns on depth texture rendering for the main camera, in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class EnableDepthTexture : MonoBehaviour
{
	private void Start()
	{
		Camera.main.depthTextureMode = DepthTextureMode.Depth;
	}
}
