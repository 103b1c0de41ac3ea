/*
 * Adds per-pixel random color noise to a photo on the CPU. A static table is built on the first
 * Render and shared by every instance; it maps a uniform random index to a normally distributed
 * offset. Render draws three such offsets per pixel, pulls them toward or away from their weighted
 * average according to Saturation, scales them by Intensity and adds them to the original
 * channels. Both setters reject out-of-range values, then raise the change notification and call
 * Update.
 */
using System;
using WelnoTix.Imaging;
using System.Threading;
using WelnoTix.Base;

namespace WelnoTix.PhotoEffects
{
    public class AddNoiseEffect : PhotoEffect
    {
        /// <summary>
        /// Slider value 0..100. Render squares it and divides by 64, so the default 64 gives a gain
        /// of 64 and 100 gives 156.
        /// </summary>
        private int i_Intensity = 64;
        /// <summary>
        /// Slider value 0..400, where 100 leaves the color spread of the noise unchanged.
        /// </summary>
        private int i_Saturation = 100;

        /// <summary>
        /// Number of lookup slots. Render draws indices with rand.Next(16384), so that bound must
        /// stay equal to this size.
        /// </summary>
        private const int tableSize = 16384;
        private static int[] lookup;

        public AddNoiseEffect()
        {
            s_EffectName = "Sandpaper";
            s_EffectDescription = "Gives your photo the look of being printed on sandpaper.";
            e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.AddNoise;
            i_HelpTopicId = 1;
        }

        [EffectParameter(0, 0.0, 100.0, 64.0, EffectParameterDisplayOpts.None, "Noise Intensity", "Make the noise more intense")]
        public int Intensity
        {
            get { return i_Intensity; }
            set
            {
                if (value > 100 || value < 0)
                {
                    throw new ArgumentOutOfRangeException("");
                }
                i_Intensity = value;
                OnPropertyChanged("Intensity");
                Update();
            }
        }

        [EffectParameter(0, 0.0, 400.0, 100.0, EffectParameterDisplayOpts.None, "Noise Density", "Make the noise heavier")]
        public int Saturation
        {
            get { return i_Saturation; }
            set
            {
                if (value > 400 || value < 0)
                {
                    throw new ArgumentOutOfRangeException("");
                }
                i_Saturation = value;
                OnPropertyChanged("Saturation");
                Update();
            }
        }

        /// <summary>
        /// Unnormalized Gaussian exp(-x²/2) times scale, with x measured in standard deviations.
        /// </summary>
        private static double NormalCurve(double x, double scale)
        {
            return scale * Math.Exp((-(x * x)) / 2);
        }

        /// <summary>
        /// Builds an inverse-CDF table so that a uniform index yields a Gaussian value. Samples x
        /// from -8 to just under +8 in steps of 1/1024. The unscaled weights add up to about
        /// 1024·√(2π) ≈ 2567, so the bisection settles on a scale near 6.38 that makes them total
        /// 16384, one slot per unit of weight.
        /// </summary>
        private static void InitLookup()
        {
            double scaleMin = 5;
            double scaleMax = 10;
            double scaleAvg = 50;
            double sum = 0;
            // Bisection on scale between 5 and 10. It stops when the bracket is narrower than 1e-7
            // or when the sum hits 16384 exactly.
            while (scaleMax - scaleMin > 1e-7)
            {
                sum = 0;
                scaleAvg = (scaleMin + scaleMax) * 0.5;
                for (int i = 0; i < tableSize; ++i)
                {
                    sum += NormalCurve((16.0 * (i - 8192)) / 16384.0, scaleAvg);
                    // Early exit once the sum is far too large. The bracket still shrinks, because
                    // such a sum exceeds tableSize.
                    if (sum > 1e6)
                    {
                        break;
                    }
                }
                if (sum > tableSize)
                {
                    scaleMax = scaleAvg;
                    continue;
                }
                else if (sum < tableSize)
                {
                    scaleMin = scaleAvg;
                    continue;
                }
                break;
            }
            lookup = new int[tableSize];
            sum = 0;
            int orx = 0;
            // Each sample fills the slots from the previous floor of the running sum up to the
            // current one. Samples near x = 8192, the peak, own about six slots each, and the far
            // tails own none.
            for (int x = 0; x < tableSize; ++x)
            {
                sum += NormalCurve((16.0 * (x - 8192)) / 16384.0, scaleAvg);
                int nextOrx = (int)sum;
                for (int x2 = orx; x2 < nextOrx; ++x2)
                {
                    // Stores (x - 8192)·4, so values run from -32768 to 32764 and one standard
                    // deviation (1024 samples) maps to 4096.
                    lookup[x2] = ((x - 8192) * 0x10000) / tableSize;
                }
                orx = nextOrx;
            }
        }

        override public unsafe void Render(PixBitmap dest)
        {
            if (lookup == null)
            {
                InitLookup();
            }
            int intensity = (i_Intensity * i_Intensity) / 64;
            // Fixed point with 4096 as 1.0: Saturation 100 gives 4096, 400 gives 16384, and 0
            // gives 0, which makes grey noise.
            int saturation = i_Saturation * 0x1000 / 100;
            // Seeded from the thread hash and the clock, so each render gives a different grain.
            Random rand = new Random((Thread.CurrentThread.GetHashCode() ^ (int)DateTime.Now.Ticks));
            unsafe
            {
                // Both buffers are walked in step as width·height contiguous 32-bit pixels, so
                // dest must match the original's size and layout.
                ColorBgra* src = (ColorBgra*)m_Original.Buffer.ToPointer();
                ColorBgra* dst = (ColorBgra*)dest.Buffer.ToPointer();
                int height = m_Original.PixelHeight;
                int width = m_Original.PixelWidth;
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        int noiser = lookup[rand.Next(16384)];
                        int noiseg = lookup[rand.Next(16384)];
                        int noiseb = lookup[rand.Next(16384)];
                        // The three weights add up to 16384, so the shift by 14 yields their
                        // weighted average.
                        int lum = ((1867 * noiser) + (9618 * noiseg) + (4899 * noiseb)) >> 14;
                        // Scales each channel's distance from lum by saturation/4096.
                        noiser = lum + (((noiser - lum) * saturation) >> 12);
                        noiseg = lum + (((noiseg - lum) * saturation) >> 12);
                        noiseb = lum + (((noiseb - lum) * saturation) >> 12);
                        // Adds round(noise·intensity/4096); because + binds before >>, 32768 is
                        // added before the shift. Example: noise 4096 at intensity 64 gives
                        // 4096·64·16 = 4194304, plus 32768, shifted right by 16 gives 64.
                        dst->R = ImageUtils.ClampToByte(src->R + (((noiser * intensity) << 4) + (1 << 15) >> 16));
                        dst->G = ImageUtils.ClampToByte(src->G + (((noiseg * intensity) << 4) + (1 << 15) >> 16));
                        dst->B = ImageUtils.ClampToByte(src->B + (((noiseb * intensity) << 4) + (1 << 15) >> 16));
                        // Alpha is copied through, so the noise never changes transparency.
                        dst->A = src->A;
                        src++;
                        dst++;
                    }
                }
                dest.Invalidate();
            }
        }
    }
}
