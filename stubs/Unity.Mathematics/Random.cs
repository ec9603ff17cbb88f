// Stand-in for Unity.Mathematics.Random: the type the scripts name (an alias in WormMesh); none of its members is used.
namespace Unity.Mathematics
{
	public struct Random
	{
	}
}
