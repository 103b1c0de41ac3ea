using System;
using System.Linq;
using System.Windows;
using WelnoTix.Imaging;

namespace WelnoTix.PhotoEffects {
	/// <summary>
	/// Simple abstract base class for point effects
	/// </summary>
	public abstract class SoftEdgedPointEffectBase : PhotoEffect, IPointEffect {
		/// <summary>
		/// Standard protected constructor for derived classes
		/// </summary>
		protected SoftEdgedPointEffectBase()
		{ }

		#region IPointEffect Members
		/// <summary>
		/// Gets or Sets the X coordinate of the point
		/// </summary>
		public double X {
			// X and Y are in pixels of the original. They have a lower bound but no upper one.
			// These setters only notify and do not re-render.
			get { return d_X; }
			set {
				if (value < 0.0) {
					throw new ArgumentOutOfRangeException("");
				}

				d_X = value;
				this.OnPropertyChanged("X");
			}
		}
		/// <summary>
		/// Gets or Sets the Y coordinate of the point
		/// </summary>
		public double Y {
			get { return this.d_Y; }
			set {
				if (value < 0) {
					throw new ArgumentOutOfRangeException("");
				}
				d_Y = value;
				this.OnPropertyChanged("Y");
			}
		}

		/// <summary>
		/// Gets or sets the radius of the effect
		/// </summary>
		public double Radius {
			get { return d_Radius; }
			set {
				// Zero is rejected, so the radius is always positive.
				if (value <= 0) {
					throw new ArgumentOutOfRangeException("");
				}
				d_Radius = value;
				this.OnPropertyChanged("Radius");
			}
		}

		/// <summary>
		/// Gets or sets the edge softness of the effect
		/// </summary>
		public double EdgeSoftness {
			get { return d_EdgeSoftness; }
			set {
				if (value < 0.0 || value > 1.0) {
					throw new ArgumentOutOfRangeException("");
				}
				d_EdgeSoftness = value;
				this.OnPropertyChanged("EdgeSoftness");
			}
		}
		#endregion

		/// <summary>
		/// For example, rad 32 and softness 0.5 give a slope of 16 and a hard edge of 16. The slope
		/// is kept at least 1 so that AplhaBlend never divides by zero.
		/// </summary>
		protected void CalcAlphaParams(int rad)
		{
			this.radius = rad;
			this.center = new Vector(this.radius, this.radius);
			this.slope = (int)(radius * this.d_EdgeSoftness);
			if (this.slope <= 1) {
				this.slope = 1;
			}
			this.hardEdge = (int)(this.radius - this.slope);
		}

		/// <summary>
		/// x and y are relative to the patch's top-left corner, because the centre is at (radius,
		/// radius). Returns 255 inside the hard edge, a linear ramp down to 0 across the slope, and
		/// 0 outside the radius.
		/// </summary>
		protected byte AplhaBlend(double x, double y)
		{
			//DistancePoint = TargetPoint - CenterPoint
			Vector dist = new Vector(x, y);
			Vector dp = dist - this.center;
			// The distance is truncated to whole pixels, so the ramp moves in integer steps.
			int dst = (int)Math.Abs(dp.Length);

			if (dst > this.radius) {
				return 0;
			} else if (dst > this.hardEdge) {
				return (byte)(((radius - dst) * 255) / this.slope);
			}
			return 255;
		}

		/// <summary>
		/// Clamps the radius so a circle at (X, Y) stays inside the original. For example, X 10 and
		/// Y 50 on a 100 by 100 image give a limit of 10.
		/// </summary>
		public int GetMaxRadius()
		{
			Int32 maxW = (Int32)(m_Original.Width - this.d_X);
			Int32 maxH = (Int32)(m_Original.Height - this.d_Y);
			Int32 mx = (Int32)Math.Min(Math.Min(this.d_X, this.d_Y), Math.Min(maxW, maxH));
			Int32 curRadius = (int)this.d_Radius;
			if (curRadius > mx) {
				curRadius = mx;
			}

			return curRadius;
		}

		/// <summary>
		/// Copies src, packed row by row at the width of rct, into rct inside dest. rct must lie
		/// within dest, because no bounds are checked.
		/// </summary>
		public unsafe void CopyRectOut(Int32Rect rct, ColorBgra* src, PixBitmap dest)
		{
			ColorBgra* pdest = (ColorBgra*)dest.Buffer;
			// The stride is in bytes, and dividing by 4 turns it into pixels for 4-byte BGRA.
			int pDstStep = dest.Stride / 4;

			for (int pattY = rct.Y; pattY < rct.Y + rct.Height; pattY++)
			for (int pattX = rct.X; pattX < rct.X + rct.Width; pattX++) {
					*(pdest + pattY * pDstStep + pattX) = *src++;
				}
			dest.Invalidate();
		}

		protected double d_X;
		protected double d_Y;
		protected double d_Radius = 32;
		protected Vector center = new Vector(double.NaN, double.NaN);
		protected double d_EdgeSoftness = 0.5;

		protected double slope;
		protected int hardEdge;
		protected int radius;
	}
}
