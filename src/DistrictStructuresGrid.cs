/*
 * Grid of Structure cells; its constructor passes width and height unchanged to the base Grid.
 */
using UnityEngine;

public sealed class DistrictStructuresGrid : Grid<Structure>
{
	public DistrictStructuresGrid(int a_Width, int a_Height) : base(a_Width, a_Height)
	{
	}
}
