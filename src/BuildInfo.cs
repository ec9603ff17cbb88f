using UnityEngine;

/// <summary>
/// The build's identity, set on a prefab in the boot and main scenes. Saves store version as their
/// buildVersion and are checked against it.
/// </summary>
public class BuildInfo : MonoBehaviour
{
    public string version;

    /// <summary>
    /// One "label : value" line per item, each ending in a newline.
    /// </summary>
    public string GetBuildInfoString()
    {
        string str = "Build version          : " + (string.IsNullOrEmpty(version) ? "unknown" : version) + "\n";
        str += "Product                : " + Application.productName + " (" + Application.companyName + ")\n";
        str += "Platform               : " + Application.platform + (Application.isEditor ? " (editor)" : "") + "\n";
        return str;
    }

    public static string GetSystemInfoString()
    {
        string str = "Device name            : " + SystemInfo.deviceName + "\n";
        str += "Graphics device        : " + SystemInfo.graphicsDeviceName + "\n";
        str += "Graphics API           : " + SystemInfo.graphicsDeviceType + "\n";
        return str;
    }
}
