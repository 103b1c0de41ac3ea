using System.Windows;

namespace WelnoTix.Shaders
{
	/// <summary>
	/// Adds Brightness (-1..1) and scales the contrast around mid grey by Contrast; 0 and 1 leave the
	/// image as it is.
	/// </summary>
	public class ContrastAdjustEffect : ShaderEffectBase
	{
		public static readonly DependencyProperty BrightnessProperty = Register("Brightness", typeof(double), typeof(ContrastAdjustEffect), 0.0, 0);
		public static readonly DependencyProperty ContrastProperty = Register("Contrast", typeof(double), typeof(ContrastAdjustEffect), 1.0, 1);

		public ContrastAdjustEffect() : base("ContrastAdjustEffect")
		{
			UpdateShaderValue(BrightnessProperty);
			UpdateShaderValue(ContrastProperty);
		}

		public double Brightness
		{
			get { return (double)GetValue(BrightnessProperty); }
			set { SetValue(BrightnessProperty, value); }
		}

		public double Contrast
		{
			get { return (double)GetValue(ContrastProperty); }
			set { SetValue(ContrastProperty, value); }
		}
	}
}
