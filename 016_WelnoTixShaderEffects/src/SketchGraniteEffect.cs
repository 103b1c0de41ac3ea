using System.Windows;

namespace WelnoTix.Shaders
{
	/// <summary>
	/// Draws the edges as dark strokes on a grainy, stone-like grey; BrushSize is the stroke width as a
	/// fraction of the image.
	/// </summary>
	public class SketchGraniteEffect : ShaderEffectBase
	{
		public static readonly DependencyProperty BrushSizeProperty = Register("BrushSize", typeof(double), typeof(SketchGraniteEffect), 0.003, 0);

		public SketchGraniteEffect() : base("SketchGraniteEffect")
		{
			UpdateShaderValue(BrushSizeProperty);
		}

		public double BrushSize
		{
			get { return (double)GetValue(BrushSizeProperty); }
			set { SetValue(BrushSizeProperty, value); }
		}
	}
}
