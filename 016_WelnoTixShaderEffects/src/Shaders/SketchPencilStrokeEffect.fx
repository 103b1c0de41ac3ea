// SketchPencilStrokeEffect: Draws the edges as grey pencil lines on white; BrushSize is the line width as a
// fraction of the image.

sampler2D input : register(s0);
float BrushSize : register(c0);

static const float3 Lum = float3(0.299, 0.587, 0.114);

float4 main(float2 uv : TEXCOORD) : COLOR
{
	float a = tex2D(input, uv).a;
	float dx = dot(tex2D(input, uv + float2(BrushSize, 0)).rgb - tex2D(input, uv - float2(BrushSize, 0)).rgb, Lum);
	float dy = dot(tex2D(input, uv + float2(0, BrushSize)).rgb - tex2D(input, uv - float2(0, BrushSize)).rgb, Lum);
	// A diagonal pair gives the lines a slanted, hand-drawn stroke.
	float dd = dot(tex2D(input, uv + BrushSize).rgb - tex2D(input, uv - BrushSize).rgb, Lum);
	float g = 1 - saturate(2 * length(float3(dx, dy, dd)));
	return float4(g, g, g, 1) * a;
}
