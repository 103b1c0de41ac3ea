/*
 * Applies a two-colour toning shader whose four parameters are held here and pushed into the
 * shader object just before each render. Each setter stores its value, raises a change
 * notification and calls Update, so any accepted change leads to a fresh render. Init must run
 * first, because Render casts m_Effect to the shader type that Init requests and writes to it.
 */
using System;
using System.Windows.Media;
using WelnoTix.Imaging;
using WelnoTix.Shaders;

namespace WelnoTix.PhotoEffects
{
    public class ColorToneEffect : PhotoEffect
    {

        #region "Members"
        /// <summary>
        /// These are the dark and light tone colours, which default to black and white; their
        /// setters accept any colour without checks.
        /// </summary>
        private Color c_DarkColor = Colors.Black;
        private Color c_LightColor = Colors.White;
        /// <summary>
        /// The setters keep both amounts within 0 to 1, and both start at 0.
        /// </summary>
        private double d_Desaturation = 0;
        private double d_Toned = 0;

        #endregion

        #region "Constructors"

        public ColorToneEffect()
        {
            s_EffectName = "Color Veil";
            s_EffectDescription = "Adds ColorTone effect to Image";
            e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.ColorTone;
            i_HelpTopicId = 9;
        }

        #endregion

        #region "Properties"

        [EffectParameterAttribute(0, 0.0D, 0.0D, 0.0D, EffectParameterDisplayOpts.ColorPicker, "Dark Color", "")]
        public Color DarkColor
        {
            get
            {
                return c_DarkColor;
            }
            set
            {
                c_DarkColor = value;
                OnPropertyChanged("DarkColor");
                Update();

            }
        }
        [EffectParameterAttribute(0, 0.0D, 0.0D, 0.0D, EffectParameterDisplayOpts.ColorPicker, "Light Color", "")]
        public Color LightColor
        {
            get
            {
                return c_LightColor;
            }
            set
            {
                c_LightColor = value;
                OnPropertyChanged("LightColor");
                Update();

            }
        }
        [EffectParameterAttribute(0, 0.0D, 1.0D, 0.0D, EffectParameterDisplayOpts.None, "Desaturation", "")]
        public double Desaturation
        {
            get
            {
                return d_Desaturation;
            }
            set
            {
                // A value outside 0 to 1 throws before anything is stored, so the field is
                // unchanged, no notification is raised and no re-render happens.
                if (value < 0 || value > 1)
                    throw new ArgumentOutOfRangeException();
                d_Desaturation = value;
                OnPropertyChanged("Desaturation");
                Update();
            }
        }
        [EffectParameterAttribute(0, 0.0D, 1.0D, 0.0D, EffectParameterDisplayOpts.None, "Toned", "")]
        public double Toned
        {
            get
            {
                return d_Toned;
            }
            set
            {
                if (value < 0 || value > 1)
                    throw new ArgumentOutOfRangeException();
                d_Toned = value;
                OnPropertyChanged("Toned");
                Update();

            }
        }

        #endregion

        #region "Abstracts"
        public override void Init(PixBitmap original, PixBitmap previewDest)
        {
            this.InitShader<WelnoTix.Shaders.ColorToneEffect>(original);
        }

        public override void Render(PixBitmap dest)
        {           
            // The cast uses as, so if m_Effect holds a different type, effect is null and the next
            // line throws a NullReferenceException.
            WelnoTix.Shaders.ColorToneEffect effect = m_Effect as WelnoTix.Shaders.ColorToneEffect;
            effect.Toned = d_Toned;
            effect.Desaturation = d_Desaturation;
            effect.DarkColor = c_DarkColor;
            effect.LightColor = c_LightColor;
            // All four values are set before rendering, so the shader is given one consistent set
            // of parameters.
            RenderWithShader(dest);
        }
        #endregion

    }
}
