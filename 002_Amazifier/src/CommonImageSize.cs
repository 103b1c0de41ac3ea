using System.Collections.Generic;

namespace Amazifier
{
    /// <summary>
    /// A crop or resize preset: no constraint, the photo's own aspect, an aspect ratio only
    /// (width / height), or fixed pixel dimensions.
    /// </summary>
    public class CommonImageSize
    {
        private string s_Name;
        private int i_Width;
        private int i_Height;
        private double d_AspectRatio;
        private bool b_Unconstrained;
        private bool b_OriginalAspect;

        public static readonly List<CommonImageSize> KnownSizes = new List<CommonImageSize>()
        {
            new CommonImageSize("Unconstrained", true, false),
            new CommonImageSize("Original Aspect", false, true),
            new CommonImageSize("Square (1:1)", 1.0),
            new CommonImageSize("4:3", 4.0 / 3.0),
            new CommonImageSize("3:2 (4x6 print)", 1.5),
            new CommonImageSize("7:5 (5x7 print)", 1.4),
            new CommonImageSize("16:9", 16.0 / 9.0),
            new CommonImageSize("3:4 (Portrait)", 3.0 / 4.0),
            new CommonImageSize("640 x 480", 640, 480),
            new CommonImageSize("800 x 600", 800, 600),
            new CommonImageSize("1024 x 768", 1024, 768),
            new CommonImageSize("1280 x 720", 1280, 720),
            new CommonImageSize("1920 x 1080", 1920, 1080)
        };

        /// <summary>
        /// These two presets leave AspectRatio at 0, so check the flags before dividing by it.
        /// </summary>
        private CommonImageSize(string name, bool unconstrained, bool originalAspect)
        {
            s_Name = name;
            b_Unconstrained = unconstrained;
            b_OriginalAspect = originalAspect;
        }

        private CommonImageSize(string name, double aspectRatio)
        {
            s_Name = name;
            d_AspectRatio = aspectRatio;
        }

        private CommonImageSize(string name, int width, int height)
        {
            s_Name = name;
            i_Width = width;
            i_Height = height;
            // The cast to double avoids integer division: 640 / 480 gives 1.333..., where integer
            // division would give 1.
            d_AspectRatio = (double)width / height;
        }

        public int Width { get { return i_Width; } }
        public int Height { get { return i_Height; } }
        public double AspectRatio { get { return d_AspectRatio; } }
        public bool IsUnconstrained { get { return b_Unconstrained; } }
        public bool IsOriginalAspect { get { return b_OriginalAspect; } }

        /// <summary>
        /// True for a preset that fixes the proportions but not the pixel size.
        /// </summary>
        public bool IsOnlyAspectDefinition
        {
            // Only the pixel constructor sets Width, so a Width of 0 marks an aspect-only preset.
            // For example, "4:3" has Width 0 and AspectRatio 1.333.
            get { return !b_Unconstrained && !b_OriginalAspect && i_Width == 0; }
        }

        public override string ToString()
        {
            // List controls show this name for a preset.
            return s_Name;
        }
    }
}
