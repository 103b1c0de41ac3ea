/*
 * Drives a GPU shader that extracts the bright parts of the image. Init binds the shader to the
 * original bitmap, and Render copies the current threshold into it before rendering to dest.
 */
using System;
using WelnoTix.Imaging;
using System.Windows;

namespace WelnoTix.PhotoEffects
{
    public class BrightExtractEffect : PhotoEffect
    {
        double d_Threshold = 0.5;

        public BrightExtractEffect()
        {
            s_EffectName = "Bright Extract ";
            s_EffectDescription = "Add Bright Extract Effect to Image";
            e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.BrightExtract;
            i_HelpTopicId = 7;
        }

        [EffectParameter(0, 0.0, 1.0, 0.5, EffectParameterDisplayOpts.None, "Threshold", "")]
        public double Threshold
        {
            get { return d_Threshold; }
            set
            {
                // Values outside 0..1 throw before the field or any notification changes.
                if (value < 0 || value > 1)
                {
                    throw new ArgumentOutOfRangeException();
                }
                d_Threshold = value;
                OnPropertyChanged("Threshold");
                Update();
            }
        }

        override public void Init(PixBitmap original, PixBitmap previewDest)
        {
            this.InitShader<Shaders.BrightExtractEffect>(original);
        }

        override public void Render(PixBitmap dest)
        {
            // Init must have run first, because the as cast yields null unless m_Effect holds this
            // shader type.
            Shaders.BrightExtractEffect e = m_Effect as Shaders.BrightExtractEffect;
            e.Threshold = d_Threshold;
            RenderWithShader(dest);
        }
    }
}
