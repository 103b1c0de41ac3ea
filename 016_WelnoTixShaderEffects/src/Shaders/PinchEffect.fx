// PinchEffect: Inside Radius of Center, enlarges (Strength above 0) or shrinks (below 0) the image towards
// the centre, smoothly to no change at the edge. AspectRatio is the width over height of the area.

sampler2D input : register(s0);
float AspectRatio : register(c0);
float2 Center : register(c1);
float Radius : register(c2);
float Strength : register(c3);

float4 main(float2 uv : TEXCOORD) : COLOR
{
	float2 d = uv - Center;
	float t = saturate(length(d * float2(AspectRatio, 1)) / Radius);
	return tex2D(input, Center + d * (1 - Strength * (1 - t) * (1 - t)));
}
