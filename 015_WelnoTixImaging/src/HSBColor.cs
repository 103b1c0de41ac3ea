using System;
using System.Windows.Media;

namespace WelnoTix.Imaging
{
	/// <summary>
	/// A colour as hue (degrees 0..360), saturation and brightness (0..1) and alpha (0..255).
	/// </summary>
	public struct HSBColor
	{
		public double H;
		public double S;
		public double B;
		public byte A;

		public Color ToColor()
		{
			double c = B * S;
			double hp = ((H % 360 + 360) % 360) / 60;
			double x = c * (1 - Math.Abs(hp % 2 - 1));
			double m = B - c;
			double r = 0, g = 0, b = 0;
			switch ((int)hp)
			{
				case 0: r = c; g = x; break;
				case 1: r = x; g = c; break;
				case 2: g = c; b = x; break;
				case 3: g = x; b = c; break;
				case 4: r = x; b = c; break;
				default: r = c; b = x; break;
			}
			return Color.FromArgb(A, ImageUtils.ClampToByte((r + m) * 255),
				ImageUtils.ClampToByte((g + m) * 255), ImageUtils.ClampToByte((b + m) * 255));
		}
	}
}
