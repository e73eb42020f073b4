// Stand-in for the Unity engine: textures that keep their pixels (PNG loading reads only the size).
using System;

namespace UnityEngine
{
	public enum TextureFormat
	{
		RGB24 = 3,
		ARGB32 = 5
	}

	public enum FilterMode
	{
		Bilinear = 1,
		Trilinear = 2
	}

	public enum TextureWrapMode
	{
		Clamp = 1
	}

	public class Texture : Object
	{
		internal int w, h;

		public virtual int width { get { return w; } }
		public virtual int height { get { return h; } }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public int anisoLevel { get; set; } = 1;
		public TextureWrapMode wrapMode { get; set; }
		public float mipMapBias { get; set; }
	}

	public sealed class Texture2D : Texture
	{
		Color[] pixels;
		TextureFormat fmt;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }

		/// <summary>
		/// The mipmap flag is ignored here; Unity builds a mip chain when it is true, while this
		/// stub keeps one width*height pixel array.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			w = width;
			h = height;
			fmt = format;
			pixels = new Color[width * height];
		}

		public TextureFormat format { get { return fmt; } }

		public Color[] GetPixels() { return (Color[])pixels.Clone(); }

		public Color32[] GetPixels32()
		{
			Color32[] r = new Color32[pixels.Length];
			for (int i = 0; i < r.Length; i++) r[i] = pixels[i];
			return r;
		}

		public void SetPixels(Color[] colors)
		{
			if (colors == null || colors.Length != pixels.Length) throw new ArgumentException("Array size must be at least width*height");
			Array.Copy(colors, pixels, pixels.Length);
		}

		public void SetPixels32(Color32[] colors)
		{
			if (colors == null || colors.Length != pixels.Length) throw new ArgumentException("Array size must be at least width*height");
			for (int i = 0; i < pixels.Length; i++) pixels[i] = colors[i];
		}

		// Nothing to upload: the pixels kept are the texture.
		public void Apply() { }

		bool Resize(int width, int height)
		{
			w = width;
			h = height;
			pixels = new Color[width * height];
			return true;
		}

		// Reads the PNG's width and height from its IHDR header and keeps blank pixels of that size.
		public bool LoadImage(byte[] data)
		{
			byte[] sig = { 137, 80, 78, 71, 13, 10, 26, 10 };
			if (data == null || data.Length < 24) return false;
			// Only PNG passes this check, so JPG data, which Unity's LoadImage also decodes, gives
			// false in this stub.
			for (int i = 0; i < 8; i++) if (data[i] != sig[i]) return false;
			if (data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R') return false;
			Resize(BigEndian(data, 16), BigEndian(data, 20));
			fmt = TextureFormat.ARGB32;
			return true;
		}

		static int BigEndian(byte[] d, int i) { return (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3]; }

		internal override Object CloneAsset()
		{
			Texture2D t = (Texture2D)base.CloneAsset();
			t.pixels = (Color[])pixels.Clone();
			return t;
		}
	}
}
