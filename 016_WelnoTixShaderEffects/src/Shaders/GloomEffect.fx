// GloomEffect: Darkens the image by itself, deepening the shadows. The intensities scale the image and the
// darkening (0.5 is their plain level); the saturations scale their colour.

sampler2D input : register(s0);
float BaseIntensity : register(c0);
float BaseSaturation : register(c1);
float GloomIntensity : register(c2);
float GloomSaturation : register(c3);

static const float3 Lum = float3(0.299, 0.587, 0.114);

float4 main(float2 uv : TEXCOORD) : COLOR
{
	float4 c = tex2D(input, uv);
	float3 gloom = saturate((c.rgb - 0.25 * c.a) / 0.75);
	float3 base = lerp(dot(c.rgb, Lum), c.rgb, 2 * BaseSaturation) * 2 * BaseIntensity;
	gloom = lerp(dot(gloom, Lum), gloom, 2 * GloomSaturation);
	// Multiplies the image by its own bright parts: shadows go dark first.
	base *= lerp(1, gloom, saturate(2 * GloomIntensity));
	return float4(clamp(base, 0, c.a), c.a);
}
