/// <summary>
/// Scene load states, with None declared first so it is the zero default.
/// </summary>
public enum SceneLoadingStatus
{
    None,
    Pending,
    Unloaded,
    Loaded,
}
