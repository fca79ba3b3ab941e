using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The ally calls on the offline server (search, invite, the allies list, accept, decline, remove) and
/// gifting a unit, as AlliesScreen calls them through Player and ServerAPI.
/// </summary>
public class AllyTests : GameTestBase
{
	public AllyTests()
	{
		// The offline server keeps its accepted allies in a static list that outlives a test.
		((List<Ally>)typeof(LocalServerAPI).GetField("m_FakeAllies", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
	}

	private static Ally Search(string a_Name)
	{
		Ally found = null;
		bool done = false;
		ServerAPI.Get().SearchUser(a_Name, a_Ally => { found = a_Ally; done = true; }, () => done = true);
		RunUntil(() => done);
		return found;
	}

	private static void UpdateAllies(Player a_Player)
	{
		bool done = false;
		a_Player.UpdateAllies(a_Completed => done = true, null);
		RunUntil(() => done);
	}

	[Fact]
	public void InvitedUserFoundBySearchJoinsTheAlliesListAndCanBeRemoved()
	{
		Player player = LogInOffline();
		Assert.Null(Search("blake"));
		Ally found = Search("Blake");
		Assert.True(player.CanBeInvited(found.UserID));

		bool invited = false;
		ServerAPI.Get().InviteAlly(found.UserID, () => invited = true, null);
		Assert.True(invited);
		// The offline server accepts the invite a frame later.
		Engine.Tick();
		Engine.Tick();
		UpdateAllies(player);
		Ally ally = Assert.Single(player.Allies);
		Assert.Equal("Blake", ally.Name);
		// The list's update asks for the new ally's avatar.
		RunUntil(() => ally.Avatar.Texture != null, 90);
		Assert.NotNull(ally.AssistingUnit);
		Assert.True(ally.IsAvailableToAssist(player.NowUTC));
		Assert.False(player.CanBeInvited(found.UserID));

		// Accepting an invite always fails offline; declining succeeds.
		ServerAPI.EErrorCode? error = null;
		player.AcceptAlly(Search("Casey"), null, a_Error => error = a_Error);
		Assert.Equal(ServerAPI.EErrorCode.Error_RetryCanceled, error);
		Assert.Single(player.Allies);
		bool declined = false;
		ServerAPI.Get().DeclineAlly("1000000003", () => declined = true, null);
		RunUntil(() => declined);

		player.BossAssistingAlly = ally;
		bool removed = false;
		player.RemoveAlly(ally.UserID, () => removed = true, null);
		RunUntil(() => removed);
		Assert.Empty(player.Allies);
		Assert.Null(player.BossAssistingAlly);
		UpdateAllies(player);
		Assert.Empty(player.Allies);
	}

	[Fact]
	public void GiftedUnitLeavesTheArsenal()
	{
		Player player = LogInOffline();
		AvailableUnit unit = System.Array.Find(player.Data.m_AvailableUnits, a_Unit => a_Unit != null && !BaseEditorFunctions.IsDistrictSlot(a_Unit.m_SlotID));
		int owned = player.Data.m_NumUnitsOwned;
		int unitsChanged = 0;
		player.PlayerUnitsChanged += () => unitsChanged++;
		bool done = false;

		player.GiveUser("1000000001", unit, a_Completed => done = true, null);
		RunUntil(() => done);

		Assert.Null(player.Data.m_AvailableUnits[unit.m_SlotID]);
		Assert.Equal(owned - 1, player.Data.m_NumUnitsOwned);
		Assert.Equal(1, unitsChanged);
	}

	[Fact]
	public void AllyListMergesInPlaceAndAssistWaitsADay()
	{
		System.DateTime now = new System.DateTime(2024, 1, 2, 12, 0, 0, System.DateTimeKind.Utc);
		Ally kept = new Ally("Old", "1", 3, null, now);
		Ally dropped = new Ally("Gone", "2", 4, null, now);
		List<Ally> list = new List<Ally> { kept, dropped };
		int changes = 0;
		kept.HasChanged += () => changes++;

		UpdateAllyList.Update(list, new List<Ally> { new Ally("New name", "1", 5, null, now.AddHours(-30)), new Ally("Added", "3", 1, null, now) });

		Assert.Equal(new[] { "1", "3" }, list.ConvertAll(a_Ally => a_Ally.UserID));
		Assert.Same(kept, list[0]);
		Assert.Equal("New name", kept.Name);
		Assert.Equal(5, kept.Rank);
		Assert.True(changes > 0);
		// 24 hours after its last use an ally can assist again.
		System.TimeSpan left;
		Assert.True(kept.IsAvailableToAssist(now, out left));
		Assert.False(list[1].IsAvailableToAssist(now.AddHours(23), out left));
		Assert.Equal(System.TimeSpan.FromHours(1), left);
		Assert.True(list[1].IsAvailableToAssist(now.AddHours(24)));
	}
}
