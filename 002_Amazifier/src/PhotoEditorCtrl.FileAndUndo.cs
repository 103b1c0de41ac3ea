/*
 * Handles the photo editor's file, sharing, printing, settings and undo/redo controls. File
 * actions go through Host, its FileBrowser and EditEngine. Before another photo is opened,
 * CheckOpenPhoto offers to save unsaved work and then closes the current photo. Saves call
 * CombineAll first, and when a save returns a photo, the editor closes the current file and
 * reloads that photo. Undo and Redo act on the first entry of listUndoData or listRedoData and
 * dispatch on its ActionType to the sticker canvas, InkSheet or EditEngine. Restoring an element
 * snapshots its prior state into m_PixElementUndoState, which SaveUndoData later passes to
 * EditEngine.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

using Artefact.Animation;
using WelnoTix.AssetManager;
using WelnoTix.Base;
using WelnoTix.Imaging;
using WelnoTix.Printing;
using WelnoTix.Shaders;
using WelnoTix.UIControls;
using WelnoTix.UIControls.Adorners;




namespace Amazifier
{
    /// <summary>
    /// Interaction logic for PhotoEditorCtrl.xaml
    /// </summary>
    public partial class PhotoEditorCtrl : UserControl, INotifyPropertyChanged, IPixElementHost
    {
        #region Utility Button Event Handling





        /// <summary>
        /// Fades the redo stack in on entering the button. It is faded out only when the pointer
        /// leaves the border itself, so the pointer can move from the button into the list without
        /// the list closing.
        /// </summary>
        private void BtnRedo_MouseEnter(object sender, MouseEventArgs e)
        {
            RedoStackBorder.AutoAlphaCollapsedTo(1, 0, AnimationTransitions.CubicEaseIn, 0);
        }
        private void RedoStackBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            RedoStackBorder.AutoAlphaCollapsedTo(0, 0, AnimationTransitions.CubicEaseIn, 0);
        }

        /// <summary>
        /// Same pattern as the redo stack: entering the button opens the drop-down, and only
        /// leaving the drop-down closes it.
        /// </summary>
        private void BtnFileOpen_MouseEnter(object sender, MouseEventArgs e)
        {
            OpenFileDropDown.AutoAlphaCollapsedTo(1, 0, AnimationTransitions.CubicEaseIn, 0);
        }
        private void OpenFileDropDown_MouseLeave(object sender, MouseEventArgs e)
        {
            OpenFileDropDown.AutoAlphaCollapsedTo(0, 0, AnimationTransitions.CubicEaseIn, 0);
        }

        private void BtnFileSave_MouseEnter(object sender, MouseEventArgs e)
        {
            SaveFileDropDown.AutoAlphaCollapsedTo(1, 0, AnimationTransitions.CubicEaseIn, 0);
        }
        private void SaveFileDropDown_MouseLeave(object sender, MouseEventArgs e)
        {
            SaveFileDropDown.AutoAlphaCollapsedTo(0, 0, AnimationTransitions.CubicEaseIn, 0);
        }

        /// <summary>
        /// Hides the print options panel once the pointer leaves the panel.
        /// </summary>
        private void PrintOptsDropDown_MouseLeave(object sender, MouseEventArgs e)
        {
            PrintOptsDropDown.AutoAlphaCollapsedTo(0, 0, AnimationTransitions.CubicEaseIn, 0);
        }


        internal void BtnOpenFile_Click(object sender, RoutedEventArgs e)
        {
            // Stops if the user cancels the unsaved-photo prompt. Otherwise any open photo has
            // already been closed by this point.
            if (!CheckOpenPhoto()) { return; }
            // The plain open button always uses the local source. The other buttons are mapped to
            // a service key below.
            if (sender == BtnOpenFile)
            {
                Host.OpenPhoto("mycomputer", null);
                return;
            }
            // If the sender matches none of the buttons, service stays null and is passed to
            // OpenPhoto as null.
            string service = null;
            if (sender == BtnOpenFile_FB) service = "facebook";
            else if (sender == BtnOpenFile_Flickr) service = "flickr";
            else if (sender == BtnOpenFile_Local) service = "mycomputer";
            else if (sender == BtnOpenFile_Myspace) service = "myspace";
            else if (sender == BtnOpenFile_Photobucket) service = "photobucket";
            else if (sender == BtnOpenFile_Picasa) service = "picasa";

            Host.OpenPhoto(service, null);
        }

        private void BtnSaveAs_Click(object sender, RoutedEventArgs e)
        {
            // The open items are merged and the engine saves before the Save As dialog runs, so
            // the saved bitmap includes them.
            CombineAll();
            EditEngine.SaveFile(true);

            IPhoto p = Host.FileBrowser.SavePhotoAs(null, EditEngine.CurrentPhoto, EditEngine.WorkingCopy.BmpSource);
            // A null result means nothing was saved, so the current photo stays open as it is.
            if (p == null) return;
            // The editor switches to the photo returned by the save: the old file is closed and
            // the returned one is loaded.
            Host.EditEngine.CloseFile();
            LoadPhoto(p, null);
        }
        /// <summary>
        /// Loads a photo into the edit engine and can then jump to a feature. A null photo does
        /// nothing. Every caller in this file passes a null feature.
        /// </summary>
        private void LoadPhoto(IPhoto p, FeatureInfo postOpenFeature)
        {
            if (p != null)
            {
                Host.EditEngine.LoadFile(p);
                if (postOpenFeature != null)
                    GotoFeature(postOpenFeature);
            }
        }

        private void BtnSaveFileNow_Click(object sender, RoutedEventArgs e)
        {
            CombineAll();
            EditEngine.SaveFile(true);
            // The photo is first saved in place. If its source rejects that with
            // UnsupportedFileOperationException, the code falls back to the same Save As flow as
            // BtnSaveAs_Click. Other exceptions are not caught here.
            try
            {
                Host.FileBrowser.SavePhoto(EditEngine.CurrentPhoto);
            }
            catch (UnsupportedFileOperationException)
            {
                IPhoto p = Host.FileBrowser.SavePhotoAs(null, EditEngine.CurrentPhoto, EditEngine.WorkingCopy.BmpSource);
                if (p == null) return;
                Host.EditEngine.CloseFile();
                LoadPhoto(p, null);
            }



        }

        /// <summary>
        /// Prompts only when a photo is open with a pending save. It returns false only on Cancel
        /// (null answer). Save (true) merges items and saves to the local source. Discard (false)
        /// continues. Unlike CheckOpenPhoto, it does not close the photo.
        /// </summary>
        private bool CheckCurrentPhoto()
        {
            if (EditEngine.CurrentPhoto != null && EditEngine.SavePending)
            {
                bool? answer = Host.ShowMessage("You already have a photo open!",
                                                "You have an unsaved photo open!\r\n What would you like to do?\r\n",
                                                "Save Photo", "Discard Photo", "Cancel");
                if (answer == null) return false;
                if (answer.Value)
                {
                    CombineAll();
                    Host.EditEngine.SaveFile(true);
                    Host.FileBrowser.SavePhotoAs("mycomputer", EditEngine.CurrentPhoto, EditEngine.WorkingCopy.BmpSource);
                }
            }
            return true;
        }

        /// <summary>
        /// Gate used before anything replaces the current photo. It prompts like CheckCurrentPhoto,
        /// then closes any open photo even when nothing was pending. It returns false only if the
        /// user cancels.
        /// </summary>
        private bool CheckOpenPhoto()
        {
            if (EditEngine.CurrentPhoto != null)
            {
                if (EditEngine.SavePending)
                {
                    bool? answer = Host.ShowMessage("You already have a photo open!",
                                                    "You have an unsaved photo open!\r\n What would you like to do?\r\n",
                                                    "Save Photo", "Discard Photo", "Cancel");
                    if (answer == null) return false;
                    if (answer.Value)
                    {
                        CombineAll();
                        Host.EditEngine.SaveFile(true);
                        Host.FileBrowser.SavePhotoAs("mycomputer", EditEngine.CurrentPhoto, EditEngine.WorkingCopy.BmpSource);
                    }
                }
                // Runs for both Save and Discard, so the caller always starts with no photo open.
                CloseFile();
            }
            return true;
        }
        private void BtnCloseFile_Click(object sender, RoutedEventArgs e)
        {
            // Cancel keeps the photo open and the user stays in the editor.
            if (!CheckCurrentPhoto()) return;
            CloseFile();
            Host.GoHome();
        }
        private void CloseFile()
        {
            // The ink layer is cleared before the engine closes the file, so strokes from this
            // photo do not stay on it for the next one.
            InkSheet.Clear();

            Host.EditEngine.CloseFile();
        }
        private void BtnOnlinePhotoSearchGo_Click(object sender, RoutedEventArgs e)
        {
            // Searching leads to a new photo, so the current one goes through the save/close
            // prompt first.
            if (!CheckOpenPhoto()) { return; }
            string txt = this.TextBoxOnlineSearch.Text;
            // The box is cleared before the search is handed to the host.
            this.TextBoxOnlineSearch.Text = "";
            Host.PhotoWebSearch(txt);
        }

        private void TextBoxOnlineSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // Only the Return key starts a search. The steps match the Go button.
            if (e.Key == Key.Return)
            {
                if (!CheckOpenPhoto()) { return; }
                string txt = this.TextBoxOnlineSearch.Text;
                this.TextBoxOnlineSearch.Text = "";
                Host.PhotoWebSearch(txt);
            }
        }

        private void ListRecentFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores selections that are not RecentFile entries, including the null selection.
            if (!(ListRecentFiles.SelectedItem is RecentFile)) return;
            RecentFile rf = ListRecentFiles.SelectedItem as RecentFile;
            // The file is resolved before the open-photo prompt, so a missing file never closes
            // the current photo.
            IPhoto p = Host.FileBrowser.OpenPhotoFromURI(rf.FullPath);

            if (p != null)
            {
                // Cancelling the save prompt leaves the current photo open and the new one unused.
                if (!CheckOpenPhoto()) return;
                Host.EditPhoto(p);
            }
            else
                if (Host.ShowMessage("File Not Found", "The specified file has been moved or deleted. Would you like to remove it from this list?", "Yes", "No", null).Value)
                {
                    // Answering Yes (true) drops the missing path from the engine's recent list.
                    Host.EditEngine.RemoveRecentFile(rf.FullPath);
                }

        }

        internal void BtnSaveFile_Click(object sender, RoutedEventArgs e)
        {
            // Items are merged first, so every share target receives the flattened working bitmap.
            CombineAll();
            string service = null;
            if (sender == BtnSaveFile_FB) service = "facebook";
            else if (sender == BtnSaveFile_Flickr) service = "flickr";
            else if (sender == BtnSaveFile_Myspace) service = "myspace";
            else if (sender == BtnSaveFile_Photobucket) service = "photobucket";
            else if (sender == BtnSaveFile_Picasa) service = "picasa";
            else if (sender == BtnSaveFile_Twitter)
            {
                // The tweet path sends the bitmap and returns without reloading, so the editor
                // keeps the current photo.
                Host.FileBrowser.TweetPhoto(EditEngine.CurrentPhoto, EditEngine.WorkingCopy.BmpSource);
                return;
            }

            // As in Save As, a null result leaves the editor untouched. Otherwise the returned
            // photo replaces the current one.
            IPhoto p = Host.FileBrowser.SavePhotoAs(service, EditEngine.CurrentPhoto, EditEngine.WorkingCopy.BmpSource);
            if (p == null) return;
            Host.EditEngine.CloseFile();
            LoadPhoto(p, null);
        }

        private void BtnPubToFBWall_Click(object sender, RoutedEventArgs e)
        {
            // CheckFlatten returns false when the user declines, and nothing is published.
            if (!CheckFlatten("You have not combined all the items you have added to your photo. Would you like to combine them now?")) return;
            IPhoto p = Host.FileBrowser.PublishToFBWall(EditEngine.CurrentPhoto, EditEngine.WorkingCopy.BmpSource);
            if (p == null) return;
            Host.EditEngine.CloseFile();
            LoadPhoto(p, null);
        }




        private void BtnEmailPostCard_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckFlatten("You have not combined all the items you have added to your photo. Would you like to combine them now?")) return;
            // The working copy's bitmap is sent as the card image.
            var postcard = EditEngine.WorkingCopy.BmpSource;

            Host.SendEmailCard(postcard);


        }
        private void BtnGreetingsPrint_Click(object sender, RoutedEventArgs e)
        {
            // The shared print window is initialized with the host only on first use. Later clicks
            // reuse it.
            if (!Host.PrintWindow.Initialized)
                Host.PrintWindow.Init(this.Host);
            PrintControl printer = Host.PrintWindow;
            var images = new List<BitmapSource> { EditEngine.WorkingCopy.BmpSource };
            // The three print buttons differ only in this mode key: "greetingcards", "coolprints"
            // or "standard".
            printer.Show(images, EditEngine.ImageTitle, "greetingcards");
        }
        private void BtnCoolPrint_Click(object sender, RoutedEventArgs e)
        {
            if (!Host.PrintWindow.Initialized)
                Host.PrintWindow.Init(this.Host);
            PrintControl printer = Host.PrintWindow;
            var images = new List<BitmapSource> { EditEngine.WorkingCopy.BmpSource };
            printer.Show(images, EditEngine.ImageTitle, "coolprints");
        }
        private void BtnStdPrint_Click(object sender, RoutedEventArgs e)
        {
            if (!Host.PrintWindow.Initialized)
                Host.PrintWindow.Init(this.Host);
            PrintControl printer = Host.PrintWindow;
            var images = new List<BitmapSource> { EditEngine.WorkingCopy.BmpSource };
            printer.Show(images, EditEngine.ImageTitle, "standard");
        }

        private void BtnSetWallpaper_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckFlatten("You have not combined all the items you have added to your photo. Would you like to combine them now?")) return;
            // The centered style is set before the bitmap is applied, so the wallpaper uses it.
            DesktopWallpaper.WalpaperStyle = DesktopWallpaper.Style.Centered;
            DesktopWallpaper.SetAsWallpaper(EditEngine.WorkingCopy.BmpSource);
        }






        private void btnConfigClearRecentFiles_Click(object sender, RoutedEventArgs e)
        {
            // The engine's recent list and the saved config list are both emptied, so the entries
            // do not come back from the config.
            Host.EditEngine.ClearRecentFiles();
            WelnoTixConfig.Instance.RecentFiles = new List<string>();
        }

        private void cbShowTray_Click(object sender, RoutedEventArgs e)
        {
            // Checked turns both tray flags on and launches the quick-launch program. Unchecked
            // turns them off and ends any running copy.
            if (cbShowTray.IsChecked == true)
            {
                WelnoTixConfig.Instance.ShowInSystemTray = true;
                WelnoTixConfig.Instance.AutoStartTray = true;
                try
                {
                    // The path is a plain concatenation, so InstallationPath must end with a
                    // directory separator.
                    Process.Start(WelnoTixConfig.Instance.InstallationPath + @"Current Version\Amazifier.QuickLaunch.exe");
                }
                catch { } // if the file is not there, don't barf here
            }
            else
            {
                WelnoTixConfig.Instance.ShowInSystemTray = false;
                WelnoTixConfig.Instance.AutoStartTray = false;
                try
                {
                    // All processes with this name are killed. An exception leaves the loop, so
                    // any later processes keep running.
                    Process[] processes = System.Diagnostics.Process.GetProcessesByName("Amazifier.QuickLaunch");
                    foreach (Process p in processes)
                    {
                        p.Kill();
                    }
                }
                catch { } // if process isnt running or couldn't be killed don't barf
            }
        }




        #endregion Utility Button Event Handling


        #region Undo/Redo Event Handling
        /// <summary>
        /// Undo always works on item 0, so selecting the entry at index 2 calls Undo three times (i
        /// = 0, 1, 2) and reverts every step down to that entry.
        /// </summary>
        private void listUndoData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            while (listUndoData.SelectedIndex >= 0 && listUndoData.SelectedIndex < listUndoData.Items.Count)
            {
                int index = listUndoData.SelectedIndex;
                // Clearing the selection raises SelectionChanged again with SelectedIndex -1,
                // which does nothing. The while loop runs again only if something reselects an
                // entry during the undos.
                listUndoData.SelectedItem = null;
                for (int i = 0; i <= index; i++)
                {
                    Undo();
                }
            }
        }
        /// <summary>
        /// Mirror of the undo list: selecting index n calls Redo n + 1 times on item 0.
        /// </summary>
        private void listRedoData_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            while (listRedoData.SelectedIndex >= 0 && listRedoData.SelectedIndex < listRedoData.Items.Count)
            {
                int index = listRedoData.SelectedIndex;
                listRedoData.SelectedItem = null;
                for (int i = 0; i <= index; i++)
                {
                    Redo();
                }
            }
        }

        private void BtnUndo_Click(object sender, RoutedEventArgs e)
        {
            Undo();
        }
        private void BtnRedo_Click(object sender, RoutedEventArgs e)
        {
            Redo();
        }
        void UndoBtnOvl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Undo();
        }
        void Undo()
        {
            // An empty undo list makes this a no-op.
            if (listUndoData.Items.Count <= 0) return;

            UndoData undoData = listUndoData.Items[0] as UndoData;
            // Sticker and seal records apply only the first entry of PixUndoList. Each action is
            // reversed: an Add is removed, a Delete is recreated, and an Update has its recorded
            // state reapplied.
            if (undoData.Action == ActionType.PixElementUndo)
            {
                PixElementUndo pud = undoData.PixUndoList[0];
                switch (pud.PeActionType)
                {
                    case PixElementActionType.Add:
                        RestorePixElementAdd(pud);
                        break;
                    case PixElementActionType.Delete:
                        RestorePixElementDelete(pud);
                        break;
                    case PixElementActionType.Update:
                        RestorePixElementUpdate(pud);
                        break;
                }
                // The engine is notified after the canvas has been changed.
                Host.EditEngine.UndoPixElement(pud);
            }
            else if (undoData.Action == ActionType.ScribbleUndo)
            {
                // Stroke data is loaded from the record's file. InkSheet returns the stroke id
                // that the engine needs.
                byte[] strokeData = Host.EditEngine.GetUndoStrokeData(undoData.FileName);
                byte[] id = InkSheet.Undo(strokeData);
                Host.EditEngine.UndoScribbleStroke(id);
            }
            else if (undoData.Action == ActionType.CombineAllUndo)
            {
                // Reverts a combine-all: every element recorded in the list is recreated from its
                // record.
                foreach (PixElementUndo pud in undoData.PixUndoList)
                {
                    RestorePixElementDelete(pud);
                }

                // An empty name means no drawing-surface image was stored, and only the elements
                // are restored.
                if (!String.IsNullOrEmpty(undoData.DrawingSurfaceFileName))
                {
                    // undo the drawing surface, which was cleared when the undo data was created
                    BitmapSource bmpSource = Host.EditEngine.GetUndoImage(undoData.DrawingSurfaceFileName);
                    // If the image cannot be loaded, the method returns before EditEngine.Undo, so
                    // the engine's undo step is not taken.
                    if (bmpSource == null) return;
                    // copy the image contents back into the inksheet's data

                    PixBitmap dstPB = InkSheet.Surface;
                    // CopyPixels writes straight into the surface buffer using the surface's
                    // stride, so the sizes must match exactly. On a mismatch the error is logged
                    // and the method returns, again without EditEngine.Undo.
                    if ((dstPB.PixelHeight != bmpSource.PixelHeight) || (dstPB.PixelWidth != bmpSource.PixelWidth))
                    {
                        WelnoTixConfig.Instance.LogError(new IndexOutOfRangeException("Undo Combine All - drawing surface dimensions do not match."));
                        return;
                    }

                    bmpSource.CopyPixels(new Int32Rect(0, 0, dstPB.PixelWidth, dstPB.PixelHeight), dstPB.Buffer, dstPB.BufferSize, dstPB.Stride);

                    // The buffer was written directly, so the surface is invalidated to redraw it.
                    InkSheet.Surface.Invalidate();

                }
                EditEngine.Undo();
            }
            else
                EditEngine.Undo();

        }

        void Redo()
        {
            // An empty redo list makes this a no-op.
            if (listRedoData.Items.Count <= 0) return;

            UndoData undoData = listRedoData.Items[0] as UndoData;
            // Reverses the record's action: an Add record recreates the element, a Delete record
            // removes it again, and an Update reapplies the recorded state.
            if (undoData.Action == ActionType.PixElementUndo)
            {
                PixElementUndo pud = undoData.PixUndoList[0];
                switch (pud.PeActionType)
                {
                    case PixElementActionType.Add:
                        RestorePixElementDelete(pud);
                        break;
                    case PixElementActionType.Delete:
                        RestorePixElementAdd(pud);
                        break;
                    case PixElementActionType.Update:
                        RestorePixElementUpdate(pud);
                        break;
                }
                // RestorePixElementUpdate leaves a snapshot of type Update in
                // m_PixElementUndoState. Here it is retyped to Add before the engine performs the
                // redo.
                if (m_PixElementUndoState != null)
                    m_PixElementUndoState.PeActionType = PixElementActionType.Add;
                Host.EditEngine.RedoPixElement(pud);
            }
            else if (undoData.Action == ActionType.ScribbleUndo)
            {
                // Redo also calls InkSheet.Undo, passing the stroke data of the redo record. The
                // returned id goes to RedoScribbleStroke.
                byte[] strokeData = Host.EditEngine.GetUndoStrokeData(undoData.FileName);
                byte[] id = InkSheet.Undo(strokeData);
                Host.EditEngine.RedoScribbleStroke(id);
            }
            else if (undoData.Action == ActionType.CombineAllUndo)
            {
                // The engine step is taken first, then the canvas items are merged again.
                Host.EditEngine.RedoCombineAll();
                CombineAll();
            }
            else
                EditEngine.Redo();

        }

        void RedoBtnOvl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Redo();
        }

        /// <summary>
        /// Reverts an add by finding the element whose ElementID matches the record and deleting
        /// it. If no child matches, null is passed to DeletePixElement.
        /// </summary>
        void RestorePixElementAdd(PixElementUndo ud)
        {
            PixElement pixElement = null;
            foreach (UIElement tempUI in TextAndStickerCanvas.Children)
            {
                if (tempUI is PixElement)
                {
                    if (((PixElement)tempUI).ElementID == ud.ElementId)
                    {
                        pixElement = tempUI as PixElement;
                        break;
                    }
                }
            }
            DeletePixElement(pixElement, false);
        }

        void RestorePixElementDelete(PixElementUndo ud)
        {
            // Dropped images (no asset group) are rebuilt from their file on disk while it still
            // exists. If it does not, the asset manager lookup is used, with the record's type, id
            // and group.
            if ((ud.AssetType == PixAssetType.Unknown || ud.AssetGroupName == null) && File.Exists(ud.AssetID))
                CreateDroppedImageCanvas(ud.AssetID, ud.ElementId);
            else
            {
                PixAsset pixAsset = AssetManager.Instance.GetAsset(ud.AssetType, ud.AssetID, ud.AssetGroupName);
                CreatePixElement(pixAsset, ud.ElementId);
            }


            // Delete records also hold the element's last position and look. That state is applied
            // to the element just created with the same ID. Add records, reached from Redo, get
            // the new element without any extra state.
            if (ud.PeActionType == PixElementActionType.Delete)
            {
                RestorePixElementUpdate(ud);
            }
        }

        /// <summary>
        /// Finds the element by ID and reapplies the record's geometry, z-order, shadow, color and
        /// font state. The method does nothing if the element is not found or has no IAdornedObject
        /// tag.
        /// </summary>
        void RestorePixElementUpdate(PixElementUndo pud)
        {
            PixElement pixElement = null;
            int zOrder = 0;
            foreach (UIElement tempUI in TextAndStickerCanvas.Children)
            {
                if (tempUI is PixElement)
                {
                    if (((PixElement)tempUI).ElementID == pud.ElementId)
                    {
                        pixElement = tempUI as PixElement;
                        break;
                    }
                }
                // The counter goes up only for children scanned before the match, so it ends as
                // the match's child index. A match at the third child gives 2.
                zOrder++;
            }
            if (pixElement == null) return;
            // The current state is snapshotted before it is overwritten, so the values being
            // replaced stay in m_PixElementUndoState for Redo and SaveUndoData.
            m_PixElementUndoState = RecordUndoState(pixElement);
            IAdornedObject ao = pixElement.Tag as IAdornedObject;
            if (ao == null) return;
            ao.X = pud.StartingPoint.X;
            ao.Y = pud.StartingPoint.Y;
            ao.ObjectHeight = pud.Height;
            ao.ObjectWidth = pud.Width;
            ao.Angle = pud.RotationAngle;
            pixElement.ZOrder = pud.ZOrder;
            // A negative recorded z-order leaves the element where it is. Otherwise it is
            // reinserted at the recorded index. For example, recorded 0 and current 3 moves it to
            // the first child, which WPF draws beneath the others.
            if (pixElement.ZOrder >= 0 && pixElement.ZOrder != zOrder)
            {
                TextAndStickerCanvas.Children.Remove(pixElement);
                TextAndStickerCanvas.Children.Insert(pixElement.ZOrder, pixElement);
            }
            // A positive depth creates a drop shadow when the element has no effect, then uses the
            // depth for both offset and blur. A depth of 0 zeroes an existing shadow without
            // removing it. Negative depths change nothing.
            if (pud.ShadowDepth > 0)
            {
                if (pixElement.Effect == null) 
                    pixElement.Effect = new DropShadowEffect();
                var dse = pixElement.Effect as DropShadowEffect;
                dse.ShadowDepth = pud.ShadowDepth;
                dse.BlurRadius = pud.ShadowDepth;
            }
            else if (pud.ShadowDepth == 0 && pixElement.Effect is DropShadowEffect)
            {
                var dse = pixElement.Effect as DropShadowEffect;
                dse.ShadowDepth = 0;
                dse.BlurRadius = 0;
            }
            // Stickers keep their own HSB effect on their content. The flip toggles are synced,
            // and a scale of -1 about the center (0.5, 0.5) mirrors the sticker.
            if (pixElement is StickerElement)
            {
                var se = (pixElement as StickerElement).Content.Effect as HSBEffect;
                se.Hue = pud.Hue;
                se.Saturation = pud.Saturation;
                se.Brightness = pud.Brightness;
                this.StickerToggleFlipHoriz.IsChecked = pud.FlipHorizontal;
                this.StickerToggleFlipVert.IsChecked = pud.FlipVertical;
                UIUtils.SetScaleTransform(pixElement, pud.FlipHorizontal ? -1 : 1, pud.FlipVertical ? -1 : 1, 0.5, 0.5, true);

            }
            else if (pixElement is TextSealElement)
            {
                // Seals use the single m_SealHSBEffect field rather than an effect on each
                // element.
                if (m_SealHSBEffect != null)
                {
                    m_SealHSBEffect.Hue = pud.Hue;
                    m_SealHSBEffect.Saturation = pud.Saturation;
                    m_SealHSBEffect.Brightness = pud.Brightness;
                }
                TextSealElement tse = pixElement as TextSealElement;
                tse.Foreground = pud.FontColor;
                tse.FontFamily = new FontFamily(pud.FontName);
                tse.FontWeight = pud.IsBold ? FontWeights.Bold : FontWeights.Normal;
                // Each font change is mirrored in its toolbar toggle, because RecordUndoState
                // reads bold, italic and underline back from these toggles.
                TextEffectBold.IsChecked = pud.IsBold;                
                tse.FontStyle = pud.IsItalic ? FontStyles.Italic : FontStyles.Normal;
                TextEffectItalic.IsChecked = pud.IsItalic;
                var deco = pud.IsUnderlined ? TextDecorations.Underline : null;
                // Underline is applied to each of the three text blocks that exists.
                if (tse.TextBlock1 != null) tse.TextBlock1.TextDecorations = deco;
                if (tse.TextBlock2 != null) tse.TextBlock2.TextDecorations = deco;
                if (tse.TextBlock3 != null) tse.TextBlock3.TextDecorations = deco;
                TextEffectUnderline.IsChecked = pud.IsUnderlined;
            }

            pixElement.Opacity = pud.Transparency;


            // The restored element is selected last.
            SelectPixElement(pixElement);
        }

        /// <summary>
        /// Builds an Update record from an element's current state. Any element that is not a
        /// StickerElement is recorded as a Seals asset.
        /// </summary>
        PixElementUndo RecordUndoState(PixElement pe)
        {
            PixElementUndo pud = new PixElementUndo();
            pud.PeActionType = PixElementActionType.Update;
            pud.ElementId = pe.ElementID;
            pud.AssetType = (pe is StickerElement) ? PixAssetType.Stickers : PixAssetType.Seals;
            pud.AssetID = pe.AssetID;
            pud.AssetGroupName = pe.AssetGroup;
            IAdornedObject ao = pe.Tag as IAdornedObject;
            pud.StartingPoint = new Point(ao.X, ao.Y);
            pud.Height = ao.ObjectHeight;
            pud.Width = ao.ObjectWidth;
            pud.RotationAngle = ao.Angle;
            // The slider value is a fallback. It is replaced below when the element has a real
            // drop shadow.
            pud.ShadowDepth = StickerShadowSlider.Value;
            if (pe is StickerElement)
            {
                HSBEffect se = (pe as StickerElement).Content.Effect as HSBEffect;
                pud.Hue = se.Hue;
                pud.Saturation = se.Saturation;
                pud.Brightness = se.Brightness;
            }
            else if (pe is TextSealElement)
            {
                if (m_SealHSBEffect != null)
                {
                    pud.Hue = m_SealHSBEffect.Hue;
                    pud.Saturation = m_SealHSBEffect.Saturation;
                    pud.Brightness = m_SealHSBEffect.Brightness;
                }
                TextSealElement tse = pe as TextSealElement;
                pud.FontColor = tse.Foreground;
                pud.FontName = tse.FontFamily.Source;
                // Bold, italic and underline come from the toolbar toggles rather than the
                // element. The record is therefore right only while the toolbar shows this
                // element.
                pud.IsBold = TextEffectBold.IsChecked == true;
                pud.IsItalic = TextEffectItalic.IsChecked == true;
                pud.IsUnderlined = TextEffectUnderline.IsChecked == true;
            }

            if (pe.Effect != null && pe.Effect is DropShadowEffect)
            {
                pud.ShadowDepth = (pe.Effect as DropShadowEffect).ShadowDepth;
            }
            pud.Transparency = pe.Opacity;
            pud.ZOrder = pe.ZOrder;
            // The flip flags also come from the shared toolbar toggles.
            pud.FlipHorizontal = (bool)this.StickerToggleFlipHoriz.IsChecked;
            pud.FlipVertical = (bool)this.StickerToggleFlipVert.IsChecked;


            return pud;
        }
        /// <summary>
        /// Hands the pending snapshot to the engine only when its CommitUndoData flag is set. The
        /// field is then cleared, so the same snapshot is never committed twice.
        /// </summary>
        void SaveUndoData()
        {
            if (m_PixElementUndoState != null && m_PixElementUndoState.CommitUndoData)
            {
                Host.EditEngine.CreateUndoDataPixElement(m_PixElementUndoState);
                m_PixElementUndoState = null;
            }
        }
        #endregion Undo/Redo Event Handling
    }
}
