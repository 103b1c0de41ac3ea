/*
 * Swirls pixels around the image center on the CPU, with supersampling. Render first computes p
 * sub-pixel offsets from the antialias level. For each pixel within the twist radius, it rotates
 * every offset sample by an angle that shrinks with distance, reads the rotated source pixel and
 * averages the samples. Pixels farther out are copied unchanged.
 */
using System;
using System.Linq;
using WelnoTix.Imaging;
using System.Windows;

namespace WelnoTix.PhotoEffects
{
    public class TwistEffect : PhotoEffect
    {
        /// <summary>
        /// Signed. Render squares it and keeps the sign.
        /// </summary>
        int i_Amount = 45;
        /// <summary>
        /// The sample count is (int)(aaLevel² + 1): 0 gives 1 sample, 2 gives 5, and 5 gives 26.
        /// </summary>
        float f_aaLevel = 2f;

        public TwistEffect()
        {
            s_EffectName = "Twist";
            s_EffectDescription = "Adds Twist effect to Image";
            e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.Twist;
            i_HelpTopicId = 43;
        }

        [EffectParameter(0, -100.0, 100.0, 45.0, EffectParameterDisplayOpts.None, "Twist Amount", "")]
        public int Amount
        {
            get { return i_Amount; }
            set
            {
                if (value > 100 || value < -100)
                {
                    throw new ArgumentOutOfRangeException();
                }
                i_Amount = value;
                OnPropertyChanged("Amount");
                Update();
            }
        }

        [EffectParameter(0, 0.0, 5.0, 2.0, EffectParameterDisplayOpts.None, "Antialias", "")]
        public float aaLevel
        {
            get { return f_aaLevel; }
            set
            {
                if (value > 5 || value < 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                f_aaLevel = value;
                OnPropertyChanged("aaLevel");
                Update();
            }
        }

        override public unsafe void Render(PixBitmap dest)
        {
            float cx = m_Original.PixelWidth / 2f;
            float cy = m_Original.Height / 2f;
            float r0 = Math.Min(cx, cy);
            // Example: 45 gives 2025 and -10 gives -100; the sign sets the direction of rotation.
            int twist = i_Amount * i_Amount * Math.Sign(i_Amount);
            var p = (int)(f_aaLevel * f_aaLevel + 1);
            // Holds at most 26 points on the stack, because aaLevel is capped at 5.
            PointF* sub = stackalloc PointF[p];
            for (int i = 0; i < p; i++)
            {
                // Y steps evenly through [0, 1). X is i·twist/p with its integer part dropped: for
                // p = 2, twist 2025 and i = 1, 1012.5 gives X 0.5 and Y 0.5. For a negative twist,
                // the truncation leaves a negative fraction.
                var v = new PointF((float)(i * twist) / p, (float)i / p);
                v.X -= (int)v.X;
                sub[i] = v;
            }
            // ptrSrc moves in step with ptrDst for the copy case, while ptrBase stays fixed for
            // random-access sampling.
            ColorBgra* ptrSrc = (ColorBgra*)m_Original.Buffer.ToPointer();
            ColorBgra* ptrBase = ptrSrc;
            ColorBgra* ptrDst = (ColorBgra*)dest.Buffer.ToPointer();
            for (int y = 0; y < m_Original.PixelHeight; y++)
            {
                var dy = y - cy;
                for (int x = 0; x < m_Original.PixelWidth; x++, ptrDst++, ptrSrc++)
                {
                    var dx = x - cx;
                    // Pixels more than r0 + 1 from the center are copied unchanged.
                    if (dx * dx + dy * dy > (r0 + 1) * (r0 + 1))
                    {
                        *ptrDst = *ptrSrc;
                        continue;
                    }
                    var b = 0;
                    var g = 0;
                    var r = 0;
                    var a = 0;
                    for (int i = 0; i < p; i++)
                    {
                        float dx1 = dx + sub[i].X;
                        float dy1 = dy + sub[i].Y;
                        var r1 = Math.Sqrt(dx1 * dx1 + dy1 * dy1);
                        var angle1 = Math.Atan2(dy1, dx1);
                        // The falloff is (1 - r1/r0)³, and zero beyond r0. At the center the angle
                        // grows by twist/100 radians (20.25 for a twist of 2025); at r1 = r0/2 it
                        // grows by one eighth of that.
                        var amount = 1 - r1 / r0;
                        amount = (amount < 0) ? 0 : (amount * amount * amount);
                        angle1 += amount * twist / 100;
                        // Converts back to a column and row by truncation and reads from the
                        // unchanged original. The offset is row times PixelWidth, because the
                        // buffer is treated as packed rows.
                        var p2 = (ptrBase + (int)(cx + (float)(r1 * Math.Cos(angle1))))[(int)(cy + (float)(r1 * Math.Sin(angle1))) * m_Original.PixelWidth];
                        b += p2.B;
                        g += p2.G;
                        r += p2.R;
                        a += p2.A;
                    }
                    *ptrDst = ColorBgra.FromBgra((byte)(b / p), (byte)(g / p), (byte)(r / p), (byte)(a / p));
                }
            }
            dest.Invalidate();
        }
    }
}
