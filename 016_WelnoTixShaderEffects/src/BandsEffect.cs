using System.Windows;

namespace WelnoTix.Shaders
{
	/// <summary>
	/// Window-blind bands: BandDensity bands down the image, the dark half of each dimmed by
	/// BandIntensity.
	/// </summary>
	public class BandsEffect : ShaderEffectBase
	{
		public static readonly DependencyProperty BandDensityProperty = Register("BandDensity", typeof(double), typeof(BandsEffect), 75.0, 0);
		public static readonly DependencyProperty BandIntensityProperty = Register("BandIntensity", typeof(double), typeof(BandsEffect), 0.0, 1);

		public BandsEffect() : base("BandsEffect")
		{
			UpdateShaderValue(BandDensityProperty);
			UpdateShaderValue(BandIntensityProperty);
		}

		public double BandDensity
		{
			get { return (double)GetValue(BandDensityProperty); }
			set { SetValue(BandDensityProperty, value); }
		}

		public double BandIntensity
		{
			get { return (double)GetValue(BandIntensityProperty); }
			set { SetValue(BandIntensityProperty, value); }
		}
	}
}
