// FrostedGlassEffect: Frosted glass: each pixel is taken from a random spot up to Shake thousandths of the
// image away. ImageSize and the red and green of DxdyShift seed the randomness.

sampler2D input : register(s0);
float4 DxdyShift : register(c0);
float Shake : register(c1);
float2 ImageSize : register(c2);

float4 main(float2 uv : TEXCOORD) : COLOR
{
	float2 seed = uv + ImageSize + DxdyShift.rg;
	float2 rnd = frac(sin(float2(dot(seed, float2(12.9898, 78.233)), dot(seed, float2(39.346, 11.135)))) * 43758.5453);
	return tex2D(input, uv + (rnd - 0.5) * Shake * 0.002);
}
