/*
 * Each frame, hides this object's mirror reflection and renderer while a warp-in toward the
 * universe of orbs[1] is active, and shows them otherwise.
 */
using UnityEngine;

public class CullMirrorReflectionInWarp : MonoBehaviour
{
	private void Start()
	{
		this.mirrorReflection = this.gameObject.GetComponentNoAlloc<MirrorReflection>();
		this.myRenderer = this.gameObject.GetComponentNoAlloc<Renderer>();
	}

	private void Update()
	{
		if (Globals.warpManager.IsWarpINActive() && Globals.warpManager.GetWarpTargetUniverse() == Cheat.instance.orbs[1].GetUniverse())
		{
			this.mirrorReflection.enabled = false;
			this.myRenderer.enabled = false;
			return;
		}
		// Both components are re-enabled every frame outside that case, overriding any other code
		// that turned them off.
		this.mirrorReflection.enabled = true;
		this.myRenderer.enabled = true;
	}

	private MirrorReflection mirrorReflection;

	private Renderer myRenderer;
}
