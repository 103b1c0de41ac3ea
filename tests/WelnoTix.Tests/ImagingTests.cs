using WelnoTix.Imaging;
using WelnoTix.Imaging.UnaryPixelOps;
using Xunit;

namespace WelnoTix.Tests
{
	public class ImagingTests
	{
		[Theory]
		// Red the largest, light (lightness over one half)
		[InlineData(200, 220, 255, 21.82)]
		// Green the largest, lightness one half
		[InlineData(0, 255, 0, 120)]
		// Blue the largest
		[InlineData(200, 20, 40, 246.67)]
		// Grey
		[InlineData(128, 128, 128, 0)]
		public void HslRoundTripKeepsTheColour(byte b, byte g, byte r, double hue)
		{
			ColorBgra c = ColorBgra.FromBgra(b, g, r, 255);
			Assert.Equal(hue, c.Hue, 2);
			ColorBgra back = ColorBgra.FromBgra(0, 0, 0, 77);
			back.FromHSL(c.Hue, c.Saturation, c.Lightness);
			Assert.Equal(c.B, back.B);
			Assert.Equal(c.G, back.G);
			Assert.Equal(c.R, back.R);
			Assert.Equal(77, back.A);
		}

		[Theory]
		// One dark speck among 1000 pixels does not hold the stretch back.
		[InlineData(100, 150, true, 0, 255)]
		// A flat image has nothing to stretch and stays as it is.
		[InlineData(120, 120, false, 120, 120)]
		public unsafe void AutoLevelsStretchEachChannel(int lo, int hi, bool speck, int expectedLo, int expectedHi)
		{
			const int n = 1000;
			ColorBgra[] src = new ColorBgra[n];
			ColorBgra[] dst = new ColorBgra[n];
			for (int i = 0; i < n; ++i)
			{
				byte v = (byte)(lo + (hi - lo) * i / (n - 1));
				src[i] = ColorBgra.FromBgra(v, v, v, 255);
			}
			if (speck)
			{
				src[n / 2] = ColorBgra.FromBgra(0, 0, 0, 255);
			}
			fixed (ColorBgra* s = src, d = dst)
			{
				HistogramRgb histogram = new HistogramRgb();
				histogram.UpdateHistogram(s, 50, 20);
				Level level = histogram.MakeLevelsAuto();
				level.Apply(d, s, n);
			}
			Assert.Equal(expectedLo, dst[0].B);
			Assert.Equal(expectedHi, dst[n - 1].R);
			Assert.Equal(255, dst[n - 1].A);
		}
	}
}
