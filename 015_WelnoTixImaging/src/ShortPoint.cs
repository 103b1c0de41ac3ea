using System;
using System.Runtime.InteropServices;

namespace WelnoTix.Imaging
{
	/// <summary>
	/// A pixel position in two shorts; b0..b3 are the same four bytes, for packing.
	/// </summary>
	[StructLayout(LayoutKind.Explicit)]
	public struct ShortPoint : IEquatable<ShortPoint>
	{
		[FieldOffset(0)] public short X;
		[FieldOffset(2)] public short Y;
		[FieldOffset(0)] public byte b0;
		[FieldOffset(1)] public byte b1;
		[FieldOffset(2)] public byte b2;
		[FieldOffset(3)] public byte b3;

		public ShortPoint(short x, short y)
		{
			b0 = b1 = b2 = b3 = 0;
			X = x;
			Y = y;
		}

		public bool Equals(ShortPoint other)
		{
			return X == other.X && Y == other.Y;
		}

		public override bool Equals(object obj)
		{
			return obj is ShortPoint && Equals((ShortPoint)obj);
		}

		public override int GetHashCode()
		{
			return (X << 16) ^ (ushort)Y;
		}
	}
}
