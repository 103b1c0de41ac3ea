// ColorToneEffect: Tints the image from DarkColor in the shadows to LightColor in the highlights.
// Desaturation (0..1) first moves the colours towards grey and Toned (0..1) mixes in the tint.

sampler2D input : register(s0);
float Desaturation : register(c0);
float Toned : register(c1);
float4 LightColor : register(c2);
float4 DarkColor : register(c3);

static const float3 Lum = float3(0.299, 0.587, 0.114);

float4 main(float2 uv : TEXCOORD) : COLOR
{
	float4 c = tex2D(input, uv);
	float gray = dot(c.rgb, Lum);
	float3 rgb = lerp(c.rgb, gray, Desaturation);
	float3 tone = lerp(DarkColor.rgb, LightColor.rgb, gray) * c.a;
	return float4(lerp(rgb, tone, Toned), c.a);
}
