using Xunit;

/// <summary>
/// The offline login as the program runs it, on the shipped game data.
/// </summary>
public class OfflineLoginTests : GameTestBase
{
	[Fact]
	public void LocalLoginBuildsThePlayerFromTheGameData()
	{
		Player player = LogInOffline();

		Assert.Equal(GameData.InitialPlayerData.m_Rank, player.Rank);
		Assert.Contains(player.Data.m_AvailableUnits, a_Unit => a_Unit != null);
		Assert.True(player.Challenges.NumChallenges > 0);
		Assert.Equal(GameData.Challenges.m_Daily[0], player.Challenges.m_Daily[0].m_Definition);
		Assert.True(player.Challenges.m_DailyDeadlineUTC > 0);
		Assert.True(player.Energy > 0);
	}
}
