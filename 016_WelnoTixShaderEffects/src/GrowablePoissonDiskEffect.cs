using System.Windows;

namespace WelnoTix.Shaders
{
	/// <summary>
	/// Soft blur: averages the pixel with eight samples spread over a disk of DiskRadius pixels of an
	/// image of InputSize.
	/// </summary>
	public class GrowablePoissonDiskEffect : ShaderEffectBase
	{
		public static readonly DependencyProperty DiskRadiusProperty = Register("DiskRadius", typeof(double), typeof(GrowablePoissonDiskEffect), 0.0, 0);
		public static readonly DependencyProperty InputSizeProperty = Register("InputSize", typeof(Size), typeof(GrowablePoissonDiskEffect), new Size(500, 500), 1);

		public GrowablePoissonDiskEffect() : base("GrowablePoissonDiskEffect")
		{
			UpdateShaderValue(DiskRadiusProperty);
			UpdateShaderValue(InputSizeProperty);
		}

		public double DiskRadius
		{
			get { return (double)GetValue(DiskRadiusProperty); }
			set { SetValue(DiskRadiusProperty, value); }
		}

		public Size InputSize
		{
			get { return (Size)GetValue(InputSizeProperty); }
			set { SetValue(InputSizeProperty, value); }
		}
	}
}
