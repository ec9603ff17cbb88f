// Stand-in for the post-processing stacks' profile assets: UnityEngine.PostProcessing (v1) and
// UnityEngine.Rendering.PostProcessing (v2); assets with nothing in them that src/ reads; no effects run.
namespace UnityEngine.PostProcessing
{
	public class PostProcessingProfile : ScriptableObject
	{
		internal PostProcessingProfile() { } // reached by reflection (CreateInstance, Addressables placeholders)
	}
}

namespace UnityEngine.Rendering.PostProcessing
{
	// The scripts name only the namespace (a using); it holds nothing they use.
	internal sealed class PostProcessProfile : ScriptableObject { }
}
