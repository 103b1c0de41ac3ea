// OldMovie: Old film: sepia with grain (NoiseAmount) and light vertical scratches (ScratchAmount); Frame
// changes where the grain and scratches fall.

sampler2D input : register(s0);
float Frame : register(c0);
float NoiseAmount : register(c1);
float ScratchAmount : register(c2);

static const float3 Lum = float3(0.299, 0.587, 0.114);

float4 main(float2 uv : TEXCOORD) : COLOR
{
	float4 c = tex2D(input, uv);
	float3 rgb = dot(c.rgb, Lum) * float3(1.07, 0.74, 0.43);
	float noise = frac(sin(dot(uv + Frame, float2(12.9898, 78.233))) * 43758.5453);
	rgb += (noise - 0.5) * 0.3 * NoiseAmount * c.a;
	// Each column is scratched or not, chosen anew for each Frame.
	float column = frac(sin(floor(uv.x * 300) * 7.13 + Frame * 91.7) * 43758.5453);
	rgb += step(column, ScratchAmount * 0.02) * 0.4 * c.a;
	return float4(clamp(rgb, 0, c.a), c.a);
}
