using System.Windows;

namespace WelnoTix.Shaders
{
	/// <summary>
	/// Ripples the image like water; WaveSize sets the number of waves and Time moves them.
	/// </summary>
	public class WaveWarperEffect : ShaderEffectBase
	{
		public static readonly DependencyProperty TimeProperty = Register("Time", typeof(double), typeof(WaveWarperEffect), 0.0, 0);
		public static readonly DependencyProperty WaveSizeProperty = Register("WaveSize", typeof(double), typeof(WaveWarperEffect), 100.0, 1);

		public WaveWarperEffect() : base("WaveWarperEffect")
		{
			UpdateShaderValue(TimeProperty);
			UpdateShaderValue(WaveSizeProperty);
		}

		public double Time
		{
			get { return (double)GetValue(TimeProperty); }
			set { SetValue(TimeProperty, value); }
		}

		public double WaveSize
		{
			get { return (double)GetValue(WaveSizeProperty); }
			set { SetValue(WaveSizeProperty, value); }
		}
	}
}
