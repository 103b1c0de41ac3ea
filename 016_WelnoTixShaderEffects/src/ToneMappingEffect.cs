using System.Windows;
using System.Windows.Media;

namespace WelnoTix.Shaders
{
	/// <summary>
	/// Removes Defog of FogColor, sets the exposure (2 to the power Exposure) and Gamma, moves dark tones
	/// towards blue by BlueShift, and brightens (VignetteAmount above 0) or darkens (below 0) the parts
	/// further than VignetteRadius from VignetteCenter.
	/// </summary>
	public class ToneMappingEffect : ShaderEffectBase
	{
		/// <summary>
		/// The last argument numbers the eight properties 0 to 7. Keep each unique when adding one.
		/// </summary>
		public static readonly DependencyProperty BlueShiftProperty = Register("BlueShift", typeof(double), typeof(ToneMappingEffect), 0.0, 0);
		public static readonly DependencyProperty DefogProperty = Register("Defog", typeof(double), typeof(ToneMappingEffect), 0.0, 1);
		/// <summary>
		/// The factor is 2 to the power Exposure. The default 0 gives 1 and changes nothing, 1
		/// doubles the brightness and -1 halves it.
		/// </summary>
		public static readonly DependencyProperty ExposureProperty = Register("Exposure", typeof(double), typeof(ToneMappingEffect), 0.0, 2);
		/// <summary>
		/// With the default Defog of 0, none of this colour is removed.
		/// </summary>
		public static readonly DependencyProperty FogColorProperty = Register("FogColor", typeof(Color), typeof(ToneMappingEffect), Colors.Black, 3);
		/// <summary>
		/// A Gamma of 1.0 leaves tones as they are.
		/// </summary>
		public static readonly DependencyProperty GammaProperty = Register("Gamma", typeof(double), typeof(ToneMappingEffect), 1.0, 4);
		/// <summary>
		/// 0 gives no vignette. The sign picks brightening or darkening.
		/// </summary>
		public static readonly DependencyProperty VignetteAmountProperty = Register("VignetteAmount", typeof(double), typeof(ToneMappingEffect), 0.0, 5);
		public static readonly DependencyProperty VignetteCenterProperty = Register("VignetteCenter", typeof(Point), typeof(ToneMappingEffect), new Point(0.5, 0.5), 6);
		public static readonly DependencyProperty VignetteRadiusProperty = Register("VignetteRadius", typeof(double), typeof(ToneMappingEffect), 1.0, 7);

		/// <summary>
		/// Sends all eight defaults to the shader, so a property left unset still reaches it.
		/// </summary>
		public ToneMappingEffect() : base("ToneMappingEffect")
		{
			UpdateShaderValue(BlueShiftProperty);
			UpdateShaderValue(DefogProperty);
			UpdateShaderValue(ExposureProperty);
			UpdateShaderValue(FogColorProperty);
			UpdateShaderValue(GammaProperty);
			UpdateShaderValue(VignetteAmountProperty);
			UpdateShaderValue(VignetteCenterProperty);
			UpdateShaderValue(VignetteRadiusProperty);
		}

		public double BlueShift
		{
			get { return (double)GetValue(BlueShiftProperty); }
			set { SetValue(BlueShiftProperty, value); }
		}

		public double Defog
		{
			get { return (double)GetValue(DefogProperty); }
			set { SetValue(DefogProperty, value); }
		}

		public double Exposure
		{
			get { return (double)GetValue(ExposureProperty); }
			set { SetValue(ExposureProperty, value); }
		}

		public Color FogColor
		{
			get { return (Color)GetValue(FogColorProperty); }
			set { SetValue(FogColorProperty, value); }
		}

		public double Gamma
		{
			get { return (double)GetValue(GammaProperty); }
			set { SetValue(GammaProperty, value); }
		}

		public double VignetteAmount
		{
			get { return (double)GetValue(VignetteAmountProperty); }
			set { SetValue(VignetteAmountProperty, value); }
		}

		public Point VignetteCenter
		{
			get { return (Point)GetValue(VignetteCenterProperty); }
			set { SetValue(VignetteCenterProperty, value); }
		}

		public double VignetteRadius
		{
			get { return (double)GetValue(VignetteRadiusProperty); }
			set { SetValue(VignetteRadiusProperty, value); }
		}
	}
}
