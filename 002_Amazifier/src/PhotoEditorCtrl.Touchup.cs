using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Markup;
using System.Windows.Input;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Windows.Interop;
using System.IO;
using System.Web;
using System.ComponentModel;
using WelnoTix.AssetManager;
using WelnoTix.Base;
using WelnoTix.Imaging;
using WelnoTix.DataConverters;
using WelnoTix.Shaders;
using WelnoTix.PhotoEffects;
using WelnoTix.Printing;
using WelnoTix.UIControls.Adorners;
using Artefact;

namespace Amazifier
{
    /// <summary>
    /// Summary description for PhotoEditorCtrl.xaml
    /// </summary>
    public partial class PhotoEditorCtrl : UserControl, INotifyPropertyChanged, IPixElementHost
    {
        #region Freehand retouch based effects - RedEye, TeethWhitener, ScratchRemove, WrinkleSmooth

        // exit touchup and switch to element adjustment
        private void ExitTouchup()
        {
            TouchupListBox.SelectedItem = null;

            // Cancel the effect first so it can release its own state before the engine cancels.
            var pe = TouchupControlPanel.DataContext as WelnoTix.PhotoEffects.PhotoEffect;
            if (pe != null) pe.Cancel();
            
            // cancel goes safe
            EditEngine.Cancel();
            TouchupControlPanel.DataContext = null;
            TouchupControlPanel.Visibility = Visibility.Collapsed;

            // also collapse these
            EffectsBaseView.Source = null;
            EffectsBaseView.Opacity = 1.0;
            EffectsBaseView.Visibility = Visibility.Collapsed;
            EffectsBaseView.IsHitTestVisible = false;

            EffectsView.Source = null;
            EffectsView.Opacity = 1.0;
            EffectsView.Visibility = Visibility.Collapsed;
            EffectsView.IsHitTestVisible = false;

            InkSheet.IsHitTestVisible = false;
            // Clear the premium flag so the next effect starts without a premium pick.
            b_TouchupPremiumUsedInFree = false;
            MakeRectRgnTouchupAdornerNOTVisible();
            CustomCursorPlane.Visibility = Visibility.Collapsed;
            HelpDisplay.SetHelpTopic("4.1.0.0");

        }

        /// <summary>
        /// Full exit, no further user input required
        /// </summary>
        private void ExitTouchUpFull()
        {
            ExitTouchup();
            // The mask is only cleared on a full exit. A plain exit keeps the ink sheet as it is.
            InkSheet.Clear();
            // No commit prompt is needed, because nothing is left pending for the user.
            b_PromptCommit = false; // we expect no user input and the app will exercise save or save as
        }
        
        private void TouchupEffectsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
            // effect data
            var pe = TouchupListBox.SelectedItem as PhotoEffect;
            if (pe == null) return;
            // new effect
            if (TouchupControlPanel.Visibility != Visibility.Visible) 
            {
                // do we have changes
                if (!CheckUnCommittedChanges()) return;
                // do we have changes in transient form i.e. stickers on top of base image
                if (!CheckFlatten("You need to combine all elements you have added such as Stickers and Seals or drawings before proceeding to apply touchup effects to your photo.")) return;
                // get us in touchup mode ready to accept touchup edits
                SwitchToTouchup();
            }
            // The location of touch up will be set to the center of the image.
            // if the user wants something else they will have to click on the image after the touchup effect is selected.
            if (pe is SoftEdgedPointEffectBase)
            {
                SoftEdgedPointEffectBase s = pe as SoftEdgedPointEffectBase;
                // NaN marks the point as unset until the user clicks on the image.
                s.X = Double.NaN;
                s.Y = Double.NaN;
            }

            // set up the effect data
            pe.Init(EditEngine.Original, EditEngine.WorkingCopy);
            if (pe.EffectUIFlags == EffectUIFlags.RetouchFreehand)
            {
                EffectsView.Source = pe.PreviewBitmap;              // "touchup" image
                EffectsBaseView.Source = EditEngine.Original.BmpSource;
                // setup views
                EffectsBaseView.Visibility = Visibility.Visible;
                EffectsView.Visibility = Visibility.Visible;
                InkSheet.IsHitTestVisible = true;
                InkSheet.IsBrushMode = true;
                // Freehand effects start with a transparent mask, so nothing is applied until the
                // user paints.
                InkSheet.Fill(Colors.Transparent);     // start out transcarent
                InkSheet.BrushColor = Colors.Black;     // and use black as main color
            }
            else // other wise we have an effect that applies to whole image
            {
                 
                EffectsView.Source = EditEngine.WorkingCopy.BmpSource;
                EffectsView.Visibility = Visibility.Visible;
                EffectsBaseView.Visibility = Visibility.Collapsed; ;
                InkSheet.IsHitTestVisible = false;
                
                InkSheet.IsEraseMode = false;           // into brush mode
                // Whole-image effects start with a fully black mask, so the effect covers the
                // entire image at once.
                InkSheet.Fill(Colors.Black);            // start out entire opaque
                InkSheet.BrushColor = Colors.Black;     // and use black as main color
                                
            }
            TouchupControlPanel.Visibility = Visibility.Visible;
            CustomCursorPlane.Visibility = Visibility.Visible;
            // Set the DataContext last. Its changed handler reads the effect type to configure the
            // panel, and it should only do so once the views above are ready. Setting the same
            // effect again does not raise DataContextChanged.
            TouchupControlPanel.DataContext = pe;
        }

        /// <summary>
        /// set up UI controls based on touchup effect just selected
        /// </summary>
        private void TouchupControlPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // get effect
            var pe = TouchupControlPanel.DataContext as PhotoEffect;
            if (pe == null) return;
            
            // Hide every optional control first, so each branch below only has to show its own
            // controls. Nothing left over from the previous effect stays visible.
            LipGlossColorsPanel.Visibility = Visibility.Collapsed;
            HairColorsPanel.Visibility = Visibility.Collapsed;
            EyeColorsPanel.Visibility = Visibility.Collapsed;
            BlushColorsPanel.Visibility = Visibility.Collapsed;
            TouchupAdviceTB.Visibility = Visibility.Collapsed;
            TouchupRectAdviceTB.Visibility = Visibility.Collapsed;
            TouchupCustomColorBtn.Visibility = Visibility.Collapsed;
            TouchupPremiumBorder.Visibility = Visibility.Collapsed;

            lblTouchupTipSize.Visibility = Visibility.Collapsed;
            TouchUpTargetSizeSlider.Visibility = Visibility.Collapsed;
            TouchupEraserBtn.Visibility = Visibility.Collapsed;
            
            // Remove any pump or slim rect before deciding which effect is shown. The pump and
            // slim branches add it again, which keeps one instance on the canvas.
            MakeRectRgnTouchupAdornerNOTVisible();
            // which effect is it?

            if (pe is RedEyeRemoveEffect)
            {
                // set up view bindings
                tbTouchupEffectName.Text = "Remove Red Eye";        // effect name
                TouchupAdviceTB.Visibility = Visibility.Visible;    // advice message

                // render view to allow Mouse interaction
                EffectsView.IsHitTestVisible = true;
                // change cursor to tips cursor so user sees cross hairs
                ToolCursor.ToolMode = "redeye";
                HelpDisplay.SetHelpTopic("4.10.2.0");
                lblTouchupTipSize.Visibility = Visibility.Visible;
                TouchUpTargetSizeSlider.Visibility = Visibility.Visible;
            }
            else if (pe is WhitenTeeth)
            {
                
                tbTouchupEffectName.Text = "Whitener";              // effect name
                TouchupAdviceTB.Visibility = Visibility.Visible;    // advice message
                EffectsView.IsHitTestVisible = true;
                ToolCursor.ToolMode = "whiten";
                HelpDisplay.SetHelpTopic("4.10.3.0");                
                lblTouchupTipSize.Visibility = Visibility.Visible;
                TouchUpTargetSizeSlider.Visibility = Visibility.Visible;
                TouchUpStrengthSlider.Value = 0.8;
            }
            else if (pe is ScratchRemove)
            {
                tbTouchupEffectName.Text = "Remove Scratches";        // effect name
                TouchupAdviceTB.Visibility = Visibility.Visible;    // advice message
                EffectsView.IsHitTestVisible = true;
                ToolCursor.ToolMode = "scratch";
                HelpDisplay.SetHelpTopic("4.10.4.0");
                lblTouchupTipSize.Visibility = Visibility.Visible;
                TouchUpTargetSizeSlider.Visibility = Visibility.Visible;
            }
            else if (pe is WrinkleSmoother)
            {
                tbTouchupEffectName.Text = "Smoothen Wrinkles and Blemishes";        // effect name
                TouchupAdviceTB.Visibility = Visibility.Visible;    // advice message
                ToolCursor.ToolMode = "smoother";
                HelpDisplay.SetHelpTopic("4.10.5.0");
                lblTouchupTipSize.Visibility = Visibility.Visible;
                TouchUpTargetSizeSlider.Visibility = Visibility.Visible;
            }
            else if (pe is EyeColor)
            {
                tbTouchupEffectName.Text = "Recolor Eyes";
                EyeColorsPanel.Visibility = Visibility.Visible;
                TouchupCustomColorBtn.Visibility = Visibility.Visible;
                ToolCursor.ToolMode = "eyecolor";
                HelpDisplay.SetHelpTopic("4.10.6.0");
                TouchupPremiumBorder.Visibility = Visibility.Visible;
                lblTouchupTipSize.Visibility = Visibility.Visible;
                TouchUpTargetSizeSlider.Visibility = Visibility.Visible;
                TouchupEraserBtn.Visibility = Visibility.Visible;
                SetTouchupEffectColor((pe as EyeColor).BrushColor);
                TouchUpStrengthSlider.Value = 0.75;
                
            }
            else if (pe is HairColor)
            {
                tbTouchupEffectName.Text = "Recolor Hair";
                HairColorsPanel.Visibility = Visibility.Visible;
                TouchupCustomColorBtn.Visibility = Visibility.Visible; 
                ToolCursor.ToolMode = "spraycan";
                HelpDisplay.SetHelpTopic("4.10.7.0");
                TouchupPremiumBorder.Visibility = Visibility.Visible;
                lblTouchupTipSize.Visibility = Visibility.Visible;
                TouchUpTargetSizeSlider.Visibility = Visibility.Visible;
                TouchupEraserBtn.Visibility = Visibility.Visible;
                TouchUpStrengthSlider.Value = 0.75;
                SetTouchupEffectColor((pe as HairColor).BrushColor);
            }
            else if (pe is LipColor)
            {
                
                tbTouchupEffectName.Text = "Lip Gloss";
                LipGlossColorsPanel.Visibility = Visibility.Visible;
                TouchupCustomColorBtn.Visibility = Visibility.Visible;
                ToolCursor.ToolMode = "lipstick";
                HelpDisplay.SetHelpTopic("4.10.8.0");
                TouchupPremiumBorder.Visibility = Visibility.Visible;
                lblTouchupTipSize.Visibility = Visibility.Visible;
                TouchUpTargetSizeSlider.Visibility = Visibility.Visible;
                TouchupEraserBtn.Visibility = Visibility.Visible;
                
                    TouchUpStrengthSlider.Value = 0.9;
                SetTouchupEffectColor((pe as LipColor).BrushColor);
            }
            else if (pe is Blush)
            {
                
                tbTouchupEffectName.Text = "Apply Blush";
                BlushColorsPanel.Visibility = Visibility.Visible;
                TouchupCustomColorBtn.Visibility = Visibility.Visible;
                ToolCursor.ToolMode = "powderer";
                HelpDisplay.SetHelpTopic("4.10.9.0");
                TouchupPremiumBorder.Visibility = Visibility.Visible;
                lblTouchupTipSize.Visibility = Visibility.Visible;
                TouchUpTargetSizeSlider.Visibility = Visibility.Visible;
                TouchupEraserBtn.Visibility = Visibility.Visible;
                TouchUpStrengthSlider.Value = 0.8;
                SetTouchupEffectColor((pe as Blush).BrushColor);                
            }
            else if (pe is PumpUp)
            {
                m_RectRgnTouchupEffectsRect.Effect = m_PumpUpPinchEffect;
                tbTouchupEffectName.Text = "Pump it up";        // effect name
                TouchupRectAdviceTB.Visibility = Visibility.Visible;    // advice message
                MakeRectRgnTouchupAdornerVisible();
                HelpDisplay.SetHelpTopic("4.10.10.0");
            }
            else if (pe is SlimDown)
            {
                m_RectRgnTouchupEffectsRect.Effect = m_SlimDownPinchEffect;
                tbTouchupEffectName.Text = "Slim it down";        // effect name
                TouchupRectAdviceTB.Visibility = Visibility.Visible;    // advice message
                MakeRectRgnTouchupAdornerVisible();
                HelpDisplay.SetHelpTopic("4.10.11.0");
            }
            // Brush size only matters for painted effects.
            if (pe.EffectUIFlags == EffectUIFlags.RetouchFreehand)
                InkSheet.BrushStrength = DEF_AUTOSCRL_SPD;           // set brush size
            
        }
        
        private void MakeRectRgnTouchupAdornerVisible()
        {
            // use in effect preview
            double theZoomScale = ZoomScale;
            BitmapSource bmpSrc = DefaultView.Source as BitmapSource;
            // visible image width
            double w = Math.Min(bmpSrc.PixelWidth * theZoomScale, EditViewPort.ViewportWidth);
            double h = Math.Min(bmpSrc.PixelHeight * theZoomScale, EditViewPort.ViewportHeight);
            // visible image rect totally in the zoomed world, i.e. the image might appear 
            // compressed depending on scale factor
            // adorner rect needs to be under logical dimensions mind you
            double align_w = w / 4;
            double align_h = h / 4;
            // adorner rect also needs to be in logical dimensions so divide these also
            align_w /= theZoomScale;
            align_h /= theZoomScale;
            double x = 0.0;
            double y = 0.0;

            // The adorner rect is a quarter of the visible width and height, and its left and top
            // sit at 3/8 of the viewport past the scroll offset, so its center lands at the middle
            // of the visible area. Only the width is tested here, so the height follows the same
            // branch even when the image is shorter than the viewport.
            if (w == EditViewPort.ViewportWidth)
            {
                x = (EditViewPort.HorizontalOffset) / theZoomScale
                    + ((EditViewPort.ViewportWidth * 3 / 8) / theZoomScale);        // visual width is image width
                y = (EditViewPort.VerticalOffset) / theZoomScale
                    + ((EditViewPort.ViewportHeight * 3 / 8) / theZoomScale);       // visual height is image height
            }
            else
            {
                // otherwise our adorner rect with align around image center
                x = (bmpSrc.PixelWidth - align_w) / 2;          // visual width is image width
                y = (bmpSrc.PixelHeight - align_h) / 2;         // visual hright is image height
            }
            
            m_RectRgnTouchupEffectsRect.Width = align_w;
            m_RectRgnTouchupEffectsRect.Height = align_h;
            m_RectRgnTouchupEffectsRect.SetValue(Canvas.TopProperty, y);
            m_RectRgnTouchupEffectsRect.SetValue(Canvas.LeftProperty, x);
            m_RectRgnTouchupEffectsRect.HorizontalAlignment = HorizontalAlignment.Left;
            m_RectRgnTouchupEffectsRect.VerticalAlignment = VerticalAlignment.Top;

            // setup fill brush
            
            ImageBrush b = new ImageBrush(EffectsView.Source);
            b.Stretch = System.Windows.Media.Stretch.None;
            b.ViewboxUnits = System.Windows.Media.BrushMappingMode.Absolute;
            // Absolute viewbox units with Stretch.None make the brush show exactly the image
            // pixels under the rect, so the pinch preview lines up with the photo.
            b.Viewbox = new Rect(x, y, align_w, align_h);
            m_RectRgnTouchupEffectsRect.Fill = b;

            // setup adorner binding only once
            if (m_RectRgnTouchupEffectsRect.Tag == null)
            {
                AdornedObject ao = new AdornedObject(m_RectRgnTouchupEffectsRect);
                m_RectRgnTouchupEffectsRect.Tag = ao;                               // keep tag of AdornedObject
                ao.Changed += ao_Changed;
                // setup pinch defaults
                m_PumpUpPinchEffect.Center = new Point(0.5, 0.5);
                m_PumpUpPinchEffect.AspectRatio = 1.0;
                m_PumpUpPinchEffect.Radius = 0.5;
                m_PumpUpPinchEffect.Strength = 0.2;
                m_SlimDownPinchEffect.Center = new Point(0.5, 0.5);
                m_SlimDownPinchEffect.AspectRatio = 1.0;
                m_SlimDownPinchEffect.Radius = 0.5;
                m_SlimDownPinchEffect.Strength = -0.2;
                // A slider value of 0.5 maps to a pinch strength of 0.25 or -0.25 through the
                // strength handler, if that handler fires for this change.
                TouchUpStrengthSlider.Value = 0.5;
            }
            
            // bind to 
            m_TextAndStickerAdorner.SetAdornedObject(m_RectRgnTouchupEffectsRect.Tag as IAdornedObject);
            m_TextAndStickerAdorner.Visibility = Visibility.Visible;
            m_TextAndStickerAdorner.CanRotate = false;
            CustomCursorPlane.Visibility = Visibility.Collapsed;
            // This relies on MakeRectRgnTouchupAdornerNOTVisible having removed the rect first, as
            // the DataContext handler does. A WPF element cannot be a child of two panels at once.
            TextAndStickerCanvas.Children.Add(m_RectRgnTouchupEffectsRect);
        }
                
        // update fill to reflect new viewbox
        void ao_Changed(object sender, EventArgs e)
        {
            // This keeps the fill brush showing the image under the rect after it is moved or
            // resized.
            ImageBrush b = m_RectRgnTouchupEffectsRect.Fill as ImageBrush;
            if (b == null) return;
            // process viewbox change
            b.Viewbox = new Rect((double)m_RectRgnTouchupEffectsRect.GetValue(Canvas.LeftProperty),
                (double)m_RectRgnTouchupEffectsRect.GetValue(Canvas.TopProperty),
                m_RectRgnTouchupEffectsRect.Width,
                m_RectRgnTouchupEffectsRect.Height);
           
            // update effect
            WelnoTix.Shaders.PinchEffect pe = m_RectRgnTouchupEffectsRect.Effect as WelnoTix.Shaders.PinchEffect;
            if (pe != null)
            {
                // The aspect ratio is set to 1.5 on every move or resize, replacing the 1.0
                // default from setup.
                pe.AspectRatio = 1.5;
            }
                
        }
        
        /// <summary>
        /// remove adornment of rect used in pumpup/sliimdown
        /// </summary>
        private void MakeRectRgnTouchupAdornerNOTVisible()
        {
            m_TextAndStickerAdorner.SetAdornedObject(null);
            m_TextAndStickerAdorner.Visibility = Visibility.Collapsed;
            m_TextAndStickerAdorner.CanRotate = true;
            TextAndStickerCanvas.Children.Remove(m_RectRgnTouchupEffectsRect);
            CustomCursorPlane.Visibility = Visibility.Visible;
            m_RectRgnTouchupEffectsRect.Fill = null;
        }
        
        private void TouchupColorBtn_Click(object sender, RoutedEventArgs e)
        {
            // what button is it
            Button b = sender as Button;
            if (b == null) return;
            
            string s = b.Tag as string;
            if (String.IsNullOrEmpty(s)) return;

            s = s.ToLowerInvariant();

            // feature pig-gybacking 
            // premium button schemes are looked up in free version to enable exhaustive presence in the free version installer media
            // this call will update the flag based on whether we source premium scheme from within free version installed 
            // in some cases it enables evaluation of effect permission earlier than the other checks below;
            // in some case, we are dealing with free schemes and functionality and premium checks are to be skipped. 
            // so below, we evaluate a call to validate premium hence storing the call result for evaluation below.
            if (s.Contains("premium"))
            {
                // The flag is true when premium validation fails, which marks a premium scheme
                // being used in the free version.
                b_TouchupPremiumUsedInFree = !Host.ValidatePremium(null);
            }
            else
            {
                // A free scheme always clears any premium flag set by an earlier pick.
                b_TouchupPremiumUsedInFree = false;
            }
            // lipgloss and blush are gradients from/to color
            if (s.Contains("lip") || s.Contains("blush"))
            {
                // The tag should hold two colors, each starting with '#' and running 9 characters.
                // With a single '#', the first and last index match and both stops use the same
                // color. A '#' at index 0 is rejected.
                int iSS = s.IndexOf("#");
                // get the last one too
                int iLastSS = s.LastIndexOf("#");

                if ((iSS > 0) && (iLastSS > 0))
                {
                    System.Windows.Media.Color cTop = ColorBgra.ParseColor(s.Substring(iSS, 9));
                    System.Windows.Media.Color cBtm = ColorBgra.ParseColor(s.Substring(iLastSS, 9));
                    // Lip and blush keep the tag's color order from top to bottom.
                    SetTouchupEffectColor(new LinearGradientBrush(cTop, cBtm, 90.0));
                }
            }
            // hair and eyes we do color from/to white
            if (s.Contains("hair") || s.Contains("eye"))
            {
                int iSS = s.IndexOf("#");
                // get the last one too
                int iLastSS = s.LastIndexOf("#");

                if ((iSS > 0) && (iLastSS > 0))
                {
                    System.Windows.Media.Color cTop = ColorBgra.ParseColor(s.Substring(iSS, 9));
                    System.Windows.Media.Color cBtm = ColorBgra.ParseColor(s.Substring(iLastSS, 9));
                    // Hair and eye reverse the order, so the last color in the tag becomes the
                    // first stop.
                    SetTouchupEffectColor(new LinearGradientBrush(cBtm, cTop, 90.0));
                }
            }
            else if (s.Contains("desat"))
            {
                int desat = s.IndexOf("desat");
                var desatStr = String.Empty;

                if (desat > 0)
                {
                    double dVal = 0.0;
                    desatStr = s.Substring(desat + 5, 3);
                    double.TryParse(desatStr, out dVal);
                    SetTouchupEffectDesaturation(dVal);
                }
            }
        }

        private void TouchupColorPickerBorder_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            TouchupColorPickerBorder.Visibility = Visibility.Collapsed;
        }

        private void TouchupCustomColorBtn_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            TouchupColorPickerBorder.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// This touch up is for red eye and teeth whitener.
        /// </summary>
        private void EffectsView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var pe = TouchupControlPanel.DataContext as PhotoEffect;

            if (pe is SoftEdgedPointEffectBase)
            {
                
                SoftEdgedPointEffectBase p = pe as SoftEdgedPointEffectBase;
                Point pt = e.GetPosition(EffectsView);
                p.X = pt.X;
                p.Y = pt.Y;
                p.EdgeSoftness = 0.5;
                // The slider gives a diameter, and the effect takes a radius.
                p.Radius = TouchUpTargetSizeSlider.Value / 2;
                RedEyeRemoveEffect redeye = p as RedEyeRemoveEffect;
                if (redeye != null)
                {
                    redeye.BrushStrength = TouchUpStrengthSlider.Value;
                }
                WhitenTeeth w = p as WhitenTeeth;
                if (w != null)
                {
                    w.BrushStrength = TouchUpStrengthSlider.Value;
                }
                // A point effect renders straight into the working copy on each click.
                p.Render(EditEngine.WorkingCopy);
            }
        }

        private void TouchUpStrengthSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            PhotoEffect p = TouchupControlPanel.DataContext as PhotoEffect;
            if (p.EffectUIFlags == EffectUIFlags.RetouchFreehand)
            {
                if ((p is EyeColor) || ((p is HairColor) || (p is LipColor) || (p is Blush)))
                    EffectsView.Opacity = e.NewValue;
                else if (p is WrinkleSmoother)
                {
                    WrinkleSmoother ws = p as WrinkleSmoother;
                    // Maps a slider value in 0..1 to 3..30. For example, 0.5 gives 0.5 * 27 + 3 =
                    // 16.5.
                    ws.BrushStrength = (e.NewValue * 27) + 3;   // from 3..30
                }
            }
            // Pump and slim use half the slider value. Slim takes it negated, so a slider value of
            // 1.0 gives +0.5 for pump and -0.5 for slim.
            WelnoTix.Shaders.PinchEffect pinch = m_RectRgnTouchupEffectsRect.Effect as WelnoTix.Shaders.PinchEffect;
            if (pinch != null)
            {
                if (pinch == m_PumpUpPinchEffect)
                    pinch.Strength = e.NewValue / 2;
                else
                    pinch.Strength = -e.NewValue / 2;
            }
        }
        
        /// <summary>
        /// Set touchup color from the color picker.
        /// </summary>
        private void TouchupColorPicker_ColorChanged(object sender, EventArgs e)
        {
            b_TouchupPremiumUsedInFree = !Host.ValidatePremium(null);
            SetTouchupEffectColor(TouchupColorPicker.SelectedColorBrush);
            
        }
        
        /// <summary>
        /// Set the TouchUpEffectColor and apply color to effect.
        /// </summary>
        private void SetTouchupEffectColor(System.Windows.Media.Brush b)
        {
            TouchupCustomColorBtn.Background = b;
            

            var pe = TouchupControlPanel.DataContext as PhotoEffect;
            if (pe == null) return;
            // Picking a color leaves eraser mode, so the next strokes paint again.
            TouchupEraserBtn.IsChecked = false;         // clear eraser star
            // handle only color brushes and gradient brushes
            GradientBrush gb = null;

            if (b is System.Windows.Media.GradientBrush)
            {
                gb = b as GradientBrush;                // eye and hair 

            }
            else if (b is System.Windows.Media.SolidColorBrush)
            {
                // A solid color becomes a vertical gradient from white to that color, so every
                // effect receives a gradient.
                gb = new LinearGradientBrush(System.Windows.Media.Colors.White,
                                ((SolidColorBrush)b).Color, 90.0);
            }
            if (gb == null) return;
            // Eye color is only replaced when the incoming brush is already a gradient. A solid
            // pick still updates the button and cursor but leaves the eye effect unchanged.
            if (pe is EyeColor && b is System.Windows.Media.GradientBrush)
            {
                EyeColor ba = pe as EyeColor;
                ba.BrushColor = gb;

            }
            else if (pe is HairColor)
            {
                HairColor hc = pe as HairColor;
                hc.BrushColor = gb;

            }
            else if (pe is LipColor)
            {
                LipColor lc = pe as LipColor;
                lc.BrushColor = gb;
            }
            else if (pe is Blush)
            {
                Blush bl = pe as Blush;
                bl.BrushColor = gb;
            }
            // setup cursor brush
            // otherwise set up mixer brush properly;
            // highlight effect color on cursor
            if (b is System.Windows.Media.SolidColorBrush)
            {
                ToolCursor.ToolBrush = ((SolidColorBrush)b).Color;
            }
            else if (b is System.Windows.Media.GradientBrush)
            {
                // The cursor shows the second gradient stop, which for a gradient built from white
                // is the chosen color.
                ToolCursor.ToolBrush = ((GradientBrush)b).GradientStops[1].Color;
            }
        }

        private void SetTouchupEffectDesaturation(double desat)
        {
            PhotoEffect p = TouchupControlPanel.DataContext as PhotoEffect;
            if (p == null) return;
            if (p is EyeColor)
            {
                EyeColor ec = p as EyeColor;
                // For eye color, the number parsed from the scheme tag is used as brush strength.
                ec.BrushStrength = desat;
            }
        }

        private void TouchupEraserBtn_Click(object sender, RoutedEventArgs e)
        {
            var pe = TouchupControlPanel.DataContext as PhotoEffect;
            if (pe == null) return;
            if (TouchupEraserBtn.IsChecked.Value)
            {
                // A transparent brush clears the mask, which removes the effect from the painted
                // area.
                InkSheet.BrushColor = System.Windows.Media.Colors.Transparent;      // set for erase
                ToolCursor.ToolMode = "erase";
            }
            else
            {
                // Leaving the eraser restores black drawing and the cursor that belongs to the
                // effect.
                InkSheet.BrushColor = System.Windows.Media.Colors.Black;            // set for draw
                if (pe is EyeColor )
                    ToolCursor.ToolMode = "eyecolor";
                else if (pe is HairColor )
                   ToolCursor.ToolMode = "spraycan";
                else if (pe is LipColor )
                    ToolCursor.ToolMode = "lipstick";
                else if (pe is Blush )
                    ToolCursor.ToolMode = "powderer";
                else if (pe is RedEyeRemoveEffect )
                    ToolCursor.ToolMode = "redeye"; 
                else if(pe is WhitenTeeth )
                    ToolCursor.ToolMode = "Whitener"; 
                else if (pe is ScratchRemove )
                    ToolCursor.ToolMode = "scratch"; 
                else if (pe is WrinkleSmoother )
                    ToolCursor.ToolMode = "smoother"; 
            }
        }

        #endregion

        /// <summary>
        /// Create art,sticker or celeb image asset and add to set of controls on canvas
        /// sets up adorner too
        /// </summary>
        /// 
        /// <remarks>
        /// when initializing from storage, elemId is not null
        /// </remarks>
        private void CreatePixElement(PixAsset s, string elemID)
        {
            // The asset type decides which element is built. Any other asset type returns without
            // adding anything.
            if (s == null) return;

            PixElement e = null;
            try
            {
                if (s is Sticker)
                {
                    UIElement uie = null;
                    // Stickers and seals are built from a XAML file. The stream is closed once the
                    // element has been created.
                    using (FileStream fsp = File.OpenRead(((Sticker)s).StickerXaml))
                    {
                        // from xaml instance...
                        uie = XamlReader.Load(fsp) as UIElement;
                        
                        e = new StickerElement(uie);
                    }
                }
                else if (s is TextSeal)
                {
                    UIElement uie = null;
                    using (FileStream fsp = File.OpenRead(((TextSeal)s).TextSealXaml))
                    {
                        // from xaml instance...
                        uie = XamlReader.Load(fsp) as UIElement;

                        e = new TextSealElement(uie);

                    }

                }
                else if (s is Celebrity)
                {
                    // start with image
                    e = new CelebrityElement();
                    ((CelebrityElement)e).CelebPhoto.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(((Celebrity)s).CelebrityFile));
                }
                else
                    return;
            }
            catch
            {
                
            }
            
            if (e == null) return;
            
            // otherwise we have something!

            // align it to width of image, or half the view height, whichever is smaller
            // this will give edit user something to work on
            // current zoom scale
            double theZoomScale = ZoomScale;
            BitmapSource bmpSrc = DefaultView.Source as BitmapSource;
            // visible image width
            double w = Math.Min(bmpSrc.PixelWidth * theZoomScale, EditViewPort.ViewportWidth);
            double h = Math.Min(bmpSrc.PixelHeight * theZoomScale, EditViewPort.ViewportHeight);
            // visible element rect totally in the zoomed world, i.e. the image might appear 
            // compressed depending on scale factor
            double align_w = w / 4;
            double align_h = h / 4;
            // convert to logical dimensions
            align_w /= theZoomScale;
            align_h /= theZoomScale;

            double x = 0.0;
            double y = 0.0;

            if (w == EditViewPort.ViewportWidth)
            {
                x = (EditViewPort.HorizontalOffset) / theZoomScale
                    + ((EditViewPort.ViewportWidth*3/8) / theZoomScale);        // visual width is image width
                y = (EditViewPort.VerticalOffset ) / theZoomScale
                    + ((EditViewPort.ViewportHeight * 3 / 8) / theZoomScale);       // visual height is image height
            }
            else
            {
                // otherwise our adorner rect with align around image center
                x = (bmpSrc.PixelWidth - align_w) / 2;          // visual width is image width
                y = (bmpSrc.PixelHeight - align_h) / 2;         // visual hright is image height
            }

            // Place the element with the same quarter-size, viewport-centered rule as the pump and
            // slim rect.
            e.Width = align_w;
            e.Height = align_h;
            e.SetValue(Canvas.TopProperty, y);
            e.SetValue(Canvas.LeftProperty, x);
            e.HorizontalAlignment = HorizontalAlignment.Left;
            e.VerticalAlignment = VerticalAlignment.Top;
            
            // setup adorner binding
            
            AdornedObject ao = new AdornedObject(e);                // create adorner for the element
            // The tag keeps the AdornedObject so the adorner can find it for this element.
            e.Tag = ao;                               // keep tag of AdornedObject
            
            // gen a stable id or use what was given
            if (string.IsNullOrEmpty(elemID))
            {
                e.ElementID = DateTime.Now.Ticks.ToString();
            }
            else
            {
                e.ElementID = elemID;
            }
            e.AssetID = s.ID;
            e.AssetGroup = s.GroupName;
            e.IsPremium = s.IsPremium;
            // Add to managed list of pix elements
            AddPixElement(e);

            // Now Create Undo data for PixElement if we are not loading stuff
            if (string.IsNullOrEmpty(elemID))
            {
                PixElementUndo undoData = new PixElementUndo();
                undoData.PeActionType = PixElementActionType.Add;       // add type undo
                undoData.ElementId = e.ElementID;                  // element id
                undoData.AssetType = s.Type;                    // type
                undoData.AssetID = s.ID;                        // underlying asset id
                undoData.AssetGroupName = s.GroupName;          // and its group
                
                // call edit into to log undo data
                Host.EditEngine.CreateUndoDataPixElement(undoData);
            }

        }

        private void TextAndStickerAdornerUpdated()
        {
            // element operation? if after an undo, signal they can redo...
            if (m_PixElementUndoState != null)
                m_PixElementUndoState.CommitUndoData = true;
        }

    }
}
