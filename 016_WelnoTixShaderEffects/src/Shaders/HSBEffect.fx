// HSBEffect: Turns the hue by Hue degrees and scales saturation by Saturation and brightness by Brightness;
// 0, 1 and 1 leave the image as it is.

sampler2D input : register(s0);
float Hue : register(c0);
float Saturation : register(c1);
float Brightness : register(c2);

static const float3 Lum = float3(0.299, 0.587, 0.114);

float4 main(float2 uv : TEXCOORD) : COLOR
{
	float4 c = tex2D(input, uv);
	// Turns the colour about the grey axis.
	float s, co;
	sincos(radians(Hue), s, co);
	float3 k = 0.57735;
	float3 rgb = c.rgb * co + cross(k, c.rgb) * s + k * dot(k, c.rgb) * (1 - co);
	rgb = lerp(dot(rgb, Lum), rgb, Saturation) * Brightness;
	return float4(clamp(rgb, 0, c.a), c.a);
}
