using System.Windows;

namespace WelnoTix.Shaders
{
	/// <summary>
	/// Darkens the image by itself, deepening the shadows. The intensities scale the image and the
	/// darkening (0.5 is their plain level); the saturations scale their colour.
	/// </summary>
	public class GloomEffect : ShaderEffectBase
	{
		/// <summary>
		/// The last arguments count up from 0 without gaps; a new property takes the next number.
		/// </summary>
		public static readonly DependencyProperty BaseIntensityProperty = Register("BaseIntensity", typeof(double), typeof(GloomEffect), 0.5, 0);
		public static readonly DependencyProperty BaseSaturationProperty = Register("BaseSaturation", typeof(double), typeof(GloomEffect), 0.5, 1);
		/// <summary>
		/// The default GloomIntensity of 0 adds no darkening.
		/// </summary>
		public static readonly DependencyProperty GloomIntensityProperty = Register("GloomIntensity", typeof(double), typeof(GloomEffect), 0.0, 2);
		public static readonly DependencyProperty GloomSaturationProperty = Register("GloomSaturation", typeof(double), typeof(GloomEffect), 0.5, 3);

		public GloomEffect() : base("GloomEffect")
		{
			// Pushes every default so the shader starts from these values, not its own.
			UpdateShaderValue(BaseIntensityProperty);
			UpdateShaderValue(BaseSaturationProperty);
			UpdateShaderValue(GloomIntensityProperty);
			UpdateShaderValue(GloomSaturationProperty);
		}

		public double BaseIntensity
		{
			get { return (double)GetValue(BaseIntensityProperty); }
			set { SetValue(BaseIntensityProperty, value); }
		}

		public double BaseSaturation
		{
			get { return (double)GetValue(BaseSaturationProperty); }
			set { SetValue(BaseSaturationProperty, value); }
		}

		public double GloomIntensity
		{
			get { return (double)GetValue(GloomIntensityProperty); }
			set { SetValue(GloomIntensityProperty, value); }
		}

		public double GloomSaturation
		{
			get { return (double)GetValue(GloomSaturationProperty); }
			set { SetValue(GloomSaturationProperty, value); }
		}
	}
}
