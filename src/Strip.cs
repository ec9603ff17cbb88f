/// <summary>
/// The light strips of a warp pedestal, as indices into its strip audio arrays: strip 1 is the
/// top, strip 2 the bottom, strip 3 the center.
/// </summary>
public static class Strip
{
    public const int top = 0;
    public const int bottom = 1;
    public const int center = 2;
}
