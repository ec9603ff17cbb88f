// Stand-in for the rendering enums of UnityEngine, UnityEngine.Rendering and
// UnityEngine.Experimental.Rendering: the members src/ names, with Unity's values where they matter.
using System;

namespace UnityEngine
{
	public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }
	public enum CubemapFace { Unknown = -1, PositiveX = 0, NegativeX = 1, PositiveY = 2, NegativeY = 3, PositiveZ = 4, NegativeZ = 5 }
	public enum TextureFormat { Alpha8 = 1, ARGB32 = 5, RGB24 = 3, RGBA32 = 4, RGBAHalf = 17, RGBAFloat = 20, DXT1 = 10, DXT5 = 12, BC4 = 26, BC6H = 24, BC7 = 25 }
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB2101010 = 8, Default = 7, DefaultHDR = 9, ARGB64 = 10, ARGBFloat = 11, RFloat = 14, RHalf = 15, R8 = 16 }
	public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
	public enum CameraType { Game = 1, SceneView = 2, Preview = 4, VR = 8, Reflection = 16 }
	[Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
	public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3, Rectangle = 3, Disc = 4 }
	public enum LightShadows { None = 0, Hard = 1, Soft = 2 }
	public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
	public enum ParticleSystemTriggerEventType { Inside = 0, Outside = 1, Enter = 2, Exit = 3 }
	public enum ParticleSystemCullingMode { Automatic = 0, PauseAndCatchup = 1, Pause = 2, AlwaysSimulate = 3 }
	public enum ParticleSystemCollisionType { Planes = 0, World = 1 }
	public enum ParticleSystemCollisionMode { Collision3D = 0, Collision2D = 1 }
	public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
	public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }
	public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
	public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1, Shape = 2 }
	public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, ConeVolume = 7, Circle = 10, SingleSidedEdge = 12, MeshRenderer = 13, SkinnedMeshRenderer = 14, BoxShell = 15, BoxEdge = 16, Donut = 17, Rectangle = 18, Sprite = 19, SpriteRenderer = 20 }
	public enum ParticleSystemSubEmitterType { Birth = 0, Collision = 1, Death = 2, Trigger = 3, Manual = 4 }
	[Flags] public enum ParticleSystemSubEmitterProperties { InheritNothing = 0, InheritEverything = 31, InheritColor = 1, InheritSize = 2, InheritRotation = 4, InheritLifetime = 8, InheritDuration = 16 }
	public enum ParticleSystemOverlapAction { Ignore = 0, Kill = 1, Callback = 2 }
	public enum ParticleSystemRenderMode { Billboard = 0, Stretch = 1, HorizontalBillboard = 2, VerticalBillboard = 3, Mesh = 4, None = 5 }
	public enum ParticleSystemStopAction { None = 0, Disable = 1, Destroy = 2, Callback = 3 }
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
	public enum TextureDimension { Unknown = -1, None = 0, Any = 1, Tex2D = 2, Tex3D = 3, Cube = 4, Tex2DArray = 5, CubeArray = 6 }
	public enum GraphicsDeviceType { OpenGL2 = 0, Direct3D9 = 1, Direct3D11 = 2, Null = 4, OpenGLES2 = 8, OpenGLES3 = 11, PlayStation4 = 13, XboxOne = 14, Metal = 16, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21, Switch = 22, XboxOneD3D12 = 23, GameCoreXboxOne = 24, GameCoreXboxSeries = 25, PlayStation5 = 26 }
	public enum RenderBufferLoadAction { Load = 0, Clear = 1, DontCare = 2 }
	public enum RenderBufferStoreAction { Store = 0, Resolve = 1, StoreAndResolve = 2, DontCare = 3 }
	public enum IndexFormat { UInt16 = 0, UInt32 = 1 }
	public enum LightEvent { BeforeShadowMap = 0, AfterShadowMap = 1, BeforeScreenspaceMask = 2, AfterScreenspaceMask = 3, BeforeShadowMapPass = 4, AfterShadowMapPass = 5 }
	public enum LightProbeUsage { Off = 0, BlendProbes = 1, UseProxyVolume = 2, CustomProvided = 4 }
	public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1, BlendProbesAndSkybox = 2, Simple = 3 }
	public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
	public enum BuiltinRenderTextureType { None = 0, CurrentActive = 1, CameraTarget = 2, Depth = 3, DepthNormals = 4, MotionVectors = 5 }
	public enum CameraEvent { BeforeDepthTexture = 0, AfterDepthTexture = 1, BeforeDepthNormalsTexture = 2, AfterDepthNormalsTexture = 3, BeforeGBuffer = 4, AfterGBuffer = 5, BeforeLighting = 6, AfterLighting = 7, BeforeFinalPass = 8, AfterFinalPass = 9, BeforeForwardOpaque = 10, AfterForwardOpaque = 11, BeforeImageEffectsOpaque = 12, AfterImageEffectsOpaque = 13, BeforeSkybox = 14, AfterSkybox = 15, BeforeForwardAlpha = 16, AfterForwardAlpha = 17, BeforeImageEffects = 18, AfterImageEffects = 19, AfterEverything = 20 }
	[Flags] public enum ClearFlag { None = 0, Color = 1, Depth = 2, Stencil = 4, DepthStencil = 6, All = 7 }
}

namespace UnityEngine.Experimental.Rendering
{
	public enum GraphicsFormat { None = 0, R8G8B8A8_UNorm = 8, R16_UNorm = 13, R16G16B16A16_SFloat = 48, R32_SFloat = 49, R32G32B32A32_SFloat = 52, B10G11R11_UFloatPack32 = 74, R_BC4_UNorm = 120, DepthAuto = 142 }
	[Flags] public enum TextureCreationFlags { None = 0, MipChain = 1, Crunch = 64 }
}
