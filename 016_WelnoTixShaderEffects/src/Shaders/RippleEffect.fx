// RippleEffect: Circular waves around Center: Frequency waves across the image, each moving the image by up
// to Amplitude; Phase moves the waves.

sampler2D input : register(s0);
float2 Center : register(c0);
float Amplitude : register(c1);
float Frequency : register(c2);
float Phase : register(c3);

float4 main(float2 uv : TEXCOORD) : COLOR
{
	float2 d = uv - Center;
	float r = length(d);
	// The push fades out away from the centre.
	float push = Amplitude * sin(r * Frequency + Phase) * saturate(1 - r);
	return tex2D(input, uv + d / max(r, 0.0001) * push * 0.1);
}
