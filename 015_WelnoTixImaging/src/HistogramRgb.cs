using System;
using WelnoTix.Imaging.UnaryPixelOps;

namespace WelnoTix.Imaging
{
	/// <summary>
	/// Counts of the blue, green and red values (index 0, 1, 2) of an image.
	/// </summary>
	public class HistogramRgb
	{
		private long[][] al_Counts = { new long[256], new long[256], new long[256] };
		private long l_Total;

		public unsafe void UpdateHistogram(ColorBgra* ptr, int width, int height)
		{
			for (int i = 0; i < 3; ++i)
			{
				Array.Clear(al_Counts[i], 0, 256);
			}
			l_Total = (long)width * height;
			for (long i = 0; i < l_Total; ++i, ++ptr)
			{
				al_Counts[0][ptr->B]++;
				al_Counts[1][ptr->G]++;
				al_Counts[2][ptr->R]++;
			}
		}

		/// <summary>
		/// Stretches each channel so that its darkest and brightest 0.5% of pixels
		/// become 0 and 255.
		/// </summary>
		public Level MakeLevelsAuto()
		{
			byte[] lo = new byte[3];
			byte[] hi = new byte[3];
			long cut = l_Total / 200;
			for (int c = 0; c < 3; ++c)
			{
				long sum = 0;
				int l = 0;
				while (l < 255 && (sum += al_Counts[c][l]) <= cut) ++l;
				sum = 0;
				int h = 255;
				while (h > l && (sum += al_Counts[c][h]) <= cut) --h;
				lo[c] = (byte)l;
				hi[c] = (byte)h;
			}
			return new Level(ColorBgra.FromBgra(lo[0], lo[1], lo[2], 0), ColorBgra.FromBgra(hi[0], hi[1], hi[2], 255));
		}
	}
}
