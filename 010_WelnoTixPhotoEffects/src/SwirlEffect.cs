/*
 * Swirl effect drawn by a shader. Direction, aspect ratio and spiral strength are range-checked in
 * their setters, and each valid change raises PropertyChanged and calls Update. Render copies the
 * values into the shader before drawing, and Init must run first so m_Effect holds the swirl
 * shader.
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
	public class SwirlEffect : PhotoEffect
	{
		/// <summary>
		/// DirectionX and DirectionY start at 0, each stays within -1 to 1, and they are passed to
		/// the shader together as its Center point.
		/// </summary>
		private double d_DirectionX;
		private double d_DirectionY;
		private double d_AspectRatio = 1.0;
		private double d_SpiralStrength = 10;
		

		public SwirlEffect()
		{
			s_EffectName = "Swirl Effect";
			s_EffectDescription = "Add Swirl Effect to Image";
			e_EffectFlags = WelnoTix.PhotoEffects.EffectUIFlags.ShouldProvideBrushableOverlay;
			e_EffectType = PhotoEffects.Swirl;
			i_HelpTopicId = 38;
		}

		[EffectParameterAttribute(0, -1.0, 1.0, 0.0, EffectParameterDisplayOpts.None, "DirectionX", "")]
		public double DirectionX 
		{ 
			get 
			{
				return d_DirectionX;
			} 

			set 
			{ 
				if(value < -1 || value > 1) throw new ArgumentOutOfRangeException();

				d_DirectionX = value;

				OnPropertyChanged("DirectionX");
				Update();
			} 
		}

		[EffectParameterAttribute(0, -1.0, 1.0, 0.0, EffectParameterDisplayOpts.None, "DirectionY", "")]
		public double DirectionY 
		{ 
			get 
			{
				return d_DirectionY;
			} 

			set 
			{ 
				if(value < -1 || value > 1) throw new ArgumentOutOfRangeException();

				d_DirectionY = value;

				OnPropertyChanged("DirectionY");
				Update();
			} 
		}

		[EffectParameterAttribute(0, 0.5, 2.0, 0.5, EffectParameterDisplayOpts.None, "Aspect Ratio", "")]
		public double AspectRatio
		{
			get
			{
				return d_AspectRatio;
			}
			set 
			{
				// Aspect ratio is limited to 0.5..2 and spiral strength to 0..20. Values outside
				// these ranges throw before the field changes.
				if(value < 0.5 || value > 2) throw new ArgumentOutOfRangeException();

				d_AspectRatio = value;
				OnPropertyChanged("AspectRatio");
				Update();
			}
		}

		[EffectParameterAttribute(0, 0, 20.0, 10, EffectParameterDisplayOpts.None, "Spiral Strength", "")]
		public double SpiralStrength
		{
			get
			{
				return d_SpiralStrength;
			}
			set
			{
				if(value < 0 || value > 20) throw new ArgumentOutOfRangeException();

				d_SpiralStrength = value;
				OnPropertyChanged("SpiralStrength");
				Update();
			}
		}

		public override void Init(PixBitmap original, PixBitmap previewDest)
		{
			InitShader<WelnoTix.Shaders.SwirlEffect>(original);
		}

		public override void Render(PixBitmap dest)
		{
			WelnoTix.Shaders.SwirlEffect effect = m_Effect as WelnoTix.Shaders.SwirlEffect;
			
			// All three shader inputs are set again on every call, so the shader keeps no value
			// from an earlier render.
			effect.AspectRatio = d_AspectRatio;
			effect.Center = new Point(d_DirectionX, d_DirectionY);
			effect.SpiralStrength = d_SpiralStrength;
	
			RenderWithShader(dest);
		}
	}
}
