using System.Windows;

namespace WelnoTix.Shaders
{
	/// <summary>
	/// Inside Radius of Center, enlarges (Strength above 0) or shrinks (below 0) the image towards the
	/// centre, smoothly to no change at the edge. AspectRatio is the width over height of the area.
	/// </summary>
	public class PinchEffect : ShaderEffectBase
	{
		public static readonly DependencyProperty AspectRatioProperty = Register("AspectRatio", typeof(double), typeof(PinchEffect), 1.0, 0);
		public static readonly DependencyProperty CenterProperty = Register("Center", typeof(Point), typeof(PinchEffect), new Point(0.5, 0.5), 1);
		public static readonly DependencyProperty RadiusProperty = Register("Radius", typeof(double), typeof(PinchEffect), 0.5, 2);
		public static readonly DependencyProperty StrengthProperty = Register("Strength", typeof(double), typeof(PinchEffect), 0.0, 3);

		public PinchEffect() : base("PinchEffect")
		{
			UpdateShaderValue(AspectRatioProperty);
			UpdateShaderValue(CenterProperty);
			UpdateShaderValue(RadiusProperty);
			UpdateShaderValue(StrengthProperty);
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

		public double Strength
		{
			get { return (double)GetValue(StrengthProperty); }
			set { SetValue(StrengthProperty, value); }
		}
	}
}
