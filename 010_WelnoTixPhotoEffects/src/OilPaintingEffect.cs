/*
 * Oil-painting filter done on the CPU. For each destination pixel it looks at a square
 * neighbourhood of the original, sorts the neighbours into intensity bins, and writes the average
 * colour of the most crowded bin. BrushSize sets the neighbourhood radius and Smoothness sets the
 * number of bins, so fewer bins give flatter patches of colour. The original and the destination
 * are walked with the same width, so both must be the same size.
 */
using System;
using System.Windows;
using System.Windows.Media;
using WelnoTix.Base;
using WelnoTix.Imaging;

namespace WelnoTix.PhotoEffects
{
	public class OilPaintingEffect : PhotoEffect
	{
		private int i_BrushSize = 3;
		private int i_Smoothness = 50;

		public OilPaintingEffect()
		{
			s_EffectName = "Oil on Canvas";
			s_EffectDescription = "Adds effect to Image";
			e_EffectFlags = WelnoTix.PhotoEffects.EffectUIFlags.ShouldProvideBrushableOverlay;
			e_EffectType = PhotoEffects.OilPainting;
			i_HelpTopicId = 23;
		}

		
		[EffectParameterAttribute(0, 1, 8, 3, EffectParameterDisplayOpts.None, 
			"Brush Size", "")]
		public int BrushSize 
		{ 
			get 
			{
				return i_BrushSize;
			} 

			set 
			{ 
				if(value > 8 || value < 1) throw new ArgumentOutOfRangeException("");
				i_BrushSize = value;

				OnPropertyChanged("BrushSize");
				Update();
			} 
		}

		[EffectParameterAttribute(0, 3, 255, 50, EffectParameterDisplayOpts.None, 
			"Smoothness", "")]
		public int Smoothness
		{
			get
			{
				return i_Smoothness;
			}

			set
			{
				if(value > 255 || value < 1) throw new ArgumentOutOfRangeException("");

				i_Smoothness = value;

				OnPropertyChanged("Smoothness");
				Update();
			}

		}

		public override unsafe void Render(PixBitmap dest)
		{
			int brushRadius = i_BrushSize;
			byte intensityLevels = (byte)i_Smoothness;

			int width = dest.Width;
			int height = dest.Height;

			// Bins run from 0 to intensityLevels inclusive, so Smoothness 50 gives 51 bins. Each
			// array is stackalloc'd once and reused for every pixel.
			int intensityBins = 1 + intensityLevels;

			int* intensityBinEntries = stackalloc int[intensityBins];
			uint* sumRed = stackalloc uint[intensityBins];
			uint* sumGreen = stackalloc uint[intensityBins];
			uint* sumBlue = stackalloc uint[intensityBins];
			uint* sumAlpha = stackalloc uint[intensityBins];
			
			byte intensityLevels0 = intensityLevels;
			int top = 0;
			int bottom = dest.Height;

			int left = 0;
			int right = dest.Width;

			ColorBgra* dstPtr = (ColorBgra*)(dest.Buffer).ToPointer();

			for(int y = top; y < bottom; ++y)
			{
				// The window is clamped to the image. At a corner with BrushSize 3 it covers 4x4
				// pixels instead of 7x7.
				int fromY = y - brushRadius;
				int toY = y + brushRadius + 1;

				if(fromY < 0) fromY = 0;
				if(toY > height) toY = height;

				for(int x = left; x < right; ++x)
				{
					int fromX = x - brushRadius;
					int toX = x + brushRadius + 1;

					if(fromX < 0) fromX = 0;
					if(toX > width) toX = width;

					for(int i = 0; i < intensityBins; ++i)
					{
						intensityBinEntries[i] = 0;
						sumRed[i] = 0;
						sumGreen[i] = 0;
						sumBlue[i] = 0;
						sumAlpha[i] = 0;
					}
					int pixelCount = 0;

					// Compute intensitys (scaled down by intensityLevels0/255)
					for(int ny = fromY; ny < toY; ++ny)
					{
						ColorBgra* srcPtr = (ColorBgra*)(m_Original.Buffer).ToPointer() + ny*width + fromX;
						for(int nx = fromX; nx < toX; ++nx)
						{
							// Scales intensity 0..255 into 0..intensityLevels0. With 50 levels,
							// intensity 128 gives 128*50/255 = 25 in integer math, and intensity
							// 255 lands on the last bin.
							byte intenisty = (byte)((*srcPtr).GetIntensityByte() * intensityLevels0 / 255);
							++intensityBinEntries[intenisty];
							++pixelCount;

							sumRed[intenisty] += (*srcPtr).R;
							sumGreen[intenisty] += (*srcPtr).G;
							sumBlue[intenisty] += (*srcPtr).B;
							sumAlpha[intenisty] += (*srcPtr).A;

							++srcPtr;
						}
					}

					// Find bin with largest count; that is the intensity of the out pixel in question
					byte maxIntensityBinIndex = 0;
					int maxIntensityBinEntry = 0;

					// Strict greater-than keeps the lowest bin on ties. The window always includes
					// the pixel itself, so the winning count is at least 1 and the divisions below
					// are never by zero.
					for(int i = 0; i <= intensityLevels0; ++i)
					{
						if(intensityBinEntries[i] > maxIntensityBinEntry)
						{
							maxIntensityBinIndex = (byte)i;
							maxIntensityBinEntry = intensityBinEntries[i];
						}
					}

					// At BrushSize 8 a bin holds at most 17x17 = 289 pixels, so the uint sums stay
					// far below overflow. An average of byte values always fits in a byte.
					byte avgRed = unchecked((byte)(sumRed[maxIntensityBinIndex] / maxIntensityBinEntry));
					byte avgGreen = unchecked((byte)(sumGreen[maxIntensityBinIndex] / maxIntensityBinEntry));
					byte avgBlue = unchecked((byte)(sumBlue[maxIntensityBinIndex] / maxIntensityBinEntry));
					byte avgAlpha = unchecked((byte)(sumAlpha[maxIntensityBinIndex] / maxIntensityBinEntry));

					*dstPtr = ColorBgra.FromBgra(avgBlue, avgGreen, avgRed, avgAlpha);
					++dstPtr;
				}
			}

			dest.Invalidate();
		}
	}
}
