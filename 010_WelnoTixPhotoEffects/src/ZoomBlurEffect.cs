/*
 * Produces a zoom blur that spreads from an adjustable centre, using a shader. Setters check
 * ranges, store, notify and re-render through Update. Render joins CenterX and CenterY into the
 * shader's Center Point and passes BlurAmount.
 */
using System;
using WelnoTix.Imaging;
using WelnoTix.Shaders;

namespace WelnoTix.PhotoEffects {
	public class ZoomBlurEffect : PhotoEffect {

		public ZoomBlurEffect()
		{
			s_EffectName = "Fast Focus";
			s_EffectDescription = "A dynamic zoom focus effect";
			e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
			e_EffectType = PhotoEffects.ZoomBlur;
			i_HelpTopicId = 11;
		}

		[EffectParameter(0, -1, 1, 0.5, EffectParameterDisplayOpts.None, "Center X", null)]
		public double CenterX {
			get { return d_CenterX; }
			set {
				// Centre coordinates accept -1 to 1, a wider span than MagnifyEffect's 0 to 1
				// centre, and both start at 0.5.
				if (value < -1 || value > 1) {
					throw new ArgumentOutOfRangeException();
				}
				d_CenterX = value;
				this.OnPropertyChanged("CenterX");
				this.Update();
			}
		}

		[EffectParameter(0, -1, 1, 0.5, EffectParameterDisplayOpts.None, "Center Y", null)]
		public double CenterY {
			get { return d_CenterY; }
			set {
				if (value < -1 || value > 1) {
					throw new ArgumentOutOfRangeException();
				}
				d_CenterY = value;
				this.OnPropertyChanged("CenterY");
				this.Update();	
			}
		}

		[EffectParameter(0, 0.05, 0.5, 0.1, EffectParameterDisplayOpts.None, "Blur Amount", null)]
		public double BlurAmount {
			get { return d_BlurAmount; }
			set {
				// The lower limit is 0.05, not 0; values from 0.05 to 0.5 pass, and 0.1 is the
				// starting value.
				if (value < 0.05 || value > 0.5) {
					throw new ArgumentOutOfRangeException("BlurAmount must be within the range 0.05 and 0.5");
				}
				d_BlurAmount = value;
				this.OnPropertyChanged("BlurAmount");
				this.Update();
			}
		}

		public override void Init( PixBitmap original, PixBitmap previewDest )
		{
			this.InitShader<WelnoTix.Shaders.ZoomBlurEffect>( original );
		}

		public override void Render( PixBitmap dest )
		{
			// Like the other shader effects, Render needs Init to have placed a
			// Shaders.ZoomBlurEffect in m_Effect; otherwise the cast gives null.
			Shaders.ZoomBlurEffect shaderEffect = m_Effect as Shaders.ZoomBlurEffect;
			shaderEffect.Center = new System.Windows.Point(d_CenterX, d_CenterY);
			shaderEffect.BlurAmount = d_BlurAmount;

			this.RenderWithShader( dest );
		}

		#region Fields

		private double d_CenterX = 0.5;
		private double d_CenterY = 0.5;
		private double d_BlurAmount = 0.1;
		#endregion
	}
}
