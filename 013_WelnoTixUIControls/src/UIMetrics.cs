/*
 * Shared fixed size: scrollbar width of 16.
 */
namespace WelnoTix.UIControls
{
	public static class UIMetrics
	{
		public const int SCROLLBAR_WIDTH = 16;
	}
}
