using System.Windows;

namespace WelnoTix.Shaders
{
	/// <summary>
	/// Repeats the image HorizontalTileCount times across and VerticalTileCount times down, shifted by the
	/// offsets (fractions of a tile).
	/// </summary>
	public class Tiler : ShaderEffectBase
	{
		/// <summary>
		/// Offsets are in tiles, so 0.5 shifts the pattern by half a tile. The last argument
		/// numbers the properties 0 to 3, which is not the order of their names.
		/// </summary>
		public static readonly DependencyProperty HorizontalOffsetProperty = Register("HorizontalOffset", typeof(double), typeof(Tiler), 0.0, 0);
		public static readonly DependencyProperty VerticalOffsetProperty = Register("VerticalOffset", typeof(double), typeof(Tiler), 0.0, 1);
		/// <summary>
		/// A count of 1.0 shows the image once, so the defaults leave it unchanged.
		/// </summary>
		public static readonly DependencyProperty VerticalTileCountProperty = Register("VerticalTileCount", typeof(double), typeof(Tiler), 1.0, 2);
		public static readonly DependencyProperty HorizontalTileCountProperty = Register("HorizontalTileCount", typeof(double), typeof(Tiler), 1.0, 3);

		/// <summary>
		/// Sends each default to the shader, so a property that is never set still takes effect.
		/// </summary>
		public Tiler() : base("Tiler")
		{
			UpdateShaderValue(HorizontalOffsetProperty);
			UpdateShaderValue(VerticalOffsetProperty);
			UpdateShaderValue(VerticalTileCountProperty);
			UpdateShaderValue(HorizontalTileCountProperty);
		}

		public double HorizontalOffset
		{
			get { return (double)GetValue(HorizontalOffsetProperty); }
			set { SetValue(HorizontalOffsetProperty, value); }
		}

		public double VerticalOffset
		{
			get { return (double)GetValue(VerticalOffsetProperty); }
			set { SetValue(VerticalOffsetProperty, value); }
		}

		public double VerticalTileCount
		{
			get { return (double)GetValue(VerticalTileCountProperty); }
			set { SetValue(VerticalTileCountProperty, value); }
		}

		public double HorizontalTileCount
		{
			get { return (double)GetValue(HorizontalTileCountProperty); }
			set { SetValue(HorizontalTileCountProperty, value); }
		}
	}
}
