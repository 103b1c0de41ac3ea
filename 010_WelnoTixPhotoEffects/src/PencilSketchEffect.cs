/*
 * Pencil-sketch effect that keeps a single tip size, validated between 0.001 and 0.01, and hands
 * it to the sketch shader on each Render. Init must run first so m_Effect holds that shader. The
 * constructor also lowers the default strength to 0.6.
 */
using System;
using System.Windows;

using WelnoTix.Base;
using WelnoTix.Imaging;
using WelnoTix.Shaders;

namespace WelnoTix.PhotoEffects
{
	public class PencilSketchEffect : PhotoEffect
	{
		private double d_BrushSize = 0.005;

		public PencilSketchEffect()
		{
			s_EffectName = "Pencil Sketch";
			s_EffectDescription = "Make your photo look like it's sketched using a pencil";
			e_EffectFlags = WelnoTix.PhotoEffects.EffectUIFlags.ShouldProvideBrushableOverlay;
			e_EffectType = PhotoEffects.PencilSketch;
			i_HelpTopicId = 7;
			d_DefaultStrength = 0.6;
		}

		[EffectParameterAttribute(0, 0.001, 0.01, 0.005, EffectParameterDisplayOpts.None, "Pencil Tip Size", null)]
		public double BrushSize
		{
			get
			{
				return d_BrushSize;
			}

			set
			{
				// A rejected value leaves the old size in place. An accepted value notifies
				// listeners and calls Update to re-render.
				if(value < 0.001 || value > 0.01) throw new ArgumentOutOfRangeException();

				d_BrushSize = value;
				OnPropertyChanged("BrushSize");
				Update();
			}
		}

		public override void Init(PixBitmap original, PixBitmap previewDest)
		{
			InitShader<WelnoTix.Shaders.SketchPencilStrokeEffect>(original);
		}

		public override void Render(PixBitmap dest)
		{
			WelnoTix.Shaders.SketchPencilStrokeEffect effect = m_Effect as WelnoTix.Shaders.SketchPencilStrokeEffect;

			effect.BrushSize = d_BrushSize;

			RenderWithShader(dest);
		}
	}
}
