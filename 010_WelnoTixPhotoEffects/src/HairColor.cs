/*
 * Tints the photo through a two-color tone shader. Init replaces the brush with a default two-stop
 * gradient and binds the shader. Render maps stop 0 to the light tone and stop 1 to the dark tone,
 * with no desaturation and full toning.
 */
using System.Windows.Media;
using WelnoTix.Imaging;

namespace WelnoTix.PhotoEffects
{
    public class HairColor : PhotoEffect
    {
        double d_Size = 10;
        double d_Strength = 0.10;
        GradientBrush m_Brush;

        public HairColor()
        {
            s_EffectName = "Hair Color";
            s_EffectDescription = "Add highlights or try on new locks.";
            e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.HairColor;
        }

        [EffectParameter(0, 4.0, 1024.0, 10.0, EffectParameterDisplayOpts.None, "Brush Size", "")]
        public double BrushSize
        {
            get { return d_Size; }
            set
            {
                // Stored and announced, but no Update call follows.
                d_Size = value;
                OnPropertyChanged("BrushSize");
            }
        }

        [EffectParameter(0, 0.0, 0.0, 0.0, EffectParameterDisplayOpts.ColorPicker, "ColorBrush", "")]
        public GradientBrush BrushColor
        {
            get { return m_Brush; }
            // Any brush assigned here needs at least two gradient stops, because Render indexes
            // stops 0 and 1.
            set
            {
                m_Brush = value;
                OnPropertyChanged("BrushColor");
                Update();
            }
        }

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

        override public void Init(PixBitmap original, PixBitmap previewDest)
        {
            // This runs on every Init, so a brush set earlier is replaced by this default.
            m_Brush = new LinearGradientBrush(ColorBgra.ParseColor("#FFFFFFFF"), ColorBgra.ParseColor("#FFB5361C"), 90);
            this.InitShader<Shaders.ColorToneEffect>(original);
        }

        override public void Render(PixBitmap dest)
        {
            Shaders.ColorToneEffect e = m_Effect as Shaders.ColorToneEffect;
            // Stop order matters: the first stop becomes the light color and the second the dark
            // color.
            e.LightColor = m_Brush.GradientStops[0].Color;
            e.DarkColor = m_Brush.GradientStops[1].Color;
            e.Desaturation = 0;
            e.Toned = 1;
            RenderWithShader(dest);
        }
    }
}
