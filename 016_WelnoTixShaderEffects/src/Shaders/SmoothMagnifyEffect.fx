// SmoothMagnifyEffect: A lens: magnifies by Magnification inside InnerRadius of Center and fades to no
// magnification at OuterRadius. AspectRatio is the image's width over height, so the lens stays round.

sampler2D input : register(s0);
float2 Center : register(c0);
float InnerRadius : register(c1);
float Magnification : register(c2);
float OuterRadius : register(c3);
float AspectRatio : register(c4);

float4 main(float2 uv : TEXCOORD) : COLOR
{
	float2 d = uv - Center;
	float r = length(d * float2(AspectRatio, 1));
	float t = smoothstep(InnerRadius, OuterRadius, r);
	return tex2D(input, Center + d / lerp(Magnification, 1, t));
}
