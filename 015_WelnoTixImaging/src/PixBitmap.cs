using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WelnoTix.Imaging
{
	/// <summary>
	/// A 32-bit premultiplied BGRA bitmap at 96 dpi whose pixels lie in one buffer, row after row,
	/// with a stride of width*4. BmpSource shows the buffer; call Invalidate after writing to it.
	/// A 0 by 0 bitmap has no buffer and no BmpSource.
	/// </summary>
	public class PixBitmap : IDisposable
	{
		private WriteableBitmap m_Bitmap;
		private int i_Width;
		private int i_Height;

		private PixBitmap(int w, int h)
		{
			i_Width = w;
			i_Height = h;
			if (w > 0 && h > 0)
			{
				m_Bitmap = new WriteableBitmap(w, h, 96d, 96d, PixelFormats.Pbgra32, null);
			}
		}

		public static PixBitmap Create(int w, int h)
		{
			return new PixBitmap(w, h);
		}

		public static PixBitmap Create(BitmapSource source)
		{
			if (source.Format != PixelFormats.Pbgra32)
			{
				source = new FormatConvertedBitmap(source, PixelFormats.Pbgra32, null, 0);
			}
			PixBitmap pb = new PixBitmap(source.PixelWidth, source.PixelHeight);
			if (pb.m_Bitmap != null)
			{
				source.CopyPixels(new Int32Rect(0, 0, pb.i_Width, pb.i_Height), pb.Buffer, pb.BufferSize, pb.Stride);
				pb.Invalidate();
			}
			return pb;
		}

		public int Width { get { return i_Width; } }
		public int Height { get { return i_Height; } }
		public int PixelWidth { get { return i_Width; } }
		public int PixelHeight { get { return i_Height; } }
		public int Stride { get { return i_Width * 4; } }
		public int BufferSize { get { return Stride * i_Height; } }

		public IntPtr Buffer
		{
			get { return m_Bitmap == null ? IntPtr.Zero : m_Bitmap.BackBuffer; }
		}

		public BitmapSource BmpSource
		{
			get { return m_Bitmap; }
		}

		/// <summary>
		/// Shows what was written to Buffer since the last call.
		/// </summary>
		public void Invalidate()
		{
			if (m_Bitmap == null) return;
			m_Bitmap.Lock();
			m_Bitmap.AddDirtyRect(new Int32Rect(0, 0, i_Width, i_Height));
			m_Bitmap.Unlock();
		}

		public void CopyPixels(Array pixels, int stride, int offset)
		{
			CopyPixels(new Int32Rect(0, 0, i_Width, i_Height), pixels, stride, offset);
		}

		public void CopyPixels(Int32Rect sourceRect, Array pixels, int stride, int offset)
		{
			m_Bitmap.CopyPixels(sourceRect, pixels, stride, offset);
		}

		public void CopyPixels(Int32Rect sourceRect, IntPtr buffer, int bufferSize, int stride)
		{
			m_Bitmap.CopyPixels(sourceRect, buffer, bufferSize, stride);
		}

		/// <summary>
		/// Fills every pixel with the value bgra (alpha in the high byte).
		/// </summary>
		public unsafe void Clear(uint bgra)
		{
			uint* p = (uint*)Buffer;
			for (int i = i_Width * i_Height; i > 0; --i)
			{
				*p++ = bgra;
			}
			Invalidate();
		}

		/// <summary>
		/// Inverts the colour channels and keeps alpha. The values are premultiplied, so each
		/// channel becomes alpha minus itself.
		/// </summary>
		public unsafe void Invert()
		{
			ColorBgra* p = (ColorBgra*)Buffer;
			for (int i = i_Width * i_Height; i > 0; --i, ++p)
			{
				p->B = (byte)(p->A - p->B);
				p->G = (byte)(p->A - p->G);
				p->R = (byte)(p->A - p->R);
			}
			Invalidate();
		}

		/// <summary>
		/// Makes opaque pixels clear and clear pixels opaque; the colour channels are scaled to
		/// the new alpha.
		/// </summary>
		public unsafe void InvertAlpha()
		{
			ColorBgra* p = (ColorBgra*)Buffer;
			for (int i = i_Width * i_Height; i > 0; --i, ++p)
			{
				int a = p->A;
				int na = 255 - a;
				if (a == 0)
				{
					p->Bgra = (uint)na << 24;
				}
				else
				{
					p->B = (byte)(p->B * na / a);
					p->G = (byte)(p->G * na / a);
					p->R = (byte)(p->R * na / a);
					p->A = (byte)na;
				}
			}
			Invalidate();
		}

		public void Dispose()
		{
			m_Bitmap = null;
			i_Width = 0;
			i_Height = 0;
		}
	}
}
