/*
 * A print template asset whose XAML file describes a Grid with placeholders named Image_1, Image_2
 * and so on. AssignPhotos loads that Grid, or reuses the cached one for contact sheets. It sets
 * every placeholder to one filler bitmap made from the last photo and returns the photos matched
 * to the slots. It also collects effect-bearing HSBPlane elements and reads the help text and the
 * landscape and full-bleed flags from the grid. FindChild locates the placeholders and Resize
 * renders the filler. PrintableGrid, HSBPlanes, HelpURL, HelpText, IsLandscape and IsFullBleed
 * hold results only after AssignPhotos has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows;

namespace WelnoTix.AssetManager
{
    /// <summary>
    /// Asset type to refer to an "PrintTemplate" Asset stored in Welnotix's content delivery platform.
    /// </summary>
    public class PrintTemplate : PixAsset
    {
        private BitmapSource m_PrintThumbnail;
        /// <summary>
        /// Set by each AssignPhotos call to the grid it filled; the next call reuses it only when
        /// its name has a "ContactSheet" part.
        /// </summary>
        private Grid m_PrintableGrid;
        /// <summary>
        /// The same list instance is cleared and refilled by every AssignPhotos call, so a list
        /// obtained earlier through HSBPlanes changes with it.
        /// </summary>
        private List<FrameworkElement> lst_HSBPlanes = new List<FrameworkElement>();

        public PrintTemplate(XmlElement xe, PixAssetType at, string groupName, string dirPath)
            : base(xe, at, groupName, dirPath)
        { 
            IsLandscape = false;
        }

        /// <summary>
        /// Specifies the path of the XAML representation of the print template.
        /// </summary>
        public string PrintTemplateXaml
        {
            get
            {
                if (File.Exists(s_AssetFilePath))
                    return s_AssetFilePath;
                else
                    return null;
            }
        }

        public BitmapSource CreateThumb(Grid grid)
        {
            return null;
        }

        public List<BitmapSource> AssignPhotos(List<BitmapSource> photos)
        {
            Grid g = null;
            // The name is split on underscores, so "Print_ContactSheet" matches here but
            // "MyContactSheet" does not.
            if (this.PrintableGrid != null && this.PrintableGrid.Name.Split('_').Contains("ContactSheet"))
            {
                g = this.PrintableGrid;
            }
            else
            {
                // Requires the template file to exist: PrintTemplateXaml is null otherwise, and
                // File.OpenRead then throws.
                var stmXamlFile = File.OpenRead(this.PrintTemplateXaml);
                g = XamlReader.Load(stmXamlFile) as Grid;
                stmXamlFile.Close();
                this.PrintableGrid = g;
            }

            var imagesAssigned = new List<BitmapSource>();

            var children = g.Children;
            g.BeginInit();

            lst_HSBPlanes.Clear();
            var imgBase = "Image_";
            var planeBase = "HSBPlane";
            var numImgEntries = 0;
            // Counts placeholders by probing Image_1 through Image_300. The second loop visits
            // only 1..count, so numbering must be continuous from 1. With Image_1 and Image_3, for
            // example, the count is 2 and Image_3 is never filled.
            for (int i = 1; i <= 300; i++)
            {
                var element = FindChild(g, imgBase + i);
                if (element != null)
                {
                    var img = element as Image;
                    if (img != null && img.Name.StartsWith(imgBase))
                        numImgEntries++;
                }
            }
            BitmapSource bmpFiller = null;
            // Needs a non-empty photo list, since Last() throws otherwise. When the grid has
            // several columns and "Fixed" is not in its name, it also needs a second row, whose
            // height is combined with the second column's width as the filler size.
            if (g.ColumnDefinitions.Count > 1 && !g.Name.Contains("Fixed"))
                bmpFiller = PrintTemplate.Resize(photos.Last(), new Size(g.ColumnDefinitions[1].Width.Value, g.RowDefinitions[1].Height.Value));
            else
                bmpFiller = photos.Last();
                
            for (int i = 1; i <= numImgEntries; i++)
            {
                FrameworkElement element = FindChild(g as DependencyObject, imgBase + i);
                if (element != null)
                {
                    var img = element as Image;
                    if (img != null && img.Name.StartsWith(imgBase))
                    {
                        // FindChild matched the exact name, so this index equals i; for "Image_7"
                        // it is 7.
                        var imgIndex = int.Parse(img.Name.Split('_')[1]);
                        // Example: 3 photos and 5 slots. Slots 1 to 3 record photos 0 to 2. Slot 4
                        // ends the loop, or on a contact sheet slots 4 and 5 both record the last
                        // photo. Every slot shows bmpFiller either way.
                        if (imgIndex <= photos.Count)
                        {
                            imagesAssigned.Add(photos[imgIndex - 1]);
                            img.Source = bmpFiller;
                        }
                        else
                        {
                            if(!g.Name.Contains("ContactSheet"))
                                break; // done with images
                            imagesAssigned.Add(photos.Last());
                            img.Source = bmpFiller;
                        }
                    }
                }

                element = null;
                // Planes are found through the grid's name scope, not the visual tree walk, and
                // are kept only if they carry an Effect.
                element = g.FindName(planeBase + i) as FrameworkElement;
                if (element != null && element.Effect != null)
                {
                    lst_HSBPlanes.Add(element);
                }
            }
            g.EndInit();

            // PrintableGrid is g here in both branches, so these lookups read the grid just
            // filled.
            var helpText = PrintableGrid.FindName("HelpURL") as TextBlock;
            if (helpText != null)
                this.HelpURL = helpText.Text;
            var helpURL = PrintableGrid.FindName("HelpText") as TextBlock;
            if (helpURL != null)
                this.HelpText = helpURL.Text;

            // The match ignores case, so a grid named "Card_Landscape_FullBleed" sets both flags.
            if(PrintableGrid.Name.ToLowerInvariant().Contains("landscape"))
                IsLandscape = true;
            else
                IsLandscape = false;
            if (PrintableGrid.Name.ToLowerInvariant().Contains("fullbleed"))
                IsFullBleed = true;
            else
                IsFullBleed = false;

            return imagesAssigned;
        }

        /// <summary>
        /// Scales a bitmap by painting it through an ImageBrush onto a rectangle of the target
        /// size. ImageBrush stretches to fill by default, so the aspect ratio can change. The
        /// result is rendered at 96 DPI and copied into a new Bgra32 bitmap. Sizes are cut to whole
        /// pixels: 150.7 by 200 gives 150 by 200 pixels and a 120000-byte buffer.
        /// </summary>
        private static BitmapSource Resize(BitmapSource input,Size sz)
        {
            var br = new ImageBrush(input);
            var rect = new System.Windows.Shapes.Rectangle();
            rect.Width = sz.Width;
            rect.Height = sz.Height;
            rect.Fill = br;

            rect.Measure(sz);
            rect.Arrange(new Rect(sz));

            var rtb = new RenderTargetBitmap(
                (int)sz.Width,
                (int)sz.Height,
                96d,
                96d,
                PixelFormats.Default);
            rtb.Render(rect);

            var pixels = new byte[rtb.PixelHeight * rtb.PixelWidth * 4];
            rtb.CopyPixels(pixels, rtb.PixelWidth * 4, 0);

            BitmapSource newBmp = BitmapSource.Create((int)rtb.Width, (int)rtb.Height,
                96,
                96,
                PixelFormats.Bgra32,
                null,
                pixels,
                rtb.PixelWidth * 4);

            return newBmp;
        }

        /// <summary>
        /// Depth-first search of the visual tree. It returns the first Image whose Name equals
        /// name, or null. Non-Image children are searched recursively, and an Image with the wrong
        /// name has its own children searched before the scan moves to its next sibling.
        /// </summary>
        public Image FindChild(DependencyObject parent, string name)
        {
            if (parent == null) return null;

            Image foundChild = null;
            
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                
                var childType = child as Image;
                if (childType == null)
                {
                    foundChild = FindChild(child, name);
                }
                else
                {
                    foundChild = (Image)child;
                }

                if (foundChild != null)
                {
                    if (foundChild.Name != name)
                    {
                        foundChild = FindChild(foundChild, name);
                    }
                    else
                    {
                        break;
                    }
                }
            }
            return foundChild;
        }

        public Grid PrintableGrid
        {
            get { return m_PrintableGrid; }
            set { m_PrintableGrid = value; }
        }

        public BitmapSource PrintThumbnail
        {
            get { return m_PrintThumbnail; }
            set { m_PrintThumbnail = value; }
        }

        public List<FrameworkElement> HSBPlanes
        {
            get { return lst_HSBPlanes; }
        }

        public bool IsLandscape { get; set; }

        public string HelpURL { get; set; }

        public string HelpText { get; set; }

        public bool IsFullBleed { get; set; }
    }
}
