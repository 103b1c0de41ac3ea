using System;

namespace WelnoTix.Imaging.UnaryPixelOps
{
	/// <summary>
	/// Maps each of B, G and R linearly so that its value in low becomes 0 and its value in
	/// high becomes 255; alpha is kept. A channel whose high is not above its low is kept as it is.
	/// </summary>
	public class Level
	{
		private byte[][] ab_Map = { new byte[256], new byte[256], new byte[256] };

		public Level(ColorBgra low, ColorBgra high)
		{
			byte[] lo = { low.B, low.G, low.R };
			byte[] hi = { high.B, high.G, high.R };
			for (int c = 0; c < 3; ++c)
			{
				for (int v = 0; v < 256; ++v)
				{
					ab_Map[c][v] = hi[c] > lo[c] ? ImageUtils.ClampToByte((v - lo[c]) * 255.0 / (hi[c] - lo[c])) : (byte)v;
				}
			}
		}

		public unsafe void Apply(ColorBgra* dst, ColorBgra* src, int length)
		{
			for (int i = 0; i < length; ++i, ++src, ++dst)
			{
				dst->B = ab_Map[0][src->B];
				dst->G = ab_Map[1][src->G];
				dst->R = ab_Map[2][src->R];
				dst->A = src->A;
			}
		}
	}
}
