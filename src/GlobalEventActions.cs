/// <summary>
/// Indices into AudioGlobalEvents.globalEvents for callers of PlayGlobalEvent(int, Transform).
/// </summary>
public static class GlobalEventActions
{
    public static class Event
    {
        public const int WarpPointImpact = (int)AudioGlobalEvents.GlobalEventType.warpPointLandSolid;
        public const int WarpPointImpactWater = (int)AudioGlobalEvents.GlobalEventType.warpPointLandWet;
    }
}
