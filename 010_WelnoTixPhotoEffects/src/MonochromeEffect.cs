/*
 * Tints the image with one color through a GPU shader. Init binds the shader to the original, and
 * Render passes the current FilterColor before rendering.
 */
using WelnoTix.Imaging;
using System.Windows.Media;

namespace WelnoTix.PhotoEffects
{
    public class MonochromeEffect : PhotoEffect
    {
        /// <summary>
        /// Defaults to white. The parameter is shown as a color picker, so the attribute's numeric
        /// range values are all zero.
        /// </summary>
        Color c_FilterColor = Colors.White;

        public MonochromeEffect()
        {
            s_EffectName = "Color Tint";
            s_EffectDescription = "Applies a colored tint.";
            e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.Monochrome;
            i_HelpTopicId = 5;
        }

        [EffectParameter(0, 0.0, 0.0, 0.0, EffectParameterDisplayOpts.ColorPicker, "Tint Color", null)]
        public Color FilterColor
        {
            get { return c_FilterColor; }
            set
            {
                // Any color is accepted, with no validation.
                c_FilterColor = value;
                OnPropertyChanged("FilterColor");
                Update();
            }
        }

        override public void Init(PixBitmap original, PixBitmap previewDest)
        {
            this.InitShader<Shaders.MonochromeEffect>(original);
        }

        override public void Render(PixBitmap dest)
        {
            Shaders.MonochromeEffect e = m_Effect as Shaders.MonochromeEffect;
            e.FilterColor = c_FilterColor;
            RenderWithShader(dest);
        }
    }
}
