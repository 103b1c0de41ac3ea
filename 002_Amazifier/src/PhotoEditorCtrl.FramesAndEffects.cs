/*
 * Runs the editor's photo-frame and photo-effect modes, plus a few menu hover, print and
 * full-screen handlers. Choosing a frame in PhotoFramesDisplay either hands it to
 * BeginDownloadAsset or calls PreviewFrame, which loads the frame's XAML, finds its named parts
 * ("Photo", "HSBPlane0"–"HSBPlane2", "BackgroundPlane"), sizes and wires the photo for dragging,
 * and shows the result in FramePreview. Choosing an effect in PhotoEffectsListBox initialises it
 * from EditEngine's Original and WorkingCopy, lays its preview over the base image, sets up
 * InkSheet for brushing, and builds one parameter control per attributed property by reflection.
 * The first entry into either mode must pass CheckUnCommittedChanges and CheckFlatten. Accepting
 * calls EditEngine.RenderAndApply on EditSpace and then leaves the mode. b_PromptCommit, the
 * premium flags, lst_PhotoFrameHSBPlanes and the m_Framed* fields are shared by these handlers.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Animation;
using System.Xml.XPath;
using System.IO;
using System.Windows.Data;

using System.Reflection;


using WelnoTix.PhotoEffects;
using WelnoTix.AssetManager;
using WelnoTix.Shaders;
using WelnoTix.Printing;
using WelnoTix.Imaging;

using Artefact;
using Artefact.Animation;
using System.Windows.Media.Effects;
using System.Windows.Markup;

namespace Amazifier
{
    public partial class PhotoEditorCtrl : UserControl, IPixElementHost
    {
        // Photo Frames



        void PreviewFrame(PhotoFrame pf)
        {
            // The result is kept in b_IsStandardFrame; this method only stores it and does not
            // read it.
            b_IsStandardFrame = pf.GroupName.Contains("Standard");

            // Other modes are cleared only when the frame panel first opens; while it is already
            // visible, picking another frame just replaces the preview.
            if (FrameAdjustPnl.Visibility != Visibility.Visible)
            {
                SwitchToFrames();
            }

            FrameworkElement fe = null;
            // Any failure opening or parsing the XAML is swallowed, leaving fe null so the method
            // returns with the display unchanged.
            try
            {
                using (FileStream fstream = File.OpenRead(pf.PhotoFrameXaml))
                {

                    ParserContext pc = new ParserContext();
                    // The base URI is the XAML file's folder with a trailing slash, so relative
                    // references inside the frame markup resolve next to the file; without the
                    // slash, relative resolution would drop the folder's own name as the last
                    // segment.
                    pc.BaseUri = new Uri(System.IO.Path.GetDirectoryName(pf.PhotoFrameXaml) + "/");
                    fe = System.Windows.Markup.XamlReader.Load(fstream, pc) as FrameworkElement;
                }
            }
            catch { }

            if (fe == null)
                return;

            // fixSizing stays true unless a name token starting with "Sizing" ends in exactly
            // "Manual"; if several such tokens appear, the last one wins.
            bool fixSizing = true;

            // parse the name for sizing mode
            var nameSplit = fe.Name;
            if (!string.IsNullOrEmpty(nameSplit))
            {
                // Example: a root named "Frame_SizingManual_Oval" splits into three tokens;
                // "SizingManual" loses its six-character prefix to give "Manual", so fixSizing
                // becomes false, while "SizingAuto" would leave it true.
                var splitName = nameSplit.Split('_');
                foreach (string snp in splitName)
                {
                    try
                    {
                        if (snp.StartsWith("Sizing"))
                        {
                            var modeSnp = snp.Substring(6);
                            fixSizing = modeSnp == "Manual" ? false : true;
                        }
                    }
                    catch
                    {


                    }


                }

            }

            // The element named "Photo" must be an Image; it is the slot that receives the user's
            // picture.
            m_FramedPhoto = fe.FindName("Photo") as Image;

            // A Frame without a Photo plane cannot be previewed
            if (m_FramedPhoto == null)
                return;

            // The frame root is taken as a UserControl whose Content is the layout panel; that
            // panel is clipped and is the reference for drag positions.
            var uc = fe as UserControl;
            m_FrameRootElement = uc.Content as FrameworkElement;

            m_FrameRootElement.ClipToBounds = true;

            // The slot shows EditEngine's Original bitmap, with the hand cursor hinting that it
            // can be dragged.
            m_FramedPhoto.Source = EditEngine.Original.BmpSource;

            m_FramedPhoto.Cursor = Cursors.Hand;

            // Clipping the Photo's parent hides any part of an oversized or dragged photo that
            // falls outside its slot.
            m_FramedPhotoParent = m_FramedPhoto.Parent as FrameworkElement;
            m_FramedPhotoParent.ClipToBounds = true;

            // With no Width in the markup, the width follows the set Height at the picture's
            // aspect, then grows to the parent's width if narrower, so the photo covers the slot.
            // Example: original 1200x800, Height 200 gives ratio 4 and width 300; with a parent
            // width of 400, width becomes 400, ratio 3 and height 266.7.
            if (double.IsNaN(m_FramedPhoto.Width))
            {
                var ratio = EditEngine.Original.Height / m_FramedPhoto.Height;
                m_FramedPhoto.Width = EditEngine.Original.Width / ratio;
                if (m_FramedPhoto.Width < m_FramedPhotoParent.Width)
                {
                    m_FramedPhoto.Width = m_FramedPhotoParent.Width;
                    ratio = EditEngine.Original.Width / m_FramedPhoto.Width;
                    m_FramedPhoto.Height = EditEngine.Original.Height / ratio;
                }
            }

            // Mirror case for a missing Height. Example: original 800x1200, Width 200 gives ratio
            // 4 and height 300; a parent 400 high raises height to 400, ratio 3 and width 266.7.
            if (double.IsNaN(m_FramedPhoto.Height))
            {
                var ratio = EditEngine.Original.Width / m_FramedPhoto.Width;
                m_FramedPhoto.Height = EditEngine.Original.Height / ratio;
                if (m_FramedPhoto.Height < m_FramedPhotoParent.Height)
                {
                    m_FramedPhoto.Height = m_FramedPhotoParent.Height;
                    ratio = EditEngine.Original.Height / m_FramedPhoto.Height;
                    m_FramedPhoto.Width = EditEngine.Original.Width / ratio;
                }
            }

            // The handlers attach to this freshly loaded Image, so each previewed frame carries
            // its own drag wiring.
            m_FramedPhoto.MouseDown += new MouseButtonEventHandler(photoHolder_MouseDown);
            m_FramedPhoto.MouseMove += new MouseEventHandler(photoHolder_MouseMove);
            m_FramedPhoto.MouseUp += new MouseButtonEventHandler(photoHolder_MouseUp);

            // For manual sizing, the whole frame is scaled so the slot reaches the original's
            // pixel size along one side. Example: slot 300x200 (aspect 1.5), original 3000x1500
            // (aspect 2.0); 2.0 > 1.5 picks the height, so scale = 1500/200 = 7.5.
            if (!fixSizing)
            {


                double curHeight = m_FramedPhoto.Height;
                double curWidth = m_FramedPhoto.Width;

                double curAspect = curWidth / curHeight;

                double originalHeight = EditEngine.Original.PixelHeight;
                double originalWidth = EditEngine.Original.PixelWidth;

                double originalAspect = originalWidth / originalHeight;



                double scale = (originalAspect > curAspect) ? originalHeight / curHeight : originalWidth / curWidth;

                fe.LayoutTransform = new ScaleTransform(scale, scale, .5, .5);

            }
            // The list is emptied first so the previous frame's effects stop following the
            // sliders.
            lst_PhotoFrameHSBPlanes.Clear();


            // Up to three planes, HSBPlane0 to HSBPlane2, are collected; a plane without an effect
            // gets a new HSBEffect, so every found plane can be tinted.
            for (int a = 0; a < 3; a++)
            {
                var el = fe.FindName("HSBPlane" + a) as FrameworkElement;
                if (el != null)
                {
                    if (el.Effect == null)
                        el.Effect = new WelnoTix.Shaders.HSBEffect();

                    lst_PhotoFrameHSBPlanes.Add(el.Effect as WelnoTix.Shaders.HSBEffect);
                }

            }

            // With no HSB planes, the sliders have nothing to drive and are disabled.
            if (lst_PhotoFrameHSBPlanes.Count == 0)
            {
                PhotoFrameBrightnessSlider.IsEnabled = false;
                PhotoFrameHueSlider.IsEnabled = false;
                PhotoFrameSaturationSlider.IsEnabled = false;
            }
            else
            {
                PhotoFrameBrightnessSlider.IsEnabled = true;
                PhotoFrameHueSlider.IsEnabled = true;
                PhotoFrameSaturationSlider.IsEnabled = true;
            }

            // set the display

            HideAllDisplayElements();

            // FramePreview holds only the current frame; BindPhotoFrameBkg relies on it being
            // Children[0].
            FramePreview.Children.Clear();
            FramePreview.Children.Add(fe);
            FramePreview.Visibility = Visibility.Visible;
            // The transparency box is unchecked before binding so a new frame starts with its own
            // background; BindPhotoFrameBkg re-checks and disables it when the frame has no
            // BackgroundPlane.
            ckbFrameBkgTransparent.IsChecked = false;
            BindPhotoFrameBkg();

            FrameAdjustPnl.Visibility = Visibility.Visible;

            // ZoomScale is set to MinZoomRatio or 0.01, whichever is larger, before the view is
            // refitted with SizeImageToWindow.
            ZoomScale = Math.Max(MinZoomRatio, .01);
            SizeImageToWindow(true);

            HelpDisplay.SetHelpTopic("4.8.0.0");

            // Marks the previewed frame as uncommitted; ExitPhotoFrame clears the flag again.
            b_PromptCommit = true;
        }

        /// <summary>
        /// Runs the shared clean-up with null arguments, the same sequence SwitchToEffects uses.
        /// </summary>
        void SwitchToFrames()
        {
            // clean up

            ExitAllFunctionsExcept(null);
            SelectPixElement(null);

        }

        /// <summary>
        /// Records the start point relative to the frame layout, captures the mouse so moves keep
        /// arriving outside the photo, and turns off panning so the drag moves only the photo.
        /// </summary>
        void photoHolder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (m_FrameRootElement == null)
                return;

            m_PrePointOnPhotoFrame = e.GetPosition(m_FrameRootElement);
            b_IsPhotoFrameMoving = true;
            m_FramedPhoto.CaptureMouse();
            PanningEnabled = false;
        }

        /// <summary>
        /// Moves the photo by the pointer's change since the last event. Example: pointer from
        /// (10,10) to (14,7) shifts it 4 right and 3 up. The previous point is updated on every
        /// move, even when not dragging.
        /// </summary>
        void photoHolder_MouseMove(object sender, MouseEventArgs e)
        {
            m_CurrentPointOnPhotoFrame = e.GetPosition(m_FrameRootElement);
            var dX = m_CurrentPointOnPhotoFrame.X - m_PrePointOnPhotoFrame.X;
            var dY = m_CurrentPointOnPhotoFrame.Y - m_PrePointOnPhotoFrame.Y;


            if (b_IsPhotoFrameMoving)
            {
                if (m_FrameRootElement is Grid)
                {
                    // In a Grid, only the Left and Top margins change; Right and Bottom keep their
                    // values.
                    m_FramedPhoto.Margin = new System.Windows.Thickness(m_FramedPhoto.Margin.Left + dX, m_FramedPhoto.Margin.Top + dY, m_FramedPhoto.Margin.Right, m_FramedPhoto.Margin.Bottom);
                }
                else if (m_FrameRootElement is Canvas)
                {
                    var left = Canvas.GetLeft(m_FramedPhoto);
                    var top = Canvas.GetTop(m_FramedPhoto);
                    // Canvas.GetLeft and GetTop return NaN when the photo was never positioned, so
                    // NaN is read as 0.
                    if (double.IsNaN(left))
                        left = 0;
                    if (double.IsNaN(top))
                        top = 0;

                    Canvas.SetLeft(m_FramedPhoto, left + dX);
                    Canvas.SetTop(m_FramedPhoto, top + dY);
                }

            }

            // Other root panel types get no movement, but the last point is still tracked.
            m_PrePointOnPhotoFrame = m_CurrentPointOnPhotoFrame;
        }

        /// <summary>
        /// Ends the drag, releases the capture taken on MouseDown and turns panning back on.
        /// </summary>
        void photoHolder_MouseUp(object sender, MouseButtonEventArgs e)
        {
            b_IsPhotoFrameMoving = false;
            m_FramedPhoto.ReleaseMouseCapture();
            PanningEnabled = true;
        }

        /// <summary>
        /// Runs from PreviewFrame and from the transparency checkbox click.
        /// </summary>
        void BindPhotoFrameBkg()
        {
            if (FramePreview.Children.Count < 1)
                return;

            // Links the colour picker two-way to the frame's BackgroundPlane.Background, so
            // picking a brush repaints the frame's background.
            FrameworkElement frame = FramePreview.Children[0] as FrameworkElement;
            // try to hook up the background plane
            Panel bkgPlane = frame.FindName("BackgroundPlane") as Panel;
            if (bkgPlane != null)
            {
                var brush = bkgPlane.Background;
                FrameBkgColorPicker.SelectedBrush = brush;

                Binding b = new Binding("Background");
                b.Source = bkgPlane;
                b.Mode = BindingMode.TwoWay;
                b.BindsDirectlyToSource = true;
                FrameBkgColorPicker.SetBinding(WelnoTix.UIControls.BrushColorPickerCtrl.SelectedBrushProperty, b);
                ckbFrameBkgTransparent.IsEnabled = true;
                if (ckbFrameBkgTransparent.IsChecked.Value)
                {
                    // All-zero ARGB gives a fully transparent brush; the two-way binding carries
                    // it back to the picker.
                    bkgPlane.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 0, 0, 0));
                }
            }
            else
            {
                // Frames without a BackgroundPlane are marked transparent and the box is locked.
                ckbFrameBkgTransparent.IsChecked = true;
                ckbFrameBkgTransparent.IsEnabled = false;
            }
        }

        void PhotoFrameGroupsDisplay_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Both this and the MouseLeave handler point the frames grid at the selected group;
            // with nothing selected the context becomes null.
            SetPhotoFramesDisplayContext(PhotoFrameGroupsDisplay.SelectedItem as FrameGroup);
        }

        private void SetPhotoFramesDisplayContext(FrameGroup context)
        {
            PhotoFramesDisplayGrid.DataContext = context;
        }

        void PhotoFrameGroupsDisplay_MouseLeave(object sender, MouseEventArgs e)
        {
            SetPhotoFramesDisplayContext(PhotoFrameGroupsDisplay.SelectedItem as FrameGroup);
        }

        void BtnPhotoFrameGroupsScrollLeft_Click(object sender, RoutedEventArgs e)
        {
            // Scrolls the group strip by -120; the right button uses +120.
            m_AutoScrollMgr.ManualScroll(PhotoFrameGroupsDisplay, -120, true);
        }

        void BtnPhotoFrameGroupsScrollRight_Click(object sender, RoutedEventArgs e)
        {
            m_AutoScrollMgr.ManualScroll(PhotoFrameGroupsDisplay, 120, true);
        }

        void btnPhotoFramesClose_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the group selection empties the frames grid through SelectionChanged before
            // the menu fades out.
            PhotoFrameGroupsDisplay.SelectedItem = null;
            PhotoFramesMenu.AutoAlphaCollapsedTo(0, 0);
        }

        void btnPhotoFramesDisplayClose_Click(object sender, RoutedEventArgs e)
        {
            PhotoFrameGroupsDisplay.SelectedItem = null;
        }

        /// <summary>
        /// Entry point for applying a frame. Setting SelectedItem to null below raises this handler
        /// again with no selection, which the null check ends; the reset also lets the same frame
        /// be picked twice in a row.
        /// </summary>
        void PhotoFramesDisplay_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var frameSel = PhotoFramesDisplay.SelectedItem as PhotoFrame;

            if (frameSel == null)
                return;

            // Uncommitted-change and flatten checks run only on the first frame; later picks
            // replace the preview directly.
            if (FrameAdjustPnl.Visibility != Visibility.Visible)
            {
                if (!CheckUnCommittedChanges())
                    return;

                if (!CheckFlatten("In order to Put a frame on the Image, all Stickers, Text\r\n and Scribbles must be Combined to your Photo. \r\nYou will not be able to change these afterwards. \r\nDo you wish to proceed?"))
                    return;
            }
            PhotoFramesDisplay.SelectedItem = null;

            // A frame the host will not validate is still previewed; b_TryPremiumFrame defers the
            // gate to BtnAcceptFrame_Click.
            b_TryPremiumFrame = !Host.ValidatePremium(frameSel);
            // Sliders return to brightness 1, hue 0 and saturation 1. Their ValueChanged handlers
            // act on the planes still in lst_PhotoFrameHSBPlanes, which PreviewFrame later
            // replaces.
            PhotoFrameBrightnessSlider.Value = 1;
            PhotoFrameHueSlider.Value = 0;
            PhotoFrameSaturationSlider.Value = 1;

            // A frame with a null PhotoFrameXaml path is handed to BeginDownloadAsset instead of
            // being previewed.
            if (frameSel.PhotoFrameXaml == null)
            {
                BeginDownloadAsset(frameSel);
            }
            else
            {
                PreviewFrame(frameSel);
            }
        }

        void ckbFrameBkgTransparent_Click(object sender, RoutedEventArgs e)
        {
            BindPhotoFrameBkg();
        }

        void PhotoFrameBrightnessSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Each slider pushes its value to every collected HSBEffect; an empty list makes these
            // handlers do nothing.
            foreach (var fe in lst_PhotoFrameHSBPlanes)
                fe.Brightness = PhotoFrameBrightnessSlider.Value;
        }

        void PhotoFrameSaturationSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            foreach (var fe in lst_PhotoFrameHSBPlanes)
                fe.Saturation = PhotoFrameSaturationSlider.Value;
        }

        void PhotoFrameHueSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            foreach (var fe in lst_PhotoFrameHSBPlanes)
                fe.Hue = PhotoFrameHueSlider.Value;
        }



        /// <summary>
        /// Shared by accept and cancel: drops the frame, restores the default view layers,
        /// collapses the frame panel and clears the commit prompt.
        /// </summary>
        void ExitPhotoFrame()
        {
            FramePreview.Children.Clear();

            HideAllDisplayElements();

            DefaultView.Visibility = Visibility.Visible;
            TextAndStickerCanvas.Visibility = Visibility.Visible;
            InkSheet.Visibility = Visibility.Visible;

            FrameAdjustPnl.Visibility = Visibility.Collapsed;

            HelpDisplay.SetHelpTopic("4.1.0.0");

            b_PromptCommit = false;
        }

        void BtnAcceptFrame_Click(object sender, RoutedEventArgs e)
        {
            // For a premium frame, ShowMessage must return true and ShowUpgradeDialog must
            // succeed; otherwise the method returns with the preview still open.
            if (b_TryPremiumFrame)
            {
                if (!Host.ShowMessage("Premium Frame Selected", "Sorry, but you have chosen a Photo Frame which is reserved for our premium users. Why not purchase a premium subscription and get all the photo frames and a whole lot more?", "Get Premium!", "No Thanks", null).Value
                    || !Host.ShowUpgradeDialog(true))
                {
                    return;
                }
            }

            // Rendering comes before ExitPhotoFrame clears the preview and restores the default
            // view.
            EditEngine.RenderAndApply(EditSpace, "Photo Frame", "Put the Photo in a Frame");

            ExitPhotoFrame();

        }

        void BtnCancelFrame_Click(object sender, RoutedEventArgs e)
        {
            ExitPhotoFrame();
        }


        void PhotoFrameBkgBrushDisplay_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hovering the brush display reveals the overlay picker; leaving the picker itself
            // hides it, so the pointer can move onto it.
            OverlayBrushPicker.Visibility = Visibility.Visible;
        }

        void OverlayBrushPicker_MouseLeave(object sender, MouseEventArgs e)
        {
            OverlayBrushPicker.Visibility = Visibility.Collapsed;
        }



        // Photo Effects
        void EffectBrushEraseToggleBtn_Click(object sender, RoutedEventArgs e)
        {
            // The panel's DataContext is the active effect; without one, the toggle leaves effects
            // mode entirely.
            PhotoEffect peffct = PhotoEffectAdjustPnl.DataContext as PhotoEffect;

            if (peffct == null)
            {
                ExitPhotoEffectsFull();
                return;
            }

            // Mode 2 means erase and 0 means brush; the cursor and both InkSheet flags follow the
            // toggle's state.
            int mode = (bool)EffectBrushEraseToggleBtn.IsChecked ? 2 : 0;

            ToolCursor.ToolMode = mode == 0 ? "brush" : "erase";

            InkSheet.IsEraseMode = mode == 2;
            InkSheet.IsBrushMode = mode == 0;

        }

        void EffectBrushInvertToggleBtn_Click(object sender, RoutedEventArgs e)
        {
            PhotoEffect peffct = PhotoEffectAdjustPnl.DataContext as PhotoEffect;

            if (peffct == null)
            {
                ExitPhotoEffectsFull();
                return;
            }


            // After InkSheet.InvertAlpha, the erase toggle is flipped, so erase becomes brush and
            // the reverse, and the tool settings below follow the new state.
            InkSheet.InvertAlpha();

            EffectBrushEraseToggleBtn.IsChecked = !EffectBrushEraseToggleBtn.IsChecked;

            int mode = (bool)EffectBrushEraseToggleBtn.IsChecked ? 2 : 0;



            ToolCursor.ToolMode = mode == 0 ? "brush" : "erase";

            InkSheet.IsEraseMode = mode == 2;
            InkSheet.IsBrushMode = mode == 0;




        }


        void BtnAcceptEffect_Click(object sender, RoutedEventArgs e)
        {
            var pe = PhotoEffectAdjustPnl.DataContext as PhotoEffect;
            // Only renders when an effect is active; in every case, including a missing effect,
            // effects mode is exited afterwards, but declining the premium prompt returns early.
            if (pe != null)
            {
                if (b_TryPremiumEffect)
                {
                    if (!Host.ShowMessage("Premium Effect Selected", "Sorry, but you have chosen a Photo Effect which is reserved for our premium users. Why not purchase a premium subscription and get all the photo effects and a whole lot more?", "Get Premium!", "No Thanks", null).Value
                        || !Host.ShowUpgradeDialog(true))
                    {
                        return;
                    }
                }
                // TextAndStickerCanvas is collapsed only for the duration of RenderAndApply, so
                // its contents are kept out of the render.
                TextAndStickerCanvas.Visibility = Visibility.Collapsed;
                EditEngine.RenderAndApply(EditSpace, pe.EffectName + " Photo Effect", "Apply special effects onto photo");
                TextAndStickerCanvas.Visibility = Visibility.Visible;
            }
            ExitPhotoEffectsFull();
        }

        void BtnCancelEffect_Click(object sender, RoutedEventArgs e)
        {
            ExitPhotoEffectsFull();
        }

        void PhotoEffectsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection, including the one ExitPhotoEffects sets, returns at once.
            var peffct = PhotoEffectsListBox.SelectedItem as PhotoEffect;
            if (peffct == null)
                return;

            // On first entry, uncommitted changes must be resolved and the user must agree to
            // flatten; refusing either leaves the current view untouched.
            if (PhotoEffectAdjustPnl.Visibility != Visibility.Visible)
            {
                if (!CheckUnCommittedChanges())
                    return;

                if (CheckFlatten("You need to combine all elements you have added such as Stickers and Seals or drawings before proceeding to apply effects to your photo."))
                {
                    SwitchToEffects();
                }
                else
                {
                    return;
                }


            }

            // Only effects marked IsPremium can set b_TryPremiumEffect; the gate is enforced on
            // accept, so any effect can be previewed.
            if (peffct.IsPremium)
                b_TryPremiumEffect = !Host.ValidatePremium(null);
            else
                b_TryPremiumEffect = false;

            // This DataContext is the "current effect" that the toggles, accept and exit handlers
            // read.
            PhotoEffectAdjustPnl.DataContext = peffct;

            peffct.Init(EditEngine.Original, EditEngine.WorkingCopy);

            // update the preview

            EffectsBaseView.Source = EditEngine.Original.BmpSource;
            // EffectsView shows the effect's preview over the plain base image; its opacity starts
            // at the effect's DefaultStrength.
            EffectsView.Source = peffct.PreviewBitmap;

            // display it

            PhotoEffectAdjustPnl.Visibility = Visibility.Visible;
            EffectsBaseView.Visibility = Visibility.Visible;
            EffectsView.Visibility = Visibility.Visible;

            EffectsView.Opacity = peffct.DefaultStrength;


            // The ink sheet becomes hit-testable, is filled black and starts in erase mode,
            // matching the erase toggle set below.
            InkSheet.IsHitTestVisible = true;
            InkSheet.IsEraseMode = true;

            InkSheet.Fill(Colors.Black);

            InkSheet.BrushColor = Colors.Black;

            CustomCursorPlane.Visibility = Visibility.Visible;



            EffectBrushEraseToggleBtn.IsChecked = true;
            EffectBrushInvertToggleBtn.IsChecked = false;

            // add settings for this item

            EffectParamCtrlsStack.Children.Clear();

            HelpDisplay.SetHelpTopic("4.11.3." + peffct.HelpTopicID);

            Type ctype = peffct.GetType();

            // Only public instance properties declared on the effect's own class count, not
            // inherited ones; with none, a note is shown and b_PromptCommit is still set.
            var props = ctype.GetProperties(BindingFlags.Instance | BindingFlags.DeclaredOnly | BindingFlags.Public);

            if (props.Length == 0)
            {
                // subtle message to say there are no parameters
                TextBlock tb = new TextBlock();
                tb.Margin = new Thickness(12, 12, 0, 0);
                tb.Text = "This Photo Effect has no settings";
                EffectParamCtrlsStack.Children.Add(tb);
                b_PromptCommit = true;
                return;
            }

            // Controls are placed side by side through a growing left margin: the first at 0, the
            // second at 130, the third at 260.
            double vOffset = 0.0;

            foreach (var prop in props)
            {
                var peaAttrs = prop.GetCustomAttributes(false);
                foreach (object attr in peaAttrs)
                {
                    // Every EffectParameterAttribute on a property yields one control; properties
                    // without one get none.
                    EffectParameterAttribute eprm = attr as EffectParameterAttribute;
                    if (eprm != null)
                    {
                        EffectParameterCtrl ec = new EffectParameterCtrl();
                        EffectParamCtrlsStack.Children.Add(ec);
                        ec.DataContext = eprm;
                        ec.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

                        ec.Margin = new Thickness(vOffset, 0, 0, 0);

                        vOffset += 130.0; // This is dependent on the width of an EffectParameterCtrl

                        if (eprm.DisplayOpts == EffectParameterDisplayOpts.Continuous)
                        {
                            // Ticks fall at tenths of the range, e.g. 0 to 50 gives a tick every
                            // 5.
                            ec.ValueChangeSlider.TickFrequency = (eprm.MaxValue - eprm.MinValue) / 10.0;
                            ec.ValueChangeSlider.Minimum = eprm.MinValue;
                            ec.ValueChangeSlider.Maximum = eprm.MaxValue;
                            // Tooltip decimals depend on MaxValue/100: at least 1 gives 0, above
                            // 0.1 gives 1, above 0.01 gives 3, above 0.001 gives 2, otherwise 0.
                            // Example: MaxValue 5 gives 0.05 and thus 3 decimals.
                            double val = eprm.MaxValue / 100.0;
                            ec.ValueChangeSlider.AutoToolTipPrecision = 0;
                            if (val < 1.0)
                            {
                                if (val > 0.1)
                                {
                                    ec.ValueChangeSlider.AutoToolTipPrecision = 1;
                                }
                                else if (val > 0.01)
                                {
                                    ec.ValueChangeSlider.AutoToolTipPrecision = 3;
                                }
                                else if (val > 0.001)
                                {
                                    ec.ValueChangeSlider.AutoToolTipPrecision = 2;
                                }
                            }

                            // bind the parameter to the slider
                            Binding b = new System.Windows.Data.Binding(prop.Name);
                            // The slider binds two-way to the property by name on this effect
                            // instance, showing the attribute's DefaultValue whenever the binding
                            // yields no value.
                            b.Source = peffct;
                            b.Mode = BindingMode.TwoWay;
                            b.FallbackValue = eprm.DefaultValue;
                            ec.ValueChangeSlider.SetBinding(RangeBase.ValueProperty, b);
                        }
                        else if (eprm.DisplayOpts == EffectParameterDisplayOpts.Colors)
                        {
                            // Colour parameters pass the property and effect to the picker's Bind;
                            // other display options get a control with no slider or picker setup.
                            WelnoTix.UIControls.ColorPicker cp = ec.colorPicker;
                            cp.Bind(prop, peffct);

                        }
                    }
                }
            }

            b_PromptCommit = true;

        }

        void SwitchToEffects()
        {
            // clean up

            ExitAllFunctionsExcept(null);

            SelectPixElement(null);
        }

        /// <summary>
        /// Cancels the effect and the edit engine, then clears the DataContext and selection so the
        /// other handlers see no active effect; the ink mask is kept, and only ExitPhotoEffectsFull
        /// clears it.
        /// </summary>
        void ExitPhotoEffects()
        {
            var peffct = PhotoEffectAdjustPnl.DataContext as PhotoEffect;

            if (peffct != null)
                peffct.Cancel();

            EditEngine.Cancel();

            PhotoEffectAdjustPnl.DataContext = null;

            // Clearing the selection re-enters PhotoEffectsListBox_SelectionChanged with null,
            // which returns at once.
            PhotoEffectsListBox.SelectedItem = null;

            EffectsBaseView.Source = null;
            EffectsView.Source = null;

            PhotoEffectAdjustPnl.Visibility = Visibility.Collapsed;
            EffectsBaseView.Visibility = Visibility.Collapsed;
            EffectsView.Visibility = Visibility.Collapsed;


            InkSheet.IsHitTestVisible = false;
            CustomCursorPlane.Visibility = Visibility.Collapsed;

            // Brush strength returns to 100 for the next effect.
            EffectBrushStrength.Value = 100.0;

            HelpDisplay.SetHelpTopic("4.1.0.0");

        }

        void ExitPhotoEffectsFull()
        {
            ExitPhotoEffects();
            // The full exit also wipes the ink mask and drops the commit prompt.
            InkSheet.Clear();

            b_PromptCommit = false;
        }

        void EffectBrushSize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Keeps the on-screen cursor the same size as the effect brush.
            ToolCursor.ToolSize = EffectBrushSize.Value;
        }

        void btnEffectsClose_Click(object sender, RoutedEventArgs e)
        {
            PhotoEffectsMenu.AutoAlphaCollapsedTo(0, 0);
        }

        void EffectBrush_MouseEnter(object sender, MouseEventArgs e)
        {
            HelpDisplay.SetHelpTopic("4.11.2.0");
        }

        void EffectBrush_MouseLeave(object sender, MouseEventArgs e)
        {
            // Restores the help for the selected effect, or the general topic when none is
            // selected.
            PhotoEffect peffct = PhotoEffectsListBox.SelectedItem as PhotoEffect;

            if (peffct == null)
            {
                HelpDisplay.SetHelpTopic("4.1.0.0");
                return;
            }

            HelpDisplay.SetHelpTopic("4.11.3." + peffct.HelpTopicID);
        }


        // UI looks & extras

        void FileOpen_ServiceIcon_MouseEnter(object sender, MouseEventArgs e)
        {
            // Each icon has its own rest and hover scale: BtnOpenFile_Local goes from (0.45, 0.5)
            // to (0.55, 0.6), BtnSaveFile_Twitter from (0.9, 0.85) to (1.05, 1), and other buttons
            // from 0.6 to 0.7.
            var b = sender as Button;
            if (sender == BtnOpenFile_Local)
            {
                b.ScaleTo(0.55, 0.6, .3, AnimationTransitions.BounceEaseIn);
            }
            else if (sender == BtnSaveFile_Twitter)
            {
                b.ScaleTo(1.05, 1, .3, AnimationTransitions.BounceEaseIn);
            }
            else if (b != null)
            {
                b.ScaleTo(.7, .7, .3, AnimationTransitions.BounceEaseIn);
            }
        }

        void FileOpen_ServiceIcon_MouseLeave(object sender, MouseEventArgs e)
        {
            var b = sender as Button;
            // Returns each icon to the rest scale paired with its hover scale.
            if (sender == BtnOpenFile_Local)
            {
                b.ScaleTo(.45, .5, .3, AnimationTransitions.BounceEaseIn);
            }
            else if (sender == BtnSaveFile_Twitter)
            {
                b.ScaleTo(.9, .85, 0.3, AnimationTransitions.BounceEaseIn);
            }
            else if (b != null)
            {
                b.ScaleTo(.6, .6, .3, AnimationTransitions.BounceEaseIn);
            }


        }


        void BtnPrint_Click(object s, RoutedEventArgs e)
        {
            var printDlg = new PrintDialog();

            // Only a confirmed dialog prints; EditSpace is sent as a visual with the image title
            // in the job name.
            if (printDlg.ShowDialog() == true)
            {
                printDlg.PrintVisual(EditSpace, "Amazifier Photo - " + EditEngine.ImageTitle);
            }
        }

        void MainMnuBtn_MouseEnter(object s, MouseEventArgs e)
        {
            FrameworkElement el = null;

            // Maps each menu button to its drop-down and fades that in; BtnFullScreen sets a help
            // topic instead, and other senders do nothing.
            if (s == BtnFileOpen)
            {
                el = OpenFileDropDown;
            }
            else if (s == BtnFileSave)
            {
                el = SaveFileDropDown;
            }
            else if (s == BtnRedo)
            {
                el = RedoStackBorder;
            }
            else if (s == BtnUndo)
            {
                el = UndoStackBorder;
            }
            else if (s == BtnPrint)
            {
                el = PrintOptsDropDown;
            }

            if (el != null)
            {
                el.AutoAlphaCollapsedTo(1, 0);
            }

            if (s == BtnFullScreen)
            {
                HelpDisplay.SetHelpTopic("4.1.4.0");
            }
        }

        void BtnFullScreen_Click(object s, RoutedEventArgs e)
        {

            FullScreenViewer vw = new FullScreenViewer();
            // Passes both Host.EditEngine.GetOldCopy() and the current Original bitmap to the
            // viewer.
            vw.Show(Host.EditEngine.GetOldCopy(), EditEngine.Original.BmpSource, true);

        }

        void BtnFullScreen_MouseLeave(object s, MouseEventArgs e)
        {
            HelpDisplay.SetHelpTopic("4.1.0.0");
        }

        void btnFrontPlateAmzi_Click(object sender, RoutedEventArgs e)
        {
            Host.ShowAbout();
        }

        void BtnUndo_MouseEnter(object sender, MouseEventArgs e)
        {
            // The undo list fades in on button hover but hides only when the pointer leaves the
            // list's border, so the user can move into it.
            UndoStackBorder.AutoAlphaCollapsedTo(1, 0, AnimationTransitions.CubicEaseIn);
        }



        void UndoStackBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            UndoStackBorder.AutoAlphaCollapsedTo(0, 0, AnimationTransitions.CubicEaseIn);
        }





    }
}
