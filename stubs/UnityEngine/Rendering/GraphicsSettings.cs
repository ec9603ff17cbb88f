// Stand-in for UnityEngine.Rendering.GraphicsSettings: the pipeline asset in use is a Universal Render Pipeline
// asset made on first use (the game runs on URP); EngineLoop.Reset forgets it.
using System.Runtime.CompilerServices;
using UnityEngine.Rendering.Universal;

namespace UnityEngine.Rendering
{
	public static class GraphicsSettings
	{
		static RenderPipelineAsset s_Current;

		public static RenderPipelineAsset currentRenderPipeline => s_Current ??= ScriptableObject.CreateInstance<UniversalRenderPipelineAsset>();

		[ModuleInitializer]
		internal static void Register() {
			EngineLoop.Resetting += () => s_Current = null;
		}
	}
}
