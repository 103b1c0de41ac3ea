using System.Windows;

namespace WelnoTix.Shaders
{
	/// <summary>
	/// Twists rings around Center back and forth: Bands rings across half the image, turned by up to
	/// Strength radians. AspectRatio is the image's width over height.
	/// </summary>
	public class BandedSwirlEffect : ShaderEffectBase
	{
		/// <summary>
		/// The last arguments count up from 0 across this class without gaps; a new property takes
		/// the next number. For a 1920×1080 image AspectRatio is 1920/1080 ≈ 1.78.
		/// </summary>
		public static readonly DependencyProperty AspectRatioProperty = Register("AspectRatio", typeof(double), typeof(BandedSwirlEffect), 1.0, 0);
		public static readonly DependencyProperty BandsProperty = Register("Bands", typeof(double), typeof(BandedSwirlEffect), 10.0, 1);
		public static readonly DependencyProperty CenterProperty = Register("Center", typeof(Point), typeof(BandedSwirlEffect), new Point(0.5, 0.5), 2);
		/// <summary>
		/// The default Strength of 0 turns no ring, so the image is unchanged.
		/// </summary>
		public static readonly DependencyProperty StrengthProperty = Register("Strength", typeof(double), typeof(BandedSwirlEffect), 0.0, 3);

		public BandedSwirlEffect() : base("BandedSwirlEffect")
		{
			// Each default is pushed here; a property left out keeps the shader's own value until
			// first set.
			UpdateShaderValue(AspectRatioProperty);
			UpdateShaderValue(BandsProperty);
			UpdateShaderValue(CenterProperty);
			UpdateShaderValue(StrengthProperty);
		}

		public double AspectRatio
		{
			get { return (double)GetValue(AspectRatioProperty); }
			set { SetValue(AspectRatioProperty, value); }
		}

		public double Bands
		{
			get { return (double)GetValue(BandsProperty); }
			set { SetValue(BandsProperty, value); }
		}

		public Point Center
		{
			get { return (Point)GetValue(CenterProperty); }
			set { SetValue(CenterProperty, value); }
		}

		public double Strength
		{
			get { return (double)GetValue(StrengthProperty); }
			set { SetValue(StrengthProperty, value); }
		}
	}
}
