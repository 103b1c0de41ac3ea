using System.Windows;

namespace WelnoTix.Shaders
{
	/// <summary>
	/// Light streaks: the parts brighter than BrightThreshold are smeared along Direction over eight steps
	/// of four pixels of an image of InputSize, each step weaker by Attenuation, and added at Scale.
	/// </summary>
	public class LightStreakEffect : ShaderEffectBase
	{
		/// <summary>
		/// The last arguments count up from 0 without gaps; a new property takes the next number.
		/// </summary>
		public static readonly DependencyProperty AttenuationProperty = Register("Attenuation", typeof(double), typeof(LightStreakEffect), 0.5, 0);
		public static readonly DependencyProperty BrightThresholdProperty = Register("BrightThreshold", typeof(double), typeof(LightStreakEffect), 0.5, 1);
		public static readonly DependencyProperty DirectionProperty = Register("Direction", typeof(Vector), typeof(LightStreakEffect), new Vector(1, 0), 2);
		/// <summary>
		/// Set InputSize to the real image size, or the steps stretch: with the default 500 on a
		/// 1000-pixel-wide image each step covers 8 pixels, not 4.
		/// </summary>
		public static readonly DependencyProperty InputSizeProperty = Register("InputSize", typeof(Size), typeof(LightStreakEffect), new Size(500, 500), 3);
		/// <summary>
		/// The default Scale of 0 adds no streaks; the default Direction (1, 0) streaks
		/// horizontally.
		/// </summary>
		public static readonly DependencyProperty ScaleProperty = Register("Scale", typeof(double), typeof(LightStreakEffect), 0.0, 4);

		public LightStreakEffect() : base("LightStreakEffect")
		{
			// Pushes every default so the shader starts from these values, not its own.
			UpdateShaderValue(AttenuationProperty);
			UpdateShaderValue(BrightThresholdProperty);
			UpdateShaderValue(DirectionProperty);
			UpdateShaderValue(InputSizeProperty);
			UpdateShaderValue(ScaleProperty);
		}

		public double Attenuation
		{
			get { return (double)GetValue(AttenuationProperty); }
			set { SetValue(AttenuationProperty, value); }
		}

		public double BrightThreshold
		{
			get { return (double)GetValue(BrightThresholdProperty); }
			set { SetValue(BrightThresholdProperty, value); }
		}

		public Vector Direction
		{
			get { return (Vector)GetValue(DirectionProperty); }
			set { SetValue(DirectionProperty, value); }
		}

		public Size InputSize
		{
			get { return (Size)GetValue(InputSizeProperty); }
			set { SetValue(InputSizeProperty, value); }
		}

		public double Scale
		{
			get { return (double)GetValue(ScaleProperty); }
			set { SetValue(ScaleProperty, value); }
		}
	}
}
