using System;

namespace WelnoTix.Imaging
{
	public static class ImageUtils
	{
		/// <summary>
		/// Rounds to the nearest whole value and limits it to 0..255.
		/// </summary>
		public static byte ClampToByte(double x)
		{
			if (x >= 255) return 255;
			if (x <= 0) return 0;
			return (byte)(x + 0.5);
		}

		/// <summary>
		/// RGB bytes of a colour given by its hue h (degrees), chroma c and the offset m added to
		/// every channel (0..1): the step shared by the HSL and HSB conversions.
		/// </summary>
		internal static void HueChromaToRgb(double h, double c, double m, out byte r, out byte g, out byte b)
		{
			double hp = ((h % 360 + 360) % 360) / 60;
			double x = c * (1 - Math.Abs(hp % 2 - 1));
			double rf = 0, gf = 0, bf = 0;
			switch ((int)hp)
			{
				case 0: rf = c; gf = x; break;
				case 1: rf = x; gf = c; break;
				case 2: gf = c; bf = x; break;
				case 3: gf = x; bf = c; break;
				case 4: rf = x; bf = c; break;
				default: rf = c; bf = x; break;
			}
			r = ClampToByte((rf + m) * 255);
			g = ClampToByte((gf + m) * 255);
			b = ClampToByte((bf + m) * 255);
		}
	}
}
