using System;
using System.Runtime.InteropServices;
using System.Windows.Media;

namespace WelnoTix.Imaging
{
	/// <summary>
	/// One 32-bit pixel in B, G, R, A byte order; Bgra reads the same four bytes as one value.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	public struct ColorBgra
	{
		[FieldOffset(0)] public byte B;
		[FieldOffset(1)] public byte G;
		[FieldOffset(2)] public byte R;
		[FieldOffset(3)] public byte A;
		[FieldOffset(0)] public uint Bgra;

		/// <summary>
		/// Parses "#AARRGGBB" (or any other colour text the WPF converter knows).
		/// </summary>
		public static Color ParseColor(string s)
		{
			return (Color)ColorConverter.ConvertFromString(s);
		}

		public static ColorBgra FromColor(Color c)
		{
			return FromBgra(c.B, c.G, c.R, c.A);
		}

		public static ColorBgra FromBgra(byte b, byte g, byte r, byte a)
		{
			ColorBgra c = new ColorBgra();
			c.Bgra = BgraToUInt32(b, g, r, a);
			return c;
		}

		public static uint BgraToUInt32(int b, int g, int r, int a)
		{
			return (uint)b | ((uint)g << 8) | ((uint)r << 16) | ((uint)a << 24);
		}

		/// <summary>
		/// Moves every channel, alpha too, from from towards to by alpha/255: 0 gives from,
		/// 255 gives to.
		/// </summary>
		public static ColorBgra Blend(ColorBgra from, ColorBgra to, byte alpha)
		{
			int inv = 255 - alpha;
			return FromBgra(
				(byte)((from.B * inv + to.B * alpha + 127) / 255),
				(byte)((from.G * inv + to.G * alpha + 127) / 255),
				(byte)((from.R * inv + to.R * alpha + 127) / 255),
				(byte)((from.A * inv + to.A * alpha + 127) / 255));
		}

		/// <summary>
		/// Luma 0..255 with the weights 0.114 B, 0.587 G, 0.299 R (in 16.16 fixed point).
		/// </summary>
		public byte GetIntensityByte()
		{
			return (byte)((7471 * B + 38470 * G + 19595 * R) >> 16);
		}

		/// <summary>
		/// Luma as a fraction 0..1.
		/// </summary>
		public double GetIntensity()
		{
			return (0.114 * B + 0.587 * G + 0.299 * R) / 255.0;
		}

		/// <summary>
		/// Hue in degrees 0..360 (0 for greys).
		/// </summary>
		public double Hue
		{
			get
			{
				int max = Math.Max(R, Math.Max(G, B));
				double chroma = max - Math.Min(R, Math.Min(G, B));
				if (chroma == 0) return 0;
				double h;
				if (max == R) h = (G - B) / chroma;
				else if (max == G) h = 2 + (B - R) / chroma;
				else h = 4 + (R - G) / chroma;
				h *= 60;
				return h < 0 ? h + 360 : h;
			}
		}

		/// <summary>
		/// HSL saturation 0..1.
		/// </summary>
		public double Saturation
		{
			get
			{
				double max = Math.Max(R, Math.Max(G, B)) / 255.0;
				double min = Math.Min(R, Math.Min(G, B)) / 255.0;
				if (max == min) return 0;
				double l = (max + min) / 2;
				return (max - min) / (l <= 0.5 ? max + min : 2 - max - min);
			}
		}

		/// <summary>
		/// HSL lightness 0..1.
		/// </summary>
		public double Lightness
		{
			get { return (Math.Max(R, Math.Max(G, B)) + Math.Min(R, Math.Min(G, B))) / 510.0; }
		}

		/// <summary>
		/// Sets R, G and B from hue h (degrees), saturation s and lightness l (0..1); A is kept.
		/// </summary>
		public void FromHSL(double h, double s, double l)
		{
			double c = (1 - Math.Abs(2 * l - 1)) * s;
			ImageUtils.HueChromaToRgb(h, c, l - c / 2, out R, out G, out B);
		}
	}
}
