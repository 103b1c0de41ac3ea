// ZoomBlurEffect: Radial blur: averages ten samples on the line from each pixel towards Center, over
// BlurAmount of that distance.

sampler2D input : register(s0);
float2 Center : register(c0);
float BlurAmount : register(c1);

float4 main(float2 uv : TEXCOORD) : COLOR
{
	float2 delta = (Center - uv) * BlurAmount / 9;
	float4 sum = 0;
	for (int i = 0; i < 10; i++)
	{
		sum += tex2D(input, uv + delta * i);
	}
	return sum / 10;
}
