// MonochromeEffect: Shows the image in shades of FilterColor.

sampler2D input : register(s0);
float4 FilterColor : register(c0);

static const float3 Lum = float3(0.299, 0.587, 0.114);

float4 main(float2 uv : TEXCOORD) : COLOR
{
	float4 c = tex2D(input, uv);
	return float4(dot(c.rgb, Lum) * FilterColor.rgb, c.a);
}
