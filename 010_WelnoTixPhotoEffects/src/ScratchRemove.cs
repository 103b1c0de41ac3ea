/*
 * Brush-based scratch remover. Around the brush point it takes a square of the preview image twice
 * the brush radius wide and finds the median hue, saturation and lightness of its pixels. It
 * blends that single colour over the square using the soft-edged alpha from the base class, then
 * copies the square to the destination.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using WelnoTix.Imaging;
using System.Collections.Generic;
using WelnoTix.Base;

namespace WelnoTix.PhotoEffects
{
	public class ScratchRemove : SoftEdgedPointEffectBase
	{
		private double d_Size = 10;
		private double d_Strength = 0.5;
		private Color c_BrushColor;

		[EffectParameterAttribute(0, 8, 1024, 10, EffectParameterDisplayOpts.None, 
			"Brush Size", "")]
		public double BrushSize
		{
			get 
			{
				return d_Size;
			}

			set 
			{
				// Brush size and strength are stored without range checks and without calling
				// Update; only PropertyChanged is raised.
				d_Size = value;

				OnPropertyChanged("BrushSize");
			}
		}

		[EffectParameterAttribute(0, 0.25, 1, 0.5, EffectParameterDisplayOpts.None, 
			"Brush Strength", "")]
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

		public ScratchRemove()
		{
			s_EffectName = "Scratch Remover";
			s_EffectDescription = "Remove scratches and blemishes.";
			e_EffectFlags = WelnoTix.PhotoEffects.EffectUIFlags.None;
			e_EffectType = PhotoEffects.ScratchRemove;
		}


		public Color BrushColor 
		{ 
			get
			{
				return c_BrushColor;
			} 
		
			set
			{
				c_BrushColor = value;

				OnPropertyChanged("BrushColor");
			}
		}

		public override unsafe void Render(PixBitmap dest)
		{
			if(Double.IsNaN(X) || Double.IsNaN(Y)) return;

			int radius = GetMaxRadius();
			// A very small brush, or an unset point, leaves the destination untouched.
			if(radius < 4) return;

			// The soft edge is computed for half the radius. With radius 10 the square is 20x20
			// and midRadius is 5, so blending is evaluated at x-5, y-5.
			int midRadius = radius / 2;

			CalcAlphaParams(midRadius);

			int w = 2*radius;
			int h = 2*radius;
			int[] srcInt = new int[w*h];
			int[] tmpInt = new int[w*h];

			var src = new System.Windows.Int32Rect((int)(d_X - radius), 
				(int)(d_Y - radius), w, h);

			m_PreviewImage.CopyPixels(src, srcInt, w*4, 0);

			
			fixed(int* src0 = srcInt, tmp0 = tmpInt)
			{
				ColorBgra* srcPtr = (ColorBgra*)src0;
				ColorBgra* destPtr = (ColorBgra*)tmp0;

				List<double> hues = new List<double>();
				List<double> sats = new List<double>();
				List<double> lums = new List<double>();

				for(int y = 0; y < h; ++y)
				{
					for(int x = 0; x < w; ++x)
					{
						ColorBgra c = *srcPtr++;
						hues.Add(c.Hue);
						sats.Add(c.Saturation);
						lums.Add(c.Lightness);
					}
				}

				double hue = Utils.GetMedian(hues);
				double sat = Utils.GetMedian(sats);
				double lum = Utils.GetMedian(lums);

				ColorBgra replacement;
				replacement = new ColorBgra();
				replacement.FromHSL(hue, sat, lum);
				// The replacement colour is made fully opaque regardless of the medians.
				replacement.A = 255;

				// Both pointers are rewound to the start of their buffers for the second pass.
				srcPtr = (ColorBgra*)src0;
				destPtr = (ColorBgra*)tmp0;

				for(int y = 0; y < h; ++y)
				{
					for(int x = 0; x < w; ++x)
					{
						ColorBgra sourceColor = *srcPtr++;
						ColorBgra modifiedColor = ColorBgra.Blend(
								sourceColor, replacement, 
								AplhaBlend(
									x - midRadius, 
									y - midRadius));
						*destPtr++ = modifiedColor;
					}
				}

				CopyRectOut(src, (ColorBgra*)tmp0, dest);
			}
		}
	}
}
