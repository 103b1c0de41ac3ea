/*
 * Shows a print panel inside the host window and blocks the caller of Show in a nested dispatcher
 * frame until Close sets a flag that a background-priority callback keeps checking. Picking a
 * template in PrintGroupListBox loads its XAML into a Grid, downloading the file first when there
 * is none, and may rebuild that grid as a contact sheet of photo cells. SetPreview then assigns
 * the photos and CreateFixedDocument lays the grid out on one or more FixedPages, which are shown
 * in Preview. The printer, paper and quality lists come from the print system and System.Drawing
 * printer settings, and the chosen values go into the queue's user print ticket. Printing writes
 * the finished FixedDocument to the selected queue and then closes the panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Security.Permissions;
using WelnoTix.Base;
using WelnoTix.AssetManager;
using WelnoTix.UIControls;
using WelnoTix.Shaders;
using WelnoTix.DataConverters;

using System.Printing;
using System.Drawing.Printing;

namespace WelnoTix.Printing
{
    public partial class PrintControl : System.Windows.Controls.UserControl
    {
        #region Fields



        /// <summary>
        /// Every call reads the shared AssetManager instance, so the control keeps no reference of
        /// its own to it.
        /// </summary>
        private AssetManager.AssetManager Assets { get { return AssetManager.AssetManager.Instance; } }
        /// <summary>
        /// The template currently selected in PrintGroupListBox. Its PrintableGrid is the one live
        /// Grid that is laid out, rebuilt for contact sheets and placed on the pages.
        /// </summary>
        private AssetManager.PrintTemplate m_PrintTmpl;
        /// <summary>
        /// Set by Init. The auto-scroll calls below dereference it, so Init must run before the
        /// scroll buttons are used.
        /// </summary>
        private IWelnoTixHost m_Host;
        public bool Initialized { get { return b_Initialized; }}
        private bool b_Initialized;
        /// <summary>
        /// The document built by CreateFixedDocument and shown in Preview. Close sets it to null,
        /// and BtnPrint_Click prints nothing while it is null.
        /// </summary>
        private FixedDocument m_FixedDocument;
        /// <summary>
        /// Set by Close and read by ExitDispatcherFrameIfButtonClicked. When it is true, the nested
        /// frame pushed by Show ends.
        /// </summary>
        private bool b_ExitMessagePanelDispatcherFrame;
        /// <summary>
        /// Non-null only while Show is blocked in ProcessMessagePanelEvents. It doubles as the
        /// guard against a second Show or a reentrant push.
        /// </summary>
        private DispatcherFrame m_MessagePanelProcessingDispatcherFrame;
        /// <summary>
        /// Page margins in WPF units of 1/96 inch, 24 on each side by default (a quarter inch).
        /// slider_Margin_ValueChanged replaces them with a uniform value.
        /// </summary>
        private Margins PRINT_MARGINS = new Margins(24, 24, 24, 24);
       /// <summary>
       /// The photos passed to Show. Every layout and assignment pass starts from this list.
       /// </summary>
       private List<BitmapSource> m_PhotoCollection = new List<BitmapSource>();
       /// <summary>
       /// The photos the template placed on the most recent page, as returned by AssignPhotos.
       /// CreateFixedDocument removes them from its working list to find what still needs a page.
       /// </summary>
       private List<BitmapSource> m_AssignedPhotos = new List<BitmapSource>();
        /// <summary>
        /// Reset to null by Show. Show reports success only when this holds true once the frame has
        /// ended.
        /// </summary>
        private bool? b_MessagePanelDialogResult = false;
        /// <summary>
        /// Appended to the print job description when photos are present.
        /// </summary>
        private string s_JobName = "";
        #endregion Fields

        #region Constructors (1)

        public PrintControl()
        {
            // Builds the XAML-defined visual tree. The control does nothing useful until Init has
            // bound the lists and printers.
            InitializeComponent();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Hovering a group tile previews that group in PrintGroupDisplay without changing the
        /// selection.
        /// </summary>
        private void AssetGrpTmplBorder_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            SetGroupDisplayDatacontext((sender as FrameworkElement).DataContext as PixAssetGroup, false);
        }

        /// <summary>
        /// Leaving a tile puts the display back to the selected group.
        /// </summary>
        private void AssetGrpTmplBorder_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            SetGroupDisplayDatacontext((sender as FrameworkElement).DataContext as PixAssetGroup, true);
        }

        /// <summary>
        /// A hovered group is previewed; with bSelected the display goes back to the group
        /// selected in ListPrintGroups, or is cleared when none is.
        /// </summary>
        private void SetGroupDisplayDatacontext(PixAssetGroup pag, bool bSelected)
        {
            // A tile whose DataContext is not a PixAssetGroup leaves the display as it is.
            if (pag == null)
                return;
            PrintGroupDisplay.DataContext = bSelected ? ListPrintGroups.SelectedItem as PrintTemplateGroup : pag as PrintTemplateGroup;
        }

        /// <summary>
        /// Keeps the detail display in step with the selected group.
        /// </summary>
        private void ListPrintGroups_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            PrintGroupDisplay.DataContext = ListPrintGroups.SelectedItem as PrintTemplateGroup;
        }

        private void ListPrintGroups_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Restores the selected group after a hover preview over the list ended outside any
            // tile.
            PrintGroupDisplay.DataContext = ListPrintGroups.SelectedItem as PrintTemplateGroup;
        }

        /// <summary>
        /// Ends the modal wait started by Show and releases the document. Setting the flag alone is
        /// enough: the next background poll stops the nested frame, and Show then collapses the
        /// control.
        /// </summary>
        public void Close()
        {
           b_ExitMessagePanelDispatcherFrame = true;
           m_FixedDocument = null;
           Preview.Document = null;
        }

        private void btnPrintGroupClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Escape closes the panel. F5 enumerates the print queues again.
        /// </summary>
        private void UserControl_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
            Close();
            return;
         }
         if (e.Key == System.Windows.Input.Key.F5)
            SetAvailablePrinters();
        }

        /// <summary>
        /// Must run once before Show. It binds the template groups, fills the printer list, selects
        /// the first printer and loads its paper sizes and qualities, then registers both lists for
        /// auto-scrolling. A null host throws ArgumentNullException.
        /// </summary>
        public void Init(IWelnoTixHost host)
        {
            if (host == null)
            {
                throw new ArgumentNullException("host cannot be null");
            }
            m_Host = host;
            ListPrintGroups.ItemsSource = Assets.PrintTemplates;
            SetAvailablePrinters();
            // Selecting index 0 is wrapped so an empty printer list does not stop initialization.
            try { cmbPrinter.SelectedIndex = 0; }
            catch { }
            SetPrinterCapablities();
            // Both lists are registered with the host's auto-scroll manager. The arguments differ
            // only in the boolean, and their meaning lies in that manager.
            m_Host.AutoScrollMgr.RegisterForAutoScroll(ListPrintGroups, 10, true, 2);

            m_Host.AutoScrollMgr.RegisterForAutoScroll(PrintGroupListBox, 10, false, 2);
            b_Initialized = true;
        }

        /// <summary>
        /// Scrolls the group list by a fixed 120 in one direction. The left button uses -120.
        /// </summary>
        private void BtnPrintGroupsScrollRight_Click(object sender, System.Windows.RoutedEventArgs e)
        {
           m_Host.AutoScrollMgr.ManualScroll(ListPrintGroups,120, true);
        }

        private void BtnPrintGroupsScrollLeft_Click(object sender, System.Windows.RoutedEventArgs e)
        {
           m_Host.AutoScrollMgr.ManualScroll(ListPrintGroups,-120, true);
        }

        [SecurityPermission(SecurityAction.Demand,
            Flags = SecurityPermissionFlag.UnmanagedCode)]
        public void ProcessMessagePanelEvents()
        {
            // throw an exception if this method is called reentrantly
            if (m_MessagePanelProcessingDispatcherFrame != null)
                throw new ApplicationException("Attempting to create further dispatcher frame while still waiting on frame to exit");

            // A fresh frame for each wait. PushFrame keeps pumping messages, so the panel stays
            // interactive while Show's caller is suspended.
            m_MessagePanelProcessingDispatcherFrame = new DispatcherFrame();
            // Queues the first poll before pushing the frame. Background priority makes the check
            // run only after input and rendering work has been handled.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitDispatcherFrameIfButtonClicked), null);
            // Blocks here until ExitDispatcherFrameIfButtonClicked sets Continue to false.
            Dispatcher.PushFrame(m_MessagePanelProcessingDispatcherFrame);
            // Clearing the field marks the wait as over, which lets Show be called again.
            m_MessagePanelProcessingDispatcherFrame = null;

        }

        /// <summary>
        /// A polling callback: when the flag is set it ends the frame, and otherwise it queues
        /// itself again at Background priority. The frame therefore ends on the first idle pass
        /// after Close.
        /// </summary>
        public object ExitDispatcherFrameIfButtonClicked(object f)
        {
            if (b_ExitMessagePanelDispatcherFrame)
            {
                m_MessagePanelProcessingDispatcherFrame.Continue = false;
            }
            else
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitDispatcherFrameIfButtonClicked), null);
            return null;
        }

        public bool Show(List<BitmapSource> photos, string jobName, string initStr)
        {
            // Already waiting for MessageBox result
            if (m_MessagePanelProcessingDispatcherFrame != null)
            {
                // A second Show while one is still waiting is refused instead of nesting another
                // frame.
                return false;
            }

            // The photos and job name are stored before the selections below, so a preview rebuilt
            // by a selection change already uses the new photos.
            this.m_PhotoCollection = photos;
            this.s_JobName = jobName;
            // The init string picks the group by position: standard is group 0, greetingcards
            // group 1 and coolprints group 2, each with its first template. Any other string keeps
            // the current selection.
            if (initStr == "greetingcards")
            {
                try
                {
                    // The try blocks absorb failures when the lists hold fewer items than the
                    // fixed index expects.
                    this.ListPrintGroups.SelectedIndex = 1;
                    PrintGroupListBox.SelectedIndex = 0;
                }
                catch { }
            }
            else if (initStr == "coolprints")
            {
                try
                {
                    this.ListPrintGroups.SelectedIndex = 2;
                    PrintGroupListBox.SelectedIndex = 0;
                }
                catch { }
            }
            else if (initStr == "standard")
            {
                try
                {
                    this.ListPrintGroups.SelectedIndex = 0;
                    PrintGroupListBox.SelectedIndex = 0;
                }
                catch { }

            }

            // Clears the result and any exit flag left by an earlier Close, so the new frame does
            // not end at once.
            b_MessagePanelDialogResult = null;
            b_ExitMessagePanelDispatcherFrame = false;
            // The control is visible only while the frame runs. Close ends the frame, and the code
            // after ProcessMessagePanelEvents hides it again.
            this.Visibility = Visibility.Visible;
            ProcessMessagePanelEvents();
            this.Visibility = Visibility.Collapsed;
            // A null result counts as false.
            return (b_MessagePanelDialogResult.HasValue && b_MessagePanelDialogResult.Value);

        }

        /// <summary>
        /// Lists both local queues and connected network queues on the default print server. Each
        /// queue is added to the existing items of cmbPrinter.
        /// </summary>
        private void SetAvailablePrinters()
        {
            PrintServer myPrintServer = new PrintServer();
            PrintQueueCollection myPrintQueues = myPrintServer.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections });
            foreach (PrintQueue pq in myPrintQueues)
            {
                this.cmbPrinter.Items.Add(pq);
            }
        }

        /// <summary>
        /// Builds m_FixedDocument from the current template. It expects SetPreview to have called
        /// AssignPhotos already, because m_AssignedPhotos from that call is what the loop first
        /// removes. Quality, page size and orientation are written into the queue's user print
        /// ticket, and then one page is added for each pass until every photo has been placed.
        /// </summary>
        private void CreateFixedDocument()
        {
            PrintQueue printQueue = this.cmbPrinter.SelectedItem as PrintQueue;
            // With no printer the method returns early, and m_FixedDocument keeps whatever it held
            // before.
            if (printQueue == null)
            {
                System.Windows.MessageBox.Show(UIUtils.FindParentOfType<Window>(this), "Please select a printer from the printer drop down list before printing");
                return;
            }

            // The quality items are PrinterResolutionKind values, so their names are High, Medium,
            // Low, Draft or Custom. Medium maps to Normal, Low to Fax, and Custom falls to
            // Automatic.
            if (cmbQuality.SelectedValue != null)
            {
                switch (cmbQuality.SelectedValue.ToString())
                {
                    case "High": printQueue.UserPrintTicket.OutputQuality = OutputQuality.High;
                        break;
                    case "Medium": printQueue.UserPrintTicket.OutputQuality = OutputQuality.Normal;
                        break;
                    case "Low": printQueue.UserPrintTicket.OutputQuality = OutputQuality.Fax;
                        break;
                    case "Draft": printQueue.UserPrintTicket.OutputQuality = OutputQuality.Draft;
                        break;
                    default:  printQueue.UserPrintTicket.OutputQuality = OutputQuality.Automatic;
                        break;
                }
            }
            else
                printQueue.UserPrintTicket.OutputQuality = OutputQuality.Normal;


            Size pageSize = new Size(0,0);
            // System.Drawing paper sizes are in hundredths of an inch and WPF uses 1/96 inch, so
            // the factor is 0.96. Letter at 850 x 1100 becomes 816 x 1056.
            PaperSize paperSize = cmbPaperSize.SelectedValue as PaperSize;
            if (paperSize != null)
                pageSize = new Size(paperSize.Width * 0.96, paperSize.Height * 0.96);
            else
                pageSize = new Size(794, 1122);

            if (printQueue.UserPrintTicket == null)
                printQueue.UserPrintTicket = new PrintTicket();
            printQueue.UserPrintTicket.PageMediaSize = new PageMediaSize(pageSize.Width, pageSize.Height);
            printQueue.UserPrintTicket.PageOrientation = System.Printing.PageOrientation.Portrait;
            // Landscape swaps the page width and height after the media size was written, so the
            // ticket keeps the portrait media size and only its orientation changes.
            if (m_PrintTmpl.IsLandscape)
            {
                pageSize = new Size(pageSize.Height, pageSize.Width);
                printQueue.UserPrintTicket.PageOrientation = System.Printing.PageOrientation.Landscape;
            }

            // The grid gets the page size minus the margins. With Letter and the default margins
            // it is 768 x 1008.
            m_PrintTmpl.PrintableGrid.Width = pageSize.Width - (PRINT_MARGINS.Left + PRINT_MARGINS.Right);
            m_PrintTmpl.PrintableGrid.Height = pageSize.Height - (PRINT_MARGINS.Top + PRINT_MARGINS.Bottom);
            m_PrintTmpl.PrintableGrid.Measure(pageSize);
            // Measure and Arrange give the grid a layout before it is placed on a page.
            m_PrintTmpl.PrintableGrid.Arrange(new Rect(0, 0, pageSize.Width, pageSize.Height));
            m_FixedDocument = new FixedDocument();

            // A working copy, so the photo list passed to Show is left unchanged.
            List<BitmapSource> photos = new List<BitmapSource>(m_PhotoCollection);
            // Each pass removes the photos placed by the last assignment and emits a page. While
            // photos remain, it freezes that page and assigns the rest to the template for the
            // next pass.
            while (photos.Count > 0)
            {
                foreach (BitmapSource photo in m_AssignedPhotos)
                {
                    if (photos.Contains(photo))
                        photos.Remove(photo);
                }
                // The same PrintableGrid may be placed on each new page. A WPF element can have
                // only one visual parent, so it is removed from the FixedPage that last held it
                // before CreateFixedPage adds it again.
                if (m_PrintTmpl.PrintableGrid.Parent != null)
                {
                    FixedPage oldPage = m_PrintTmpl.PrintableGrid.Parent as FixedPage;
                    oldPage.Children.Clear();
                }
                PageContent pageContent = CreateFixedPage(m_PrintTmpl.PrintableGrid, pageSize);
                this.m_FixedDocument.Pages.Add(pageContent);
                if(photos.Count>0 )
                {
                    // The template may fill the same grid for the next page, so this page keeps
                    // a 300 dpi picture of it in the grid's place.
                    FixedPage page = (FixedPage)m_PrintTmpl.PrintableGrid.Parent;
                    // The page is rendered at 300 dpi, so its size is scaled by 300/96. An
                    // 816-wide page becomes a 2550-pixel-wide bitmap.
                    RenderTargetBitmap pageImage = new RenderTargetBitmap((int)(page.Width * 300 / 96), (int)(page.Height * 300 / 96), 300, 300, PixelFormats.Pbgra32);
                    pageImage.Render(page);
                    // Clearing the page detaches the grid, so the next CreateFixedPage can parent
                    // it again.
                    page.Children.Clear();
                    page.Children.Add(new Image { Source = pageImage, Width = page.Width, Height = page.Height });
                    // The next pass removes these photos from the working list and lays them out
                    // on a new page.
                    m_AssignedPhotos = m_PrintTmpl.AssignPhotos(photos);
                }
            }
        }

        /// <summary>
        /// Wraps a visual in a FixedPage of the given size, offset by the current margins, and
        /// returns the PageContent that holds it. The visual must have no other parent.
        /// </summary>
        private PageContent CreateFixedPage(UIElement visual, Size pageSize)
        {
            FixedPage page = new FixedPage();
            FixedPage.SetLeft(visual, PRINT_MARGINS.Left);
            FixedPage.SetTop(visual, PRINT_MARGINS.Top);
            page.Width = pageSize.Width;
            page.Height = pageSize.Height;
            page.Children.Add(visual);
            // Measure, Arrange and UpdateLayout lay the page out now, so a following
            // RenderTargetBitmap captures positioned content.
            page.Measure(pageSize);
            page.Arrange(new Rect(new Point(), pageSize));
            page.UpdateLayout();

            PageContent pageContent = new PageContent();
            ((IAddChild)pageContent).AddChild(page);

            return pageContent;
        }

        /// <summary>
        /// Makes the selected template current and loads its XAML into PrintableGrid. A template
        /// with no local XAML is downloaded first, and InvokeAssetDownloadComplete then repeats
        /// this work.
        /// </summary>
        private void PrintGroupListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            PrintTemplate tmpl = PrintGroupListBox.SelectedItem as PrintTemplate;
            if (tmpl == null)
                return;
            this.m_PrintTmpl = tmpl;

            if (tmpl.PrintTemplateXaml == null )
            {
                BeginDownloadAsset(tmpl);
                return;
            }
            // The file is read as XAML whose root is expected to be a Grid. The grid's Name
            // decides below whether it is a contact sheet.
            System.IO.FileStream fs = System.IO.File.OpenRead(m_PrintTmpl.PrintTemplateXaml);
            Grid grid = XamlReader.Load(fs) as Grid;
            fs.Close();
            m_PrintTmpl.PrintableGrid = grid;

            // For contact sheets slider_Color sets the column count. Otherwise it sets a hue from
            // 0 to 360.
            if (grid.Name.Contains("ContactSheet"))
            {
                slider_Color.Visibility = Visibility.Visible;
                // Maximum columns depend on the paper and margins. The Letter example in
                // GetMaximumColumnCount allows 3 passport cells.
                int max = GetMaximumColumnCount(grid);

                slider_Color.Maximum = max;
                slider_Color.Minimum = 1;
                if (grid.Name.Contains("Fixed"))
                {
                    // Fixed-size sheets keep the current column value, raising 0 to 1 and capping
                    // it at the new maximum. Other sheets always start at 3 columns.
                    if (slider_Color.Maximum > 0 && slider_Color.Value == 0)
                    {
                        slider_Color.Value = 1;
                    }
                    else if (slider_Color.Value > slider_Color.Maximum)
                        slider_Color.Value = slider_Color.Maximum;
                }
                else
                    slider_Color.Value = 3;
                txtColor.Text = "Colums ";
                // Rebuilds the grid as a contact sheet before SetPreview lays it out.
                CreateContactSheet(cmbPaperSize.SelectedItem as PaperSize, (int)slider_Color.Value);
            }

            else
            {
                // Changing Minimum and Maximum can coerce the slider value. Any ValueChanged this
                // raises runs against the new template.
                slider_Color.Minimum = 0;
                slider_Color.Maximum = 360;
                txtColor.Text = "Color";
            }
            // Assigns the photos and rebuilds the preview document for the new template.
            SetPreview(true);                
        }

        /// <summary>
        /// Counts the fixed-size cells that fit across the printable width, truncating. With Letter
        /// (816 wide) and 24 margins, width is 768, so Passport2x2 at 212 gives 3 columns and 4x6
        /// at 596 gives 1.
        /// </summary>
        private int GetMaximumColumnCount(Grid grid)
        {
           int iColumns = 2;
            PaperSize paperSize = cmbPaperSize.SelectedItem as PaperSize;
            double width = (paperSize.Width * 0.96) - (PRINT_MARGINS.Right + PRINT_MARGINS.Left);
            if (grid.Name.Contains("Passport2x2"))
            {
                int colW = 212;
                iColumns = (int)(width / colW);
            }
            else if (grid.Name.Contains("Passport35x45"))
            {
                int colW = 356;
                iColumns = (int)(width / colW);
            }
            else if (grid.Name.Contains("5x7"))
            {
                int colW = 692;
                iColumns =(int)(width / colW);
            }
            else if (grid.Name.Contains("4x6"))
            {
                int colW = 596;
                iColumns = (int)(width / colW);
            }
            else
            {
                // Grids without a fixed cell size use the full paper width over 120 and ignore the
                // margins. Letter gives 816 / 120 = 6.
                iColumns = ((int)(paperSize.Width * 0.96))/120;
        }
         return iColumns ;
        }

        /// <summary>
        /// Assigns the photos to the current template and rebuilds the document shown in Preview.
        /// It does nothing until a template is selected.
        /// </summary>
        private void SetPreview(bool bAssign)
        {
            if (m_PrintTmpl == null)
                return;
            m_AssignedPhotos = m_PrintTmpl.AssignPhotos(m_PhotoCollection);

            // The slider is shown when the template has hue planes or is a contact sheet. Its
            // label follows the same rule.
            if (m_PrintTmpl.HSBPlanes.Count > 0 || m_PrintTmpl.PrintableGrid.Name.Contains("ContactSheet"))
            {
                slider_Color.Visibility = Visibility.Visible;
                txtColor.Visibility = Visibility.Visible;
            }
            else
            {
                slider_Color.Visibility = Visibility.Collapsed;
                txtColor.Visibility = Visibility.Collapsed;
            }
            this.txtInstructions.Text = m_PrintTmpl.HelpText;
            CreateFixedDocument();
            Preview.Document = m_FixedDocument;
        }

        /// <summary>
        /// Reloads the paper sizes and quality levels for the selected printer through
        /// System.Drawing PrinterSettings matched by the queue's full name. It then derives the
        /// smallest margin the printer can print.
        /// </summary>
        private void SetPrinterCapablities()
        {
            cmbPaperSize.Items.Clear();
            cmbQuality.Items.Clear();
            cmbPaperSize.DisplayMemberPath = "PaperName";
           PrintQueue printQueue = this.cmbPrinter.SelectedValue as PrintQueue;
           if (printQueue != null)
           {
              string printerName = printQueue.FullName;
              System.Drawing.Printing.PrinterSettings pset = new System.Drawing.Printing.PrinterSettings();
              pset.PrinterName = printerName;
              if (pset.IsValid)
              {
                 foreach (System.Drawing.Printing.PaperSize papSize in pset.PaperSizes)
                 {
                    string strPapSize = papSize.PaperName.ToLowerInvariant();
                    {
                        // Only paper names containing one of these common photo or office sizes
                        // are offered. The match is by substring on the lowercase name.
                        if (strPapSize.Contains("letter") || strPapSize.Contains("legal") ||
                            strPapSize.Contains("card") ||
                            strPapSize.Contains("a3") || strPapSize.Contains("a4") || strPapSize.Contains("a5") ||
                            strPapSize.Contains("4\"x6\"") || strPapSize.Contains("4\"x8\"") ||
                            strPapSize.Contains("5\"x7\"") || strPapSize.Contains("8\"x10\"") ||
                            strPapSize.Contains("b5")
                           )
                           this.cmbPaperSize.Items.Add(papSize);
                    }
                 }
                 // Each resolution kind becomes a quality entry, and CreateFixedDocument maps
                 // these names to an OutputQuality.
                 foreach (System.Drawing.Printing.PrinterResolution pr in pset.PrinterResolutions)
                 {
                    this.cmbQuality.Items.Add(pr.Kind);
                 }
              }
              // Selecting index 0 is wrapped so an empty list does not throw out of this method.
              try { this.cmbQuality.SelectedIndex = 0; }
               catch { }
              try { this.cmbPaperSize.SelectedIndex = 0; }
               catch { }
              System.Printing.PrintCapabilities caps;
              try
              {
                  // The page media size from print capabilities is in 1/96 inch, while
                  // PrintableArea is in hundredths of an inch and so is scaled by 0.96.
                  caps = printQueue.GetPrintCapabilities();
                  double width = (double)(caps.OrientedPageMediaWidth);
                  double height = (double)(caps.OrientedPageMediaHeight);
                  double offsetX = pset.DefaultPageSettings.PrintableArea.Width * 0.96;
                  double offsetY = pset.DefaultPageSettings.PrintableArea.Height * 0.96;
                  // Half of the larger unprintable width or height becomes the margin floor. A
                  // page 816 wide with a printable width of 800 hundredths (768) gives 24.
                  slider_Margin.Minimum = Math.Max((width - offsetX) / 2, (height - offsetY) / 2);
                  // Starting at the floor gives the smallest margin the printer can print on this
                  // media. Any failure while reading capabilities leaves the margin slider as it
                  // was.
                  slider_Margin.Value = slider_Margin.Minimum;
              }
              catch { }
           }
        }
        private void cmbPrinter_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A new printer means new paper sizes, qualities and margin floor.
            this.SetPrinterCapablities();
        }

        /// <summary>
        /// A new paper size changes the page, so contact sheets are rebuilt for it before the
        /// preview is refreshed.
        /// </summary>
        private void cmbPaperSize_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_PrintTmpl != null && m_PrintTmpl.PrintableGrid != null && m_PrintTmpl.PrintableGrid.Name.Contains("ContactSheet"))
            {
                this.CreateContactSheet(cmbPaperSize.SelectedItem as PaperSize, (int)slider_Color.Value);
            }
            SetPreview(false);
        }

        private void txtInstructions_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The help link opens only when it starts with the web scheme tested here. Failures to
            // launch it are ignored.
            if (m_PrintTmpl != null && m_PrintTmpl.HelpURL != null && m_PrintTmpl.HelpURL.ToLowerInvariant().StartsWith("http://"))
            {
                try { System.Diagnostics.Process.Start(m_PrintTmpl.HelpURL); }
                catch { }
            }
        }
        private void slider_Margin_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider value is truncated to whole units and used on all four sides, so 30.7
            // gives margins of 30.
            int margin = (int)this.slider_Margin.Value;
            this.PRINT_MARGINS = new Margins(margin, margin, margin, margin);
            if (m_PrintTmpl != null && m_PrintTmpl.PrintableGrid != null && m_PrintTmpl.PrintableGrid.Name.Contains("ContactSheet"))
            {
                // Contact sheets recompute the column limit for the new printable width. The
                // preview is refreshed only when the sheet could be rebuilt.
                int max = GetMaximumColumnCount(m_PrintTmpl.PrintableGrid);
                this.slider_Color.Maximum = max;
                if (CreateContactSheet(cmbPaperSize.SelectedItem as PaperSize, (int)slider_Color.Value))
                {
                    SetPreview(false);
                    return;
                }
            }
            else
                SetPreview(false);
        }
        /// <summary>
        /// Checks for a template and a printer, then writes m_FixedDocument to the queue with an
        /// XpsDocumentWriter and closes the panel.
        /// </summary>
        private void BtnPrint_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (m_PrintTmpl == null || m_PrintTmpl.PrintableGrid == null)
            {
                System.Windows.MessageBox.Show(UIUtils.FindParentOfType<Window>(this), "Please select a print design from the display on the left before printing");
                return;
            }
            PrintQueue printQueue = this.cmbPrinter.SelectedItem as PrintQueue;
            if (printQueue == null)
            {
                System.Windows.MessageBox.Show(UIUtils.FindParentOfType<Window>(this), "Please select a printer from the printer drop down list before printing");
                return;
            }
            if (m_FixedDocument == null)
                return;
            string desc = "Amazifier Print";
            // The job name is added to the description only when photos are present.
            if (m_PhotoCollection != null && m_PhotoCollection.Count > 0)
                desc += " " + s_JobName;
            if (printQueue.CurrentJobSettings != null)
                printQueue.CurrentJobSettings.Description = desc;
            System.Windows.Controls.PrintDialog pDlg = new System.Windows.Controls.PrintDialog();
            System.Windows.Xps.XpsDocumentWriter xpsDocumentWriter = PrintQueue.CreateXpsDocumentWriter(printQueue);
            try
            {
                // Write blocks until the document has been handed to the queue.
                xpsDocumentWriter.Write(m_FixedDocument);
                System.Windows.MessageBox.Show(UIUtils.FindParentOfType<Window>(this), "Your Photo has been sent to the printer!");
            }
            catch (Exception ex)
            {
                string str = "Printing was canceled";
                str = str.ToString(System.Globalization.CultureInfo.CurrentCulture);
                // An exception whose message contains the cancel text returns at once without a
                // message, and the panel stays open. Other errors show their message, and the
                // panel then closes.
                if (ex.Message.Contains(str))
                    return;
                System.Windows.MessageBox.Show(UIUtils.FindParentOfType<Window>(this), "Printing Error " + ex.Message);
            }
            this.Close(); 

        }

        /// <summary>
        /// The completion handler is attached before the download starts, and progress is shown on
        /// the hosting window. The host is taken from the parent Window, not from m_Host.
        /// </summary>
        private void BeginDownloadAsset(PixAsset pa)
        {
            pa.ActionComplete +=
                   new Action<IActivityReporter>(AssetDownloadComplete);
            pa.DownloadAsset(false);
            IWelnoTixHost host = UIUtils.FindParentOfType<Window>(this) as IWelnoTixHost;
            host.ShowActivityProgress(pa);
        }

        /// <summary>
        /// Runs when the download reports completion and may arrive on another thread. It detaches
        /// itself, so a later download does not call it twice.
        /// </summary>
        void AssetDownloadComplete(IActivityReporter sender)
        {
            // reset the activity complete action
            PixAsset pa = sender as PixAsset;
            if (pa != null)
            {
                pa.ActionComplete -=
                   new Action<IActivityReporter>(AssetDownloadComplete);
            }


            // Switch back to the UI thread to change the user interface if not already there
            this.Dispatcher.Invoke(
                new Action<IActivityReporter>(this.InvokeAssetDownloadComplete),
                sender);
        }
        /// <summary>
        /// Hides the progress and continues the template load on the UI thread. A template that is
        /// no longer selected, or still has no XAML, is ignored.
        /// </summary>
        private void InvokeAssetDownloadComplete(IActivityReporter sender)
        {
            IWelnoTixHost host = UIUtils.FindParentOfType<Window>(this) as IWelnoTixHost;
            host.HideActivityProgress();
            PrintTemplate tmpl = sender as PrintTemplate;
            // The check against m_PrintTmpl drops results for a template the user has already
            // moved away from.
            if (tmpl == null || tmpl != m_PrintTmpl || tmpl.PrintTemplateXaml == null)
                return;
            System.IO.FileStream fs = System.IO.File.OpenRead(m_PrintTmpl.PrintTemplateXaml);
            Grid grid = XamlReader.Load(fs) as Grid;
            fs.Close();
            m_PrintTmpl.PrintableGrid = grid;

            // The same contact-sheet and hue setup as in PrintGroupListBox_SelectionChanged, run
            // now that the file exists.
            if (grid.Name.Contains("ContactSheet"))
            {
                slider_Color.Visibility = Visibility.Visible;
                int max = GetMaximumColumnCount(grid);

                slider_Color.Maximum = max;
                slider_Color.Minimum = 1;
                if (grid.Name.Contains("Fixed"))
                {
                    if (slider_Color.Maximum > 0 && slider_Color.Value == 0)
                    {
                        slider_Color.Value = 1;
                    }
                    else if (slider_Color.Value > slider_Color.Maximum)
                        slider_Color.Value = slider_Color.Maximum;
                }
                else
                    slider_Color.Value = 3;
                txtColor.Text = "Colums ";
                CreateContactSheet(cmbPaperSize.SelectedItem as PaperSize, (int)slider_Color.Value);
            }

            else
            {
                slider_Color.Minimum = 0;
                slider_Color.Maximum = 360;
                txtColor.Text = "Color";
            }
            SetPreview(true);                


        }
        /// <summary>
        /// For contact sheets the value is the column count and rebuilds the sheet. For other
        /// templates it sets the Hue of every HSBEffect on the template's planes.
        /// </summary>
        private void slider_Color_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            if (m_PrintTmpl == null || m_PrintTmpl.PrintableGrid == null)
                return;

            if (m_PrintTmpl.PrintableGrid.Name.Contains("ContactSheet"))
            {                
                // The preview is rebuilt only when the sheet was rebuilt, so a column count of 0
                // leaves it unchanged.
                if (this.CreateContactSheet(cmbPaperSize.SelectedItem as PaperSize, (int)slider_Color.Value))
                {
                    SetPreview(false);
                    return;
                }
            }
            else
            {
                List<FrameworkElement> hsbPlanes = m_PrintTmpl.HSBPlanes;
                if (hsbPlanes != null && hsbPlanes.Count > 0)
                {
                    foreach (FrameworkElement plane in hsbPlanes)
                    {
                        HSBEffect hsb = plane.Effect as HSBEffect;
                        if (hsb != null)
                        {
                            // Only the live effects change here; SetPreview is not called on this
                            // path.
                            hsb.Hue = slider_Color.Value;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds PrintableGrid as a grid of photo cells centred on the printable area and
        /// returns false without changes for a null paper size, a template without XAML or fewer
        /// than one column. Fixed-size sheets use cell sizes keyed by the grid name. Other sheets
        /// split the width evenly and take the height from the first photo's aspect ratio.
        /// </summary>
        private bool CreateContactSheet(PaperSize pageSize, int noOfColumns)
        {
            if (pageSize == null || m_PrintTmpl.PrintTemplateXaml == null || noOfColumns <= 0)
                return false;
            Size fixedPageSize = new Size();
                if (pageSize != null)
                    fixedPageSize = new Size(pageSize.Width * 0.96, pageSize.Height * 0.96);
                else
                    fixedPageSize = new Size(794, 1122); 

                if (m_PrintTmpl.IsLandscape)
                    fixedPageSize = new Size(fixedPageSize.Height, fixedPageSize.Width);
            
            // Width and height are whole units of the printable area. With Letter portrait and 24
            // margins they are 768 and 1008.
            int width = (int)(fixedPageSize.Width) - (PRINT_MARGINS.Left + PRINT_MARGINS.Right);
            int height = (int)(fixedPageSize.Height) - (PRINT_MARGINS.Top + PRINT_MARGINS.Bottom);

                // The first photo's width over its height sets the aspect ratio for the flexible
                // cells.
                double imgRatio = (double) m_PhotoCollection[0].Width/ m_PhotoCollection[0].Height;
            Grid localGrid = m_PrintTmpl.PrintableGrid;
            // Every old cell, column and row is removed, so each call starts from an empty grid.
            localGrid.Children.Clear();
            localGrid.ColumnDefinitions.Clear();
            localGrid.RowDefinitions.Clear();
            double imgWidth = 0;
            double imgHeight = 0;
            if (localGrid.Name.Contains("Passport2x2"))
            {
                imgWidth = 212;
                imgHeight = 212;
            }
            else if (localGrid.Name.Contains("Passport35x45"))
            {
                imgWidth = 356;
                imgHeight = 452;
            }
            else if (localGrid.Name.Contains("5x7"))
            {
                imgWidth = 692;
                imgHeight = 500;
            }
            else if (localGrid.Name.Contains("4x6"))
            {
                imgWidth = 596;
                imgHeight = 404;
            }
            else
            {
                // Both operands are ints, so the division truncates. 768 / 3 gives 256, and with a
                // 4:3 photo the cell height is 192.
                imgWidth = width/noOfColumns;
                imgHeight = imgWidth/imgRatio;
            }
            // Rows are the whole cells that fit in the height, so 1008 / 192 gives 5.
            int iRows = (int) (height/imgHeight);
            int i;
            // Two extra columns act as equal star-sized spacers on either side, which centres the
            // cells.
            for (i = 1; i <= (noOfColumns + 2); i++)
                localGrid.ColumnDefinitions.Add(new ColumnDefinition());

            // Half of the width left after the cells. 768 - 256 x 3 is 0, so the spacers get
            // nothing.
            int iOffSet = (int) (width - (imgWidth)*(localGrid.ColumnDefinitions.Count - 2)) /2;

            if (iOffSet <= 0)
                iOffSet = 0;
            // Both spacers get the same star weight, so any leftover space is shared equally. A
            // negative leftover is raised to 0.
            localGrid.ColumnDefinitions[0].Width = new GridLength(iOffSet, GridUnitType.Star);
            localGrid.ColumnDefinitions[localGrid.ColumnDefinitions.Count - 1].Width = new GridLength(
                iOffSet, GridUnitType.Star);


            for (i = 1; i < localGrid.ColumnDefinitions.Count-1; i++)
            {
                // The inner columns have the exact pixel width of a cell.
                localGrid.ColumnDefinitions[i].Width = new GridLength(imgWidth, GridUnitType.Pixel);

            }

            for (i = 1; i <= (iRows + 2); i++)
                localGrid.RowDefinitions.Add(new RowDefinition());

            // The same centring for rows. 1008 - 192 x 5 = 48 gives 24 on each side.
            iOffSet = (int)(height - (imgHeight) * (localGrid.RowDefinitions.Count - 2)) / 2;

            if (iOffSet <= 0)
                iOffSet = 0;
            localGrid.RowDefinitions[0].Height = new GridLength(iOffSet, GridUnitType.Star);
            localGrid.RowDefinitions[localGrid.RowDefinitions.Count - 1].Height = new GridLength(
                iOffSet, GridUnitType.Star);


            for (i = 1; i < localGrid.RowDefinitions.Count-1; i++)
            {
                localGrid.RowDefinitions[i].Height = new GridLength(imgHeight, GridUnitType.Pixel);

            }

            // Cells are named Image_1 upward row by row, so with 3 columns the second row holds
            // Image_4 to Image_6.
            int photoCounter = 1;
            // Rows and columns start at 1 to skip the leading spacers.
            for (int j = 1; j < iRows + 1; j++)
            {
                for (int k = 1; k < noOfColumns +1; k++)
                {
                    System.Windows.Controls.Image img = new System.Windows.Controls.Image();
                    img.Name = "Image_" + photoCounter;
                    if(m_PrintTmpl.PrintableGrid.Name.Contains("Stamp"))
                    {
                        Grid stampImage = new Grid();
                        stampImage.Margin = new Thickness(5);

                        string pathData = "F1 M164,132 L164,132 C165,132 166,130 167,128 168,128 169,128 172,130 172,130 173,128 173,125 L173,125 C173,124 170.03131,121.64241 170.04206,121.02808 170.08246,118.7212 173,118 173,116 173,114 170,114 170,111 170,109 173,109 173,106 173,104 170,104 170,102 170,99 173,99 173,97 173,95 170,95 170,92 170,90 173,90&#xd;&#xa;173,87.5 173,85 170,85 170,82.7 170,80 173,80 173,78 173,76 170,76 170,73 170,71 173,71 173,68.5 173,66 170,66 170,64 170,61 173,61.412 173,59 173,57 170,57 170,54 170,52&#xd;&#xa;173,52 173,50 173,47.188 170.052,47 170,45 170,42 173,42 173,40 173,37.7 170,37.7 170,35 170,33 173,33 173,30.6 173,28 170,28 170,26 170,23.5 173,23 173,21 173,19 170,19 170,16&#xd;&#xa;170,14 173.332,13.9747 173.333,11.5973 173.336,9 170,9.224 170.084,7 170,4 171.136,3 171.585,2 172,1.5 169.217,0 167.731,0 L167.731,0 C167.559,0 167.403,0 167.229,0 165.699,0 165.693,3.3 164.275,4 164,4 164,4 164,4 162,4 161.84,0 160,0 160,0 160,0 160,0 L160,0 C158,0 158,4 155.848,4 153.945,4 153.923,0 152,0 149.892,0 150,4 148,4 146,4 146,0 144,0 142,0 142,4 140,4 138,4 138,0 136,0 134,0 134,4 132.143,4 130.22,4 130,0&#xd;&#xa;128.137,0 126.175,0 126.151,4 124.228,4 122.313,4 122.293,0 120.213,0 118,0 118.233,3.896 116.32,4 114.411,4 114.391,0 112.313,0 110.356,0 110.332,3.89734 108.412,3.972 106.493,3.89467 106.477,0 104.409,0 102.451,0 102.423,3.892 100.501,4 98.5853,4&#xd;&#xa;98.56,0 96.62,0 L96.5,0 C94.544,0 94.5107,4 92.6187,4 90.7307,3.856 90.704,0 88.5947,0 L88.5747,0 C86.6,0 86.6,4 85,4 83,4 83,0 81,0 L80.6587,0 C79,0 78.6786,4 76.8,3.944 75,4 75,0 72.7453,0 L72.7453,0 C70,0 70,4 68.9507,3.944 67.0267,3.864 67.0133,0 65,0 62.98,0 63,4 61,4 59,4 59,0 57,0 55,0 55.04,4 53.12,4 51,4 51,0 49,0 47,0 47,4 45,4 43.3,4 43,0&#xd;&#xa;41,0 39,0 39,4 37,4 35,4 35,0 33,0 31.34,0 31.3147,3.83867 29.3907,3.91333 27.472,3.836 27.452,0 25.384,0.0120087 23,0 23,4 21,4 20,4 20,0 17.468,0 15.508,0 15.4853,4 13.564,4 11.6413,4&#xd;&#xa;11.624,0 9.6,0 L9.5,0 C8,0 7.6,2.364 6.6,3.412 5.54799,4.264 4.5166408,2.873791 2.5166408,0.67379101 2.3639397,0.86826871 0.23034236,3.3156499 0.08544497,5.4906829 -0.064580102,7.7426868 3.2612951,8.1826122 3.33466,11.452 3,13.812 0,13.808 0,16 0,18.5267 3,18.528 3,21 3,23.2453 0,23.2427 0,25.604 0,27.976 3.32133,27.9787&#xd;&#xa;3.32133,30.352 3,32.712 0,32.708 0,35.072 0,37.4373 3,37.4413 3,40 3,42 0,42.176 0,44.5467 0,47 3,46.9227 3,49.2973 3,51.6667 0,51.664 0,54.0347 0,56.412 3,56.4133 3,58.7907 3,61 0,61 0,63 0,66&#xd;&#xa;3,66 3,68 3,70.644 0,70.64 0,73 0,75.3787 3,75.3813 3,77.7507 3.284,80.12 0,80 0,82.484 0,84.864 3,84.864 3,87.2387 3,89.6107 0,89.608 0,91.976 0,94.352 3,94.3533 3.27199,96.7267 3,99.1 0,99 0,101.469&#xd;&#xa;0,103.843 3,103.844 3.264,106.217 3.26133,108.589 0,108.588 0,110.963 0,113.335 3,113.336 3,115.705 3.25466,118.08 0,118.077 0,120.455 0,122.827 3,122.831 3,125 3,127.619 2.19865,128.964 1.74799,129.937 1.468,130.547 3.4066004,131.67847 6.10533,131.833 7.63599,131.296 7.8787724,127.9655&#xd;&#xa;9.52799,128.036 11.4946,128.037 11.4907,131.94 13.4573,131.94 13.52,131.941 13.572,131.937 13.6293,131.931 L13.6293,131.94 C15.5613,131.928 15.592,128.135 17.4853,128.047 19.3893,128.136 19.408,131.947 21.4853,131.948 23.44,131.949 23.468,128.143 25.3747,128.053 27.2813,128.147 27.3067,131.951 29.3813,131.952 31.3347,131.955 31.3587,128.132 33.2747,128.057 35.1973,128.135 35.2133,131.957 37.2853,131.959 39.2453,131.96 39.2667,128.133 41.1893,128.064 43.1147,128.136 43.132,131.965&#xd;&#xa;45.1973,131.965 47.1586,131.967 47.1813,128.141 49.1053,128.071 51.02,128.145 51.04,131.968 53.1227,131.971 55.0787,131.972 55.1,128.153 57.0133,128.076 58.9226,128.156 58.9426,131.973 61.02,131.976 62.976,131.979 63.0027,128.156 64.9213,128.08 66.84,128.159 66.86,131.98 68.924,131.981 70.8827,131.983 70.9107,128.16 72.8347,128.087 74.7493,128.164&#xd;&#xa;74.7733,131.959 76.712,131.985 L76.8413,131.989 C78.7893,131.989 78.8227,128.215 80.7133,128.095 82.6027,128.196 82.6293,131.992 84.7386,131.992 L84.7386,131.993 84.7587,131.992 C86.7027,131.996 86.74,128.227 88.62,128.1 90.4973,128.227 90.528,131.999 92.5627,132 L92.5627,131.999 92.676,131.999 C94.62,132 94.6547,128.233 96.5333,128.108 98.392,128.265 98.4307,132.003 100.588,132.007 L100.588,131.999 C102.444,131.872 102.5,128.184 104.383,128.109 106.308,128.188 106.324,132.009 108.395,132.013 110.355,132.013 110.373,128.184 112.303,128.116 114.224,128.189 114.244,132.016 116.307,132.016 118.267,132.019 118.289,128.196 120.213,128.123 122.131,128.199 122.151,132.023 124.229,132.024 126.184,132.024 126.209,128.205 128.124,128.131 130.033,128.209 130.053,132.027&#xd;&#xa;132.131,132.029 134.088,132.031 134.111,128.208 136.029,128.135 137.948,128.209 137.967,132.033 140.032,132.033 141.993,132.036 142.019,128.215 143.943,128.14 145.864,128.216 145.88,132.039 147.948,132.04 149.909,132.041 149.932,128.219 151.856,128.145 153.78,128.223 153.795,132.044 155.865,132.048 157.827,132.049 157.851,128.227 159.768,128.151 161.695,128.2&#xd;&#xa;161.7,132 164,132 z";
                        // The stamp outline is parsed from a XAML Path built around the geometry
                        // string, then drawn white with a gray stroke and a drop shadow behind the
                        // photo.
                        string sStamp = "<Path xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" Data=\"" + pathData + "\"/>";
                        byte[] byteArray = System.Text.Encoding.ASCII.GetBytes(sStamp);
                        System.IO.MemoryStream stream = new System.IO.MemoryStream(byteArray);

                        Path stampPath =(Path)XamlReader.Load(stream);
                        stampPath.Fill = Brushes.White;
                        stampPath.Stretch = Stretch.Fill;
                        stampPath.Stroke = Brushes.Gray;
                        DropShadowEffect shadow = new DropShadowEffect();
                        shadow.ShadowDepth = 3;
                        stampPath.Effect = shadow;
                        Grid clipForImage = new Grid();
                        img.Stretch = Stretch.UniformToFill;
                        ValueToMarginConverter valueToMarginConv = new ValueToMarginConverter();
                        // The photo's inset inside the stamp comes from ValueToMarginConverter,
                        // given the cell width and this parameter string.
                        Thickness marginThickness = (Thickness)valueToMarginConv.Convert(localGrid.ColumnDefinitions[1].Width.Value, null,
                            "top*0.05;left*0.05;right*0.05;bottom*0.05", null);
                        img.Margin = marginThickness;
                        img.ClipToBounds = true;
                        clipForImage.Children.Add(stampPath);
                        clipForImage.Children.Add(img);
                        stampImage.Children.Add(clipForImage);
                        Grid.SetColumn(stampImage, k) ;
                        Grid.SetRow(stampImage, j);
                        localGrid.Children.Add(stampImage);
                    }
                    else if (m_PrintTmpl.PrintableGrid.Name.Contains("Fixed"))
                    {

                    // Fixed-size sheets give each image an explicit size chosen by the grid name
                    // and a 10-unit margin. A name matching none of the four sizes leaves the
                    // image unsized.
                    if (m_PrintTmpl.PrintableGrid.Name.Contains("Passport2x2"))
                    {
                        img.Width = 192;
                        img.Height =192; 
                    }
                    else if (m_PrintTmpl.PrintableGrid.Name.Contains("Passport35x45"))
                    {
                        img.Width = 360;
                        img.Height =360;
                    }
                    else if (m_PrintTmpl.PrintableGrid.Name.Contains("5x7"))
                    {
                        img.Width = 672;
                        img.Height = 480;
                    }
                    else if (m_PrintTmpl.PrintableGrid.Name.Contains("6x4"))
                    {
                        img.Width = 576;
                        img.Height = 384;
                    }
                        img.Stretch = Stretch.UniformToFill;
                        img.Margin = new Thickness(10);                        
                        Grid.SetColumn(img, k);
                        Grid.SetRow(img, j);
                        localGrid.Children.Add(img);
                    }
                    else
                    {
                        // Flexible cells have no set size, so each image fills its cell inside a
                        // 10-unit margin.
                        img.Stretch = Stretch.UniformToFill;
                        img.Margin = new Thickness(10);
                        Grid.SetColumn(img, k);
                        Grid.SetRow(img, j);
                        localGrid.Children.Add(img);
            
                    }
                    photoCounter++;
                }
            }
            // The grid was changed in place, so this assignment keeps the same object on the
            // template.
            this.m_PrintTmpl.PrintableGrid = localGrid;
            return true;
        }
    }
   #endregion Methods
}
