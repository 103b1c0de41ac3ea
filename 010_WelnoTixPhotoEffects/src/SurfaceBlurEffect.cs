/*
 * Blurs the whole original into dest with a separable weighted kernel whose size comes from Radius
 * (1..10). For each output row it builds vertical sums for every tap column. It then slides along
 * the row: the column sums shift left by one, only the entering column is read from the image, and
 * the horizontal weights are applied again. Colors are averaged by alpha weight, and pixels whose
 * window is empty or fully transparent become 0. Source and destination are read and written as
 * tightly packed rows of PixelWidth pixels.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WelnoTix.Imaging;

namespace WelnoTix.PhotoEffects
{
	public class SurfaceBlurEffect:PhotoEffect
	{
        int i_Radius = 2;
				
		public SurfaceBlurEffect()
		{
			s_EffectName = "Nostalgia";
			s_EffectDescription = "Adds blur effect to Image";
			e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.SurfaceBlur;
            i_HelpTopicId = 37;

        }

        [EffectParameter(0,1,10,2,EffectParameterDisplayOpts.None, "Radius", "")]
        public int Radius
        {
            get
            {
                return i_Radius;
            }
            set
            {
                if (value > 10 || value <1)
                {
                    throw new ArgumentOutOfRangeException("");
                }
                i_Radius = value;
                OnPropertyChanged("Radius");
                Update();
               
            }
        }



        /// <summary>
        /// Weights rise linearly to the middle and mirror back: amount 2 gives length 5 and the row
        /// 16, 32, 48, 32, 16, and amount 0 gives the single weight 16.
        /// </summary>
        public static int[] CreateGaussianBlurRow(int amount)
        {
            int amount2 = 1 + (amount * 2);
            int[] row = new int[amount2];

            for (int i = 0; i <= amount; ++i)
            {
                row[i] = (i + 1) * 16;
                row[row.Length - i - 1] = row[i];
            }

            return row;
        }

        public override unsafe void Render(PixBitmap dest)
        {
            int radius = i_Radius;
            int[] row = CreateGaussianBlurRow(i_Radius);
            int rlength = row.Length;

            int src_width = m_Original.PixelWidth;
            int src_height = m_Original.PixelHeight;
            int roiX = 0;

            // Despite the names, roiWidth is the image height and roiHeight its width: the outer
            // loop over j counts rows and the inner loop over i counts columns, which keeps dst
            // advancing in row-major order.
            int roiWidth = m_Original.PixelHeight;

            int roiY = 0;
            int roiHeight = m_Original.PixelWidth;


            

            ColorBgra* src = (ColorBgra*)(m_Original.Buffer.ToPointer());
            ColorBgra* dst = (ColorBgra*)(dest.Buffer.ToPointer());

            // The column sums are sized to the kernel length and hold one vertical sum for each
            // horizontal tap. They are taken once, since stack space is freed only when Render
            // returns, and each row zeroes them again.
            long* sb_a = stackalloc long[rlength];
            long* sb_b = stackalloc long[rlength];

            long* sr_a = stackalloc long[rlength];
            long* sr_b = stackalloc long[rlength];
            long* sr_g = stackalloc long[rlength];
            long* sr_r = stackalloc long[rlength];

            for (int j = roiX; j < roiWidth; ++j)
            {
                long _a = 0;
                long _b = 0;

                long _ra = 0;
                long _rb = 0;
                long _rg = 0;
                long _rr = 0;

                // For the first pixel of the row, every tap column is filled. Column px runs from
                // -radius to +radius around column 0, and columns outside the image keep zero sums
                // and add nothing, so edges are averaged over fewer pixels rather than padded.
                for (int hp = 0; hp < rlength; ++hp)
                {
                    int px = roiY + hp - radius;

                    sb_a[hp] = 0;
                    sb_b[hp] = 0;

                    sr_a[hp] = 0;
                    sr_b[hp] = 0;
                    sr_g[hp] = 0;
                    sr_r[hp] = 0;

                    if (px >= 0 && px < src_width)
                    {
                        for (int vp = 0; vp < rlength; ++vp)
                        {
                            int py = j + vp - radius;

                            if (py >= 0 && py < src_height)
                            {
                                ColorBgra col = *(src + (px + (py * m_Original.PixelWidth)));

                                int weight = row[vp];
                                // sb_a sums raw vertical weights, so the final weight total counts
                                // only pixels inside the image.
                                sb_a[hp] += weight;

                                // A + (A >> 7) maps alpha 0..255 onto 0..256, with 255 becoming
                                // 256, so after the later >> 8 an opaque pixel keeps its full
                                // weight.
                                weight *= col.A + (col.A >> 7);
                                sb_b[hp] += weight;

                                weight >>= 8;
                                // The sr_ sums hold alpha-weighted channel totals; for an opaque
                                // pixel with weight 32, each channel adds 32 times its value.
                                sr_a[hp] += weight * col.A;
                                sr_b[hp] += weight * col.B;
                                sr_g[hp] += weight * col.G;
                                sr_r[hp] += weight * col.R;
                            }
                        }

                        int weight2 = row[hp];

                        // The horizontal weight times the vertical column sum gives the 2-D
                        // separable weight, for example 16 * 16 at a corner tap when radius is 2.
                        _a += weight2 * sb_a[hp];

                        _b += weight2 * sb_b[hp];
                        _ra += weight2 * sr_a[hp];
                        _rb += weight2 * sr_b[hp];
                        _rg += weight2 * sr_g[hp];
                        _rr += weight2 * sr_r[hp];
                    }
                }

                // _b was summed with alpha scaled by 256; shifting by 8 brings it to the same
                // units as the weights inside sr_r, sr_g and sr_b.
                _b >>= 8;


                // Zero totals mean the window held no in-image pixels or only transparent ones, so
                // the pixel is written as 0 instead of dividing by zero.
                if (_a == 0 || _b == 0)
                {
                    dst->Bgra = 0;
                }
                else
                {
                    byte a;
                    byte r;
                    byte g;
                    byte b;

                    // Alpha is averaged over plain weights and colors over alpha weights; an
                    // all-opaque window gives _ra / _a = 255, and each color equals its weighted
                    // mean.
                    a = (byte)(_ra / _a);
                    r = (byte)(_rr / _b);
                    g = (byte)(_rg / _b);
                    b = (byte)(_rb / _b); 
                      
                    dst->Bgra = ColorBgra.BgraToUInt32(b, g, r, a);
                }

                ++dst;

                // The remaining pixels in the row reuse the vertical sums, because moving one
                // column right only changes which horizontal weight each cached column meets.
                for (int i = roiY + 1; i < roiHeight; ++i)
                {
                    // Shuffle all of the loop accumulators backwards
                    // by one space, to make room for the next iteration.
                    for (int z = 0; z < (rlength - 1); ++z)
                    {
                        sb_a[z] = sb_a[z + 1];
                        sb_b[z] = sb_b[z + 1];

                        sr_a[z] = sr_a[z + 1];
                        sr_b[z] = sr_b[z + 1];
                        sr_g[z] = sr_g[z + 1];
                        sr_r[z] = sr_r[z + 1];
                    }

                    _a = 0;
                    _b = 0;

                    _ra = 0;
                    _rb = 0;
                    _rg = 0;
                    _rr = 0;

                    // The shifted columns are weighted again with row[z] for their new positions
                    // before the entering column is added.
                    for (int z = 0; z < (rlength - 1); ++z)
                    {
                        long weight = row[z];

                        _a += weight * sb_a[z];
                        _b += weight * sb_b[z];
                        _ra += weight * sr_a[z];
                        _rb += weight * sr_b[z];
                        _rg += weight * sr_g[z];
                        _rr += weight * sr_r[z];
                    }

                    {
                        int z = rlength - 1;
                        sb_a[z] = 0;
                        sb_b[z] = 0;

                        sr_a[z] = 0;
                        sr_b[z] = 0;
                        sr_g[z] = 0;
                        sr_r[z] = 0;

                        // z is rlength - 1, so px is i + radius, the rightmost column of the
                        // window for output column i; past the right edge its sums stay zero.
                        int px = i + z - radius;

                        if (px >= 0 && px < src_width)
                        {
                            for (int py = 0; py < rlength; ++py)
                            {
                                int sampley = j + py - radius;

                                if (sampley >= 0 && sampley < src_height)
                                {
                                    ColorBgra col = src[px + (sampley * m_Original.PixelWidth)];
                                    int weight = row[py];

                                    sb_a[z] += weight;

                                    weight *= col.A + (col.A >> 7);
                                    sb_b[z] += weight;

                                    weight >>= 8;
                                    sr_a[z] += (long)weight * col.A;

                                    sr_b[z] += (long)weight * col.B;
                                    sr_g[z] += (long)weight * col.G;
                                    sr_r[z] += (long)weight * col.R;
                                }
                            }

                            int weight2 = row[z];
                            _a += weight2 * sb_a[z];
                            _b += weight2 * sb_b[z];
                            _ra += weight2 * sr_a[z];
                            _rb += weight2 * sr_b[z];
                            _rg += weight2 * sr_g[z];
                            _rr += weight2 * sr_r[z];
                        }
                    }

                    // The same normalization and zero check as for the first pixel of the row.
                    _b >>= 8;
                    if (_a == 0 || _b == 0)
                    {
                        dst->Bgra = 0;
                    }
                    else
                    {
                        byte a;
                        byte r;
                        byte g;
                        byte b;

                        a = (byte)(_ra / _a);
                        r = (byte)(_rr / _b);
                        g = (byte)(_rg / _b);
                        b = (byte)(_rb / _b);
                        
                        dst->Bgra = ColorBgra.BgraToUInt32(b, g, r, a);
                    }
                    ++dst;
                }
            }
            dest.Invalidate();
        }
	}
}
