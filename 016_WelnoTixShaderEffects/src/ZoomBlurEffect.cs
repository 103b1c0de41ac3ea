using System.Windows;

namespace WelnoTix.Shaders
{
	/// <summary>
	/// Radial blur: averages ten samples on the line from each pixel towards Center, over BlurAmount of
	/// that distance.
	/// </summary>
	public class ZoomBlurEffect : ShaderEffectBase
	{
		public static readonly DependencyProperty CenterProperty = Register("Center", typeof(Point), typeof(ZoomBlurEffect), new Point(0.5, 0.5), 0);
		public static readonly DependencyProperty BlurAmountProperty = Register("BlurAmount", typeof(double), typeof(ZoomBlurEffect), 0.0, 1);

		public ZoomBlurEffect() : base("ZoomBlurEffect")
		{
			UpdateShaderValue(CenterProperty);
			UpdateShaderValue(BlurAmountProperty);
		}

		public Point Center
		{
			get { return (Point)GetValue(CenterProperty); }
			set { SetValue(CenterProperty, value); }
		}

		public double BlurAmount
		{
			get { return (double)GetValue(BlurAmountProperty); }
			set { SetValue(BlurAmountProperty, value); }
		}
	}
}
