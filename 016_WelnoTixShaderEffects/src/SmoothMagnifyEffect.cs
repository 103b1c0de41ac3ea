using System.Windows;

namespace WelnoTix.Shaders
{
	/// <summary>
	/// A lens: magnifies by Magnification inside InnerRadius of Center and fades to no magnification at
	/// OuterRadius. AspectRatio is the image's width over height, so the lens stays round.
	/// </summary>
	public class SmoothMagnifyEffect : ShaderEffectBase
	{
		/// <summary>
		/// The last argument numbers the properties 0 to 4. Keep each number unique within this
		/// effect when adding one.
		/// </summary>
		public static readonly DependencyProperty CenterProperty = Register("Center", typeof(Point), typeof(SmoothMagnifyEffect), new Point(0.5, 0.5), 0);
		public static readonly DependencyProperty InnerRadiusProperty = Register("InnerRadius", typeof(double), typeof(SmoothMagnifyEffect), 0.2, 1);
		/// <summary>
		/// The default 1.0 magnifies nothing, so a new lens leaves the image as it is.
		/// </summary>
		public static readonly DependencyProperty MagnificationProperty = Register("Magnification", typeof(double), typeof(SmoothMagnifyEffect), 1.0, 2);
		/// <summary>
		/// With the defaults, the fade runs over the band from 0.2 to 0.4 around Center.
		/// </summary>
		public static readonly DependencyProperty OuterRadiusProperty = Register("OuterRadius", typeof(double), typeof(SmoothMagnifyEffect), 0.4, 3);
		/// <summary>
		/// For an 800 by 600 image this is 800 / 600 = 1.333.
		/// </summary>
		public static readonly DependencyProperty AspectRatioProperty = Register("AspectRatio", typeof(double), typeof(SmoothMagnifyEffect), 1.0, 4);

		/// <summary>
		/// Pushes every default to the shader, so a property that is never set still takes effect.
		/// </summary>
		public SmoothMagnifyEffect() : base("SmoothMagnifyEffect")
		{
			UpdateShaderValue(CenterProperty);
			UpdateShaderValue(InnerRadiusProperty);
			UpdateShaderValue(MagnificationProperty);
			UpdateShaderValue(OuterRadiusProperty);
			UpdateShaderValue(AspectRatioProperty);
		}

		public Point Center
		{
			get { return (Point)GetValue(CenterProperty); }
			set { SetValue(CenterProperty, value); }
		}

		public double InnerRadius
		{
			get { return (double)GetValue(InnerRadiusProperty); }
			set { SetValue(InnerRadiusProperty, value); }
		}

		public double Magnification
		{
			get { return (double)GetValue(MagnificationProperty); }
			set { SetValue(MagnificationProperty, value); }
		}

		public double OuterRadius
		{
			get { return (double)GetValue(OuterRadiusProperty); }
			set { SetValue(OuterRadiusProperty, value); }
		}

		public double AspectRatio
		{
			get { return (double)GetValue(AspectRatioProperty); }
			set { SetValue(AspectRatioProperty, value); }
		}
	}
}
