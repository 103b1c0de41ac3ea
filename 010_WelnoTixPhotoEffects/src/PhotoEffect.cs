/*
 * Base class for image effects. It holds the display metadata that subclasses set in their
 * constructors, the bitmaps being edited, and the WPF objects for shader rendering. Shader
 * subclasses call InitShader from Init; each later parameter change calls Update, then the
 * subclass Render, which sets shader values and calls RenderWithShader. Property changes are
 * reported through INotifyPropertyChanged. Thumbnail images are cached on disk and fetched on a
 * worker thread when missing.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using WelnoTix.Base;
using WelnoTix.Imaging;
using WelnoTix.Shaders;

namespace WelnoTix.PhotoEffects {
	public abstract class PhotoEffect : System.ComponentModel.INotifyPropertyChanged {

		public virtual void Render( PixBitmap dest ) { }

		public string EffectName {
			get { return s_EffectName; }
		}

		public string EffectDescription {
			get { return s_EffectDescription; }
		}

		public PhotoEffects EffectType {
			get { return e_EffectType; }
		}

		public EffectUIFlags EffectUIFlags {
			get { return e_EffectFlags; }
		}

		public string Thumbnail {
			get {
				// The path is built once and kept in s_ThumbNail; the folder is created first so
				// the later File.Create has somewhere to write.
				if (s_ThumbNail == null) {
					string s_CacheFolder = WelnoTixConfig.Instance.WorkingFolder + "Cache\\App Thumbs\\";
					if (!Directory.Exists(s_CacheFolder)) {
						Directory.CreateDirectory(s_CacheFolder);
					}
					// The cache name comes from the concrete type. For example,
					// WelnoTix.PhotoEffects.SharpenEffect becomes Sharpen.jpg.
					string s_FileName = GetType().ToString();
					s_FileName = s_FileName.Replace("WelnoTix.PhotoEffects.", "");
					s_FileName = s_FileName.Replace("Effect", "");
					s_ThumbNail = s_CacheFolder + s_FileName + ".jpg";
				}

				// While the file is missing the getter returns null and queues a download. Each
				// such get queues another one. When a download finishes, PropertyChanged for
				// Thumbnail makes bound views read the path again.
				if (!File.Exists(s_ThumbNail)) {
					ThreadPool.QueueUserWorkItem(new WaitCallback(GetEffectThumbNail));
					return null;
				} else {
					return s_ThumbNail;
				}
			}
		}

		public string CursorName {
			get { return s_CursorName; }
		}

		public BitmapSource PreviewBitmap {
			get {
				// Shader effects render into m_RTB, so it takes precedence over m_PreviewImage
				// once InitShader has run.
				if (m_RTB != null) {
					return m_RTB;
				}
				if (m_PreviewImage != null) {
					return m_PreviewImage.BmpSource;
				}
				else {
					return null;
				}
			}
		}

		public int HelpTopicID {
			get { return i_HelpTopicId; }
		}

		public double DefaultStrength {
			get { return d_DefaultStrength; }
		}

		public bool IsPremium {
			get { return b_IsPremium; }
		}

		public virtual void Init( PixBitmap original, PixBitmap previewDest )
		{
			m_Original = original;
			m_PreviewImage = previewDest;
			Update();
		}

		public virtual void InitBitmaps( PixBitmap original, PixBitmap previewDest )
		{
			m_Original = original;
			m_PreviewImage = previewDest;
		}

		protected virtual void Update()
		{
			Render( m_PreviewImage );
		}

		public virtual void Cancel()
		{
			// After these references are dropped, rendering needs a fresh Init.
			m_Effect = null;
			m_Rect = null;
			m_RTB = null;
			m_Original = null;
			m_PreviewImage = null;
			GC.Collect();
		}

		/// <summary>
		/// Runs on a thread pool thread, so PropertyChanged is raised there as well. Failures
		/// before File.Create, including a short response, are logged and leave no file, so a later
		/// Thumbnail read tries again.
		/// </summary>
		private void GetEffectThumbNail(object state) {
			try {
				string filename = Path.GetFileName(s_ThumbNail);
				HttpWebRequest Wr = (HttpWebRequest)HttpWebRequest.Create("http://www.thumbs-host.example/app_res/thumbnails/photo_effects/" + filename);
				Wr.Method = "GET";
				WebResponse Ws = Wr.GetResponse();
				System.IO.Stream stream = Ws.GetResponseStream();
				byte[] bytes = ReadResponseBytes(stream, Ws.ContentLength);
				stream.Close();

				System.IO.FileStream fs = System.IO.File.Create(s_ThumbNail);
				fs.Write(bytes, 0, bytes.Length);
				fs.Close();
				Ws.Close();
				this.OnPropertyChanged("Thumbnail");

			} catch (Exception ex) {
				WelnoTixConfig.Instance.LogError(ex);
			}
		}

		private void GetResponseComplete(IAsyncResult result) {
			HttpWebRequest Wr = result.AsyncState as HttpWebRequest;
			WebResponse Ws = Wr.EndGetResponse(result);
			System.IO.Stream stream = Ws.GetResponseStream();
			//Loop to read the bytes received by webResponse into chunks. 
			//  The loop is required if the stream does not contain all 
			//  of the data at the time of the read operation, such as a 
			//  very large data file or a file retrieved over a relatively slow Internet link.
			byte[] bytes = ReadResponseBytes(stream, Ws.ContentLength);
			stream.Close();
			System.IO.FileStream fs = System.IO.File.Create(s_ThumbNail);
			fs.Write(bytes, 0, bytes.Length);
			fs.Close();
			Ws.Close();
			this.OnPropertyChanged("Thumbnail");
			
		}

		/// <summary>
		/// Reads 8192-byte chunks until Read returns 0. A ContentLength of -1 (unknown) skips the
		/// length check. Example: a 20000-byte reply reads as 8192, 8192 and 3616 bytes; the total
		/// matches, so all 20000 are returned.
		/// </summary>
		private static byte[] ReadResponseBytes(Stream stream, long expectedLength) {
			using (MemoryStream ms = new MemoryStream()) {
				byte[] buffer = new byte[8192];
				int iByteCount;
				while ((iByteCount = stream.Read(buffer, 0, buffer.Length)) > 0) {
					ms.Write(buffer, 0, iByteCount);
				}
				if (expectedLength >= 0 && ms.Length != expectedLength) {
					throw new IOException("The response ended before the full content was received.");
				}
				return ms.ToArray();
			}
		}

		/// <summary>
		/// Order matters. The rectangle is sized to the original and given the image brush and the
		/// shader, then measured and arranged so it has a layout size before RenderTargetBitmap
		/// draws it. At 96 dpi one layout unit equals one pixel. Clearing m_PreviewImage makes the
		/// final Update render only into m_RTB.
		/// </summary>
		protected void InitShader<ShaderEffect>( PixBitmap original )where ShaderEffect: Effect, new()
		{
			m_Original = original;
			m_Effect = new ShaderEffect();
			m_Rect = new System.Windows.Shapes.Rectangle();
			m_Rect.BeginInit();
			m_Rect.Height = original.Height;
			m_Rect.Width = original.Width;
			m_Rect.Fill = new ImageBrush( original.BmpSource );
			m_Rect.Effect = m_Effect;
			m_Rect.EndInit();

			System.Windows.Size size = new System.Windows.Size( (double)original.Width, (double)original.Height );
			m_Rect.Measure( size );
			m_Rect.Arrange( new System.Windows.Rect( size ) );

			m_RTB = new RenderTargetBitmap(original.Width, original.Height, 96d, 96d, PixelFormats.Pbgra32);

			m_PreviewImage = null;
			Update();
		}

		protected void RenderWithShader(PixBitmap dest)
		{
			// The whole rectangle is rendered again on every call; when dest is null, as in the
			// preview path, work stops here.
			m_RTB.Render( m_Rect );
			if (dest != null) {
				// Copies dest.Width by dest.Height pixels from the top-left of the render, using
				// dest's stride, so dest must not be larger than the original.
				m_RTB.CopyPixels(new System.Windows.Int32Rect(0, 0, dest.Width, dest.Height), dest.Buffer, dest.BufferSize, dest.Stride);
				dest.Invalidate();
			}
		}

		#region INotifyPropertyChanged Members
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string propName) {
			// The local copy means a handler removed on another thread between the check and the
			// call cannot leave a null to invoke.
			System.ComponentModel.PropertyChangedEventHandler tmpEvent = PropertyChanged;
			System.ComponentModel.PropertyChangedEventArgs e = new System.ComponentModel.PropertyChangedEventArgs(propName);

			if (tmpEvent != null) {
				try {
					tmpEvent(this, e);
				} catch {
					// Dont care, someone unreg'd on another
					// thread probably
				}
			}
		}
		#endregion

		protected string s_EffectName = "Image Effect Base";
		protected string s_EffectDescription = "Image Effect Base";
		protected PhotoEffects e_EffectType;
		protected EffectUIFlags e_EffectFlags;
		protected string s_CursorName;
		protected PixBitmap m_Original;
		protected PixBitmap m_PreviewImage;
		protected string s_ThumbNail;
		protected int i_HelpTopicId;
		protected bool b_IsPremium;
		protected double d_DefaultStrength = 1d;

		protected System.Windows.Media.Effects.Effect m_Effect;
		protected System.Windows.Shapes.Rectangle m_Rect;
		protected RenderTargetBitmap m_RTB;
	}
}
