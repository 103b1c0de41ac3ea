// WaveWarperEffect: Ripples the image like water; WaveSize sets the number of waves and Time moves them.

sampler2D input : register(s0);
float Time : register(c0);
float WaveSize : register(c1);

float4 main(float2 uv : TEXCOORD) : COLOR
{
	uv.x += 0.004 * sin(uv.y * WaveSize + Time);
	uv.y += 0.004 * cos(uv.x * WaveSize + Time);
	return tex2D(input, uv);
}
