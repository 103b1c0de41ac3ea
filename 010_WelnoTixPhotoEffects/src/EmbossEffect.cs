/*
 * Wraps an emboss shader with a single depth parameter. Amount is limited to 1 to 20 and is pushed
 * into the shader on each render, together with a width derived from the image.
 */
using System;
using System.Windows.Media.Effects;

using WelnoTix.Imaging;
using WelnoTix.Shaders;

namespace WelnoTix.PhotoEffects
{
    public class EmbossEffect : PhotoEffect
    {

        #region "Members"
        private double d_Amount = 7;

        #endregion

        #region "Constructors"
        public EmbossEffect()
        {
            s_EffectName = "Emboss";
            s_EffectDescription = "3D plate embossed effect";
            e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.Emboss;
            i_HelpTopicId = 9;
            // For this effect the base strength default is set to 0.5.
            d_DefaultStrength = 0.5;
        }
        #endregion

        #region "Properties"
        [EffectParameter(0, 1.0D, 20.0D, 7.0D, EffectParameterDisplayOpts.None, "Emboss Depth", null)]
        public double Amount
        {
            get
            {
                return d_Amount;
            }
            set
            {
                // The 1 to 20 range matches the parameter attribute; an out-of-range value throws
                // and leaves the depth unchanged.
                if (value < 1 || value > 20)
                    throw new ArgumentOutOfRangeException();
                d_Amount = value;
                OnPropertyChanged("Amount");
                Update();
            }
        }
        #endregion

        #region "Abstracts"
        public override void Init(PixBitmap original, PixBitmap previewDest)
        {
            this.InitShader<EmbossedEffect>(original);
        }

        public override void Render(PixBitmap dest)
        {
            EmbossedEffect effect = m_Effect as EmbossedEffect;
            // This is two pixels expressed as a fraction of the image width; for example, a
            // 1000-pixel-wide original gives 0.002.
            effect.Width = 2.0 / m_Original.Width;
            effect.Amount = d_Amount;
            RenderWithShader(dest);

        }
        #endregion
    }
}
