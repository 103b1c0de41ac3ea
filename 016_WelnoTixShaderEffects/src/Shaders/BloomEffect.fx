// BloomEffect: Lets the bright parts glow. The intensities scale the image and the glow (0.5 is their plain
// level); the saturations scale their colour.

sampler2D input : register(s0);
float BaseIntensity : register(c0);
float BaseSaturation : register(c1);
float BloomIntensity : register(c2);
float BloomSaturation : register(c3);

static const float3 Lum = float3(0.299, 0.587, 0.114);

float4 main(float2 uv : TEXCOORD) : COLOR
{
	float4 c = tex2D(input, uv);
	float3 bloom = saturate((c.rgb - 0.25 * c.a) / 0.75);
	float3 base = lerp(dot(c.rgb, Lum), c.rgb, 2 * BaseSaturation) * 2 * BaseIntensity;
	bloom = lerp(dot(bloom, Lum), bloom, 2 * BloomSaturation) * 2 * BloomIntensity;
	// The glow takes the place of the image under it, so bright parts do not burn out.
	base *= 1 - saturate(bloom);
	return float4(clamp(base + bloom, 0, c.a), c.a);
}
