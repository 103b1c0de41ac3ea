// ContrastAdjustEffect: Adds Brightness (-1..1) and scales the contrast around mid grey by Contrast; 0 and 1
// leave the image as it is.

sampler2D input : register(s0);
float Brightness : register(c0);
float Contrast : register(c1);

float4 main(float2 uv : TEXCOORD) : COLOR
{
	float4 c = tex2D(input, uv);
	// On premultiplied values, mid grey and the added brightness scale with alpha.
	float3 rgb = (c.rgb - 0.5 * c.a) * Contrast + (0.5 + Brightness) * c.a;
	return float4(clamp(rgb, 0, c.a), c.a);
}
