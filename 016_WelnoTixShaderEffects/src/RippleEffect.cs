using System.Windows;

namespace WelnoTix.Shaders
{
	/// <summary>
	/// Circular waves around Center: Frequency waves across the image, each moving the image by up to
	/// Amplitude; Phase moves the waves.
	/// </summary>
	public class RippleEffect : ShaderEffectBase
	{
		/// <summary>
		/// The last arguments count up from 0 without gaps; a new property takes the next number.
		/// </summary>
		public static readonly DependencyProperty CenterProperty = Register("Center", typeof(Point), typeof(RippleEffect), new Point(0.5, 0.5), 0);
		/// <summary>
		/// The default Amplitude of 0 moves nothing, so the image is unchanged whatever Frequency
		/// and Phase are.
		/// </summary>
		public static readonly DependencyProperty AmplitudeProperty = Register("Amplitude", typeof(double), typeof(RippleEffect), 0.0, 1);
		public static readonly DependencyProperty FrequencyProperty = Register("Frequency", typeof(double), typeof(RippleEffect), 50.0, 2);
		public static readonly DependencyProperty PhaseProperty = Register("Phase", typeof(double), typeof(RippleEffect), 0.0, 3);

		public RippleEffect() : base("RippleEffect")
		{
			// Pushes every default so the shader starts from these values, not its own.
			UpdateShaderValue(CenterProperty);
			UpdateShaderValue(AmplitudeProperty);
			UpdateShaderValue(FrequencyProperty);
			UpdateShaderValue(PhaseProperty);
		}

		public Point Center
		{
			get { return (Point)GetValue(CenterProperty); }
			set { SetValue(CenterProperty, value); }
		}

		public double Amplitude
		{
			get { return (double)GetValue(AmplitudeProperty); }
			set { SetValue(AmplitudeProperty, value); }
		}

		public double Frequency
		{
			get { return (double)GetValue(FrequencyProperty); }
			set { SetValue(FrequencyProperty, value); }
		}

		public double Phase
		{
			get { return (double)GetValue(PhaseProperty); }
			set { SetValue(PhaseProperty, value); }
		}
	}
}
