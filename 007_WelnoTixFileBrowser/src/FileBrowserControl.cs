/*
 * Implements a WPF panel where a host picks a photo to open, or a place to save one, across the
 * local disk, a web image search, Facebook, Flickr, Picasa and TwitPic. Most public entry points
 * set open or save mode and a service view, then block in ShowDialog. ShowDialog pushes a nested
 * dispatcher frame that keeps the UI live until an exit flag is raised. Accept, Cancel or a
 * finished download or upload raises that flag, and the result goes back through m_OpenedPhoto,
 * which those paths set or clear. Save and publish paths store the bitmap in m_ImageSource before
 * the dialog runs, because local saves and uploads read it from there.
 */
using System;

using System.Collections.ObjectModel;

using System.IO;

using System.Windows.Input;
using System.Windows.Media.Imaging;

using System.Windows.Threading;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

using Microsoft.Win32;

using WelnoTix.Base;

using WelnoTix.LocalFSService;
using WelnoTix.UIControls;
using WelnoTix.FacebookService;
using WelnoTix.FlickrService;
using WelnoTix.PicasaWAService;
using WelnoTix.GoogleImageSearchService;

namespace WelnoTix.FileBrowser
{
    /// <summary>
    /// Interaction logic for FileBrowserCtrl.xaml
    /// </summary>
    public partial class FileBrowserControl : System.Windows.Controls.UserControl
    {
        public FacebookConnector FBConnector 
        {
            get { return m_FacebookService; }
        }

        /// <summary>
        /// Null while Facebook is not connected; otherwise the connector's current user value.
        /// </summary>
        public string FBUser
        {
            get 
            {
                if (!m_FacebookService.Connected)
                    return null;

                return m_FacebookService.CurrentUser; 
            }
        }

        // Services
        LocalFSConnector m_LocalService;
        /// <summary>
        /// Each online connector is built with this control's Dispatcher in the constructor. The
        /// Goto methods switch the tree's DataContext among these same instances, so containers
        /// already loaded stay with them across service switches.
        /// </summary>
        GoogleImageSearchProvider m_GSearchService;
        FacebookConnector m_FacebookService;
        FlickrConnector m_FlickrService;
        PicasaConnector m_PicasaService;
        TwitPicUploader m_TwitPicUploader;

        /// <summary>
        /// Invoked from FacebookUserLoggedIn with the user id whenever the Facebook connector
        /// reports a login; it is null when nothing has attached a handler.
        /// </summary>
        public UserLoginCompletedDelegate FBUserLoggedIn;
        
        // Content
        ObservableCollection<ItemInfoBase> lst_DirectoryEntries = new ObservableCollection<ItemInfoBase>();
        string[] m_SupportedFileTypes = new string[] { "jpg", "jpeg", "tif", "tiff", "bmp" };
 
        /// <summary>
        /// Set by a new-folder request on a Flickr set folder. FlickrPhotoUploadComplete consumes
        /// and clears it, creating the set only after the upload has produced a photo id.
        /// </summary>
        bool b_IsAddToNewAlbum;
        /// <summary>
        /// True while the control acts as a save target; btnAccept_Click branches on it, and most
        /// save branches clear it before acting.
        /// </summary>
        bool b_SaveMode;

        /// <summary>
        /// Exit flag polled by ExitDispatcherFrameIfButtonClicked. ShowDialog clears it; Accept,
        /// Cancel and the end of a download or upload set it.
        /// </summary>
        bool b_ExitMessagePanelDispatcherFrame;
        /// <summary>
        /// Non-null only while ProcessMessagePanelEvents is inside PushFrame, and its presence is
        /// what refuses a second nested dialog.
        /// </summary>
        DispatcherFrame m_MessagePanelProcessingDispatcherFrame;
        /// <summary>
        /// Outcome of the panel: null while waiting, true after Accept or a finished transfer,
        /// false after Cancel. ShowDialog reports success only for true.
        /// </summary>
        bool? b_MessagePanelButtonClicked = null;

        /// <summary>
        /// Photo chosen or produced by the current dialog; the public open, save and publish
        /// methods return it.
        /// </summary>
        IPhoto m_OpenedPhoto;
        /// <summary>
        /// Bitmap to write on a local save or an upload, set by the save, publish and tweet entry
        /// points.
        /// </summary>
        BitmapSource m_ImageSource;

        public FileBrowserControl()
        {
            InitializeComponent();            

            m_LocalService = new LocalFSConnector();
            // The connectors receive this control's Dispatcher, and Facebook's login event is
            // relayed outward through FBUserLoggedIn.
            m_FacebookService = new FacebookConnector(this.Dispatcher);
            m_FacebookService.UserLoggedIn += new UserLoginCompletedDelegate(FacebookUserLoggedIn);
            m_GSearchService = new GoogleImageSearchProvider(this.Dispatcher);
            m_FlickrService = new FlickrConnector(this.Dispatcher);
            m_PicasaService = new PicasaConnector(this.Dispatcher);
            m_TwitPicUploader = new TwitPicUploader();

            // Starts on the entry notice with Accept hidden and disabled until a service is
            // chosen.
            GotoEntry();
        }

        private void FacebookUserLoggedIn(string userID)
        {
            if (FBUserLoggedIn != null)
                FBUserLoggedIn(userID);
        }

        #region Event Handlers

        /// <summary>
        /// The toolbar toggles are tested in a fixed order and the first checked one wins; with
        /// none checked the unsupported notice is shown.
        /// </summary>
        private void OnlineServiceChanged(object sender, RoutedEventArgs e)
        {
            // My Computer
            if (tbbMyComputer.IsChecked == true)
                GotoMyComputer();
            else if (tbbFacebook.IsChecked == true)
                GotoFacebook();
            else if (tbbWebPhoto.IsChecked == true)
                GotoWebPhotos();
            else if (tbbFlickr.IsChecked == true)
                GotoFlickr();
            else if (tbbPicasa.IsChecked == true)
                GotoPicasa();
            else
                GotoUnsupported();
        }

        private void btnCreateNewOnlineFolder_Click(object sender, RoutedEventArgs e)
        {            
            // The folder dialog opens only with a tree node selected, because
            // btnFolderCreate_Click creates the new folder under that node.
            if (tvBrowsableItemTree.SelectedItem != null)
            {
                FolderCreateDialog.Visibility = Visibility.Visible;
            }
        }

        private void btnCancelFolderCreate_Click(object sender, RoutedEventArgs e)
        {
            FolderCreateDialog.Visibility = Visibility.Hidden;
        }

        private void btnFolderCreate_Click(object sender, RoutedEventArgs e)
        {
            // Local folders and Picasa album folders create the child at once. A Flickr set folder
            // only records the request, because the set is made after an upload. Any other
            // selection just closes the dialog.
            if (tvBrowsableItemTree.SelectedItem is LocalFSFolder)
            {
                LocalFSFolder contFolder = (LocalFSFolder)tvBrowsableItemTree.SelectedItem;
                contFolder.AddContainer(tbNewFolderName.Text);
            }
            else if (tvBrowsableItemTree.SelectedItem is FlickrPhotoSetFolder)
            {
                b_IsAddToNewAlbum = true;
            }
            else if (tvBrowsableItemTree.SelectedItem is PicasaPhotoAlbumFolder)
            {
                PicasaPhotoAlbumFolder folder = tvBrowsableItemTree.SelectedItem as PicasaPhotoAlbumFolder;
                folder.AddContainer(tbNewFolderName.Text);
            }
            FolderCreateDialog.Visibility = Visibility.Hidden;
        }

        private void btnAuthLoginFacebook_Click(object sender, RoutedEventArgs e)
        {
            // The auth window is centred on the hosting window when one is found; otherwise it
            // opens with default placement.
            Window win = UIUtils.FindParentOfType<Window>(this);
            
            AuthWindow auth = new AuthWindow();

            auth.Title = "Login to Facebook";
            auth.Width = 800;
            auth.Height = 600;
            auth.WindowStyle = WindowStyle.ToolWindow;

            if (win != null)
            {
                auth.Owner = win;
                auth.WindowStartupLocation = WindowStartupLocation.CenterOwner;            
            }

            // Connected is read right after Connect returns. When it is true, the Facebook view is
            // rebuilt to show the user's tree and enable Accept.
            m_FacebookService.Connect(auth, auth.AuthBrowserControl, cbAutoLoginFB.IsChecked.Value);

            if (m_FacebookService.Connected)
                GotoFacebook();
        }

        private void btnLoginPicasa_Click(object sender, RoutedEventArgs e)
        {
            // Picasa signs in with the name and password typed into the panel; on success the
            // Picasa view is redrawn in its connected layout.
            m_PicasaService.Connect(tbPicasaUserName.Text, tbPicasaPwd.Password);

            if (m_PicasaService.Connected)
                GotoPicasa();
        }

        private void btnAuthLoginFlickr_Click(object sender, RoutedEventArgs e)
        {
            Window win = UIUtils.FindParentOfType<Window>(this);

            AuthWindow auth = new AuthWindow();

            auth.Title = "Login to Flickr";
            auth.Width = 800;
            auth.Height = 600;
            auth.WindowStyle = WindowStyle.ToolWindow;

            if (win != null)
            {
                auth.Owner = win;
                auth.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            // Unlike the Facebook login, Flickr's Connect takes no keep-logged-in option.
            m_FlickrService.Connect(auth, auth.AuthBrowserControl);

            if (m_FlickrService.Connected)
                GotoFlickr();
        }

        private void tvBrowsableTreeViewSelectedItemChanged(object sender, RoutedEventArgs e)
        {
            System.GC.Collect();

            // Only containers drive the file list; selecting a non-container leaves the list as it
            // was.
            if (!(tvBrowsableItemTree.SelectedItem is IContainer))
                return;

            IContainer container = (IContainer)tvBrowsableItemTree.SelectedItem;
            
            // Children are loaded lazily on first selection, so a container that truly has no
            // children is asked to refresh again each time it is selected.
            if (container != null && container.Children.Count == 0)
                container.RefreshChildren(true);

            // The file list binds to the container itself, so the list shows that container's
            // items.
            this.lbFileList.DataContext = container;
        }

        private void tvBrowsableItemTreeNodeExpanded(object sender, RoutedEventArgs e)
        {
            // Expanded bubbles up through nested items; marking it handled below keeps a single
            // expansion from being processed again higher up.
            if (e.Handled == true)
            {
                return;
            }
            
            try
            {
                if ((sender is TreeView) && ((e.OriginalSource is TreeViewItem)))
                {
                    e.Handled = true;
                    TreeViewItem item = (TreeViewItem)e.OriginalSource;

                    // Only local folders and Facebook friend folders preload. Each child's own
                    // child containers are fetched, so the level below an opened node is ready
                    // before it is expanded. Any exception raised while doing this is caught and
                    // dropped, so the expansion itself still completes.
                    if ((item.DataContext is LocalFSFolder) ||
                        (item.DataContext is FacebookFriendFolder))
                    {
                        IContainer container = item.DataContext as IContainer;

                        foreach (IContainer c in container.ChildContainers)
                        {
                            c.RefreshChildContainers(true);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void lbFileList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click acts as Accept, so it opens or saves just as the button does.
            btnAccept_Click(sender, e);
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // The safe and faces check boxes and the size combo text are passed straight through;
            // they only take effect on a search folder newly created by this search.
            SearchPhotos(this.tbSearch.Text, this.cbSafe.IsChecked.Value, this.cbFaces.IsChecked.Value,
                this.cmbSizes.Text);
        }

        private void TreeNListGrid_KeyDown(object sender, KeyEventArgs e)
        {
            // F5 reloads the selected node's child containers and then its children.
            if ((e.Key == Key.F5) && tvBrowsableItemTree.SelectedItem is ContainerBase)
            {
                ContainerBase item = (ContainerBase)tvBrowsableItemTree.SelectedItem; 
                item.RefreshChildContainers(true);
                item.RefreshChildren(true);
            }
        }

        private void btnDisconnectService_Click(object sender, RoutedEventArgs e)
        {
            // The tree's DataContext is the active connector set by the Goto methods. After
            // disconnecting, only Facebook has its view rebuilt, which brings back its login
            // panel.
            IService service = tvBrowsableItemTree.DataContext as IService;
            service.Disconnect();

            if (service is FacebookConnector)
                GotoFacebook();
        }

        private void tbPhotoSaveTitle_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Three text boxes use their own text as a placeholder: the hint is cleared on focus
            // and put back on blur when the box is left empty.
            if (tbPhotoSaveTitle.Text == "[Enter photo title]")
                tbPhotoSaveTitle.Text = "";
        }

        private void tbPhotoSaveTitle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (tbPhotoSaveTitle.Text == "")
                tbPhotoSaveTitle.Text = "[Enter photo title]";
        }

        private void tbSearch_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (tbSearch.Text == "[Your web search]")
                tbSearch.Text = "";
        }

        private void tbSearch_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (tbSearch.Text == "")
                tbSearch.Text = "[Your web search]";
        }

        private void tbNewFolderName_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (tbNewFolderName.Text == "[Enter folder name]")
                tbNewFolderName.Text = "";
        }

        private void tbNewFolderName_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (tbNewFolderName.Text == "")
                tbNewFolderName.Text = "[Enter folder name]";
        }

        private void tbSearch_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Return in the search box runs the same search as the button; btnSearch_Click
                // does not read the null event args.
                btnSearch_Click(sender, null);
            }
        }

        private void lbFileList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When saving to the local disk, picking an existing photo copies its name into the
            // title box, so the save is aimed at that file name.
            if (b_SaveMode && tvBrowsableItemTree.DataContext is LocalFSConnector && lbFileList.SelectedItem is IPhoto)
            {
                IPhoto photo = lbFileList.SelectedItem as IPhoto;
                tbPhotoSaveTitle.Text = photo.Name;
            }
        }

        private void btnAccept_Click(object sender, RoutedEventArgs e)
        {
            // In save mode, online targets start an upload and return, and the panel stays open
            // until PhotoUploadComplete closes it. The local branch saves synchronously and falls
            // through to close the panel at the end.
            if (b_SaveMode)
            {
                // Save the file locally, generate a new photo and send off to be processed
                this.b_SaveMode = false;
                 
                // Each online branch copies the opened photo's width and height onto the new photo
                // and uploads from the opened photo's local copy path.
                if (this.tvBrowsableItemTree.SelectedItem is FacebookAlbum)
                {
                    FacebookAlbum album = this.tvBrowsableItemTree.SelectedItem as FacebookAlbum;
                    // An existing album receives the photo through AddPhoto, with the title box
                    // text plus .jpg as its file name; for example, the title holiday gives
                    // holiday.jpg.
                    FacebookPhoto photo = album.AddPhoto(m_OpenedPhoto.LocalCopyFullPath, tbPhotoSaveTitle.Text + ".jpg") as FacebookPhoto;

                    // Add the actual dimensions of the photo
                    photo.Width = m_OpenedPhoto.Width;
                    photo.Height = m_OpenedPhoto.Height;

                    this.BeginUploadPhoto(photo, m_OpenedPhoto.LocalCopyFullPath);
                    return;
                }
                else if (this.tvBrowsableItemTree.SelectedItem is FacebookAlbumFolder)
                {
                    FacebookAlbumFolder albumfolder = this.tvBrowsableItemTree.SelectedItem as FacebookAlbumFolder;
                    // With the album folder itself selected, a new FacebookPhoto holding only a
                    // name and this folder as parent is built, instead of calling AddPhoto.
                    FacebookPhoto photo = new FacebookPhoto(null, tbPhotoSaveTitle.Text + ".jpg", null, null, null, albumfolder);

                    // Add the actual dimensions of the photo
                    photo.Width = m_OpenedPhoto.Width;
                    photo.Height = m_OpenedPhoto.Height;

                    this.BeginUploadPhoto(photo, m_OpenedPhoto.LocalCopyFullPath);
                    return;
                }
                else if (!string.IsNullOrEmpty(this.tbPhotoSaveTitle.Text) && this.tvBrowsableItemTree.SelectedItem is LocalFSFolder)
                {
                    // Local service
                    LocalFSFolder contFolder = this.tvBrowsableItemTree.SelectedItem as LocalFSFolder;

                    // The extension comes from the radio buttons and replaces any extension the
                    // user typed: the title beach.tif with PNG chosen becomes beach.png.
                    string fileExt = "";
                    if (this.rbFileTypeJpg.IsChecked.Value)
                    {
                        fileExt = ".jpg";
                    }
                    else
                    {
                        fileExt = ".png";
                    }
                    IPhoto newPhoto = contFolder.AddPhoto(this.m_OpenedPhoto.LocalCopyFullPath,
                        System.IO.Path.GetFileNameWithoutExtension(tbPhotoSaveTitle.Text) + fileExt);
                    // The bitmap in m_ImageSource is written through the new photo, and its local
                    // copy is then fetched before the existence check below.
                    newPhoto.SavePhoto(this.m_ImageSource);
                    newPhoto.GetLocalCopy();

                    // Make this photo the opened photo; a save that failed (logged) leaves no
                    // copy and hands on no photo, as a cancel does
                    this.m_OpenedPhoto = File.Exists(newPhoto.LocalCopyFullPath) ? newPhoto : null;
                }
                else if (this.tvBrowsableItemTree.SelectedItem is FlickrPhotoSet)
                {
                    FlickrPhotoSet photoSet = this.tvBrowsableItemTree.SelectedItem as FlickrPhotoSet;
                    // Same steps as the Facebook album case. After the upload,
                    // FlickrPhotoUploadComplete also adds the photo to this set by its id.
                    FlickrPhoto photo = photoSet.AddPhoto(m_OpenedPhoto.LocalCopyFullPath, tbPhotoSaveTitle.Text + ".jpg") as FlickrPhoto;

                    // Add the actual dimensions of the photo
                    photo.Width = m_OpenedPhoto.Width;
                    photo.Height = m_OpenedPhoto.Height;

                    this.BeginUploadPhoto(photo, m_OpenedPhoto.LocalCopyFullPath);
                    return;
                }
                else if (this.tvBrowsableItemTree.SelectedItem is FlickrPhotoSetFolder)
                {
                    // Uploaded to the photostream; a new set is made around it once its id is known
                    FlickrPhotoSetFolder setFolder = this.tvBrowsableItemTree.SelectedItem as FlickrPhotoSetFolder;
                    FlickrPhoto photo = new FlickrPhoto(null, tbPhotoSaveTitle.Text + ".jpg", null, null, null, setFolder);

                    // Add the actual dimensions of the photo
                    photo.Width = m_OpenedPhoto.Width;
                    photo.Height = m_OpenedPhoto.Height;

                    this.BeginUploadPhoto(photo, m_OpenedPhoto.LocalCopyFullPath);
                    return;
                }
                else if (this.tvBrowsableItemTree.SelectedItem is PicasaPhotoAlbum)
                {
                    // Picasa albums follow the same add, size and upload steps; after the upload
                    // nothing else is done beyond closing the panel.
                    PicasaPhotoAlbum photoSet = this.tvBrowsableItemTree.SelectedItem as PicasaPhotoAlbum;
                    PicasaPhoto photo = photoSet.AddPhoto(m_OpenedPhoto.LocalCopyFullPath, tbPhotoSaveTitle.Text + ".jpg") as PicasaPhoto;

                    // Add the actual dimensions of the photo
                    photo.Width = m_OpenedPhoto.Width;
                    photo.Height = m_OpenedPhoto.Height;

                    this.BeginUploadPhoto(photo, m_OpenedPhoto.LocalCopyFullPath);
                    return;
                }
                else
                {
                    // Nothing to save to yet, stay in save mode
                    this.b_SaveMode = true;
                    return;
                }
            }
            else
            {
                // In open mode, remote photos must be downloaded first, so the panel stays open
                // until PhotoDownloadComplete. Local photos get their copy synchronously and the
                // panel closes at once. With no photo selected the panel still closes, and
                // m_OpenedPhoto keeps its earlier value.
                if (lbFileList.SelectedItem is IPhoto)
                {
                    IPhoto photo = lbFileList.SelectedItem as IPhoto;

                    // Open case...
                    m_OpenedPhoto = photo;
                                        
                    if (m_OpenedPhoto is GoogleSearchPhoto ||
                        m_OpenedPhoto is FacebookPhoto ||
                        m_OpenedPhoto is FlickrPhoto ||
                        m_OpenedPhoto is PicasaPhoto)
                    {
                       BeginDownloadPhoto(m_OpenedPhoto);
                       return;
                    }
                    else
                    {
                        m_OpenedPhoto.GetLocalCopy();                       
                    }                
                }
            }
            // Reached by the local save, a local open and an open with nothing selected; the
            // nested frame ends at its next poll.
            b_MessagePanelButtonClicked = true;
            b_ExitMessagePanelDispatcherFrame = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Clearing m_OpenedPhoto makes the public methods that return it yield null on cancel.
            // PublishToFBWall instead returns null because of the false result.
            if (b_SaveMode)
                b_SaveMode = false;
            m_OpenedPhoto = null;

            b_MessagePanelButtonClicked = false;
            b_ExitMessagePanelDispatcherFrame = true;
        }

        #endregion

        #region Message Panel
        /// <summary>
        /// A modal wait on this control: the control is made visible, the nested frame runs until
        /// the exit flag is set, and then the control is hidden again. A call while a frame is
        /// already running returns false at once without showing anything.
        /// </summary>
        private bool ShowDialog()
        {
            if(null != m_MessagePanelProcessingDispatcherFrame)
            {
                return false;
            }
            else
            {
                b_MessagePanelButtonClicked = null;
                b_ExitMessagePanelDispatcherFrame = false;
                
                this.Visibility = Visibility.Visible;
                ProcessMessagePanelEvents();
                this.Visibility = Visibility.Hidden;

                return (b_MessagePanelButtonClicked == true);
            }
        }

        /// <summary>
        /// The attribute demands unmanaged-code permission of callers. PushFrame blocks here but
        /// keeps the dispatcher pumping, so clicks and completion callbacks still run; the queued
        /// check is what eventually ends the frame.
        /// </summary>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
        public void ProcessMessagePanelEvents()
        {
            if(null != m_MessagePanelProcessingDispatcherFrame)
            {
                throw new ApplicationException("Attempting to create further dispatcher frame while still waiting on frame to exit");
            }
            
            m_MessagePanelProcessingDispatcherFrame = new DispatcherFrame();
            // The check is queued at Background priority, so input and rendering are processed
            // before each poll.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitDispatcherFrameIfButtonClicked), null);
            Dispatcher.PushFrame(m_MessagePanelProcessingDispatcherFrame);

            // Dispatcher processing has ended, so this dispatcher frame is no longer valid.
            m_MessagePanelProcessingDispatcherFrame = null;
        }

        /// <summary>
        /// This is a polling loop. Each run either stops the frame or queues itself again at
        /// Background priority, so the flag is checked after the dispatcher's higher-priority work.
        /// Setting Continue to false makes PushFrame return in ProcessMessagePanelEvents.
        /// </summary>
        public object ExitDispatcherFrameIfButtonClicked(object f)
        {
            if (b_ExitMessagePanelDispatcherFrame)
            {
                m_MessagePanelProcessingDispatcherFrame.Continue = false;
            }
            else
            {
                // No button clicked yet, so check again later.
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitDispatcherFrameIfButtonClicked), null);
            }
            return null;
        }
        #endregion
        
        public IPhoto OpenPhoto(string initService)
        {
            this.m_OpenedPhoto = null;
            GotoOpenMode();
            
            // The value mycomputer skips the panel entirely, uses the system Open dialog and
            // returns at once. Every other value shows the panel on the named service, and unknown
            // values fall back to the entry notice.
            if (initService == "mycomputer")
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Filter = "JPEG Image|*.jpg;*.jpeg|PNG Image|*.png|Bitmap Image|*.bmp|TIFF Image|*.tiff;*.tif"; 
                dlg.Title = "Pick a Photo to Amazify";
                dlg.Multiselect = false;
                dlg.ValidateNames = true;

                bool? result = dlg.ShowDialog();

                if (result.HasValue && result.Value == true)
                {
                    string fileFullPath = dlg.FileName;
                    string filePath = System.IO.Path.GetDirectoryName(fileFullPath);
                    string fileName = System.IO.Path.GetFileName(filePath);

                    // The local connector wraps the chosen path as a photo, and its local copy is
                    // prepared before it is returned; a cancelled dialog returns null.
                    IPhoto photo = m_LocalService.GetLocalPhoto(fileFullPath);
                    photo.GetLocalCopy();
                    return photo;
                }

                return null;
            }
            else if (initService == "facebook")
                GotoFacebook();
            else if (initService == "flickr")
                GotoFlickr();
            else if (initService == "picasa")
                GotoPicasa();
            else
                GotoEntry();

            ShowDialog();
            return m_OpenedPhoto;
        }

        public void SavePhoto(IPhoto p)
        {
            // Saving in place only syncs the photo's local copy; no dialog is shown.
            p.SyncLocalcopy();
        }

        public IPhoto SavePhotoAs(string initService, IPhoto p, BitmapSource bs)
        {
            // With no service named, the system Save dialog picks the path and the file is written
            // directly. Otherwise the panel opens in save mode on the named service.
            if (string.IsNullOrEmpty(initService))
            {
                SaveFileDialog dlg = new SaveFileDialog();
                dlg.Title = "Choose where to save your file";
                dlg.Filter = "JPEG Image|*.jpg|PNG Image|*.png";
                dlg.OverwritePrompt = true;

                bool? result = dlg.ShowDialog();

                if (result.HasValue && result.Value == true)
                {
                    // Get the file and copy to this location
                    string fileFullPath = dlg.FileName;
                    string filePath = System.IO.Path.GetDirectoryName(fileFullPath);
                    // The folder is built from the chosen path's directory: for C:\Pics\a.jpg, the
                    // path is C:\Pics and the folder name is Pics.
                    string fileName = System.IO.Path.GetFileName(filePath);

                    LocalFSFolder contFolder = new LocalFSFolder(fileName, fileName, filePath, m_LocalService);

                    // The new photo is named after the chosen file name, and the bitmap is written
                    // through it.
                    IPhoto newPhoto = contFolder.AddPhoto(p.LocalCopyFullPath, System.IO.Path.GetFileName(fileFullPath));
                    newPhoto.SavePhoto(bs);
                    newPhoto.GetLocalCopy();
                    // A save that failed (logged) leaves no copy and hands on no photo
                    return File.Exists(newPhoto.LocalCopyFullPath) ? newPhoto : null;
                }

                return null;
            }
            else
            {
                this.m_OpenedPhoto = p;
                this.m_ImageSource = bs;

                // Save mode is set before the service view, because GotoMyComputer reads
                // b_SaveMode to decide whether to show the JPG and PNG choice.
                GoToSaveMode();

                if (initService == "facebook")
                    GotoFacebook();
                else if (initService == "flickr")
                    GotoFlickr();
                else if (initService == "picasa")
                    GotoPicasa();
                else if (initService == "mycomputer")
                    GotoMyComputer();
                else
                    GotoEntry();

                // The dialog's result is not used here. m_OpenedPhoto already holds the outcome:
                // the uploaded or locally saved photo, or null after Cancel or a failed local
                // save.
                ShowDialog();
                                
                m_ImageSource = null;
                return m_OpenedPhoto;
            }
        }

        public IPhoto PhotoWebSearch(string search)
        {
            GotoOpenMode();
            GotoWebPhotos();

            // The search is queued rather than run now, so it executes inside the nested frame
            // that ShowDialog pushes, after the web photo view is in place. It runs with safe on,
            // faces off and no size.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(InvokeSearch), search);

            ShowDialog();
            return m_OpenedPhoto;
        }

        object InvokeSearch(object search)
        {
            if (search is string)
                SearchPhotos((string)search, true, false, null);

            return null;
        }

        public IPhoto OpenPhotoFromLocalPath(string photoPath)
        {
            if (string.IsNullOrEmpty(photoPath))
                return null;

            // Only local paths are handled here, and the copy step runs only when the connector
            // returns a photo.
            LocalFSPhoto photo = this.m_LocalService.GetLocalPhoto(photoPath);

            if (photo != null)
                photo.GetLocalCopy();

            return photo;
        }

        public IPhoto OpenPhotoFromURI(string uri)
        {
            if (string.IsNullOrEmpty(uri))
                return null;

            // An existing file path is tested before any scheme prefix, so a plain path goes to
            // OpenPhotoFromLocalPath. The file, http and facebook prefixes pick the connector, and
            // any other string returns null.
            IPhoto photo = null;

            // Determine the service from which to load the photo
            if (File.Exists(uri))
                return this.OpenPhotoFromLocalPath(uri);
            else if (uri.StartsWith("file://"))
            {
                photo = m_LocalService.GetLocalPhoto(uri);
            }
            else if (uri.StartsWith("http://"))
            {
                photo = m_GSearchService.GetWebPhoto(uri);
            }
            else if (uri.StartsWith("facebook://"))
            {
                photo = m_FacebookService.GetFBPhoto(uri);
            }

            if (photo != null)
            {
                if (photo is LocalFSPhoto)
                {
                    photo.GetLocalCopy();
                }
                else
                {
                    // Remote photos are downloaded while the panel blocks. The photo variable is
                    // returned whatever the panel's outcome.
                    BeginDownloadPhoto(photo);

                    // "Modal" dialog box with embedded dispatcher frame
                    this.ShowDialog(); 
                }
            }

            return photo;
        }

        public void LoginToFacebook(bool KeepConnected)
        {
            // Nothing is done when already connected. Here the auth window gets no owner, title or
            // size, unlike the button-driven logins.
            if (!m_FacebookService.Connected)
            {
                AuthWindow auth = new AuthWindow();
                m_FacebookService.Connect(auth, auth.wbAuthBrowser, KeepConnected);
            }
        }

        public IPhoto PublishToFBWall(IPhoto p, BitmapSource bs)
        {
            // Connects without keeping the login; if the connection does not come up, nothing is
            // published and null is returned.
            LoginToFacebook(false);
        
            if (!m_FacebookService.Connected)
               return null;

            GoToSaveMode();

            this.m_OpenedPhoto = p;
            this.m_ImageSource = bs;
            
            // Get System's Wall folder
            FacebookAlbumFolder photoFolder = null;

            // The connector's containers are loaded on demand, and the first FacebookAlbumFolder
            // among them becomes the upload target.
            if (this.m_FacebookService.ChildContainers.Count == 0)
            {
                this.m_FacebookService.RefreshChildContainers(true);
            }

            foreach (IContainer childCont in this.m_FacebookService.ChildContainers)
            {
                if (childCont is FacebookAlbumFolder)
                {
                    photoFolder = childCont as FacebookAlbumFolder;
                    break;
                }
            }

            // The new photo takes the opened photo's name and dimensions, and the upload starts
            // before ShowDialog blocks; its completion sets the result to true.
            FacebookPhoto photo = new FacebookPhoto(null, this.m_OpenedPhoto.Name, null, null, null, photoFolder);

            // Add the actual dimensions of the photo
            photo.Width = this.m_OpenedPhoto.Width;
            photo.Height = this.m_OpenedPhoto.Height;

            this.BeginUploadPhoto(photo, this.m_OpenedPhoto.LocalCopyFullPath);

            bool result = ShowDialog();
            
            m_ImageSource = null;

            // True comes from a finished upload or from Accept; Cancel gives false and therefore
            // null.
            if (result)
                return this.m_OpenedPhoto;
            return null;
        }

        #region Service State Handlers
        /// <summary>
        /// Shared reset for all service views. It hides every notice, login grid, search bar and
        /// overlay and shows an enabled Accept, and each Goto method then turns on only what its
        /// service needs. The JPG and PNG radio buttons are not touched here.
        /// </summary>
        private void GoToBaseServiceState()
        {
            this.btnAccept.IsEnabled = true;

            this.ServiceNoticesGrid.Visibility = Visibility.Hidden;
            this.PreFacebookGrid.Visibility = Visibility.Hidden;
            this.PreFlickrGrid.Visibility = Visibility.Hidden;
            this.PrePicasaGrid.Visibility = Visibility.Hidden;
            this.PreTwitterGrid.Visibility = Visibility.Hidden;
            this.SearchControls.Visibility = Visibility.Hidden;
            this.ActivityOverlayGrid.Visibility = Visibility.Hidden;

            lblNoticeEntry.Visibility = Visibility.Hidden;
            this.lblNoticeUnsupported.Visibility = Visibility.Hidden;
            
            this.lblConnectedTo.Visibility = Visibility.Hidden;
            this.lblConxnName.Visibility = Visibility.Hidden;
            this.btnDisconnectService.Visibility = Visibility.Hidden;
            this.btnAccept.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Open and save modes are independent of the service view. They only switch the Accept
        /// label, the save options and the new-folder button. In save mode, a bottom margin of 24
        /// on the tree leaves room for that button.
        /// </summary>
        private void GotoOpenMode()
        {
            b_SaveMode = false;
            this.btnAccept.Content = "Open";
            SaveOptionsGrid.Visibility = Visibility.Hidden;
            this.btnCreateNewOnlineFolder.Visibility = Visibility.Hidden;
            this.tvBrowsableItemTree.Margin = new Thickness(0, 0, 0, 0);
        }

        private void GoToSaveMode()
        {
            b_SaveMode = true;
            this.btnAccept.Content = "Save";
            SaveOptionsGrid.Visibility = Visibility.Visible;

            this.btnCreateNewOnlineFolder.Visibility = Visibility.Visible;
            this.tvBrowsableItemTree.Margin = new Thickness(0, 0, 0, 24);
            this.FolderCreateDialog.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Hides and disables Accept, leaving only the unsupported notice.
        /// </summary>
        private void GotoUnsupported()
        {
            this.GoToBaseServiceState();

            this.ServiceNoticesGrid.Visibility = Visibility.Visible;
            this.lblNoticeUnsupported.Visibility = Visibility.Visible;
            
            this.lblConxnName.Visibility = Visibility.Hidden;
            this.btnDisconnectService.Visibility = Visibility.Hidden;
            this.btnAccept.Visibility = Visibility.Hidden;
            this.lblConnectedTo.Visibility = Visibility.Hidden;

            this.btnAccept.IsEnabled = false;
        }

        private void GotoEntry()
        {
            this.GoToBaseServiceState();

            this.ServiceNoticesGrid.Visibility = Visibility.Visible;
            this.lblNoticeEntry.Visibility = Visibility.Visible;
            this.btnAccept.IsEnabled = false;

            
            this.lblConxnName.Visibility = Visibility.Hidden;
            this.btnDisconnectService.Visibility = Visibility.Hidden;
            this.btnAccept.Visibility = Visibility.Hidden;
            this.lblConnectedTo.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Binds the tree to the local connector and clears the list. The selection is settled in
        /// SelectDesktop once the tree has built its items.
        /// </summary>
        private void GotoMyComputer()
        {
            this.GoToBaseServiceState();

            this.tbbMyComputer.IsChecked = true;
            this.tvBrowsableItemTree.DataContext = m_LocalService;
            this.lbFileList.DataContext = null;

            if (this.b_SaveMode)
            {
                this.rbFileTypeJpg.Visibility = Visibility.Visible;
                this.rbFileTypePng.Visibility = Visibility.Visible;
            }
            // The tree makes its items only at its next layout, so the Desktop is looked up after it.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(SelectDesktop), null);
        }

        private void GotoFacebook()
        {
            this.GoToBaseServiceState();

            this.tbbFacebook.IsChecked = true;
            this.tvBrowsableItemTree.DataContext = m_FacebookService;
            this.lbFileList.DataContext = null;

            // When connected, the service's containers are loaded on the first visit, the user
            // name is shown, and the format radio buttons are hidden because online saves append
            // .jpg to the title. When not connected, Accept is disabled and hidden, and the
            // Facebook login grid is shown.
            if (m_FacebookService.Connected)
            {
                if ((m_FacebookService).ChildContainers.Count == 0)
                {
                    (m_FacebookService).RefreshChildContainers(true);
                }

                this.lblConnectedTo.Visibility = Visibility.Visible;
                this.lblConxnName.Visibility = Visibility.Visible;
                this.lblConxnName.Content = "Facebook <" + m_FacebookService.CurrentUserName + ">";
                this.btnDisconnectService.Visibility = Visibility.Visible;
                this.rbFileTypeJpg.Visibility = Visibility.Hidden;
                this.rbFileTypePng.Visibility = Visibility.Hidden;
            }
            else
            {
                this.btnAccept.IsEnabled = false;

                this.ServiceNoticesGrid.Visibility = Visibility.Visible;
                this.PreFacebookGrid.Visibility = Visibility.Visible;
                
                this.lblConxnName.Visibility = Visibility.Hidden;
                this.btnDisconnectService.Visibility = Visibility.Hidden;
                this.btnAccept.Visibility = Visibility.Hidden;
                this.lblConnectedTo.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The web photo view has no connection state: it shows the search bar, with the tree bound
        /// to the search provider's folders.
        /// </summary>
        private void GotoWebPhotos()
        {
            this.GoToBaseServiceState();

            this.tbbWebPhoto.IsChecked = true;
            this.tvBrowsableItemTree.DataContext = this.m_GSearchService;
            this.lbFileList.DataContext = null;

            this.SearchControls.Visibility = Visibility.Visible;
        }

        private void GotoPicasa()
        {
            this.GoToBaseServiceState();

            this.tbbPicasa.IsChecked = true;
            this.tvBrowsableItemTree.DataContext = m_PicasaService;
            this.lbFileList.DataContext = null;

            // Uses the same connected and disconnected layouts as Facebook; the label shows
            // CurrentUser rather than a display name.
            if (m_PicasaService.Connected)
            {
                if ((m_PicasaService).ChildContainers.Count == 0)
                {
                    (m_PicasaService).RefreshChildContainers(true);
                }

                this.lblConnectedTo.Visibility = Visibility.Visible;
                this.lblConxnName.Visibility = Visibility.Visible;
                this.lblConxnName.Content = "Picasa <" + m_PicasaService.CurrentUser + ">";
                this.btnDisconnectService.Visibility = Visibility.Visible;
                this.rbFileTypeJpg.Visibility = Visibility.Hidden;
                this.rbFileTypePng.Visibility = Visibility.Hidden;
            }
            else
            {
                this.btnAccept.IsEnabled = false;

                this.ServiceNoticesGrid.Visibility = Visibility.Visible;
                this.PrePicasaGrid.Visibility = Visibility.Visible;
                
                this.lblConxnName.Visibility = Visibility.Hidden;
                this.btnDisconnectService.Visibility = Visibility.Hidden;
                this.btnAccept.Visibility = Visibility.Hidden;
                this.lblConnectedTo.Visibility = Visibility.Hidden;
            }
        }

        private void GotoFlickr()
        {
            this.GoToBaseServiceState();

            this.tbbFlickr.IsChecked = true;
            this.tvBrowsableItemTree.DataContext = m_FlickrService;
            this.lbFileList.DataContext = null;

            // Uses the same connected and disconnected layouts as Facebook and Picasa, with the
            // Flickr login grid when not connected.
            if (m_FlickrService.Connected)
            {
                if ((m_FlickrService).ChildContainers.Count == 0)
                {
                    (m_FlickrService).RefreshChildContainers(true);
                }

                this.lblConnectedTo.Visibility = Visibility.Visible;
                this.lblConxnName.Visibility = Visibility.Visible;
                this.lblConxnName.Content = "Flickr <" + m_FlickrService.CurrentUser + ">";
                this.btnDisconnectService.Visibility = Visibility.Visible;
                this.rbFileTypeJpg.Visibility = Visibility.Hidden;
                this.rbFileTypePng.Visibility = Visibility.Hidden;
            }
            else
            {
                this.btnAccept.IsEnabled = false;

                this.ServiceNoticesGrid.Visibility = Visibility.Visible;
                this.PreFlickrGrid.Visibility = Visibility.Visible;
                this.lblConxnName.Visibility = Visibility.Hidden;
                this.btnDisconnectService.Visibility = Visibility.Hidden;
                this.btnAccept.Visibility = Visibility.Hidden;
                this.lblConnectedTo.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Twitter has no tree layout here. The panel shows the login grid with Accept hidden, so
        /// sending happens from btnSendTweet_Click. A connected uploader prefills its stored name
        /// and password and ticks the remember box.
        /// </summary>
        private void GotoTwitter()
        {
            this.GoToBaseServiceState();

            this.ServiceNoticesGrid.Visibility = Visibility.Visible;
            this.PreTwitterGrid.Visibility = Visibility.Visible;
            
            this.lblConxnName.Visibility = Visibility.Hidden;
            this.btnDisconnectService.Visibility = Visibility.Hidden;
            this.lblConnectedTo.Visibility = Visibility.Hidden;
            this.btnAccept.Visibility = Visibility.Hidden;

            if (this.m_TwitPicUploader.Connected)
            {
                this.tbTwitteruser.Text = m_TwitPicUploader.TwitterUser;
                this.tbTwitterPwd.Password = m_TwitPicUploader.TwitterPwd;
                this.chkRememberTwitterLogin.IsChecked = true;
            }
            else
            {
                this.chkRememberTwitterLogin.IsChecked = false;
            }
        }
        #endregion

        #region Photo Management Methods
        /// <summary>
        /// The completion handler is attached before GetLocalCopy starts, so even a quick
        /// completion is observed. When a host is found, it shows the photo's progress.
        /// </summary>
        private void BeginDownloadPhoto(IPhoto photo)
        {
            photo.ActionComplete += new Action<IActivityReporter>(PhotoDownloadComplete);
            photo.GetLocalCopy();

            // Add to the Status Bar
            IWelnoTixHost host = UIUtils.GetHost(this);

            if (host != null)
            {
                host.ShowActivityProgress(photo);
            }
        }

        /// <summary>
        /// Runs on whatever thread raised ActionComplete. It detaches itself so that it fires once
        /// per download, then marshals to the control's thread with a blocking Dispatcher.Invoke
        /// before touching panel state.
        /// </summary>
        private void PhotoDownloadComplete(IActivityReporter sender)
        {
            IPhoto s = sender as IPhoto;

            if (s != null)
                s.ActionComplete -= PhotoDownloadComplete;

            Dispatcher.Invoke(
                                new Action<IActivityReporter>(InvokePhotoActionComplete),
                                sender); 
        }

        /// <summary>
        /// The common end of every transfer: it hides the host's progress and sets the result and
        /// exit flags, so the polling callback ends the nested frame.
        /// </summary>
        void InvokePhotoActionComplete(IActivityReporter sender)
        {
            // Hide activity
            IWelnoTixHost host = UIUtils.GetHost(this);

            if (host != null)
            {
                host.HideActivityProgress();
            }

            // Continue
            b_MessagePanelButtonClicked = true;
            b_ExitMessagePanelDispatcherFrame = true;
        }

        /// <summary>
        /// The title comes from the save title box and the bitmap from m_ImageSource. The handler
        /// is attached before SavePhoto starts the transfer.
        /// </summary>
        private void BeginUploadPhoto(IPhoto photo, string filePath)
        {
            photo.ActionComplete += new Action<IActivityReporter>(PhotoUploadComplete);
            photo.Title = this.tbPhotoSaveTitle.Text;
            photo.SavePhoto(this.m_ImageSource);

            IWelnoTixHost host = UIUtils.GetHost(this);

            if (host != null)
            {
                host.ShowActivityProgress(photo);
            }
        }

        /// <summary>
        /// Also used for TwitPic uploads; a sender that is not a photo skips straight to closing
        /// the panel. A photo sender becomes m_OpenedPhoto, so the save and publish methods return
        /// the uploaded item. A Flickr photo is post-processed on the UI thread because that step
        /// reads the tree selection and a text box.
        /// </summary>
        private void PhotoUploadComplete(IActivityReporter sender)
        {
            if (sender is IPhoto)
            {
                IPhoto p = sender as IPhoto;

                if (p != null)
                    p.ActionComplete -= PhotoUploadComplete;

                m_OpenedPhoto = p;

                if (p is FlickrPhoto)
                {
                    Dispatcher.Invoke(
                                        new Action<FlickrPhoto>(FlickrPhotoUploadComplete),
                                        p as FlickrPhoto);
                }

                if (p.Parent is FacebookAlbumFolder)
                {
                    // Refresh the parent container...to see the changes right away
                    p.Parent.RefreshChildContainers(true);
                }
            }


            Dispatcher.Invoke(
                                new Action<IActivityReporter>(InvokePhotoActionComplete),
                                sender);
        }

        /// <summary>
        /// Each search term maps to one folder. An existing folder for the term is reused as it is,
        /// and only a newly added folder receives the safe, faces and size settings.
        /// </summary>
        private void SearchPhotos(string searchTerm, bool safe, bool faces,
            string size)
        {
            // Create a search folder
            GoogleSearchFolder seachFolder = null;
            if (searchTerm != null && searchTerm != "")
            {
                seachFolder = m_GSearchService.GetSearchFolder(searchTerm);
                if (seachFolder == null)
                {
                    seachFolder = m_GSearchService.AddContainer(searchTerm) as GoogleSearchFolder;
                    seachFolder.SetSearchParameters(safe, faces, size);
                }
            }

            // Go to the newly added folder in the browsable item tree
            // Retrieve the node corresponding to this added search folder
            DependencyObject node = tvBrowsableItemTree.ItemContainerGenerator.ContainerFromItem(seachFolder);

            // ContainerFromItem gives null when the tree has not yet generated an item for the
            // folder, so the fallback scans the tree's items for the folder and asks again.
            // Selecting the item fires the selection handler, which binds the list to the search
            // results.
            if (node is TreeViewItem)
            {
                TreeViewItem item = node as TreeViewItem;
                item.IsSelected = true;
            }
            else
            {
                foreach (IContainer cont in this.tvBrowsableItemTree.Items)
                {
                    if (cont == seachFolder)
                    {
                        node = tvBrowsableItemTree.ItemContainerGenerator.ContainerFromItem(seachFolder);
                        if (node is TreeViewItem)
                        {
                            ((TreeViewItem)node).IsSelected = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs from the dispatcher queue after GotoMyComputer. With nothing selected, it selects
        /// the folder named desktop, compared case-insensitively, and the selection handler then
        /// fills the list. With a node already selected, it just rebinds the list that
        /// GotoMyComputer cleared. Every local child container is cast to LocalFSFolder.
        /// </summary>
        object SelectDesktop(object state)
        {
            // MyComputer has been selected
            if (this.tvBrowsableItemTree.SelectedItem == null)
            {
                foreach (IContainer cont in m_LocalService.ChildContainers)
                {
                    LocalFSFolder folder = (LocalFSFolder)cont;
                    if (folder.Name.ToLowerInvariant() == "desktop")
                    {
                        // Retrieve the node corresponding to the desktop folder
                        DependencyObject node = tvBrowsableItemTree.ItemContainerGenerator.ContainerFromItem(folder);

                        if (node is TreeViewItem)
                        {
                            TreeViewItem item = node as TreeViewItem;
                            item.IsSelected = true;
                        }
                    }
                }
            }
            else
            {
                lbFileList.DataContext = this.tvBrowsableItemTree.SelectedItem as IContainer;
            }

            return null;
        }
        #endregion

        #region Flickr Photo Management Methods

        /// <summary>
        /// Runs on the UI thread from PhotoUploadComplete with the new photo's id. On a set folder
        /// with a pending new-album request, the id and the dialog's folder name are joined by a
        /// fixed marker string and passed to AddContainer, and the request is cleared. On an
        /// existing set, the photo is added to that set by id.
        /// </summary>
        private void FlickrPhotoUploadComplete(FlickrPhoto p)
        {
            string ID = p.PhotoID;

            // Move the Flickr photo to the newly selected album
            if (tvBrowsableItemTree.SelectedItem is  FlickrPhotoSetFolder)
            {
                if (b_IsAddToNewAlbum)
                {
                    string sSearchPar = ID + "pixdelm" + tbNewFolderName.Text;
                    FlickrPhotoSetFolder photoSetFolder = tvBrowsableItemTree.SelectedItem as FlickrPhotoSetFolder;
                    photoSetFolder.AddContainer(sSearchPar);
                    b_IsAddToNewAlbum = false;
                }
            }
            else if (tvBrowsableItemTree.SelectedItem is FlickrPhotoSet)
            {
                FlickrPhotoSet photoSet = tvBrowsableItemTree.SelectedItem as FlickrPhotoSet;
                photoSet.AddToPhotoSet(ID, photoSet.AlbumID);
            }
        }
        #endregion

        #region TwitPic Methods

        /// <summary>
        /// Stores the bitmap and photo for btnSendTweet_Click, then blocks in the panel until a
        /// tweet upload completes or the user cancels. Nothing is returned.
        /// </summary>
        public void TweetPhoto(IPhoto p, BitmapSource bs)
        {
            m_ImageSource = bs;
            this.m_OpenedPhoto = p;

            GotoTwitter();
            
            ShowDialog();
        }

        private void btnSendTweet_Click(object sender, RoutedEventArgs e)
        {
            IWelnoTixHost host = UIUtils.GetHost(this);

            // Both a name and a password are required; with either empty the click does nothing.
            // Completion arrives through PhotoUploadComplete, which hides the progress and closes
            // the panel.
            if (!string.IsNullOrEmpty(tbTwitteruser.Text))
            {
                if (string.IsNullOrEmpty(tbTwitterPwd.Password))
                    return;

                m_TwitPicUploader.Connect(tbTwitteruser.Text, tbTwitterPwd.Password);

                m_TwitPicUploader.ActionComplete += new Action<IActivityReporter>(PhotoUploadComplete);

                m_TwitPicUploader.TweetPhoto(tbTwitterMsg.Text, m_OpenedPhoto, m_ImageSource);

                if (host != null)
                {
                    host.ShowActivityProgress(m_TwitPicUploader);
                }
            }
        }

        /// <summary>
        /// Ticking the box stores the credentials in the config as name and password joined by a
        /// pipe, so user and pw become user|pw, but only when both fields are filled. Unticking
        /// disconnects the uploader and clears the stored value.
        /// </summary>
        private void chkRememberTwitterLogin_Click(object sender, RoutedEventArgs e)
        {
            if(chkRememberTwitterLogin.IsChecked==true)
            {
                if(string.IsNullOrEmpty(tbTwitteruser.Text) || string.IsNullOrEmpty(tbTwitterPwd.Password))
                {
                    // All info not provided
                    return;
                }
                else
                {
                    // Save username and password
                    WelnoTixConfig.Instance.TwitterConnect = tbTwitteruser.Text + '|' + tbTwitterPwd.Password;
                }
            }
            else
            {
                m_TwitPicUploader.Disconnect();
                WelnoTixConfig.Instance.TwitterConnect = null;
            }
        }

        private void tbTwitterMsg_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        #endregion
    }
}
