/*
 * Recolours an image region with the ColorTone shader, using a two-colour gradient as its light
 * and dark colours. Init sets a default gradient and creates the shader. The BrushColor and
 * BrushStrength setters store their value and call Update. Render passes the gradient's first two
 * stops, BrushStrength as desaturation and full toning of 1.0 to the shader.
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
    public class EyeColor : PhotoEffect
    {
        private double d_Size = 10;
        private GradientBrush m_Brush;

        public EyeColor()
        {
            s_EffectName = "Eye Color";
            s_EffectDescription = "Turn your eyes Blue, Green, Hazel... ";
            
            e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.EyeColor;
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

        [EffectParameter(0, 0, 0, 0, EffectParameterDisplayOpts.ColorPicker , "BrushColor", "")]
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


        /// <summary>
        /// Has no initializer, so it stays 0 until BrushStrength is set, and Render then passes 0
        /// as the desaturation.
        /// </summary>
        private double d_Strength;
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
            // Overwrites any brush set before Init. Render reads stop 0 as the light colour and
            // stop 1 as the dark one.
            m_Brush = new LinearGradientBrush(ColorBgra.ParseColor("#FFFFFFFF"), ColorBgra.ParseColor("#FF2A546A"), 90);
            InitShader<Shaders.ColorToneEffect>(original);
        }

        public override void Render(PixBitmap dest)
        {
            // Init must have run first. Otherwise m_Brush is null, and the as-cast gives null if
            // m_Effect holds another shader type.
            var eff = m_Effect as Shaders.ColorToneEffect;
            eff.LightColor = m_Brush.GradientStops[0].Color;
            eff.DarkColor = m_Brush.GradientStops[1].Color;
            eff.Desaturation = d_Strength;
            eff.Toned = 1.0;
            RenderWithShader(dest);
        }
    }
}
