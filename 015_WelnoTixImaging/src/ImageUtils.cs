using System;

namespace WelnoTix.Imaging
{
	public static class ImageUtils
	{
		/// <summary>
		/// Rounds to the nearest whole value and limits it to 0..255.
		/// </summary>
		public static byte ClampToByte(double x)
		{
			if (x >= 255) return 255;
			if (x <= 0) return 0;
			return (byte)(x + 0.5);
		}
	}
}
