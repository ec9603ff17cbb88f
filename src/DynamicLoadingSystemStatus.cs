/// <summary>
/// States of the dynamic loading system, from disabled or uninitialized through error, ready and
/// report writing.
/// </summary>
public enum DynamicLoadingSystemStatus
{
    Default = 0,
    Disabled = 1,
    NotInitialized = 2,    
    InitError = 3,
    Initialized = 4,
    WritingReport = 5,
}
