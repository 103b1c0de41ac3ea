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
			byte r, g, b;
			ImageUtils.HueChromaToRgb(H, c, B - c, out r, out g, out b);
			return Color.FromArgb(A, r, g, b);
		}
	}
}
