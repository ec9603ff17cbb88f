// Stand-in for UnityEngine.Texture, Texture2D, Texture3D, RenderTexture(+Descriptor), Sprite and Font: sizes
// and settings are stored; pixel data is kept as bytes (raw and Set/GetPixelData) and as colours (SetPixels),
// so what is set reads back; nothing reaches a GPU.
using System;
using System.Runtime.InteropServices;
using Unity.Collections;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;

namespace UnityEngine
{
	public class Texture : Object
	{
		internal Texture() { }

		internal int m_Width, m_Height;
		public virtual int width { get => m_Width; set => m_Width = value; }
		public virtual int height { get => m_Height; set => m_Height = value; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
		public int anisoLevel { get; set; } = 1;

		// Bytes per pixel of a format (block formats rounded up to a whole byte).
		internal static int BytesPerPixel(TextureFormat f) {
			switch (f) {
				case TextureFormat.RGBAHalf: return 8;
				// Unity stores DXT1 at half a byte per pixel, so here a 4x4 DXT1 texture gets 16
				// bytes instead of Unity's 8.
				case TextureFormat.DXT1: case TextureFormat.BC6H: return 1;
				default: return 4;
			}
		}
		internal static int BytesPerPixel(GraphicsFormat f) {
			switch (f) {
				case GraphicsFormat.R16_UNorm: return 2;
				case GraphicsFormat.R32G32B32A32_SFloat: return 16;
				case GraphicsFormat.R_BC4_UNorm: return 1;
				default: return 4;
			}
		}

		// Pixel storage shared by Texture2D and Texture3D.
		internal byte[] m_Data;
		internal Color[] m_Pixels;
		internal int m_BytesPerPixel = 4;
		internal virtual int Depth => 1;
		internal byte[] Data => m_Data ??= new byte[Math.Max(0, width) * Math.Max(0, height) * Math.Max(1, Depth) * m_BytesPerPixel];

		internal NativeArray<T> GetData<T>() where T : struct => new NativeArray<T>(MemoryMarshal.Cast<byte, T>(Data).ToArray(), Allocator.Temp);
		internal void SetData<T>(T[] data, int sourceOffset) where T : struct {
			var bytes = MemoryMarshal.AsBytes(new ReadOnlySpan<T>(data, sourceOffset, data.Length - sourceOffset));
			var d = Data;
			bytes.Slice(0, Math.Min(bytes.Length, d.Length)).CopyTo(d);
		}
	}

	public sealed class Texture2D : Texture
	{
		internal Texture2D() { m_Width = m_Height = 1; }
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) {
			m_Width = width; m_Height = height; m_BytesPerPixel = BytesPerPixel(textureFormat);
		}
		public Texture2D(int width, int height, GraphicsFormat format, TextureCreationFlags flags) {
			m_Width = width; m_Height = height; m_BytesPerPixel = BytesPerPixel(format);
		}

		/// <summary>
		/// Colours are kept apart from the bytes, so unlike Unity a raw read after SetPixels does
		/// not see them.
		/// </summary>
		public void SetPixels(Color[] colors) { m_Pixels = (Color[])colors?.Clone(); }
		/// <summary>
		/// Unity throws when the data is too short for the texture; here only the bytes that fit
		/// are copied and the rest stay zero.
		/// </summary>
		public void LoadRawTextureData<T>(NativeArray<T> data) where T : struct { m_Data = null; SetData(data.ToArray(), 0); }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
	}

	public sealed class Texture3D : Texture
	{
		int m_Depth;
		internal override int Depth => m_Depth;
		public int depth => m_Depth;

		internal Texture3D() { m_Width = m_Height = m_Depth = 1; }
		public Texture3D(int width, int height, int depth, TextureFormat format, bool mipChain) {
			m_Width = width; m_Height = height; m_Depth = depth; m_BytesPerPixel = BytesPerPixel(format);
		}

		// The stored bytes seen as T (a copy: writes to it do not reach the texture).
		public NativeArray<T> GetPixelData<T>(int mipLevel) where T : struct => GetData<T>();
		public void SetPixelData<T>(T[] data, int mipLevel, int sourceDataStartIndex = 0) where T : struct => SetData(data, sourceDataStartIndex);
		public void SetPixelData<T>(NativeArray<T> data, int mipLevel, int sourceDataStartIndex = 0) where T : struct => SetData(data.ToArray(), sourceDataStartIndex);
		public void SetPixels(Color[] colors) { m_Pixels = (Color[])colors?.Clone(); }
		/// <summary>
		/// Other mip levels are ignored here, while Unity writes them.
		/// </summary>
		public void SetPixels(Color[] colors, int miplevel) { if (miplevel == 0) SetPixels(colors); }
		public void Apply(bool updateMipmaps) { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
	}

	public struct RenderTextureDescriptor
	{
		public int width { get; set; }
		public int height { get; set; }
		public int msaaSamples { get; set; }
		public int volumeDepth { get; set; }
		public GraphicsFormat graphicsFormat { get; set; }
		public int depthBufferBits { get; set; }
		public TextureDimension dimension { get; set; }
		public bool useMipMap { get; set; }
		public bool autoGenerateMips { get; set; }
		public bool bindMS { get; set; }
		public RenderTextureFormat colorFormat { get; set; }

		internal RenderTextureDescriptor(int width, int height, int depthBufferBits) : this() {
			this.width = width; this.height = height; this.depthBufferBits = depthBufferBits;
			msaaSamples = 1; volumeDepth = 1; dimension = TextureDimension.Tex2D; autoGenerateMips = true;
		}
	}

	public class RenderTexture : Texture
	{
		RenderTextureDescriptor m_Desc;

		public RenderTexture(RenderTextureDescriptor desc) { m_Desc = desc; m_Width = desc.width; m_Height = desc.height; }

		public int volumeDepth { get => m_Desc.volumeDepth; set => m_Desc.volumeDepth = value; }

		// Nothing renders, so no texture is ever made on a GPU.
		public bool IsCreated() => false;
		public void Release() { }

		/// <summary>
		/// Unity reuses pooled textures here; this stub makes a new one on every call.
		/// </summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) =>
			new RenderTexture(new RenderTextureDescriptor(width, height, depthBuffer) { colorFormat = format }) { name = "TempBuffer" };
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, GraphicsFormat format) =>
			new RenderTexture(new RenderTextureDescriptor(width, height, depthBuffer) { graphicsFormat = format }) { name = "TempBuffer" };
		public static void ReleaseTemporary(RenderTexture temp) { temp?.Release(); }
	}

	public sealed class Sprite : Object
	{
		internal Sprite() { }
		internal Rect rect { get; set; }
	}

	public sealed class Font : Object
	{
		internal Font() { } // reached by reflection (CreateInstance, Addressables placeholders)
	}
}
