using System.Windows;
using System.Windows.Media;

namespace WelnoTix.Shaders
{
	/// <summary>
	/// Shows the image in shades of FilterColor.
	/// </summary>
	public class MonochromeEffect : ShaderEffectBase
	{
		/// <summary>
		/// With the default white the result is plain greys.
		/// </summary>
		public static readonly DependencyProperty FilterColorProperty = Register("FilterColor", typeof(Color), typeof(MonochromeEffect), Colors.White, 0);

		public MonochromeEffect() : base("MonochromeEffect")
		{
			// Pushes the default so the shader starts from it, not its own value.
			UpdateShaderValue(FilterColorProperty);
		}

		public Color FilterColor
		{
			get { return (Color)GetValue(FilterColorProperty); }
			set { SetValue(FilterColorProperty, value); }
		}
	}
}
