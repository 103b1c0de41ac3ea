/*
 * Drives the photo editor's basic touch-up modes: resizing, rotating and flipping, freehand
 * scribbling with brushes or XAML stencils, and applying a touch-up effect. Each mode follows the
 * same pattern: a SwitchTo method hides the layers that must not be edited and shows a control
 * panel, slider and button handlers change a preview element, and an accept handler calls
 * EditEngine.RenderAndApply on that element before the matching Exit method restores the normal
 * view. Resize and rotate first ask to merge stickers, text and scribbles into the photo and stop
 * if the user declines. Scribble state is shared through ScribbleControlPanel.DataContext, which
 * SwitchToScribble sets to InkSheet and most scribble handlers read back as a DrawingBoardControl.
 * Stencil options come from tokens in the stencil XAML's root element name.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WelnoTix.UIControls;
using System.Windows.Resources;
using WelnoTix.AssetManager;
using WelnoTix.Base;
using WelnoTix.Imaging;
using Artefact.Animation;
using System.IO;
using WelnoTix.PhotoEffects;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

namespace Amazifier
{
    #region Touchup Handlers
    public sealed partial class PhotoEditorCtrl
    {
        /// <summary>
        /// Enters resize mode by stretching DefaultView to an explicit size that the two sliders
        /// control, so the preview already shows the resized result that BtnAcceptResize_Click
        /// renders.
        /// </summary>
        private void SwitchToResize()
        {
            // When the merge check returns false, the method returns before any resize state is
            // set, so b_Resizing stays false and the slider handlers keep ignoring changes.
            if (!CheckFlattenAndResetRBsIfNot("In order to Resize the Image, all Stickers, Text\r\n and Scribbles must be Combined to your Photo. \r\nYou will not be able to change these afterwards. \r\nDo you wish to proceed?"))
                return;

            // Aspect locking is turned on before the sliders are given values, so the first value
            // changes keep the photo's proportions.
            ResizeKeepAspectChkBox.IsChecked = true;
            // The slider and common-size handlers all return early unless this flag is set, so the
            // slider setup below must come after it.
            b_Resizing = true;

            //Set the size sliders
            ResizeWidthSlider.Minimum = 10;
            // Each slider can range from 10 pixels up to eight times the current size, so an 800
            // by 600 photo allows widths of 10 to 6400 and heights of 10 to 4800.
            ResizeWidthSlider.Maximum = EditEngine.PhotoWidth * 8;
            ResizeWidthSlider.Value = EditEngine.PhotoWidth;
            ResizeHeightSlider.Minimum = 10;
            ResizeHeightSlider.Maximum = EditEngine.PhotoHeight * 8;
            ResizeHeightSlider.Value = EditEngine.PhotoHeight;

            //Prepare for resize
            DefaultView.Visibility = Visibility.Visible;
            // Fill makes the image take whatever Width and Height SetResizeSize gives DefaultView,
            // even when they break the photo's proportions.
            DefaultView.Stretch = Stretch.Fill;

            // Stickers, text, ink and the rotate canvas are hidden so the preview and the render
            // show only the photo being resized.
            TextAndStickerCanvas.Visibility = Visibility.Hidden;
            InkSheet.Visibility = Visibility.Hidden;
            TransCanvasBorder.Visibility = Visibility.Hidden;

            //Start resize at original size by default
            SetResizeSize(EditEngine.PhotoWidth, EditEngine.PhotoHeight);

            //Show the dialog
            ResizeControlPanel.AutoAlphaCollapsedTo(1);
            // The preview is sized to the window after the panel appears; ExitResize does not call
            // it again.
            SizeImageToWindow(true);

            //Show the Help
            HelpDisplay.SetHelpTopic("4.3.0.0");
        }
        /// <summary>
        /// Undoes the changes made by SwitchToResize; it runs after both accept and cancel.
        /// </summary>
        private void ExitResize()
        {
            // Clearing the flag first makes the slider handlers ignore any value changes made
            // while the panel closes.
            b_Resizing = false;
            DefaultView.Stretch = Stretch.None;

            ResizeControlPanel.Visibility = Visibility.Hidden;

            TextAndStickerCanvas.Visibility = Visibility.Visible;
            InkSheet.Visibility = Visibility.Visible;

            // In WPF a NaN Width or Height means automatic sizing, so DefaultView goes back to the
            // image's own size instead of the last slider size.
            SetResizeSize(double.NaN, double.NaN);
            rbbResize.IsChecked = false;
            HelpDisplay.SetHelpTopic("4.1.0.0");
        }
        /// <summary>
        /// Sets the preview element's size; during resize this size is what RenderAndApply turns
        /// into the new photo dimensions.
        /// </summary>
        private void SetResizeSize(double w, double h)
        {
            DefaultView.Width = w;
            DefaultView.Height = h;
        }
        /// <summary>
        /// Handles width changes: with aspect locked it moves the height slider to match, and
        /// without the lock it applies both sliders as they are.
        /// </summary>
        private void ResizeWidthSlider_ValueChanged(double newValue)
        {
            if (!b_Resizing)
                return;

            // Any exception thrown while reading or setting the sliders is swallowed, so a failed
            // update leaves the preview at its previous size.
            try // cuz sometimes the height slider is null??? not sure why atm.
            {
                if (ResizeKeepAspectChkBox.IsChecked.Value)
                {
                    // Height follows from width divided by PhotoAspect; with PhotoAspect 1.25, a
                    // width of 1000 gives a height of 800.
                    double newh = ResizeWidthSlider.Value / EditEngine.PhotoAspect;
                    // Comparing whole numbers ends the back-and-forth between the two sliders. If
                    // setting the height to 800 runs the height handler, it computes 800 times
                    // 1.25 = 1000, which matches this width, so that handler only applies the size
                    // and does not set the width again.
                    if ((int)newh == ((int)ResizeHeightSlider.Value))
                    {
                        //The height slider already changed 
                        //because of this width change previously
                        SetResizeSize(ResizeWidthSlider.Value, ResizeHeightSlider.Value);
                    }
                    else ResizeHeightSlider.Value = newh;
                }
                else SetResizeSize(ResizeWidthSlider.Value, ResizeHeightSlider.Value);
            }
            catch { }
            return;
        }
        /// <summary>
        /// Mirror of the width handler: height times PhotoAspect gives the width, and the same
        /// whole-number comparison stops the two sliders from updating each other without end.
        /// </summary>
        private void ResizeHeightSlider_ValueChanged(double newValue)
        {
            if (!b_Resizing)
                return;

            try // cuz sometimes the width slider is null??? not sure why atm.
            {
                if (ResizeKeepAspectChkBox.IsChecked.Value)
                {
                    // With PhotoAspect 1.25, a height of 600 gives a width of 750; the fractional
                    // part is dropped only for the equality test.
                    double neww = ResizeHeightSlider.Value * EditEngine.PhotoAspect;
                    if ((int)neww == ((int)ResizeWidthSlider.Value))
                    {
                        //The width slider already changed 
                        //because of this height change previously
                        SetResizeSize(ResizeWidthSlider.Value, ResizeHeightSlider.Value);
                    }
                    else ResizeWidthSlider.Value = neww;
                }
                else SetResizeSize(ResizeWidthSlider.Value, ResizeHeightSlider.Value);
            }
            catch { }
            return;
        }

        /// <summary>
        /// Applies a preset from the common-sizes list; each kind of preset changes the aspect lock
        /// and sliders differently and then returns.
        /// </summary>
        private void CmboResizeCommonSizes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!b_Resizing)
                return;

            CommonImageSize x = CmboResizeCommonSizes.SelectedItem as CommonImageSize;
            if (x == null)
                return;

            // An unconstrained preset only releases the aspect lock and leaves the current size
            // alone.
            if (x.IsUnconstrained) //Unconstrained
            {
                ResizeKeepAspectChkBox.IsChecked = false;
                return;
            }
            if (x.IsOriginalAspect) //Original aspect
            {
                // Moving the height up by one and back down makes the height handler run twice
                // with the lock now on, so the width snaps back to the photo's own proportions at
                // the current height.
                ResizeKeepAspectChkBox.IsChecked = true;
                ResizeHeightSlider.Value = ResizeHeightSlider.Value + 1;
                ResizeHeightSlider.Value = ResizeHeightSlider.Value - 1;
                return;
            }
            if (x.IsOnlyAspectDefinition) //Disable, set aspect
            {
                ResizeKeepAspectChkBox.IsChecked = false;
                // An aspect-only preset keeps the height and derives the width; a height of 600
                // with AspectRatio 1.5 gives a width of 900.
                ResizeWidthSlider.Value = (double)(ResizeHeightSlider.Value * x.AspectRatio);
                return;
            }

            //Finally, set the values
            if (ResizeKeepAspectChkBox.IsChecked.Value) ResizeKeepAspectChkBox.IsChecked = false;

            // The lock is released above, so setting the height first does not change the width,
            // and both preset dimensions are applied exactly.
            ResizeHeightSlider.Value = (double)x.Height;
            ResizeWidthSlider.Value = (double)x.Width;
        }
        private void BtnAcceptResize_Click(object sender, RoutedEventArgs e)
        {
            // The preview as currently sized is rendered into the photo, and the mode is then
            // closed.
            EditEngine.RenderAndApply(DefaultView, "Resize Photo", "");
            ExitResize();
        }
        private void BtnCancelResize_Click(object sender, RoutedEventArgs e)
        {
            ExitResize();
        }
        /// <summary>
        /// Sets the sliders back to the photo's stored size; with the lock on, each change goes
        /// through the usual aspect sync.
        /// </summary>
        private void ResizeResetBtn_Click(object sender, RoutedEventArgs e)
        {
            ResizeHeightSlider.Value = EditEngine.PhotoHeight;
            ResizeWidthSlider.Value = EditEngine.PhotoWidth;
        }

        /// <summary>
        /// Enters rotate mode by showing the photo as TransImage inside TransCanvasBorder, which
        /// the rotation, flip and quarter-turn handlers change. DefaultView is hidden meanwhile.
        /// </summary>
        private void SwitchToRotate()
        {
            if (!CheckFlattenAndResetRBsIfNot("In order to Rotate the Image, all Stickers, Text\r\n and Scribbles must be Combined to your Photo. \r\nYou will not be able to change these afterwards. \r\nDo you wish to proceed?"))
                return;

            //Prepare for rotate
            TransCanvasBorder.Visibility = Visibility.Visible;
            TransGrid.Visibility = Visibility.Visible;

            // Any opacity mask left on TransImage is removed so the whole photo is visible while
            // it is rotated.
            TransImage.OpacityMask = null;

            TransImage.Source = EditEngine.WorkingCopy.BmpSource;
            RotateControlPanel.AutoAlphaCollapsedTo(1);
            DefaultView.Visibility = Visibility.Hidden;

            TextAndStickerCanvas.Visibility = Visibility.Hidden;
            InkSheet.Visibility = Visibility.Hidden;

            // RotateReset also sets TransImage.Source, so the assignment above is repeated, and
            // the view is then fitted to the window.
            RotateReset(true);
            HelpDisplay.SetHelpTopic("4.4.0.0");
        }
        /// <summary>
        /// Returns the rotate preview to an unflipped, unrotated state at the photo's size, and
        /// reloads the source so that any quarter turns already applied are discarded.
        /// </summary>
        private void RotateReset(bool sizeInWnd)
        {
            bVerFlipped = false;
            bHorFlipped = false;

            // Scale 1,1 around the centre removes any flip that BtnFlipVert_Click or
            // BtnFlipHor_Click applied.
            TransImage.SetScaleTransform(1, 1, 0.5, 0.5, true);
            RotateSlider.Value = 0;

            TransCanvasBorder.Width = EditEngine.PhotoWidth;
            TransCanvasBorder.Height = EditEngine.PhotoHeight;

            if (EditEngine != null && EditEngine.WorkingCopy != null)
                TransImage.Source = EditEngine.WorkingCopy.BmpSource;
            else
                TransImage.Source = null;

            // NaN clears the canvas offsets that RotateSlider_ValueChanged sets, so the image sits
            // at the top left of the border again.
            TransImage.SetValue(Canvas.TopProperty, double.NaN);
            TransImage.SetValue(Canvas.LeftProperty, double.NaN);

            if (sizeInWnd) SizeImageToWindow(true);
        }
        /// <summary>
        /// Shared exit for accept and cancel; resetting first means a cancelled rotation leaves
        /// nothing behind in TransImage.
        /// </summary>
        private void ExitRotate()
        {
            RotateReset(false);

            TransCanvasBorder.Visibility = Visibility.Hidden;
            TransGrid.Visibility = Visibility.Hidden;
            RotateControlPanel.Visibility = Visibility.Hidden;
            DefaultView.Visibility = Visibility.Visible;

            TextAndStickerCanvas.Visibility = Visibility.Visible;
            InkSheet.Visibility = Visibility.Visible;

            rbbRotate.IsChecked = false;
            HelpDisplay.SetHelpTopic("4.1.0.0");
        }
        private void BtnAcceptRotate_Click(object sender, RoutedEventArgs e)
        {
            // TransGrid is hidden before rendering so it is not part of the rendered TransCanvas.
            TransGrid.Visibility = Visibility.Hidden;
            EditEngine.RenderAndApply(TransCanvas, "Rotate Photo", "Rotate the Photo with the Rotate Photo Tool");
            ExitRotate();
        }
        private void BtnCancelRotate_Click(object sender, RoutedEventArgs e)
        {
            ExitRotate();
        }
        private void BtnResetRotate_Click(object sender, RoutedEventArgs e)
        {
            RotateReset(true);
        }
        /// <summary>
        /// Shrinks TransCanvasBorder to a crop of the rotated image and offsets TransImage so its
        /// centre stays at the border's centre. The slider value is in degrees, and its sign is
        /// dropped, so turning left or right by the same amount gives the same crop size.
        /// </summary>
        private void RotateSlider_ValueChanged(object sender, RoutedEventArgs e)
        {
            int w = ((BitmapSource)TransImage.Source).PixelWidth;
            int h = ((BitmapSource)TransImage.Source).PixelHeight;
            double angle = RotateSlider.Value / 180 * Math.PI;
            angle = Math.Abs(angle);

            double newW;
            double newH;

            // The dividing expression is the extent of the rotated image along one axis. For a 400
            // by 300 image it is 300 at 0 degrees, giving 400 by 300, and 400 at 90 degrees,
            // giving 300 by 225. The landscape and portrait branches use mirrored formulas.
            if (w >= h)
            {
                newW = (w * h) / (w * Math.Sin(angle) + h * Math.Cos(angle));
                newH = (h * h) / (w * Math.Sin(angle) + h * Math.Cos(angle));
            }
            else
            {
                newH = (h * w) / (h * Math.Sin(angle) + w * Math.Cos(angle));
                newW = (w * w) / (h * Math.Sin(angle) + w * Math.Cos(angle));
            }

            TransCanvasBorder.Width = newW;
            TransCanvasBorder.Height = newH;

            // The offsets are half the size difference; for 400 by 300 at 90 degrees, Top is (225
            // - 300) / 2 = -37.5 and Left is (300 - 400) / 2 = -50, so the crop is taken from the
            // middle.
            TransImage.SetValue(Canvas.TopProperty, (newH - h) / 2);
            TransImage.SetValue(Canvas.LeftProperty, (newW - w) / 2);

        }

        private void BtnFlipVert_Click(object sender, RoutedEventArgs e)
        {
            // Setting the slider to zero first clears any free rotation and its crop before the
            // flip is applied.
            RotateSlider.Value = 0;
            bVerFlipped = !bVerFlipped;
            // Both flags are passed on every flip, so flipping one axis keeps the other axis's
            // flip; the scale is centred on the image.
            TransImage.SetScaleTransform((bVerFlipped ? -1 : 1), (bHorFlipped ? -1 : 1), 0.5, 0.5, true);
        }
        private void BtnFlipHor_Click(object sender, RoutedEventArgs e)
        {
            RotateSlider.Value = 0;
            bHorFlipped = !bHorFlipped;
            TransImage.SetScaleTransform((bVerFlipped ? -1 : 1), (bHorFlipped ? -1 : 1), 0.5, 0.5, true);
        }
        /// <summary>
        /// Quarter turns change the bitmap itself rather than a transform, so width and height
        /// swap: a 400 by 300 source becomes 300 by 400, and the border is resized to match.
        /// </summary>
        private void BtnRotate90CCW_Click(object sender, RoutedEventArgs e)
        {
            RotateSlider.Value = 0;
            TransImage.Source = new TransformedBitmap(TransImage.Source as BitmapSource, new RotateTransform(-90));
            TransCanvasBorder.Width = ((BitmapSource)TransImage.Source).PixelWidth;
            TransCanvasBorder.Height = ((BitmapSource)TransImage.Source).PixelHeight;
        }
        private void BtnRotate90CW_Click(object sender, RoutedEventArgs e)
        {
            RotateSlider.Value = 0;
            TransImage.Source = new TransformedBitmap(TransImage.Source as BitmapSource, new RotateTransform(90));
            TransCanvasBorder.Width = ((BitmapSource)TransImage.Source).PixelWidth;
            TransCanvasBorder.Height = ((BitmapSource)TransImage.Source).PixelHeight;
        }


        /// <summary>
        /// Enters scribble mode after closing any other active function and clearing the photo
        /// element selection.
        /// </summary>
        private void SwitchToScribble()
        {
            ExitAllFunctionsExcept(null);
            //Set photo selection to none
            SelectPixElement(null);

            //Prepare for Scribble
            ScribbleControlPanel.DataContext = InkSheet;
            // The DataContext set above is what btnScribbleMode_Click, btnScribbleClear_Click,
            // SetupStencil and the stroke colour picker read back as a DrawingBoardControl.
            ScribbleControlPanel.AutoAlphaCollapsedTo(1);
            // InkSheet receives mouse input only while this mode is on; ExitScribble turns it off
            // again.
            InkSheet.IsHitTestVisible = true;
            CustomCursorPlane.Visibility = Visibility.Visible;
        }
        private void ExitScribble()
        {
            //Make the control panel go away
            ScribbleControlPanel.AutoAlphaCollapsedTo(0);
            InkSheet.IsHitTestVisible = false;

            CustomCursorPlane.Visibility = Visibility.Hidden;
            rbbScribble.IsChecked = false;
            HelpDisplay.SetHelpTopic("4.1.0.0");
        }
        /// <summary>
        /// Switches the drawing board between erase, brush and stencil modes. Besides button
        /// clicks, it is called directly with the strings "brush" or "stencil" as sender and null
        /// event arguments.
        /// </summary>
        private void btnScribbleMode_Click(object sender, RoutedEventArgs e)
        {
            DrawingBoardControl d = ScribbleControlPanel.DataContext as DrawingBoardControl;
            if (d == null)
                return;

            if (sender == btnScribbleErase)
            {
                if (btnScribbleErase.IsChecked.Value)
                {
                    d.IsEraseMode = true;
                }
                else //Back to Brush or stencil mode
                {
                    // When erase is turned off, the mode goes back to whichever grid is showing:
                    // the pen grid means brush, otherwise stencil.
                    if (PenGrid.Visibility == Visibility.Visible)
                        d.IsBrushMode = true;
                    else
                        d.IsStencilMode = true;
                }
            }
            else if (sender is string && (string)sender == "stencil")
            {
                d.IsStencilMode = true;

                StencilGrid.Visibility = Visibility.Visible;
                PenGrid.Visibility = Visibility.Hidden;
                HelpDisplay.SetHelpTopic("4.9.2.0");

                // Picking brush or stencil unchecks the erase toggle so the button matches the
                // board's mode.
                btnScribbleErase.IsChecked = false;
            }
            else if (sender is string && (string)sender == "brush")
            {
                d.IsBrushMode = true;

                StencilGrid.Visibility = Visibility.Hidden;
                PenGrid.Visibility = Visibility.Visible;
                HelpDisplay.SetHelpTopic("4.9.3.0");

                btnScribbleErase.IsChecked = false;
            }
        }
        private void btnScribbleClose_Click(object sender, RoutedEventArgs e)
        {

            ExitScribble();
        }
        /// <summary>
        /// Renders the ink into the photo and leaves scribble mode, after the premium prompt when a
        /// stencil that failed the premium check was chosen.
        /// </summary>
        private void btnScribbleApply_Click(object sender, RoutedEventArgs e)
        {
            if (b_TryPremiumScribbleItem)
            {
                bool? wants = Host.ShowMessage("Premium Brushes Selected", "Sorry, but you have chosen magic brushes which are reserved for our premium users. Why not purchase a premium subscription and get all the magic brushes and a whole lot more?", "Get Premium!", "No Thanks", null);
                // Declining the message or the upgrade dialog returns early, so the ink stays on
                // the sheet unapplied and scribble mode stays open.
                if (!wants.Value || !Host.ShowUpgradeDialog(true))
                    return;
            }
            //Apply and exit
            TextAndStickerCanvas.Visibility = Visibility.Hidden;
            // Text and stickers are hidden only while EditSpace is rendered, so the scribbles are
            // merged into the photo while those items stay editable.
            EditEngine.RenderAndApply(EditSpace, "Scribble", "");
            TextAndStickerCanvas.Visibility = Visibility.Visible;

            ExitScribble();
        }
        private void btnScribbleClear_Click(object sender, RoutedEventArgs e)
        {
            DrawingBoardControl d = ScribbleControlPanel.DataContext as DrawingBoardControl;
            if (d == null)
                return;

            d.Clear();
        }
        /// <summary>
        /// Picking a brush also enters scribble mode when its panel is hidden, unless
        /// CheckUnCommittedChanges returns false, and then switches the board to brush mode.
        /// </summary>
        private void ScribbleBrushList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ScribbleControlPanel.Visibility != Visibility.Visible)
            {
                if (!CheckUnCommittedChanges())
                    return;

                SwitchToScribble();
            }

            //Select Brushed and VM 
            btnScribbleMode_Click("brush", null);

            // Items that are not SolidColorBrush only switch the mode and leave the colour as it
            // was.
            SolidColorBrush br = ScribbleBrushList.SelectedItem as SolidColorBrush;
            if (br != null)
            {
                InkSheet.BrushColor = br.Color;
                StrokeColorRect.Fill = br;
            }
        }
        private void ScribbleStencilList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            WelnoTix.AssetManager.Stencil stn = ScribbleStencilList.SelectedItem as WelnoTix.AssetManager.Stencil;
            if (stn == null)
                return;

            // A failed premium check does not block the choice; it only sets the flag that
            // btnScribbleApply_Click checks. This method never clears the flag again.
            bool premium = Host.ValidatePremium(stn);
            if (!premium)
                b_TryPremiumScribbleItem = true;

            if (ScribbleControlPanel.Visibility != Visibility.Visible)
            {
                if (!CheckUnCommittedChanges())
                    return;

                SwitchToScribble();
            }

            //Select Brushed and VM 
            btnScribbleMode_Click("stencil", null);

            // A stencil with no local XAML path is downloaded first, and SetupStencil is not
            // called here for it.
            if (stn.StencilXaml == null)
            {
                //Download and show after begin, instead of showing stencil
                BeginDownloadAsset(stn);
            }
            else
            {
                SetupStencil(stn);

            }
        }
        /// <summary>
        /// Loads a stencil's XAML file, sets the drawing board's random options from tokens in the
        /// root element's name, gives the board the pattern shapes to stamp, and collects the
        /// gradient stops whose colour the user may pick.
        /// </summary>
        private void SetupStencil(WelnoTix.AssetManager.Stencil s)
        {
            DrawingBoardControl db = ScribbleControlPanel.DataContext as DrawingBoardControl;
            if (db == null || s == null)
                return;

            FrameworkElement fe = null;

            try
            {
                using (FileStream fs = File.OpenRead(s.StencilXaml))
                {
                    fe = System.Windows.Markup.XamlReader.Load(fs) as FrameworkElement;
                }
            }
            catch { }
            // A missing or unreadable file, or XAML whose root is not a FrameworkElement, ends the
            // setup before any setting or toggle is changed.
            if (fe == null)
                return;

            //Read stencil settings 

            //Disable all randoms by default
            db.RandomizeColor = false;
            // Every random option and toggle is reset so that only the features named by this
            // stencil end up enabled.
            db.RandomizeOpacity = false;
            db.RandomizeSize = db.RandomizeLocation = false;
            db.RandomizeRotation = 0;

            //Disable all UI random toggles
            ScribbleToggleRandAngle.IsEnabled = false;
            ScribbleToggleRandColor.IsEnabled = false;
            ScribbleToggleRandScatter.IsEnabled = false;
            ScribbleToggleRandOpacity.IsEnabled = false;

            //Disable all (fails at DB level) UI random toggles
            ScribbleToggleRandAngle.IsChecked = false;
            ScribbleToggleRandColor.IsChecked = false;
            ScribbleToggleRandScatter.IsChecked = false;
            ScribbleToggleRandOpacity.IsChecked = false;

            string s_rot;
            string s_trans;
            string s_temp;
            string s_opac;
            string s_density;
            int i_density;
            //Determine features to enable layers
            if (!String.IsNullOrEmpty(fe.Name)) //If there's an element name at all
            {
                // The name is split on underscores and each part is matched by prefix. For example
                // "Leaf_CanRotate45_CanRandSizeLoc3_DefDensity20" gives a rotation of 45, a
                // population density of 3 with size and location randomised, and a density slider
                // of 20; "Leaf" matches nothing and is skipped.
                string[] sl = fe.Name.Split('_');
                foreach (string word in sl)
                {
                    // Each part has its own try block, so a part whose number fails to parse is
                    // skipped and the later parts are still read.
                    try
                    {
                        if (word.StartsWith("CanRotate"))
                        {
                            s_rot = word.Substring(9);
                            if (!String.IsNullOrEmpty(s_rot))
                            {
                                // The two infinities act as markers rather than angles. AutoPerp
                                // and a bare CanRotate both give positive infinity, AutoPara gives
                                // negative infinity, and any other suffix must parse as a whole
                                // number.
                                if (s_rot.StartsWith("AutoPerp"))
                                    db.RandomizeRotation = double.PositiveInfinity;
                                else if (s_rot.StartsWith("AutoPara"))
                                    db.RandomizeRotation = double.NegativeInfinity;
                                else
                                    db.RandomizeRotation = Int32.Parse(s_rot);
                            }
                            else
                                db.RandomizeRotation = double.PositiveInfinity;

                            // The value is kept so ScribbleToggleRandAngle_Click can restore it
                            // after the toggle has set the rotation to zero.
                            d_ScribbleRandRotVal = db.RandomizeRotation;

                            ScribbleToggleRandAngle.IsEnabled = true;
                            ScribbleToggleRandAngle.IsChecked = true;
                        }
                        else if (word.StartsWith("CanTransColor"))
                        {
                            s_trans = word.Substring(13);
                            ScribbleToggleRandColor.IsEnabled = true;
                            // Random colour becomes available, but it starts switched on only when
                            // the suffix begins with Def, as in CanTransColorDef.
                            ScribbleToggleRandColor.IsChecked = db.RandomizeColor = s_trans.StartsWith("Def");
                        }
                        else if (word.StartsWith("CanRandSizeLoc"))
                        {
                            s_temp = word.Substring(14);
                            // With no number after the prefix, the density defaults to 1.
                            if (!String.IsNullOrEmpty(s_temp))
                                db.PopulationDensity = Int32.Parse(s_temp);
                            else
                                db.PopulationDensity = 1;

                            db.RandomizeSize = db.RandomizeLocation = true;
                            ScribbleToggleRandScatter.IsEnabled = true;
                            ScribbleToggleRandScatter.IsChecked = true;
                        }
                        else if (word.StartsWith("CanRandOpacity"))
                        {
                            s_opac = word.Substring(14);
                            ScribbleToggleRandOpacity.IsEnabled = true;
                            ScribbleToggleRandOpacity.IsChecked = db.RandomizeOpacity = s_opac.StartsWith("Def");
                        }
                        else if (word.StartsWith("DefDensity"))
                        {
                            s_density = word.Substring(10);
                            i_density = 0;
                            // A suffix that does not parse leaves the density at 0, so the slider
                            // is set to 0.
                            Int32.TryParse(s_density, out i_density);

                            DensitySlider.Value = (double)i_density;
                        }
                    }
                    catch { }
                }
            }

            //Load patterns
            List<UIElement> pss = new List<UIElement>(); //Pattern shapes

            //All patterns are named as Pattern0-19
            string s_currPatt = "Pattern";
            FrameworkElement fe_patt;
            // Only names Pattern0 through Pattern19 are searched; gaps are allowed, and the order
            // of the list follows the numbers.
            for (int i_currPatt = 0; i_currPatt < 20; i_currPatt++) //0-19 are ids
            {
                fe_patt = fe.FindName(s_currPatt + i_currPatt) as FrameworkElement;
                if (fe_patt != null)
                {
                    //Detach it from it's original parent if it has one
                    if (fe_patt.Parent != null)
                    {
                        // A WPF element can have only one parent, so each pattern is removed from
                        // the loaded tree before the drawing board uses it.
                        if (fe_patt.Parent is Panel)
                            ((Panel)fe_patt.Parent).Children.Remove(fe_patt);
                        else if (fe_patt.Parent is UserControl)
                            ((UserControl)fe_patt.Parent).Content = null;
                    }

                    fe_patt.VerticalAlignment = VerticalAlignment.Top;
                    fe_patt.HorizontalAlignment = HorizontalAlignment.Left;

                    //Craziness to center the item
                    fe_patt.Width = 100;
                    fe_patt.Height = 100;
                    fe_patt.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    fe_patt.Arrange(new Rect(0, 0, 100, 100));

                    pss.Add(fe_patt);
                }
            }
            // The list may be empty when the XAML defines no patterns; it is passed on as it is.
            db.Stencils = pss;

            //Determine color-selectable layers
            lst_ScribbleStencilFillableShapes.Clear();
            //Scribble stencil ID strokes 
            string s_currSet = "SetFill";
            GradientStop gs_currSet;
            // Gradient stops named SetFill0 through SetFill19 are the parts whose colour
            // StencilColorPicker_ColorChanged changes.
            for (int i_currSet = 0; i_currSet < 20; i_currSet++)
            {
                gs_currSet = fe.FindName(s_currSet + i_currSet) as GradientStop;
                if (gs_currSet != null)
                {
                    lst_ScribbleStencilFillableShapes.Add(gs_currSet);
                }
            }

            // The fill colour swatch and its label appear only when the stencil has at least one
            // recolourable stop.
            if (lst_ScribbleStencilFillableShapes.Count == 0)
            {
                StencilColorRect.Visibility = Visibility.Hidden;
                StencilFillColorTxt.Visibility = Visibility.Hidden;
            }
            else
            {
                StencilColorRect.Visibility = Visibility.Visible;
                StencilFillColorTxt.Visibility = Visibility.Visible;
            }
        }
        /// <summary>
        /// The picked colour replaces the brush colour, and the brush list selection is cleared so
        /// no listed brush appears selected.
        /// </summary>
        private void StrokeColorPickerCtrl_ColorChanged(object sender, EventArgs e)
        {
            DrawingBoardControl d = ScribbleControlPanel.DataContext as DrawingBoardControl;
            if (d == null)
                return;

            Color c = StrokeColorPickerCtrl.SelectedColor;
            d.BrushColor = c;
            StrokeColorRect.Fill = new SolidColorBrush(c);

            ScribbleBrushList.SelectedItem = null;
        }
        /// <summary>
        /// Writes the picked colour into every stop collected by SetupStencil, which recolours the
        /// loaded stencil's patterns.
        /// </summary>
        private void StencilColorPicker_ColorChanged(object sender, EventArgs e)
        {
            Color c;
            foreach (GradientStop g in this.lst_ScribbleStencilFillableShapes)
            {
                c = StencilColorPicker.SelectedColor;
                foreach (GradientStop g2 in this.lst_ScribbleStencilFillableShapes)
                {
                    g2.Color = c;
                }
            }

            StencilColorRect.Fill = StencilColorPicker.SelectedColorBrush;

            // Random colour is switched off in both the toggle and InkSheet, so the chosen fill is
            // kept rather than replaced by random colours.
            ScribbleToggleRandColor.IsChecked = false;
            InkSheet.RandomizeColor = false;
        }
        private void ScribbleToggleRandColor_Click(object sender, RoutedEventArgs e)
        {
            InkSheet.RandomizeColor = ScribbleToggleRandColor.IsChecked.Value;
        }
        private void ScribbleToggleRandOpacity_Click(object sender, RoutedEventArgs e)
        {
            InkSheet.RandomizeOpacity = ScribbleToggleRandOpacity.IsChecked.Value;
        }
        private void ScribbleToggleRandAngle_Click(object sender, RoutedEventArgs e)
        {
            // Turning the toggle on restores the stencil's stored rotation setting, which may be
            // one of the infinity markers; turning it off sets the rotation to zero.
            InkSheet.RandomizeRotation = (ScribbleToggleRandAngle.IsChecked.Value) ? d_ScribbleRandRotVal : 0;
        }
        private void ScribbleToggleRandScatter_Click(object sender, RoutedEventArgs e)
        {
            // One toggle controls both scatter options, as the CanRandSizeLoc token does.
            InkSheet.RandomizeLocation = InkSheet.RandomizeSize = ScribbleToggleRandScatter.IsChecked.Value;
        }
        private void StrokeColorRect_MouseEnter(object sender, MouseEventArgs e)
        {
            // The picker opens when the swatch is hovered and closes only when the pointer leaves
            // the picker itself, so the user can move from swatch to picker.
            StrokeColorPicker.Visibility = Visibility.Visible;
        }
        private void StrokeColorPicker_MouseLeave(object sender, MouseEventArgs e)
        {
            StrokeColorPicker.Visibility = Visibility.Hidden;
        }
        private void StencilColorRect_MouseEnter(object sender, MouseEventArgs e)
        {
            StencilBrushPicker.Visibility = Visibility.Visible;
        }
        private void StencilBrushPicker_MouseLeave(object sender, MouseEventArgs e)
        {
            StencilBrushPicker.Visibility = Visibility.Hidden;
        }
        private void BtnStencilsScrollRight_Click(object sender, RoutedEventArgs e)
        {
            // The four scroll buttons move their lists by 120 at a time, with the sign giving the
            // direction.
            m_AutoScrollMgr.ManualScroll(ScribbleStencilList, 120, true);
        }
        private void BtnStencilsScrollLeft_Click(object sender, RoutedEventArgs e)
        {
            m_AutoScrollMgr.ManualScroll(ScribbleStencilList, -120, true);
        }
        private void BtnBrushScrollLeft_Click(object sender, RoutedEventArgs e)
        {
            m_AutoScrollMgr.ManualScroll(ScribbleBrushList, -120, true);
        }
        private void BtnBrushScrollRight_Click(object sender, RoutedEventArgs e)
        {
            m_AutoScrollMgr.ManualScroll(ScribbleBrushList, 120, true);
        }
        /// <summary>
        /// Handles each finished ink stroke. In scribble mode the changed pixels become an undo
        /// entry right away; in touch-up mode the stroke only marks that a commit prompt is needed.
        /// </summary>
        private void InkSheetStrokeAddedHandler(object sender, DrawingBoardStrokeAddedEventArgs e)
        {
            if (ScribbleControlPanel.Visibility == Visibility.Visible)
            {
                UndoData d = Host.EditEngine.CreateUndoDataScribble(e.ChangedPixels);
                Host.EditEngine.RegisterUndo(d);
            }
            else if (TouchupControlPanel.Visibility == Visibility.Visible)
            {
                b_PromptCommit = true;
            }
        }
        private void btnScribbleUndo_Click(object sender, RoutedEventArgs e)
        {
            // Only the newest undo entry is checked, and it is undone only when it is a scribble
            // stroke, so this button cannot undo edits made outside scribbling.
            if (listUndoData.Items.Count > 0 && listUndoData.Items[0] is UndoData)
            {
                UndoData u = listUndoData.Items[0] as UndoData;
                if (u.Action == ActionType.ScribbleUndo)
                    Undo();
            }
        }
        private void btnScribbleRedo_Click(object sender, RoutedEventArgs e)
        {
            // Same rule for redo: only a scribble entry at the top of the redo list is redone.
            if (listRedoData.Items.Count > 0 && listRedoData.Items[0] is UndoData)
            {
                UndoData u = listRedoData.Items[0] as UndoData;
                if (u.Action == ActionType.ScribbleUndo)
                    Redo();
            }
        }
        /// <summary>
        /// Renders the active touch-up effect into the photo, after the premium prompt if a premium
        /// colour was used on a free account.
        /// </summary>
        private void BtnApplyTouchup_Click(object sender, RoutedEventArgs e)
        {
            if (b_TouchupPremiumUsedInFree)
            {
                bool? wants = Host.ShowMessage("Premium Color Selected", "Sorry, but the color you have chosen is reserved for our premium users. Why not purchase a premium subscription and get this color plus a whole lot more?", "Get Premium!", "No Thanks", null);
                if (!wants.Value || !Host.ShowUpgradeDialog(true))
                    return;
            }
            // With no PhotoEffect in the panel's DataContext there is nothing to apply, so
            // touch-up mode is simply closed.
            PhotoEffect pe = TouchupControlPanel.DataContext as PhotoEffect;
            if (pe == null)
            {
                ExitTouchUpFull();
                return;
            }

            // The adorner's previous visibility is saved and restored afterwards, so it goes back
            // to the state it was in rather than being forced visible.
            Visibility oldAdornerVis = m_TextAndStickerAdorner.Visibility;
            m_TextAndStickerAdorner.Visibility = Visibility.Hidden;
            // Text and stickers are hidden during the render unless the effect is StaticPhoto; for
            // StaticPhoto they stay visible and are rendered with the photo.
            if (pe.EffectUIFlags != EffectUIFlags.StaticPhoto) TextAndStickerCanvas.Visibility = Visibility.Hidden;

            EditEngine.RenderAndApply(EditSpace, "Touchup", "");

            if (pe.EffectUIFlags != EffectUIFlags.StaticPhoto) TextAndStickerCanvas.Visibility = Visibility.Visible;
            m_TextAndStickerAdorner.Visibility = oldAdornerVis;
            ExitTouchUpFull();
        }
        private void BtnCancelTouchup_Click(object sender, RoutedEventArgs e)
        {
            ExitTouchUpFull();
        }
        /// <summary>
        /// Other functions are closed and the selection cleared only when CheckFlatten returns
        /// true; otherwise nothing changes.
        /// </summary>
        private void SwitchToTouchup()
        {
            if (this.CheckFlatten("You need to combine all elements you have added such as Stickers and Seals or drawings before proceeding to apply effects to your photo."))
            {
                ExitAllFunctionsExcept(null);
                //Set photo selection to none
                SelectPixElement(null);
            }
        }
    }
    #endregion
}
