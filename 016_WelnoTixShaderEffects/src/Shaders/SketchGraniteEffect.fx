// SketchGraniteEffect: Draws the edges as dark strokes on a grainy, stone-like grey; BrushSize is the stroke
// width as a fraction of the image.

sampler2D input : register(s0);
float BrushSize : register(c0);

static const float3 Lum = float3(0.299, 0.587, 0.114);

float4 main(float2 uv : TEXCOORD) : COLOR
{
	float4 c = tex2D(input, uv);
	float dx = dot(tex2D(input, uv + float2(BrushSize, 0)).rgb - tex2D(input, uv - float2(BrushSize, 0)).rgb, Lum);
	float dy = dot(tex2D(input, uv + float2(0, BrushSize)).rgb - tex2D(input, uv - float2(0, BrushSize)).rgb, Lum);
	// A cheap hash of the position gives the grain.
	float grain = frac(sin(dot(uv, float2(12.9898, 78.233))) * 43758.5453);
	float g = saturate(0.45 + 0.5 * dot(c.rgb, Lum) + 0.15 * grain - 3 * length(float2(dx, dy)));
	return float4(g, g, g, 1) * c.a;
}
