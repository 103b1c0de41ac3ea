/*
 * Handles part of the photo editor control: panning and the custom tool cursor, zoom presets and
 * custom zoom entry, switching between editing modes, and the crop and exposure tools. Each mode
 * is entered through FunctionRBChecked. It first asks CheckUnCommittedChanges about pending edits,
 * then calls ExitAllFunctionsExcept to tear down every other mode, then calls the matching
 * SwitchTo method. Crop keeps its lock state in b_IsFixedSizeCrop and d_CropFixedAspect, and
 * d_LastCropWidth/Height hold the last accepted size; the adorner and the numeric boxes push sizes
 * to each other through these. Exposure previews its changes as shader effects on EditSpace and
 * DefaultView, and b_PromptCommit records that there is something to apply or discard before
 * leaving.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

using Artefact;
using Artefact.Animation;

using WelnoTix.Base;
using WelnoTix.Imaging;
using WelnoTix.DataConverters;
using WelnoTix.PhotoEffects;

namespace Amazifier
{
    /// <summary>
    /// Interaction logic for PhotoEditorCtrl.xaml
    /// </summary>
    public partial class PhotoEditorCtrl : UserControl, INotifyPropertyChanged, IPixElementHost
    {
        #region Navigation Methods


        /// <summary>
        /// While panning, scrolls the viewport against the drag. While the tool cursor shows and
        /// the ink sheet is not taking hits, centres the custom cursor on the pointer.
        /// </summary>
        private void DefaultView_MouseMove(object sender, MouseEventArgs e)
        {
            if (b_Paning)
            {
                Point p = e.GetPosition(EditViewPort);
                // The scroll offset is the offset at pan start minus the drag vector, so the image
                // follows the mouse. For example, a start offset of (300,200) and a drag of 50
                // right and 20 down gives offsets (250,180).
                Vector v = p - m_PanStartPoint;
                EditViewPort.ScrollToHorizontalOffset(m_PanStartOffset.X - v.X);
                EditViewPort.ScrollToVerticalOffset(m_PanStartOffset.Y - v.Y);
            }

            if (ToolCursor.IsVisible && !InkSheet.IsHitTestVisible)
            {
                Point p = e.GetPosition(CustomCursorPlane);
                // Half the cursor's width and height are subtracted so its centre, not its
                // top-left corner, sits under the pointer.
                customCursor.SlideTo(p.X - ToolCursor.Width / 2, p.Y - ToolCursor.Height / 2);
            }
        }


        /// <summary>
        /// Leaving the view ends any pan, so a button released outside the view cannot leave
        /// panning stuck on, and restores the hand cursor.
        /// </summary>
        private void DefaultView_MouseLeave(object sender, MouseEventArgs e)
        {
            b_Paning = false;
            DefaultView.Cursor = Cursors.Hand;
        }


        private void OperationCtrlPanels_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void FunctionAdjustPanels_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
        #endregion



        #region Zooming

        /// <summary>
        /// Maps the label of a zoom preset button to a scale ratio. The two fit options do their
        /// own sizing instead.
        /// </summary>
        private void Zoom_Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;

            if (btn == null)
                return;

            if (!(btn.Content is string))
                return;

            string s = (string)btn.Content;
            // NaN marks "no ratio chosen": the fit cases leave it unset, so ZoomScale is not
            // written a second time after they have sized the image.
            double d = double.NaN;

            switch (s)
            {
                case "12%":
                    d = 0.125;
                    break;
                case "25%":
                    d = 0.25;
                    break;
                case "33%":
                    d = 0.3333;
                    break;
                case "50%":
                    d = 0.5;
                    break;
                case "67%":
                    d = 0.6666;
                    break;
                case "100%":
                    d = 1;
                    break;
                case "150%":
                    d = 1.5;
                    break;
                case "200%":
                    d = 2;
                    break;
                case "400%":
                    d = 4;
                    break;
                case "800%":
                    d = 8;
                    break;
                case "1600%":
                    d = 16;
                    break;
                case "Fit to Window":
                    SizeImageToWindow(false);
                    break;
                case "Fit Alternate":
                    SizeImageToWindowAlt(false);
                    break;
                case "Actual Size":
                    d = 1;
                    break;
                // Any label not listed here falls back to 100%.
                default:
                    d = 1;
                    break;
            }

            if (!double.IsNaN(d))
            {
                // Only ratios from 1% to 6400% are applied; any other value leaves the current
                // zoom unchanged.
                if (d >= 0.01 && d <= 64)
                    ZoomScale = d;
            }

            // Hides the zoom menu once a choice is made.
            ZoomOptions.AutoAlphaCollapsedTo(0, 0.5);
        }


        /// <summary>
        /// Zooms to MinZoomRatio. When bDoNotExpand is true, a ratio above 1 is capped at 1, so a
        /// small photo is shown at actual size rather than enlarged.
        /// </summary>
        private void SizeImageToWindow(bool bDoNotExpand)
        {
            double d = MinZoomRatio;

            if (d > 1)
            {
                if (bDoNotExpand)
                    d = 1;
            }

            if (!double.IsNaN(d))
            {
                if (d >= 0.01 && d <= 64)
                    ZoomScale = d;
            }
        }

        /// <summary>
        /// Picks the larger of the two axis ratios, so at first the image covers the viewport. If
        /// that makes the image overflow one side, it is refitted to the other side less 16 pixels.
        /// </summary>
        private void SizeImageToWindowAlt(bool bDoNotExpand)
        {
            double actualViewWidth = EditViewPort.ActualWidth;
            double actualViewHeight = EditViewPort.ActualHeight;

            double scaleX = actualViewWidth / EditSpace.Width;
            double scaleY = actualViewHeight / EditSpace.Height;

            // For example, a 1000x500 viewport and a 2000x2000 space give scaleX 0.5 and scaleY
            // 0.25, so scale is 0.5. The width then fits exactly (1000 is not more than 1000), and
            // the height of 1000 overflows 500, so the else branch sets scale to 984/2000 = 0.492.
            double scale = (scaleX > scaleY) ? scaleX : scaleY;

            if (scale > 1.0)
            {
                if (bDoNotExpand)
                    scale = 1.0;
            }

            // When the two axis ratios are equal, neither branch runs and the first scale is kept.
            if (scale * EditSpace.Width > actualViewWidth)
            {
                //width beyond viewport, (so use the height, to make sure the picture gets covered)
                double actualHeight = actualViewHeight - 16;
                scale = actualHeight / EditSpace.Height;
            }
            else if (scale * EditSpace.Height > actualViewHeight)
            {
                //height beyond viewport, (so use the width, to make sure the picture gets covered)
                double actualWidth = actualViewWidth - 16;
                scale = actualWidth / EditSpace.Width;
            }

            if (!double.IsNaN(scale))
            {
                if (scale >= 0.01 && scale <= 64)
                    ZoomScale = scale;
            }

        }


        /// <summary>
        /// Lets only digits and editing, movement and action keys into the custom zoom box. On
        /// Enter or Execute it applies the typed percentage; on Escape or Cancel it only closes the
        /// zoom menu.
        /// </summary>
        private void TxtCustomZoom_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (!KeyUtils.IsNumber(e.Key)
                && !KeyUtils.IsActionKey(e.Key)
                && !KeyUtils.IsMovementKey(e.Key)
                && !KeyUtils.IsTextEditingKey(e.Key)
                )
            {
                // don't allow non-numbers in stringID control (could use Regex instead of this method)
                e.Handled = true;
            }

            if (e.Key == Key.Return || e.Key == Key.Return || e.Key == Key.Execute)
            {
                // The current zoom percentage, read back from the slider, is the fallback when the
                // typed text cannot be used.
                int iPrev = (int)(ZoomUtils.SliderValToRatio(ZoomSlider.Value) * 100);
                int iTarget;
                // Text that does not parse counts as 0, which fails the range check below, so the
                // previous percentage is kept.
                try { iTarget = int.Parse(TxtCustomZoom.Text); } catch { iTarget = 0; }

                // Accepts 1 to 6400 percent, the same range as the 0.01 to 64 ratio check. For
                // example, typing 250 gives a ratio of 2.5.
                if (iTarget >= 1 && iTarget <= 6400)
                    iPrev = iTarget;

                // Writes the percentage actually used back into the box, so rejected input is
                // replaced by the current zoom.
                TxtCustomZoom.Text = iPrev.ToString();

                double d = iPrev / 100.0;
                if (!double.IsNaN(d))
                {
                    if (d >= 0.01 && d <= 64)
                        ZoomScale = d;
                }

                ZoomOptions.AutoAlphaCollapsedTo(0, 0.5);
            }

            if (e.Key == Key.Cancel || e.Key == Key.Escape)
            {
                ZoomOptions.AutoAlphaCollapsedTo(0, 0.5);
            }

        }



        /// <summary>
        /// Selecting all text on focus lets a new percentage overwrite the old one instead of being
        /// appended to it.
        /// </summary>
        private void TxtCustomZoom_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TxtCustomZoom.SelectAll();
        }

        #endregion



        #region Major Panel Functions

        /// <summary>
        /// Closes all menus and exits every editing mode except the one tied to functionBtn, by
        /// comparing references. A null button matches none of them, so every mode is exited.
        /// </summary>
        private void ExitAllFunctionsExcept(ButtonBase functionBtn)
        {
            HideAllMenus();

            if (functionBtn != rbbCrop)
                ExitCrop();

            if (functionBtn != rbbExposure)
                ExitExposure();

            if (functionBtn != rbbResize)
                ExitResize();

            if (functionBtn != rbbRotate)
                ExitRotate();

            if (functionBtn != rbbScribble)
                ExitScribble();

            if (functionBtn != rbbTouchup)
                ExitTouchup();


            // The sticker, text-and-seal and celebrity panels are left by clearing their
            // DataContext rather than by an Exit method.
            if (functionBtn != BtnStickers)
                StickerAdjustPnl.DataContext = null;

            if (functionBtn != BtnTextNSeals)
                TextSealAdjustPnl.DataContext = null;

            if (functionBtn != BtnFrames)
                ExitPhotoFrame();

            if (functionBtn != BtnEffects)
                ExitPhotoEffects();

            if (functionBtn != BtnFamousMe)
                ExitTouchup();

            if (functionBtn != BtnFamousPals)
                CelebAdjustPnl.DataContext = null;

            if (functionBtn != BtnTouchup)
                ExitTouchup();
        }

        private void HideAllMenus()
        {
            ZoomOptions.AutoAlphaCollapsedTo(0, 0);
            ConfigurationPanel.AutoAlphaCollapsedTo(0, 0);
            StickersMenu.AutoAlphaCollapsedTo(0, 0);
            TextSealsMenu.AutoAlphaCollapsedTo(0, 0);
        }

        /// <summary>
        /// Hides whichever menu the mouse has just left. The visibility check avoids collapsing a
        /// menu that is already hidden.
        /// </summary>
        private void MenuMouseLeave(object sender, MouseEventArgs e)
        {
            UIElement elem = sender as UIElement;
            if (elem != null && elem.IsVisible)
                elem.AutoAlphaCollapsedTo(0, 0);
        }

        /// <summary>
        /// The four radio-button modes only start if pending edits were applied or discarded. If
        /// the user cancels, the button just checked is unchecked again, so the radio state keeps
        /// matching the active mode.
        /// </summary>
        private void FunctionRBChecked(object sender, RoutedEventArgs e)
        {
            if (!CheckUnCommittedChanges())
            {
                if (sender == rbbCrop)
                    rbbCrop.IsChecked = false;
                else if (sender == rbbExposure)
                    rbbExposure.IsChecked = false;
                else if (sender == rbbResize)
                    rbbResize.IsChecked = false;
                else if (sender == rbbRotate)
                    rbbRotate.IsChecked = false;

                return;
            }

            // Other modes are torn down before the new one is entered, so their effects and layers
            // do not carry into it.
            ExitAllFunctionsExcept(sender as ButtonBase);

            if (sender == rbbCrop)
                SwitchToCrop();
            else if (sender == rbbExposure)
                SwitchToExposure();
            else if (sender == rbbResize)
                SwitchToResize();
            else if (sender == rbbRotate)
                SwitchToRotate();
            else if (sender == rbbScribble)
                SwitchToScribble();
            else if (sender == rbbTouchup)
                SwitchToTouchup();
        }

        /// <summary>
        /// Hovering over a function button opens its menu at once. Menus already showing are left
        /// alone.
        /// </summary>
        private void FunctionBtnEnter(object sender, MouseEventArgs e)
        {
            UIElement mnu = null;

            if (sender == BtnStickers)
                mnu = StickersMenu;
            else if (sender == BtnTextNSeals)
                mnu = TextSealsMenu;
            else if (sender == BtnFrames)
                mnu = PhotoFramesMenu;
            else if (sender == BtnEffects)
                mnu = PhotoEffectsMenu;
            else if (sender == BtnTouchup)
                mnu = TouchupMenu;
            else if (sender == BtnScribble)
                mnu = ScribbleMenu;
            else if (sender == BtnFamousPals)
                mnu = CelebsMenu;

            if (mnu != null && !mnu.IsVisible)
                mnu.AutoAlphaCollapsedTo(1, 0.0);
        }

        /// <summary>
        /// Wraps CheckFlatten. When the user declines, it unchecks all four radio-button modes so
        /// none stays selected for a mode that did not start.
        /// </summary>
        private bool CheckFlattenAndResetRBsIfNot(string msg)
        {
            bool bProceed = CheckFlatten(msg);

            if (!bProceed)
            {
                rbbCrop.IsChecked = false;
                rbbExposure.IsChecked = false;
                rbbResize.IsChecked = false;
                rbbRotate.IsChecked = false;
            }

            return bProceed;
        }

        /// <summary>
        /// Flattening is needed when the annotation canvas holds more than one child or ink is
        /// waiting to be saved. "Yes" merges everything via CombineAll and proceeds; "No" returns
        /// false. With nothing to merge it returns true without asking.
        /// </summary>
        private bool CheckFlatten(string msg)
        {
            if (TextAndStickerCanvas.Children.Count > 1 || InkSheet.SavePending)
            {
                bool? response = Host.ShowMessage("Need to combine all elements", msg,
                    "Yes, Proceed..", "No, Cancel.", null);

                if (response.Value)
                    CombineAll();
                else
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Hides the five display layers of the edit view together.
        /// </summary>
        private void HideAllDisplayElements()
        {
            DefaultView.Visibility = Visibility.Hidden;
            TransCanvasBorder.Visibility = Visibility.Hidden;
            InkSheet.Visibility = Visibility.Hidden;
            TextAndStickerCanvas.Visibility = Visibility.Hidden;
            FramePreview.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Returns false only when the user picks "Cancel &amp; go back". Otherwise it applies or
        /// discards the pending edit of the first visible panel, checked in the order effect,
        /// touchup, frame, exposure, and returns true. With no pending edit it returns true at
        /// once.
        /// </summary>
        private bool CheckUnCommittedChanges()
        {
            if (b_PromptCommit)
            {
                string msg = "";

                if (PhotoEffectAdjustPnl.Visibility == Visibility.Visible)
                    msg = "You have added an art effect to your photo. What Would you like to do?";

                else if (TouchupControlPanel.Visibility == Visibility.Visible)
                    msg = "You have added touchup effects to your photo. What Would you like to do?";

                else if (FrameAdjustPnl.Visibility == Visibility.Visible)
                    msg = "You have added a frame to your photo. What Would you like to do?";

                else if (ExposureControlPanel.Visibility == Visibility.Visible)
                    msg = "You have adjusted exposure on your photo. What Would you like to do?";

                bool? response = Host.ShowMessage("You have made changes",
                    msg,
                    "Apply Changes", "Discard Changes", "Cancel & go back");

                // A null response is the third button, so the caller must abort the mode switch.
                if (!response.HasValue)
                {
                    return false;
                }

                if (response.Value)
                {
                    // The accept handlers are called directly with null arguments;
                    // BtnAcceptExposure_Click, for one, uses neither argument.
                    if (PhotoEffectAdjustPnl.Visibility == Visibility.Visible)
                        BtnAcceptEffect_Click(null, null);

                    else if (TouchupControlPanel.Visibility == Visibility.Visible)
                        BtnApplyTouchup_Click(null, null);

                    else if (FrameAdjustPnl.Visibility == Visibility.Visible)
                        BtnAcceptFrame_Click(null, null);

                    else if (ExposureControlPanel.Visibility == Visibility.Visible)
                        BtnAcceptExposure_Click(null, null);
                }

                else
                {
                    if (PhotoEffectAdjustPnl.Visibility == Visibility.Visible)
                        ExitPhotoEffectsFull();
                    else if (TouchupControlPanel.Visibility == Visibility.Visible)
                        ExitTouchUpFull();
                    else if (FrameAdjustPnl.Visibility == Visibility.Visible)
                        ExitPhotoFrame();
                    else if (ExposureControlPanel.Visibility == Visibility.Visible)
                        ExitExposure();
                }
            }

            return true;
        }

        #endregion




        #region Crop Functionality


        /// <summary>
        /// Enters crop mode only after annotations have been merged into the photo. The working
        /// copy is shown on the transform layer, and the crop rectangle starts at half the photo's
        /// size, centred. For example, an 800x600 photo gets a 400x300 box at (200,150).
        /// </summary>
        private void SwitchToCrop()
        {
            if (!CheckFlattenAndResetRBsIfNot("In order to Crop the Image, all Stickers, Text " +
                "\r\nand Scribbles must be Combined to your Photo. " +
                "\r\nYou will not be able to change these afterwards. " +
                "\r\nDo you wish to proceed?"))
            {
                return;
            }

            int width = (int)EditEngine.PhotoWidth;
            int height = (int)EditEngine.PhotoHeight;

            TextAndStickerCanvas.Visibility = Visibility.Hidden;

            TransCanvasBorder.Visibility = Visibility.Visible;
            TransGrid.Visibility = Visibility.Hidden;
            // The CropRectVBrush resource masks the image so the crop area stands out from the
            // rest of it.
            TransImage.OpacityMask = (Brush)FindResource("CropRectVBrush");
            TransImage.Source = EditEngine.WorkingCopy.BmpSource;

            m_CropAdorner.Visibility = Visibility.Visible;
            // Bounds the adorner to the photo, so the crop box cannot be dragged outside the
            // image.
            m_CropAdorner.SetBounds(0, 0, EditEngine.PhotoWidth, EditEngine.PhotoHeight);
            m_CropAdorner.CanRotate = false;

            TransCanvasBorder.Width = width;
            TransCanvasBorder.Height = height;

            numericCropWidth.Value = width / 2;
            numericCropHeight.Value = height / 2;

            // The numeric boxes cannot exceed the photo's size.
            numericCropWidth.Maximum = width;
            numericCropHeight.Maximum = height;

            m_CropAdorner.X = width / 4;
            m_CropAdorner.Y = height / 4;
            m_CropAdorner.SetDimensions(width / 2, height / 2);

            CropRect.Width = width / 2;
            CropRect.Height = height / 2;

            Canvas.SetTop(CropRect, height / 4);
            Canvas.SetLeft(CropRect, width / 4);


            // Crop starts with no size or aspect lock.
            ckbCropMaintainProportions.IsChecked = false;
            ckbCropMaintainSize.IsChecked = false;


            // Reads the size back from the adorner after SetDimensions, so the numeric boxes show
            // the size it actually took.
            double prevWidth = m_CropAdorner.Width;
            double prevHeight = m_CropAdorner.Height;
            numericCropWidth.Value = prevWidth;
            numericCropHeight.Value = prevHeight;

            CropControlPanel.AutoAlphaCollapsedTo(1, 0.0);
            // Fits the photo to the window but does not enlarge it past 100%.
            SizeImageToWindow(true);

            HelpDisplay.SetHelpTopic("4.2.0.0");
        }

        /// <summary>
        /// Restores the annotation layer, hides the crop layer, adorner and panel, and unchecks the
        /// crop button. Cancel, accept and other mode switches all leave crop through it.
        /// </summary>
        private void ExitCrop()
        {
            TextAndStickerCanvas.Visibility = Visibility.Visible;
            TransCanvasBorder.Visibility = Visibility.Hidden;

            m_CropAdorner.Visibility = Visibility.Hidden;
            CropControlPanel.Visibility = Visibility.Hidden;

            rbbCrop.IsChecked = false;

            HelpDisplay.SetHelpTopic("4.1.0.0");
        }

        private void BtnCancelCrop_Click(object sender,RoutedEventArgs e)
        {
            ExitCrop();
        }

        /// <summary>
        /// Cuts the adorner's rectangle, truncated to whole pixels, from EditEngine.Original's
        /// bitmap and applies the result as a named edit before leaving crop mode.
        /// </summary>
        private void BtnAcceptCrop_Click(object sender, RoutedEventArgs e)
        {
            CroppedBitmap cropped
                = new CroppedBitmap(EditEngine.Original.BmpSource,
                        new Int32Rect((int)m_CropAdorner.X, (int)m_CropAdorner.Y, (int)m_CropAdorner.Width, (int)m_CropAdorner.Height)
               );

            EditEngine.ApplyFromImage(cropped, "Crop Photo", "Cropped the photo with the crop tool");

            ExitCrop();
        }


        /// <summary>
        /// Turning the fixed-size lock on also turns on the aspect lock. The equality check stops
        /// the two setters from calling each other without end.
        /// </summary>
        public bool IsFixedSizeCrop
        {
            get { return b_IsFixedSizeCrop; }
            set
            {
                if (b_IsFixedSizeCrop != value)
                {
                    b_IsFixedSizeCrop = value;
                    if (value == true)
                        IsFixedAspectCrop = value;
                }
            }
        }

        /// <summary>
        /// The aspect lock has no field of its own: it is on whenever d_CropFixedAspect is a
        /// number. Turning it on takes width/height from the adorner's current size, and turning it
        /// off also clears the fixed-size lock.
        /// </summary>
        public bool IsFixedAspectCrop
        {
            get { return (!double.IsNaN(d_CropFixedAspect)); }
            set
            {
                if (IsFixedAspectCrop != value)
                {
                    if (value == true)
                        d_CropFixedAspect = m_CropAdorner.Width / m_CropAdorner.Height;
                    else
                    {
                        d_CropFixedAspect = double.NaN;
                        IsFixedSizeCrop = false;
                    }
                }
            }
        }

        /// <summary>
        /// Width divided by height, or NaN when proportions are not locked.
        /// </summary>
        public double CropFixedAspect
        {
            get { return d_CropFixedAspect; }
        }

        /// <summary>
        /// Runs after the user changes the crop box, and applies the active lock. Fixed size snaps
        /// the box back to its last size. Fixed aspect lets the side that changed more in relative
        /// terms drive, and derives the other from the ratio.
        /// </summary>
        private void m_CropAdorner_Updated()
        {
            if (IsFixedSizeCrop)
                m_CropAdorner.SetDimensions(d_LastCropWidth, d_LastCropHeight);
            else if (IsFixedAspectCrop)
            {
                double perc1 = (Math.Abs(m_CropAdorner.Width - d_LastCropWidth)) / d_LastCropWidth;
                double perc2 = (Math.Abs(m_CropAdorner.Height - d_LastCropHeight)) / d_LastCropHeight;

                // For example, with last size 200x100 and ratio 2, a drag to 240x105 gives perc1
                // 0.2 and perc2 0.05. Width drives, so the box becomes 240x120.
                if (perc1 > perc2)
                    m_CropAdorner.SetDimensions(m_CropAdorner.Width, m_CropAdorner.Width / CropFixedAspect);
                else
                    m_CropAdorner.SetDimensions(m_CropAdorner.Height * CropFixedAspect, m_CropAdorner.Height);
            }

            d_LastCropWidth = m_CropAdorner.Width;
            d_LastCropHeight = m_CropAdorner.Height;

            // Without a fixed size, the maximum width and height are the space left between the
            // box's origin and the photo's right and bottom edges.
            if (!IsFixedSizeCrop)
            {
                numericCropHeight.Maximum = EditEngine.PhotoHeight - m_CropAdorner.Y;
                numericCropWidth.Maximum = EditEngine.PhotoWidth - m_CropAdorner.X;
            }

            numericCropWidth.Value = d_LastCropWidth;
            numericCropHeight.Value = d_LastCropHeight;
        }

        /// <summary>
        /// Passes wheel events to the view's handler, so the wheel behaves the same over the crop
        /// adorner as over the view.
        /// </summary>
        private void m_CropAdorner_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            DefaultView_MouseWheel(sender, e);
        }

        /// <summary>
        /// Places the crop box for a chosen preset size. Both locks are cleared first, so the new
        /// width and height are not held back by the old lock. The locks are checked again at the
        /// end, so a ratio is taken from the adorner's size at that moment.
        /// </summary>
        private void CmboCropCommonSizes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CommonImageSize sz = CmboCropCommonSizes.SelectedItem as CommonImageSize;
            if (sz == null)
                return;

            ckbCropMaintainSize.IsChecked = false;
            ckbCropMaintainProportions.IsChecked = false;

            if (!sz.IsUnconstrained)
            {
                // Original aspect: a half-size box centred at quarter offsets, with proportions
                // locked.
                if (sz.IsOriginalAspect)
                {
                    m_CropAdorner.X = EditEngine.PhotoWidth / 4.0;
                    m_CropAdorner.Y = EditEngine.PhotoHeight / 4.0;

                    numericCropWidth.Value = EditEngine.PhotoWidth / 2.0;
                    numericCropHeight.Value = EditEngine.PhotoHeight / 2.0;

                    ckbCropMaintainProportions.IsChecked = true;
                }

                else if (sz.IsOnlyAspectDefinition)
                {
                    double height;
                    double width;
                    double origX;
                    double origY;

                    // Aspect only: the longer side takes half of the photo's matching side and the
                    // other side follows from the ratio. For example, on a 1000x600 photo, ratio 4
                    // gives width 500, origX 250, height 125 and origY 237.5.
                    if (sz.AspectRatio > 1)
                    {
                        //Wider than tall, make width half of the EditEngine.PhotoWidth
                        width = EditEngine.PhotoWidth / 2;
                        origX = width / 2;
                        height = width / sz.AspectRatio;
                        origY = (EditEngine.PhotoHeight - height) / 2;

                        // If the derived height is more than the photo's height, the box is pinned
                        // to the top and takes the full height.
                        if (origY < 0)
                        {
                            origY = 0;
                            height = EditEngine.PhotoHeight;
                        }
                    }
                    else
                    {
                        //Taller than wide, make height half of EditEngine.PhotoHeight
                        height = EditEngine.PhotoHeight / 2;
                        origY = height / 2;
                        width = height * sz.AspectRatio;
                        origX = (EditEngine.PhotoWidth - width) / 2;

                        // Same clamping for a tall ratio whose derived width is more than the
                        // photo's width.
                        if (origX < 0)
                        {
                            origX = 0;
                            width = EditEngine.PhotoWidth;
                        }
                    }

                    m_CropAdorner.X = origX;
                    m_CropAdorner.Y = origY;
                    numericCropWidth.Value = width;
                    numericCropHeight.Value = height;

                    ckbCropMaintainProportions.IsChecked = true;
                }
                else
                {
                    // Exact pixel size: centred on each axis, and clamped to the photo's full
                    // width or height on any axis where it would not fit. Both size and
                    // proportions are locked.
                    double width = sz.Width;
                    double origX = (EditEngine.PhotoWidth - width) / 2;

                    if (origX < 0)
                    {
                        origX = 0;
                        width = EditEngine.PhotoWidth;
                    }

                    double height = sz.Height;
                    double origY = (EditEngine.PhotoHeight - height) / 2;

                    if (origY < 0)
                    {
                        origY = 0;
                        height = EditEngine.PhotoHeight;
                    }

                    m_CropAdorner.X = origX;
                    m_CropAdorner.Y = origY;
                    numericCropWidth.Value = width;
                    numericCropHeight.Value = height;

                    ckbCropMaintainProportions.IsChecked = true;
                    ckbCropMaintainSize.IsChecked = true;
                }
            }

            // Records the resulting size as the reference used by m_CropAdorner_Updated for the
            // next drag.
            d_LastCropWidth = m_CropAdorner.Width;
            d_LastCropHeight = m_CropAdorner.Height;
        }

        /// <summary>
        /// Does nothing while the size is locked. With proportions locked, height is derived from
        /// the new width; if that height passes its maximum, height is capped and width is derived
        /// back from it.
        /// </summary>
        private void numericCropWidth_ValueChanged(double newValue)
        {
            if (IsFixedSizeCrop)
                return;

            if (IsFixedAspectCrop)
            {
                double newHeight = numericCropWidth.Value / CropFixedAspect;
                double newWidth = numericCropWidth.Value;

                // For example, with ratio 2, a width of 800 and a maximum height of 300, the
                // height would be 400. It is capped at 300 and the width becomes 600.
                if (newHeight > numericCropHeight.Maximum)
                {
                    newHeight = numericCropHeight.Maximum;
                    newWidth = newHeight * CropFixedAspect;
                }

                m_CropAdorner.SetDimensions(newWidth, newHeight);

                // Each box is written back only when its whole-number part changes, which keeps
                // the two handlers from bouncing small fractional updates back and forth.
                if ((int)numericCropHeight.Value != (int)newHeight)
                    numericCropHeight.Value = newHeight;

                if ((int)numericCropWidth.Value != (int)newWidth)
                    numericCropWidth.Value = newWidth;
            }
            else
            {
                if (numericCropHeight != null)
                    m_CropAdorner.SetDimensions(numericCropWidth.Value, numericCropHeight.Value);
            }
        }
        /// <summary>
        /// Mirrors the width handler, with height driving and width derived and capped. Any
        /// exception is logged rather than allowed to escape the value-change event.
        /// </summary>
        private void numericCropHeight_ValueChanged(double newValue)
        {
            try
            {
                if (!IsFixedSizeCrop)
                {
                    if (IsFixedAspectCrop)
                    {
                        double newWidth = numericCropHeight.Value * CropFixedAspect;
                        double newHeight = numericCropHeight.Value;

                        if (newWidth > numericCropWidth.Maximum)
                        {
                            newWidth = numericCropWidth.Maximum;
                            newHeight = newWidth / CropFixedAspect;
                        }

                        m_CropAdorner.SetDimensions(newWidth, newHeight);

                        if ((int)numericCropWidth.Value != (int)newWidth)
                            numericCropWidth.Value = newWidth;

                        if ((int)numericCropHeight.Value != (int)newHeight)
                            numericCropHeight.Value = newHeight;
                    }
                    else
                    {
                        // Without the aspect lock, a resize is applied only when both boxes hold
                        // positive values.
                        if (numericCropWidth != null && numericCropWidth.Value > 0 && numericCropHeight != null && numericCropHeight.Value > 0)
                            m_CropAdorner.SetDimensions(numericCropWidth.Value, numericCropHeight.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                WelnoTixConfig.Instance.LogError(ex);
            }
        }

        /// <summary>
        /// Locks the size. Setting min and max to the current values freezes both numeric boxes,
        /// and the adorner's resize handles are turned off. The proportions box is set to match,
        /// since locking the size also locks the aspect.
        /// </summary>
        private void ckbCropMaintainSize_Checked(object sender, RoutedEventArgs e)
        {
            IsFixedSizeCrop = true;
            ckbCropMaintainProportions.IsChecked = IsFixedAspectCrop;
            m_CropAdorner.CanResize = false;

            numericCropHeight.Maximum = numericCropHeight.Value;
            numericCropWidth.Maximum = numericCropWidth.Value;

            numericCropHeight.Minimum = numericCropHeight.Value;
            numericCropWidth.Minimum = numericCropWidth.Value;
        }

        /// <summary>
        /// Unlocks the size. The maximums go back to the space remaining from the box's origin, and
        /// the minimum side goes back to 8.
        /// </summary>
        private void ckbCropMaintainSize_Unchecked(object sender, RoutedEventArgs e)
        {
            IsFixedSizeCrop = false;
            ckbCropMaintainProportions.IsChecked = IsFixedAspectCrop;
            m_CropAdorner.CanResize = true;

            numericCropHeight.Maximum = EditEngine.PhotoHeight - m_CropAdorner.Y;
            numericCropWidth.Maximum = EditEngine.PhotoWidth - m_CropAdorner.X;

            numericCropHeight.Minimum = 8;
            numericCropWidth.Minimum = 8;
        }

        /// <summary>
        /// Clearing proportions also clears the size lock, so the size box is updated to match.
        /// </summary>
        private void ckbCropMaintainProportions_Unchecked(object sender, RoutedEventArgs e)
        {
            IsFixedAspectCrop = false;
            ckbCropMaintainSize.IsChecked = IsFixedSizeCrop;
        }

        /// <summary>
        /// Locks the ratio of the current box. The size box is set from IsFixedSizeCrop, which this
        /// does not change.
        /// </summary>
        private void ckbCropMaintainProportions_Checked(object sender, RoutedEventArgs e)
        {
            IsFixedAspectCrop = true;
            ckbCropMaintainSize.IsChecked = IsFixedSizeCrop;
        }
        #endregion



        #region Exposure Functionality

        /// <summary>
        /// Previews exposure without changing pixels. The HSB effect sits on EditSpace and the
        /// brightness/contrast effect on DefaultView, so both shaders apply to the preview.
        /// </summary>
        private void SwitchToExposure()
        {
            //Select nothing
            SelectPixElement(null);

            ExposureControlPanel.AutoAlphaCollapsedTo(1, 0.0);
            ExposureReset();

            // A contrast of 1 is neutral, the same value the contrast slider gives at 0.
            m_ExposureBrightnessContrastEffect.Contrast = 1;

            EditSpace.Effect = m_ExposureHSBEffect;
            DefaultView.Effect = m_ExposureBrightnessContrastEffect;
            DefaultView.Visibility = Visibility.Visible;

            // The temperature effect takes the working copy as both source and target.
            m_TempAdjEffect.Init(EditEngine.WorkingCopy, EditEngine.WorkingCopy);

            SizeImageToWindow(true);

            HelpDisplay.SetHelpTopic("4.5.0.0");
        }

        /// <summary>
        /// Removes both preview shaders, cancels the temperature effect and EditEngine's pending
        /// state, and clears b_PromptCommit so leaving does not ask again. Accept also ends here,
        /// after its render.
        /// </summary>
        private void ExitExposure()
        {
            m_TempAdjEffect.Cancel();
            EditSpace.Effect = null;
            DefaultView.Effect = null;

            EditEngine.Cancel();

            ExposureControlPanel.Visibility = Visibility.Hidden;

            rbbExposure.IsChecked = false;

            HelpDisplay.SetHelpTopic("4.1.0.0");
            b_PromptCommit = false;
        }

        /// <summary>
        /// Bakes the previewed exposure into the photo by rendering EditSpace, which includes the
        /// shader effects, through EditEngine.RenderAndApply.
        /// </summary>
        private void BtnAcceptExposure_Click(object sender, RoutedEventArgs e)
        {
            //Take out any annotations, if any
            TextAndStickerCanvas.Visibility = Visibility.Hidden;

            EditEngine.RenderAndApply
                (EditSpace,
                "Adjust Exposure", "Adjust photo exposure parameters -Brightness, Contrast, Saturation, Temperature"
                );

            //Bring back any annotations, if any
            TextAndStickerCanvas.Visibility = Visibility.Visible;

            ExitExposure();
        }

        private void BtnCancelExposure_Click(object sender, RoutedEventArgs e)
        {
            ExitExposure();
        }

        /// <summary>
        /// Negative brightness is divided by 100 and positive by 200, so darkening goes twice as
        /// far per step. For example, -50 gives -0.5 and 50 gives 0.25.
        /// </summary>
        private void ExposureBrightnessSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            double d = ExposureBrightnessSlider.Value;

            if (d < 0) d = d / 100;
            else if (d > 0) d = d / 200;

            m_ExposureBrightnessContrastEffect.Brightness = d;
            if (ExposureControlPanel.Visibility == Visibility.Visible)
                b_PromptCommit = true;
        }

        private void ExposureContrastSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            // The slider is centred on 0 and maps to a contrast factor centred on 1. For example,
            // 50 gives 1.5 and -50 gives 0.5.
            m_ExposureBrightnessContrastEffect.Contrast = ExposureContrastSlider.Value / 100 + 1;
            if (ExposureControlPanel.Visibility == Visibility.Visible)
                b_PromptCommit = true;
        }


        /// <summary>
        /// Each slider change marks an edit to confirm, but only while the exposure panel is
        /// visible, so resets made while it is hidden do not set b_PromptCommit.
        /// </summary>
        private void ExposureSaturationSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            double val = ExposureSaturationSlider.Value;

            // The desaturating side maps -100..0 onto 0..1, and the positive side 0..100 onto 1..2.
            if (val < 0) val = val / 100 + 1;
            else if (val >= 0) val = val / 100 + 1;

            m_ExposureHSBEffect.Saturation = val;
            if (ExposureControlPanel.Visibility == Visibility.Visible)
                b_PromptCommit = true;
        }

        private void ExposureTemperatureSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            // The temperature slider value is cast to an int before it is passed to the effect.
            m_TempAdjEffect.Temperature = (int)ExposureTemperatureSlider.Value;
            if (ExposureControlPanel.Visibility == Visibility.Visible)
                b_PromptCommit = true;
        }

        /// <summary>
        /// Resets the sliders, then renders an auto-level pass from the original into the working
        /// copy. The effect is cancelled once it has rendered, and the result is marked as an edit
        /// to confirm.
        /// </summary>
        private void ExposureAutofixBtn_Click(object sender, RoutedEventArgs e)
        {
            ExposureReset();

            AutoLevelEffect ale = new AutoLevelEffect();
            ale.Init(EditEngine.Original, null);
            ale.Render(EditEngine.WorkingCopy);
            ale.Cancel();
            b_PromptCommit = true;
        }

        /// <summary>
        /// A manual reset counts as no change, so leaving afterwards does not prompt.
        /// </summary>
        private void ExposureResetBtn_Click(object sender, RoutedEventArgs e)
        {
            ExposureReset();
            b_PromptCommit = false;
        }

        /// <summary>
        /// Neutral settings: 0 on the brightness, contrast and saturation sliders and 7000 for
        /// temperature. Each assignment raises the matching ValueChanged handler only if the value
        /// actually changes.
        /// </summary>
        private void ExposureReset()
        {
            ExposureBrightnessSlider.Value = 0;
            ExposureContrastSlider.Value = 0;
            ExposureSaturationSlider.Value = 0;
            ExposureTemperatureSlider.Value = 7000;
        }
        #endregion
    }

}
