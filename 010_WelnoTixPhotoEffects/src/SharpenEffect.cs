/*
 * Sharpens the image through a shader whose strength comes from Amount, which is limited to 0 to 2
 * and starts at 1.
 */
using System;
using System.Windows;
using System.Windows.Media.Effects;
using WelnoTix.Imaging;
using WelnoTix.Shaders;

namespace WelnoTix.PhotoEffects {
	/// <summary>
	/// Effect to sharpen photos
	/// </summary>
	public class SharpenEffect : PhotoEffect {

		/// <summary>
		/// Constructor
		/// </summary>
		public  SharpenEffect()
		{
			s_EffectName = "Sharpen";
			s_EffectDescription = "Sharpen a blurry photo";
			e_EffectFlags = EffectUIFlags.ShouldProvideBrushableOverlay;
			e_EffectType = PhotoEffects.Sharpen;
			i_HelpTopicId = 10;
		}

		[EffectParameter(0, 0, 2, 1, EffectParameterDisplayOpts.None, "Sharpening Amount", null)]
		public double Amount
		{
			get { return d_Amount; }
			set {
				// Throwing before the store keeps the previous amount and skips the re-render.
				if (value < 0 || value > 2) {
					throw new ArgumentOutOfRangeException("Amount must be within the range 0 and 2");
				}
				d_Amount = value;
				this.OnPropertyChanged("Amount");
				this.Update();
			}
		}

		public override void Init( PixBitmap original, PixBitmap previewDest )
		{
			this.InitShader<WelnoTix.Shaders.SharpenEffect>( original );
		}

		public override void Render( PixBitmap dest )
		{
			Shaders.SharpenEffect shaderEffect = m_Effect as Shaders.SharpenEffect;
			shaderEffect.Amount = d_Amount;
			// The shader also gets the original's pixel size, read again from m_Original on each
			// render; InitShader set m_Original.
			shaderEffect.InputSize = new System.Windows.Size(this.m_Original.PixelWidth, this.m_Original.PixelHeight);

			this.RenderWithShader( dest );
		}

		#region Fields

		private double d_Amount = 1;

		#endregion
	}
}
