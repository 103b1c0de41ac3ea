// BandedSwirlEffect: Twists rings around Center back and forth: Bands rings across half the image, turned by
// up to Strength radians. AspectRatio is the image's width over height.

sampler2D input : register(s0);
float AspectRatio : register(c0);
float Bands : register(c1);
float2 Center : register(c2);
float Strength : register(c3);

float4 main(float2 uv : TEXCOORD) : COLOR
{
	float2 d = (uv - Center) * float2(AspectRatio, 1);
	float r = length(d);
	float angle = Strength * sin(r * Bands * 6.2832) * (1 - smoothstep(0, 0.5, r));
	float s, co;
	sincos(angle, s, co);
	d = float2(d.x * co - d.y * s, d.x * s + d.y * co);
	return tex2D(input, Center + d / float2(AspectRatio, 1));
}
