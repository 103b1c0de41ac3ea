// Tiler: Repeats the image HorizontalTileCount times across and VerticalTileCount times down, shifted by the
// offsets (fractions of a tile).

sampler2D input : register(s0);
float HorizontalOffset : register(c0);
float VerticalOffset : register(c1);
float VerticalTileCount : register(c2);
float HorizontalTileCount : register(c3);

float4 main(float2 uv : TEXCOORD) : COLOR
{
	return tex2D(input, frac(uv * float2(HorizontalTileCount, VerticalTileCount) + float2(HorizontalOffset, VerticalOffset)));
}
