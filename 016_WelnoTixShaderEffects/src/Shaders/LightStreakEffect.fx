// LightStreakEffect: Light streaks: the parts brighter than BrightThreshold are smeared along Direction over
// eight steps of four pixels of an image of InputSize, each step weaker by Attenuation, and added at Scale.

sampler2D input : register(s0);
float Attenuation : register(c0);
float BrightThreshold : register(c1);
float2 Direction : register(c2);
float2 InputSize : register(c3);
float Scale : register(c4);

float4 main(float2 uv : TEXCOORD) : COLOR
{
	float4 c = tex2D(input, uv);
	float2 delta = Direction * 4 / InputSize;
	float3 sum = 0;
	float w = 1;
	for (int i = 1; i <= 8; i++)
	{
		sum += saturate(tex2D(input, uv - delta * i).rgb - BrightThreshold) * w;
		w *= Attenuation;
	}
	return float4(clamp(c.rgb + sum * Scale * 2, 0, c.a), c.a);
}
