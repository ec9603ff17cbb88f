/*
 * Editor context-menu commands that set the shadow casting mode of every renderer under this
 * object to one fixed value per command.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class SetShadowCastingMode : MonoBehaviour
{
	[ContextMenu("Off")]
	void Off()
	{
		// Passing true includes renderers on inactive children, so hidden parts hold the same
		// setting once they are shown.
		foreach (var r in GetComponentsInChildren<Renderer>(true))
			r.shadowCastingMode = ShadowCastingMode.Off;
	}

	[ContextMenu("On")]
	void On()
	{
		foreach (var r in GetComponentsInChildren<Renderer>(true))
			r.shadowCastingMode = ShadowCastingMode.On;
	}

	[ContextMenu("Two Sided")]
	void TwoSided()
	{
		foreach (var r in GetComponentsInChildren<Renderer>(true))
			r.shadowCastingMode = ShadowCastingMode.TwoSided;
	}

	[ContextMenu("Shadows Only")]
	void ShadowsOnly()
	{
		foreach (var r in GetComponentsInChildren<Renderer>(true))
			r.shadowCastingMode = ShadowCastingMode.ShadowsOnly;
	}
}
