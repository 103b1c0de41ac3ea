using System.Windows;

namespace WelnoTix.Shaders
{
	/// <summary>
	/// Twists the image around Center, by SpiralStrength radians at the centre and less further out, to
	/// none at half the image away. AspectRatio is the image's width over height.
	/// </summary>
	public class SwirlEffect : ShaderEffectBase
	{
		public static readonly DependencyProperty AspectRatioProperty = Register("AspectRatio", typeof(double), typeof(SwirlEffect), 1.0, 0);
		public static readonly DependencyProperty CenterProperty = Register("Center", typeof(Point), typeof(SwirlEffect), new Point(0.5, 0.5), 1);
		public static readonly DependencyProperty SpiralStrengthProperty = Register("SpiralStrength", typeof(double), typeof(SwirlEffect), 0.0, 2);

		public SwirlEffect() : base("SwirlEffect")
		{
			UpdateShaderValue(AspectRatioProperty);
			UpdateShaderValue(CenterProperty);
			UpdateShaderValue(SpiralStrengthProperty);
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

		public double SpiralStrength
		{
			get { return (double)GetValue(SpiralStrengthProperty); }
			set { SetValue(SpiralStrengthProperty, value); }
		}
	}
}
