/*
 * Drives the overlay asset panels of the photo editor: stickers, text seals, celebrities, and the
 * hover preview for photo frame groups. Hovering a group template previews that group's items in
 * its display panel, and leaving falls back to the list's selected group. Picking an item calls
 * Host.ValidatePremium. If the item's content is not loaded yet, it is downloaded and the
 * completion is marshalled through Dispatcher.Invoke before being routed by asset type; otherwise
 * a PixElement is created at once. When an adjust panel's DataContext changes, its controls are
 * loaded from the bound element, and slider, toggle and picker handlers write back to it while
 * setting m_PixElementUndoState.CommitUndoData.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.ComponentModel;
using WelnoTix.Base;
using WelnoTix.UIControls;
using WelnoTix.FileBrowser;
using WelnoTix.AssetManager;
using WelnoTix.Shaders;
using WelnoTix.Imaging;
using WelnoTix.PhotoEffects;
using WelnoTix.Printing;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Windows.Data;
using Artefact.Animation;
using WelnoTix.DataConverters;

namespace Amazifier
{
    public partial class PhotoEditorCtrl : UserControl, INotifyPropertyChanged, IPixElementHost
    {
        #region Assets

        /// <summary>
        /// Passes false so the display panel shows the hovered group itself, while the list's
        /// selection stays as it was.
        /// </summary>
        void AssetGrpTmplBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            SetGroupDisplayDatacontext(((FrameworkElement)sender).DataContext as PixAssetGroup, false);
        }

        /// <summary>
        /// Passes true so the display panel goes back to the group list's current SelectedItem,
        /// which undoes the hover preview.
        /// </summary>
        void AssetGrpTmplBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            SetGroupDisplayDatacontext(((FrameworkElement)sender).DataContext as PixAssetGroup, true);
        }

        /// <summary>
        /// With bSelected true the group comes from the SelectedItem of the list for that asset
        /// type, which may be null and then clears the panel; with false it comes from pag. A null
        /// pag, or one of none of the four group types, changes nothing.
        /// </summary>
        private void SetGroupDisplayDatacontext(PixAssetGroup pag, bool bSelected)
        {
            if (pag == null)
                return;

            if (pag is StickerGroup)
                SetStickerGroupDisplayContext(bSelected ? ListStickerGroups.SelectedItem as StickerGroup : pag as StickerGroup);
            else if (pag is TextSealGroup)
                SetTextSealsDisplayContext(bSelected ? TextSealGroupsDisplay.SelectedItem as TextSealGroup : pag as TextSealGroup);
            else if (pag is FrameGroup)
                SetPhotoFramesDisplayContext(bSelected ? PhotoFrameGroupsDisplay.SelectedItem as FrameGroup : pag as FrameGroup);
            else if (pag is CelebrityGroup)
                SetCelebGroupDisplayContext(bSelected ? CelebGroupsDisplay.SelectedItem as CelebrityGroup : pag as CelebrityGroup);
        }

        /// <summary>
        /// Subscribes to ActionComplete before starting the download so the completion is not
        /// missed. Host must be a WindowHost, or the cast throws once the download has been
        /// started.
        /// </summary>
        private void BeginDownloadAsset(PixAsset pa)
        {
            WelnoTixConfig.Instance.WriteLog("BeginDownloadAsset() - Called from client");
            pa.ActionComplete += new Action<IActivityReporter>(AssetDownloadComplete);
            pa.DownloadAsset(false);
            ((WindowHost)Host).ShowActivityProgress(pa);
        }

        /// <summary>
        /// Removing a freshly constructed delegate still detaches the handler, because delegate
        /// equality compares target and method. This stops repeated downloads of the same asset
        /// from piling up handlers.
        /// </summary>
        private void AssetDownloadComplete(IActivityReporter sender)
        {
            PixAsset pa = sender as PixAsset;
            if (pa != null)
                pa.ActionComplete -= new Action<IActivityReporter>(AssetDownloadComplete);

            // Dispatcher.Invoke runs the continuation synchronously on the control's dispatcher
            // thread. A sender that is not a PixAsset still gets here, so the progress display is
            // always hidden.
            Dispatcher.Invoke(new Action<IActivityReporter>(InvokeAssetDownloadComplete), sender);
        }

        /// <summary>
        /// Routes by runtime type: frames are previewed, stickers, text seals and celebrities
        /// become new elements, and stencils go to SetupStencil. Any other type only hides the
        /// progress display.
        /// </summary>
        private void InvokeAssetDownloadComplete(IActivityReporter sender)
        {
            ((WindowHost)Host).HideActivityProgress();
            if (sender is PhotoFrame)
            {
                PreviewFrame(sender as PhotoFrame);
            }
            else if (sender is Sticker || sender is TextSeal || sender is Celebrity)
            {
                CreatePixElement(sender as PixAsset, null);
            }
            else if (sender is Stencil)
            {
                SetupStencil(sender as Stencil);
            }
        }
        #endregion
        #region Sticker


        /// <summary>
        /// Clearing SelectedItem further down raises this handler again with a null item, and the
        /// type test returns on that. The same sticker can then be picked a second time.
        /// </summary>
        private void StickerGroupListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(StickerGroupListBox.SelectedItem is Sticker))
                return;

            Sticker sticker = StickerGroupListBox.SelectedItem as Sticker;
            if (sticker == null)
                return;

            // If CheckUnCommittedChanges returns false, the selection is left as it is and nothing
            // is created.
            if (!CheckUnCommittedChanges())
                return;

            StickerGroupListBox.SelectedItem = null;

            // ValidatePremium runs before both branches, and this method does not use its result.
            Host.ValidatePremium(sticker);
            // A null StickerXaml means the content is not loaded yet. The download path creates
            // the element later, in InvokeAssetDownloadComplete.
            if (sticker.StickerXaml == null)
            {
                BeginDownloadAsset(sticker);
            }
            else
            {
                CreatePixElement(sticker, null);
            }
        }

        private void SetStickerGroupDisplayContext(StickerGroup context)
        {
            StickerGroupDisplay.DataContext = context;
        }

        /// <summary>
        /// Clearing the group selection raises ListStickerGroups_SelectionChanged, which empties
        /// StickerGroupDisplay before the menu is faded.
        /// </summary>
        private void btnStickersClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ListStickerGroups.SelectedItem = null;
            StickersMenu.AutoAlphaCollapsedTo(0, 0, null, 0);
        }

        private void ListStickerGroups_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            SetStickerGroupDisplayContext(ListStickerGroups.SelectedItem as StickerGroup);
        }

        private void btnStickerGroupClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ListStickerGroups.SelectedItem = null;
        }

        private void BtnStickerGroupsScrollLeft_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // A negative amount scrolls left and a positive one right, by 120 per click.
            m_AutoScrollMgr.ManualScroll(ListStickerGroups, -120, true);
        }

        private void BtnStickerGroupsScrollRight_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            m_AutoScrollMgr.ManualScroll(ListStickerGroups, 120, true);
        }

        /// <summary>
        /// Restores the display after hovering over group templates, as SetGroupDisplayDatacontext
        /// does with bSelected true.
        /// </summary>
        private void ListStickerGroups_MouseLeave(object sender, MouseEventArgs e)
        {
            SetStickerGroupDisplayContext(ListStickerGroups.SelectedItem as StickerGroup);
        }

        private void StickerShadowSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The commit flag is set even when no sticker is bound to the adjust panel.
            if (m_PixElementUndoState != null)
                m_PixElementUndoState.CommitUndoData = true;

            StickerElement pe = StickerAdjustPnl.DataContext as StickerElement;
            if (pe == null)
                return;


            // A value of 0 removes the effect completely. Any other value drives both depth and
            // blur, so 5 gives ShadowDepth 5 and BlurRadius 5.
            if (StickerShadowSlider.Value == 0d)
                pe.Effect = null;
            else
            {
                if (pe.Effect == null)
                    pe.Effect = new System.Windows.Media.Effects.DropShadowEffect();

                // The cast expects any existing Effect on the element to be a DropShadowEffect.
                System.Windows.Media.Effects.DropShadowEffect ds = (System.Windows.Media.Effects.DropShadowEffect)pe.Effect;

                ds.ShadowDepth = this.StickerShadowSlider.Value;
                ds.BlurRadius = this.StickerShadowSlider.Value;
            }

        }

        /// <summary>
        /// Loads the panel from the newly bound sticker. When the new value differs, setting the
        /// slider raises StickerShadowSlider_ValueChanged, which writes it back into ShadowDepth
        /// and BlurRadius and sets the commit flag.
        /// </summary>
        private void StickerAdjustPnl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            StickerElement pe = StickerAdjustPnl.DataContext as StickerElement;
            if (pe == null)
                return;

            System.Windows.Media.Effects.DropShadowEffect ds = pe.Effect as System.Windows.Media.Effects.DropShadowEffect;
            if (ds != null)
            {
                StickerShadowSlider.Value = ds.ShadowDepth;
            }
            else
            {
                StickerShadowSlider.Value = 0;
            }

            // The flip is a scale on the element itself (StickerFlipToggle), not on its content.
            ScaleTransform st = WelnoTix.Base.Utils.GetTransform<ScaleTransform>(pe.RenderTransform);
            // A toggle is checked only when the scale is exactly -1; any other scale, or no
            // ScaleTransform at all, leaves it unchecked.
            StickerToggleFlipHoriz.IsChecked = st != null && st.ScaleX == -1;
            StickerToggleFlipVert.IsChecked = st != null && st.ScaleY == -1;

        }

        /// <summary>
        /// The commit flag is set before the branch, so every button in this group marks the undo
        /// data.
        /// </summary>
        private void StickerActionBtn_Click(object sender, RoutedEventArgs e)
        {
            if (m_PixElementUndoState != null)
                m_PixElementUndoState.CommitUndoData = true;

            if (sender == StickerDeleteBtn)
            {
                DeletePixElement(this.CurrentPixElement, true);
            }
            else if (sender == StickerResetBtn)
            {
                // These are the slider defaults: hue 0, saturation 1, brightness 1, shadow 0,
                // transparency 1. Setting a slider raises its ValueChanged handler, and that
                // handler applies the value to the element.
                this.StickerHueSlider.Value = 0;
                this.StickerSaturationSlider.Value = 1;
                this.StickerBrightnessSlider.Value = 1;
                this.StickerShadowSlider.Value = 0;
                this.StickerTransparencySlider.Value = 1;
                this.StickerToggleFlipVert.IsChecked = false;
                this.StickerToggleFlipHoriz.IsChecked = false;
                // Any exception raised while resetting the content's Stretch to Uniform is
                // swallowed, so the reset still completes.
                try
                {
                    StickerElement se = this.CurrentPixElement as StickerElement;
                    if (se != null)
                        se.Content.Stretch = Stretch.Uniform;
                }
                catch { };
            }
            else if (sender == StickerSendToBackBtn)
                SendPixElementToBack(this.CurrentPixElement);
            else if (sender == StickerSendBackwdBtn)
                SendPixElementBack(this.CurrentPixElement);
            else if (sender == StickerBringForwardBtn)
                BringPixElementForward(this.CurrentPixElement);
            else if (sender == StickerBringToFrontBtn)
                BringPixElementToFront(this.CurrentPixElement);
        }



        /// <summary>
        /// The scale is rebuilt from both toggles on each click, around 0.5, 0.5. For example,
        /// horizontal checked and vertical unchecked gives (-1, 1). IsChecked.Value needs both
        /// toggles to be non-null, that is, not in an indeterminate state.
        /// </summary>
        void StickerFlipToggle(object sender, RoutedEventArgs e)
        {
            if (m_PixElementUndoState != null)
                m_PixElementUndoState.CommitUndoData = true;

            StickerElement pe = StickerAdjustPnl.DataContext as StickerElement;
            if (pe == null)
                return;

            pe.SetScaleTransform(StickerToggleFlipHoriz.IsChecked.Value ? -1 : 1,
                StickerToggleFlipVert.IsChecked.Value ? -1 : 1, 0.5, 0.5, true);
        }



        #endregion
        #region TextSeal


        /// <summary>
        /// Shows the text seals of the selected group, or clears the grid when the selection is
        /// null.
        /// </summary>
        private void TextSealGroupsDisplay_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetTextSealsDisplayContext(TextSealGroupsDisplay.SelectedItem as TextSealGroup);
        }

        /// <summary>
        /// Clearing the selection empties TextSealsDisplayGrid through
        /// TextSealGroupsDisplay_SelectionChanged.
        /// </summary>
        private void btnTextSealsDisplayClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            TextSealGroupsDisplay.SelectedItem = null;
        }

        /// <summary>
        /// Unlike the sticker handler, this one does not set the commit flag itself. The reset
        /// relies on the slider handlers it triggers, such as TextShadowSlider_ValueChanged and the
        /// seal hue and saturation handlers.
        /// </summary>
        private void TextSealActionBtn_Click(object sender, RoutedEventArgs e)
        {
            if (sender == TextSealDeleteBtn)
            {
                DeletePixElement(this.CurrentPixElement, true);
            }
            else if (sender == TextSealResetBtn)
            {
                // Seal defaults are hue 0, saturation 1, no shadow and full opacity. The font
                // style toggles are only unchecked here.
                this.SealHueSlider.Value = 0;
                this.SealSatSlider.Value = 1;
                this.TextShadowSlider.Value = 0;
                this.TextTransparencySlider.Value = 1;
                this.TextEffectBold.IsChecked = false;
                this.TextEffectItalic.IsChecked = false;
                this.TextEffectUnderline.IsChecked = false;
            }
            else if (sender == TextSealSendToBackBtn)
                SendPixElementToBack(this.CurrentPixElement);
            else if (sender == TextSealSendBackwdBtn)
                SendPixElementBack(this.CurrentPixElement);
            else if (sender == TextSealBringForwardBtn)
                BringPixElementForward(this.CurrentPixElement);
            else if (sender == TextSealBringToFrontBtn)
                BringPixElementToFront(this.CurrentPixElement);
        }



        /// <summary>
        /// Follows the same flow as stickers: check for uncommitted changes, clear the selection so
        /// the item can be picked again, validate premium, then download when TextSealXaml is null
        /// or create the element directly.
        /// </summary>
        private void TextSealsDisplay_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TextSeal ts = TextSealsDisplay.SelectedItem as TextSeal;
            if (ts == null)
                return;

            if (!CheckUnCommittedChanges())
                return;

            TextSealsDisplay.SelectedItem = null;

            Host.ValidatePremium(ts);
            if (ts.TextSealXaml == null)
            {
                BeginDownloadAsset(ts);
            }
            else
            {
                CreatePixElement(ts, null);
            }
        }


        private void SetTextSealsDisplayContext(TextSealGroup context)
        {
            // Unlike the celebrity panel, the grid's visibility is not changed here; only its
            // DataContext is.
            TextSealsDisplayGrid.DataContext = context;
        }

        /// <summary>
        /// Clearing the group selection empties the seal display before the menu is faded.
        /// </summary>
        private void btnTextSealsClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            TextSealGroupsDisplay.SelectedItem = null;
            TextSealsMenu.AutoAlphaCollapsedTo(0, 0, null, 0);
        }


        #endregion
        #region Text and Seal Text Adjust

        /// <summary>
        /// The null check comes before the commit flag, so moving the slider with no seal bound
        /// does not mark undo data.
        /// </summary>
        private void TextShadowSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            TextSealElement pe = TextSealAdjustPnl.DataContext as TextSealElement;
            if (pe == null)
                return;

            if (m_PixElementUndoState != null)
                m_PixElementUndoState.CommitUndoData = true;

            // 0 removes the shadow. Otherwise depth and blur both equal the slider value.
            if (TextShadowSlider.Value == 0d)
                pe.Effect = null;
            else
            {
                if (pe.Effect == null)
                    pe.Effect = new System.Windows.Media.Effects.DropShadowEffect();

                System.Windows.Media.Effects.DropShadowEffect ds = (System.Windows.Media.Effects.DropShadowEffect)pe.Effect;

                ds.ShadowDepth = this.TextShadowSlider.Value;
                ds.BlurRadius = this.TextShadowSlider.Value;
            }

        }

        /// <summary>
        /// Loads the text seal adjust panel: the shadow, up to three text boxes, the bold and
        /// italic toggles, and the seal's hue and saturation effect.
        /// </summary>
        private void TextSealAdjustPnl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TextSealElement pe = TextSealAdjustPnl.DataContext as TextSealElement;
            if (pe == null)
                return;

            //DropShadowEffect
            System.Windows.Media.Effects.DropShadowEffect ds = pe.Effect as System.Windows.Media.Effects.DropShadowEffect;
            if (ds != null)
            {
                TextShadowSlider.Value = ds.ShadowDepth;
            }
            else
            {
                TextShadowSlider.Value = 0;
            }

            // textCount counts the non-null text parts and sets how wide the visible boxes are.
            int textCount = 0;
            if (pe.Text1 != null)
            {
                // A two-way binding to the part's Text that updates on every keystroke, so typing
                // edits the seal live. SetBinding replaces whatever binding the box held for the
                // previously bound element.
                Binding nb = new Binding("Text");
                nb.Source = pe.Text1;
                nb.Mode = BindingMode.TwoWay;
                nb.BindsDirectlyToSource = true;
                nb.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                nb.FallbackValue = "Default Text";
                TextSealText1.SetBinding(TextBox.TextProperty, nb);
                TextSealText1.Visibility = Visibility.Visible;
                textCount++;
            }
            else
            {
                TextSealText1.Visibility = Visibility.Collapsed;
            }

            if (pe.Text2 != null)
            {
                Binding nb = new Binding("Text");
                nb.Source = pe.Text2;
                nb.Mode = BindingMode.TwoWay;
                nb.BindsDirectlyToSource = true;
                nb.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                nb.FallbackValue = "Default Text";
                TextSealText2.SetBinding(TextBox.TextProperty, nb);
                TextSealText2.Visibility = Visibility.Visible;
                textCount++;
            }
            else
            {
                TextSealText2.Visibility = Visibility.Collapsed;
            }

            if (pe.Text3 != null)
            {
                Binding nb = new Binding("Text");
                nb.Source = pe.Text3;
                nb.Mode = BindingMode.TwoWay;
                nb.BindsDirectlyToSource = true;
                nb.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
                nb.FallbackValue = "Default Text";
                TextSealText3.SetBinding(TextBox.TextProperty, nb);
                TextSealText3.Visibility = Visibility.Visible;
                textCount++;
            }
            else
            {
                TextSealText3.Visibility = Visibility.Collapsed;
            }

            // Width depends on how many boxes are visible: 3 gives 182, 2 gives 277, 1 gives 563.
            // With 0 the value stays 182, but all boxes are collapsed.
            int width = 182;
            if (textCount == 2)
            {
                width = 277;
            }
            else if (textCount == 1)
            {
                width = 563;
            }
            TextSealText1.Width = width;
            TextSealText2.Width = width;
            TextSealText3.Width = width;


            // Only italic and bold are read back from the element. The underline toggle keeps its
            // previous state.
            TextEffectItalic.IsChecked = (pe.FontStyle == FontStyles.Italic);
            TextEffectBold.IsChecked = (pe.FontWeight == FontWeights.Bold);

            // Expects Content.Child to be a FrameworkElement. FindName looks for "SealCanvas"
            // within that element's name scope.
            FrameworkElement fe = pe.Content.Child as FrameworkElement;
            FrameworkElement seal = fe.FindName("SealCanvas") as FrameworkElement;

            // m_SealHSBEffect is shared with SealHueSlider_ValueChanged and
            // SealSatSlider_ValueChanged. It becomes null when there is no seal canvas or its
            // Effect is not an HSBEffect.
            if (seal != null)
                m_SealHSBEffect = seal.Effect as WelnoTix.Shaders.HSBEffect;
            else
                m_SealHSBEffect = null;



            // With no HSB effect, the hue and saturation sliders keep the values of the previously
            // bound element.
            if (m_SealHSBEffect != null)
            {
                SealHueSlider.Value = m_SealHSBEffect.Hue;
                SealSatSlider.Value = m_SealHSBEffect.Saturation;
            }
        }

        private void BtnTextSealGroupsScrollLeft_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            m_AutoScrollMgr.ManualScroll(TextSealGroupsDisplay, -120, true);
        }

        private void BtnTextSealGroupsScrollRight_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            m_AutoScrollMgr.ManualScroll(TextSealGroupsDisplay, 120, true);
        }

        private void TextSealGroupsDisplay_MouseLeave(object sender, MouseEventArgs e)
        {
            SetTextSealsDisplayContext(TextSealGroupsDisplay.SelectedItem as TextSealGroup);
        }


        /// <summary>
        /// The font list overlay is shown on hover over the font control and hidden in
        /// OverlayFonts_MouseLeave.
        /// </summary>
        private void TextFonts_MouseEnter(object sender, MouseEventArgs e)
        {
            this.OverlayFonts.Visibility = Visibility.Visible;
        }

        private void OverlayFonts_MouseLeave(object sender, MouseEventArgs e)
        {
            this.OverlayFonts.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// A null selection assigns a null FontFamily to the element.
        /// </summary>
        private void FontListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TextSealElement pe = TextSealAdjustPnl.DataContext as TextSealElement;
            if (pe == null)
                return;

            pe.FontFamily = this.FontListBox.SelectedItem as System.Windows.Media.FontFamily;
            if (m_PixElementUndoState != null)
                m_PixElementUndoState.CommitUndoData = true;
        }

        /// <summary>
        /// Bold maps to FontWeights.Bold when checked and to Normal otherwise, applied to the whole
        /// element.
        /// </summary>
        void BoldEffectClicked(object sender, RoutedEventArgs e)
        {
            TextSealElement pe = TextSealAdjustPnl.DataContext as TextSealElement;
            if (pe == null)
                return;

            pe.FontWeight = TextEffectBold.IsChecked.Value ? FontWeights.Bold : FontWeights.Normal;
            if (m_PixElementUndoState != null)
                m_PixElementUndoState.CommitUndoData = true;
        }

        /// <summary>
        /// Italic maps to FontStyles.Italic when checked and to Normal otherwise.
        /// </summary>
        void ItalicEffectClicked(object sender, RoutedEventArgs e)
        {
            TextSealElement pe = TextSealAdjustPnl.DataContext as TextSealElement;
            if (pe == null)
                return;

            pe.FontStyle = TextEffectItalic.IsChecked.Value ? FontStyles.Italic : FontStyles.Normal;
            if (m_PixElementUndoState != null)
                m_PixElementUndoState.CommitUndoData = true;
        }

        /// <summary>
        /// Underline is applied to each existing text block rather than to the element, and it
        /// reads the sender toggle instead of TextEffectUnderline. A null collection removes the
        /// underline.
        /// </summary>
        void UnderlineEffectClicked(object sender, RoutedEventArgs e)
        {
            TextSealElement pe = TextSealAdjustPnl.DataContext as TextSealElement;
            if (pe == null)
                return;

            System.Windows.Controls.Primitives.ToggleButton tb = sender as System.Windows.Controls.Primitives.ToggleButton;
            if (tb == null)
                return;

            TextDecorationCollection tdc = tb.IsChecked.Value ? System.Windows.TextDecorations.Underline : null;

            if (pe.TextBlock1 != null)
                pe.TextBlock1.TextDecorations = tdc;

            if (pe.TextBlock2 != null)
                pe.TextBlock2.TextDecorations = tdc;

            if (pe.TextBlock3 != null)
                pe.TextBlock3.TextDecorations = tdc;

            if (m_PixElementUndoState != null)
                m_PixElementUndoState.CommitUndoData = true;
        }

        /// <summary>
        /// The color picker overlay is shown on hover and collapsed in
        /// OverlayColorPicker_MouseLeave.
        /// </summary>
        private void TxtColorRectOverlay_MouseEnter(object sender, MouseEventArgs e)
        {
            this.OverlayColorPicker.Visibility = Visibility.Visible;
        }

        private void OverlayColorPicker_MouseLeave(object sender, MouseEventArgs e)
        {
            this.OverlayColorPicker.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The picker's SelectedColorBrush becomes the element's Foreground.
        /// </summary>
        private void TextColorPicker_ColorChanged(object sender, EventArgs e)
        {
            TextSealElement pe = TextSealAdjustPnl.DataContext as TextSealElement;
            if (pe == null)
                return;

            pe.Foreground = ((ColorPicker)sender).SelectedColorBrush;
            if (m_PixElementUndoState != null)
                m_PixElementUndoState.CommitUndoData = true;
        }


        #endregion
        #region TextSeal Adjust

        /// <summary>
        /// Slider moves are ignored unless TextSealAdjustPnl_DataContextChanged found an HSB effect
        /// on the seal canvas and an element is current.
        /// </summary>
        private void SealHueSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (m_SealHSBEffect != null && CurrentPixElement != null)
            {
                m_SealHSBEffect.Hue = SealHueSlider.Value;
                if (m_PixElementUndoState != null)
                    m_PixElementUndoState.CommitUndoData = true;
            }
        }

        /// <summary>
        /// Applies saturation directly to the shared seal effect, in the same way as the hue
        /// slider.
        /// </summary>
        private void SealSatSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (m_SealHSBEffect != null && CurrentPixElement != null)
            {
                m_SealHSBEffect.Saturation = SealSatSlider.Value;
                if (m_PixElementUndoState != null)
                    m_PixElementUndoState.CommitUndoData = true;
            }
        }

        #endregion


        /// <summary>
        /// Selecting all text on focus lets new typing replace the whole bound text part.
        /// </summary>
        private void TextSealText_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox tb = sender as TextBox;
            if (tb == null)
                return;

            tb.SelectAll();
        }


        #region Celebrity
        /// <summary>
        /// Follows the sticker flow except that CheckUnCommittedChanges is not called. A null
        /// CelebrityFile triggers a download, and the element is created after it completes.
        /// </summary>
        private void CelebsDisplay_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(CelebsDisplay.SelectedItem is Celebrity))
                return;

            Celebrity celebrity = CelebsDisplay.SelectedItem as Celebrity;
            if (celebrity == null)
                return;

            CelebsDisplay.SelectedItem = null;

            Host.ValidatePremium(celebrity);
            if (celebrity.CelebrityFile == null)
            {
                BeginDownloadAsset(celebrity);
            }
            else
            {
                CreatePixElement(celebrity, null);
            }
        }

        /// <summary>
        /// The grid is visible only while a group is bound, so a null context from hover or a
        /// cleared selection hides it.
        /// </summary>
        private void SetCelebGroupDisplayContext(CelebrityGroup context)
        {
            CelebsDisplay.DataContext = context;
            if (CelebsDisplay.DataContext == null)
                CelebsDisplayGrid.Visibility = Visibility.Collapsed;
            else
                CelebsDisplayGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Clearing the selection hides the celebrity grid through
        /// CelebGroupsDisplay_SelectionChanged before the menu is faded.
        /// </summary>
        private void btnCelebsClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CelebGroupsDisplay.SelectedItem = null;
            CelebsMenu.AutoAlphaCollapsedTo(0, 0, null, 0);
        }


        private void CelebGroupsDisplay_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetCelebGroupDisplayContext(CelebGroupsDisplay.SelectedItem as CelebrityGroup);
        }

        private void btnCelebsDisplayClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CelebGroupsDisplay.SelectedItem = null;
        }

        private void BtnCelebGroupsScrollLeft_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Scrolls the celebrity group list by 120 in either direction, the same step as the
            // other group lists.
            m_AutoScrollMgr.ManualScroll(CelebGroupsDisplay, -120, true);
        }

        private void BtnCelebGroupsScrollRight_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            m_AutoScrollMgr.ManualScroll(CelebGroupsDisplay, 120, true);
        }


        /// <summary>
        /// Restores the display to the selected group after hovering, which hides the grid when
        /// nothing is selected.
        /// </summary>
        private void CelebGroupsDisplay_MouseLeave(object sender, MouseEventArgs e)
        {
            SetCelebGroupDisplayContext(CelebGroupsDisplay.SelectedItem as CelebrityGroup);
        }



        /// <summary>
        /// Celebrities are flipped on their content, not on the element. The toggle is updated only
        /// when the content's RenderTransform is itself a ScaleTransform, and is otherwise left as
        /// it was.
        /// </summary>
        private void CelebAdjustPnl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            CelebrityElement pe = CelebAdjustPnl.DataContext as CelebrityElement;
            if (pe == null)
                return;

            ScaleTransform st = pe.Content.RenderTransform as ScaleTransform;
            if (st != null)
            {
                CelebToggleFlipHoriz.IsChecked = st.ScaleX == -1 ? true : false;
            }
        }

        /// <summary>
        /// Deletes the current element, whichever element CurrentPixElement holds.
        /// </summary>
        private void CelebDeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            DeletePixElement(this.CurrentPixElement, true);
        }



        /// <summary>
        /// Replaces the content's RenderTransform with a horizontal-only scale, which discards any
        /// other transform on it. The center values of 0.5 are in the content's own coordinate
        /// units, not fractions of its size.
        /// </summary>
        void CelebFlipToggle(object sender, RoutedEventArgs e)
        {

            CelebrityElement pe = CelebAdjustPnl.DataContext as CelebrityElement;
            if (pe == null)
                return;

            pe.Content.RenderTransform = new System.Windows.Media.ScaleTransform(CelebToggleFlipHoriz.IsChecked.Value ? -1 : 1, 1, 0.5, 0.5);
        }



        #endregion
    }
}
