/*
 * Tints each pixel sepia by recomputing R, G and B as weighted sums of the original channels while
 * keeping alpha, and writes them to dest in the same pixel order.
 */
using System;

using WelnoTix.Imaging;

namespace WelnoTix.PhotoEffects
{
    public class SepiaEffect : PhotoEffect
    {

        #region "Constructors"
        public SepiaEffect()
        {
            s_EffectName = "Sepia";
            s_EffectDescription = "Retro sepia look.";
            e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.Sepia;
            i_HelpTopicId = 2;
        }

        #endregion

        #region "Abstracts"
        public unsafe override void Render(PixBitmap dest)
        {
            ColorBgra* p1 = (ColorBgra*)m_Original.Buffer.ToPointer();
            ColorBgra* p2 = (ColorBgra*)dest.Buffer.ToPointer();
            // Both buffers are walked using the original's pixel width and height, one four-byte
            // pixel per step.
            for (int i = 0; i < m_Original.PixelHeight; i++)
            {
                for (int j = 0; j < m_Original.PixelWidth; j++)
                {
                    int r = (*p1).R;
                    int g = (*p1).G;
                    int b = (*p1).B;
                    (*p2).R = ImageUtils.ClampToByte(r * 0.393 + g * 0.769 + (b * 0.189));
                    (*p2).G = ImageUtils.ClampToByte(r * 0.349 + g * 0.686 + (b * 0.168));
                    (*p2).B = ImageUtils.ClampToByte(r * 0.272 + g * 0.534 + (b * 0.131));
                    (*p2).A = (*p1).A;
                    p1++;
                    p2++;
                }
            }
            dest.Invalidate();
        }

        #endregion
    }
}
