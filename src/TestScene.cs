/*
 * A component whose only member supplies editor help text.
 */
using UnityEngine;

public class TestScene : UniverseBehaviour {
	[EditorInfo]
	string Help() {
		return "Place on root node in Scene to retain this scene when synchronizing SceneLoaders.";
	}
}
