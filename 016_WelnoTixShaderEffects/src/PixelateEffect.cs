using System.Windows;

namespace WelnoTix.Shaders
{
	/// <summary>
	/// Splits the image into PixelCounts blocks across and down, each showing the colour at its middle;
	/// BrickOffset shifts every other row by that part of a block.
	/// </summary>
	public class PixelateEffect : ShaderEffectBase
	{
		public static readonly DependencyProperty PixelCountsProperty = Register("PixelCounts", typeof(Size), typeof(PixelateEffect), new Size(60, 40), 0);
		public static readonly DependencyProperty BrickOffsetProperty = Register("BrickOffset", typeof(double), typeof(PixelateEffect), 0.0, 1);

		public PixelateEffect() : base("PixelateEffect")
		{
			UpdateShaderValue(PixelCountsProperty);
			UpdateShaderValue(BrickOffsetProperty);
		}

		public Size PixelCounts
		{
			get { return (Size)GetValue(PixelCountsProperty); }
			set { SetValue(PixelCountsProperty, value); }
		}

		public double BrickOffset
		{
			get { return (double)GetValue(BrickOffsetProperty); }
			set { SetValue(BrickOffsetProperty, value); }
		}
	}
}
