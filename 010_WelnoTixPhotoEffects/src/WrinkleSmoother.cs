/*
 * Smooths skin by blurring the original with a Gaussian kernel whose radius is the brush strength,
 * rendered through the base class's shader path.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

using WelnoTix.Imaging;

namespace WelnoTix.PhotoEffects
{
    public class WrinkleSmoother : PhotoEffect
    {
        #region Members
        /// <summary>
        /// Both values start at 10, which are the defaults given in their parameter attributes.
        /// </summary>
        private double d_Size=10;
        private double d_Strength = 10; 
        #endregion
        #region Constructors
        public WrinkleSmoother()
        {
            s_EffectName = "Smooth Wrinkles";
            s_EffectDescription = "Look younger in an instant.";
            e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.WrinkleSmoother;
        } 
        #endregion

        #region Properties
        [EffectParameter(0, 4.0D, 1024D, 10.0D, EffectParameterDisplayOpts.None, "Brush Size", "")]
        public double BrushSize
        {
            get
            {
                return d_Size;
            }
            set
            {
                // Setting BrushSize raises a change notification but does not call Update, so
                // setting it alone does not start a new render.
                d_Size = value;
                OnPropertyChanged("BrushSize");
            }
        }
        [EffectParameter(0, 3.0D, 30D, 10.0D, EffectParameterDisplayOpts.None, "Brush Strength", "")]
        public double BrushStrength
        {
            get
            {
                return d_Strength;
            }
            set
            {

                // There is no range check here, so the value goes straight to the blur radius on
                // the next Render.
                d_Strength = value;
                OnPropertyChanged("BrushStrength");
                Update();
            }
        } 
        #endregion

        #region Abstracts
        public override void Init(PixBitmap original, PixBitmap previewDest)
        {
            this.InitShader<BlurEffect>(original);
        }

        public override void Render(PixBitmap dest)
        {
            // Expects the BlurEffect that Init requested; the as cast yields null for any other
            // type.
            BlurEffect effect = m_Effect as BlurEffect;

            // The kernel and radius are reapplied on every render, so a change in strength takes
            // effect.
            effect.KernelType=KernelType.Gaussian;
            effect.Radius = d_Strength;
            RenderWithShader(dest);
        } 
        #endregion


    }
}
