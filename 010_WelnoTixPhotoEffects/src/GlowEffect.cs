/*
 * Defines the metadata of the effect shown as Studio Lights: its name, description,
 * brushable-overlay flag, effect type and help topic 15, all stored in fields of PhotoEffect.
 */
using System.Windows.Media.Effects;

using WelnoTix.Imaging;

namespace WelnoTix.PhotoEffects
{
    public class GlowEffect : PhotoEffect
    {
        #region "Constructors"
        public GlowEffect()
        {
            s_EffectName = "Studio Lights";
            s_EffectDescription = "Adds effect to Image";
            e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.Glow;
            i_HelpTopicId = 15;
        }
        #endregion

        #region "Abstracts"
        public override void Render(PixBitmap dest)
        {
        }
        #endregion
    }

    
}
