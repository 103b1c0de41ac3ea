/*
 * Adjusts brightness and contrast through the ContrastAdjust shader. Each setter checks its range,
 * stores the value, passes its property name to OnPropertyChanged and calls Update. Render needs
 * Init to have created the shader first; it copies both stored values into the shader and renders
 * into dest.
 */
using System;
using System.Windows;
using System.IO.IsolatedStorage;
using System.Resources;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using WelnoTix.Imaging;
using WelnoTix.Shaders;

namespace WelnoTix.PhotoEffects
{
    public class BrightnessContrastEffect : PhotoEffect
    {
        /// <summary>
        /// The defaults 0.0 and 1.0 match the last numeric argument of each property's
        /// EffectParameter attribute.
        /// </summary>
        private double d_Brightness = 0.0;
        private double d_Contrast = 1.0;

        public BrightnessContrastEffect()
        {
            s_EffectName = "Brightness and Contrast";
            s_EffectDescription = "Change Exposure in an Image";
            e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.BrightnessAndContrast;

            i_HelpTopicId = 8;
        }

        [EffectParameter(0, -1, 1.0, 0.0, EffectParameterDisplayOpts.None, "Brightness", "")]
        public double Brightness
        {
            get { return d_Brightness; }
            set
            {
                // The bounds are inclusive, so -1 and 1 are accepted. Anything outside throws
                // before the field, the notification or Update is touched, and the effect keeps
                // its previous value.
                if (value < -1.0 || value > 1.0)
                {
                    throw new ArgumentOutOfRangeException("Brightness must be within the range -1 and +1");
                }
                else
                {
                    d_Brightness = value;
                    OnPropertyChanged("Brightness");
                    Update();
                }
            }
        }

        [EffectParameter(0, 0, 2, 1.0, EffectParameterDisplayOpts.None, "Contrast", "")]
        public double Contrast
        {
            get { return d_Contrast; }
            set
            {
                // Accepts 0 through 2 inclusive. For example, 2.0 is stored, while 2.01 throws and
                // leaves Contrast as it was.
                if (value < 0 || value > 2.0)
                {
                    throw new ArgumentOutOfRangeException("Contrast must be within the range 0 and +2");
                }
                else
                {
                    d_Contrast= value;
                    OnPropertyChanged("Contrast");
                    Update();
                }
            }
        }

        public override void Init(PixBitmap original, PixBitmap previewDest)
        {
            InitShader<ContrastAdjustEffect>(original);
        }
        
        public override void Render(PixBitmap dest)
        {
            // Works only after Init. Otherwise the as-cast gives null and the next line throws.
            var eff = m_Effect as ContrastAdjustEffect;
            eff.Brightness = d_Brightness;
            eff.Contrast = d_Contrast;

            RenderWithShader(dest);
        }
    }
}
