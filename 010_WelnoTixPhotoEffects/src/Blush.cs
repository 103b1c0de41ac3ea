/*
 * Tints an image with a two-colour gradient through the ColorTone shader. Init sets a default
 * gradient and creates the shader from the original bitmap. Render then passes the brush's first
 * two stops to the shader as its light and dark colours, with desaturation 0 and toning 0.1,
 * before rendering. Init must run before Render, because Render reads m_Brush and the shader that
 * Init requested.
 */
using System.Windows;
using System.IO.IsolatedStorage;
using System.Resources;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media;
using WelnoTix.Imaging;
using WelnoTix.Shaders;

namespace WelnoTix.PhotoEffects
{
    public class Blush : PhotoEffect
    {
        private double d_Size = 10;
        /// <summary>
        /// Gradient whose first two stops become the shader's light and dark colours; it is null
        /// until Init runs or BrushColor is set.
        /// </summary>
        private GradientBrush m_Brush;

        public Blush()
        {
            s_EffectName = "Blush";
            s_EffectDescription = "Add a soft glowy finishing touch.";

            e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.Blush;
        }

        [EffectParameter(0, 4, 1024, 10, EffectParameterDisplayOpts.None, "Brush Size", "")]
        public double BrushSize
        {

            get { return d_Size; }
            set
            {
                d_Size = value;
                OnPropertyChanged("BrushSize");
            }
        }

        [EffectParameter(0, 0, 0, 0, EffectParameterDisplayOpts.ColorPicker, "Color", "")]
        public GradientBrush BrushColor
        {
            get { return m_Brush; }
            set
            {
                m_Brush = value;
                OnPropertyChanged("BrushColor");
                Update();
            }
        }


        private double d_Strength = 0.3;
        [EffectParameter(1, 0.1, 0.8, 0.3, EffectParameterDisplayOpts.None, "Brush Srtength", "")]
        public double BrushStrength
        {

            get { return d_Strength; }
            set
            {
                d_Strength = value;
                OnPropertyChanged("BrushStrength");
                Update();
            }
        }


        public override void Init(PixBitmap original, PixBitmap previewDest)
        {
            // Replaces any brush set earlier through BrushColor, so a colour chosen before Init is
            // lost.
            m_Brush = new LinearGradientBrush(ColorBgra.ParseColor("#FFFECBCA"), ColorBgra.ParseColor("#FFF0B9C0"), 90);
            InitShader<Shaders.ColorToneEffect>(original);
        }

        public override void Render(PixBitmap dest)
        {
            // The as-cast yields null if m_Effect is not the ColorToneEffect that Init requested,
            // and the next line then throws.
            var eff = m_Effect as Shaders.ColorToneEffect;
            eff.LightColor = m_Brush.GradientStops[0].Color;
            eff.DarkColor = m_Brush.GradientStops[1].Color;
            eff.Desaturation = 0;
            eff.Toned = 0.1;
            RenderWithShader(dest);
        }
    }
}
