/*
 * Feeds a frosted-glass pixel shader from four settings. Init binds the shader to the original.
 * Each setter raises its change notification and calls Update, and Render pushes the stored values
 * into the shader and renders to dest. x1 and y1 reach the shader as the width and height of its
 * ImageSize.
 */
using System;
using WelnoTix.Imaging;
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Media;

namespace WelnoTix.PhotoEffects
{
    public class FrostedGlassEffect : PhotoEffect
    {
        double d_Width = 0.5;
        double d_Height = 0.5;
        double d_Shake = 10;
        /// <summary>
        /// Passed to the shader unchanged. It has no range check and no EffectParameter attribute,
        /// so it is set only from code.
        /// </summary>
        Color c_DxdyShift;

        public FrostedGlassEffect()
        {
            s_EffectName = "Frosted Glass Effect";
            s_EffectDescription = "Add Frosted Glass Effect to Image";
            e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.FrostedGlass;
            i_HelpTopicId = 13;
        }

        [EffectParameter(0, 0.0, 1.0, 0.5, EffectParameterDisplayOpts.None, "Random Coordinate x1", "")]
        public double x1
        {
            get { return d_Width; }
            set
            {
                // Uses the same inclusive 0..1 rule as y1, and a bad value throws before the field
                // changes.
                if (value < 0 || value > 1)
                {
                    throw new ArgumentOutOfRangeException();
                }
                d_Width = value;
                OnPropertyChanged("x1");
                Update();
            }
        }

        [EffectParameter(0, 0.0, 1.0, 0.5, EffectParameterDisplayOpts.None, "Random Coordinate y1", "")]
        public double y1
        {
            get { return d_Height; }
            set
            {
                if (value < 0 || value > 1)
                {
                    throw new ArgumentOutOfRangeException();
                }
                d_Height = value;
                OnPropertyChanged("y1");
                Update();
            }
        }

        [EffectParameter(0, 2.0, 100.0, 10.0, EffectParameterDisplayOpts.None, "Shake Amount", "")]
        public double Shake
        {
            get { return d_Shake; }
            set
            {
                // The lower bound is 2, matching the attribute's minimum rather than zero.
                if (value < 2 || value > 100)
                {
                    throw new ArgumentOutOfRangeException();
                }
                d_Shake = value;
                OnPropertyChanged("Shake");
                Update();
            }
        }

        public Color DxdyShift
        {
            get { return c_DxdyShift; }
            set
            {
                c_DxdyShift = value;
                OnPropertyChanged("DxdyShift");
                Update();
            }
        }

        override public void Init(PixBitmap original, PixBitmap previewDest)
        {
            this.InitShader<Shaders.FrostedGlassEffect>(original);
        }

        override public void Render(PixBitmap dest)
        {
            Shaders.FrostedGlassEffect e = m_Effect as Shaders.FrostedGlassEffect;
            e.DxdyShift = c_DxdyShift;
            e.Shake = d_Shake;
            // Example: the defaults 0.5 and 0.5 give Size(0.5, 0.5).
            e.ImageSize = new Size(d_Width, d_Height);
            RenderWithShader(dest);
        }
    }
}
