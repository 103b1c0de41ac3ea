/*
 * Configures an old-film shader as a premium photo effect, with noise, scratch and frame values
 * held in fields between edits and renders. Each setter rejects values outside 0..1, stores the
 * value, raises a change notification and calls Update. Init requests a Shaders.OldMovie built
 * from the original. Render copies the three fields onto that shader before calling
 * RenderWithShader.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WelnoTix.Imaging;

namespace WelnoTix.PhotoEffects
{
	public class OldMovie:PhotoEffect
	{
		/// <summary>
		/// Noise starts at 0, whereas scratch and frame start at 0.5.
		/// </summary>
		double d_NoiseAmount;
        double d_ScratchAmount = 0.5;
        double d_Frame = 0.5;
		public OldMovie()
		{
			s_EffectName = "Old Movie";
			s_EffectDescription = "Make it look like it's from an old film";
			e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.OldMovie;
            i_HelpTopicId = 17;
			b_IsPremium = true;
		}

		public double NoiseAmount
		{
			get
			{
				return d_NoiseAmount;
			}
			set
			{
				if(value < 0 || value >1)
				{
					throw new ArgumentOutOfRangeException();
				}
				d_NoiseAmount = value;
				OnPropertyChanged("NoiseAmount");
				Update();
			}
		}
        [EffectParameter(0, 0, 1, 0.5, EffectParameterDisplayOpts.None, "Scratch Amount", null)]
        public double ScratchAmount
        {
            get
            {
                return d_ScratchAmount;
            }
            set
            {
                if (value < 0 || value > 1)
                {
                    throw new ArgumentOutOfRangeException();
                }
                d_ScratchAmount = value;
                OnPropertyChanged("ScratchAmount");
                Update();
            }
        }
        /// <summary>
        /// The value shown to the user as Randomness is stored in d_Frame and sent to the shader's
        /// Frame property.
        /// </summary>
        [EffectParameter(0, 0, 1, 0.5, EffectParameterDisplayOpts.None, "Randomness", null)]
        public double Frame
        {
            get
            {
                return d_Frame;
            }
            set
            {
                if (value < 0 || value > 1)
                {
                    throw new ArgumentOutOfRangeException();
                }
                d_Frame = value;
                OnPropertyChanged("Frame");
                Update();
            }
        }

		public override void Init(PixBitmap original, PixBitmap previewDest)
		{
			InitShader<Shaders.OldMovie>(original);
		}
		public override void Render(PixBitmap dest)
		{
			// If Init has not placed a Shaders.OldMovie in m_Effect, this cast gives null and the
			// first assignment throws NullReferenceException.
			Shaders.OldMovie shader = m_Effect as Shaders.OldMovie;
			shader.Frame = d_Frame;
			shader.NoiseAmount = d_NoiseAmount;
			shader.ScratchAmount = d_ScratchAmount;
			RenderWithShader(dest);
		}
	}
}
