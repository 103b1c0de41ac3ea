// GrowablePoissonDiskEffect: Soft blur: averages the pixel with eight samples spread over a disk of
// DiskRadius pixels of an image of InputSize.

sampler2D input : register(s0);
float DiskRadius : register(c0);
float2 InputSize : register(c1);

// Eight points spread evenly over the unit disk.
static const float2 Taps[8] =
{
	float2(-0.61, -0.33), float2(0.19, -0.94), float2(0.83, -0.41), float2(0.35, 0.21),
	float2(0.92, 0.37), float2(-0.18, 0.72), float2(-0.86, 0.48), float2(-0.27, -0.08)
};

float4 main(float2 uv : TEXCOORD) : COLOR
{
	float2 r = DiskRadius / InputSize;
	float4 sum = tex2D(input, uv);
	for (int i = 0; i < 8; i++)
	{
		sum += tex2D(input, uv + Taps[i] * r);
	}
	return sum / 9;
}
