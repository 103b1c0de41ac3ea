/*
 * Turns the original gray by writing each source pixel's intensity byte into the blue, green and
 * red channels of the matching destination pixel and setting alpha to 255.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WelnoTix.Imaging;

namespace WelnoTix.PhotoEffects
{
	public class GrayScaleEffect:PhotoEffect
	{
		public GrayScaleEffect():base()
		{
			s_EffectName = "Black'n'White";
			s_EffectDescription = "Turns the photo into shades of gray.";
			e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.GrayScale;
            i_HelpTopicId = 3;
        }

		public override unsafe void Render(PixBitmap dest)
		{
            ColorBgra* src = (ColorBgra*)(m_Original.Buffer.ToPointer());
            ColorBgra* tgt = (ColorBgra*)(dest.Buffer.ToPointer());

			// Both pointers step one pixel at a time using the destination's height and width, so
			// the original must hold at least as many packed pixels as dest.
			for (int i = 0; i < dest.Height; i++)
			{
				for (int j = 0; j < dest.Width; j++)
				{

                    byte intensityByt = src++->GetIntensityByte();
                    tgt->B = intensityByt;
                    tgt->G = intensityByt;
                    tgt->R = intensityByt;
                    tgt->A = 255;
					
					tgt++;
					
				}
			}
			dest.Invalidate();
		}
	}
}
