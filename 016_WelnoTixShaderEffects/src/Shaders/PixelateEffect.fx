// PixelateEffect: Splits the image into PixelCounts blocks across and down, each showing the colour at its
// middle; BrickOffset shifts every other row by that part of a block.

sampler2D input : register(s0);
float2 PixelCounts : register(c0);
float BrickOffset : register(c1);

float4 main(float2 uv : TEXCOORD) : COLOR
{
	float2 cell = uv * PixelCounts;
	float shift = BrickOffset * fmod(floor(cell.y), 2);
	cell.x += shift;
	float2 mid = floor(cell) + 0.5;
	mid.x -= shift;
	return tex2D(input, mid / PixelCounts);
}
