// Stand-in for UnityEngine.Light, Skybox and RenderSettings: stored values; light command buffers are kept
// per event and never executed.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Light : Behaviour
	{
		internal Light() { } // reached by reflection (AddComponent)

		Dictionary<LightEvent, List<CommandBuffer>> m_CommandBuffers;

		public float intensity { get; set; } = 1f;
		public Color color { get; set; } = Color.white;
		public float range { get; set; } = 10f;
		public float spotAngle { get; set; } = 30f;
		public float innerSpotAngle { get; set; } = 21.80208f;
		public float shadowStrength { get; set; } = 1f;
		public int cullingMask { get; set; } = -1;
		public float cookieSize { get; set; } = 10f;

		public void AddCommandBuffer(LightEvent evt, CommandBuffer buffer) {
			m_CommandBuffers ??= new Dictionary<LightEvent, List<CommandBuffer>>();
			if (!m_CommandBuffers.TryGetValue(evt, out var list)) m_CommandBuffers[evt] = list = new List<CommandBuffer>();
			list.Add(buffer);
		}
		public void RemoveAllCommandBuffers() { m_CommandBuffers = null; }
	}

	public class Skybox : Behaviour
	{
		internal Skybox() { } // reached by reflection (AddComponent)

		public Material material { get; set; }
	}

	public static class RenderSettings
	{
		public static Light sun { get; set; }
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
		public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
		public static bool fog { get; set; }
		public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
		public static float fogDensity { get; set; } = 0.01f;
	}
}
