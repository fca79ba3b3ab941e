/// <summary>
/// Holds its own copies of name, rank, credits, coins, trophies and experience, and pushes them to
/// a PlayerInfoBar only when Update is called. This lets the bar show values that differ from the
/// live player data. The one-argument constructor copies every value from Player; the other takes
/// them explicitly. The Sync methods re-copy single values from Player. Update turns rank and
/// experience into a progress fraction through PlayerFunctions and passes the snap flag on to the
/// bar.
/// </summary>
public class ManualPlayerInfoBar
{
	private PlayerInfoBar m_PlayerInfoBar;

	public ManualPlayerInfoBar(PlayerInfoBar a_PlayerInfoBar)
	{
		m_PlayerInfoBar = a_PlayerInfoBar;

		SyncToPlayer();
	}

	public ManualPlayerInfoBar(PlayerInfoBar a_PlayerInfoBar, string a_Name, int a_Rank, int a_Credits, int a_Coins, int a_Trophies, int a_Experience)
	{
		m_PlayerInfoBar = a_PlayerInfoBar;

		Name = a_Name;
		Rank = a_Rank;
		Credits = a_Credits;
		Coins = a_Coins;
		Trophies = a_Trophies;
		Experience = a_Experience;
	}

	public string Name { get; set; }
	public int Rank { get; set; }
	public int Credits { get; set; }
	public int Coins { get; set; }
	public int Trophies { get; set; }
	public int Experience { get; set; }

	public PlayerInfoBar PlayerInfoBar
	{
		get
		{
			return m_PlayerInfoBar;
		}
	}

	public void Update(bool a_Snap)
	{
		float progressPercentage = PlayerFunctions.GetProgressToNextRank(Rank, Experience);
		m_PlayerInfoBar.SetValues(Name, Rank, Credits, Coins, Trophies, progressPercentage, a_Snap);
	}

	public void SyncToPlayer()
	{
		SyncNameWithPlayerData();
		SyncRankWithPlayerData();
		SyncCreditsWithPlayerData();
		SyncCoinsWithPlayerData();
		SyncTrophiesWithPlayerData();
		SyncExperienceWithPlayerData();
	}

	public void SyncNameWithPlayerData()
	{
		Name = Player.Get().Name;
	}

	public void SyncRankWithPlayerData()
	{
		Rank = Player.Get().Rank;
	}

	public void SyncCreditsWithPlayerData()
	{
		Credits = Player.Get().Credits;
	}

	public void SyncCoinsWithPlayerData()
	{
		Coins = Player.Get().Coins;
	}

	public void SyncTrophiesWithPlayerData()
	{
		Trophies = Player.Get().Trophies;
	}

	public void SyncExperienceWithPlayerData()
	{
		Experience = Player.Get().Experience;
	}
}
