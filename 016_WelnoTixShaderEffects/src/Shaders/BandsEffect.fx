// BandsEffect: Window-blind bands: BandDensity bands down the image, the dark half of each dimmed by
// BandIntensity.

sampler2D input : register(s0);
float BandDensity : register(c0);
float BandIntensity : register(c1);

float4 main(float2 uv : TEXCOORD) : COLOR
{
	float4 c = tex2D(input, uv);
	float dark = step(0.5, frac(uv.y * BandDensity));
	return float4(c.rgb * (1 - BandIntensity * dark), c.a);
}
