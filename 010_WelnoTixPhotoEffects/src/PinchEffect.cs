/*
 * Distorts the image with the Pinch shader, controlled by a centre, aspect ratio, radius and
 * strength. Each setter validates an inclusive range. Only on success does it store the value,
 * pass its property name to OnPropertyChanged and call Update, so a rejected value changes
 * nothing. Render copies the stored values into the shader, combining the two centre coordinates
 * into one Point. Init must first have created that shader from the original bitmap.
 */
using System;
using System.Windows;
using System.IO.IsolatedStorage;
using System.Resources;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using WelnoTix.Imaging;
using WelnoTix.Shaders;

namespace WelnoTix.PhotoEffects
{ 
    public class PinchEffect : PhotoEffect
    {
        /// <summary>
        /// The effect starts at centre (0, 0), with aspect ratio 0.5, radius 0.5 and strength 0.5;
        /// these match the last numeric argument of each attribute below.
        /// </summary>
        private double d_DirectionX = 0;
        private double d_DirectionY = 0;
        private double d_AspectRatio = 0.5;
        private double d_Radius = 0.5;
        private double d_Strength = 0.5;

        public PinchEffect()
        {
            s_EffectName = "Pinch Effect";
            s_EffectDescription = "Add Pinch Effect to Image";
            e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.Pinch;

            i_HelpTopicId = 27;
        }

        [EffectParameter(0, -1, 1, 0, EffectParameterDisplayOpts.None, "Center x", "")]
        public double DirectionX
        {
            get { return d_DirectionX; }
            set 
            {
                // Both centre coordinates accept -1 to 1, so the centre can lie anywhere in the 2
                // by 2 square around (0, 0).
                if (value < -1.0 || value > 1.0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                else
                {
                    d_DirectionX = value;
                    OnPropertyChanged("DirectionX");
                    Update();
                }
            }
        }

        [EffectParameter(0, -1, 1, 0, EffectParameterDisplayOpts.None, "Center y", "")]
        public double DirectionY
        {
            get { return d_DirectionY; }
            set
            {
                if (value < -1.0 || value > 1.0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                else
                {
                    d_DirectionY = value;
                    OnPropertyChanged("DirectionY");
                    Update();
                }
            }
        }


        [EffectParameter(0, 0, 2, 0.5, EffectParameterDisplayOpts.None, "Aspect Ratio", "")]
        public double AspectRatio
        {
            get { return d_AspectRatio; }
            set
            {
                // Accepts 0 through 2 inclusive, and 0 itself is allowed.
                if (value < 0 || value > 2.0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                else
                {
                    d_AspectRatio = value;
                    OnPropertyChanged("AspectRatio");
                    Update();
                }
            }
        }

        [EffectParameter(0, 0, 1, 0.5, EffectParameterDisplayOpts.None, "Radius", "")]
        public double Radius
        {
            get { return d_Radius; }
            set
            {
                // Radius is limited to 0 through 1, which is half the upper bound of aspect ratio
                // and strength.
                if (value < 0 || value > 1.0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                else
                {
                    d_Radius = value;
                    OnPropertyChanged("Radius");
                    Update();
                }
            }
        }


        [EffectParameter(0, 0, 2, 0.5, EffectParameterDisplayOpts.None, "Strength", "")]
        public double Strength
        {
            get { return d_Strength; }
            set
            {
                // The range is 0 to 2 inclusive. For example, 2.0 is kept, while 2.5 throws and
                // Strength keeps its previous value.
                if (value < 0 || value > 2.0)
                {
                    throw new ArgumentOutOfRangeException();
                }
                else
                {
                    d_Strength = value;
                    OnPropertyChanged("Strength");
                    Update();
                }
            }
        }

        public override void Init(PixBitmap original, PixBitmap previewDest)
        {
            InitShader<Shaders.PinchEffect>(original);
        }

        public override void Render(PixBitmap dest)
        {
            // The next line throws if Init has not run or if m_Effect holds another shader type,
            // because the as-cast then gives null.
            var eff = m_Effect as Shaders.PinchEffect;
            eff.AspectRatio = d_AspectRatio;
            // The shader takes the centre as one Point built from DirectionX and DirectionY, for
            // example (0.2, -0.4).
            eff.Center = new Point(d_DirectionX, d_DirectionY);
            eff.Radius = d_Radius;
            eff.Strength = d_Strength;
            
            RenderWithShader(dest);
        }
    }
}
