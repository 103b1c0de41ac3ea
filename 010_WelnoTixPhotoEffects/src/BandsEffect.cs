/*
 * Window-blinds effect drawn by a shader. Its two range-checked parameters are stored here and
 * pushed into the shader only when Render runs. Init must create the shader first, because Render
 * reads it back from m_Effect.
 */
using System;
using System.Windows;

using WelnoTix.Base;
using WelnoTix.Imaging;

using WelnoTix.Shaders;

namespace WelnoTix.PhotoEffects
{
	public class BandsEffect : PhotoEffect
	{
		private double d_BandDensity = 75;
		private double d_BandIntensity = 0.25;

		public BandsEffect()
		{
			s_EffectName = "Window Blinds";
			s_EffectDescription = "Adds bands as if looking through window blinds";
			e_EffectFlags = WelnoTix.PhotoEffects.EffectUIFlags.ShouldProvideBrushableOverlay;
			e_EffectType = PhotoEffects.BandsEffect;
			i_HelpTopicId = 12;
		}

		[EffectParameterAttribute(0, 0, 150, 75, EffectParameterDisplayOpts.None, "Band Density", null)]
		public double BandDensity
		{
			get
			{
				return d_BandDensity;
			}
			set
			{
				// An out-of-range value throws before anything changes. A valid value raises
				// PropertyChanged and then calls Update so the preview re-renders.
				if(value < 0 || value > 150) throw new ArgumentOutOfRangeException();

				d_BandDensity = value;
				OnPropertyChanged("BandDensity");
				Update();
			}
		}

		[EffectParameterAttribute(0, 0, 0.5, 0.25, EffectParameterDisplayOpts.None, "Band Intensity", null)]
		public double BandIntensity
		{
			get
			{
				return d_BandIntensity;
			}
			set 
			{
				if(value < 0 || value > 0.5) throw new ArgumentOutOfRangeException();

				d_BandIntensity = value;
				OnPropertyChanged("BandIntensity");
				Update();
			}
		}

		public override void Init(PixBitmap original, PixBitmap previewDest)
		{
			InitShader<WelnoTix.Shaders.BandsEffect>(original);
		}

		public override void Render(PixBitmap dest)
		{
			// The cast yields null unless Init ran InitShader with this shader type, and in that
			// case the property writes below would throw.
			WelnoTix.Shaders.BandsEffect effect = m_Effect as WelnoTix.Shaders.BandsEffect;
			
			effect.BandDensity = d_BandDensity;
			effect.BandIntensity = d_BandIntensity;
	
			RenderWithShader(dest);
		}
	}
}
