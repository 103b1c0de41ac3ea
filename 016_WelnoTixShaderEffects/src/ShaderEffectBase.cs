using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace WelnoTix.Shaders
{
	/// <summary>
	/// Common part of the shader effects: the "Input" sampler (register s0) and the pixel shader
	/// Shaders/NAME.ps, which the build compiles from src/Shaders/NAME.fx into this assembly.
	/// </summary>
	public abstract class ShaderEffectBase : ShaderEffect
	{
		public static readonly DependencyProperty InputProperty = ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(ShaderEffectBase), 0);

		protected ShaderEffectBase(string name)
		{
			PixelShader = new PixelShader();
			PixelShader.UriSource = new Uri("pack://application:,,,/WelnoTix.ShaderEffects;component/Shaders/" + name + ".ps");
			UpdateShaderValue(InputProperty);
		}

		public Brush Input
		{
			get { return (Brush)GetValue(InputProperty); }
			set { SetValue(InputProperty, value); }
		}

		/// <summary>
		/// Registers a property whose value goes to the shader's constant register c[register].
		/// </summary>
		protected static DependencyProperty Register(string name, Type type, Type owner, object value, int register)
		{
			return DependencyProperty.Register(name, type, owner, new UIPropertyMetadata(value, PixelShaderConstantCallback(register)));
		}
	}
}
