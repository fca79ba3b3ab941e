using UnityEngine;
using Xunit;

/// <summary>
/// The offline server's leaderboards shown by a LeaderboardList as the leaderboards screen holds it (rows made
/// from its row prefab).
/// </summary>
public class LeaderboardTests : GameTestBase
{
	private static LeaderboardList LoadList()
	{
		Engine.RegisterScene("LeaderboardTestScene", delegate()
		{
			// The row prefab sits apart from the list, inactive, as a prefab would.
			GameObject row = new GameObject("LeaderboardRow");
			row.AddComponent<LeaderboardInfo>();
			row.SetActive(false);
			LeaderboardList list = new GameObject("LeaderboardList").AddComponent<LeaderboardList>();
			Set(list, "m_ListItemPrefab", row);
		});
		Application.LoadLevel("LeaderboardTestScene");
		return Object.FindObjectOfType<LeaderboardList>();
	}

	private static T Row<T>(Transform a_Grid, int a_Index, string a_Field)
	{
		return Get<T>(a_Grid.GetChild(a_Index).GetComponent<LeaderboardInfo>(), a_Field);
	}

	[Fact]
	public void OfflineLeaderboardFillsOneRowPerEntryWithThePlayerMarked()
	{
		LogInOffline();
		LeaderboardList list = LoadList();
		LeaderboardEntry[] entries = null;
		int[] allies = null;
		int playerIndex = -2;
		ServerAPI.Get().GetLeaderboard(100, (a_Entries, a_Allies, a_Index) => { entries = a_Entries; allies = a_Allies; playerIndex = a_Index; }, null);
		Assert.Equal(7, entries.Length);
		// Rank the player as the second entry, as the server would.
		playerIndex = 1;

		list.Refresh(LeaderboardList.ELeaderboardType.Global, LeaderboardInfo.EMode.Trophies, entries, allies, playerIndex);

		Transform grid = Get<UIGrid>(list, "m_Grid").transform;
		Assert.Equal(entries.Length, grid.childCount);
		Assert.Equal("1", Row<UILabel>(grid, 0, "m_Position").text);
		Assert.Equal(entries[6].UserName, Row<UILabel>(grid, 6, "m_PlayerName").text);
		Assert.True(Row<GameObject>(grid, 1, "m_BackgroundPlayer").activeSelf);
		Assert.True(Row<GameObject>(grid, 0, "m_BackgroundOtherPlayers").activeSelf);

		// A player ranked past the shown entries takes the last row with their own position.
		list.Refresh(LeaderboardList.ELeaderboardType.Ally, LeaderboardInfo.EMode.Trophies, entries, new int[0], 57);
		Assert.Equal(entries.Length, grid.childCount);
		Assert.Equal("57", Row<UILabel>(grid, 6, "m_Position").text);
		Assert.True(Row<GameObject>(grid, 6, "m_BackgroundPlayer").activeSelf);
	}
}
