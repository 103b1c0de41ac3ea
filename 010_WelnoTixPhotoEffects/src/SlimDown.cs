/*
 * Pinches a square patch of the original around the selected point and blends it back with soft
 * edges. Render sizes the patch from GetMaxRadius and copies those pixels into an array. It wraps
 * them as a WPF BitmapSource on a Rectangle that carries a new Shaders.PinchEffect and renders it
 * offscreen with RenderTargetBitmap. It then blends the original and pinched pixels by the base
 * class's alpha weights and hands the patch to CopyRectOut with dest. The center, radius, strength
 * and aspect-ratio fields feed the shader, and Width and Height are overwritten on each render.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Media.Effects;
using WelnoTix.Imaging;
using WelnoTix.Shaders;

namespace WelnoTix.PhotoEffects
{
    public class SlimDown: SoftEdgedPointEffectBase
    {
        double d_Width;
        double d_Height;
        double d_CenterX = 0.5;
        double d_CenterY = 0.5;
        double d_AspectRatio = 1.0;
        double d_Radius = 0.5;
        double d_Strength = -0.5;

        public SlimDown()
		{
			s_EffectName = "Slim Down";
			s_EffectDescription = "Lose a few pounds in a single click.";
            e_EffectFlags = EffectUIFlags.ShouldSupportRectRegion;
            e_EffectType = PhotoEffects.SlimDown;
        }

        #region Effects Properties

        [EffectParameter(0, 0, 1, 0.5, EffectParameterDisplayOpts.None, "Center x", "")]
        public double CenterX
        {
            get
            {
                return d_CenterX;
            }

            set
            {
                if (value < 0 || value > 1)
                {
                    throw new ArgumentOutOfRangeException();
                }
                d_CenterX = value;
                OnPropertyChanged("CenterX");
                Update();
            }

        }

        [EffectParameter(0, 0, 1, 0.5, EffectParameterDisplayOpts.None, "Center y", "")]
        public double CenterY
        {
            get
            {
                return d_CenterY;
            }

            set
            {
                if (value < 0 || value > 1)
                {
                    throw new ArgumentOutOfRangeException();
                }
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
        [EffectParameter(0, 0, 1, 0.5, EffectParameterDisplayOpts.None, "Radius", "")]
        public double Radius
        {
            get
            {
                return d_Radius;
            }
            set
            {
                if (value < 0 || value > 1)
                {
                    throw new ArgumentOutOfRangeException();
                }
                d_Radius = value;
                OnPropertyChanged("Radius");
                Update();
            }

        }

        [EffectParameter(0, -1, 0, -0.5, EffectParameterDisplayOpts.None, "Strength", "")]
        public double Strength
        {
            get
            {
                return d_Strength;
            }
            set
            {
                if (value < -1 || value > 0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                d_Strength = value;
                OnPropertyChanged("Strength");
                Update();
            }
        }
    
         #endregion

        /// <summary>
        /// Init prepares a Shaders.PinchEffect through the base class, but Render builds and
        /// configures its own PinchEffect instance on each call.
        /// </summary>
        public override void Init(PixBitmap original, PixBitmap previewDest)
        {
            InitShader<Shaders.PinchEffect>(original);
        }

		public override unsafe void Render(PixBitmap dest)
		{
			int radius = GetMaxRadius();
            // Patches with a radius under 10 are skipped, and dest is left untouched.
            if (radius < 10)
				return;
            CalcAlphaParams(radius);

            // The patch is always square: radius 50 gives a 100 by 100 patch with a 400-byte row
            // stride, replacing any Width or Height set earlier.
            d_Width = radius * 2;
            d_Height = radius * 2;

			// First, get the source image as a WPF-friendly image brush.
            int[] wpfPixels = new int[(int)(d_Width * 4 * d_Height)];
            int[] transPixels = new int[(int)(d_Width * 4 * d_Height)];
			
			// The bounds start radius pixels up and left of d_X, d_Y, truncated to whole pixels.
			Int32Rect bounds = new Int32Rect((int)(d_X - radius), (int)(d_Y - radius),
                (int)d_Width, (int)d_Height);
			m_Original.CopyPixels(bounds, wpfPixels, (int)d_Width * 4, 0);
			// Set up our zoom effect.
			Shaders.PinchEffect zoomEffect = new Shaders.PinchEffect();
			zoomEffect.AspectRatio = d_AspectRatio;
			// The shader runs on the patch texture alone, so the center, radius and aspect ratio
			// apply within the patch rather than the whole photo.
			zoomEffect.Center = new Point(d_CenterX, d_CenterY);
			zoomEffect.Radius = d_Radius;
			zoomEffect.Strength = d_Strength;
			// Take our source image as a hardware texture.
            BitmapSource texture = BitmapSource.Create((int)d_Width, (int)d_Height,
                96.0, 96.0, PixelFormats.Pbgra32, null, wpfPixels, (int)d_Width * 4);


            // Set up a rectangle to render the texture to.
			Rectangle rect = new Rectangle();
			rect.BeginInit();
            rect.Height = (int)d_Width;
			rect.Width = (int)d_Height;
			rect.Fill = new ImageBrush(texture);
			rect.Effect = zoomEffect;
			rect.EndInit();
            Size size = new Size(d_Width, d_Height);
			// Measure and Arrange give the rectangle a layout size; RenderTargetBitmap.Render
			// draws an element at its arranged size, so without them nothing visible would be
			// rendered.
			rect.Measure(size);
			rect.Arrange(new Rect(size));
			// Render our pinched version of the image.
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)d_Width, (int)d_Height,
                96.0, 96.0, PixelFormats.Pbgra32);
			rtb.Render(rect);
            // transPixels now holds the pinched patch with the same row order and stride as
            // wpfPixels, so the two arrays can be walked in step.
            rtb.CopyPixels(transPixels, (int)d_Width * 4, 0);

			fixed (int* pWpfPixels = wpfPixels, pTransPixels = transPixels)
			{
                ColorBgra* srcArray = (ColorBgra*)pWpfPixels;
                ColorBgra* destArray = (ColorBgra*)pTransPixels;
                // Both pointers advance one pixel per step in memory order, so the outer counter x
                // walks rows and the inner y walks columns; AplhaBlend(y, x) therefore gets column
                // then row, as in RedEyeRemoveEffect.
                for (int x = 0; x < d_Width; ++x)
                {
                    for (int y = 0; y < d_Height; ++y)
                    {
                        ColorBgra src = *srcArray++;
                        ColorBgra trans = *destArray;

                        // Each blended pixel overwrites the pinched one in place, so transPixels
                        // ends up holding the final patch passed to CopyRectOut.
                        ColorBgra result = ColorBgra.Blend(src, trans, AplhaBlend(y, x));

                        *destArray++ = result;
                    }
                }
				CopyRectOut(bounds, (ColorBgra*)pTransPixels, dest);
            }          
		}
    }
}
