using System;
using System.Windows;
using WelnoTix.Base;
using WelnoTix.Imaging;

namespace WelnoTix.PhotoEffects
{
	/// <summary>
	/// Blends a Gaussian-blurred copy of the square under the brush back over the original,
	/// weighted by the soft-edged mask from the base class.
	/// </summary>
	public class FixBlemishes : SoftEdgedPointEffectBase
	{
		private int d_Amount = 5;
		/// <summary>
		/// Blur radius in pixels, used as the kernel radius. Zero gives a single-tap kernel;
		/// negative values throw.
		/// </summary>
		public int Amount 
		{ 
			get 
			{ 
				return d_Amount;
			} 

			set 
			{ 
				if(value < 0) throw new ArgumentOutOfRangeException("");

				d_Amount = value;

				OnPropertyChanged("Amount");
			} 
		}

		/// <summary>
		/// Builds a symmetric integer tent of length 2*amount+1 that rises linearly to the centre.
		/// For amount 2 the result is {16, 32, 48, 32, 16}.
		/// </summary>
		public static int[] CreateGaussianBlurRow(int amount)
		{
			int length = 1 + amount*2;
			int[] rv = new int[length];

			for(int i = 0; i <= amount; ++i)
			{
				rv[i] = 16 * (i + 1);
				rv[rv.Length - i - 1] = rv[i];
			}
			return rv;
		}

		public override unsafe void Render(PixBitmap dest)
		{
			int radius = GetMaxRadius();

			// A radius below 1 leaves dest untouched.
			if(radius < 1)
				return;

			// Sets up the mask parameters for this radius before the AplhaBlend calls below.
			CalcAlphaParams(radius);

			// The work area is a square 2*radius on a side, centred on the brush point.
			int w = 2*radius;
			int h = 2*radius;
			int[] srcInt = new int[w*h];
			int[] tmpInt = new int[w*h];

			var src = new System.Windows.Int32Rect((int)(d_X - radius), 
				(int)(d_Y - radius), w, h);

			// The stride is w*4 bytes because each pixel is one four-byte int.
			m_Original.CopyPixels(src, srcInt, w*4, 0);

			fixed(int* src0 = srcInt, tmp0 = tmpInt)
			{
				WelnoTix.Imaging.ColorBgra* srcPtr = (WelnoTix.Imaging.ColorBgra*)src0;
				WelnoTix.Imaging.ColorBgra* tmpPtr = (WelnoTix.Imaging.ColorBgra*)tmp0;
				// After this call tmpInt holds the blurred square. The loop below overwrites it in
				// place with the blend, so the blur has to finish first.
				ApplyGaussianBlurEffect(d_Amount, srcPtr, tmpPtr, w, h);

				for(int y = 0; y < h; ++y)
				{
					for(int x = 0; x < w; ++x)
					{
						WelnoTix.Imaging.ColorBgra sourceColor = *srcPtr++;
						WelnoTix.Imaging.ColorBgra blurriedColor = *tmpPtr;
						WelnoTix.Imaging.ColorBgra modifiedColor = WelnoTix.Imaging.ColorBgra.Blend(
							sourceColor, blurriedColor, AplhaBlend(x, y));
						*tmpPtr++ = modifiedColor;
					}
				}
				CopyRectOut(src, (WelnoTix.Imaging.ColorBgra*)tmp0, dest);
			}
		}

		private unsafe void MemSetZero(int* loc, int len)
		{
			MemSet(loc, len, 0);
		}

		private unsafe void MemSet(int* loc, int len, int val)
		{
			for(int i = 0; i < val; ++i)
			{
				*(loc) = val;
			}
		}

		/// <summary>
		/// Rolling blur. Each of the kernelLen slots holds one column's vertical sum, weighted by
		/// the kernel and the alpha. Each output pixel weights these slots again with the kernel
		/// horizontally. Columns outside the image contribute nothing.
		/// </summary>
		private unsafe void ApplyGaussianBlurEffect(int radius, WelnoTix.Imaging.ColorBgra* srcePtr, WelnoTix.Imaging.ColorBgra* destiPrt, int width, int height)
		{
			int kernelRadius = radius;
			int[] kernel = CreateGaussianBlurRow(kernelRadius);
			int kernelLen = kernel.Length;

			// Six long arrays of kernelLen entries share one stackalloc block, which is 48 bytes
			// per tap. For Amount 5 that is 11 taps and 528 bytes, and it grows linearly with
			// Amount.
			int padd = sizeof(long)*kernelLen;
			int stackAlloc = padd*6;
			byte* memPtr = stackalloc byte[stackAlloc];
			byte* ptr = memPtr;

			long* kernelWeights = (long*)ptr;
			ptr += padd;
			long* blues = (long*)ptr;
			ptr += padd;
			long* greens = (long*)ptr;
			ptr += padd;
			long* reds = (long*)ptr;
			ptr += padd;
			long* alphas = (long*)ptr;
			ptr += padd;
			long* alphasfr = (long*)ptr;
			ptr += padd;

			if(height >= 1 && width >= 1)
			{
				for(int y = 0; y< height; ++y)
				{
					//initialize all rolling sums to zero
					MemSetZero((int*)memPtr, stackAlloc);

					long sumBy = 0;
					long sumFr = 0;
					long sumA = 0;
					long sumB = 0;
					long sumR = 0;
					long sumG = 0;


					WelnoTix.Imaging.ColorBgra* destPtr = destiPrt + y*width;
					// Primes the window for the first pixel of the row. Slot i covers x = i -
					// kernelRadius, so with radius 2 the first two slots lie left of the image and
					// stay zero.
					for(int i = 0; i < kernelLen; ++i)
					{
						int x = i - kernelRadius;

						// init the values for our phantom pixel
						kernelWeights[i] = 0;
						blues[i] = 0;
						greens[i] = 0;
						reds[i] = 0;
						alphas[i] = 0;
						alphasfr[i] = 0;

						if(x >= 0 && x < width)
						{
							for(int j = 0; j < kernelLen; ++j)
							{
								int yy = y + j - kernelRadius;

								if(yy >= 0 && yy < height)
								{
									WelnoTix.Imaging.ColorBgra neighborPixel = (srcePtr + x)[yy*width];
									int weight = kernel[j];
									//accumulate kernel weights for this pixel
									kernelWeights[i] += weight;

									//get the alpha for this pixel
									//add one to it if it was saturated, to be able to
									//divide by 256 -- aka (1 byte lsr) to
									//recover 255 for full saturation (256 for the pixel would
									//wreath havoc with our assumption that 255 is max
									//the weight comes in handy now, since we need it to 
									//get the weighted alpha
									weight *= neighborPixel.A + (neighborPixel.A >> 7);

									//the weighted alpha
									alphasfr[i] += weight;

									//now remove the alpha from the weight because we
									//don't want the final pixel scaled up by its alpha
									//since we will be dividing color by alpha at the end
									//to get its real value.
									weight >>= 8;

									//accumulate the alpha
									alphas[i] += weight*neighborPixel.A;

									//acumulate the color weighted by alpha
									blues[i] += weight*neighborPixel.B;
									greens[i] += weight*neighborPixel.G;
									reds[i] += weight*neighborPixel.R;
								}
							}
							int kw = kernel[i];
							sumBy += kw*kernelWeights[i];
							sumFr += kw*alphasfr[i];
							sumA += kw*alphas[i];
							sumB += kw*blues[i];
							sumG += kw*greens[i];
							sumR += kw*reds[i];
						}
					}
					// Scales the alpha-weighted total back down by the 8 bits that were multiplied
					// in with the alpha.
					sumFr = sumFr >> 8;
					double alpha = 0;
					double red = 0;
					double green = 0;
					double blue = 0;

					// A window with no weight, or with only transparent contributions, yields
					// transparent black instead of a division by zero.
					if (sumBy == 0 || sumFr == 0)
					{
						(*destPtr).Bgra = 0;
					}
					else
					{
						alpha = sumA/sumBy;
						red = sumB/sumFr;
						green = sumG/sumFr;
						blue = sumR/sumFr;
						(*destPtr).Bgra = WelnoTix.Imaging.ColorBgra.BgraToUInt32((int)red, (int)green, (int)blue, (int)alpha);
					}

					// To slide the window one pixel right, each slot shifts down by one and only
					// the new rightmost column is sampled.
					++destPtr;
					//loop through the rest of the pixels for this particular y value
					for(int x = 1; x < width; ++x)
					{
						//move all averages up one
						for(int k = 0; k < kernelLen - 1; ++k)
						{
							kernelWeights[k] = kernelWeights[k + 1];
							blues[k] = blues[k + 1];
							greens[k] = greens[k + 1];
							reds[k] = reds[k + 1];
							alphas[k] = alphas[k + 1];
							alphasfr[k] = alphasfr[k + 1];
						}

						sumBy = 0;
						sumFr = 0;
						sumA = 0;
						sumB = 0;
						sumR = 0;
						sumG = 0;

						// add up all but the last value in the average

						for(int k = 0; k < kernelLen - 1; ++k)
						{
							long kw = kernel[k];
							sumBy += kw*kernelWeights[k];
							sumFr += kw*alphasfr[k];
							sumA += kw*alphas[k];
							sumB += kw*blues[k];
							sumG += kw*greens[k];
							sumR += kw*reds[k];
						}

						int i = kernelLen - 1;

						// init the values for our phantom pixel
						kernelWeights[i] = 0;
						blues[i] = 0;
						greens[i] = 0;
						reds[i] = 0;
						alphas[i] = 0;
						alphasfr[i] = 0;

						// The entering column lies kernelRadius pixels to the right of x.
						int phantomX = x + i - kernelRadius;

						if(phantomX >= 0 && phantomX < width)
						{
							for(int j = 0; j < kernelLen; ++j)
							{
								int yy = y + j - kernelRadius;

								if(yy >= 0 && yy < height)
								{
									WelnoTix.Imaging.ColorBgra neighborPixel = (srcePtr + phantomX)[yy*width];
									int weight = kernel[j];
									kernelWeights[i] += weight;
									weight *= neighborPixel.A + (neighborPixel.A >> 7);
									alphasfr[i] += weight;
									weight >>= 8;
									alphas[i] += weight*neighborPixel.A;
									blues[i] += weight*neighborPixel.B;
									greens[i] += weight*neighborPixel.G;
									reds[i] += weight*neighborPixel.R;
								}
							}
							int kw = kernel[i];
							sumBy += kw*kernelWeights[i];
							sumFr += kw*alphasfr[i];
							sumA += kw*alphas[i];
							sumB += kw*blues[i];
							sumG += kw*greens[i];
							sumR += kw*reds[i];
						}
						sumFr = sumFr >> 8;
						//final pixel value
						alpha = 0;
						red = 0;
						green = 0;
						blue = 0;

						if (sumBy == 0 || sumFr == 0)
						{
							(*destPtr).Bgra = 0;
						}
						else
						{
							alpha = sumA/sumBy;
							red = sumB/sumFr;
							green = sumG/sumFr;
							blue = sumR/sumFr;
							(*destPtr).Bgra = WelnoTix.Imaging.ColorBgra.BgraToUInt32((int)red, (int)green, (int)blue, (int)alpha);
						}
						++destPtr;
					}
				}
			}
		}
	}
}
