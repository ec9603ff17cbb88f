using UnityEngine;

/// <summary>
/// The game's log facade.
/// </summary>
public static class D
{
    /// <summary>
    /// Logs where the log goes and in which kind of build, once at startup.
    /// </summary>
    public static void OutputLogStatus()
    {
        Debug.Log("Log status: platform " + Application.platform + (Application.isEditor ? " (editor)" : "") + ", data path '" + Application.persistentDataPath + "'");
    }
}
