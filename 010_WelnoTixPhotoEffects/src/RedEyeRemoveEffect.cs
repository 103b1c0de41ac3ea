/*
 * Removes red-eye in a brush area around the selected point. Pixels that are strongly red and
 * saturated get their red channel replaced by a scaled intensity, and are then soft-blended with
 * the unchanged pixels. Render copies a square around d_X, d_Y out of m_PreviewImage and runs
 * ApplyEffect and the base class's alpha blend on every pixel. It then hands the square to
 * CopyRectOut with dest. The property setters raise change notifications but do not call Update.
 */
using System;
using System.Windows;
using WelnoTix.Imaging;

namespace WelnoTix.PhotoEffects
{
	public class RedEyeRemoveEffect:SoftEdgedPointEffectBase
	{
		int i_Tolerence = 50 ;
		double d_SetSaturation =0.5;
		double d_Size =10;
		double d_Strength=0.1;
		
		public RedEyeRemoveEffect():base()
		{
			s_EffectName = "Remove Red-Eye";
			s_EffectDescription = "Get your eye color back.";
            e_EffectType = PhotoEffects.RemoveRedEye;
        }
		[EffectParameter(0, 0, 100, 50, EffectParameterDisplayOpts.None, "Tolerence","")]
		public int Tolerence
		{
			get
			{
				return i_Tolerence;
			}
			set
			{
				if(value < 0 || value > 100)
				{
					throw new System.ArgumentOutOfRangeException("");
				}
				i_Tolerence = value;
				OnPropertyChanged("Tolerence");
			}
		}
		
		[EffectParameter(0, 0, 1, 0.5, EffectParameterDisplayOpts.None, "SetSaturation","")]
		public double SetSaturation
		{
			get
			{
				return d_SetSaturation;
			}
			set
			{
				if(value < 0 || value > 1)
				{
					throw new System.ArgumentOutOfRangeException("");
				}
				d_SetSaturation = value;
				OnPropertyChanged("SetSaturation");
			}
		}
        [EffectParameter(0, 4, 1024, 10, EffectParameterDisplayOpts.None, "Brush Size", "")]
        public double BrushSize
        {
            get
            {
                return d_Size;
            }
            set
            {
                d_Size = value;
                OnPropertyChanged("BrushSize");
            }
        }
        [EffectParameter(0, 0.05, 0.25, 0.1, EffectParameterDisplayOpts.None, "Brush Strength", "")]
        public double BrushStrength
        {
            get
            {
                return d_Strength;
            }
            set
            {
                d_Strength = value;
                OnPropertyChanged("BrushStrength");
            }
        }
		
		public override unsafe void Render(PixBitmap dest)
		{
			//if no selection made yet there is nothing to preview.
			if(double.IsNaN(X) ||  double.IsNaN(Y))
				return;
			
			// A radius below 1 would give an empty square, so nothing is drawn.
			int radius = GetMaxRadius();
			if(radius < 1)
				return;
			
			// Calculate our alpha blending parameters.
			CalcAlphaParams(radius);
			
			int diameter = 2*radius;
			int[] wpfPixels = new int[diameter * diameter];
			int[] transPixels = new int[diameter * diameter];
			
			// The square is 2*radius wide and starts radius pixels left of and above the point;
			// the casts truncate, so with radius 10 and d_X 35.7 it starts at x 25.
			Int32Rect bounds = new Int32Rect( (int)(d_X - radius), (int)(d_Y - radius), diameter, diameter);
			// The stride is diameter*4 because each pixel is one 4-byte int.
			m_PreviewImage.CopyPixels(bounds, wpfPixels, diameter * 4, 0);
			
			fixed (int * pWpfPixels = wpfPixels, pTransPixels = transPixels)
			{
				ColorBgra* srcArray = (ColorBgra*)pWpfPixels;
				ColorBgra * destArray = (ColorBgra*)pTransPixels;
				for (int y = 0; y < diameter; ++y)
				{
					for (int x = 0; x < diameter; ++x)
					{
						ColorBgra src = *srcArray++;
						ColorBgra result = ApplyEffect(src);
						// The blend weight comes from the pixel's column and row within the
						// square, using the parameters prepared by CalcAlphaParams.
						ColorBgra trans = ColorBgra.Blend(src, result, AplhaBlend(x, y));
						*destArray++ = trans;
					}
				}
				CopyRectOut(bounds, (ColorBgra*)pTransPixels, dest);
			}
		}
		
		public ColorBgra ApplyEffect(ColorBgra color)
		{
			int saturation = GetSaturation(color);
			int redDiff = color.R - Math.Max(color.B, color.G);
			// Example: R 200, G 50, B 40 gives redDiff 150, above the default tolerance of 50, and
			// saturation 204, above 100, so the pixel is corrected; a gray pixel has saturation 0
			// and is kept.
			if(redDiff > i_Tolerence && saturation > 100)
			{
				double x = 255.0 * color.GetIntensity();
				// Red becomes 255 * GetIntensity() times SetSaturation, while blue, green and
				// alpha are kept.
				byte x2 = (byte)(x * d_SetSaturation);
				return ColorBgra.FromBgra(color.B, color.G, x2, color.A);
			}
			return color;
		}
		
		private int GetSaturation(ColorBgra color)
		{
			double min;
			double max;
			double delta;
			
			double R = color.R / 255.0;
			double G = color.G / 255.0;
			double B = color.B / 255.0;
			
			min = Math.Min(Math.Min(R, G), B);
			max = Math.Max(Math.Max(R,G),B);
			delta = max -min;
			
			double S;
			// This is HSV saturation, delta over max, scaled to 0..255; black and grays return 0
			// because max or delta is 0.
			if (max == 0 || delta == 0)
				S = 0;
			else S = delta/max;
			return (int) (S * 255);
		}
	}
}
