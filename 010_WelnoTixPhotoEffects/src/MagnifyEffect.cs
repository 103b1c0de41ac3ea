/*
 * Places a magnifying lens on the image through a shader, controlled by a centre point, aspect
 * ratio, radius and magnification. Each setter range-checks, stores, notifies and calls Update so
 * the preview re-renders. Render gathers the stored fields, joins x and y into one Point for the
 * shader's Center, and draws through the base class. Init must run first, because Render depends
 * on the shader instance that InitShader puts in m_Effect.
 */
using System;
using System.Windows;
using System.Windows.Media.Effects;
using WelnoTix.Imaging;
using WelnoTix.Shaders;

namespace WelnoTix.PhotoEffects {
	public class MagnifyEffect : PhotoEffect {

		public MagnifyEffect()
		{
			s_EffectName = "Magnify Effect";
			s_EffectDescription = "Add Magnify Effect to Image";
			e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
			e_EffectType = PhotoEffects.Magnify;
			i_HelpTopicId = 21;
		}

		[EffectParameter(0, 0, 1, 0.5, EffectParameterDisplayOpts.None, "Center x", "")]
		public double x {
			get { return d_x; }
			set {
				// Both centre coordinates are limited to 0 to 1. The initial pair, 0.5 and 0.5,
				// reaches the shader as Center (0.5, 0.5).
				if (value < 0 || value > 1) {
					throw new ArgumentOutOfRangeException();
				}
				d_x = value;
				this.OnPropertyChanged("x");
				this.Update();
			}
		}

		[EffectParameter(0, 0, 1, 0.5, EffectParameterDisplayOpts.None, "Center y", "")]
		public double y {
			get { return d_y; }
			set {
				if (value < 0 || value > 1) {
					throw new ArgumentOutOfRangeException();
				}
				d_y = value;
				this.OnPropertyChanged("y");
				this.Update();
			}
		}

		[EffectParameter(0, 0.5, 2, 1.25, EffectParameterDisplayOpts.None, "Aspect Ratio", "")]
		public double AspectRatio {
			get { return d_AspectRatio; }
			set {
				if (value < 0.5 || value > 2) {
					throw new ArgumentOutOfRangeException();
				}
				d_AspectRatio = value;
				this.OnPropertyChanged("AspectRatio");
				this.Update();
			}
		}

		[EffectParameter(0, 0, 1, 0.5, EffectParameterDisplayOpts.None, "Radius", "")]
		public double Radius {
			get { return d_Radius; }
			set {
				if (value < 0 || value > 1) {
					throw new ArgumentOutOfRangeException();
				}
				d_Radius = value;
				this.OnPropertyChanged("Radius");
				this.Update();
			}
		}

		[EffectParameter(0, 1, 5, 0.5, EffectParameterDisplayOpts.None, "Magnification", "")]
		public double Magnification {
			get { return d_Magnification; }
			set {
				// Magnification must lie between 1 and 5; the field starts at 2.5, inside that
				// range.
				if (value < 1 || value > 5) {
					throw new ArgumentOutOfRangeException();
				}
				d_Magnification = value;
				this.OnPropertyChanged("Magnification");
				this.Update();
			}
		}

		public override void Init( PixBitmap original, PixBitmap previewDest )
		{
			this.InitShader<WelnoTix.Shaders.MagnifyEffect>( original );
		}

		public override void Render(PixBitmap dest)
		{
			Shaders.MagnifyEffect shaderEffect = m_Effect as Shaders.MagnifyEffect;
			shaderEffect.AspectRatio = d_AspectRatio;
			// The shader takes the centre as a single Point, so the two separately bound
			// properties are combined here on every render.
			shaderEffect.Center = new System.Windows.Point(d_x, d_y);
			shaderEffect.Radius = d_Radius;
			shaderEffect.Magnification = d_Magnification;

			this.RenderWithShader( dest );
		}

		#region Fields

		private double d_x = 0.5;
		private double d_y = 0.5;
		private double d_AspectRatio = 0.5;
		private double d_Radius = 0.5;
		private double d_Magnification = 2.5;

		#endregion
	}
}
