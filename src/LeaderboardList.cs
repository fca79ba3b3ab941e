/*
 * Builds a scrolling leaderboard. Each Refresh destroys the earlier rows and adds one prefab row
 * per entry under the grid. Every row gets a displayed position and a Player, Ally or Other type,
 * and then the grid is repositioned and the draggable panel reset.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class LeaderboardList : MonoBehaviour
{
	public enum ELeaderboardType
	{
		Global,							// Leaderboard of every player
		Ally							// Leaderboard of friends
	}

	// Clears and then populates the leaderboard
	public void Refresh(ELeaderboardType a_Type, LeaderboardInfo.EMode a_Mode, LeaderboardEntry[] a_Entries, int a_PlayerIndex)
	{
		// An empty ally array means the lookup never marks a row as an ally.
		Refresh(a_Type, a_Mode, a_Entries, new int[0], a_PlayerIndex);
	}

	public void Refresh(ELeaderboardType a_Type, LeaderboardInfo.EMode a_Mode, LeaderboardEntry[] a_Entries, int[] a_AllyIndices, int a_PlayerIndex)
	{
		Clear();
		
		for (int l_index = 0, numEntries = a_Entries.Length; l_index < numEntries; l_index++)
		{
			LeaderboardEntry l_Entry = a_Entries[l_index];
			
			GameObject l_GameObject = NGUITools.AddChild(m_GridGameObject, m_ListItemPrefab);
			LeaderboardInfo l_LeaderboardInfo = l_GameObject.GetComponent<LeaderboardInfo>();

			// If the player's zero-based index is past the list, the last row is treated as the
			// player's own entry and shows a_PlayerIndex as its position; with 10 entries and
			// index 57, that row shows 57.
			if (l_index == numEntries - 1 && a_PlayerIndex >= numEntries)
			{
				l_LeaderboardInfo.Set(a_PlayerIndex, l_Entry, LeaderboardInfo.EEntryType.Player, a_Mode);
			}
			else
			{
				// Other rows show a one-based position, so index 0 shows "1".
				l_LeaderboardInfo.Set(l_index + 1, l_Entry, GetEntryType(a_Type, l_index, a_PlayerIndex, a_AllyIndices), a_Mode);
			}

			m_Items.Add(l_GameObject);
		}	
		
		m_Grid.Reposition(false);
		// Returns the panel to its start position after the rebuild.
		m_DraggablePanel.ResetPosition();
    }

	public void Clear()
	{
		foreach (GameObject l_GameObject in m_Items)
		{
			// Destroy only takes effect at the end of the frame, so detaching first keeps the old
			// row out of the grid when Refresh repositions it.
			l_GameObject.transform.parent = null;
			Object.Destroy(l_GameObject);
		}
		
		m_Items.Clear();
	}

	void Awake()
	{
		m_Items = new List<GameObject>();
		m_GridGameObject = m_Grid.gameObject;
	}

    // What type of entry is the player at the index?
    LeaderboardInfo.EEntryType GetEntryType(ELeaderboardType a_Type, int a_EntryIndex, int a_PlayerIndex, int[] a_AllyIndices)
    {
        // The player match wins first. On an Ally board every other row is an ally; otherwise a
        // row is an ally only if its index is in a_AllyIndices.
        LeaderboardInfo.EEntryType l_Type = LeaderboardInfo.EEntryType.Other;

        if (a_EntryIndex == a_PlayerIndex)
        {
            l_Type = LeaderboardInfo.EEntryType.Player;
        } else if (a_Type == ELeaderboardType.Ally)
        {
            l_Type = LeaderboardInfo.EEntryType.Ally;
        } else
        {
            for (int l_AllyIndex = 0; l_AllyIndex < a_AllyIndices.Length; l_AllyIndex++)
            {
                if (a_AllyIndices[l_AllyIndex] == a_EntryIndex)
                {
                    l_Type = LeaderboardInfo.EEntryType.Ally;
                    break;
                }
            }
        }

        return l_Type;
	}

	#region Fields

#pragma warning disable 0649

	[SerializeField] GameObject 		m_ListItemPrefab 	= null;
	[SerializeField] UIDraggablePanel 	m_DraggablePanel 	= null;
	[SerializeField] UIGrid 			m_Grid 				= null;

#pragma warning restore 0649

	List<GameObject> 					m_Items;
	GameObject 							m_GridGameObject;

	#endregion	
}
