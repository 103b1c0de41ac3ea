// EmbossedEffect: Greyscale relief: the difference between the pixels Width before and after, raised by
// Amount.

sampler2D input : register(s0);
float Amount : register(c0);
float Width : register(c1);

static const float3 Lum = float3(0.299, 0.587, 0.114);

float4 main(float2 uv : TEXCOORD) : COLOR
{
	float a = tex2D(input, uv).a;
	float4 d = tex2D(input, uv - Width) - tex2D(input, uv + Width);
	float g = saturate(0.5 + Amount * dot(d.rgb, Lum));
	return float4(g, g, g, 1) * a;
}
