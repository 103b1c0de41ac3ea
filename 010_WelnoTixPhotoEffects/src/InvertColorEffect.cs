using WelnoTix.Imaging;

namespace WelnoTix.PhotoEffects
{
    /// <summary>
    /// Inverts colours through a pixel shader; it has no adjustable settings.
    /// </summary>
    public class InvertColorEffect : PhotoEffect
    {
        public InvertColorEffect()
        {
            s_EffectName = "Invert Color";
            s_EffectDescription = "Inverts the colors in the photo.";
            e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.InvertColor;
            i_HelpTopicId = 4;

            // Full strength by default.
            d_DefaultStrength = 1;
        }

        override public void Init(PixBitmap original, PixBitmap previewDest)
        {
            this.InitShader<Shaders.InvertColorEffect>(original);
        }

        override public void Render(PixBitmap dest)
        {
            // The cast result is unused because no shader properties are set.
            Shaders.InvertColorEffect e = m_Effect as Shaders.InvertColorEffect;
            RenderWithShader(dest);
        }
    }
}
