using System.Windows;
using System.Windows.Media;

namespace WelnoTix.Shaders
{
	/// <summary>
	/// Frosted glass: each pixel is taken from a random spot up to Shake thousandths of the image away.
	/// ImageSize and the red and green of DxdyShift seed the randomness.
	/// </summary>
	public class FrostedGlassEffect : ShaderEffectBase
	{
		public static readonly DependencyProperty DxdyShiftProperty = Register("DxdyShift", typeof(Color), typeof(FrostedGlassEffect), Colors.Black, 0);
		public static readonly DependencyProperty ShakeProperty = Register("Shake", typeof(double), typeof(FrostedGlassEffect), 0.0, 1);
		public static readonly DependencyProperty ImageSizeProperty = Register("ImageSize", typeof(Size), typeof(FrostedGlassEffect), new Size(0.5, 0.5), 2);

		public FrostedGlassEffect() : base("FrostedGlassEffect")
		{
			UpdateShaderValue(DxdyShiftProperty);
			UpdateShaderValue(ShakeProperty);
			UpdateShaderValue(ImageSizeProperty);
		}

		public Color DxdyShift
		{
			get { return (Color)GetValue(DxdyShiftProperty); }
			set { SetValue(DxdyShiftProperty, value); }
		}

		public double Shake
		{
			get { return (double)GetValue(ShakeProperty); }
			set { SetValue(ShakeProperty, value); }
		}

		public Size ImageSize
		{
			get { return (Size)GetValue(ImageSizeProperty); }
			set { SetValue(ImageSizeProperty, value); }
		}
	}
}
