using System.Windows;

namespace WelnoTix.Shaders
{
	/// <summary>
	/// Motion blur: averages nine samples along the direction Angle (degrees), spread over BlurAmount of
	/// the image.
	/// </summary>
	public class DirectionalBlurEffect : ShaderEffectBase
	{
		public static readonly DependencyProperty AngleProperty = Register("Angle", typeof(double), typeof(DirectionalBlurEffect), 0.0, 0);
		public static readonly DependencyProperty BlurAmountProperty = Register("BlurAmount", typeof(double), typeof(DirectionalBlurEffect), 0.0, 1);

		public DirectionalBlurEffect() : base("DirectionalBlurEffect")
		{
			UpdateShaderValue(AngleProperty);
			UpdateShaderValue(BlurAmountProperty);
		}

		public double Angle
		{
			get { return (double)GetValue(AngleProperty); }
			set { SetValue(AngleProperty, value); }
		}

		public double BlurAmount
		{
			get { return (double)GetValue(BlurAmountProperty); }
			set { SetValue(BlurAmountProperty, value); }
		}
	}
}
