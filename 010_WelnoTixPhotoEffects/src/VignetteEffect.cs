/*
 * Adds a vignette through the same ToneMapping shader and effect type that gamma correction uses,
 * with its own fixed defaults. Only the vignette amount and radius can be changed. Each setter
 * validates, stores, notifies and calls Update. Render, after Init has created the shader, sends
 * all stored values to it. The constructor marks the effect as premium through b_IsPremium.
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
    public class VignetteEffect : PhotoEffect
    {
        public VignetteEffect()
        {
            s_EffectName = "Vignette";
            s_EffectDescription = "Adds a vignette";
            e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.ToneMapping;

            i_HelpTopicId = 20;
            b_IsPremium = true;
        }

        /// <summary>
        /// Fixed inputs are exposure 0.2, gamma 1, blue shift and defog 0, and centre (0.5, 0.5).
        /// Only the last two fields below have setters.
        /// </summary>
        private double d_BlueShift;
        private double d_Defog;
        private double d_DirectionX = 0.5;
        private double d_DirectionY = 0.5;
        private double d_Exposure = 0.2;
        private double d_Gamma = 1;
        private double d_VignetteAmount = -1.0;
        private double d_VignetteRadius = 0.6;

        [EffectParameter(0, -1, 1, -1, EffectParameterDisplayOpts.None, "Vignette", null)]
        public double VignetteAmount
        {
            get { return d_VignetteAmount; }
            set 
            {
                // The range is -1 to 1 inclusive, and the default of -1 sits at its lower bound.
                if (value < -1.0 || value > 1.0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                else
                {
                    d_VignetteAmount = value;
                    OnPropertyChanged("VignetteAmount");
                    Update();
                }
            }
        }

        [EffectParameter(0, 0.4, 1, 0.6, EffectParameterDisplayOpts.None, "Vignette Radius", null)]
        public double VignetteRadius
        {
            get { return d_VignetteRadius; }
            set
            {
                // The range is 0 to 1 inclusive. For example, the default 0.6 is stored, while 1.2
                // throws and keeps the old radius.
                if (value < 0 || value > 1.0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                else
                {
                    d_VignetteRadius = value;
                    OnPropertyChanged("VignetteRadius");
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
            // Requires Init to have run, because the as-cast gives null for any other shader.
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
