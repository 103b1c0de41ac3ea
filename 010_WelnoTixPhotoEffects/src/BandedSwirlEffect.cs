/*
 * Wraps a shader-based swirl as an adjustable photo effect, with five fields holding the center,
 * strength, aspect ratio and band count between edits and renders. Each property setter
 * range-checks its value, stores it, raises a change notification and calls Update. Init asks the
 * base class for a Shaders.BandedSwirlEffect built from the original. Render copies the fields
 * onto that shader before handing off to RenderWithShader, so Init must run before Render.
 */
using System.Windows;
using WelnoTix.Imaging;

namespace WelnoTix.PhotoEffects
{
	public class BandedSwirlEffect:PhotoEffect
	{
		/// <summary>
		/// The center defaults to 0.5, 0.5 and is passed to the shader unscaled as a Point, not
		/// converted from pixel positions.
		/// </summary>
		double d_CenterX = 0.5;
		double d_CenterY = 0.5;
		double d_SwirlStrength = 0.5;
		double d_AspectRatio = 1;
		double d_Bands = 10;
		
		public BandedSwirlEffect():base()
		{
			s_EffectName = "Twirl";
			s_EffectDescription = "Adds swirl effect to Image";
			e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
            e_EffectType = PhotoEffects.BandedSwirl;
            i_HelpTopicId = 3;
        }
		[EffectParameter(0, -1, 1, 0.5, EffectParameterDisplayOpts.None, "Center x", "")]
		public double CenterX
		{
			get
			{
				return d_CenterX;
			}
			set
			{
				// The check runs before the field changes, so an out-of-range value throws
				// ArgumentOutOfRangeException and leaves the old center in place, with no
				// notification and no Update.
				if(value < -1 || value > 1)
				{
					throw new System.ArgumentOutOfRangeException();

				}
				d_CenterX = value;
				OnPropertyChanged("CenterX");
				Update();
			}
		}

        [EffectParameter(0, -1, 1, 0.5, EffectParameterDisplayOpts.None, "Center y", "")]
        public double CenterY
        {
            get
            {
                return d_CenterY;
            }
            set
            {
                if (value < -1 || value > 1)
                {
                    throw new System.ArgumentOutOfRangeException();

                }
                d_CenterY = value;
                OnPropertyChanged("CenterY");
                Update();
            }
        }

        [EffectParameter(0, 0, 1, 0.5, EffectParameterDisplayOpts.None, "Swirl Strength", "")]
        public double SwirlStrength
        {
            get
            {
                return d_SwirlStrength;
            }
            set
            {
                if (value < -1 || value > 1)
                {
                    throw new System.ArgumentOutOfRangeException();

                }
                d_SwirlStrength = value;
                OnPropertyChanged("SwirlStrength");
                Update();
            }
        }
        [EffectParameter(0, 0.5, 2, 1, EffectParameterDisplayOpts.None, "Aspect Ratio", "")]
        public double AspectRatio
        {
            get
            {
                return d_AspectRatio;
            }
            set
            {
                if (value < 0.5 || value > 2)
                {
                    throw new System.ArgumentOutOfRangeException();

                }
                d_AspectRatio = value;
                OnPropertyChanged("AspectRatio");
                Update();
            }
        }

        [EffectParameter(0, 0, 20, 10, EffectParameterDisplayOpts.None, "Bands", "")]
        public double Bands
        {
            get
            {
                return d_Bands;
            }
            set
            {
                // Bands is a double, so fractional counts such as 2.5 pass the 0..20 check and
                // reach the shader unchanged.
                if (value < 0 || value > 20)
                {
                    throw new System.ArgumentOutOfRangeException();
                }
                d_Bands = value;
                OnPropertyChanged("Bands");
                Update();
            }
        }

		public override void Init(PixBitmap original, PixBitmap previewDest)
		{
			InitShader<Shaders.BandedSwirlEffect>(original);
		}
		public override void Render(PixBitmap dest)
		{
			// If m_Effect is not a Shaders.BandedSwirlEffect, for instance when Init has not run,
			// the as-cast gives null and the next assignment throws NullReferenceException.
			Shaders.BandedSwirlEffect shader = m_Effect as Shaders.BandedSwirlEffect;
			shader.AspectRatio = d_AspectRatio;
			shader.Bands = d_Bands;
			shader.Strength = d_SwirlStrength;
			shader.Center = new Point(d_CenterX, d_CenterY);
			RenderWithShader(dest);
		}
	}
}
