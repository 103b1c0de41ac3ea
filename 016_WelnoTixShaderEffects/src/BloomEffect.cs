using System.Windows;

namespace WelnoTix.Shaders
{
	/// <summary>
	/// Lets the bright parts glow. The intensities scale the image and the glow (0.5 is their plain
	/// level); the saturations scale their colour.
	/// </summary>
	public class BloomEffect : ShaderEffectBase
	{
		/// <summary>
		/// The last arguments count up from 0 without gaps; a new property takes the next number.
		/// </summary>
		public static readonly DependencyProperty BaseIntensityProperty = Register("BaseIntensity", typeof(double), typeof(BloomEffect), 0.5, 0);
		public static readonly DependencyProperty BaseSaturationProperty = Register("BaseSaturation", typeof(double), typeof(BloomEffect), 0.5, 1);
		/// <summary>
		/// The default BloomIntensity of 0 adds no glow.
		/// </summary>
		public static readonly DependencyProperty BloomIntensityProperty = Register("BloomIntensity", typeof(double), typeof(BloomEffect), 0.0, 2);
		public static readonly DependencyProperty BloomSaturationProperty = Register("BloomSaturation", typeof(double), typeof(BloomEffect), 0.5, 3);

		public BloomEffect() : base("BloomEffect")
		{
			// Pushes every default so the shader starts from these values, not its own.
			UpdateShaderValue(BaseIntensityProperty);
			UpdateShaderValue(BaseSaturationProperty);
			UpdateShaderValue(BloomIntensityProperty);
			UpdateShaderValue(BloomSaturationProperty);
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

		public double BloomIntensity
		{
			get { return (double)GetValue(BloomIntensityProperty); }
			set { SetValue(BloomIntensityProperty, value); }
		}

		public double BloomSaturation
		{
			get { return (double)GetValue(BloomSaturationProperty); }
			set { SetValue(BloomSaturationProperty, value); }
		}
	}
}
