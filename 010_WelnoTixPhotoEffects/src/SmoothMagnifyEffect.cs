/*
 * Magnifies a round area of the photo through a GPU shader. The center is held in 0..1 coordinates
 * and has no EffectParameter attribute, while the radii and magnification are user parameters.
 * Render copies all values into the shader created in Init and also passes the image's
 * width-to-height ratio.
 */
using System;
using WelnoTix.Imaging;
using System.Windows;

namespace WelnoTix.PhotoEffects
{
    public class SmoothMagnifyEffect : PhotoEffect
    {
        /// <summary>
        /// The center is given as 0..1 fractions of the image width and height, so 0.5, 0.5 is the
        /// middle.
        /// </summary>
        double d_CenterX = 0.5;
        double d_CenterY = 0.5;
        double d_OuterRadius = 0.75;
        double d_Magnification = 2;
        double d_InnerRadius = 0.5;

        public SmoothMagnifyEffect()
        {
            s_EffectName = "Magnifying Glass";
            s_EffectDescription = "Look through a magnifying glass";
            e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.SmoothMagnify;
            i_HelpTopicId = 16;
        }

        public double CenterX
        {
            get { return d_CenterX; }
            set
            {
                if (value < 0 || value > 1) throw new ArgumentOutOfRangeException();
                d_CenterX = value;
                OnPropertyChanged("CenterX");
                Update();
            }
        }

        public double CenterY
        {
            get { return d_CenterY; }
            set
            {
                if (value < 0 || value > 1) throw new ArgumentOutOfRangeException();
                d_CenterY = value;
                OnPropertyChanged("CenterY");
                Update();
            }
        }

        [EffectParameter(0, 0.0, 1.0, 0.75, EffectParameterDisplayOpts.None, "Outer Radius", null)]
        public double OuterRadius
        {
            get { return d_OuterRadius; }
            set
            {
                // Each radius is checked only against 0..1, not against the other radius.
                if (value < 0 || value > 1) throw new ArgumentOutOfRangeException();
                d_OuterRadius = value;
                OnPropertyChanged("OuterRadius");
                Update();
            }
        }

        [EffectParameter(0, 1.0, 5.0, 2.0, EffectParameterDisplayOpts.None, "Magnification", null)]
        public double Magnification
        {
            get { return d_Magnification; }
            set
            {
                // Magnification runs from 1 to 5, with a default of 2.
                if (value < 1 || value > 5) throw new ArgumentOutOfRangeException();
                d_Magnification = value;
                OnPropertyChanged("Magnification");
                Update();
            }
        }

        [EffectParameter(0, 0.0, 1.0, 0.5, EffectParameterDisplayOpts.None, "Inner Radius", null)]
        public double InnerRadius
        {
            get { return d_InnerRadius; }
            set
            {
                if (value < 0 || value > 1) throw new ArgumentOutOfRangeException();
                d_InnerRadius = value;
                OnPropertyChanged("InnerRadius");
                Update();
            }
        }

        override public void Init(PixBitmap original, PixBitmap previewDest)
        {
            this.InitShader<Shaders.SmoothMagnifyEffect>(original);
        }

        override public void Render(PixBitmap dest)
        {
            Shaders.SmoothMagnifyEffect e = m_Effect as Shaders.SmoothMagnifyEffect;
            e.Center = new System.Windows.Point(d_CenterX, d_CenterY);
            e.OuterRadius = d_OuterRadius;
            e.Magnification = d_Magnification;
            e.InnerRadius = d_InnerRadius;
            // Recomputed from the original on every Render. Example: 1600×1200 gives 1.333…
            e.AspectRatio = (double)m_Original.PixelWidth / m_Original.PixelHeight;
            RenderWithShader(dest);
        }
    }
}
