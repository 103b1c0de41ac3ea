/*
 * Wraps a cartoon-style toon shader whose only parameter, Levels, is kept between 3 and 15 and is
 * copied into the shader on each render.
 */
using System;
using System.Windows.Media.Effects;

using WelnoTix.Imaging;
using WelnoTix.Shaders;

namespace WelnoTix.PhotoEffects
{
    public class ToonShaderEffect : PhotoEffect
    {
        #region "Members"
        /// <summary>
        /// Levels starts at 7.5, which is the default in the parameter attribute.
        /// </summary>
        private double d_Levels = 7.5;

        #endregion

        #region "Constructors"
        public ToonShaderEffect()
        {
            s_EffectName = "Toon Shader";
            s_EffectDescription = "Shades in cartoon like shades of color";
            e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.ToonShader;
            i_HelpTopicId = 22;
        }
        #endregion

        #region "Properties"
        [EffectParameter(0, 3.0D, 15.0D, 7.5D, EffectParameterDisplayOpts.None, "Levels", "")]
        public double Levels
        {
            get
            {
                return d_Levels;
            }
            set
            {
                // An out-of-range value throws before the field changes, so no notification or
                // re-render happens.
                if (value < 3 || value > 15)
                    throw new ArgumentOutOfRangeException();
                d_Levels = value;
                OnPropertyChanged("Levels");
                Update();
            }
        }
        #endregion

        #region "Abstracts"
        public override void Init(PixBitmap original, PixBitmap previewDest)
        {
            // Requests the shader type that Render later expects to find in m_Effect, so Init must
            // run before Render.
            this.InitShader<WelnoTix.Shaders.ToonShaderEffect>(original);
        }

        public override void Render(PixBitmap dest)
        {
            // If m_Effect is not this shader type, as yields null and setting Levels throws.
            WelnoTix.Shaders.ToonShaderEffect effect = m_Effect as WelnoTix.Shaders.ToonShaderEffect;
            effect.Levels = d_Levels;
            RenderWithShader(dest);

        }
        #endregion
    }
}
