/*
 * Brightens the pixels in a square around the chosen point, lifting bright pixels far more than
 * dark ones. Render copies that square from the preview image and raises each pixel's RGB by an
 * amount set by its squared brightness and BrushStrength. It blends the result with the original
 * using a per-pixel weight from AplhaBlend and writes the square to dest. Nothing is drawn until X
 * and Y are numbers and the radius is at least 1.
 */
using System;
using System.Windows;
using System.IO.IsolatedStorage;
using System.Resources;
using System.Windows.Controls;
using System.Windows.Media;
using WelnoTix.Imaging;

namespace WelnoTix.PhotoEffects
{
	public class WhitenTeeth : SoftEdgedPointEffectBase
	{
	    private double d_Size = 10;

        [EffectParameter(0, 4.0, 1024.0, 10.0, EffectParameterDisplayOpts.None, "Brush Size", "")]
        public double BrushSize
        {
            get { return d_Size; }
            set
            {
                d_Size = value;
                OnPropertyChanged("BrushSize");
            }
        }

        private double d_Strength = 0.1;

        [EffectParameter(0, 0.05, 0.25, 0.1, EffectParameterDisplayOpts.None, "Brush Strength", "")]
        public double BrushStrength
        {
            get { return d_Strength; }
            set
            {
                d_Strength = value;
                OnPropertyChanged("BrushStrength");
            }
        }

        public WhitenTeeth()
        {
            s_EffectName = "Whiten";
            s_EffectDescription = "Whiten teeth, eyes or cotton white clouds";
            e_EffectType = PhotoEffects.WhitenTeeth;
        }

        public override void Render(PixBitmap dest)
        {
            // If either coordinate is NaN, Render returns without writing to dest.
            if (Double.IsNaN(X) || Double.IsNaN(Y))
                return;

            int maxRadius = GetMaxRadius();
            // A radius under 1 would give an empty square, so nothing is drawn.
            if (maxRadius < 1)
                return;

            // Called with the same radius that sizes the square, before any AplhaBlend call in the
            // loop.
            CalcAlphaParams(maxRadius);

            int diameter = 2 * maxRadius;
            // Each array holds one int per pixel; for example, radius 20 gives a 40 by 40 square
            // of 1600 pixels. temp receives the blended output.
            int[] pixels = new int[diameter * diameter];
            int[] temp = new int[diameter * diameter];

            // The square is centred on the point, with its coordinates truncated. For example, d_X
            // 100.7 and radius 20 give a left edge of 80.
            Int32Rect rect = new Int32Rect((int)(d_X - maxRadius), (int)(d_Y - maxRadius), diameter, diameter);

            // The stride diameter * 4 is the row length in bytes, four per pixel, so the rows land
            // one after another in pixels.
            m_PreviewImage.CopyPixels(rect, pixels, diameter * 4, 0);

            unsafe
            {
                fixed (int* originalPtr = pixels, outPtr = temp)
                {
                    ColorBgra* ptr = (ColorBgra*)originalPtr;
                    ColorBgra* tmpPtr = (ColorBgra*)outPtr;
                    for (int y = 0; y < diameter; y++)
                    {
                        for (int x = 0; x < diameter; x++)
                        {
                            ColorBgra c = *ptr;
                            ptr++;

                            // Scaled to the 0 to 1 range; the two clamps keep b there.
                            double b = GetBrightness(c)/255.0;
                            if (b > 1)
                                b = 1.0;
                            if (b < 0)
                                b = 0.0;

                            // Squaring favours bright pixels: 0.5 becomes 0.25, and 1 stays 1.
                            b = b*b;

                            // For example, b of 1 and strength 0.1 give 12.8, truncated to 12. The
                            // 0.25 top of the attribute's range gives at most 32.
                            int add = (int)(128.0*b*BrushStrength);
                            // cc starts as a copy of c, so its alpha is kept and only R, G and B
                            // are raised. The result is then blended with c using half the
                            // AplhaBlend weight for this x and y.
                            ColorBgra cc = c;
                            int p = cc.R + add;
                            // Each channel is clamped before the byte cast, which would otherwise
                            // wrap; for example, 250 + 12 = 262 would become 6.
                            if (p > 255)
                                p = 255;
                            cc.R = (byte)p;
                            p = cc.G + add;
                            if (p > 255)
                                p = 255;
                            cc.G = (byte)p;
                            p = cc.B + add;
                            if (p > 255)
                                p = 255;
                            cc.B = (byte)p;

                            *tmpPtr = ColorBgra.Blend(c, cc, (byte)(AplhaBlend(x, y)/2));
                            tmpPtr++;
                        }
                    }
                    // Called inside the fixed block because outPtr points into temp only while it
                    // is pinned.
                    CopyRectOut(rect, (ColorBgra*)outPtr, dest);
                }
            }
        }

        byte PumpUp(byte v)
        {
            // Moves v halfway to 255, rounded down, so 100 becomes 177. The sum never exceeds 255,
            // because (255 - v) / 2 is at most 255 - v.
            v += (byte)((255-v)/2);
            if (v > 255)
                return (byte) (255);
            else
                return v;
        }

	    double GetBrightness(ColorBgra c)
	    {
            // Weighted root of the squared channels. The weights sum to 1, so the result runs from
            // 0 to 255; white, for example, gives 255.
            return Math.Sqrt(c.R * c.R * 0.241 + c.G * c.G * 0.691 + c.B * c.B * 0.068);
	    }

        double GetSaturation(ColorBgra color)
        {
            double min, max, delta;
            double red = color.R/255.0;
            double green = color.G/255.0;
            double blue = color.B/255.0;

            min = Math.Min(Math.Min(red, green), blue );
            max = Math.Max(Math.Max(red, green), blue );
            delta = max - min;

            double s;
            // Black, and any pixel with equal channels, gives 0, which also avoids dividing by
            // zero.
            if ((max == 0) || (delta == 0))
            {
                s = 0.0;
            }
            else
            {
                // For example, R 200, G 100 and B 100 give max 0.784, delta 0.392 and s 0.5,
                // returned as 127.5.
                s = delta / max;
            }

            return s*255.0;
        }
	}
}
