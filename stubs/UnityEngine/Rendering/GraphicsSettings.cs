// Stand-in for UnityEngine.Rendering.GraphicsSettings: the pipeline asset in use is a Universal Render Pipeline
// asset made on first use (the game runs on URP) unless the host sets another (or null) as the default;
// EngineLoop.Reset goes back to that.
using System.Runtime.CompilerServices;
using UnityEngine.Rendering.Universal;

namespace UnityEngine.Rendering
{
	public static class GraphicsSettings
	{
		static RenderPipelineAsset s_Default;
		static bool s_Set;

		public static RenderPipelineAsset defaultRenderPipeline {
			get {
				if (!s_Set && s_Default == null) s_Default = ScriptableObject.CreateInstance<UniversalRenderPipelineAsset>();
				return s_Default;
			}
			set { s_Default = value; s_Set = true; }
		}
		public static RenderPipelineAsset currentRenderPipeline => defaultRenderPipeline;

		[ModuleInitializer]
		internal static void Register() {
			EngineLoop.Resetting += () => { s_Default = null; s_Set = false; };
		}
	}
}
