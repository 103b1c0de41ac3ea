/*
 * Services a host gives the controls: auto-scrolling, opening and saving photos, loading by pix
 * URI, and activity progress.
 */
using WelnoTix.Base;

namespace WelnoTix.UIControls
{
	public interface IWelnoTixHost
	{
		AutoScrollManager AutoScrollMgr { get; }
		IPhoto OpenPhoto(string initService);
		IPhoto SavePhotoAs(string initService, IPhoto photo);
		void SavePhoto(IPhoto photo);
		IPhoto OpenPhotoFromPixURI(string pixUri);
		void ShowActivityProgress(object context);
		void HideActivityProgress();
	}
}
