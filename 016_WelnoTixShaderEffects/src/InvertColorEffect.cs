using System.Windows;

namespace WelnoTix.Shaders
{
	/// <summary>
	/// Inverts the colours and keeps alpha.
	/// </summary>
	public class InvertColorEffect : ShaderEffectBase
	{
		public InvertColorEffect() : base("InvertColorEffect")
		{
		}
	}
}
