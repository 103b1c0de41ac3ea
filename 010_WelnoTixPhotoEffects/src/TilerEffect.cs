/*
 * Tiles the photo through a GPU shader and marks the effect premium. The offsets (0..1) and tile
 * counts (0..20) are stored by range-checked setters that notify and call Update. Render passes
 * them to the shader created in Init and computes the horizontal count from the vertical count and
 * the image's aspect ratio.
 */
using System;
using WelnoTix.Imaging;

namespace WelnoTix.PhotoEffects
{
    public class TilerEffect : PhotoEffect
    {
        double d_HorizontalOffset = 0;
        double d_VerticalOffset = 0;
        double d_VerticalTileCount = 10;
        double d_HorizontalTileCount = 10;

        public TilerEffect()
        {
            s_EffectName = "Tiles";
            s_EffectDescription = "Tile your photo";
            e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.Tiler;
            i_HelpTopicId = 19;
            // Sets the inherited premium flag for this effect.
            b_IsPremium = true;
        }

        /// <summary>
        /// Neither offset nor HorizontalTileCount has an EffectParameter attribute, so
        /// VerticalTileCount is the only exposed parameter here.
        /// </summary>
        public double HorizontalOffset
        {
            get { return d_HorizontalOffset; }
            set
            {
                if (value < 0 || value > 1) throw new ArgumentOutOfRangeException();
                d_HorizontalOffset = value;
                OnPropertyChanged("HorizontalOffset");
                Update();
            }
        }

        public double VerticalOffset
        {
            get { return d_VerticalOffset; }
            set
            {
                if (value < 0 || value > 1) throw new ArgumentOutOfRangeException();
                d_VerticalOffset = value;
                OnPropertyChanged("VerticalOffset");
                Update();
            }
        }

        [EffectParameter(0, 0.0, 20.0, 10.0, EffectParameterDisplayOpts.None, "Tile Count", null)]
        public double VerticalTileCount
        {
            get { return d_VerticalTileCount; }
            set
            {
                // Zero is allowed, and the upper limit of 20 matches the attribute.
                if (value < 0 || value > 20) throw new ArgumentOutOfRangeException();
                d_VerticalTileCount = value;
                OnPropertyChanged("VerticalTileCount");
                Update();
            }
        }

        public double HorizontalTileCount
        {
            get { return d_HorizontalTileCount; }
            set
            {
                if (value < 0 || value > 20) throw new ArgumentOutOfRangeException();
                d_HorizontalTileCount = value;
                OnPropertyChanged("HorizontalTileCount");
                Update();
            }
        }

        override public void Init(PixBitmap original, PixBitmap previewDest)
        {
            this.InitShader<Shaders.Tiler>(original);
        }

        override public void Render(PixBitmap dest)
        {
            Shaders.Tiler e = m_Effect as Shaders.Tiler;
            e.HorizontalOffset = d_HorizontalOffset;
            e.VerticalOffset = d_VerticalOffset;
            e.VerticalTileCount = d_VerticalTileCount;
            double ar = (double)m_Original.PixelWidth / m_Original.PixelHeight;
            // Example: 10 rows on a 1600×1200 image give 13.33 columns, so each tile is 1600/13.33
            // = 120 wide and 1200/10 = 120 high, which makes the tiles square.
            e.HorizontalTileCount = d_VerticalTileCount * ar;
            RenderWithShader(dest);
        }
    }
}
