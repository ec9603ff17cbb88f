// Stand-in for TextMesh Pro (TMPro): text components keep their text, font and colour; ForceMeshUpdate
// fills textInfo with one entry per character (no glyph layout: positions are zero, whitespace is not
// visible, four colour vertices per visible character); preferred sizes and bounds are zero (no font
// metrics); vertex updates do nothing (nothing is drawn).
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_FontAsset : ScriptableObject
	{
		internal TMP_FontAsset() { } // reached by reflection (CreateInstance, Addressables placeholders)
	}

	[System.Flags]
	public enum TMP_VertexDataUpdateFlags { None = 0, Vertices = 1, Uv0 = 2, Uv2 = 4, Uv4 = 8, Colors32 = 16, All = 255 }

	public struct TMP_CharacterInfo
	{
		public bool isVisible;
		public int materialReferenceIndex;
		public int vertexIndex;
		public Vector3 bottomLeft, bottomRight;
	}

	public struct TMP_MeshInfo
	{
		public Color32[] colors32;
	}

	public class TMP_TextInfo
	{
		internal TMP_TextInfo() { }

		public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
		public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];
	}

	public abstract class TMP_Text : Graphic
	{
		internal TMP_Text() { }

		string m_Text = string.Empty;
		bool m_Dirty = true;
		readonly TMP_TextInfo m_TextInfo = new TMP_TextInfo();

		public virtual string text { get => m_Text; set { m_Text = value ?? string.Empty; m_Dirty = true; } }
		public TMP_FontAsset font { get; set; }

		public float alpha {
			get => color.a;
			set { var c = color; c.a = value; color = c; }
		}

		// No font metrics here: sizes and bounds are zero.
		public Bounds textBounds => default;
		public Vector2 GetPreferredValues(string text) => Vector2.zero;

		public TMP_TextInfo textInfo {
			get { if (m_Dirty) ForceMeshUpdate(); return m_TextInfo; }
		}

		public void SetText(string sourceText, bool syncTextInputBox = true) => text = sourceText;

		// Refills the same TMP_TextInfo (as TMP does), so references to it stay current.
		public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) {
			var s = m_Text;
			var info = m_TextInfo;
			info.characterInfo = new TMP_CharacterInfo[s.Length];
			int visible = 0;
			for (int i = 0; i < s.Length; i++) {
				bool vis = !char.IsWhiteSpace(s[i]);
				info.characterInfo[i] = new TMP_CharacterInfo { isVisible = vis, vertexIndex = vis ? visible * 4 : 0 };
				if (vis) visible++;
			}
			var colors = new Color32[visible * 4];
			Color32 c = color;
			for (int i = 0; i < colors.Length; i++) colors[i] = c;
			info.meshInfo = new[] { new TMP_MeshInfo { colors32 = colors } };
			m_Dirty = false;
		}
		public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }
	}

	public class TextMeshProUGUI : TMP_Text
	{
		internal TextMeshProUGUI() { } // reached by reflection (AddComponent)
	}
}
