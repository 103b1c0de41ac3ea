/*
 * Granite-sketch effect drawn by a shader. BrushSize, checked between 0.0006 and 0.01, is pushed
 * into the shader on every Render, and Init must run first so m_Effect holds the shader. The
 * constructor also lowers the default strength to 0.6 and marks the effect premium.
 */
using System;
using System.Windows;
using System.Windows.Media;

using WelnoTix.Base;
using WelnoTix.Imaging;
using WelnoTix.Shaders;

namespace WelnoTix.PhotoEffects
{
	public class SketchGraniteEffect : PhotoEffect
	{
		private double d_BrushSize = 0.003;

		public SketchGraniteEffect()
		{
			s_EffectName = "Granite Sketch";
			s_EffectDescription = "Make your photo look like it's sketched in granite";
			e_EffectFlags = WelnoTix.PhotoEffects.EffectUIFlags.ShouldProvideBrushableOverlay;
			e_EffectType = PhotoEffects.SketchGranite;
			i_HelpTopicId = 18;
			d_DefaultStrength = 0.6;
			b_IsPremium = true;
		}

		[EffectParameterAttribute(0, 0.0006, 0.01, 0.003, EffectParameterDisplayOpts.None, "Brush Size", null)]
		public double BrushSize
		{
			get
			{
				return d_BrushSize;
			}

			set
			{
				// An out-of-range value throws and keeps the old size. A valid value notifies
				// listeners and calls Update.
				if(value < 0.0006 || value > 0.01) throw new ArgumentOutOfRangeException();

				d_BrushSize = value;
				OnPropertyChanged("BrushSize");
				Update();
			}
		}

		public override void Init(PixBitmap original, PixBitmap previewDest)
		{
			InitShader<WelnoTix.Shaders.SketchGraniteEffect>(original);
		}

		public override void Render(PixBitmap dest)
		{
			WelnoTix.Shaders.SketchGraniteEffect effect = m_Effect as WelnoTix.Shaders.SketchGraniteEffect;

			effect.BrushSize = d_BrushSize;

			RenderWithShader(dest);
		}
	}
}
