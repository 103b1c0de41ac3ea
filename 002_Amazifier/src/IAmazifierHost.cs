/*
 * Declares what an Amazifier host window offers to features. It exposes the edit engine, file
 * browser, assets, configuration and print window, and reports premium state, either overall or
 * for one asset. It also offers dialogs and entry points for going home, opening, searching,
 * editing and emailing photos, starting a feature, upgrading and showing the about box.
 */
using System.Windows.Media.Imaging;
using WelnoTix.Base;
using WelnoTix.FileBrowser;
using WelnoTix.AssetManager;
using WelnoTix.UIControls;
using WelnoTix.Printing;

namespace Amazifier
{
	public interface IAmazifierHost : IWelnoTixHost
	{
		PhotoEditEngine EditEngine { get; }
		FileBrowserControl FileBrowser { get; }
		AssetManager Assets { get; }
		WelnoTixConfig Config { get; }
		PrintControl PrintWindow { get; }
		bool IsPremium { get; }

		// Check if an asset is allowed
		bool ValidatePremium(PixAsset pa);

		// ShowMessage: typically used for "Are you Sure" kind of messages
		bool? ShowMessage(string title, string text, string yesBoxCaption, string noBoxCaption, string cancelBoxCaption);
		void GoHome();
		void OpenPhoto(string initService, FeatureInfo postOpenFeature);
		void PhotoWebSearch(string search);
		void EditPhoto(IPhoto p);
		void BeginFeature(string feat, object param);
		void SendEmailCard(BitmapSource bs);
		bool ShowUpgradeDialog(bool gotoPurchase);
		void ShowAbout();
	}
}
