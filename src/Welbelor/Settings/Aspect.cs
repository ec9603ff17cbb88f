namespace Welbelor.Settings
{
    /// <summary>
    /// The supported screen aspect ratios; the values index ResolutionSettings' aspect table, so
    /// the order must match it.
    /// </summary>
    public enum Aspect
    {
        AR_16x9 = 0,
        AR_16x10 = 1,
    }
}
