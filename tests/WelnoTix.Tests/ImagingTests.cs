using System.Collections.Generic;
using WelnoTix.Imaging;
using WelnoTix.Imaging.UnaryPixelOps;
using Xunit;

namespace WelnoTix.Tests
{
	public class ImagingTests
	{
		[Theory]
		[InlineData(0xFF000000u, 0xFFFFFFFFu, 0, 0xFF000000u)]
		[InlineData(0xFF000000u, 0xFFFFFFFFu, 255, 0xFFFFFFFFu)]
		// A half-opaque dab on a clear surface: every channel, alpha too, goes half way.
		[InlineData(0x00000000u, 0xFF0000FFu, 128, 0x80000080u)]
		public void BlendMovesEveryChannelByAlpha(uint from, uint to, byte alpha, uint expected)
		{
			ColorBgra a = new ColorBgra();
			ColorBgra b = new ColorBgra();
			a.Bgra = from;
			b.Bgra = to;
			Assert.Equal(expected, ColorBgra.Blend(a, b, alpha).Bgra);
		}

		[Theory]
		[InlineData(0, 0, 0, 0)]
		[InlineData(255, 255, 255, 255)]
		[InlineData(0, 255, 0, 149)]
		[InlineData(255, 0, 0, 29)]
		public void IntensityWeighsGreenMost(byte b, byte g, byte r, byte expected)
		{
			ColorBgra c = ColorBgra.FromBgra(b, g, r, 255);
			Assert.Equal(expected, c.GetIntensityByte());
			Assert.InRange(c.GetIntensity() * 255, expected, expected + 1);
		}

		[Theory]
		[InlineData(0, 0, 255, 0)]
		[InlineData(0, 255, 0, 120)]
		[InlineData(90, 200, 12, 144.89)]
		[InlineData(128, 128, 128, 0)]
		[InlineData(200, 20, 40, 246.67)]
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
		// A dull image is stretched to the full range.
		[InlineData(100, 150, false, 0, 255)]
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

		[Theory]
		[InlineData(-5.0, 0)]
		[InlineData(0.0, 0)]
		[InlineData(127.4, 127)]
		[InlineData(254.6, 255)]
		[InlineData(300.0, 255)]
		public void ClampToByteRoundsAndLimits(double x, byte expected)
		{
			Assert.Equal(expected, ImageUtils.ClampToByte(x));
		}

		[Fact]
		public void ShortPointUnpackedFromBytesFindsItsKey()
		{
			Dictionary<ShortPoint, int> points = new Dictionary<ShortPoint, int>();
			ShortPoint p = new ShortPoint(3, -7);
			points[p] = 1;

			ShortPoint unpacked = new ShortPoint();
			unpacked.b0 = p.b0;
			unpacked.b1 = p.b1;
			unpacked.b2 = p.b2;
			unpacked.b3 = p.b3;

			Assert.True(points.ContainsKey(unpacked));
			Assert.False(points.ContainsKey(new ShortPoint(-7, 3)));
		}
	}
}
