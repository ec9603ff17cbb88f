// Stand-in for UnityEngine.LayerMask: a 32-bit layer mask, with the project's layer-name table
// (Unity's built-in layers plus the names the scripts ask for; "Player" is layer 8, which scripts test by number).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct LayerMask
	{
		[SerializeField] int m_Mask;

		static readonly string[] Names = {
			"Default", "TransparentFX", "Ignore Raycast", "Mover", "Water", "UI", "Orb", "Bot",
			"Player", "PlayerOnly", "Bullet", "BulletOnly", "BulletSeekTarget", "Boss", "Avoid", "NoCollision",
			"InvColl", "Mirror", "Refraction", "Raytracing", "RenderOnTop", "TransparentFXOnTop", "", "",
			"", "", "", "", "", "", "", "",
		};

		public int value { get => m_Mask; set => m_Mask = value; }

		public static implicit operator int(LayerMask mask) => mask.m_Mask;
		public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }

		public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? Names[layer] : "";

		public static int NameToLayer(string layerName) {
			if (string.IsNullOrEmpty(layerName)) return -1;
			return Array.IndexOf(Names, layerName);
		}

		public static int GetMask(params string[] layerNames) {
			if (layerNames == null) throw new ArgumentNullException(nameof(layerNames));
			int mask = 0;
			foreach (string name in layerNames) {
				int layer = NameToLayer(name);
				if (layer != -1) mask |= 1 << layer;
			}
			return mask;
		}
	}
}
