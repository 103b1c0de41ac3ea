using System.Windows;

namespace WelnoTix.Shaders
{
	/// <summary>
	/// Unsharp mask over the four neighbours one pixel away; Amount 0 leaves the image as it is.
	/// </summary>
	public class SharpenEffect : ShaderEffectBase
	{
		public static readonly DependencyProperty AmountProperty = Register("Amount", typeof(double), typeof(SharpenEffect), 0.0, 0);
		public static readonly DependencyProperty InputSizeProperty = Register("InputSize", typeof(Size), typeof(SharpenEffect), new Size(500, 500), 1);

		public SharpenEffect() : base("SharpenEffect")
		{
			UpdateShaderValue(AmountProperty);
			UpdateShaderValue(InputSizeProperty);
		}

		public double Amount
		{
			get { return (double)GetValue(AmountProperty); }
			set { SetValue(AmountProperty, value); }
		}

		public Size InputSize
		{
			get { return (Size)GetValue(InputSizeProperty); }
			set { SetValue(InputSizeProperty, value); }
		}
	}
}
