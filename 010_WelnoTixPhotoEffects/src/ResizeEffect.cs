/*
 * Holds a target width and height for the Resize effect type. Both are plain integer properties
 * that store any value, including zero or negative, and pass their name to OnPropertyChanged.
 */
using System.Windows;
using System.Windows.Media.Effects;
using System.IO.IsolatedStorage;
using System.Resources;
using System.Windows.Controls;
using WelnoTix.Imaging;

namespace WelnoTix.PhotoEffects
{
    public class ResizeEffect : PhotoEffect
    {
        public ResizeEffect()
        {
            s_EffectName = "ResizeEffect";
            s_EffectDescription = "Adds effect to Image";
            e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.Resize;

            i_HelpTopicId = 29;
        }

        private int i_Width;
        private int i_Height;

        /// <summary>
        /// Neither setter calls Update, so changing the size does not trigger a re-render from
        /// here.
        /// </summary>
        public int Width
        {
            get { return i_Width; }
            set
            {
                i_Width = value;
                OnPropertyChanged("Width");
            }
        }

        public int Height
        {
            get { return i_Height; }
            set
            {
                i_Height = value;
                OnPropertyChanged("Height");
            }
        }
    }
}
