/*
 * Adjusts hue, saturation and brightness through a GPU shader. Each setter checks its range,
 * stores the value, raises its notification and calls Update. Render copies the three values into
 * the shader created in Init and renders to dest.
 */
using System;
using WelnoTix.Imaging;
using System.Windows;
using System.Windows.Media.Effects;

namespace WelnoTix.PhotoEffects
{
    public class HSBEffect : PhotoEffect
    {
        /// <summary>
        /// Brightness and saturation are factors in 0..2, with 1 as the neutral default.
        /// </summary>
        double d_Brightness = 1;
        double d_Saturation = 1;
        /// <summary>
        /// Hue is in 0..360, with a default of 180.
        /// </summary>
        double d_Hue = 180;

        public HSBEffect()
        {
            s_EffectName = "Spectral Adjust";
            s_EffectDescription = "Set the Hue, Saturation and Brightness of colors";
            e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.HSB;
            i_HelpTopicId = 14;
        }

        [EffectParameter(0, 0.0, 2, 1.0, EffectParameterDisplayOpts.None, "Brightness", null)]
        public double Brightness
        {
            get { return d_Brightness; }
            set
            {
                // Both ends are inclusive, so 0 and 2 are accepted.
                if (value < 0 || value > 2) throw new ArgumentOutOfRangeException();
                d_Brightness = value;
                OnPropertyChanged("Brightness");
                Update();
            }
        }

        [EffectParameter(0, 0.0, 2.0, 1.0, EffectParameterDisplayOpts.None, "Saturation", null)]
        public double Saturation
        {
            get { return d_Saturation; }
            set
            {
                if (value < 0 || value > 2) throw new ArgumentOutOfRangeException();
                d_Saturation = value;
                OnPropertyChanged("Saturation");
                Update();
            }
        }

        [EffectParameter(0, 0.0, 360.0, 180.0, EffectParameterDisplayOpts.None, "Hue", null)]
        public double Hue
        {
            get { return d_Hue; }
            set
            {
                if (value < 0 || value > 360) throw new ArgumentOutOfRangeException();
                d_Hue = value;
                OnPropertyChanged("Hue");
                Update();
            }
        }

        override public void Init(PixBitmap original, PixBitmap previewDest)
        {
            this.InitShader<Shaders.HSBEffect>(original);
        }

        override public void Render(PixBitmap dest)
        {
            // Init must have run first, because the as cast yields null unless m_Effect is this
            // shader.
            Shaders.HSBEffect e = m_Effect as Shaders.HSBEffect;
            e.Brightness = d_Brightness;
            e.Hue = d_Hue;
            e.Saturation = d_Saturation;
            RenderWithShader(dest);
        }
    }
}
