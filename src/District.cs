using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One district of the player base: its tile grid (read from a CSV asset), the structures placed
/// on it and the grid of cells they fill, its locked/unlocked scenery, grid overlays and the
/// terrain blending under its buildings. The district's transform is the top-left corner of its
/// grid; cells are 6 units wide, grid x runs along world +x and grid y along world -z, and a
/// structure's pivot sits at the centre of its first cell.
/// </summary>
public class District : MonoBehaviour
{
	/// <summary>
	/// Which overlay ShowGridModel/HideGridModel switch: the district's plain grid, its road tiles
	/// or its block tiles.
	/// </summary>
	public enum EDisplayMode
	{
		Always,
		Road,
		Block
	}

	private const float CellSize = 6.0f;

	[SerializeField] private TextAsset m_GridCsv;
	[SerializeField] private MeshFilter m_TerrainMeshFilter;
	[SerializeField] private GameObject m_LockedVisuals;
	[SerializeField] private GameObject m_UnlockedVisuals;
	[SerializeField] private GameObject m_GridModelAlways;
	[SerializeField] private GameObject m_GridModelRoad;
	[SerializeField] private GameObject m_GridModelBlock;

	private int m_ID;
	private DistrictGrid m_Grid;
	private DistrictStructuresGrid m_GridFilled;
	private List<Structure> m_Structures = new List<Structure>();
	private PlayerBase.EUsage m_Usage;
	private TerrainMorpher m_TerrainMorpher;

	public int ID { get { return m_ID; } }
	public DistrictGrid Grid { get { return m_Grid; } }
	/// <summary>The structure filling each cell, or null.</summary>
	public Grid<Structure> GridFilled { get { return m_GridFilled; } }
	public List<Structure> Structures { get { return m_Structures; } }
	public MeshFilter TerrainMeshFilter { get { return m_TerrainMeshFilter; } }

	/// <summary>World centre of the grid.</summary>
	public Vector3 DistrictCenter
	{
		get { return transform.position + new Vector3(m_Grid.Width * CellSize * 0.5f, 0.0f, -m_Grid.Height * CellSize * 0.5f); }
	}

	public float CenterPosX { get { return DistrictCenter.x; } }

	/// <summary>Half the grid's width in world units.</summary>
	public float BoundsExtendsX { get { return m_Grid.Width * CellSize * 0.5f; } }

	#region Setup

	/// <summary>Takes the district's index as its ID and builds its grids from the CSV asset.</summary>
	public void Init(int a_ID)
	{
		m_ID = a_ID;
		m_Grid = DistrictGridDeserializer.DeserializeFromCsvFile(m_GridCsv);
		m_GridFilled = new DistrictStructuresGrid(m_Grid.Width, m_Grid.Height);
	}

	/// <summary>
	/// Shows the locked or unlocked scenery, hides the overlays and prepares the terrain blending.
	/// </summary>
	public void InitVisuals(PlayerBase.EUsage a_Usage, bool a_Locked)
	{
		m_Usage = a_Usage;
		SetUnlockedVisuals(!a_Locked);

		SetActive(m_GridModelAlways, false);
		SetActive(m_GridModelRoad, false);
		SetActive(m_GridModelBlock, false);

		m_TerrainMorpher = TerrainMorpher.Create(this);
	}

	/// <summary>Swaps the locked scenery (road and terrain) for the unlocked one.</summary>
	public void ShowUnlockedVisuals()
	{
		SetUnlockedVisuals(true);
	}

	private void SetUnlockedVisuals(bool a_Unlocked)
	{
		SetActive(m_LockedVisuals, !a_Unlocked);
		SetActive(m_UnlockedVisuals, a_Unlocked);
	}

	private static void SetActive(GameObject a_Object, bool a_Active)
	{
		if (a_Object != null)
		{
			a_Object.SetActive(a_Active);
		}
	}

	#endregion Setup

	#region Structures

	/// <summary>
	/// Coroutine: creates the placement's structure, initialises it on this district, fills its
	/// cells and blends the terrain under it, then hands it to a_OnStructureAdded.
	/// </summary>
	public IEnumerator AddStructure(StructurePlacement a_Placement, PlayerBase.EUsage a_Usage, Action<Structure> a_OnStructureAdded)
	{
		Structure structure = null;
		yield return StructureCreator.CreateStructure(a_Placement, (Structure a_Structure) => { structure = a_Structure; });

		structure.Init(a_Placement, this, GetWorldPositionForPlacement(a_Placement), a_Usage);
		AddToDistrict(structure);

		if (a_OnStructureAdded != null)
		{
			a_OnStructureAdded(structure);
		}
	}

	/// <summary>
	/// Coroutine: creates the upgraded structure in the old one's place and destroys the old one
	/// (a caller that wants its model for the upgrade animation detaches it first).
	/// </summary>
	public IEnumerator UpgradeStructure(Structure a_Structure, StructurePlacement a_UpgradedPlacement, Action<Structure> a_OnStructureUpgraded)
	{
		Structure upgraded = null;
		yield return StructureCreator.CreateStructure(a_UpgradedPlacement, (Structure a_Structure) => { upgraded = a_Structure; });

		RemoveFromDistrict(a_Structure);
		Destroy(a_Structure.gameObject);

		upgraded.Init(a_UpgradedPlacement, this, GetWorldPositionForPlacement(a_UpgradedPlacement), m_Usage);
		AddToDistrict(upgraded);

		if (a_OnStructureUpgraded != null)
		{
			a_OnStructureUpgraded(upgraded);
		}
	}

	/// <summary>Blows up a destructible and takes it off the district.</summary>
	public void DestroyDestructible(StructureDestructible a_Destructible)
	{
		a_Destructible.SpawnDestructibleExplosion();
		RemoveFromDistrict(a_Destructible);
		Destroy(a_Destructible.gameObject);
	}

	/// <summary>
	/// Puts the structure on a new cell. A structure that fills its cells (one not lifted) takes
	/// them along.
	/// </summary>
	public void MoveStructure(Structure a_Structure, IntVector2 a_GridPosition)
	{
		IntVector2 oldPosition = a_Structure.GridPosition;
		bool filling = IsFillingItsCells(a_Structure);
		if (filling)
		{
			SetCells(a_Structure, null);
		}

		a_Structure.SetPosition(a_GridPosition, GetWorldPositionForGridCoordinates(a_GridPosition));

		if (filling)
		{
			SetCells(a_Structure, a_Structure);
			if (m_TerrainMorpher != null)
			{
				m_TerrainMorpher.MorphWithStructure(a_Structure, oldPosition, false);
			}
		}
	}

	/// <summary>Frees the structure's cells (it is being moved) and unblends the terrain under it.</summary>
	public void LiftStructure(Structure a_Structure)
	{
		SetCells(a_Structure, null);
		if (m_TerrainMorpher != null)
		{
			m_TerrainMorpher.MorphWithStructure(a_Structure, false);
		}
	}

	/// <summary>
	/// Fills the structure's cells at its current position again and reblends the terrain there
	/// and at a_PreviousPosition, where it was lifted from.
	/// </summary>
	public void PlaceStructure(Structure a_Structure, IntVector2 a_PreviousPosition)
	{
		SetCells(a_Structure, a_Structure);
		if (m_TerrainMorpher != null)
		{
			m_TerrainMorpher.MorphWithStructure(a_Structure, a_PreviousPosition, false);
		}
	}

	/// <summary>True when the structure's tiles suit its type and no other structure fills them.</summary>
	public bool IsStructureInValidPosition(Structure a_Structure)
	{
		IntVector2 dimensions = a_Structure.GridDimensions;
		return BaseEditorFunctions.IsPositionValidForStructure(m_Grid, m_GridFilled, a_Structure.Definition.m_StructureType, a_Structure.GridPosition,
			dimensions.x, dimensions.y, a_Structure);
	}

	public bool FindStructure(GameData.EStructureType a_StructureType, out Structure a_Structure)
	{
		a_Structure = m_Structures.Find((Structure s) => s.Definition.m_StructureType == a_StructureType);
		return a_Structure != null;
	}

	public bool FindStructure(uint a_StructureID, out Structure a_Structure)
	{
		a_Structure = m_Structures.Find((Structure s) => s.Placement.m_StructureID == a_StructureID);
		return a_Structure != null;
	}

	/// <summary>Always gives a list (empty when none is found).</summary>
	public bool FindStructures(GameData.EStructureType a_StructureType, out List<Structure> a_Structures)
	{
		a_Structures = m_Structures.FindAll((Structure s) => s.Definition.m_StructureType == a_StructureType);
		return a_Structures.Count > 0;
	}

	private void AddToDistrict(Structure a_Structure)
	{
		m_Structures.Add(a_Structure);
		SetCells(a_Structure, a_Structure);
		if (m_TerrainMorpher != null)
		{
			m_TerrainMorpher.MorphWithStructure(a_Structure, false);
		}
	}

	private void RemoveFromDistrict(Structure a_Structure)
	{
		m_Structures.Remove(a_Structure);
		SetCells(a_Structure, null);
		if (m_TerrainMorpher != null)
		{
			m_TerrainMorpher.MorphWithStructure(a_Structure, false);
		}
	}

	/// <summary>
	/// Writes a_Value into the structure's footprint; clearing only clears cells it holds. Turrets
	/// stand on the headquarters' sockets and fill no cells.
	/// </summary>
	private void SetCells(Structure a_Structure, Structure a_Value)
	{
		if (a_Structure.Definition.m_StructureType == GameData.EStructureType.Turret)
		{
			return;
		}

		IntVector2 position = a_Structure.GridPosition;
		IntVector2 dimensions = a_Structure.GridDimensions;
		for (int x = Mathf.Max(position.x, 0); x < Mathf.Min(position.x + dimensions.x, m_GridFilled.Width); ++x)
		{
			for (int y = Mathf.Max(position.y, 0); y < Mathf.Min(position.y + dimensions.y, m_GridFilled.Height); ++y)
			{
				if (a_Value != null || m_GridFilled.Tiles[x, y] == a_Structure)
				{
					m_GridFilled.Tiles[x, y] = a_Value;
				}
			}
		}
	}

	private bool IsFillingItsCells(Structure a_Structure)
	{
		return GetStructureAtPosition(a_Structure.GridPosition) == a_Structure;
	}

	#endregion Structures

	#region Coordinates

	/// <summary>The cell under a world position (not clamped to the grid).</summary>
	public IntVector2 GetGridCoordinatesForWorldPosition(Vector3 a_Position)
	{
		Vector3 local = a_Position - transform.position;
		return new IntVector2(Mathf.FloorToInt(local.x / CellSize), Mathf.FloorToInt(-local.z / CellSize));
	}

	/// <summary>Keeps a structure of this size inside the grid.</summary>
	public IntVector2 ClampGridPositionForStructureSize(IntVector2 a_GridPosition, Structure a_Structure)
	{
		IntVector2 dimensions = a_Structure.GridDimensions;
		return new IntVector2(Mathf.Clamp(a_GridPosition.x, 0, m_Grid.Width - dimensions.x), Mathf.Clamp(a_GridPosition.y, 0, m_Grid.Height - dimensions.y));
	}

	/// <summary>The structure filling a cell, or null (also outside the grid).</summary>
	public Structure GetStructureAtPosition(IntVector2 a_GridPosition)
	{
		if (a_GridPosition.x < 0 || a_GridPosition.y < 0 || a_GridPosition.x >= m_GridFilled.Width || a_GridPosition.y >= m_GridFilled.Height)
		{
			return null;
		}
		return m_GridFilled.Tiles[a_GridPosition.x, a_GridPosition.y];
	}

	/// <summary>World centre of the road tile nearest to a cell, or of the cell itself when the grid has no road.</summary>
	public Vector3 GetClosestRoadPositionForGridCoordinates(IntVector2 a_GridPosition)
	{
		IntVector2 closest = a_GridPosition;
		int closestDistance = int.MaxValue;
		for (int x = 0; x < m_Grid.Width; ++x)
		{
			for (int y = 0; y < m_Grid.Height; ++y)
			{
				if (m_Grid.Tiles[x, y] == DistrictGrid.ETileType.RoadTile)
				{
					int dx = x - a_GridPosition.x;
					int dy = y - a_GridPosition.y;
					int distance = dx * dx + dy * dy;
					if (distance < closestDistance)
					{
						closestDistance = distance;
						closest = new IntVector2(x, y);
					}
				}
			}
		}
		return GetWorldPositionForGridCoordinates(closest);
	}

	/// <summary>World centre of a cell, where a structure placed there has its pivot.</summary>
	private Vector3 GetWorldPositionForGridCoordinates(IntVector2 a_GridPosition)
	{
		return transform.position + new Vector3((a_GridPosition.x + 0.5f) * CellSize, 0.0f, -(a_GridPosition.y + 0.5f) * CellSize);
	}

	/// <summary>
	/// Headquarters turrets (Index = the district they stand for, from 1) go to the base's turret
	/// socket for that district; everything else to its cell.
	/// </summary>
	private Vector3 GetWorldPositionForPlacement(StructurePlacement a_Placement)
	{
		if (a_Placement.StructureType == GameData.EStructureType.Turret)
		{
			PlayerBase playerBase = PlayerBase.GetPlayerBase();
			int socket = a_Placement.Index - 1;
			if (playerBase != null && socket >= 0 && socket < playerBase.HQTurretSockets.Length)
			{
				return playerBase.HQTurretSockets[socket].position;
			}
		}
		return GetWorldPositionForGridCoordinates(a_Placement.Position);
	}

	#endregion Coordinates

	#region Overlay

	public void ShowGridModel(EDisplayMode a_Mode)
	{
		SetActive(GetGridModel(a_Mode), true);
	}

	public void HideGridModel(EDisplayMode a_Mode)
	{
		SetActive(GetGridModel(a_Mode), false);
	}

	private GameObject GetGridModel(EDisplayMode a_Mode)
	{
		switch (a_Mode)
		{
			case EDisplayMode.Road:
				return m_GridModelRoad;
			case EDisplayMode.Block:
				return m_GridModelBlock;
			default:
				return m_GridModelAlways;
		}
	}

	#endregion Overlay
}
