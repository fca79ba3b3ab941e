using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Class containing various static functions useful for the different components in the UI part of the base editor.
/// All the functions found here use only singltons that persist in the different scene meaning it should always work in the different
/// part of the outgame the player has access to (main base, or different district)
/// </summary>
public static class BaseEditorFunctions
{
	public const int NumSquadSlots = Player.SquadSize;

	public static bool IsMandatoryUnitSlot( int a_SlotID )
	{
		// Mandatory slots are the three IDs right after the player units; with 10 player units
		// these are 10, 11 and 12.
		int firstSquadSlotID = GameData.GameValues.MaxPlayerUnits;
		return ( a_SlotID >= firstSquadSlotID && a_SlotID < firstSquadSlotID + NumSquadSlots );
	}

	public static int GetSquadUnitIndexForUnitSlot( int a_SlotID )
	{
		// Inverse of GetUnitSlotForSquadIndex; IDs outside the three squad slots give -1.
		int index = a_SlotID - GameData.GameValues.MaxPlayerUnits;
		if ( index >= 0 && index < NumSquadSlots )
		{
			return index;
		}
		return -1;
	}

	public static int GetUnitSlotForSquadIndex( int a_SquadIndex )
	{
		return a_SquadIndex + GameData.GameValues.MaxPlayerUnits;
	}

	public static int GetUnitSlotForCaptain()
	{
		return GetUnitSlotForSquadIndex( 0 );	// captain is always index 0.
	}

	public static int GetUnitSlotID( int a_DistrictID, int a_UnitSlotIndex )
	{
		// With 10 player units and 5 slots per district, district 2 slot 3 gives 10 + 2*5 + 3 =
		// 23.
		int maxUnitSlot = GameData.GetMaxUnitSlotsPerDistrict();
		// The unit slot ids of each district follow the player units, in district order :
		// max unit slots for district 0, then for district 1...
		return GameData.GameValues.MaxPlayerUnits + a_DistrictID * maxUnitSlot + a_UnitSlotIndex;
	}

	public static int GetDistrictForSlot( int a_SlotID )
	{
		int firstDistrictSlotID = GameData.GameValues.MaxPlayerUnits;
		if ( a_SlotID >= firstDistrictSlotID )
		{
			// Reverses GetUnitSlotID by integer division: slot 23 with 10 player units and 5 per
			// district gives (23-10)/5 = 2.
			return ( a_SlotID - firstDistrictSlotID ) / GameData.GetMaxUnitSlotsPerDistrict();
		}
		return -1;
	}

	public static bool IsDistrictSlot( int a_SlotID )
	{
		return ( a_SlotID >= GameData.GameValues.MaxPlayerUnits && a_SlotID < GameData.TotalNumPlayerUnitSlots );
	}

	public static List<IntVector2> GetValidPositionsFor<T>( DistrictGrid a_DistrictGrid, Grid<T> a_GridFilled, GameData.StructureDefinition a_Definition ) where T : class
	{
		List<IntVector2> validPositions = new List<IntVector2>();
		ForEachValidPosition( a_DistrictGrid, a_GridFilled, a_Definition, delegate( IntVector2 position )
		{
			validPositions.Add( position );
			return true;
		} );

		return validPositions;
	}

	public static bool FindRandomValidPosition<T>( DistrictGrid a_DistrictGrid, Grid<T> a_GridFilled, GameData.StructureDefinition a_Definition, out IntVector2 a_Position ) where T : class
	{
		// Random.Range with ints excludes the maximum, so the last row and column are never picked
		// as the seed; the search still covers the whole grid.
		var randomPoint = new IntVector2( Random.Range( 0, a_DistrictGrid.Width - 1 ), Random.Range( 0, a_DistrictGrid.Height - 1 ) );
		return FindFirstValidPositionNearPoint( a_DistrictGrid, a_GridFilled, a_Definition, randomPoint, out a_Position );
	}

	public static bool FindFirstValidPosition<T>( DistrictGrid a_DistrictGrid, Grid<T> a_GridFilled, GameData.StructureDefinition a_Definition, out IntVector2 a_Position ) where T : class
	{
		bool foundValidPosition = false;
		IntVector2 tempOutPosition = IntVector2.zero;
		ForEachValidPosition( a_DistrictGrid, a_GridFilled, a_Definition, delegate( IntVector2 position )
		{
			foundValidPosition = true;
			tempOutPosition = position;
			// Returning false stops the scan at the first valid position, which is the lowest x,
			// then lowest y.
			return !foundValidPosition;
		} );

		a_Position = tempOutPosition;
		return foundValidPosition;
	}

	public static bool FindFirstValidPositionNearPoint<T>( DistrictGrid a_DistrictGrid, Grid<T> a_FilledGrid, GameData.StructureDefinition a_Definition,
		IntVector2 a_SearchPoint, out IntVector2 a_OutPosition ) where T : class
	{
		IntVector2 tempOutPosition = IntVector2.zero;
		int closestDistance = int.MaxValue;
		ForEachValidPosition( a_DistrictGrid, a_FilledGrid, a_Definition, delegate( IntVector2 position )
		{
			// Manhattan distance; on ties the first found in x-then-y order wins.
			int distance = Mathf.Abs( position.x - a_SearchPoint.x ) + Mathf.Abs( position.y - a_SearchPoint.y );
			if ( distance < closestDistance )
			{
				closestDistance = distance;
				tempOutPosition = position;
			}
			return true;
		} );

		a_OutPosition = tempOutPosition;
		// Distance stays at int.MaxValue only when no position was valid.
		return closestDistance < int.MaxValue;
	}

	public static void ForEachValidPosition<T>( DistrictGrid a_DistrictGrid, Grid<T> a_FilledGrid, GameData.StructureDefinition a_Definition,
		System.Predicate<IntVector2> a_Predicate ) where T : class
	{
		int maxWidthIndex = a_DistrictGrid.Width;
		int maxHeightIndex = a_DistrictGrid.Height;

		IntVector2 position;
		// Scans columns outer and rows inner, so callers that stop early get the lowest x first.
		for ( position.x = 0; position.x < maxWidthIndex; ++position.x )
		{
			for ( position.y = 0; position.y < maxHeightIndex; ++position.y )
			{
				if ( IsPositionValidForStructure( a_DistrictGrid, a_FilledGrid, a_Definition.m_StructureType, position,
					a_Definition.m_StructureWidth, a_Definition.m_StructureHeight ) )
				{
					if ( !a_Predicate( position ) )
					{
						return;
					}
				}
			}
		}
	}

	//show minimal context ui on all unit slots and default context ui on the selected one
	public static void ShowContextUIOnAllUnitSlots( District a_District, Structure a_SelectedSlot, UIPanel a_Panel, BaseEditorHudScreen.EBaseMode a_BaseEditorMode )
	{
		List<Structure> unitSlotStructures;
		if ( a_District.FindStructures( GameData.EStructureType.UnitSlot, out unitSlotStructures ) )
		{
			foreach ( Structure unitSlot in unitSlotStructures )
			{
				if ( unitSlot != a_SelectedSlot )
				{
					unitSlot.ShowContextUI( a_Panel, Structure.EContextUIMode.Minimal, a_BaseEditorMode );
				}
			}
		}

		a_SelectedSlot.ShowContextUI( a_Panel, Structure.EContextUIMode.Default, a_BaseEditorMode );
	}

	// Used to hide the contextUI on all unitslot
	public static void HideContextUIOnAllUnitSlots( District a_District )
	{
		List<Structure> unitSlotStructures;
		if ( a_District.FindStructures( GameData.EStructureType.UnitSlot, out unitSlotStructures ) )
		{
			foreach ( Structure unitSlot in unitSlotStructures )
			{
				unitSlot.HideContextUI();
			}
		}
	}

	//Remove unit model and clear context UI with it
	public static void ClearUnitSlotAndHideContextUI( StructureUnitSlot a_UnitSlot )
	{
		a_UnitSlot.UnitSlot.ClearUnitModel();
		a_UnitSlot.HideContextUI();
	}

	//this function is similar to isValidGridPosition, but allow to specify structure to ignore
	public static bool IsPositionValidForStructure<T>( DistrictGrid a_DistrictGrid, Grid<T> a_FilledGrid, GameData.EStructureType a_StructureType, IntVector2 a_Position, int a_StructureWidth, int a_StructureHeight, T a_ObjectToIgnore = null )
		where T : class
	{
		//special case for turrets: they are always valid because they can be placed anywhere in a district
		if ( a_StructureType == GameData.EStructureType.Turret )
		{
			return true;
		}

		bool isRoadblock = ( a_StructureType == GameData.EStructureType.Roadblock );
		DistrictGrid.ETileType requiredType = isRoadblock ? DistrictGrid.ETileType.RoadTile : DistrictGrid.ETileType.BlockTile;	// roadblock can be placed on road tiles

		// Verify that our structure fit in the explored zone
		// Only the upper edges are checked; the footprint extends right and up from a_Position.
		for ( int i = a_Position.x; i < a_Position.x + a_StructureWidth; ++i )
		{
			if ( i >= a_DistrictGrid.Width )
			{
				return false;
			}

			for ( int j = a_Position.y; j < a_Position.y + a_StructureHeight; ++j )
			{
				if ( j >= a_DistrictGrid.Height )
				{
					return false;
				}

				// A tile counts as free when empty or held by a_ObjectToIgnore, which lets a
				// structure be tested against its own current place when moved.
				if ( a_DistrictGrid.Tiles[ i, j ] != requiredType ||
					( a_FilledGrid.Tiles[ i, j ] != null && a_FilledGrid.Tiles[ i, j ] != a_ObjectToIgnore ) )
				{
					// stop at the first one that doesn't fit
					return false;
				}
			}
		}

		return true;
	}
}
