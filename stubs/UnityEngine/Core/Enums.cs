// Stand-in for small UnityEngine enums used by the scripts: HideFlags, Space, RuntimePlatform, PrimitiveType.
using System;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    /// <summary>
    /// Only some of Unity's platforms are declared in this stub.
    /// </summary>
    public enum Space { World = 0, Self = 1 }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        PS4 = 25,
        XboxOne = 27,
        Switch = 32,
        GameCoreXboxSeries = 36,
        GameCoreXboxOne = 37,
        PS5 = 38
    }

    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }
}
