// InvertColorEffect: Inverts the colours and keeps alpha.

sampler2D input : register(s0);

float4 main(float2 uv : TEXCOORD) : COLOR
{
	float4 c = tex2D(input, uv);
	// Premultiplied: a channel's full value is alpha.
	return float4(c.a - c.rgb, c.a);
}
