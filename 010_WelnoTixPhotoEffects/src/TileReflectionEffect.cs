/*
 * Warps the image as if it were seen through a grid of curved tiles. Each destination pixel is
 * rotated into the tile frame, pushed outward by the tangent of its coordinate, rotated back, and
 * sampled from the original with wraparound. Seventeen sub-pixel samples are averaged for each
 * pixel, using offsets stored as PointF values that are computed once per render.
 */
using System;

using WelnoTix.Imaging;



namespace WelnoTix.PhotoEffects
{
    /// <summary>
    /// This is a plain pair of floats, used here for the supersample offsets.
    /// </summary>
    public struct PointF
    {
        private float x;
        private float y;

        #region "Properties"
        public float X
        {
            get { return x; }
            set { x = value; }
        }

        public float Y
        {
            get { return y; }
            set { y = value; }
        }
        #endregion

        public PointF(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public class TileReflectionEffect : PhotoEffect
    {
        /// <summary>
        /// The defaults of 100, 5 and 30 match the parameter attributes; the setters enforce ranges
        /// of 2..200, -20..20 and -90..90.
        /// </summary>
        private float f_TileSize = 100;
        private float f_Curvature = 5;
        private float f_Angle = 30;

        #region "Constructors"
        public TileReflectionEffect()
        {
            s_EffectName = "Wall Tiles";
            s_EffectDescription = "Adds Tile Reflection effect to Image";
            e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.TileReflection;
            i_HelpTopicId = 40;
        }
        #endregion

        #region "Properties"
        [EffectParameter(0, 2, 200, 100, EffectParameterDisplayOpts.None, "Tile Size", "")]
        public float TileSize
        {
            get
            {
                return f_TileSize;
            }
            set
            {
                if (value > 200 || value < 2)
                    throw new ArgumentOutOfRangeException();
                f_TileSize = value;
                OnPropertyChanged("TileSize");
                Update();
            }
        }
        [EffectParameter(0, -20, 20, 5, EffectParameterDisplayOpts.None, "Curvature", "")]
        public float Curvature
        {
            get
            {
                return f_Curvature;
            }
            set
            {
                if (value > 20 || value < -20)
                    throw new ArgumentOutOfRangeException();
                f_Curvature = value;
                OnPropertyChanged("Curvature");
                Update();
            }
        }
        [EffectParameter(0, -90, 90, 30, EffectParameterDisplayOpts.None, "Rotation", "")]
        public float Angle
        {
            get
            {
                return f_Angle;
            }
            set
            {
                if (value > 90 || value < -90)
                    throw new ArgumentOutOfRangeException();
                f_Angle = value;
                OnPropertyChanged("Angle");
                Update();
            }
        }

        #endregion

        #region "Abstracts"

        public unsafe override void Render(PixBitmap dest)
        {
            int w = m_Original.PixelWidth, h = m_Original.PixelHeight;
            float a0 = w / 2.0f, b0 = h / 2.0f;
            float sa = (float)Math.Sin(f_Angle * Math.PI / 180.0);
            float ca = (float)Math.Cos(Angle * Math.PI / 180.0);
            // Sets the tangent period: curvature 5 gives period 0.628 pixels; a curvature of
            // exactly zero leaves the image unwarped.
            float _s = f_Curvature == 0 ? 0f : 3.1415926f / f_Curvature;
            float _as = f_TileSize;

            // The displacement amplitude is the size squared over ten, so a tile size of 100 gives
            // 1000; the sign factor is always 1 within the allowed 2..200 range.
            _as = _as * _as / 10.0f * Math.Sign(_as);

            int Supersampling = 4;
            // Four squared plus one gives 17 samples per pixel.
            int Supersampling2 = Supersampling * Supersampling + 1;

            PointF* points = stackalloc PointF[Supersampling2];
            for (int pp = 0; pp < Supersampling2; pp++)
            {
                // The offsets lie in the unit square: a is the fractional part of pp × 4 / 17 and
                // b is pp / 17. For example, pp 5 gives a 0.176 and b 0.294, and both are then
                // rotated by the angle.
                double a = ((double)(pp * Supersampling) / Supersampling2);
                double b = (double)pp / Supersampling2;
                a = a - (int)a;

                points[pp] = new PointF((float)(ca * a + sa * b), (float)(ca * b - sa * a));

            }

            ColorBgra* p1 = (ColorBgra*)m_Original.Buffer.ToPointer();
            ColorBgra* p2 = (ColorBgra*)dest.Buffer.ToPointer();
            for (int i = 0; i < m_Original.PixelHeight; i++)
            {
                float y = (float)i - b0;
                for (int j = 0; j < m_Original.PixelWidth; j++)
                {
                    int r0 = 0, g0 = 0, b0_ = 0, a0_ = 0;
                    float x = (float)j - a0;

                    for (int pp = 0; pp < Supersampling2; pp++)
                    {


                        PointF Pnt = points[pp];
                        // The offset is added in x and subtracted in y, and then the point is
                        // rotated into the tile frame.
                        float x0 = x + Pnt.X, y0 = y - Pnt.Y;
                        float xx = ca * x0 + sa * y0, yy = -sa * x0 + ca * y0;

                        // Each axis is bent independently. With a curvature of 0, _s is 0 and tan
                        // 0 is 0, so the point does not move.
                        xx += _as * (float)Math.Tan(xx * _s);
                        yy += _as * (float)Math.Tan(yy * _s);

                        x0 = ca * xx - sa * yy;
                        y0 = sa * xx + ca * yy;
                        int xIndex = (int)(a0 + x0);
                        int yIndex = (int)(b0 + y0);

                        // In C#, % keeps the sign of the dividend, so a second pass lifts any
                        // value that is still negative; for example, with w 100, an index of -150
                        // gives -50 and then 50.
                        xIndex = (xIndex + w) % w;
                        if (xIndex < 0)
                            xIndex = (xIndex + w) % w;
                        yIndex = (yIndex + h) % h;
                        if (yIndex < 0)
                            yIndex = (yIndex + h) % h;

                        // Reads row yIndex and column xIndex, treating the rows as packed
                        // PixelWidth pixels apart.
                        ColorBgra oc = (p1 + xIndex)[yIndex * m_Original.PixelWidth];
                        // r0 collects blue and b0_ collects red; they go into FromBgra's first and
                        // third arguments, so each channel returns to its own place, and integer
                        // division by 17 averages them.
                        r0 += oc.B;
                        g0 += oc.G;
                        b0_ += oc.R;
                        a0_ += oc.A;
                    }
                    *p2++ = ColorBgra.FromBgra((Byte)(r0 / Supersampling2), (Byte)(g0 / Supersampling2), (Byte)(b0_ / Supersampling2), (Byte)(a0_ / Supersampling2));


                }
            }
            dest.Invalidate();
        }
        #endregion
    }
}
