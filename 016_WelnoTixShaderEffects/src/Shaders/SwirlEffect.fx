// SwirlEffect: Twists the image around Center, by SpiralStrength radians at the centre and less further out,
// to none at half the image away. AspectRatio is the image's width over height.

sampler2D input : register(s0);
float AspectRatio : register(c0);
float2 Center : register(c1);
float SpiralStrength : register(c2);

float4 main(float2 uv : TEXCOORD) : COLOR
{
	float2 d = (uv - Center) * float2(AspectRatio, 1);
	float angle = SpiralStrength * (1 - smoothstep(0, 0.5, length(d)));
	float s, co;
	sincos(angle, s, co);
	d = float2(d.x * co - d.y * s, d.x * s + d.y * co);
	return tex2D(input, Center + d / float2(AspectRatio, 1));
}
