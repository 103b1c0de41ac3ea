/*
 * Softens the image with WPF's built-in BlurEffect, not a custom shader. The blur uses a Gaussian
 * kernel whose radius comes from Softness, which ranges from 0 to 20 and starts at 5.
 */
using System;
using System.Windows;
using System.Windows.Media.Effects;
using WelnoTix.Imaging;

namespace WelnoTix.PhotoEffects {
	public class SoftenEffect : PhotoEffect {

		public SoftenEffect()
		{
			s_EffectName = "Soften Photo";
			s_EffectDescription = "Softens the photo using a gentle blur.";
			e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
			e_EffectType = PhotoEffects.Soften;
			i_HelpTopicId = 6;
		}

		[EffectParameter(0, 0, 20, 5, EffectParameterDisplayOpts.None, "Softness", null)]
		public double Radius {
			get { return d_Radius; }
			set {
				if (value < 0 || value > 20) {
					throw new ArgumentOutOfRangeException();
				}
				d_Radius = value;
				this.OnPropertyChanged("Radius");
				this.Update();
			}
		}

		public override void Init( PixBitmap original, PixBitmap previewDest )
		{
			this.InitShader<BlurEffect>( original );
		}

		public override void Render( PixBitmap dest )
		{
			Effect blurEffect = m_Effect as Effect;
			// The kernel type and radius are set again on every render; a radius of 0 leaves the
			// image unblurred.
			BlurEffect blur = blurEffect as BlurEffect;
			blur.KernelType = KernelType.Gaussian;
			blur.Radius = d_Radius;

			this.RenderWithShader( dest );
		}

		#region Fields

		private double d_Radius = 5;

		#endregion
	}
}
