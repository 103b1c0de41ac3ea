using System.Windows;

namespace WelnoTix.Shaders
{
	/// <summary>
	/// Greyscale relief: the difference between the pixels Width before and after, raised by Amount.
	/// </summary>
	public class EmbossedEffect : ShaderEffectBase
	{
		public static readonly DependencyProperty AmountProperty = Register("Amount", typeof(double), typeof(EmbossedEffect), 7.0, 0);
		public static readonly DependencyProperty WidthProperty = Register("Width", typeof(double), typeof(EmbossedEffect), 0.002, 1);

		public EmbossedEffect() : base("EmbossedEffect")
		{
			UpdateShaderValue(AmountProperty);
			UpdateShaderValue(WidthProperty);
		}

		public double Amount
		{
			get { return (double)GetValue(AmountProperty); }
			set { SetValue(AmountProperty, value); }
		}

		public double Width
		{
			get { return (double)GetValue(WidthProperty); }
			set { SetValue(WidthProperty, value); }
		}
	}
}
