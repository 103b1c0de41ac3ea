/*
 * Drives a directional blur shader from two checked settings, angle and blur amount, and marks the
 * effect as premium. Setters store the value, notify listeners and re-render. Render reads the
 * current values through the public getters and hands them to the shader before the base class
 * draws it.
 */
using System;
using WelnoTix.Imaging;
using WelnoTix.Shaders;

namespace WelnoTix.PhotoEffects {
	public class DirectionBlurEffect : PhotoEffect {

		public DirectionBlurEffect()
		{
			s_EffectName = "Motion Blur";
			s_EffectDescription = "Make objects look as if they are in motion";
			e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
			e_EffectType = PhotoEffects.DirectionBlur;
			this.i_HelpTopicId = 11;
			this.b_IsPremium = true;
		}

		[EffectParameter(0, 0, 360, 180, EffectParameterDisplayOpts.None, "Angle", null)]
		public double Angle
		{
			get { return d_Angle; }
			set
			{
				if (value < 0 || value > 360) {
					throw new ArgumentOutOfRangeException();
				}
				d_Angle = value;
				this.OnPropertyChanged("Angle");
				this.Update();
			}
		}

		[EffectParameter(0, 0, 0.01, 0.005, EffectParameterDisplayOpts.None, "Blur Amount", null)]
		public double BlurAmount
		{
			get { return d_BlurAmount; }
			set
			{
				// The accepted range is narrow: 0.01 is the upper limit, and the initial 0.005
				// sits halfway.
				if (value < 0 || value > 0.01) {
					throw new ArgumentOutOfRangeException();
				}
				d_BlurAmount = value;
				this.OnPropertyChanged("BlurAmount");
				this.Update();
			}
		}

		public override void Init( PixBitmap original, PixBitmap previewDest )
		{
			this.InitShader<WelnoTix.Shaders.DirectionalBlurEffect>( original );
		}

		public override void Render( PixBitmap dest )
		{
			Shaders.DirectionalBlurEffect shaderEffect = m_Effect as Shaders.DirectionalBlurEffect;
			shaderEffect.Angle = Angle;
			shaderEffect.BlurAmount = BlurAmount;

			this.RenderWithShader( dest );
		}

		#region Fields

		private double d_Angle = 180;
		private double d_BlurAmount = 0.005;
		#endregion
	}
}
