// Stand-in for UnityEngine.Light, Skybox and RenderSettings: stored values; command buffers are kept per
// event and never executed.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public enum LightRenderMode { Auto = 0, ForcePixel = 1, ForceVertex = 2 }
	public enum LightShadowResolution { FromQualitySettings = -1, Low = 0, Medium = 1, High = 2, VeryHigh = 3 }

	public class Light : Behaviour
	{
		Dictionary<LightEvent, List<CommandBuffer>> m_CommandBuffers;

		public LightType type { get; set; } = LightType.Point;
		public float intensity { get; set; } = 1f;
		public Color color { get; set; } = Color.white;
		public float colorTemperature { get; set; } = 6570f;
		public bool useColorTemperature { get; set; }
		public float range { get; set; } = 10f;
		public float spotAngle { get; set; } = 30f;
		public float innerSpotAngle { get; set; } = 21.80208f;
		public float bounceIntensity { get; set; } = 1f;
		public LightShadows shadows { get; set; } = LightShadows.None;
		public float shadowStrength { get; set; } = 1f;
		public float shadowBias { get; set; } = 0.05f;
		public float shadowNormalBias { get; set; } = 0.4f;
		public float shadowNearPlane { get; set; } = 0.2f;
		public LightShadowResolution shadowResolution { get; set; } = LightShadowResolution.FromQualitySettings;
		public int shadowCustomResolution { get; set; } = -1;
		public int cullingMask { get; set; } = -1;
		public int renderingLayerMask { get; set; } = 1;
		public Texture cookie { get; set; }
		public float cookieSize { get; set; } = 10f;
		public Flare flare { get; set; }
		public LightRenderMode renderMode { get; set; }
		public Vector2 areaSize { get; set; } = Vector2.one;

		public void AddCommandBuffer(LightEvent evt, CommandBuffer buffer) {
			m_CommandBuffers ??= new Dictionary<LightEvent, List<CommandBuffer>>();
			if (!m_CommandBuffers.TryGetValue(evt, out var list)) m_CommandBuffers[evt] = list = new List<CommandBuffer>();
			list.Add(buffer);
		}
		public void AddCommandBuffer(LightEvent evt, CommandBuffer buffer, ShadowMapPass shadowPassMask) => AddCommandBuffer(evt, buffer);
		public void RemoveCommandBuffer(LightEvent evt, CommandBuffer buffer) { if (m_CommandBuffers != null && m_CommandBuffers.TryGetValue(evt, out var list)) list.Remove(buffer); }
		public void RemoveCommandBuffers(LightEvent evt) { m_CommandBuffers?.Remove(evt); }
		public void RemoveAllCommandBuffers() { m_CommandBuffers = null; }
		public CommandBuffer[] GetCommandBuffers(LightEvent evt) => m_CommandBuffers != null && m_CommandBuffers.TryGetValue(evt, out var list) ? list.ToArray() : new CommandBuffer[0];
		public int commandBufferCount { get { int n = 0; if (m_CommandBuffers != null) foreach (var l in m_CommandBuffers.Values) n += l.Count; return n; } }
	}

	public sealed class Flare : Object { }

	public class Skybox : Behaviour
	{
		public Material material { get; set; }
	}

	public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }

	public static class RenderSettings
	{
		public static Light sun { get; set; }
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
		public static Color ambientSkyColor { get => ambientLight; set => ambientLight = value; }
		public static Color ambientEquatorColor { get; set; } = new Color(0.114f, 0.125f, 0.133f, 1f);
		public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f, 1f);
		public static float ambientIntensity { get; set; } = 1f;
		public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
		public static bool fog { get; set; }
		public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
		public static float fogDensity { get; set; } = 0.01f;
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; } = 300f;
		public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
		public static Material skybox { get; set; }
		public static float reflectionIntensity { get; set; } = 1f;
		public static int reflectionBounces { get; set; } = 1;
		public static Color subtractiveShadowColor { get; set; } = new Color(0.42f, 0.478f, 0.627f, 1f);
	}
}

namespace UnityEngine.Rendering
{
	[System.Flags]
	public enum ShadowMapPass { PointlightPositiveX = 1, PointlightNegativeX = 2, PointlightPositiveY = 4, PointlightNegativeY = 8, PointlightPositiveZ = 16, PointlightNegativeZ = 32, DirectionalCascade0 = 64, DirectionalCascade1 = 128, DirectionalCascade2 = 256, DirectionalCascade3 = 512, Spotlight = 1024, All = 2047 }
}
