using System.Windows;
using System.Windows.Media;

namespace WelnoTix.Shaders
{
	/// <summary>
	/// Tints the image from DarkColor in the shadows to LightColor in the highlights. Desaturation (0..1)
	/// first moves the colours towards grey and Toned (0..1) mixes in the tint.
	/// </summary>
	public class ColorToneEffect : ShaderEffectBase
	{
		/// <summary>
		/// The last arguments count up from 0 without gaps; a new property takes the next number.
		/// </summary>
		public static readonly DependencyProperty DesaturationProperty = Register("Desaturation", typeof(double), typeof(ColorToneEffect), 0.0, 0);
		/// <summary>
		/// With both Desaturation and Toned at their default 0 the image passes unchanged.
		/// </summary>
		public static readonly DependencyProperty TonedProperty = Register("Toned", typeof(double), typeof(ColorToneEffect), 0.0, 1);
		public static readonly DependencyProperty LightColorProperty = Register("LightColor", typeof(Color), typeof(ColorToneEffect), Colors.White, 2);
		public static readonly DependencyProperty DarkColorProperty = Register("DarkColor", typeof(Color), typeof(ColorToneEffect), Colors.Black, 3);

		public ColorToneEffect() : base("ColorToneEffect")
		{
			// Pushes every default so the shader starts from these values, not its own.
			UpdateShaderValue(DesaturationProperty);
			UpdateShaderValue(TonedProperty);
			UpdateShaderValue(LightColorProperty);
			UpdateShaderValue(DarkColorProperty);
		}

		public double Desaturation
		{
			get { return (double)GetValue(DesaturationProperty); }
			set { SetValue(DesaturationProperty, value); }
		}

		public double Toned
		{
			get { return (double)GetValue(TonedProperty); }
			set { SetValue(TonedProperty, value); }
		}

		public Color LightColor
		{
			get { return (Color)GetValue(LightColorProperty); }
			set { SetValue(LightColorProperty, value); }
		}

		public Color DarkColor
		{
			get { return (Color)GetValue(DarkColorProperty); }
			set { SetValue(DarkColorProperty, value); }
		}
	}
}
