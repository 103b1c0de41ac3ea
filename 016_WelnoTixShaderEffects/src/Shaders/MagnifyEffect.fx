// MagnifyEffect: A round lens of Radius around Center that enlarges by Magnification; AspectRatio is the
// image's width over height.

sampler2D input : register(s0);
float AspectRatio : register(c0);
float2 Center : register(c1);
float Radius : register(c2);
float Magnification : register(c3);

float4 main(float2 uv : TEXCOORD) : COLOR
{
	float2 d = uv - Center;
	if (length(d * float2(AspectRatio, 1)) < Radius)
	{
		uv = Center + d / Magnification;
	}
	return tex2D(input, uv);
}
