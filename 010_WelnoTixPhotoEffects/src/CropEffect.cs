/*
 * Crop effect that only holds a target width and height. Setting either one raises PropertyChanged
 * without calling Update, and the class adds no Render of its own.
 */
using System.Windows.Controls;
using System.Windows;
using WelnoTix.Base;
using WelnoTix.Imaging;

namespace WelnoTix.PhotoEffects
{
	public class CropEffect : PhotoEffect
	{
		int i_Width;
		int i_Height;
		
		public CropEffect()
		{
			s_EffectName = "CropEffect";
			s_EffectDescription = "Adds effect to Image";
			e_EffectFlags = WelnoTix.PhotoEffects.EffectUIFlags.ShouldProvideBrushableOverlay;
			e_EffectType = PhotoEffects.Crop;
			i_HelpTopicId = 10;
		}

		public int Width
		{
			get
			{
				return i_Width;
			}

			set
			{
				i_Width = value;
				OnPropertyChanged("Width");
			}
		}
		
		public int Height
		{
			get
			{
				return i_Height;
			}

			set
			{
				i_Height = value;
				OnPropertyChanged("Height");
			}
		}
	}
}
