/// <summary>
/// A grid of tile types, filled from CSV symbols by DistrictGridDeserializer.
/// </summary>
public sealed class DistrictGrid : Grid<DistrictGrid.ETileType>
{
	// District grid symbols
	public enum ETileType
	{
		ExcludedTile = 0,
		RoadTile = 1,
		BlockTile = 2,

		// Aliases for tile types
		R = RoadTile,
		X = ExcludedTile,
		B = BlockTile,
	}

	public DistrictGrid(int a_Width, int a_Height)
		: base(a_Width, a_Height)
	{
	}
}
