// Stand-in for the rendering enums of UnityEngine, UnityEngine.Rendering and UnityEngine.Experimental.Rendering:
// the members src/ and the stand-ins name, with Unity's values.
using System;

namespace UnityEngine
{
	public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }
	public enum CubemapFace { Unknown = -1, PositiveX = 0, NegativeX = 1, PositiveY = 2, NegativeY = 3, PositiveZ = 4, NegativeZ = 5 }
	public enum TextureFormat { ARGB32 = 5, RGBAHalf = 17, DXT1 = 10, BC6H = 24 }
	public enum RenderTextureFormat { ARGB32 = 0, ARGBHalf = 2, Shadowmap = 3, ARGB2101010 = 8, ARGB64 = 10 }
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
	public enum CameraType { Game = 1, SceneView = 2 }
	[Flags] public enum DepthTextureMode { None = 0, Depth = 1 }
	public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
	public enum ParticleSystemTriggerEventType { Inside = 0, Outside = 1, Enter = 2, Exit = 3 }
	public enum ParticleSystemCullingMode { Automatic = 0, PauseAndCatchup = 1, Pause = 2, AlwaysSimulate = 3 }
	public enum ParticleSystemCollisionType { Planes = 0, World = 1 }
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
	public enum TextureDimension { Tex2D = 2, Tex3D = 3, Cube = 4, Tex2DArray = 5 }
	public enum GraphicsDeviceType { Direct3D11 = 2, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21 }
	public enum RenderBufferLoadAction { Load = 0, Clear = 1, DontCare = 2 }
	public enum RenderBufferStoreAction { Store = 0, Resolve = 1, StoreAndResolve = 2, DontCare = 3 }
	public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
	public enum LightEvent { BeforeShadowMap = 0, AfterShadowMap = 1 }
	public enum LightProbeUsage { Off = 0, BlendProbes = 1 }
	public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3 }
	public enum BuiltinRenderTextureType { None = 0, CurrentActive = 1, CameraTarget = 2 }
	public enum CameraEvent { BeforeForwardAlpha = 16, AfterForwardAlpha = 17 }
}

namespace UnityEngine.Experimental.Rendering
{
	public enum GraphicsFormat { None = 0, R16_UNorm = 13, R32_SFloat = 49, R32G32B32A32_SFloat = 52, B10G11R11_UFloatPack32 = 74, R_BC4_UNorm = 120, DepthAuto = 142 }
	[Flags] public enum TextureCreationFlags { None = 0, MipChain = 1 }
}
