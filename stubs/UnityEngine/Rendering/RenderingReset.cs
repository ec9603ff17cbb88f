// Part of the rendering stand-ins: clears the rendering statics (shader globals and keywords, RenderSettings, the current
// camera) when the host calls EngineLoop.Reset.
using System.Runtime.CompilerServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
	internal static class RenderingReset
	{
		[ModuleInitializer]
		internal static void Register() {
			EngineLoop.Resetting += () => {
				Shader.ResetGlobals();
				Camera.ResetRegistry();
				RenderSettings.sun = null;
				RenderSettings.fog = false;
				RenderSettings.ambientMode = AmbientMode.Skybox;
				RenderSettings.ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
				RenderSettings.fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
				RenderSettings.fogDensity = 0.01f;
			};
		}
	}
}
