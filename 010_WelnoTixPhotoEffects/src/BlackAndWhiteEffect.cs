/*
 * Turns each source pixel into pure opaque black or white by thresholding its intensity, writes
 * the result straight into the destination buffer, and then invalidates it.
 */
using System;

using WelnoTix.Imaging;

namespace WelnoTix.PhotoEffects
{
    public class BlackAndWhiteEffect : PhotoEffect
    {
        #region "Constructors"
        public BlackAndWhiteEffect()
        {
            s_EffectName = "Charcoal";
            s_EffectDescription = "Grainy charcoal like black and white effect.";
            e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.BlackAndWhite;
            i_HelpTopicId = 1;
        }

        #endregion

        #region "Abstracts"
        public unsafe override void Render(PixBitmap dest)
        {
            // Both pointers move forward one pixel per step, so the original and destination
            // buffers are read as the same width-by-height grid of four-byte pixels.
            ColorBgra* p1 = (ColorBgra*)m_Original.Buffer.ToPointer();
            uint* p2 = (uint*)dest.Buffer.ToPointer();
            for (int i = 0; i < dest.Height; i++)
            {
                for (int j = 0; j < dest.Width; j++)
                {
                    // An intensity of exactly 128 becomes black; only values of 129 and above
                    // become white.
                    Byte convertedByte = (*p1++).GetIntensityByte();
                    *p2++ = (convertedByte) > 128 ? 0xFFFFFFFF : 0xFF000000;
                }
            }
            dest.Invalidate();
        }

        #endregion
    }
}
