/*
 * Paint-bucket control whose colour is tinted by the HSBEffect shader set as Murky's Effect, and
 * which changes size when hovered. Hue, Saturation and Brightness hold no state of their own: each
 * getter reads the shader and each setter writes it after a range check. The mouse handlers find a
 * ScaleTransform within LayoutRoot's render transform and change its scale, or install a new one
 * when none is found.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WelnoTix.Base;
using WelnoTix.Shaders;

namespace WelnoTix.UIControls
{
    public partial class PaintBucketCtrl : UserControl
    {
        public PaintBucketCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Valid range is 0 to 359 inclusive; a value outside it throws before the shader is
        /// touched, so the shader keeps its old hue.
        /// </summary>
        public double Hue
        {
            get
            {
                HSBEffect shader = Murky.Effect as HSBEffect;
                return shader.Hue;
            }
            set
            {
                if (value > 359 || value < 0)
                {
                    throw new ArgumentOutOfRangeException("");
                }
                HSBEffect shader = Murky.Effect as HSBEffect;
                shader.Hue = value;
            }
        }

        /// <summary>
        /// Valid range is 0 to 10 inclusive; out-of-range values throw and leave the shader
        /// unchanged.
        /// </summary>
        public double Saturation
        {
            get
            {
                HSBEffect shader = Murky.Effect as HSBEffect;
                return shader.Saturation;
            }
            set
            {
                if (value > 10 || value < 0)
                {
                    throw new ArgumentOutOfRangeException("");
                }
                HSBEffect shader = Murky.Effect as HSBEffect;
                shader.Saturation = value;
            }
        }

        /// <summary>
        /// Same 0 to 10 inclusive range and throwing rule as Saturation.
        /// </summary>
        public double Brightness
        {
            get
            {
                HSBEffect shader = Murky.Effect as HSBEffect;
                return shader.Brightness;
            }
            set
            {
                if (value > 10 || value < 0)
                {
                    throw new ArgumentOutOfRangeException("");
                }
                HSBEffect shader = Murky.Effect as HSBEffect;
                shader.Brightness = value;
            }
        }

        /// <summary>
        /// Scales to 0.6 with centre (0.5, 1.0) when a ScaleTransform already exists; otherwise it
        /// installs a new one at scale 1, so a hover with no transform yet shows the control at
        /// full size.
        /// </summary>
        void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            ScaleTransform st = Utils.GetTransform<ScaleTransform>(LayoutRoot.RenderTransform);
            if (st != null)
            {
                st.ScaleX
                    = st.ScaleY = 0.6;
                st.CenterX = 0.5;
                st.CenterY = 1.0;
            }
            else
            {
                this.LayoutRoot.RenderTransform = new ScaleTransform(1, 1, 0.5, 1);
            }
        }

        /// <summary>
        /// Returns to scale 0.5 with the same centre; when no ScaleTransform exists it creates one
        /// at 0.5, the same result a new transform from MouseEnter would be reduced to.
        /// </summary>
        void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            ScaleTransform st = Utils.GetTransform<ScaleTransform>(LayoutRoot.RenderTransform);
            if (st != null)
            {
                st.ScaleX
                    = st.ScaleY = 0.5;
                st.CenterX = 0.5;
                st.CenterY = 1.0;
            }
            else
            {
                this.LayoutRoot.RenderTransform = new ScaleTransform(0.5, 0.5, 0.5, 1);
            }
        }
    }
}
