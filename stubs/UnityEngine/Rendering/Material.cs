// Stand-in for UnityEngine.Shader, Material and MaterialPropertyBlock: Shader.PropertyToID is a stable
// name->id map; materials, property blocks and the shader globals are property stores (Get* returns what
// Set* stored, defaults otherwise); keywords are kept; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// The value store shared by Material, MaterialPropertyBlock and the shader globals.
	internal sealed class ShaderPropertyStore
	{
		internal readonly Dictionary<int, object> values = new Dictionary<int, object>();

		internal void Set(int id, object value) { values[id] = value; }
		internal T Get<T>(int id) => values.TryGetValue(id, out var v) && v is T t ? t : default;
		internal bool Has(int id) => values.ContainsKey(id);
		internal void Clear() { values.Clear(); }
		internal void CopyFrom(ShaderPropertyStore other) {
			values.Clear();
			foreach (var kv in other.values) values[kv.Key] = kv.Value is Array a ? a.Clone() : kv.Value;
		}
		internal void SetArray<T>(int id, T[] src) { values[id] = src == null ? null : (T[])src.Clone(); }
		internal void SetArray<T>(int id, List<T> src) { values[id] = src?.ToArray(); }
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
		static readonly Dictionary<string, Shader> s_Found = new Dictionary<string, Shader>();
		static readonly ShaderPropertyStore s_Globals = new ShaderPropertyStore();
		static readonly HashSet<string> s_GlobalKeywords = new HashSet<string>();

		internal Shader(string name) { this.name = name; }

		// A named placeholder shader, the same one for the same name.
		public static Shader Find(string name) {
			// Unity's Shader.Find returns null for a name no shader has. Here any non-empty name
			// gets a placeholder, so a null check after Find never catches a misspelt or absent
			// shader.
			if (string.IsNullOrEmpty(name)) return null;
			lock (s_Found) {
				if (!s_Found.TryGetValue(name, out var s) || s == null) s_Found[name] = s = new Shader(name);
				return s;
			}
		}

		public static int PropertyToID(string name) {
			if (name == null) name = string.Empty;
			lock (s_Ids) {
				if (!s_Ids.TryGetValue(name, out int id)) s_Ids[name] = id = s_Ids.Count + 1;
				return id;
			}
		}

		public static void EnableKeyword(string keyword) { s_GlobalKeywords.Add(keyword); }
		public static void DisableKeyword(string keyword) { s_GlobalKeywords.Remove(keyword); }

		public static void SetGlobalFloat(string name, float value) => s_Globals.Set(PropertyToID(name), value);
		public static void SetGlobalFloat(int nameID, float value) => s_Globals.Set(nameID, value);
		public static void SetGlobalInt(string name, int value) => s_Globals.Set(PropertyToID(name), (float)value);
		public static void SetGlobalInt(int nameID, int value) => s_Globals.Set(nameID, (float)value);
		public static void SetGlobalVector(string name, Vector4 value) => s_Globals.Set(PropertyToID(name), value);
		public static void SetGlobalVector(int nameID, Vector4 value) => s_Globals.Set(nameID, value);
		public static void SetGlobalMatrix(string name, Matrix4x4 value) => s_Globals.Set(PropertyToID(name), value);
		public static void SetGlobalMatrix(int nameID, Matrix4x4 value) => s_Globals.Set(nameID, value);
		public static void SetGlobalTexture(string name, Texture value) => s_Globals.Set(PropertyToID(name), value);
		public static void SetGlobalTexture(int nameID, Texture value) => s_Globals.Set(nameID, value);
		public static void SetGlobalVectorArray(string name, Vector4[] values) => s_Globals.SetArray(PropertyToID(name), values);
		public static void SetGlobalVectorArray(int nameID, Vector4[] values) => s_Globals.SetArray(nameID, values);
		public static void SetGlobalVectorArray(string name, List<Vector4> values) => s_Globals.SetArray(PropertyToID(name), values);
		public static void SetGlobalVectorArray(int nameID, List<Vector4> values) => s_Globals.SetArray(nameID, values);
		public static void SetGlobalMatrixArray(string name, Matrix4x4[] values) => s_Globals.SetArray(PropertyToID(name), values);
		public static void SetGlobalMatrixArray(int nameID, Matrix4x4[] values) => s_Globals.SetArray(nameID, values);
		public static void SetGlobalMatrixArray(string name, List<Matrix4x4> values) => s_Globals.SetArray(PropertyToID(name), values);
		public static void SetGlobalMatrixArray(int nameID, List<Matrix4x4> values) => s_Globals.SetArray(nameID, values);

		public static Vector4 GetGlobalVector(string name) => s_Globals.Get<Vector4>(PropertyToID(name));
		public static Vector4 GetGlobalVector(int nameID) => s_Globals.Get<Vector4>(nameID);

		// EngineLoop.Reset clears the globals and keywords (the id map stays: src keeps ids in static fields).
		internal static void ResetGlobals() { s_Globals.Clear(); s_GlobalKeywords.Clear(); }
	}

	public class Material : Object
	{
		static readonly int s_Color = Shader.PropertyToID("_Color");
		static readonly int s_MainTex = Shader.PropertyToID("_MainTex");

		readonly ShaderPropertyStore m_Store = new ShaderPropertyStore();
		readonly Dictionary<int, Vector2> m_Offsets = new Dictionary<int, Vector2>();
		readonly Dictionary<int, Vector2> m_Scales = new Dictionary<int, Vector2>();
		readonly HashSet<string> m_Keywords = new HashSet<string>();
		int m_RenderQueue = -1;

		public Shader shader { get; set; }

		internal Material() { name = string.Empty; }
		public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : string.Empty; }
		public Material(Material source) {
			if (source == null) throw new ArgumentNullException(nameof(source));
			m_Store.CopyFrom(source.m_Store);
			foreach (var kv in source.m_Offsets) m_Offsets[kv.Key] = kv.Value;
			foreach (var kv in source.m_Scales) m_Scales[kv.Key] = kv.Value;
			m_Keywords.UnionWith(source.m_Keywords);
			m_RenderQueue = source.m_RenderQueue;
			shader = source.shader;
			name = source.name;
		}

		// -1 (unset) reads as the geometry queue, the default of a shader.
		public int renderQueue { get => m_RenderQueue >= 0 ? m_RenderQueue : 2000; set => m_RenderQueue = value; }

		public Color color { get => GetColor(s_Color); set => SetColor(s_Color, value); }
		public Texture mainTexture { get => GetTexture(s_MainTex); set => SetTexture(s_MainTex, value); }
		public Vector2 mainTextureOffset { get => GetTextureOffset(s_MainTex); set => SetTextureOffset(s_MainTex, value); }
		public Vector2 mainTextureScale { get => m_Scales.TryGetValue(s_MainTex, out var v) ? v : Vector2.one; set => SetTextureScale(s_MainTex, value); }

		public void EnableKeyword(string keyword) { m_Keywords.Add(keyword); }
		public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }

		/// <summary>
		/// This only reports whether a value was set on this material. Unity answers from the
		/// shader's declared properties, so a property the shader declares but nobody set gives
		/// false here and true in Unity.
		/// </summary>
		public bool HasProperty(string name) => m_Store.Has(Shader.PropertyToID(name));
		public bool HasProperty(int nameID) => m_Store.Has(nameID);

		public void SetFloat(string name, float value) => m_Store.Set(Shader.PropertyToID(name), value);
		public void SetFloat(int nameID, float value) => m_Store.Set(nameID, value);
		public void SetInt(string name, int value) => m_Store.Set(Shader.PropertyToID(name), (float)value);
		public void SetInt(int nameID, int value) => m_Store.Set(nameID, (float)value);
		public void SetColor(string name, Color value) => m_Store.Set(Shader.PropertyToID(name), (Vector4)value);
		public void SetColor(int nameID, Color value) => m_Store.Set(nameID, (Vector4)value);
		public void SetVector(string name, Vector4 value) => m_Store.Set(Shader.PropertyToID(name), value);
		public void SetVector(int nameID, Vector4 value) => m_Store.Set(nameID, value);
		public void SetMatrix(string name, Matrix4x4 value) => m_Store.Set(Shader.PropertyToID(name), value);
		public void SetMatrix(int nameID, Matrix4x4 value) => m_Store.Set(nameID, value);
		public void SetTexture(string name, Texture value) => m_Store.Set(Shader.PropertyToID(name), value);
		public void SetTexture(int nameID, Texture value) => m_Store.Set(nameID, value);
		public void SetVectorArray(string name, Vector4[] values) => m_Store.SetArray(Shader.PropertyToID(name), values);
		public void SetVectorArray(int nameID, Vector4[] values) => m_Store.SetArray(nameID, values);
		public void SetVectorArray(string name, List<Vector4> values) => m_Store.SetArray(Shader.PropertyToID(name), values);
		public void SetVectorArray(int nameID, List<Vector4> values) => m_Store.SetArray(nameID, values);
		public void SetMatrixArray(string name, Matrix4x4[] values) => m_Store.SetArray(Shader.PropertyToID(name), values);
		public void SetMatrixArray(int nameID, Matrix4x4[] values) => m_Store.SetArray(nameID, values);
		public void SetMatrixArray(string name, List<Matrix4x4> values) => m_Store.SetArray(Shader.PropertyToID(name), values);
		public void SetMatrixArray(int nameID, List<Matrix4x4> values) => m_Store.SetArray(nameID, values);

		/// <summary>
		/// An unset property reads as zero here, or null for a texture, in every getter. Unity
		/// gives the default value the shader declares for it.
		/// </summary>
		public float GetFloat(string name) => m_Store.Get<float>(Shader.PropertyToID(name));
		public float GetFloat(int nameID) => m_Store.Get<float>(nameID);
		public Color GetColor(string name) => (Color)m_Store.Get<Vector4>(Shader.PropertyToID(name));
		public Color GetColor(int nameID) => (Color)m_Store.Get<Vector4>(nameID);
		public Vector4 GetVector(string name) => m_Store.Get<Vector4>(Shader.PropertyToID(name));
		public Vector4 GetVector(int nameID) => m_Store.Get<Vector4>(nameID);
		public Texture GetTexture(string name) => m_Store.Get<Texture>(Shader.PropertyToID(name));
		public Texture GetTexture(int nameID) => m_Store.Get<Texture>(nameID);

		public void SetTextureOffset(string name, Vector2 value) => m_Offsets[Shader.PropertyToID(name)] = value;
		public void SetTextureOffset(int nameID, Vector2 value) => m_Offsets[nameID] = value;
		public void SetTextureScale(string name, Vector2 value) => m_Scales[Shader.PropertyToID(name)] = value;
		public void SetTextureScale(int nameID, Vector2 value) => m_Scales[nameID] = value;
		public Vector2 GetTextureOffset(string name) => GetTextureOffset(Shader.PropertyToID(name));
		public Vector2 GetTextureOffset(int nameID) => m_Offsets.TryGetValue(nameID, out var v) ? v : Vector2.zero;

		// Interpolates the colours, vectors and floats that both materials hold.
		public void Lerp(Material start, Material end, float t) {
			foreach (var kv in start.m_Store.values) {
				if (!end.m_Store.values.TryGetValue(kv.Key, out var e)) continue;
				if (kv.Value is float fa && e is float fb) m_Store.Set(kv.Key, Mathf.Lerp(fa, fb, t));
				else if (kv.Value is Vector4 va && e is Vector4 vb) m_Store.Set(kv.Key, Vector4.Lerp(va, vb, t));
			}
		}
	}

	public sealed class MaterialPropertyBlock
	{
		internal readonly ShaderPropertyStore store = new ShaderPropertyStore();

		public void Clear() { store.Clear(); }

		public void SetFloat(string name, float value) => store.Set(Shader.PropertyToID(name), value);
		public void SetFloat(int nameID, float value) => store.Set(nameID, value);
		public void SetInt(string name, int value) => store.Set(Shader.PropertyToID(name), (float)value);
		public void SetInt(int nameID, int value) => store.Set(nameID, (float)value);
		public void SetColor(string name, Color value) => store.Set(Shader.PropertyToID(name), (Vector4)value);
		public void SetColor(int nameID, Color value) => store.Set(nameID, (Vector4)value);
		public void SetVector(string name, Vector4 value) => store.Set(Shader.PropertyToID(name), value);
		public void SetVector(int nameID, Vector4 value) => store.Set(nameID, value);
		public void SetMatrix(string name, Matrix4x4 value) => store.Set(Shader.PropertyToID(name), value);
		public void SetMatrix(int nameID, Matrix4x4 value) => store.Set(nameID, value);
		public void SetTexture(string name, Texture value) => store.Set(Shader.PropertyToID(name), value);
		public void SetTexture(int nameID, Texture value) => store.Set(nameID, value);
		public void SetBuffer(string name, ComputeBuffer value) => store.Set(Shader.PropertyToID(name), value);
		public void SetBuffer(int nameID, ComputeBuffer value) => store.Set(nameID, value);
		public void SetVectorArray(string name, Vector4[] values) => store.SetArray(Shader.PropertyToID(name), values);
		public void SetVectorArray(int nameID, Vector4[] values) => store.SetArray(nameID, values);
		public void SetVectorArray(string name, List<Vector4> values) => store.SetArray(Shader.PropertyToID(name), values);
		public void SetVectorArray(int nameID, List<Vector4> values) => store.SetArray(nameID, values);
		public void SetMatrixArray(string name, Matrix4x4[] values) => store.SetArray(Shader.PropertyToID(name), values);
		public void SetMatrixArray(int nameID, Matrix4x4[] values) => store.SetArray(nameID, values);
		public void SetMatrixArray(string name, List<Matrix4x4> values) => store.SetArray(Shader.PropertyToID(name), values);
		public void SetMatrixArray(int nameID, List<Matrix4x4> values) => store.SetArray(nameID, values);

		public Color GetColor(string name) => (Color)store.Get<Vector4>(Shader.PropertyToID(name));
		public Color GetColor(int nameID) => (Color)store.Get<Vector4>(nameID);
		public bool HasColor(string name) => store.Get<object>(Shader.PropertyToID(name)) is Vector4;
	}
}
