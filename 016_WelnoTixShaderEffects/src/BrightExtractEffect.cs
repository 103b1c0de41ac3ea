using System.Windows;

namespace WelnoTix.Shaders
{
	/// <summary>
	/// Keeps the pixels whose brightness is above Threshold (0..1) and turns the rest black.
	/// </summary>
	public class BrightExtractEffect : ShaderEffectBase
	{
		public static readonly DependencyProperty ThresholdProperty = Register("Threshold", typeof(double), typeof(BrightExtractEffect), 0.0, 0);

		public BrightExtractEffect() : base("BrightExtractEffect")
		{
			UpdateShaderValue(ThresholdProperty);
		}

		public double Threshold
		{
			get { return (double)GetValue(ThresholdProperty); }
			set { SetValue(ThresholdProperty, value); }
		}
	}
}
