/*
 * Declares a rotation effect with its name, description, flags and help topic, and stores an angle
 * with change notification. It overrides neither Init nor Render, so both come from PhotoEffect.
 */
using System.Windows;
using WelnoTix.Imaging;

namespace WelnoTix.PhotoEffects
{
    public class RotateEffect : PhotoEffect
    {
        double d_RotateAngle;


        public RotateEffect()
        {
            s_EffectName = "RotateEffect";
            s_EffectDescription = "Rotate an Image";
            e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.Rotate;
            i_HelpTopicId = 31;

        }

        public double RotateAngle
        {
            get
            {
                return d_RotateAngle;
            }
            // The angle is stored without a range check and without calling Update.
            set
            {
                d_RotateAngle = value;
                OnPropertyChanged("RotateAngle");
            }
        }
    }

}
