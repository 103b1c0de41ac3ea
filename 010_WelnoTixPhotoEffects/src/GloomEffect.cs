/*
 * Exposes a gloom shader through four parameters, each from 0 to 1: two for the base image and two
 * for the gloom layer. Each setter validates, stores, notifies and calls Update. Render then
 * copies all four fields into the shader held in m_Effect and renders through it, so Init has to
 * run before Render.
 */
using System;

using WelnoTix.Imaging;
using WelnoTix.Shaders;

namespace WelnoTix.PhotoEffects
{
    public class GloomEffect : PhotoEffect
    {

        #region "Members"
        /// <summary>
        /// The base and gloom settings all start at 0.5, which is the default listed in each
        /// parameter attribute.
        /// </summary>
        private double d_BaseIntensity = 0.5;
        private double d_BaseSaturation = 0.5;

        private double d_GloomIntensity = 0.5;
        private double d_GloomSaturation = 0.5;

        #endregion

        #region "Constructors"
        public GloomEffect()
        {
            s_EffectName = "Gloom";
            s_EffectDescription = "Adds gloom effect to Image";
            e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.Gloom;
            i_HelpTopicId = 14;
        }
        #endregion

        #region "Properties"
        [EffectParameter(0, 0.0D, 1.0D, 0.5D, EffectParameterDisplayOpts.None, "Base Intensity", "")]
        public double BaseIntensity
        {
            get
            {
                return d_BaseIntensity;
            }
            set
            {
                // A value outside 0 to 1 is rejected before it is stored, so a failed set neither
                // notifies nor re-renders; the other three setters follow the same rule.
                if (value < 0 || value > 1)
                    throw new ArgumentOutOfRangeException();
                d_BaseIntensity = value;
                OnPropertyChanged("BaseIntensity");
                Update();
            }
        }
        [EffectParameter(0, 0.0D, 1.0D, 0.5D, EffectParameterDisplayOpts.None, "Base Saturation", "")]
        public double BaseSaturation
        {
            get
            {
                return d_BaseSaturation;
            }
            set
            {
                if (value < 0 || value > 1)
                    throw new ArgumentOutOfRangeException();
                d_BaseSaturation = value;
                OnPropertyChanged("BaseSaturation");
                Update();
            }
        }
        [EffectParameter(0, 0.0D, 1.0D, 0.5D, EffectParameterDisplayOpts.None, "Gloom Intensity", "")]
        public double GloomIntensity
        {
            get
            {
                return d_GloomIntensity;
            }
            set
            {
                if (value < 0 || value > 1)
                    throw new ArgumentOutOfRangeException();

                d_GloomIntensity = value;
                OnPropertyChanged("GloomIntensity");
                Update();
            }
        }
        [EffectParameter(0, 0.0D, 1.0D, 0.5D, EffectParameterDisplayOpts.None, "Gloom Saturation", "")]
        public double GloomSaturation
        {
            get
            {
                return d_GloomSaturation;
            }
            set
            {
                if (value < 0 || value > 1)
                    throw new ArgumentOutOfRangeException();

                d_GloomSaturation = value;
                OnPropertyChanged("GloomSaturation");
                Update();
            }
        }
        #endregion

        #region "Abstracts"
        /// <summary>
        /// Requests the gloom shader type that Render later expects to find in m_Effect.
        /// </summary>
        public override void Init(PixBitmap original, PixBitmap previewDest)
        {
            this.InitShader<WelnoTix.Shaders.GloomEffect>(original);
        }

        public override void Render(PixBitmap dest)
        {
            // m_Effect is cast with as, so a shader of any other type gives null here and the
            // assignments below throw.
            WelnoTix.Shaders.GloomEffect effect = m_Effect as WelnoTix.Shaders.GloomEffect;
            // Render reads the backing fields, not the properties, so it always uses the last
            // values that passed validation.
            effect.GloomIntensity = d_GloomIntensity;
            effect.GloomSaturation = d_GloomSaturation;
            effect.BaseSaturation = d_BaseSaturation;
            effect.BaseIntensity = d_BaseIntensity;
            RenderWithShader(dest);

        }
        #endregion
    }
}
