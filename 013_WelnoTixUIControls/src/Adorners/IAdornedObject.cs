/*
 * Contract for an adorned object's rotation angle, position and size, all settable.
 */
namespace WelnoTix.UIControls.Adorners
{
	public interface IAdornedObject
	{
		double Angle { get; set; }
		double X { get; set; }
		double Y { get; set; }
		double ObjectWidth { get; set; }
		double ObjectHeight { get; set; }
	}
}
