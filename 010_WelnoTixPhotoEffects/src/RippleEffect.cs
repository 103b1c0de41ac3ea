/*
 * Water-ripple effect drawn by a shader. Five parameters are kept as fields; each setter
 * range-checks its value, raises PropertyChanged and calls Update. Render copies all five into the
 * shader before drawing. The class also implements ICenteredEffect through CenterX and CenterY,
 * and Init must run before Render so m_Effect holds the ripple shader.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using WelnoTix.Base;

using System.Windows.Media.Media3D;
using WelnoTix.Imaging;

using WelnoTix.Shaders;

namespace WelnoTix.PhotoEffects
{
	public class RippleEffect : PhotoEffect, ICenteredEffect
	{
		private double d_Phase = 0;
		private double d_CenterX = 0.5;
		private double d_CenterY = 0.5;
		private double d_Amplitude = 0.1;
		private double d_Frequency = 50;

		public RippleEffect()
		{
			s_EffectName = "Water Ripples";
			s_EffectDescription = "Adds effect to Image";
			e_EffectFlags = WelnoTix.PhotoEffects.EffectUIFlags.ShouldProvideBrushableOverlay;
			e_EffectType = PhotoEffects.Ripple;
			i_HelpTopicId = 30;
		}

		[EffectParameterAttribute(0, -1, 1, 0.5, EffectParameterDisplayOpts.None, "Center x", "")]
		public double CenterX 
		{ 
			get 
			{ 
				return d_CenterX;
			} 

			set 
			{ 
				// The centre is accepted from -1 to 1 and starts at 0.5 on both axes. The two
				// values are combined into one Point only at Render.
				if(value < -1 || value > 1) throw new ArgumentOutOfRangeException("");

				d_CenterX = value;
				OnPropertyChanged("CenterX");
				Update();
			} 
		}

		[EffectParameterAttribute(0, -1, 1, 0.5, EffectParameterDisplayOpts.None, "Center y", "")]
		public double CenterY 
		{ 
			get 
			{ 
				return d_CenterY;			
			} 
			set 
			{ 
				if(value < -1 || value > 1) throw new ArgumentOutOfRangeException("");

				d_CenterY = value;
				OnPropertyChanged("CenterY");
				Update();
			} 
		}

		[EffectParameterAttribute(0, 0.01, 0.2, 0.1, EffectParameterDisplayOpts.None, "Amplitude", "")]
		public double Amplitude 
		{ 
			get 
			{ 
				return d_Amplitude;
			} 

			set 
			{ 
				// Amplitude and Frequency both throw on values outside their bounds, so the shader
				// only receives amplitudes from 0.01 to 0.2 and frequencies from 10 to 100.
				if(value < 0.01 || value > 0.2) 
					throw new ArgumentOutOfRangeException("");
				d_Amplitude = value;

				OnPropertyChanged("Amplitude");
				Update();
			} 
		}

		[EffectParameterAttribute(0, 10, 100, 50, EffectParameterDisplayOpts.None, "Frequency", "")]
		public double Frequency 
		{
			get 
			{
				return d_Frequency;
			} 
		
			set 
			{ 
				if(value < 10 || value > 100) throw new ArgumentOutOfRangeException("");
				d_Frequency = value;

				OnPropertyChanged("Frequency");
				Update();
			} 
		}

		[EffectParameterAttribute(0, -5.0, 5.0, 0.0, EffectParameterDisplayOpts.None, "Phase", "")]
		public double Phase 
		{ 
			get 
			{ 
				return d_Phase;
			} 
			set 
			{ 
				if(value < -5 || value > 5) throw new ArgumentOutOfRangeException("");
				d_Phase = value;

				OnPropertyChanged("Phase");
				Update();
			} 
		}

		public override void Init(PixBitmap original, PixBitmap previewDest)
		{
			InitShader<WelnoTix.Shaders.RippleEffect>(original);
		}

		public override void Render(PixBitmap dest)
		{
			WelnoTix.Shaders.RippleEffect effect = m_Effect as WelnoTix.Shaders.RippleEffect;

			// Every parameter is reassigned on each call, so the shader holds nothing that Render
			// does not set again.
			effect.Phase = d_Phase;
			effect.Amplitude = d_Amplitude;
			effect.Frequency = d_Frequency;
			effect.Center = new Point(d_CenterX, d_CenterY);

			RenderWithShader(dest);
		}
	}
}
