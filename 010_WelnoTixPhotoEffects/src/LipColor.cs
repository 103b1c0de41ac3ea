/*
 * Applies a lip color through the same tone shader used for hair. Init sets a gradient whose two
 * stops share one color and binds the shader. Render passes both stops as the light and dark tones
 * and uses BrushStrength as the toning amount.
 */
using System.Windows.Media;
using WelnoTix.Imaging;

namespace WelnoTix.PhotoEffects
{
    public class LipColor : PhotoEffect
    {
        double d_Size = 10;
        double d_Strength = 0.10;

        GradientBrush m_Brush;

        public LipColor()
        {
            s_EffectName = "Lip Color";
            s_EffectDescription = "Choose a shade from classic to dare-not!";
            e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.LipColor;
        }

        [EffectParameter(0, 4.0, 1024.0, 10.0, EffectParameterDisplayOpts.None, "Brush Size", "")]
        public double BrushSize
        {
            get { return d_Size; }
            set
            {
                // Stored and announced, but no Update call follows, unlike the other setters.
                d_Size = value;
                OnPropertyChanged("BrushSize");
            }
        }

        [EffectParameter(0, 0.0, 0.0, 0.0, EffectParameterDisplayOpts.ColorPicker, "BrushColor", "")]
        public GradientBrush BrushColor
        {
            get { return m_Brush; }
            set
            {
                // Render reads stops 0 and 1, so a replacement brush needs at least two stops.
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
                // No range check is made: the attribute lists 0.1..0.8, but any double is stored
                // and passed on as Toned.
                d_Strength = value;
                OnPropertyChanged("BrushStrength");
                Update();
            }
        }

        override public void Init(PixBitmap original, PixBitmap previewDest)
        {
            // Both stops use the same color, which gives one flat tone. This runs on every Init
            // and replaces any earlier brush.
            m_Brush = new LinearGradientBrush(ColorBgra.ParseColor("#FFEA3B41"), ColorBgra.ParseColor("#FFEA3B41"), 90);
            this.InitShader<Shaders.ColorToneEffect>(original);
        }

        override public void Render(PixBitmap dest)
        {
            Shaders.ColorToneEffect e = m_Effect as Shaders.ColorToneEffect;
            e.LightColor = m_Brush.GradientStops[0].Color;
            e.DarkColor = m_Brush.GradientStops[1].Color;
            e.Desaturation = 0;
            // Example: the field default 0.10 gives Toned = 0.1.
            e.Toned = d_Strength;
            RenderWithShader(dest);
        }
    }
}
