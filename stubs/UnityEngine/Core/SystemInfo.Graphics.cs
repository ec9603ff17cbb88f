// Part of the stand-in for UnityEngine.SystemInfo: the graphics API (kept apart: its enum is the rendering part's).
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static partial class SystemInfo
    {
        public static GraphicsDeviceType graphicsDeviceType { get; set; } = GraphicsDeviceType.Direct3D11;
    }
}
