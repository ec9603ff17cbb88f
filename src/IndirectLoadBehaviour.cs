/// <summary>
/// Load policy choices: default, kept always loaded, or loaded only on demand.
/// </summary>
public enum IndirectLoadBehaviour {
    Default = 0,
    AlwaysLoaded = 1,    
    LoadOnDemand = 2,
}
