/*
 * Stands in for the remote game server when play is local: each ServerAPI request is answered on
 * the device, mostly by invoking the success callback at once or after a coroutine yield, with
 * fixed or random results. Player state is loaded from and saved to local XML through Player, and
 * Save runs after most state-changing requests so that the next LoginPlayer reads it back. Reward,
 * energy and rank effects are handed to ServerAPIUtils together with the PlayerUpdateCache, which
 * SetPlayerUpdateCache must supply before any method that uses it is called. Social features draw
 * on a fixed table of seven fake users and a static list of accepted allies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LocalServerAPI : ServerAPI
{
	private const int s_DummyUserID = -1;

	/// <summary>
	/// Fake users for matchmaking, search, invites, news and leaderboards. Ranks are drawn once,
	/// when the class is initialised. Random.Range with int bounds excludes the upper bound, so
	/// each rank is 1 to 39. UserIDs are numeric strings because LoadMatchmakingOpponents converts
	/// them with Convert.ToInt32.
	/// </summary>
	private static readonly Ally[] s_FakeUserData = new Ally[]
	{
		new Ally("Avery", "1000000001", UnityEngine.Random.Range(1, 40), null, default(System.DateTime)),
		new Ally("Blake", "1000000002", UnityEngine.Random.Range(1, 40), null, default(System.DateTime)),
		new Ally("Casey", "1000000003", UnityEngine.Random.Range(1, 40), null, default(System.DateTime)),
		new Ally("Devon", "1000000004", UnityEngine.Random.Range(1, 40), null, default(System.DateTime)),
		new Ally("Emery", "1000000005", UnityEngine.Random.Range(1, 40), null, default(System.DateTime)),
		new Ally("Finley", "1000000006", UnityEngine.Random.Range(1, 40), null, default(System.DateTime)),
		new Ally("Harper", "1000000007", UnityEngine.Random.Range(1, 40), null, default(System.DateTime))
	};

	/// <summary>
	/// Static, so it is shared by every instance and lasts as long as the class.
	/// FakeAccept_Coroutine adds to it and RemoveAlly_Fake removes from it. LoadAllies_Fake passes
	/// this list object itself to its caller.
	/// </summary>
	protected static readonly List<Ally> m_FakeAllies = new List<Ally>();

	/// <summary>
	/// Set only through SetPlayerUpdateCache. LoginPlayer, the attack, event, base and reward
	/// methods and GetNews all dereference it.
	/// </summary>
	private PlayerUpdateCache m_PlayerUpdateCache;

	/// <summary>
	/// The callers yield this result inside Unity coroutines, and yielding null resumes a coroutine
	/// on the next frame.
	/// </summary>
	private System.Collections.IEnumerator WaitForServerSeconds(float a_Seconds)
	{
		return null;
	}

	private static int GetRandomUnitLevel(GameData.UnitDefinition a_Def)
	{
		// Rarity is 1-based, so rarity 1 reads entry 0 of the table. The upper bound of
		// Random.Range is exclusive, so a table value of 30 gives levels 1 to 29.
		int maxLevel = GameData.MaxLevelForRarity[a_Def.m_Rarity - 1];
		return UnityEngine.Random.Range(1, maxLevel);
	}

	protected override void OnDestroy()
	{
	}

	public override void LoginPlayer(string a_FacebookAccessToken, Action<PlayerData, System.DateTime> a_Callback, Action<ServerAPI.EErrorCode> a_ErrorCallback)
	{
		// All login work runs inside the delegate passed to GameData.LoadGameData, so nothing is
		// loaded or reported until that coroutine invokes it.
		CoroutineExecutor.Get().StartCoroutine(GameData.LoadGameData(delegate
		{
			// Marks the point at which success has been reported. An exception thrown after it, by
			// a_Callback itself or by the cache updates, is only logged and does not also trigger
			// the error callback.
			bool callbackInvoked = false;
			try
			{
				PlayerData playerData = Player.Get().LoadLocalDataFromXML(this.ServerID, PlayerData.ERecentRaidDebug.GenerateRandomResults);
				if (playerData == null)
				{
					// When no save exists, fresh starting data is built. It is not written to disk
					// until a later Save.
					playerData = LocalServerAPI.GetInitialPlayerData();
				}
				int epochTime = (int)ServerDataUtils.ToEpochTime(System.DateTime.UtcNow);
				ChallengeProgressTable challengeProgress = playerData.m_ChallengeProgress;
				// Deadlines fall 600 and 1800 seconds after now, that is 10 and 30 minutes, and
				// the same two durations are passed alongside them.
				challengeProgress.SetDeadlines(epochTime + 600, epochTime + 1800, 600, 1800);
				AnalyticsManager.Get().InitialiseAnalytics(s_DummyUserID, false);
				callbackInvoked = true;
				a_Callback(playerData, System.DateTime.UtcNow);
				// Passes seconds-per-energy times max energy, for example 300 × 20 = 6000. This
				// needs SetPlayerUpdateCache to have been called before login.
				this.m_PlayerUpdateCache.UpdateEnergy(GameData.GameValues.SecondsPerEnergy * GameData.GameValues.MaxEnergy);
				this.m_PlayerUpdateCache.UpdateNews(true);
			}
			catch (System.Exception e)
			{
				Debug.LogException(e);
				if (!callbackInvoked && a_ErrorCallback != null)
				{
					// Every failure before the callback is reported as Error_RetryCanceled.
					a_ErrorCallback(ServerAPI.EErrorCode.Error_RetryCanceled);
				}
			}
		}));
	}

	public override void LinkFacebook(string a_FacebookAccessToken, Action a_Success, Action<ServerAPI.EErrorCode> a_ErrorCallback)
	{
		// Linking and unlinking always succeed at once, and the token is not read.
		a_Success();
	}

	public override void UnlinkFacebook(string a_FacebookAccessToken, Action a_Success, Action<ServerAPI.EErrorCode> a_ErrorCallback)
	{
		a_Success();
	}

	public override void SetDisabledNotifications(Player a_Player)
	{
		this.Save();
	}

	public override void Rename(string a_Name, Action<ChallengeUpdates> a_Success, Action<ServerAPI.EErrorCode> a_Failure)
	{
		a_Success(null);
	}

	public override void LogOut()
	{
	}

	public override bool IsLocalServer()
	{
		return true;
	}

	public override string ServerID
	{
		get
		{
			return string.Empty;
		}
	}

	public override int Version
	{
		get
		{
			return 0;
		}
	}

	public override void SetHashCode(string a_AssetfilesHash)
	{
	}

	public override void SetPlayerUpdateCache(PlayerUpdateCache a_Cache)
	{
		this.m_PlayerUpdateCache = a_Cache;
	}

	public override void LoadMatchmakingOpponents(Action<List<Opponent>> a_Callback, Action a_CancelCallback)
	{
		// The upper bound is exclusive, so Range(0, Length) picks an index from 0 to 6.
		Ally ally = LocalServerAPI.s_FakeUserData[UnityEngine.Random.Range(0, LocalServerAPI.s_FakeUserData.Length)];
		List<Opponent> list = new List<Opponent>(1);
		// Exactly one opponent is returned, synchronously, and it always has the same three-unit
		// dummy squad.
		list.Add(new Opponent(System.Convert.ToInt32(ally.UserID), ally.Name, ally.Rank, 50, 1100, PackedRaidSquad.CreateDummySquad()));
		a_Callback(list);
	}

	public override void StartCampaignAttack(int a_MissionID, int a_SpecialEventID, Action a_Callback, Action a_ErrorCallback)
	{
		ServerAPIUtils.StartCampaignAttack(this.m_PlayerUpdateCache, a_Callback);
	}

	public override void StartPVPAttack(Opponent a_Opponent, int a_SpecialEventID, Action<PlayerData, RaidDistricts> a_Callback, Action<ServerAPI.EErrorCode> a_ErrorCallback)
	{
		ServerAPIUtils.StartPVPAttack(a_Opponent, this.m_PlayerUpdateCache, a_Callback);
	}

	public override void StartEvent(int a_StageId, int a_SpecialEventID, string a_AllyID, Action<ChallengeUpdates> a_Callback, Action<ServerAPI.EErrorCode> a_Failure)
	{
		// Stays 0 unless there is a current boss stage above 0, an active boss event and a
		// matching stage definition.
		int energySeconds = 0;
		System.DateTime utcNow = System.DateTime.UtcNow;
		int currentBossStage = Player.Get().GetCurrentBossStage(utcNow);
		if (currentBossStage > 0)
		{
			GameData.BossEvent activeBossEvent = GameData.GetActiveBossEvent(utcNow);
			if (activeBossEvent != null)
			{
				GameData.BossEventStage eventStage = activeBossEvent.GetEventStage(currentBossStage);
				if (eventStage != null)
				{
					energySeconds = eventStage.m_RequiredEnergy;
				}
			}
		}
		ServerAPIUtils.UpdateEnergySeconds(energySeconds, this.m_PlayerUpdateCache);
		a_Callback(null);
	}

	public override void RequiredUpdateBase(BaseUpdateInput a_Input, Action<RankUpData, System.DateTime?, CurrencyData, ChallengeUpdates> a_Success)
	{
		ServerAPIUtils.RequiredUpdateBase(a_Input, this.m_PlayerUpdateCache, false, a_Success);
		this.Save();
	}

	public override void UpdateBase(BaseUpdateInput a_Input, Action<CurrencyData, ChallengeUpdates> a_Success)
	{
		// The callback is optional here and receives nulls. The player is saved whether or not it
		// is given.
		if (a_Success != null)
		{
			a_Success(null, null);
		}
		this.Save();
	}

	public override void UnlockDistrict(BaseUpdateInput a_BaseUpdate, int a_DistrictId, uint a_GeneratorPos, uint a_RoadblockPos, Action<RankUpData, ChallengeUpdates> a_Success)
	{
		ServerAPIUtils.UnlockDistrict(a_DistrictId, this.m_PlayerUpdateCache, a_Success);
		this.Save();
	}

	public override void GetAssetFiles(Action<List<string>, string> a_Callback)
	{
		// No asset files are listed. Only the base location is returned, as the absolute URI
		// string that Uri builds from the local DLC export path.
		List<string> assetFiles = new List<string>();
		string localExportedDLCPath = DLCConstants.LocalExportedDLCPath;
		string absoluteUri = new Uri(localExportedDLCPath).AbsoluteUri;
		a_Callback(assetFiles, absoluteUri);
	}

	public override void FuseUnits(BaseUpdateInput a_Input, int a_BaseUnitSlotId, long a_BaseUnitBitField, int[] a_MaterialUnitSlotIds, Action<AvailableUnit, CurrencyData, CurrencyData, ChallengeUpdates> a_Success)
	{
		// Fusing and evolving report nulls for the unit and both currency results, then persist
		// the current player.
		a_Success(null, null, null, null);
		this.Save();
	}

	public override void EvolveUnit(BaseUpdateInput a_BaseUpdate, int a_BaseUnitSlotId, int a_MaterialUnitSlotId, Action<AvailableUnit, CurrencyData, CurrencyData, ChallengeUpdates> a_Success)
	{
		a_Success(null, null, null, null);
		this.Save();
	}

	public override void SellUnit(BaseUpdateInput a_BaseUpdate, int a_UnitSlotId, Action<int, ChallengeUpdates> a_Success)
	{
		// Reports -1 as the sale result.
		a_Success(-1, null);
		this.Save();
	}

	public override void FinishCampaignAttack(int a_MissionID, bool a_HasWon, int a_UnitCredits, int a_EnemiesTotal, int a_EnemiesKilled, int[] a_FreeUnitIndices, bool a_Aborted, Action<FinishMissionData, List<ItemContent>> a_Callback)
	{
		ServerAPIUtils.FinishCampaignAttack(a_MissionID, a_HasWon, a_EnemiesTotal, a_EnemiesKilled, a_FreeUnitIndices, a_Aborted, this.m_PlayerUpdateCache, a_Callback);
		this.Save();
	}

	public override void FinishPVPAttack(string a_DefenderUserID, int a_UnitCreditsCollected, int a_StructureCreditsCollected, int a_StolenCredits, int a_KilledDistrict, int[] a_DistrictInfo, int a_EnemiesTotal, int a_EnemiesKilled, int a_Vehicles, int[] a_FreeUnitIndices, bool a_Aborted, Action<FinishMissionData, int> a_Callback)
	{
		// The defender ID has to match one of the fake users, as handed out by
		// LoadMatchmakingOpponents. The trophy total sent is the current value plus 5, for example
		// 120 gives 125.
		Ally ally = Array.Find<Ally>(LocalServerAPI.s_FakeUserData, (Ally a) => a.UserID == a_DefenderUserID);
		int trophyTotal = Player.Get().Trophies + 5;
		// A negative a_KilledDistrict is passed on as true.
		ServerAPIUtils.FinishPVPAttack(ally.Rank, trophyTotal, a_KilledDistrict < 0, a_EnemiesTotal, a_EnemiesKilled, a_FreeUnitIndices, a_Aborted, this.m_PlayerUpdateCache, a_Callback);
		this.Save();
	}

	public override void FinishEvent(int a_StageId, int a_UnitCredits, bool a_HasWon, int[] a_FreeUnitIndices, bool a_Aborted, int a_Vehicles, Action<FinishMissionData> a_Success)
	{
		List<ItemContent> list = new List<ItemContent>();
		// Items are generated only on a win. A loss or an abort returns an empty list.
		if (a_HasWon)
		{
			list = ServerAPIUtils.GenerateRandomAttackItems(1, a_FreeUnitIndices);
		}
		DateTime utcNow = System.DateTime.UtcNow;
		GameData.BossEvent activeBossEvent = GameData.GetActiveBossEvent(utcNow);
		// Aborting grants 0 XP. Otherwise the XP comes from the active boss event's stage for
		// a_StageId.
		int xpToAdd = (!a_Aborted) ? GameData.GetEventXP(activeBossEvent.GetEventStage(a_StageId), a_HasWon, null) : 0;
		RankUpData rankData;
		ServerAPIUtils.CalculateRankXPCoinsAndUpdateEnergy(this.m_PlayerUpdateCache, xpToAdd, out rankData);
		if (a_Success != null)
		{
			a_Success(new FinishMissionData(rankData, list, null, null));
		}
		this.Save();
	}

	public override void RequestItemPurchase(System.DateTime a_DateTime, GameData.ShopItem.ECURRENCYTYPE a_Currency, GameData.ShopItem a_ItemList, int[] a_FreeUnitIndices, Action<List<ItemContent>, ChallengeUpdates> a_Success, Action<ServerAPI.EErrorCode> a_ErrorCallback)
	{
		List<ItemContent> list = new List<ItemContent>();
		// Only gacha shop items produce content, one item built from the first free unit index, so
		// that array needs at least one entry for gacha purchases. Other item types succeed with
		// an empty list.
		if (a_ItemList.m_ShopItemType == GameData.ShopItem.ESHOPITEMTYPE.GACHA)
		{
			list.Add(ServerAPIUtils.CreateRandomGachaItem(1, a_FreeUnitIndices[0], ItemSourceGacha.EGachaType.Purchase));
		}
		if (a_Success != null)
		{
			a_Success(list, null);
		}
		this.Save();
	}

	public override void ProcessCoinPurchase(string a_Receipt, Action<int> a_Success, Action a_VerificationFailed)
	{
		// Reports the new coin total as the current coins plus 100, for example 250 gives 350. The
		// receipt is not read.
		a_Success(Player.Get().Coins + 100);
		this.Save();
	}

	public override void GetUserAvatar(string a_GreeUserID, Action<Texture2D> a_Success, Action a_Failure)
	{
		CoroutineExecutor.Get().StartCoroutine(this.LoadUserAvatar_Coroutine(a_GreeUserID, a_Success, a_Failure));
	}

	private System.Collections.IEnumerator LoadUserAvatar_Coroutine(string a_GreeUserID, Action<Texture2D> a_Success, Action a_Failure)
	{
		// The argument ranges from 1 to 2 because Random.value lies in [0, 1].
		yield return this.WaitForServerSeconds(UnityEngine.Random.value * 1f + 1f);
		// Success needs a Texture2D resource named "avatar"; without one, the failure callback
		// runs.
		Texture2D avatar = Resources.Load("avatar") as Texture2D;
		if (avatar != null)
		{
			if (a_Success != null)
			{
				a_Success(avatar);
			}
		}
		else if (a_Failure != null)
		{
			a_Failure();
		}
		yield break;
	}

	public override void SearchUser(string a_UserName, Action<Ally> a_Success, Action a_Failure)
	{
		CoroutineExecutor.Get().StartCoroutine(this.SearchUser_Coroutine(a_UserName, a_Success, a_Failure));
	}

	private System.Collections.IEnumerator SearchUser_Coroutine(string a_UserName, Action<Ally> a_Success, Action a_Failure)
	{
		yield return this.WaitForServerSeconds(2f);
		// The match is an exact, case-sensitive string comparison on the whole name.
		Ally foundAlly = Array.Find<Ally>(LocalServerAPI.s_FakeUserData, (Ally a) => a.Name == a_UserName);
		if (foundAlly != null)
		{
			// The result is a copy of the fake user with no unit attached.
			Ally ally = new Ally(foundAlly.Name, foundAlly.UserID, foundAlly.Rank, null, default(System.DateTime));
			if (a_Success != null)
			{
				a_Success(ally);
			}
		}
		else if (a_Failure != null)
		{
			a_Failure();
		}
		yield break;
	}

	public override void GiveUser(string a_UserID, AvailableUnit a_AvailableUnit, Action<ChallengeUpdates> a_Success, Action<ServerAPI.EErrorCode> a_Failure)
	{
		if (a_Success != null)
		{
			a_Success(null);
		}
	}

	public override void InviteAlly(string a_UserID, Action a_Success, Action<ServerAPI.EErrorCode> a_Failure)
	{
		Ally acceptedAlly = Array.Find<Ally>(LocalServerAPI.s_FakeUserData, (Ally a) => a.UserID == a_UserID);
		// Acceptance is scheduled only for a known fake user who is not already in m_FakeAllies.
		bool acceptanceDue = acceptedAlly != null && LocalServerAPI.m_FakeAllies.Find((Ally a) => a.UserID == a_UserID) == null;
		// Success is reported before the simulated acceptance, which adds the ally after the
		// coroutine's wait.
		if (a_Success != null)
		{
			a_Success();
		}
		if (acceptanceDue)
		{
			CoroutineExecutor.Get().StartCoroutine(this.FakeAccept_Coroutine(acceptedAlly));
		}
	}

	public override void DebugAddCredits(int a_Amount, Action a_Success)
	{
		a_Success();
		this.Save();
	}

	public override void DebugAddCoins(int a_Amount, Action a_Success)
	{
		a_Success();
		this.Save();
	}

	public override void DebugAddRank(int a_Amount, Action a_Success)
	{
		a_Success();
		this.Save();
	}

	public override void DebugResetAllChallenges(Action a_Success)
	{
		a_Success();
	}

	public override void DebugCompleteAllChallenges(Action a_Success)
	{
		a_Success();
	}

	public override void AddBlockToRequestQueue()
	{
	}

	public override void GetNews(int[] a_FreeUnitIndices, Action<GetNewsData> a_Callback, Action<ServerAPI.EErrorCode> a_Failure)
	{
		// With an empty array nothing happens and neither callback is invoked, because the daily
		// item needs the first free unit index.
		if (a_FreeUnitIndices.Length > 0)
		{
			this.m_PlayerUpdateCache.UpdateNews(false);
			GetNewsData getNewsData = new GetNewsData();
			getNewsData.m_DailyItems.Add(ServerAPIUtils.CreateRandomGachaItem(1, a_FreeUnitIndices[0], ItemSourceGacha.EGachaType.Daily));
			Ally ally = LocalServerAPI.s_FakeUserData[UnityEngine.Random.Range(0, LocalServerAPI.s_FakeUserData.Length)];
			GameData.UnitDefinition randomUnitDef = GameData.GetRandomUnitDef();
			AvailableUnit unit = AvailableUnit.CreateWithLevel(randomUnitDef, LocalServerAPI.GetRandomUnitLevel(randomUnitDef), -1);
			getNewsData.m_NewAllies = new List<Ally>(1);
			getNewsData.m_NewAllies.Add(new Ally(ally.Name, ally.UserID, ally.Rank, unit, System.DateTime.MinValue));
			// The invite count is always 5.
			getNewsData.m_NewInvites = 5;
			a_Callback(getNewsData);
		}
	}

	public override void ClaimChallengeRewards(int[] a_ChallengeIndices, int[] a_FreeUnitIndices, Action<List<ItemContent>, RankUpData, int[], ChallengeUpdates> a_Success)
	{
		List<ItemContent> list = new List<ItemContent>();
		int freeIndex = 0;
		int totalXp = 0;
		// Even positions give 500 XP each. Odd positions each use the next free unit index for a
		// gacha item, and once those run out, odd positions give nothing. For example, 3
		// challenges with 1 free index give XP, gacha, XP: 1000 XP and three items.
		for (int j = 0; j < a_ChallengeIndices.Length; j++)
		{
			if (j % 2 == 0)
			{
				list.Add(new ItemContent_Xp(500, new ItemSourceGacha(ItemSourceGacha.EGachaType.Challenge)));
				totalXp += 500;
			}
			else if (freeIndex < a_FreeUnitIndices.Length)
			{
				list.Add(ServerAPIUtils.CreateRandomGachaItem(1, a_FreeUnitIndices[freeIndex], ItemSourceGacha.EGachaType.Challenge));
				freeIndex++;
			}
		}
		RankUpData rankData;
		// Only the XP part goes through the rank calculation. The gacha items are returned as they
		// are.
		ServerAPIUtils.CalculateRankXPCoinsAndUpdateEnergy(this.m_PlayerUpdateCache, totalXp, out rankData);
		// The claimed indices are echoed back unchanged.
		a_Success(list, rankData, a_ChallengeIndices, null);
	}

	private System.Collections.IEnumerator FakeAccept_Coroutine(Ally a_InvitedAlly)
	{
		yield return this.WaitForServerSeconds(3f);
		GameData.UnitDefinition def = GameData.GetRandomUnitDef();
		AvailableUnit unit = AvailableUnit.CreateWithLevel(def, LocalServerAPI.GetRandomUnitLevel(def), -1);
		Ally ally = new Ally(a_InvitedAlly.Name, a_InvitedAlly.UserID, a_InvitedAlly.Rank, unit, System.DateTime.MinValue);
		// Each ally gets a freshly generated random unit when accepted.
		LocalServerAPI.m_FakeAllies.Add(ally);
		yield break;
	}

	public override void AcceptAlly(string a_UserID, Action<ChallengeUpdates> a_Success, Action<ServerAPI.EErrorCode> a_Failure)
	{
		// Accepting always fails with Error_RetryCanceled, and success is never invoked.
		if (a_Failure != null)
		{
			a_Failure(ServerAPI.EErrorCode.Error_RetryCanceled);
		}
	}

	public override void DeclineAlly(string a_UserID, Action a_Success, Action a_Failure)
	{
		CoroutineExecutor.Get().StartCoroutine(this.DeclineAlly_Fake(a_UserID, a_Success, a_Failure));
	}

	private System.Collections.IEnumerator DeclineAlly_Fake(string a_UserID, Action a_Success, Action a_Failure)
	{
		yield return this.WaitForServerSeconds(1f);
		if (a_Success != null)
		{
			a_Success();
		}
		yield break;
	}

	public override void RemoveAlly(string a_UserID, Action a_Success, Action a_Failure)
	{
		CoroutineExecutor.Get().StartCoroutine(this.RemoveAlly_Fake(a_UserID, a_Success, a_Failure));
	}

	private System.Collections.IEnumerator RemoveAlly_Fake(string a_UserID, Action a_Success, Action a_Failure)
	{
		yield return this.WaitForServerSeconds(1f);
		// Removes every entry with that ID, so duplicates go too. An unknown ID still reports
		// success.
		LocalServerAPI.m_FakeAllies.RemoveAll((Ally a) => a.UserID == a_UserID);
		if (a_Success != null)
		{
			a_Success();
		}
		yield break;
	}

	public override void LoadAllies(Action<List<Ally>, ChallengeUpdates> a_Success, Action a_Failure)
	{
		CoroutineExecutor.Get().StartCoroutine(this.LoadAllies_Fake(a_Success, a_Failure));
	}

	private System.Collections.IEnumerator LoadAllies_Fake(Action<List<Ally>, ChallengeUpdates> a_Success, Action a_Failure)
	{
		yield return this.WaitForServerSeconds(3f);
		if (a_Success != null)
		{
			a_Success(LocalServerAPI.m_FakeAllies, null);
		}
		yield break;
	}

	public override void LoadInvites(Action<List<Ally>> a_Success, Action a_Failure)
	{
		CoroutineExecutor.Get().StartCoroutine(this.LoadInvites_Fake(a_Success, a_Failure));
	}

	private System.Collections.IEnumerator LoadInvites_Fake(Action<List<Ally>> a_Success, Action a_Failure)
	{
		yield return this.WaitForServerSeconds(2f);
		if (a_Success != null)
		{
			// Invites and recommendations both return a fresh random subset, so repeated calls
			// differ.
			a_Success(this.GetRandomSubset(LocalServerAPI.s_FakeUserData));
		}
		yield break;
	}

	public override void LoadRecommended(Action<List<Ally>> a_Success, Action a_Failure)
	{
		CoroutineExecutor.Get().StartCoroutine(this.LoadRecommended_Fake(a_Success, a_Failure));
	}

	private System.Collections.IEnumerator LoadRecommended_Fake(Action<List<Ally>> a_Success, Action a_Failure)
	{
		yield return this.WaitForServerSeconds(2f);
		if (a_Success != null)
		{
			a_Success(this.GetRandomSubset(LocalServerAPI.s_FakeUserData));
		}
		yield break;
	}

	public override void GetLeaderboard(int a_Count, Action<LeaderboardEntry[], int[], int> a_Success, Action<ServerAPI.EErrorCode> a_Failure)
	{
		List<LeaderboardEntry> list = new List<LeaderboardEntry>();
		// Builds one entry per fake user, seven in all, whatever a_Count is.
		foreach (Ally ally in LocalServerAPI.s_FakeUserData)
		{
			list.Add(new LeaderboardEntry
			{
				UserName = ally.Name,
				Rank = UnityEngine.Random.Range(1, 10),
				Score = UnityEngine.Random.Range(1, 1000)
			});
		}
		// The third value is drawn from -1 to 6, and the second array is always empty.
		a_Success(list.ToArray(), new int[0], UnityEngine.Random.Range(-1, LocalServerAPI.s_FakeUserData.Length));
	}

	public override void GetDailyLeaderboard(int a_Count, Action<LeaderboardEntry[], int[], int> a_Success, Action<ServerAPI.EErrorCode> a_Failure)
	{
		this.GetLeaderboard(a_Count, a_Success, a_Failure);
	}

	public override void GetAllyLeaderboard(Action<LeaderboardEntry[], int[], int> a_Success, Action<ServerAPI.EErrorCode> a_Failure)
	{
		// The ally variants use a fixed count of 10, and both daily variants return the same
		// random data as GetLeaderboard.
		this.GetLeaderboard(10, a_Success, a_Failure);
	}

	public override void GetAllyDailyLeaderboard(Action<LeaderboardEntry[], int[], int> a_Success, Action<ServerAPI.EErrorCode> a_Failure)
	{
		this.GetLeaderboard(10, a_Success, a_Failure);
	}

	private void Save()
	{
		// Writes under the same ServerID that LoginPlayer loads with, so saved state is what the
		// next login reads back.
		Player.Get().SaveToLocalXML(this.ServerID);
	}

	public override void Reset()
	{
		// Replaces the whole player with fresh starting data and saves it at once, overwriting the
		// previous save.
		Player.Get().Data = LocalServerAPI.GetInitialPlayerData();
		this.Save();
	}

	private static PlayerData GetInitialPlayerData()
	{
		PlayerData playerData = new PlayerData(1, false, GameData.InitialPlayerData, PlayerData.ERecentRaidDebug.GenerateRandomResults);
		playerData.m_LastCompletedEventBossStageID = 0;
		int slotID = 0;
		// Non-null units get consecutive slot IDs in array order, and null entries are skipped
		// without using up an ID. For example, [unit, null, unit] gets IDs 0 and 1.
		Array.ForEach<AvailableUnit>(playerData.m_AvailableUnits, new Action<AvailableUnit>(delegate(AvailableUnit a)
		{
			if (a != null)
			{
				a.SetSlotID(slotID++);
			}
		}));
		// Moves the units in slots 0 to 2 into the slots used by squad positions 0 to 2. This
		// needs the slot IDs set above.
		for (int i = 0; i < 3; i++)
		{
			playerData.SwapUnitsInSlots(i, BaseEditorFunctions.GetUnitSlotForSquadIndex(i));
		}
		// Adds one preset ID for each of districts 1 to 4, in that order. It is -1 when a district
		// has no possible presets.
		for (int j = 0; j < 4; j++)
		{
			int districtId = j + 1;
			List<int> possibleDestructiblePresetIDsForDistrict = GameData.GetPossibleDestructiblePresetIDsForDistrict(districtId);
			int presetID = -1;
			if (possibleDestructiblePresetIDsForDistrict.Count > 0)
			{
				presetID = possibleDestructiblePresetIDsForDistrict[UnityEngine.Random.Range(0, possibleDestructiblePresetIDsForDistrict.Count)];
			}
			playerData.m_DestructiblePresetIDs.Add(presetID);
		}
		// Runs after the presets are chosen because the starting district reads preset entry 0.
		LocalServerAPI.SetInitialDistrictData(playerData);
		return playerData;
	}

	protected static void SetInitialDistrictData(PlayerData a_PlayerData)
	{
		// The starting district has ID 0 and three level-1 unit-slot structures, indices 0 to 2,
		// at positions (0,0), (1,3) and (0,6).
		DistrictData districtData = new DistrictData();
		districtData.m_DistrictID = 0;
		districtData.SetDestructiblePresetID(a_PlayerData.GetDestructiblePresetID(0));
		a_PlayerData.m_Districts.Add(districtData);
		for (int i = 0; i < 3; i++)
		{
			StructurePlacement structurePlacement = new StructurePlacement(GameData.EStructureType.UnitSlot);
            structurePlacement.Index = i;
            structurePlacement.Level = 1;

            if (i == 0)
            {
                structurePlacement.Position = new IntVector2(0, 0);
            }
            else if (i == 1)
            {
                structurePlacement.Position = new IntVector2(1, 3);
            }
            else
            {
                structurePlacement.Position = new IntVector2(0, 6);
            }
			districtData.m_Structures.Add(structurePlacement);
		}
	}

	private List<Ally> GetRandomSubset(Ally[] a_Source)
	{
		List<Ally> list = new List<Ally>(a_Source.Length);
		foreach (Ally ally in a_Source)
		{
			// Each fake user is kept independently with probability one half, so the result can
			// hold anywhere from 0 to 7 allies, 3.5 on average.
			if (UnityEngine.Random.value < 0.5f)
			{
				GameData.UnitDefinition def = GameData.GetRandomUnitDef();
				AvailableUnit unit = AvailableUnit.CreateWithLevel(def, LocalServerAPI.GetRandomUnitLevel(def), -1);
				list.Add(new Ally(ally.Name, ally.UserID, ally.Rank, unit, System.DateTime.MinValue));
			}
		}
		return list;
	}

	private void VerifyNonTutorial()
	{
	}

	public override void CompleteGuide(Player.EGuides a_Guides)
	{
		// Completing a guide or the tutorial only persists the current player. Tutorial completion
		// reports success with null before saving.
		this.VerifyNonTutorial();
		this.Save();
	}

	public override void CompleteTutorial(int a_XP, int a_Credits, int a_Coins, int a_CaptainUnitPoints, EMedalType a_MissonOneMedal, uint a_RoadblockPos, uint a_GeneratorPos, uint a_SiloPos, int a_SteelGeneratorTime, AvailableUnit[] a_AcquiredUnits, Action<ChallengeUpdates> a_Success)
	{
		this.VerifyNonTutorial();
		a_Success(null);
		this.Save();
	}
}
