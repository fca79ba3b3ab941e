// Stand-in of the Unity engine (see README): layer masks and the project's layer names (Unity's built-in layers,
// then the game's from layer 8 in the order of src/Layers.cs).
namespace UnityEngine
{
	/// <summary>A bit mask of layers that converts to and from int.</summary>
	[System.Serializable]
	public struct LayerMask
	{
		private static readonly string[] s_Names =
		{
			"Default", "TransparentFX", "Ignore Raycast", "", "Water", "", "", "",
			"world", "player", "enemies", "playerProjectile", "enemyProjectile", "playerTouchCollision",
			"enemyTouchCollision", "PlayerRangeCheck", "EnemyRangeCheck", "pickups", "ground", "playerShield",
			"enemyShield", "InGameGUI", "structures", "playerDrone", "enemyDrone", "", "", "", "", "", "", ""
		};

		[SerializeField] private int m_Mask;

		public int value
		{
			get { return m_Mask; }
			set { m_Mask = value; }
		}

		public static implicit operator int(LayerMask a_Mask)
		{
			return a_Mask.m_Mask;
		}

		public static implicit operator LayerMask(int a_Mask)
		{
			LayerMask mask = new LayerMask();
			mask.m_Mask = a_Mask;
			return mask;
		}

		/// <summary>The layer index of a name, or -1 when no layer has it.</summary>
		public static int NameToLayer(string a_Name)
		{
			if (string.IsNullOrEmpty(a_Name))
			{
				return -1;
			}
			return System.Array.IndexOf(s_Names, a_Name);
		}
	}
}
