/*
 * Enumerates asset categories with explicit integer values, so each category keeps a fixed number
 * wherever it is stored or compared.
 */
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Controls;

namespace WelnoTix.AssetManager
{
    public enum PixAssetType
    {
        Celebrities = 0,
        DemoPhotos = 1,
        GradientBrushAsset = 2,
        PhotoFrames = 3,
        PremiumUpgradePanels = 4,
        Seals = 5,
        Stencils = 6,
        Stickers = 7,
        HelpPanels = 8,
        PhotoMontages = 9,
        PrintTemplates = 10,
        Ads = 11,
        CollageBackgrounds = 12,
        ThreeDBackgrounds = 13,
        /// <summary>
        /// Unknown holds 14, the value after every named category.
        /// </summary>
        Unknown = 14
      }  
}
