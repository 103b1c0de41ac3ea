using System.Windows;

namespace WelnoTix.Shaders
{
	/// <summary>
	/// Turns the hue by Hue degrees and scales saturation by Saturation and brightness by Brightness; 0, 1
	/// and 1 leave the image as it is.
	/// </summary>
	public class HSBEffect : ShaderEffectBase
	{
		public static readonly DependencyProperty HueProperty = Register("Hue", typeof(double), typeof(HSBEffect), 0.0, 0);
		public static readonly DependencyProperty SaturationProperty = Register("Saturation", typeof(double), typeof(HSBEffect), 1.0, 1);
		public static readonly DependencyProperty BrightnessProperty = Register("Brightness", typeof(double), typeof(HSBEffect), 1.0, 2);

		public HSBEffect() : base("HSBEffect")
		{
			UpdateShaderValue(HueProperty);
			UpdateShaderValue(SaturationProperty);
			UpdateShaderValue(BrightnessProperty);
		}

		public double Hue
		{
			get { return (double)GetValue(HueProperty); }
			set { SetValue(HueProperty, value); }
		}

		public double Saturation
		{
			get { return (double)GetValue(SaturationProperty); }
			set { SetValue(SaturationProperty, value); }
		}

		public double Brightness
		{
			get { return (double)GetValue(BrightnessProperty); }
			set { SetValue(BrightnessProperty, value); }
		}
	}
}
