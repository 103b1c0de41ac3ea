/*
 * Chooses a solid, linear-gradient or radial-gradient brush.
 */
namespace WelnoTix.UIControls
{
	public enum BrushMode { Solid, Linear, Radial }
}
