/*
 * Auto-levels a picture. It builds an RGB histogram of the original image, derives a level mapping
 * from that histogram, and writes the mapped pixels into the destination buffer. It then
 * invalidates the destination so the change shows.
 */
using System;
using System.Windows;
using System.Windows.Media;
using WelnoTix.Base;
using WelnoTix.Imaging;
using WelnoTix.Imaging.UnaryPixelOps;

namespace WelnoTix.PhotoEffects
{
	public class AutoLevelEffect : PhotoEffect
	{
		public AutoLevelEffect()
		{
			s_EffectName = "Auto Level Effect";
			s_EffectDescription = "Auto Fix the Image Color Tone";
			e_EffectFlags = WelnoTix.PhotoEffects.EffectUIFlags.ShouldProvideBrushableOverlay;
			e_EffectType = PhotoEffects.AutoFix;
			i_HelpTopicId = 2;
		}

		public override unsafe void Render(PixBitmap dest)
		{
			if(dest == null) return;

			// Copies the original into a managed array of 32-bit BGRA pixels so the array can be
			// pinned and read as ColorBgra. The histogram and the level mapping both run over
			// Width*Height pixels.
			int[] srcInt = new int[m_Original.PixelHeight*m_Original.PixelWidth*4];
			m_Original.CopyPixels(srcInt, m_Original.PixelWidth*4, 0);

			fixed(int* src0 = srcInt)
			{
				ColorBgra* srcPtr = (ColorBgra*)src0;
				ColorBgra* destPtr = (ColorBgra*)(void*)dest.Buffer;

				HistogramRgb histogramRgb = new HistogramRgb();
				histogramRgb.UpdateHistogram(srcPtr, m_Original.PixelWidth, m_Original.PixelHeight);

				Level autoLevel = histogramRgb.MakeLevelsAuto();

				autoLevel.Apply(destPtr, srcPtr, m_Original.PixelWidth*m_Original.PixelHeight);
			}

			dest.Invalidate();
		}
	}
}
