/*
 * Writes structure footprints into the alpha channel of a district terrain mesh's vertex colours.
 * Create checks for a MeshFilter and a mesh, and the constructor then maps each usable vertex to a
 * grid corner once. MorphWithStructure recomputes the alpha of every corner under a structure's
 * footprint from the morphing colours of the surrounding structures. CommitMorphing then writes
 * the whole colour array back to the mesh.
 */
using UnityEngine;

public sealed class TerrainMorpher
{
	#region Private classes

	/// <summary>
	/// Holds one grid corner's vertex index; when several vertices map to the same corner, the last
	/// one in vertex order wins.
	/// </summary>
	private class GridNodeData
	{
		public readonly int m_VertexIndex;

		public GridNodeData(int a_VertexIndex)
		{
			m_VertexIndex = a_VertexIndex;
		}
	}
	#endregion // Private classes

	#region Private fields

	private Mesh		m_TerrainMesh;
	private District	m_District;

	private GridNodeData[,]	m_GridNodes;

	private Vector3			m_MeshWorldOrigin;
	/// <summary>
	/// Working copy of the mesh colours, edited by CalculateMorph and written back only in
	/// CommitMorphing.
	/// </summary>
	private Color32[]		m_VertexColors;

	#endregion // Private fields

	#region Construction / Destruction methods

	private TerrainMorpher(Vector3 a_MeshWorldOrigin, Mesh a_Mesh, District a_District)
	{
		m_TerrainMesh = a_Mesh;
		m_District = a_District;
		m_MeshWorldOrigin = a_MeshWorldOrigin;

		// MarkDynamic hints to Unity that this mesh will be updated often.
		m_TerrainMesh.MarkDynamic();
		InitGrid(a_District.Grid);
	}

	private void InitGrid(DistrictGrid a_DistrictGrid)
	{
		// One node per cell corner, hence Width+1 by Height+1; corners without a vertex stay null
		// and are skipped when morphing.
		m_GridNodes = new GridNodeData[a_DistrictGrid.Width + 1, a_DistrictGrid.Height + 1];
		m_VertexColors = m_TerrainMesh.colors32;

		Vector3[] verts = m_TerrainMesh.vertices;
		for (int vi = 0; vi < verts.Length; vi++)
		{
			if (!IsVertexExcluded(vi))
			{
				Vector3 vertWorldPos = FromLocalToWorldSpace(verts[vi]);
				IntVector2 nodeCoords = GetNodeCoordinatesForWorldPosition(vertWorldPos);
				m_GridNodes[nodeCoords.x, nodeCoords.y] = new GridNodeData(vi);
			}
		}
	}

	public static TerrainMorpher Create(District a_District)
	{
		if (a_District.TerrainMeshFilter == null)
		{
			return null;
		}

		MeshFilter terrainMeshFilter = a_District.TerrainMeshFilter;
		if (terrainMeshFilter.sharedMesh == null)
		{
			Debug.LogError("TerrainMorpher.Create: No mesh found on MeshFilter" + a_District.TerrainMeshFilter);
			return null;
		}

		// Disable static flags, otherwise we can't change the mesh at runtime.
		terrainMeshFilter.gameObject.isStatic = false;

		// MeshFilter.mesh gives this object its own mesh instance, so colour edits do not change
		// the shared asset.
		return new TerrainMorpher(terrainMeshFilter.transform.position, terrainMeshFilter.mesh, a_District);
	}

	#endregion // Construction / Destruction methods

	#region Methods

	public void MorphWithStructure(Structure a_Structure, bool a_Invert)
	{
		if (!IsExcludedFromMorphing(a_Structure))
		{
			CalculateMorph(a_Structure.GridPosition, a_Structure.GridDimensions, a_Invert);
			CommitMorphing();
		}
	}

	/// <summary>
	/// Recomputes the old footprint before the new one, so corners vacated by a move are refreshed
	/// too, with one commit for both.
	/// </summary>
	public void MorphWithStructure(Structure a_Structure, IntVector2 a_OldPosition, bool a_Invert)
	{
		if (!IsExcludedFromMorphing(a_Structure))
		{
			CalculateMorph(a_OldPosition, a_Structure.GridDimensions, a_Invert);
			CalculateMorph(a_Structure.GridPosition, a_Structure.GridDimensions, a_Invert);
			CommitMorphing();
		}
	}

	private void CalculateMorph(IntVector2 a_Position, IntVector2 a_Dimensions, bool a_Invert)
	{
		int floorXMin = a_Position.x;
		int floorZMin = a_Position.y;
		int floorXMax = floorXMin + a_Dimensions.x;
		int floorZMax = floorZMin + a_Dimensions.y;

		IntVector2 cell;
		IntVector2 corner;
		// Bounds are inclusive: a 2x2 footprint at (4,6) visits corners x 4..6 and z 6..8, nine in
		// all.
		for (int floorX = floorXMin; floorX <= floorXMax; ++floorX)
		{
			for (int floorZ = floorZMin; floorZ <= floorZMax; ++floorZ)
			{
				GridNodeData node = m_GridNodes[floorX, floorZ];
				if (node != null)
				{
					corner.x = floorX;
					corner.y = floorZ;
					int sum_morph = 0; 
					int num_morph = 0;

					// The cells touching this corner, up to four, are those at x-1..x and z-1..z.
					for (int i = floorX - 1; i <= floorX; ++i)
					{
						for (int j = floorZ - 1; j <= floorZ; ++j)
						{
							cell.x = i;
							cell.y = j;

							Structure neighbourStructure = m_District.GetStructureAtPosition(cell);
							if (neighbourStructure != null && !IsExcludedFromMorphing(neighbourStructure))
							{
								++num_morph;
								sum_morph += neighbourStructure.GetMorphingColor(corner).a;
							}
						}
					}

					// Averages the alpha of the counted neighbours; with none, Max keeps the
					// divisor at 1 and the result is 0. Two neighbours with alpha 200 and 100 give
					// 150, or 105 when inverted.
					byte finalMorph = (byte)(sum_morph / Mathf.Max(num_morph, 1));
					if (a_Invert)
					{
						finalMorph = (byte)Mathf.Clamp(255 - finalMorph,0,255);
					}
					m_VertexColors[node.m_VertexIndex].a = finalMorph;
				}
			}
		}
	}

	private void CommitMorphing()
	{
		m_TerrainMesh.colors32 = m_VertexColors;
	}

	private static bool IsExcludedFromMorphing(Structure a_Structure)
	{
		return a_Structure.Definition.m_StructureType == GameData.EStructureType.Destructible ||
			a_Structure.Definition.m_StructureType == GameData.EStructureType.Roadblock ||
			a_Structure.Definition.m_StructureType == GameData.EStructureType.Turret;
	}

	public void DrawGizmos()
	{
	}

	#endregion // Methods

	#region Private methods

	/// <summary>
	/// Nodes sit 6 units apart, with node y running along negative z: an offset of (12, 0, -18)
	/// from the origin gives node (2, 3). Results are clamped into the grid.
	/// </summary>
	private IntVector2 GetNodeCoordinatesForWorldPosition(Vector3 a_Position)
	{
		Vector3 origin = m_MeshWorldOrigin;
		a_Position -= origin;

		Vector2 nodeCoords = new Vector2(a_Position.x, -a_Position.z);
		nodeCoords /= 6.0f;
		nodeCoords.x = Mathf.Round(nodeCoords.x);
		nodeCoords.y = Mathf.Round(nodeCoords.y);

		IntVector2 nodeCoordsInt = new IntVector2(nodeCoords);
		nodeCoordsInt.x = Mathf.Clamp(nodeCoordsInt.x, 0, m_GridNodes.GetLength(0) - 1);
		nodeCoordsInt.y = Mathf.Clamp(nodeCoordsInt.y, 0, m_GridNodes.GetLength(1) - 1);

		return nodeCoordsInt;
	}

	/// <summary>
	/// Vertices whose uv.x is zero or below are left out of the grid.
	/// </summary>
	private bool IsVertexExcluded(int a_VertexIndex)
	{
		return m_TerrainMesh.uv[a_VertexIndex].x <= float.Epsilon;
	}

	private Vector3 FromLocalToWorldSpace(Vector3 a_Vertex)
	{
		return m_MeshWorldOrigin + a_Vertex;
	}

	#endregion // Private methods
}
