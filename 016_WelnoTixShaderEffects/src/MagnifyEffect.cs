using System.Windows;

namespace WelnoTix.Shaders
{
	/// <summary>
	/// A round lens of Radius around Center that enlarges by Magnification; AspectRatio is the image's
	/// width over height.
	/// </summary>
	public class MagnifyEffect : ShaderEffectBase
	{
		/// <summary>
		/// The last arguments count up from 0 without gaps; a new property takes the next number.
		/// </summary>
		public static readonly DependencyProperty AspectRatioProperty = Register("AspectRatio", typeof(double), typeof(MagnifyEffect), 1.0, 0);
		public static readonly DependencyProperty CenterProperty = Register("Center", typeof(Point), typeof(MagnifyEffect), new Point(0.5, 0.5), 1);
		public static readonly DependencyProperty RadiusProperty = Register("Radius", typeof(double), typeof(MagnifyEffect), 0.25, 2);
		/// <summary>
		/// The default Magnification of 1 enlarges nothing, so the lens has no visible effect.
		/// </summary>
		public static readonly DependencyProperty MagnificationProperty = Register("Magnification", typeof(double), typeof(MagnifyEffect), 1.0, 3);

		public MagnifyEffect() : base("MagnifyEffect")
		{
			// Pushes every default so the shader starts from these values, not its own.
			UpdateShaderValue(AspectRatioProperty);
			UpdateShaderValue(CenterProperty);
			UpdateShaderValue(RadiusProperty);
			UpdateShaderValue(MagnificationProperty);
		}

		public double AspectRatio
		{
			get { return (double)GetValue(AspectRatioProperty); }
			set { SetValue(AspectRatioProperty, value); }
		}

		public Point Center
		{
			get { return (Point)GetValue(CenterProperty); }
			set { SetValue(CenterProperty, value); }
		}

		public double Radius
		{
			get { return (double)GetValue(RadiusProperty); }
			set { SetValue(RadiusProperty, value); }
		}

		public double Magnification
		{
			get { return (double)GetValue(MagnificationProperty); }
			set { SetValue(MagnificationProperty, value); }
		}
	}
}
