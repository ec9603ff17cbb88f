// Stand-in for the post-processing stacks' profile assets: UnityEngine.PostProcessing (v1) and
// UnityEngine.Rendering.PostProcessing (v2); assets with nothing in them that src/ reads; no effects run.
namespace UnityEngine.PostProcessing
{
	public class PostProcessingProfile : ScriptableObject { }
}

namespace UnityEngine.Rendering.PostProcessing
{
	public sealed class PostProcessProfile : ScriptableObject { }
}
