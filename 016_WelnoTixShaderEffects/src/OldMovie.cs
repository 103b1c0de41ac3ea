using System.Windows;

namespace WelnoTix.Shaders
{
	/// <summary>
	/// Old film: sepia with grain (NoiseAmount) and light vertical scratches (ScratchAmount); Frame
	/// changes where the grain and scratches fall.
	/// </summary>
	public class OldMovie : ShaderEffectBase
	{
		/// <summary>
		/// The last arguments count up from 0 without gaps; a new property takes the next number.
		/// </summary>
		public static readonly DependencyProperty FrameProperty = Register("Frame", typeof(double), typeof(OldMovie), 0.0, 0);
		public static readonly DependencyProperty NoiseAmountProperty = Register("NoiseAmount", typeof(double), typeof(OldMovie), 0.0, 1);
		/// <summary>
		/// With NoiseAmount and ScratchAmount at their default 0 only the sepia remains. Animating
		/// Frame keeps the grain moving.
		/// </summary>
		public static readonly DependencyProperty ScratchAmountProperty = Register("ScratchAmount", typeof(double), typeof(OldMovie), 0.0, 2);

		public OldMovie() : base("OldMovie")
		{
			// Pushes every default so the shader starts from these values, not its own.
			UpdateShaderValue(FrameProperty);
			UpdateShaderValue(NoiseAmountProperty);
			UpdateShaderValue(ScratchAmountProperty);
		}

		public double Frame
		{
			get { return (double)GetValue(FrameProperty); }
			set { SetValue(FrameProperty, value); }
		}

		public double NoiseAmount
		{
			get { return (double)GetValue(NoiseAmountProperty); }
			set { SetValue(NoiseAmountProperty, value); }
		}

		public double ScratchAmount
		{
			get { return (double)GetValue(ScratchAmountProperty); }
			set { SetValue(ScratchAmountProperty, value); }
		}
	}
}
