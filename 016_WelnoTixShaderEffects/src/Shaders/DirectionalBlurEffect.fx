// DirectionalBlurEffect: Motion blur: averages nine samples along the direction Angle (degrees), spread over
// BlurAmount of the image.

sampler2D input : register(s0);
float Angle : register(c0);
float BlurAmount : register(c1);

float4 main(float2 uv : TEXCOORD) : COLOR
{
	float2 dir;
	sincos(radians(Angle), dir.y, dir.x);
	dir *= BlurAmount / 4;
	float4 sum = 0;
	for (int i = -4; i <= 4; i++)
	{
		sum += tex2D(input, uv + dir * i);
	}
	return sum / 9;
}
