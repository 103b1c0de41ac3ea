/*
 * Exposes four bloom settings as bounded properties and passes them to a GPU shader that the base
 * class renders. Init builds the shader scene around the original image. After that, each setter
 * checks its value, stores it, raises PropertyChanged and re-renders the preview through Update,
 * which reaches Render. Render copies all four stored values onto the shader before drawing, so
 * the shader only ever sees values that passed the 0 to 1 checks.
 */
using System;
using System.Windows;
using WelnoTix.Imaging;
using WelnoTix.Shaders;

namespace WelnoTix.PhotoEffects {
	public class BloomEffect : PhotoEffect {

		public BloomEffect()
		{
			s_EffectName = "Bloom Effect";
			s_EffectDescription = "Add Bloom effect to Image";
			e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
			e_EffectType = PhotoEffects.BloomEffect;
			this.i_HelpTopicId = 6;
		}

		[EffectParameter(0, 0, 1, 0.5, EffectParameterDisplayOpts.None, "Base Intensity", "")]
		public double BaseIntensity {
			get { return d_BaseIntensity; }
			set {
				// An out-of-range value throws before anything is stored, so a failed set keeps
				// the old value and does not re-render.
				if (value < 0 || value > 1) {
					throw new ArgumentOutOfRangeException();
				}
				d_BaseIntensity = value;
				this.OnPropertyChanged( "BaseIntensity" );
				this.Update();
			}
		}

		[EffectParameter(0, 0, 1, 0.5, EffectParameterDisplayOpts.None, "Base Saturation", "")]
		public double BaseSaturation {
			get { return d_BaseSaturation; }
			set {
				if (value < 0 || value > 1) {
					throw new ArgumentOutOfRangeException();
				}
				d_BaseSaturation = value;
				this.OnPropertyChanged( "BaseSaturation" );
				this.Update();
			}
		}

		[EffectParameter(0, 0, 1, 0.5, EffectParameterDisplayOpts.None, "Bloom Intensity", "")]
		public double BloomIntensity {
			get { return d_BloomIntensity; }
			set {
				if (value < 0 || value > 1) {
					throw new ArgumentOutOfRangeException();
				}
				d_BloomIntensity = value;
				this.OnPropertyChanged( "BloomIntensity" );
				this.Update();
			}
		}

		[EffectParameter(0, 0, 1, 0.5, EffectParameterDisplayOpts.None, "Bloom Saturation", "")]
		public double BloomSaturation {
			get { return d_BloomSaturation; }
			set {
				if (value < 0 || value > 1) {
					throw new ArgumentOutOfRangeException();
				}
				d_BloomSaturation = value;
				this.OnPropertyChanged( "BloomSaturation" );
				this.Update();
			}
		}

		public override void Init( PixBitmap original, PixBitmap previewDest )
		{
			this.InitShader<WelnoTix.Shaders.BloomEffect>( original );
		}

		public override void Render( PixBitmap dest )
		{
			// The cast relies on Init having created a Shaders.BloomEffect in m_Effect; before
			// Init the cast gives null and the next assignment throws.
			Shaders.BloomEffect shaderEffect = m_Effect as Shaders.BloomEffect;
			shaderEffect.BaseIntensity = this.d_BaseIntensity;
			shaderEffect.BaseSaturation = this.d_BaseSaturation;
			shaderEffect.BloomIntensity = this.d_BloomIntensity;
			shaderEffect.BloomSaturation = this.d_BloomSaturation;
			this.RenderWithShader( dest );
		}

		#region Fields

		/// <summary>
		/// All four start at 0.5, the middle of the range the setters accept.
		/// </summary>
		private double d_BaseIntensity = 0.5;
		private double d_BaseSaturation = 0.5;
		private double d_BloomIntensity = 0.5;
		private double d_BloomSaturation = 0.5;

		#endregion
	}
}
