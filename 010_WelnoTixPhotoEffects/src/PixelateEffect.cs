/*
 * Pixelates the image through a GPU shader. Init binds the shader, runs the base Init, then sets a
 * starting block count from the image width. Render turns that count into block counts for both
 * axes.
 */
using System;
using WelnoTix.Imaging;

namespace WelnoTix.PhotoEffects
{
    public class PixelateEffect : PhotoEffect
    {
        int i_PixelCount = 40;

        public PixelateEffect()
        {
            s_EffectName = "Block-out";
            s_EffectDescription = "Digital pixelate effect.";
            e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.Pixelate;
            i_HelpTopicId = 8;
        }

        [EffectParameter(0, 10.0, 250.0, 40.0, EffectParameterDisplayOpts.None, "Block Count", null)]
        public int PixelCount
        {
            get { return i_PixelCount; }
            set
            {
                // Accepts 5..250. Init clamps to the same bounds, so its assignment never throws.
                if ((value < 5) || (value > 250))
                {
                    throw new ArgumentOutOfRangeException("");
                }
                i_PixelCount = value;
                OnPropertyChanged("PixelCount");
                Update();
            }
        }

        override public void Init(PixBitmap original, PixBitmap previewDest)
        {
            // We will set the appropriate number of pixel count based upon the image size rather then be uniform at 16x16

            this.InitShader<Shaders.PixelateEffect>(original);
            base.Init(original, previewDest);

            // Example: a width of 1600 gives 100 blocks, 4000 gives 250 after clamping, and 64
            // gives 4, which is raised to 5.
            int pixelCount = m_Original.PixelWidth / 16;
            if (pixelCount > 250) 
                pixelCount = 250;
            if (pixelCount < 5)
                pixelCount = 5;
            // Goes through the property, so the change is announced and Update is called.
            PixelCount = pixelCount;
        }

        override public void Render(PixBitmap dest)
        {
            Shaders.PixelateEffect e = m_Effect as Shaders.PixelateEffect;
            double ar = (double)m_Original.PixelWidth / m_Original.PixelHeight;
            // The vertical count is PixelCount, and the horizontal count is scaled by the aspect
            // ratio and truncated. Example: 100 on a 1600×1200 image gives Size(133, 100).
            e.PixelCounts = new System.Windows.Size((int)(i_PixelCount * ar), i_PixelCount);
            e.BrickOffset = 0.0;
            RenderWithShader(dest);
        }
    }
}
