/*
 * Scrolls a texture by giving this object's renderer, or every renderer in customRenderersList,
 * one new material copied from the first renderer's shared material. Each Update then adds
 * uvScrollPerSecond times frame time to that material's main texture offset, and OnDestroy
 * destroys the copy.
 */
using UnityEngine;

public class UVScroll : MonoBehaviour
{
	public Renderer[] customRenderersList;

	public Vector2 uvScrollPerSecond;

	private Renderer myRenderer;

	private Material matInstance;

	private void Start()
	{
		if (customRenderersList.Length == 0)
		{
			myRenderer = GetComponent<Renderer>();
			matInstance = new Material(myRenderer.sharedMaterial);
			myRenderer.sharedMaterial = matInstance;
		}
		else
		{
			matInstance = new Material(customRenderersList[0].sharedMaterial);
			for (int i = 0; i < customRenderersList.Length; i++)
			{
				customRenderersList[i].sharedMaterial = matInstance;
			}
		}
	}

	private void OnDestroy()
	{
		if ((bool)matInstance)
		{
			Object.Destroy(matInstance);
		}
	}

	private void Update()
	{
		matInstance.mainTextureOffset += uvScrollPerSecond * Time.deltaTime;
	}
}
