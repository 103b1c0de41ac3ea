/*
 * Applies exposure and gamma correction through the ToneMapping shader. Only Exposure and Gamma
 * can be changed here. Blue shift, defog, vignette amount, radius and centre stay at their field
 * values, yet are still sent to the shader on every Render. Setters reject out-of-range values by
 * throwing before anything changes.
 */
using System;
using System.Windows;
using System.IO.IsolatedStorage;
using System.Resources;
using System.Windows.Controls;
using WelnoTix.Imaging;
using System.Windows.Media.Effects;
using WelnoTix.Shaders;

namespace WelnoTix.PhotoEffects
{
    public class GammaCorrectionEffect : PhotoEffect
    {
        public GammaCorrectionEffect()
        {
            s_EffectName = "Gamma Correction";
            s_EffectDescription = "Applies gamma and exposure correction";
            e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.ToneMapping;

            this.i_HelpTopicId = 21;
        }

        /// <summary>
        /// These are private and have no setter in this class. They hold the constant inputs that
        /// Render hands to the shader, for example vignette amount 0 and radius 1.
        /// </summary>
        private double d_BlueShift;
        private double d_Defog;
        private double d_DirectionX = 0.5;
        private double d_DirectionY = 0.5;
        private double d_Exposure = 0.5;
        private double d_Gamma = 1;
        private double d_VignetteAmount;
        private double d_VignetteRadius = 1;

        [EffectParameter(0, -1, 1, 0.5, EffectParameterDisplayOpts.None, "Exposure", null)]
        public double Exposure
        {
            get { return d_Exposure; }
            set 
            {
                // The range is -1 to 1 inclusive. An out-of-range value throws and leaves the
                // stored exposure, the notification and the image untouched.
                if (value < -1.0 || value > 1.0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                else
                {
                    d_Exposure = value;
                    OnPropertyChanged("Exposure");
                    Update();
                }
            }
        }

        [EffectParameter(0, 0.5, 2, 1, EffectParameterDisplayOpts.None, "Gamma", null)]
        public double Gamma
        {
            get { return d_Gamma; }
            set
            {
                // Accepts 0.5 through 2 inclusive, so 0.4 would throw.
                if (value < 0.5 || value > 2)
                {
                    throw new ArgumentOutOfRangeException();
                }
                else
                {
                    d_Gamma = value;
                    OnPropertyChanged("Gamma");
                    Update();
                }
            }
        }



        public override void Init(PixBitmap original, PixBitmap previewDest)
        {
            InitShader<Shaders.ToneMappingEffect>(original);
        }

        public override void Render(PixBitmap dest)
        {
            // Needs Init first, because the as-cast returns null for any other shader held in
            // m_Effect.
            var eff = m_Effect as Shaders.ToneMappingEffect;
            eff.BlueShift = d_BlueShift;
            eff.Defog = d_Defog;
            eff.Exposure = d_Exposure;
            eff.Gamma = d_Gamma;
            eff.VignetteAmount = d_VignetteAmount;
            eff.VignetteCenter = new Point(d_DirectionX, d_DirectionY);
            eff.VignetteRadius = d_VignetteRadius;

            RenderWithShader(dest);
        }
    }
}
