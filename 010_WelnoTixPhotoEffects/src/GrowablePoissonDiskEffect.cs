/*
 * Feeds a Poisson-disk pixel shader. x and y (each 1..1000) become its InputSize, and DiskRadius
 * (1..10) becomes its disk radius. Init binds the shader to the original bitmap. The setters only
 * validate, store, notify and call Update. Render copies all three values in on every call and
 * renders to dest.
 */
using System;
using WelnoTix.Imaging;
using System.Windows;

namespace WelnoTix.PhotoEffects
{
    public class GrowablePoissonDiskEffect : PhotoEffect
    {
        double d_x = 500;
        double d_y = 500;
        double d_DiskRadius = 5;
        public GrowablePoissonDiskEffect()
        {
            s_EffectName = "Growable Poisson DiskEffect";
            s_EffectDescription = "Add Growable Poisson DiskEffect to Image";
            e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.GrowablePoissonDisk;
            i_HelpTopicId = 17;
        }

        [EffectParameter(0, 1.0, 1000.0, 500.0, EffectParameterDisplayOpts.None, "Width", "")]
        public double x
        {
            get { return d_x; }
            set
            {
                // The range 1..1000 is the same in the attribute and in the setter. The default
                // 500 pairs with y to give an InputSize of 500×500.
                if (value < 1 || value > 1000)
                {
                    throw new ArgumentOutOfRangeException();
                }
                d_x = value;
                OnPropertyChanged("x");
                Update();
            }
        }

        [EffectParameter(0, 1.0, 1000.0, 500.0, EffectParameterDisplayOpts.None, "Height", "")]
        public double y
        {
            get { return d_y; }
            set
            {
                if (value < 1 || value > 1000)
                {
                    throw new ArgumentOutOfRangeException();
                }
                d_y = value;
                OnPropertyChanged("y");
                Update();
            }
        }

        [EffectParameter(0, 1.0, 10.0, 5.0, EffectParameterDisplayOpts.None, "Disk Radius", "")]
        public double DiskRadius
        {
            get { return d_DiskRadius; }
            set
            {
                // An out-of-range radius throws and leaves the previous value in place.
                if (value < 1 || value > 10)
                {
                    throw new ArgumentOutOfRangeException();
                }
                d_DiskRadius = value;
                OnPropertyChanged("DiskRadius");
                Update();
            }
        }

        override public void Init(PixBitmap original, PixBitmap previewDest)
        {
            this.InitShader<Shaders.GrowablePoissonDiskEffect>(original);
        }

        override public void Render(PixBitmap dest)
        {
            Shaders.GrowablePoissonDiskEffect e = m_Effect as Shaders.GrowablePoissonDiskEffect;
            e.DiskRadius = d_DiskRadius;
            // InputSize comes from the two settings, not from the bitmap's actual pixel size.
            e.InputSize = new Size(d_x, d_y);
            RenderWithShader(dest);
        }
    }
}
