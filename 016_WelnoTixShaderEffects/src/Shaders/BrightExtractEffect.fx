// BrightExtractEffect: Keeps the pixels whose brightness is above Threshold (0..1) and turns the rest black.

sampler2D input : register(s0);
float Threshold : register(c0);

static const float3 Lum = float3(0.299, 0.587, 0.114);

float4 main(float2 uv : TEXCOORD) : COLOR
{
	float4 c = tex2D(input, uv);
	return dot(c.rgb, Lum) > Threshold * c.a ? c : float4(0, 0, 0, c.a);
}
