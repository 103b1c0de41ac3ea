/*
 * Bulges a circular region of the original by running a pinch shader over a square crop centred on
 * d_X, d_Y, then fading the shaded pixels into the original using a soft-edged alpha. Render crops
 * the square and builds a WPF Rectangle filled with the crop and carrying the shader. It then lays
 * the rectangle out, renders it to a bitmap, blends the result pixel by pixel and copies the
 * square back into dest through CopyRectOut. Centre, radius and strength are parameters from 0 to
 * 1 that are passed to the shader.
 */
using System;

using System.Windows;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;

using WelnoTix.Shaders;
using WelnoTix.Imaging;

namespace WelnoTix.PhotoEffects
{
    public class PumpUp : SoftEdgedPointEffectBase
    {
        /// <summary>
        /// This is the side length of the square crop; Render overwrites both values with twice the
        /// maximum radius on each call.
        /// </summary>
        private double d_Width;
        private double d_Height;

        private double d_CenterX = 0.5;
        private double d_CenterY = 0.5;
        private double d_AspectRatio = 1.0;
        private double d_Radius = 0.5;
        private double d_Strength = 0.5;

        #region "Constructors"
        public PumpUp()
        {
            s_EffectName = "Pump Up";
            s_EffectDescription = "Add muscle or look rounder.";
            e_EffectFlags = EffectUIFlags.ShouldSupportRectRegion;
            e_EffectType = PhotoEffects.PumpUp;
        }
        #endregion

        #region "Properties"
        [EffectParameter(0, 0D, 1D, 0.5D, EffectParameterDisplayOpts.None, "Center x", "")]
        public double CenterX
        {
            get
            {
                return d_CenterX;
            }
            set
            {
                // Centre, radius and strength reject values outside 0 to 1 before storing, which
                // keeps the old value and skips Update.
                if (value < 0 || value > 1)
                    throw new ArgumentOutOfRangeException();

                d_CenterX = value;
                OnPropertyChanged("CenterX");
                Update();
            }
        }
        [EffectParameter(0, 0D, 1D, .5D, EffectParameterDisplayOpts.None, "Center y", "")]
        public double CenterY
        {
            get
            {
                return d_CenterY;
            }
            set
            {
                if (value < 0 || value > 1)
                    throw new ArgumentOutOfRangeException();

                d_CenterY = value;
                OnPropertyChanged("CenterY");
                Update();
            }
        }
        public double Width
        {
            get
            {
                return d_Width;
            }
            set
            {
                d_Width = value;
                OnPropertyChanged("Width");
                Update();
            }
        }
        public double Height
        {
            get
            {
                return d_Height;
            }
            set
            {
                d_Height = value;
                OnPropertyChanged("Height");
                Update();
            }
        }
        public double AspectRatio
        {
            get
            {
                return d_AspectRatio;
            }
            set
            {
                d_AspectRatio = value;
                OnPropertyChanged("AspectRatio");
                Update();
            }
        }
        [EffectParameter(0, 0D, 1D, .5D, EffectParameterDisplayOpts.None, "Radius", "")]
        public double Radius
        {
            get
            {
                return d_Radius;
            }
            set
            {
                if (value < 0 || value > 1)
                    throw new ArgumentOutOfRangeException();

                d_Radius = value;
                OnPropertyChanged("Radius");
                Update();
            }
        }
        [EffectParameter(0, 0D, 1D, .5D, EffectParameterDisplayOpts.None, "Strength", "")]
        public double Strength
        {
            get
            {
                return d_Strength;
            }
            set
            {
                if (value < 0 || value > 1)
                    throw new ArgumentOutOfRangeException();
                d_Strength = value;
                OnPropertyChanged("Strength");
                Update();
            }
        }

        #endregion

        #region "Abstracts"
        public override void Init(PixBitmap original, PixBitmap previewDest)
        {
            InitShader<Shaders.PinchEffect>(original);
        }

        public unsafe override void Render(PixBitmap dest)
        {
            int d_MaxRadius = GetMaxRadius();
            // If the radius from the base is under 10 pixels, Render returns early and leaves dest
            // as it was.
            if (d_MaxRadius < 10) return;
            d_Width = d_MaxRadius * 2;
            d_Height = d_MaxRadius * 2;
            int[] data = new int[(int)(d_Width * 4.0 * d_Height)];
            int[] noise = new int[(int)(d_Width * 4.0 * d_Height)];

            // The square is centred on d_X, d_Y. For example, a radius of 50 at (200, 150) gives a
            // 100-by-100 rectangle starting at (150, 100).
            Int32Rect rect = new Int32Rect((int)(d_X - d_MaxRadius), (int)(d_Y - d_MaxRadius), (int)d_Width, (int)d_Height);
            // The stride is the width times four bytes, because each Pbgra32 pixel occupies one
            // int.
            m_Original.CopyPixels(rect, data, (int)d_Width * 4, 0);

            Shaders.PinchEffect effect = new Shaders.PinchEffect();
            effect.AspectRatio = d_AspectRatio;
            effect.Center = new Point(d_CenterX, d_CenterY);
            effect.Radius = d_Radius;
            effect.Strength = d_Strength;

            //Create temporary image
            BitmapSource src = BitmapSource.Create(
                (int)d_Width, (int)d_Height,
                96.0, 96.0,
                PixelFormats.Pbgra32,
                null,
                data, (int)d_Width * 4);

            Rectangle r = new Rectangle();
            r.BeginInit();
            // The crop is square, so the rectangle's width and height get the same value.
            r.Height = d_Width;
            r.Width = d_Height;
            r.Fill = new ImageBrush(src);
            r.Effect = effect;

            r.EndInit();
            // Measure and Arrange give the rectangle a layout size; without them,
            // RenderTargetBitmap would render an element of zero size.
            Size s = new System.Windows.Size(d_Width, d_Height);
            r.Measure(s);
            r.Arrange(new Rect(s));
            // Render to bitmap
            RenderTargetBitmap bmp = new RenderTargetBitmap(
                (int)d_Width, (int)d_Height,
                96.0, 96.0,
                PixelFormats.Pbgra32);
            bmp.Render(r);
            bmp.CopyPixels(noise, (int)d_Width * 4, 0);
            // Pinning both arrays gives raw pointers. The blend result overwrites the shaded
            // pixels in noise, and noise is the buffer that is then copied out.
            fixed (int* p = data, q = noise)
            {
                ColorBgra* p1 = (ColorBgra*)p;
                ColorBgra* p2 = (ColorBgra*)q;
                // The pointers move through the buffers in a straight line, so x counts rows and y
                // counts columns of the square; AplhaBlend receives them as (y, x).
                for (int x = 0; x < d_Width; x++)
                {
                    for (int y = 0; y < d_Height; y++)
                    {
                        ColorBgra bg = *p1++;
                        ColorBgra fg = *p2;
                        // bg is the unshaded crop pixel and fg is the shaded one; AplhaBlend
                        // supplies the blend weight for this position.
                        ColorBgra res = ColorBgra.Blend(bg, fg, AplhaBlend(y, x));
                        *p2++ = res;
                    }
                }
                CopyRectOut(rect, (ColorBgra*)q, dest);
            }
        }
        #endregion
    }
}
