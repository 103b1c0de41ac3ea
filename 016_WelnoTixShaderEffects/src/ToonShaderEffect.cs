using System.Windows;

namespace WelnoTix.Shaders
{
	/// <summary>
	/// Reduces each channel to Levels steps, for a cartoon look.
	/// </summary>
	public class ToonShaderEffect : ShaderEffectBase
	{
		public static readonly DependencyProperty LevelsProperty = Register("Levels", typeof(double), typeof(ToonShaderEffect), 7.5, 0);

		public ToonShaderEffect() : base("ToonShaderEffect")
		{
			UpdateShaderValue(LevelsProperty);
		}

		public double Levels
		{
			get { return (double)GetValue(LevelsProperty); }
			set { SetValue(LevelsProperty, value); }
		}
	}
}
