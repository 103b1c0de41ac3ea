using System.Windows.Controls;
using WelnoTix.Imaging;

namespace WelnoTix.PhotoEffects
{
	/// <summary>
	/// Represents photo effects which transform resize the destination image
	/// with respect to the source.
	/// </summary>
	public abstract class ResizingPhotoEffect:PhotoEffect
	{
		/// <summary>
		/// Effects that change size render to a fresh BitmapSource that is assigned to an Image
		/// control, not into a PixBitmap of the same size.
		/// </summary>
		System.Windows.Controls.Image m_PreviewDestImgCtrl;
		public abstract System.Windows.Media.Imaging.BitmapSource Render();

		public void Init(PixBitmap original, Image previewDest)
		{
			// Passes a null preview bitmap, because the preview goes to the Image control instead.
			base.Init(original, null);
			m_PreviewDestImgCtrl = previewDest;
		}

        protected override void Update()
        {
            // After Cancel, or before Init, Update does nothing because this reference is null.
            if (m_PreviewDestImgCtrl != null)
            {
                m_PreviewDestImgCtrl.Source = Render();
            }
        }

        public override void Cancel()
        {
            // The control is cleared before the base cancel runs, so that any Update it triggers
            // will not render again.
            m_PreviewDestImgCtrl = null;
            base.Cancel();
        }
	}
}
