/*
 * Loads or unloads a fixed set of scenes through the scene activator the first time the player's
 * collider enters this trigger.
 */
using UnityEngine;

public class LoadScenesTrigger : MonoBehaviour
{
	[SceneReference]
	public string[] scenePaths;

	public bool unload = false;

	[ConditionalHide("unload")]
	public bool unloadWholeScene = false;

	[Header("Debug")]
	public bool _triggered;

	private void OnTriggerEnter(Collider other)
	{
		if (!_triggered)
		{
			if (other == Globals.player.collider)
			{
				// Makes the trigger one-shot; clearing this debug field re-arms it.
				_triggered = true;

				if (unload)
				{
					Globals.instance.sceneActivator.UnloadScenesDynamic(scenePaths, false, unloadWholeScene);
				}
				else
				{
					Globals.instance.sceneActivator.LoadScenesDynamic(scenePaths);
				}
			}
		}
	}
}
