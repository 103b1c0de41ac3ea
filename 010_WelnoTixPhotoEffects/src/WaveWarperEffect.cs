/*
 * Creates a rippling water look through a shader driven by Time and WaveSize. Each setter checks,
 * stores, notifies and re-renders, and Render hands both values to the shader. Time starts at 0,
 * accepts up to 2048 and, unlike WaveSize, has no EffectParameter attribute.
 */
using System;
using WelnoTix.Imaging;
using WelnoTix.Shaders;

namespace WelnoTix.PhotoEffects {
	public class WaveWarperEffect : PhotoEffect {

		public WaveWarperEffect()
		{
			s_EffectName = "Water Waves";
			s_EffectDescription = "A wavy watery effect";
			e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
			e_EffectType = PhotoEffects.WaveWarper;
			i_HelpTopicId = 23;
		}


		public double Time
		{
			get { return d_Time; }
			set
			{
				if (value < 0 || value > 2048) {
					throw new ArgumentOutOfRangeException();
				}
				d_Time = value;
				this.OnPropertyChanged("Time");
				this.Update();
			}
		}

		[EffectParameter(0, 32, 256, 100, EffectParameterDisplayOpts.None, "Waves", null)]
		public double WaveSize
		{
			get { return d_WaveSize; }
			set
			{
				// WaveSize must be between 32 and 256; the initial 100 lies in that range.
				if (value < 32 || value > 256) {
					throw new ArgumentOutOfRangeException();
				}
				d_WaveSize = value;
				this.OnPropertyChanged("WaveSize");
				this.Update();
			}
		}

		public override void Init( PixBitmap original, PixBitmap previewDest )
		{
			this.InitShader<WelnoTix.Shaders.WaveWarperEffect>( original );
		}

		public override void Render( PixBitmap dest )
		{
			Shaders.WaveWarperEffect shaderEffect = m_Effect as Shaders.WaveWarperEffect;
			shaderEffect.Time = d_Time;
			shaderEffect.WaveSize = d_WaveSize;

			this.RenderWithShader( dest );
		}

		private double d_Time;
		private double d_WaveSize = 100;
	}
}
