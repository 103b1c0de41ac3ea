// SharpenEffect: Unsharp mask over the four neighbours one pixel away; Amount 0 leaves the image as it is.

sampler2D input : register(s0);
float Amount : register(c0);
float2 InputSize : register(c1);

float4 main(float2 uv : TEXCOORD) : COLOR
{
	float2 px = 1 / InputSize;
	float4 c = tex2D(input, uv);
	float4 n = tex2D(input, uv + float2(px.x, 0)) + tex2D(input, uv - float2(px.x, 0))
		+ tex2D(input, uv + float2(0, px.y)) + tex2D(input, uv - float2(0, px.y));
	float3 rgb = c.rgb + Amount * (c.rgb - n.rgb / 4);
	return float4(clamp(rgb, 0, c.a), c.a);
}
