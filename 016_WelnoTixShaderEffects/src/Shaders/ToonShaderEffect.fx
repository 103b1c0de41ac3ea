// ToonShaderEffect: Reduces each channel to Levels steps, for a cartoon look.

sampler2D input : register(s0);
float Levels : register(c0);

float4 main(float2 uv : TEXCOORD) : COLOR
{
	float4 c = tex2D(input, uv);
	return float4(min(floor(c.rgb * Levels + 0.5) / Levels, c.a), c.a);
}
