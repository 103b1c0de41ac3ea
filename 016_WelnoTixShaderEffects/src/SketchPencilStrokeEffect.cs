using System.Windows;

namespace WelnoTix.Shaders
{
	/// <summary>
	/// Draws the edges as grey pencil lines on white; BrushSize is the line width as a fraction of the
	/// image.
	/// </summary>
	public class SketchPencilStrokeEffect : ShaderEffectBase
	{
		public static readonly DependencyProperty BrushSizeProperty = Register("BrushSize", typeof(double), typeof(SketchPencilStrokeEffect), 0.005, 0);

		public SketchPencilStrokeEffect() : base("SketchPencilStrokeEffect")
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
