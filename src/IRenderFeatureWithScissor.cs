/// <summary>
/// A render feature that exposes only whether scissoring is on.
/// </summary>
public interface IRenderFeatureWithScissor
{
    bool Scissor { get; }
}
