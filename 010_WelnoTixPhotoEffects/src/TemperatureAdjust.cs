/*
 * Temperature adjustment done on the CPU. Init snapshots the original's pixels into srcBuf, and
 * Cancel drops that snapshot. Render reads the snapshot and scales either red and green or blue
 * and green of each pixel into the destination. 7000 is the neutral point.
 */
using System;
using System.Windows.Media.Imaging;
using WelnoTix.Base;
using WelnoTix.Imaging;

namespace WelnoTix.PhotoEffects
{
	public class TemperatureAdjust : PhotoEffect
	{
		private byte[] srcBuf = null;
		private int i_Temperature = 7000;

		public TemperatureAdjust()
		{
			s_EffectName = "Temperature Adjust";
			s_EffectDescription = "Adjust the Temperature of Image";
			e_EffectFlags = WelnoTix.PhotoEffects.EffectUIFlags.ShouldProvideBrushableOverlay;
			e_EffectType = PhotoEffects.TemperatureAdjust;
		}

		[EffectParameterAttribute(0, 5500, 8500, 7000, EffectParameterDisplayOpts.None, 
			"Temperature", "")]
		public int Temperature
		{
			get
			{
				return i_Temperature;
			}
			set
			{
				if(value < 5500 || value > 8500) throw new ArgumentOutOfRangeException();

				i_Temperature = (int)value;

				OnPropertyChanged("Temperature");
				Update();
			}
		}

		public override void Init(PixBitmap original, PixBitmap previewDest)
		{
			BitmapSource source = original.BmpSource;

			srcBuf = new byte[source.PixelHeight * source.PixelWidth * 4];
			source.CopyPixels(srcBuf, source.PixelWidth * 4, 0);
			
			base.Init(original, previewDest);
		}

		public override void Cancel()
		{
			srcBuf = null;
			base.Cancel();
		}

		public override unsafe void Render(PixBitmap dest)
		{
			if(m_Original == null || dest == null) return;
			BitmapSource source = m_Original.BmpSource;

			// srcBuf is filled in Init, so Render needs Init first. The loops write
			// PixelWidth*PixelHeight pixels, so dest must be at least the original's size.
			fixed(byte* src0 = srcBuf)
			{
				ColorBgra* srcPtr = (ColorBgra*)src0;
				ColorBgra* dstPtr = (ColorBgra*)(void*)dest.Buffer;

				// Settings above 7000 dim red by adj*0.0002 and green by adj*0.00005. At 8500, adj
				// is 1500, so red keeps 70% and green 92.5%, with blue and alpha copied unchanged.
				int adj = i_Temperature - 7000;

				if(adj > 0)
				{
					for(int y = 0; y < source.PixelHeight; ++y)
					{
						for(int x = 0; x < source.PixelWidth; ++x)
						{
							ColorBgra cur = *srcPtr++;
							ColorBgra newColor = new ColorBgra();

							newColor.R = (byte) ((double)cur.R * (1.0 - (double)adj * 2.0 * 0.0001));
							newColor.G = (byte) ((double)cur.G * (1.0 - (double)adj * 0.5 * 0.0001));
							newColor.B = cur.B;
							newColor.A = cur.A;


							*dstPtr++ = newColor;
						}
					}
				}
				else
				{
					// Settings at or below 7000 dim blue by adj*0.0003 instead. At 5500 blue keeps
					// 55% and green 92.5%. At exactly 7000 adj is 0, so the pixels are copied
					// unchanged.
					adj = -adj;
					for(int y = 0; y < source.PixelHeight; ++y)
					{
						for(int x = 0; x < source.PixelWidth; ++x)
						{
							ColorBgra cur = *srcPtr++;
							ColorBgra newColor = new ColorBgra();

							newColor.B = (byte) ((double)cur.B * (1.0 - (double)adj * 0.0003));
							newColor.G = (byte) ((double)cur.G * (1.0 - (double)adj * 0.5 * 0.0001));
							newColor.R = cur.R;
							newColor.A = cur.A;


							*dstPtr++ = newColor;
						}
					}
				}
			}
			dest.Invalidate();
		}
	}
}
