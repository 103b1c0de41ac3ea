/*
 * Drives a light-streak shader as a premium photo effect whose direction, threshold, scale and
 * attenuation fields persist between edits and renders. Setters reject values outside their
 * ranges, store the value, raise a change notification and call Update. Init asks the base class
 * for a Shaders.LightStreakEffect from the original. Render converts and copies the fields onto
 * it, adds the original's pixel size, and calls RenderWithShader.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using WelnoTix.Imaging; 

namespace WelnoTix.PhotoEffects
{
	public class LightStreakEffect:PhotoEffect
	{
		/// <summary>
		/// Direction starts at 0 degrees, while the other three values start at 0.5.
		/// </summary>
		double d_Direction;
        double d_Threshold = 0.5;
        double d_Scale = 0.5;
        double d_Attenuation = 0.5; 	
		public LightStreakEffect()
		{
			s_EffectName = "Morning Glow";
			s_EffectDescription = "Adds glowing light streaks to bright areas";
			e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.LightStreak;
            i_HelpTopicId = 15 ;
			b_IsPremium = true;
		}
		
		/// <summary>
		/// The setter accepts 0..360 degrees; Render turns them into radians for Math.Sin and Math.Cos.
		/// </summary>
		public double Direction
		{
			get
			{
				return d_Direction;
			}
			set
			{
				if(value < 0 || value > 360)
				{
					throw new ArgumentOutOfRangeException();
				}
				d_Direction = value;
				OnPropertyChanged("Direction");
				Update();
			}
		}
        [EffectParameter(0, 0, 1, 0.5, EffectParameterDisplayOpts.None, "Threshold", null)]
        public double Threshold
        {
            get
            {
                return d_Threshold;
            }
            set
            {
                if (value < 0 || value > 1)
                {
                    throw new ArgumentOutOfRangeException();
                }
                d_Threshold = value;
                OnPropertyChanged("Threshold");
                Update();
            }
        }

        [EffectParameter(0, 0, 1, 0.5, EffectParameterDisplayOpts.None, "Brightness", null)]
        public double Scale
        {
            get
            {
                return d_Scale;
            }
            set
            {
                if (value < 0 || value > 1)
                {
                    throw new ArgumentOutOfRangeException();
                }
                d_Scale = value;
                OnPropertyChanged("Scale");
                Update();
            }
        }
        [EffectParameter(0, 0, 1, 0.5, EffectParameterDisplayOpts.None, "Attenuation", null)]
        public double Attenuation
        {
            get
            {
                return d_Attenuation;
            }
            set
            {
                if (value < 0 || value > 1)
                {
                    throw new ArgumentOutOfRangeException();
                }
                d_Attenuation = value;
                OnPropertyChanged("Attenuation");
                Update();
            }
        }

		public override void Init(PixBitmap original, PixBitmap previewDest)
		{
			InitShader<Shaders.LightStreakEffect>(original);
		}

		public override void Render(PixBitmap dest)
		{
			// If Init has not stored a Shaders.LightStreakEffect in m_Effect, the as-cast gives
			// null and the next line throws NullReferenceException.
			Shaders.LightStreakEffect shader = m_Effect as Shaders.LightStreakEffect;
			shader.Attenuation = d_Attenuation;
			shader.BrightThreshold = d_Threshold;
			// Sine goes into X and cosine into Y, so 0 degrees gives (0, 1), 90 gives (1, about 0)
			// and 180 gives (about 0, -1).
			shader.Direction = new Vector(Math.Sin(d_Direction * Math.PI / 180), Math.Cos(d_Direction * Math.PI / 180));
			// InputSize comes from the original's pixel dimensions, not from dest, so it stays the
			// same whichever bitmap is rendered into.
			shader.InputSize = new Size( (double)m_Original.PixelWidth,(double)m_Original.PixelHeight);
			shader.Scale = d_Scale;
			RenderWithShader(dest);
		}
	}
}
