/*
 * Bakes one, two or three gradients into a 16-texel-per-side 1D, 2D or 3D texture. It binds the
 * result on this object's Renderer through a property block under textureName. The texture is
 * built on Start, rebuilt on each OnValidate and destroyed on OnDestroy.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GradientTexture : MonoBehaviour
{
	public enum Dimensions
	{
		/// <summary>
		/// The explicit values set the texture's dimensionality: One gives a 16×1 strip, Two a
		/// 16×16 image and Three a 16×16×16 volume.
		/// </summary>
		One = 1, Two = 2, Three = 3
	}

	public Gradient horizontal;
	public Gradient vertical;
	public Gradient depth;
	/// <summary>
	/// When false, channels multiply. When true, they use the screen blend 1 − (1 − a)(1 − b), so
	/// 0.5 and 0.5 give 0.75 instead of 0.25. The alpha flag chooses between the same two rules for
	/// alpha only.
	/// </summary>
	public bool invertColorBlend;
	public bool invertAlphaBlend;
	public Dimensions dimensions = Dimensions.One;
	public string textureName = "_Texture";

	private Texture texture;
	private int resolution = 16;

	void Start()
	{
		this.ConstructTexture();
	}

	void OnDestroy()
	{
		this.DestroyTexture();
	}

	void OnValidate()
	{
		this.DestroyTexture();
		this.ConstructTexture();
	}

	private void ConstructTexture()
	{
		switch(this.dimensions)
		{
			case Dimensions.One:
			{
				Color[] pixels = new Color[this.resolution];
				for(int j = 0; j < this.resolution; j++)
					pixels[j] = this.horizontal.Evaluate(j / (float)(this.resolution - 1));
				Texture2D t = new Texture2D(this.resolution, 1, TextureFormat.ARGB32, true);
				t.SetPixels(pixels);
				t.Apply(true, true);
				this.texture = t;
			}
			break;

			case Dimensions.Two:
			{
				Color[] pixel1 = new Color[this.resolution];
				Color[] pixels = new Color[this.resolution * this.resolution];
				for(int j = 0; j < this.resolution; j++)
					pixel1[j] = this.horizontal.Evaluate(j / (float)(this.resolution - 1));
				for(int i = 0; i < this.resolution; i++)
				{
					Color c2 = this.vertical.Evaluate(i / (float)(this.resolution - 1));
					for(int j = 0; j < this.resolution; j++)
					{
						Color c1 = pixel1[j];
						if(this.invertColorBlend)
							pixels[i * this.resolution + j] = new Color(1f - (1f - c1.r) * (1f - c2.r), 1f - (1f - c1.g) * (1f - c2.g), 1f - (1f - c1.b) * (1f - c2.b), this.invertAlphaBlend ? 1f - (1f - c1.a) * (1f - c2.a): c1.a * c2.a);
						else
							pixels[i * this.resolution + j] = new Color(c1.r * c2.r, c1.g * c2.g, c1.b * c2.b, this.invertAlphaBlend ? 1f - (1f - c1.a) * (1f - c2.a): c1.a * c2.a);
					}
				}
				Texture2D t = new Texture2D(this.resolution, this.resolution, TextureFormat.ARGB32, true);
				t.SetPixels(pixels);
				t.Apply(true, true);
				this.texture = t;
			}
			break;

			case Dimensions.Three:
			{
				Color[] pixelsH = new Color[this.resolution];
				Color[] pixelsV = new Color[this.resolution];
				Color[] pixels = new Color[this.resolution * this.resolution * this.resolution];
				for(int j = 0; j < this.resolution; j++)
					pixelsH[j] = this.horizontal.Evaluate(j / (float)(this.resolution - 1));
				for(int j = 0; j < this.resolution; j++)
					pixelsV[j] = this.vertical.Evaluate(j / (float)(this.resolution - 1));
				for(int k = 0; k < this.resolution; k++)
				{
					Color c3 = this.depth.Evaluate(k / (float)(this.resolution - 1));
					for(int i = 0; i < this.resolution; i++)
					{
						Color c2 = pixelsV[i];
						for(int j = 0; j < this.resolution; j++)
						{
							Color c1 = pixelsH[j];
							if(this.invertColorBlend)
								pixels[k * this.resolution * this.resolution + i * this.resolution + j] = new Color(1f - (1f - c1.r) * (1f - c2.r) * (1f - c3.r), 1f - (1f - c1.g) * (1f - c2.g) * (1f - c3.g), 1f - (1f - c1.b) * (1f - c2.b) * (1f - c3.b), this.invertAlphaBlend ? 1f - (1f - c1.a) * (1f - c2.a) * (1f - c3.a): c1.a * c2.a * c3.a);
							else
								pixels[k * this.resolution * this.resolution + i * this.resolution + j] = new Color(c1.r * c2.r * c3.r, c1.g * c2.g * c3.g, c1.b * c2.b * c3.b, this.invertAlphaBlend ? 1f - (1f - c1.a) * (1f - c2.a) * (1f - c3.a): c1.a * c2.a * c3.a);
						}
					}
				}
				Texture3D t = new Texture3D(this.resolution, this.resolution, this.resolution, TextureFormat.ARGB32, true);
				t.SetPixels(pixels);
				// Generates mipmaps for the trilinear filtering set below, and drops the CPU copy
				// so the pixels are no longer readable.
				t.Apply(true, true);
				this.texture = t;
			}
			break;
		}

		this.texture.wrapMode = TextureWrapMode.Clamp;
		this.texture.filterMode = FilterMode.Trilinear;

		MaterialPropertyBlock block = new MaterialPropertyBlock();
		// The existing block is read first so that other per-renderer values already set on it
		// survive.
		this.GetComponent<Renderer>().GetPropertyBlock(block);
		block.SetTexture(this.textureName, this.texture);
		this.GetComponent<Renderer>().SetPropertyBlock(block);
	}

	private void DestroyTexture()
	{
		if(this.texture)
			UnityEngine.Object.DestroyImmediate(this.texture);
	}
}
