// ToneMappingEffect: Removes Defog of FogColor, sets the exposure (2 to the power Exposure) and Gamma, moves
// dark tones towards blue by BlueShift, and brightens (VignetteAmount above 0) or darkens (below 0) the parts
// further than VignetteRadius from VignetteCenter.

sampler2D input : register(s0);
float BlueShift : register(c0);
float Defog : register(c1);
float Exposure : register(c2);
float4 FogColor : register(c3);
float Gamma : register(c4);
float VignetteAmount : register(c5);
float2 VignetteCenter : register(c6);
float VignetteRadius : register(c7);

static const float3 Lum = float3(0.299, 0.587, 0.114);

float4 main(float2 uv : TEXCOORD) : COLOR
{
	float4 c = tex2D(input, uv);
	float3 rgb = max(c.rgb - Defog * FogColor.rgb * c.a, 0) * exp2(Exposure);
	rgb = pow(max(rgb, 0.0001), 1 / Gamma);
	rgb = lerp(rgb, dot(rgb, Lum) * float3(1.05, 0.97, 1.27), BlueShift * (1 - dot(rgb, Lum)));
	float d = distance(uv, VignetteCenter);
	rgb *= 1 + VignetteAmount * saturate((d - VignetteRadius * 0.7) * 2);
	return float4(clamp(rgb, 0, c.a), c.a);
}
