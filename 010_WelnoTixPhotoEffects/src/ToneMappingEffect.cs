/*
 * Applies tone mapping with exposure, gamma, defog, fog colour, blue shift and a vignette with an
 * adjustable centre and radius. Each setter range-checks where a range applies, stores the value,
 * notifies and re-renders through Update. Render copies every stored field onto the shader and
 * combines DirectionX and DirectionY into the vignette centre. Only Exposure, Gamma,
 * VignetteAmount and VignetteRadius carry EffectParameter attributes.
 */
using System;
using System.Windows;
using System.Windows.Media;
using WelnoTix.Imaging;
using WelnoTix.Shaders;

namespace WelnoTix.PhotoEffects {
	public class ToneMappingEffect : PhotoEffect {

		public ToneMappingEffect()
		{
			s_EffectName = "Tone Mapping";
			s_EffectDescription = "Add Tone Mapping Effect to Image";
			e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
			e_EffectType = PhotoEffects.ToneMapping;
			i_HelpTopicId = 41;
		}

		public double DirectionX {
			get { return d_DirectionX; }
			set {
				// DirectionX and DirectionY accept -1 to 1 and start at 0.5 each. Render sends
				// them to the shader as VignetteCenter.
				if (value < -1 || value > 1) {
					throw new ArgumentOutOfRangeException();
				}
				d_DirectionX = value;
				this.OnPropertyChanged("DirectionX");
				this.Update();
			}
		}

		public double DirectionY {
			get { return d_DirectionY; }
			set {
				if (value < -1 || value > 1) {
					throw new ArgumentOutOfRangeException();
				}
				d_DirectionY = value;
				this.OnPropertyChanged("DirectionY");
				this.Update();
			}
		}

		public double BlueShift {
			get { return d_BlueShift; }
			set {
				if (value < 0 || value > 1) {
					throw new ArgumentOutOfRangeException();
				}
				d_BlueShift = value;
				this.OnPropertyChanged("BlueShift");
				this.Update();
			}
		}

		public double Defog {
			get { return d_Defog; }
			set {
				if (value < 0 || value > 1) {
					throw new ArgumentOutOfRangeException();
				}
				d_Defog = value;
				this.OnPropertyChanged("Defog");
				this.Update();
			}
		}

		[EffectParameter(0, -1, 1, 0.5, EffectParameterDisplayOpts.None, "Exposure", null)]
		public double Exposure {
			get { return d_Exposure; }
			set {
				if (value < -1 || value > 1) {
					throw new ArgumentOutOfRangeException();
				}
				d_Exposure = value;
				this.OnPropertyChanged("Exposure");
				this.Update();
			}
		}

		/// <summary>
		/// FogColor has no range check; any Color is stored and rendered. The field starts as
		/// default(Color), with every channel at zero.
		/// </summary>
		public Color FogColor {
			get { return c_FogColor; }
			set {
				this.c_FogColor = value;
				this.OnPropertyChanged("FogColor");
				this.Update();
			}
		}

		[EffectParameter(0, 0.5, 2, 1, EffectParameterDisplayOpts.None, "Gamma", null)]
		public double Gamma {
			get { return d_Gamma; }
			set {
				// The accepted range is 0.5 to 2, and the initial value of 1 lies inside it.
				if (value < 0.5 || value > 2) {
					throw new ArgumentOutOfRangeException();
				}
				d_Gamma = value;
				this.OnPropertyChanged("Gamma");
				this.Update();
			}

		}

		[EffectParameter(0, -1, 1, 0.5, EffectParameterDisplayOpts.None, "Vignette", null)]
		public double VignetteAmount {
			get { return d_VignetteAmount; }
			set {
				if (value < -1 || value > 1) {
					throw new ArgumentOutOfRangeException();
				}
				d_VignetteAmount = value;
				this.OnPropertyChanged("VignetteAmount");
				this.Update();
			}
		}

		[EffectParameter(0, 0.4, 1, 0.5, EffectParameterDisplayOpts.None, "Vignette Radius", null)]
		public double VignetteRadius {
			get { return d_VignetteRadius; }
			set {
				if (value < 0 || value > 1) {
					throw new ArgumentOutOfRangeException();
				}
				d_VignetteRadius = value;
				this.OnPropertyChanged("VignetteRadius");
				this.Update();
			}
		}

		public override void Init( PixBitmap original, PixBitmap previewDest )
		{
			this.InitShader<WelnoTix.Shaders.ToneMappingEffect>( original );
		}

		public override void Render( PixBitmap dest )
		{
			Shaders.ToneMappingEffect shaderEffect = m_Effect as Shaders.ToneMappingEffect;
			shaderEffect.BlueShift = d_BlueShift;
			shaderEffect.Defog = d_Defog;
			shaderEffect.Exposure = d_Exposure;
			shaderEffect.FogColor = c_FogColor;
			shaderEffect.Gamma = d_Gamma;
			shaderEffect.VignetteAmount = d_VignetteAmount;
			// Two separately checked properties become one Point here, so a change to either one
			// sends both.
			shaderEffect.VignetteCenter = new System.Windows.Point(d_DirectionX, d_DirectionY);
			shaderEffect.VignetteRadius = d_VignetteRadius;

			this.RenderWithShader( dest );
		}

		/// <summary>
		/// BlueShift and Defog start at 0; the other doubles start inside the ranges their setters
		/// accept.
		/// </summary>
		private double d_DirectionX = 0.5;
		private double d_DirectionY = 0.5;
		private double d_BlueShift = 0;
		private double d_Defog = 0;
		private double d_Exposure = 0.5;
		private Color c_FogColor;
		private double d_Gamma = 1;
		private double d_VignetteAmount = 0.5;
		private double d_VignetteRadius = 0.5;
	}
}
