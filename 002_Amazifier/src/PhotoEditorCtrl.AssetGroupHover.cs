using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Resources;
using System.Windows.Media.Animation;
using Amazifier.Properties;
using AM=WelnoTix.AssetManager;
using WelnoTix.Base;
using WelnoTix.Imaging;
using WelnoTix.PhotoEffect;
using WelnoTix.ShaderEffects;
using System.Windows.Media.Effects;
using Artefact;
using WelnoTix.DataConverters;
using WelnoTix.Printing;
using System.Windows.Controls.Primitives;
using System.ComponentModel;

namespace Amazifier
{
    public partial class PhotoEditorCtrl : UserControl, INotifyPropertyChanged, IPixElementHost
    {
        /// <summary>
        /// Values mirror the editing tools offered by this control; None means no tool is active.
        /// </summary>
        private enum FunctionalState
        {
            None = 0,
            Rotate = 1,
            Crop = 2,
            Resize = 3,
            Scribble = 4,
            Exposure = 5,
            Touchup = 6,
            Sticker = 7,
            TextSeal = 8,
            Frame = 9,
            Effect = 10,
            FamousMe = 11,
            Celebs = 12,
        }

        private void AssetGrpTmplBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            // prevent hijacking the mouse enter event.  Explanation:
            //==========
            // Microsoft's listbox "virtualization" code prevents the UI elements of assets
            // from being actually created until they're needed. That triggers unhandled 
            // events such as MouseEnter.
            //
            // We set the mouse start/end events at the listbox level, but in order to do some
            // fancy animation of the stuff that's already loaded, we need to also place code here.
            //==========

            Border b = sender as Border;
            // Assumes every Border using this handler is templated for an asset group thumbnail.
            // Any other DataContext makes ag null and the next line throws.
            AM.AssetGroupThumbnailVM ag = b.DataContext as AM.AssetGroupThumbnailVM;
            InfoLabel.Content = ag.AssetGroup.Name;
            // Leaving the event unhandled lets the listbox-level enter/leave handlers still see it
            // after this one updates the label.
            e.Handled = false;
        }

        private void AssetGrpTmplBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            // prevent hijacking the mouse leave event. 
            // See AssetGrpTmplBorder_MouseEnter for explanation
            e.Handled = false;
        }
    }
}
