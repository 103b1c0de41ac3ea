/*
 * Repaints each pixel in pastel tones. It converts the pixel to HSV, snaps the hue to ten bands,
 * squeezes saturation down, lifts brightness toward white and converts back. Render walks the
 * original and destination buffers in step, calling RGBtoHSV (which uses Minimum and Maximum) and
 * then HSVtoRGB. Alpha carries over because only R, G and B of the copied pixel are replaced.
 */
using System;

using WelnoTix.Imaging;

namespace WelnoTix.PhotoEffects
{
    public class PastelFilterEffect : PhotoEffect
    {

        #region "Members"

        #endregion

        #region "Constructors"
        public PastelFilterEffect()
        {
            s_EffectName = "Pastels";
            s_EffectDescription = "Draw your image in pastel colors.";
            e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.PastelFilter;
            i_HelpTopicId = 25;
        }
        #endregion

        #region "Properties"

        #endregion

        #region "Abstracts"
        public unsafe override void Render(PixBitmap dest)
        {
            double _Step = 10;
            // Each step is 36 degrees, which gives ten hue bands.
            double H_Step = 360 / _Step;


            double H = 0;
            double S = 0;
            double V = 0;
            int h = m_Original.PixelHeight, w = m_Original.PixelWidth;
            ColorBgra* p1, p2;
            p1 = (ColorBgra*)dest.Buffer.ToPointer();
            ColorBgra p;
            p2 = (ColorBgra*)m_Original.Buffer.ToPointer();
            for (int i = 0; i < h; i++)
            {
                for (int j = 0; j < w; j++)
                {
                    p = *p2;

                    RGBtoHSV(p.R, p.G, p.B, ref H, ref S, ref V);

                    // The hue is rounded to the nearest multiple of 36. For example, H 50 is 1.39
                    // steps and becomes 36, while H 350 is 9.72 steps and becomes 360, which
                    // HSVtoRGB wraps round to red.
                    H = H_Step * (Math.Round(H / H_Step));
                    // Saturation above 0.15 is squeezed from (0.15, 1] into (0.15, 0.5]. For
                    // example, S 1 becomes 0.35 × 0.85 / 0.85 + 0.15, which is 0.5.
                    if (S > 0.15)
                    {
                        S = 0.35 * (S - 0.15) / 0.85 + 0.15;
                    }
                    // Brightness above 0.05 is lifted into (0.85, 1]. For example, V 0.5 becomes
                    // 0.85 + 0.15 × 0.45 / 0.95, which is about 0.921.
                    if (V > 0.05)
                    {
                        V = 0.15 * (V - 0.05) / 0.95 + 0.85;
                    }
                    else
                    {
                        // Near-black pixels turn grey. Pure black gets V 0.75, which HSVtoRGB
                        // turns into 191 on each channel.
                        S = 0;
                        V = V + 0.75;
                    }

                    HSVtoRGB(H, S, V, out p.R, out p.G, out p.B);


                    *p1 = p;
                    p1++;
                    p2++;
                }
            }
            dest.Invalidate();
        }
        #endregion
        #region "Private"
        private void HSVtoRGB(double H, double S, double V, out byte R, out byte G, out byte B)
        {
            V *= 255.0;
            // Zero saturation means grey, so the hue is not used; this also covers grey input
            // whose hue came out undefined.
            if (S == 0)
            {
                R = G = B = (byte)V;
                return;
            }
            H /= 60.0;
            // Hue 360 would give sector 6, so it wraps round to sector 0.
            if (H >= 6.0)
                H -= 6.0;
            // i is the 60-degree sector and f is the position inside it. For example, H 36, S 0.5,
            // V 1 gives i 0 and f 0.6, which produces R 255, G 204, B 127 after the byte casts
            // truncate.
            int i = (int)Math.Floor(H);
            double f = H - i;
            double _p = V * (1 - S);
            double _q = V * (1 - S * f);
            double _t = V * (1 - S * (1 - f));
            switch (i)
            {
                case 0:
                    {
                        R = (byte)V;
                        G = (byte)_t;
                        B = (byte)_p;
                        return;
                    }
                case 1:
                    {
                        R = (byte)_q;
                        G = (byte)V;
                        B = (byte)_p;
                        return;
                    }
                case 2:
                    {
                        R = (byte)_p;
                        G = (byte)V;
                        B = (byte)_t;
                        return;
                    }
                case 3:
                    {
                        R = (byte)_p;
                        G = (byte)_q;
                        B = (byte)V;
                        return;
                    }
                case 4:
                    {
                        R = (byte)_t;
                        G = (byte)_p;
                        B = (byte)V;
                        return;
                    }
                default:
                    {
                        R = (byte)V;
                        G = (byte)_p;
                        B = (byte)_q;
                        return;
                    }
            }

        }
        private void RGBtoHSV(byte R, byte G, byte B, ref double H, ref double S, ref double V)
        {
            // V is the largest channel scaled to 0..1 and S is the spread relative to it; a black
            // pixel returns S 0 and H -1.
            double min = Minimum(R, G, B);
            double max = Maximum(R, G, B);
            V = max / 255.0;

            double dif = max - min;
            if (max != 0.0)
                S = dif / max;
            else
            {
                S = 0;
                H = -1;
                return;
            }



            // The largest channel picks a base of 0, 120 or 240 degrees (after the scaling below),
            // which is then offset by the difference of the other two channels divided by the
            // spread.
            if (R == max)
                H = (G - B) / dif;
            else if (G == max)
                H = 2 + (B - R) / dif;
            else
                H = 4 + (R - G) / dif;
            H *= 60.0;
            if (H < 0)
                H = H + 360;


        }

        private double Minimum(double a, double b, double c)
        {
            return a < b ? (a < c ? a : c) : (b < c ? b : c);


        }
        private double Maximum(double a, double b, double c)
        {
            return a > b ? (a > c ? a : c) : (b > c ? b : c);

        }
        #endregion
    }

}
