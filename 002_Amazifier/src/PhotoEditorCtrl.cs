/*
 * Manages a canvas of overlay items (stickers, text seals, celebrity elements) drawn over a photo.
 * It adds, deletes, selects and restacks these items in the canvas child list, and raises change
 * notifications for the selection and the item count. After ClearAllPixElements the selection
 * adorner is the canvas's only child, at index 0, so the count and the back-most stacking position
 * are both offset by one. Selecting an item picks its adjust panel, points the adorner at it, sets
 * a help topic and snapshots its undo state. A timer tick periodically hides inactive overlays.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

using WelnoTix.FileBrowser;
using WelnoTix.Imaging;
using WelnoTix.Base;
using WelnoTix.UIControls;
using WelnoTix.UIControls.Adorners;
using WelnoTix.AssetManager;
using Amazifier.Controls;



namespace Amazifier
{
    public partial class PhotoEditorCtrl : System.Windows.Controls.UserControl, INotifyPropertyChanged, IPixElementHost
    {
        #region Properties
        /// <summary>
        /// The timer tick hides inactive overlays on every 10th tick.
        /// </summary>
        private const int DEF_AUTOSCRL_SPD = 10;
        private const int DEF_DISPLAY_AUTOSCRL_SPD = 2;
        private const double d_OptimalZoomBorderSize = 50.0;

        /// <summary>
        /// Its Tick event is handled by m_DTimer_Tick, which uses i_TimerCounter.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_DTimer;
        private int i_TimerCounter;
        private bool b_Paning;
        private bool b_PromptCommit;
        private bool b_IsFixedSizeCrop;
        private double d_LastCropWidth;
        private double d_LastCropHeight;
        private bool b_Resizing;
        private bool bVerFlipped;
        private bool bHorFlipped;
        private double d_ScribbleRandRotVal;
        private bool b_TryPremiumScribbleItem;
        private bool b_TouchupPremiumUsedInFree;
        private WelnoTix.Shaders.HSBEffect m_SealHSBEffect;
        private FrameworkElement m_FrameRootElement;
        private System.Windows.Controls.Image m_FramedPhoto;
        private bool b_IsStandardFrame;
        private FrameworkElement m_FramedPhotoParent;
        private Point m_PrePointOnPhotoFrame;
        private Point m_CurrentPointOnPhotoFrame;
        private bool b_IsPhotoFrameMoving;
        private bool b_TryPremiumFrame;
        private bool b_TryPremiumEffect;
        /// <summary>
        /// Captured by SelectPixElement each time a non-null element is selected.
        /// </summary>
        private PixElementUndo m_PixElementUndoState;

        // INotifyPropertyChanged 
        /// <summary>
        /// One or more properties on this object changed. 
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        // Called by this object when a property value on this object changes.
        protected void OnPropertyChanged(string propName)
        {
            // With no subscribers there is nothing to raise.
            if (PropertyChanged != null)
            {
                PropertyChangedEventArgs args = new PropertyChangedEventArgs(propName);
                // An exception thrown by any handler is caught and discarded, so the caller
                // continues as if notification succeeded.
                try
                {
                    PropertyChanged(this, args);
                }
                catch
                {
                }
            }
        }

        private PixElement m_SelectedPixElement;
        public PixElement CurrentPixElement
        {
            get { return m_SelectedPixElement; }
        }

        public int PixElementCount 
        {
            get
            {
                // Subtracts one to leave out the adorner child, so a freshly cleared canvas
                // reports 0.
                return TextAndStickerCanvas.Children.Count - 1;

            }
        }

        /// <summary>
        /// Passing null deselects: the adorner is detached and hidden and the general help topic is
        /// shown. A non-null element gets the panel matching its runtime type, the adorner, a help
        /// topic (sticker and text seal only; a celebrity element keeps the current topic) and a
        /// fresh undo snapshot.
        /// </summary>
        public void SelectPixElement(PixElement pe)
        {
            m_SelectedPixElement = pe;
            OnPropertyChanged("CurrentPixElement");
            // Collapsing every panel first leaves at most one panel visible after the type checks
            // below.
            CollapseAllAdjustPanels();
            if (pe == null)
            {
                m_TextAndStickerAdorner.SetAdornedObject(null);
                m_TextAndStickerAdorner.Visibility = System.Windows.Visibility.Collapsed;
                HelpDisplay.SetHelpTopic("4.1.0.0");
            }
            else
            {
                ExitAllFunctionsExcept(null);

                if (pe is StickerElement)
                {
                    StickerAdjustPnl.DataContext = pe;
                    StickerAdjustPnl.Visibility = System.Windows.Visibility.Visible;
                }
                else if (pe is TextSealElement)
                {
                    TextSealAdjustPnl.DataContext = pe;
                    TextSealAdjustPnl.Visibility = System.Windows.Visibility.Visible;
                }
                else if (pe is CelebrityElement)
                {
                    CelebAdjustPnl.DataContext = pe;
                    CelebAdjustPnl.Visibility = System.Windows.Visibility.Visible;
                }

                // The element's Tag must implement IAdornedObject, or this cast throws
                // InvalidCastException.
                m_TextAndStickerAdorner.SetAdornedObject((IAdornedObject)pe.Tag);
                m_TextAndStickerAdorner.Visibility = System.Windows.Visibility.Visible;
                if (pe is StickerElement)
                {
                    HelpDisplay.SetHelpTopic("4.6.0.0");
                }
                else if (pe is TextSealElement)
                {
                    HelpDisplay.SetHelpTopic("4.7.0.0");
                }

                // Establish the undo state of the PixElement.
                m_PixElementUndoState = RecordUndoState(pe);
            }
        }

        private void CollapseAllAdjustPanels()
        {
            StickerAdjustPnl.DataContext = null;
            StickerAdjustPnl.Visibility = System.Windows.Visibility.Collapsed;
            TextSealAdjustPnl.DataContext = null;
            TextSealAdjustPnl.Visibility = System.Windows.Visibility.Collapsed;
            CelebAdjustPnl.DataContext = null;
            CelebAdjustPnl.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// A null element is ignored. Selection is cleared before removal so the adorner is not
        /// left attached to an element that is no longer on the canvas.
        /// </summary>
        public void DeletePixElement(PixElement pe, bool bSaveUndoData)
        {
            if (pe == null)
                return;

            SelectPixElement(null);
            TextAndStickerCanvas.Children.Remove(pe);
            OnPropertyChanged("PixElementCount");

            if (bSaveUndoData)
            {
                // The snapshot is marked as a delete and handed to the host window's edit engine.
                PixElementUndo UndoData = RecordUndoState(pe);
                UndoData.PeActionType = PixElementActionType.Delete;
                this.Host.EditEngine.CreateUndoDataPixElement(UndoData);
            }
        }

        public void ClearAllPixElements()
        {
            SelectPixElement(null);
            TextAndStickerCanvas.Children.Clear();
            // Clearing also removes the adorner, so it is put back as the sole child at index 0.
            TextAndStickerCanvas.Children.Add(m_TextAndStickerAdorner);
            OnPropertyChanged("PixElementCount");
        }

        public void AddPixElement(PixElement pe)
        {
            // A negative ZOrder appends the element on top; otherwise it goes at that child index,
            // where 1 is just above the adorner.
            if (pe.ZOrder < 0)
            {
                TextAndStickerCanvas.Children.Add(pe);
            }
            else
            {
                TextAndStickerCanvas.Children.Insert(pe.ZOrder, pe);
            }

            SelectPixElement(pe);
            OnPropertyChanged("PixElementCount");
        }

        public void SendPixElementToBack(PixElement pe)
        {
            TextAndStickerCanvas.Children.Remove(pe);
            // Index 1 is the lowest slot above the adorner. Example: [adorner, A, B, C] with C
            // sent back becomes [adorner, C, A, B].
            TextAndStickerCanvas.Children.Insert(1, pe);
            pe.ZOrder = 1;
        }

        public void SendPixElementBack(PixElement pe)
        {
            int index = TextAndStickerCanvas.Children.IndexOf(pe);
            // Requiring index above 1 keeps the element above the adorner and also ignores an
            // element not found (-1). Example: index 3 moves to 2.
            if (index > 1)
            {
                TextAndStickerCanvas.Children.RemoveAt(index);
                index--;
                TextAndStickerCanvas.Children.Insert(index, pe);
                pe.ZOrder = index;
            }
        }

        public void BringPixElementToFront(PixElement pe)
        {
            TextAndStickerCanvas.Children.Remove(pe);
            // After removal the count equals the last position. Example: four children, remove one
            // leaves 3, so the element is inserted at 3.
            int index = TextAndStickerCanvas.Children.Count;
            TextAndStickerCanvas.Children.Insert(index, pe);
            pe.ZOrder = index;
        }

        public void BringPixElementForward(PixElement pe)
        {
            int index = TextAndStickerCanvas.Children.IndexOf(pe);
            // Skips an element not on the canvas or already the top-most child.
            if ((index >= 0) && (index != TextAndStickerCanvas.Children.Count - 1))
            {
                TextAndStickerCanvas.Children.RemoveAt(index);
                index++;
                TextAndStickerCanvas.Children.Insert(index, pe);
                pe.ZOrder = index;
            }
        }

        public IAmazifierHost Host
        {
            get
            {
                // Resolved on every access from the enclosing Window; null when there is none or
                // it does not implement IAmazifierHost.
                return WelnoTix.UIControls.UIUtils.FindParentOfType<Window>(this) as IAmazifierHost;
            }
        }

        public IPhotoEditEngine EditEngine
        {
            get
            {
                // Returns the shared PhotoEditEngine instance rather than a per-control engine.
                return PhotoEditEngine.Instance;
            }
        }

        public WelnoTix.AssetManager.AssetManager Assets
        {
            get
            {
                return WelnoTix.AssetManager.AssetManager.Instance;
            }
        }

        #endregion


        private void m_DTimer_Tick(object sender, EventArgs e)
        {
            // The counter starts at 0, so overlays are hidden on ticks 0, 10, 20 and so on.
            if (i_TimerCounter % DEF_AUTOSCRL_SPD == 0) // Every DEF_AUTOSCRL_SPD ticks
            {
                HideInactiveOverlays();
            }

            // Wrapping at 36000, a multiple of 10, keeps the hide cadence even across the reset
            // and stops the counter from growing without bound.
            if (++i_TimerCounter >= 36000)
            {
                i_TimerCounter = 0;
            }
        }
    }
}
