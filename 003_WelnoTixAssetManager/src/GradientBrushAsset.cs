/*
 * Turns a XAML gradient file into a GradientBrush the first time Brush is read and keeps it for
 * later reads. While the asset file is missing, it returns null without touching the cache.
 */
using System.Xml;
using System.Windows.Media;
using System.IO;
using System.Windows.Markup;

namespace WelnoTix.AssetManager
{
    /// <summary>
    /// Asset type to refer to an "GradientBrush" Asset stored in Welnotix's content delivery platform.
    /// </summary>
    public class GradientBrushAsset : PixAsset
    {
        private GradientBrush m_Brush;

        public GradientBrushAsset(XmlElement xe, PixAssetType at, string groupName, string dirPath)
            : base(xe, at, groupName, dirPath)
        {
        }

        public GradientBrush Brush
        {
            get 
            {
                if (File.Exists(s_AssetFilePath))
                {
                    try
                    {
                        if(m_Brush == null)
                        {
                            var gradientCode = File.OpenRead(this.s_AssetFilePath);
                            // If the XAML's root is not a GradientBrush, the "as" cast leaves
                            // m_Brush null, so the file is read again on the next access.
                            m_Brush = XamlReader.Load(gradientCode) as GradientBrush;
                            gradientCode.Close();
                        }
                    }
                    catch { }
                    // Any load or parse error is swallowed, so callers get null and cannot tell a
                    // bad file from a missing one.
                    return m_Brush;
                }
                else
                    return null;
            }
        }
    }
}
