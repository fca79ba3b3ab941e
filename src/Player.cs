/*
 * Keeps the logged-in player's state in one static instance and routes changes to it through the
 * server. Most actions build their request from local data and call ServerAPI, or ServerAPIUtils
 * with the update cache while the main tutorial is pending. Only in the success callback do they
 * write m_PlayerData, send analytics and raise PlayerInfoChanged or PlayerUnitsChanged. Base edits
 * arrive as an edited PlayerData copy, and GetBaseUpdate diffs that copy against the held data to
 * build the request. Credits are mirrored in a Revisionable that is synced before and submitted
 * after each credit change. Most replies carry ChallengeUpdates, which ProcessChallengeUpdates
 * folds into the challenge table before the caller's callback runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using VGLocalization;
using UnityEngine;


/// <summary>
/// Reached through the static m_Instance. Most members read m_PlayerData without a null check, so
/// Data must be assigned, which LogIn does, before they are used.
/// </summary>
public class Player
{
	/// <summary>
	/// Localization key for the name shown by Name while the main tutorial guide bit is not yet
	/// set.
	/// </summary>
	private const string TutorialPlayerName = "Label_TutorialPlayerName";
	/// <summary>
	/// Base name of the tutorial save file. GetSaveDataFilepath adds an optional save ID and the
	/// extension.
	/// </summary>
	private const string TutorialDataFileName = "TutorialV1";
	private const string PlayerDataFileName = "Player";
	private const string PlayerDataFileExtension = ".xml";
	/// <summary>
	/// Bits stored in PlayerData.m_DisabledNotifications, where a set bit means that kind of
	/// notification is off. IsSet uses 1L because the enum is long, and an int shift of 63 would
	/// not reach bit 63.
	/// </summary>
	[Flags]
	public enum ENotificationTypes : long
	{
		Foundry				= 1 << 0,
		Fuel				= 1 << 1,
		Events				= 1 << 2,
		Social				= 1 << 3,
		IsSet				= 1L << 63
	}
    /// <summary>
    /// Bits kept in PlayerData.m_TutorialMask. Bits 5, 7 and 11 have no name. All is ~0, so after
    /// CompleteTutorial ORs it in, IsTutorialStageCompleted returns true for every stage.
    /// </summary>
    [Flags]
    public enum ETutorialStages
    {
        TutorialStart   = 1 << 0,
		CoreGame		= 1 << 1,
        Fusion			= 1 << 2,
        Fuel            = 1 << 3,
        Mission01       = 1 << 4,
        District01      = 1 << 6,
		Foundry         = 1 << 8,
        PvPBriefing     = 1 << 9,
        PvPMission      = 1 << 10,
        Collecting      = 1 << 12,
		Outro			= 1 << 13,
        All             = ~0,
    }

	/// <summary>
	/// Bits kept in PlayerData.m_GuidesMask. IsGuideCompleted needs every bit of the queried value
	/// set, so asking about All is true only when the whole mask is set.
	/// </summary>
	[Flags]
	public enum EGuides
	{
		None				= 0,
		MainTutorial   		= 1 << 0,
		Evolution      		= 1 << 1,
		EventBriefing    	= 1 << 2,
		BossBattle      	= 1 << 3,
		CombatLog			= 1 << 4,
		StructureUpgrading	= 1 << 5,
		MissionBriefing 	= 1 << 6,
		OpponentInfo		= 1 << 7,
		DailyReward			= 1 << 8,
		RankUp				= 1 << 9,
		Rare				= 1 << 10,
		ChapterComplete		= 1 << 11,
		Allies				= 1 << 12,
		Leaderboard			= 1 << 13,
		SupplyCrate			= 1 << 14,
		Shields				= 1 << 15,
		BaseEditor			= 1 << 16,

		All					= ~0
	}

	/// <summary>
	/// Null until Data is assigned. Almost every property below dereferences it.
	/// </summary>
	private PlayerData			m_PlayerData					= null;
	private bool				m_LoginSequenceFinished			= false;
	private bool				m_DebugMode						= false;

	/// <summary>
	/// Server time at login. NowUTC adds the real time elapsed since m_SecondsSinceStartupAtLogin
	/// to it.
	/// </summary>
	private DateTime			m_ServerLoginUTC;
	/// <summary>
	/// Created on the first LogIn and also handed to ServerAPI. Energy, news and the tutorial-path
	/// ServerAPIUtils calls all read or update this shared cache.
	/// </summary>
	private PlayerUpdateCache	m_PlayerUpdateCache;
	private static Player		m_Instance;
	/// <summary>
	/// Mirror of the credit count. It is rebuilt from PlayerData.m_Credits whenever Data is set,
	/// then synced before and submitted after each local credit change.
	/// </summary>
	private Revisionable<int>	m_Credits;
	private List<Ally>			m_Allies						= new List<Ally>();
	private UserAvatar			m_Avatar						= new UserAvatar();
	/// <summary>
	/// Stays -1 until a login reply arrives, so NowUTC has no meaning before then;
	/// TryGetValidNowUTC guards on that.
	/// </summary>
	private float				m_SecondsSinceStartupAtLogin	= -1f;

	/// <summary>
	/// Holds one flag per EChallengeCategory, indexed by the enum value cast to int. This assumes
	/// the category values run from 0 up without gaps.
	/// </summary>
	private class UnclaimedChallengeRewardsFlags
	{
		public readonly bool[]	m_UnclaimedRewards				= new bool[Enum.GetNames(typeof(EChallengeCategory)).Length];

		public bool AnyUnclaimedRewards
		{
			// Scans the flags and stops at the first true. With all flags false, or with an empty
			// array, it returns false.
			get { bool result = false; foreach (bool b in m_UnclaimedRewards) { if (b) { result = true; break; } } return result; }
		}
	}
	/// <summary>
	/// Last state reported through the unclaimed-reward events. UpdateUnclaimedChallengeRewards
	/// compares it with the current state so the events fire only on a change.
	/// </summary>
	private UnclaimedChallengeRewardsFlags	m_HadUnclaimedChallengeRewards	= new UnclaimedChallengeRewardsFlags();
	/// <summary>
	/// Current per-category state, recomputed from the challenge table by
	/// UpdateUnclaimedChallengeRewards.
	/// </summary>
	private UnclaimedChallengeRewardsFlags	m_HasUnclaimedChallengeRewards	= new UnclaimedChallengeRewardsFlags();

	/// <summary>
	/// Cached matchmaking list, handed out from its last element. Null means the next
	/// GetMatchmakingOpponent must fetch a new list, and SetRank resets it to null.
	/// </summary>
	private List<Opponent>		m_RetrievedOpponents			= null;

	/// <summary>
	/// Completions collected across several server replies until
	/// ShowAndClearPendingNewlyCompletedChallenges shows them. Null when nothing is pending.
	/// </summary>
	private List<ChallengeProgress>	m_PendingNewlyCompletedChallenges	= null;
	public void AddPendingNewlyCompletedChallenges(List<ChallengeProgress> a_NewlyCompletedChallenges)
	{
		// The first call after a clear passes a null current list to
		// ChallengeUtils.MergeChallengeLists.
		m_PendingNewlyCompletedChallenges = ChallengeUtils.MergeChallengeLists(m_PendingNewlyCompletedChallenges, a_NewlyCompletedChallenges);
	}
	public void ShowAndClearPendingNewlyCompletedChallenges(Action<ChallengeProgress> a_GoToChallengesScreen = null, Action a_AllClosed = null)
	{
		// The list is handed to the popups first, and the field is cleared afterwards. Clearing
		// replaces the field with null and leaves the list already passed to the popups as it was.
		Popups.ShowChallengeCompletePopups(m_PendingNewlyCompletedChallenges, a_GoToChallengesScreen, a_AllClosed);
		ClearPendingNewlyCompletedChallenges();
	}
	public void ClearPendingNewlyCompletedChallenges()
	{
		m_PendingNewlyCompletedChallenges = null;
	}

	/// <summary>
	/// Number of squad positions. Squad indices 0 to 2 map to unit slots through
	/// BaseEditorFunctions.
	/// </summary>
	public const int			SquadSize						= 3;
	/// <summary>
	/// How many free arsenal indices GetNews offers the server for placing units received as daily
	/// rewards or gifts.
	/// </summary>
	private const int			NumNewsUnitIndices				= 11;
	private const int			NumShopPurchaseGachaIndices		= 10;
	/// <summary>
	/// Multiplied by the number of challenges claimed. Claiming 2 challenges offers the server up
	/// to 10 free indices.
	/// </summary>
	private const int			NumClaimChallengeRewardsUnitIndicesPerChallenge	= 5;

	public event Action PlayerInfoChanged = null;
	public event Action PlayerReset = null;
	public event Action<bool> OnNewsStatusChanged = null;
	public event Action PlayerUnitsChanged = null;
	public event Action<bool> OnUnclaimedChallengeRewardsStatusChanged = null;
	public event Action<bool[]> OnUnclaimedChallengeRewardsPerCategoryStatusChanged = null;

	public ENotificationTypes DisabledNotifications
	{
		get { return m_PlayerData.m_DisabledNotifications; }
	}
	public bool FoundryNotificationsEnabled
	{
		get { return (m_PlayerData.m_DisabledNotifications & ENotificationTypes.Foundry) == 0; }
		// XOR flips the bit only when the requested state differs from the current one. For
		// example, setting false while enabled sets the Foundry bit, and setting true while
		// enabled XORs with 0 and changes nothing. The change stays local until
		// ApplyDisabledNotifications.
		set { m_PlayerData.m_DisabledNotifications ^= (value != FoundryNotificationsEnabled ? ENotificationTypes.Foundry : 0); }
	}
	public bool FuelNotificationsEnabled
	{
		get { return (m_PlayerData.m_DisabledNotifications & ENotificationTypes.Fuel) == 0; }
		set { m_PlayerData.m_DisabledNotifications ^= (value != FuelNotificationsEnabled ? ENotificationTypes.Fuel : 0); }
	}
	public bool EventNotificationsEnabled
	{
		get { return (m_PlayerData.m_DisabledNotifications & ENotificationTypes.Events) == 0; }
		set { m_PlayerData.m_DisabledNotifications ^= (value != EventNotificationsEnabled ? ENotificationTypes.Events : 0); }
	}
	public bool SocialNotificationsEnabled
	{
		get { return (m_PlayerData.m_DisabledNotifications & ENotificationTypes.Social) == 0; }
		set { m_PlayerData.m_DisabledNotifications ^= (value != SocialNotificationsEnabled ? ENotificationTypes.Social : 0); }
	}

	/// <summary>
	/// Returns a clone so callers can inspect revisions without touching the instance's own mirror.
	/// </summary>
	public Revisionable<int> GetCreditsClone()
	{
		return m_Credits.Clone();
	}

	/// <summary>
	/// Replaces any earlier instance. Handlers subscribed to the old instance's events are not
	/// moved to the new one.
	/// </summary>
	public static Player CreateInstance()
	{
		m_Instance = new Player();
		return m_Instance;
	}
	public static Player Get()
	{
		return m_Instance;
	}
	public static bool TryGetInstance(out Player a_Player)
	{
		a_Player = m_Instance;
		return m_Instance != null;
	}

	/// <summary>
	/// Returns false until the login reply has set the clock, and a_NowUTC is then
	/// default(DateTime). Use this instead of NowUTC when login may not have finished.
	/// </summary>
	public static bool TryGetValidNowUTC(out DateTime a_NowUTC)
	{
		if (m_Instance != null && m_Instance.m_LoginSequenceFinished)
		{
			a_NowUTC = m_Instance.NowUTC;
			return true;
		}
		a_NowUTC = new DateTime();
		return false;
	}

	/// <summary>
	/// Returns null before login completes or while the main tutorial is pending, so special events
	/// never show during the tutorial.
	/// </summary>
	public static GameData.SpecialEvent GetCurrentSpecialEvent()
	{
		if (m_Instance != null && m_Instance.m_LoginSequenceFinished && m_Instance.IsTutorialCompleted())
		{
			return GameData.GetCurrentSpecialEvent(m_Instance.NowUTC);
		}
		return null;
	}

	public static void DestroyInstance()
	{
		m_Instance = null;
	}

	public PlayerData Data
	{
		get { return m_PlayerData; }
		// Assigning the data also rebuilds the credit mirror from the new m_Credits and recomputes
		// the unclaimed-reward flags, which may raise the unclaimed-reward events.
		set {
			m_PlayerData = value;
			m_Credits = Revisionable<int>.CreateInitial(m_PlayerData.m_Credits);
			UpdateUnclaimedChallengeRewards(m_PlayerData.m_ChallengeProgress);
		}
	}
	public string Name
	{
		get
		{
			if (IsTutorialCompleted())
			{
				return m_PlayerData.m_Name;
			}
			// Until the main tutorial guide is done, the stored name is hidden and a localized
			// placeholder is returned.
			LocalizedText tutorialPlayerName = new LocalizedText(TutorialPlayerName);
			return tutorialPlayerName.ToString();
		}
	}
	public int Coins
	{
		get { return m_PlayerData.m_Coins; }
	}
	public int Trophies
	{
		get { return m_PlayerData.m_Trophies; }
		// Raises PlayerInfoChanged on every assignment. ProcessMissionCompleted writes the field
		// directly and so raises nothing here.
		private set
		{
			m_PlayerData.m_Trophies = value;
			OnPlayerInfoChanged();
		}
	}

	public bool HasReachedUnitsSoftCap
	{
		// With MaxPlayerUnits 100, 96 units owned and an offset of 5, there are 4 free indices, so
		// the soft cap is reached while the hard cap is not.
		get { return NumFreeUnitIndices <= GameData.GameValues.MaxUnitsSoftcapOffset; }
	}
	public bool HasReachedUnitsHardCap
	{
		get { return (NumFreeUnitIndices <= 0); }
	}
	public int NumFreeUnitIndices
	{
		// Goes to zero or below when m_NumUnitsOwned reaches MaxPlayerUnits.
		// HasReachedUnitsHardCap is true in that case.
		get { return GameData.GameValues.MaxPlayerUnits - m_PlayerData.m_NumUnitsOwned; }
	}

	public UserAvatar Avatar
	{
		get { return m_Avatar; }
	}
	public List<Ally> Allies
	{
		get { return m_Allies; }
	}
	public Ally BossAssistingAlly
	{
		// Stored on PlayerData rather than on this object, so it lives and is saved with the rest
		// of the data.
		get { return Data.m_BossAssistingAlly; }
		set { Data.m_BossAssistingAlly = value; }
	}
	public AvailableUnit[] AvailableUnits
	{
		get { return m_PlayerData.m_AvailableUnits; }
	}
	public List<DistrictData> Districts
	{
		get { return m_PlayerData.m_Districts; }
	}
	public bool DebugMode
	{
		get { return m_DebugMode; }
		set { m_DebugMode = value; }
	}
	public bool IsLoggedIn
	{
		get { return m_LoginSequenceFinished; }
	}
	public int Credits
	{
		// Read from the Revisionable's repository value rather than from PlayerData.m_Credits. The
		// two agree after each SubmitValue.
		get { return m_Credits.RepositoryValue; }
	}
	public int MaxCredits
	{
		get { return m_PlayerData.m_MaxCredits; }
	}
	public int Experience
	{
		get { return m_PlayerData.m_Experience; }
	}
	public int Rank
	{
		get { return m_PlayerData.m_Rank; }
	}

	public float ProgressToNextRank
	{
		get { return PlayerFunctions.GetProgressToNextRank(Rank, Experience); }
	}
	public int RankUpExperienceCost
	{
		get { return PlayerFunctions.GetRankUpExperienceCostForRank(Rank); }
	}

	public int Energy
	{
		get
		{
			// No cache exists before the first LogIn, so energy reads as 0.
			if (m_PlayerUpdateCache == null)
			{
				return 0;
			}

			int seconds = m_PlayerUpdateCache.GetEnergySeconds();
			// Fuel is held as accumulated seconds. For example, 1000 seconds at 300 seconds per
			// energy gives 3.33, floored to 3. Dividing as float before flooring makes negative
			// seconds round down, and Mathf.Max later turns that into 0.
			long energy = (long)Math.Floor((float)seconds / GameData.GameValues.SecondsPerEnergy);
			int maxEnergy = GameData.GameValues.MaxEnergy;
			if (energy > maxEnergy)
			{
				return maxEnergy;
			}
			return Mathf.Max(0, (int)energy);
		}
	}
	public int EnergyCountdownSeconds
	{
		get
		{
			// This property has no null guard on the cache, so it must only be read after login.
			int seconds = m_PlayerUpdateCache.GetEnergySeconds();
			// Aims at one energy above the current level, or at MaxEnergy when full. For example,
			// 1000 seconds at 300 per energy gives energy 3, a target of 4 and a countdown of 1200
			// minus 1000, which is 200 seconds. When full the result is zero or negative.
			int nextEnergyLevel = Energy >= GameData.GameValues.MaxEnergy ? GameData.GameValues.MaxEnergy : Energy + 1;
			return (nextEnergyLevel * GameData.GameValues.SecondsPerEnergy) - seconds;
		}
	}

	public int GetSecondsUntilEnergyAt(int a_Energy)
	{
		int secondsAtEnergy = a_Energy * GameData.GameValues.SecondsPerEnergy;
		int seconds = m_PlayerUpdateCache.GetEnergySeconds();
		// Comes out negative when the energy level has already been passed. For example, asking
		// about 2 energy with 1000 seconds stored gives 600 minus 1000, which is -400.
		int timeToEnergy = secondsAtEnergy - seconds;
		return timeToEnergy;
	}

	public DateTime LoginUTC
	{
		get { return m_ServerLoginUTC; }
	}
	public DateTime NowUTC
	{
		// Uses the device's real-time clock since startup, so it keeps advancing while the game
		// runs and stays tied to the server's login time.
		get { return m_ServerLoginUTC.AddSeconds(VGTime.realtimeSinceStartup - m_SecondsSinceStartupAtLogin); }
	}

	public int FinalMissionID
	{
		get
		{
			// Picks the last mission of type CHAPTEREND or CAMPAIGN in MissionDescriptions order,
			// so that order decides which mission counts as final.
			GameData.MissionDefinition lastMission = GameData.MissionDescriptions.FindLast(
				(GameData.MissionDefinition mission) =>
				{
					return (mission.MissionType == GameData.EMissionType.CHAPTEREND) || (mission.MissionType == GameData.EMissionType.CAMPAIGN);
				}
			);
			return lastMission.MissionID;
		}
	}
	public int LastUnlockedMissionID
	{
		// The stored value can run one past the final mission, because winning the last unlocked
		// mission increments it. With a final ID of 40 and a stored 41, this returns 40.
		get { return Mathf.Min(m_PlayerData.m_LastUnlockedMissionID, FinalMissionID); }
	}

	public bool HasNews
	{
		get { return m_PlayerUpdateCache.HasNews(); }
	}

	public ChallengeProgressTable Challenges
	{
		get { return Data.m_ChallengeProgress; }
	}
	public bool HasUnclaimedChallengeRewardsInCategory(EChallengeCategory a_Category)
	{
		// The index is the category cast to int, matching how UpdateUnclaimedChallengeRewards
		// fills the array.
		return m_HasUnclaimedChallengeRewards.m_UnclaimedRewards[(int)a_Category];
	}
	public bool HasUnclaimedChallengeRewards
	{
		get { return m_HasUnclaimedChallengeRewards.AnyUnclaimedRewards; }
	}

	public void LogIn(String a_AccessToken, Action a_LoggedInCallback, Action<ServerAPI.EErrorCode> a_ErrorCallback)
	{
		// A second call after a finished login only logs an error. The callbacks are not invoked.
		if (m_LoginSequenceFinished)
		{
			Debug.LogError("Attempting to log in twice");
			return;
		}

		ServerAPI serverAPI = ServerAPI.Get();
		// The cache is created once and reused on later logins. Its news callback forwards to
		// OnNewsStatusChanged subscribers.
		if (m_PlayerUpdateCache == null)
		{
			m_PlayerUpdateCache = new PlayerUpdateCache(NotifyNewsStatusChanged);
			serverAPI.SetPlayerUpdateCache(m_PlayerUpdateCache);
		}

		// request login
		serverAPI.LoginPlayer(a_AccessToken,
		(PlayerData a_Data, DateTime a_ServerLoginUTC) =>
		{
			// The clock is anchored and the login flag set before Data is assigned, so handlers
			// raised from the setter or the analytics calls already see a valid NowUTC and
			// IsLoggedIn.
			m_ServerLoginUTC = a_ServerLoginUTC;
			m_SecondsSinceStartupAtLogin = VGTime.realtimeSinceStartup;
			m_LoginSequenceFinished = true;

			string saveID = serverAPI.ServerID;
			// A server tutorial mask of 0 means no stage is recorded server-side. A local tutorial
			// file for this server ID then replaces the server data, and `??` keeps the server
			// data when that load returns null.
			if (a_Data.m_TutorialMask == 0 && HasTutorialData(saveID))
			{
				a_Data = LoadTutorialDataFromXML(a_Data.m_UserId, a_Data.m_FBLinked, saveID) ?? a_Data;
			}

			Data = a_Data;
			AnalyticsManager.Get().TrackCurrentUserState();
			AnalyticsManager.Get().TrackLoad(AnalyticsManager.ELoadStep.User_Logged_In);
			OnPlayerInfoChanged();

			if (a_LoggedInCallback != null)
			{
				a_LoggedInCallback();
			}
			// The avatar is requested after the caller's callback. Its texture arrives later and
			// raises PlayerInfoChanged again.
			UpdateAvatar(null, null);			
		},
		a_ErrorCallback);
	}

	/// <summary>
	/// Repeats the login call only to re-anchor the clock. The returned PlayerData is ignored and
	/// no error callback is passed.
	/// </summary>
	public void ReLogInWithoutDataSync(Action a_Success)
	{
		string accessToken = FB.IsLoggedIn ? FB.AccessToken : null;
		// request login without syncing player data
		ServerAPI.Get().LoginPlayer(accessToken,
		(PlayerData a_Data, DateTime a_ServerLoginUTC) =>
		{
			m_ServerLoginUTC = a_ServerLoginUTC;
			m_SecondsSinceStartupAtLogin = VGTime.realtimeSinceStartup;
			if (a_Success != null)
			{
				a_Success();
			}
		},
		null);
	}

	public void Rename(string a_Name, Action<List<ChallengeProgress>> a_Success, Action<ServerAPI.EErrorCode> a_Failure)
	{
		ServerAPI.Get().Rename(a_Name, (ChallengeUpdates a_ChallengeUpdates)=>
		{
			// The name changes locally only after the server accepts it. The caller's callback
			// runs before PlayerInfoChanged.
			m_PlayerData.m_Name = a_Name;
			List<ChallengeProgress> newlyCompletedChallenges = ProcessChallengeUpdates(a_ChallengeUpdates);
			if (a_Success != null)
			{
				a_Success(newlyCompletedChallenges);
			}
			OnPlayerInfoChanged();
		},
		a_Failure);
	}

	public void ApplyDisabledNotifications()
	{
		// Sends this whole object. The notification setters only change the local mask, so this
		// call is what reaches the server.
		ServerAPI.Get().SetDisabledNotifications(this);
	}

	private void NotifyNewsStatusChanged(bool a_News)
	{
		if (OnNewsStatusChanged != null)
		{
			OnNewsStatusChanged(a_News);
		}
	}

	public void Reset()
	{
		// Removes both the tutorial and local save files for the current server ID before
		// resetting ServerAPI. PlayerReset then fires ahead of PlayerInfoChanged.
		DeleteLocalSaveData(ServerAPI.Get().ServerID);
		ServerAPI.Get().Reset();
		Utils.SafeCall(PlayerReset);
		OnPlayerInfoChanged();
	}

	public bool CanAffordWithCredits(int a_CreditsCost)
	{
	    return a_CreditsCost <= Credits;
	}

	public int GetSlotIDForSquadIndex(int a_SquadIndex)
	{
		// Any index outside 0 to SquadSize-1 yields -1 rather than a slot.
		if(a_SquadIndex >= 0 && a_SquadIndex < SquadSize)
		{
			return BaseEditorFunctions.GetUnitSlotForSquadIndex(a_SquadIndex);
		}

		return -1;
	}

	public AvailableUnit GetUnitForSquadIndex(int a_SquadIndex)
	{
		// Returns null outside the squad range. Inside it, the result is also null when that slot
		// is empty.
		if(a_SquadIndex >= 0 && a_SquadIndex < SquadSize)
		{
			int slotID = BaseEditorFunctions.GetUnitSlotForSquadIndex(a_SquadIndex);
			return AvailableUnits[slotID];
		}

		return null;
	}

	public delegate void GetNewsCallback(List<ItemContent> a_DailyItems, List<ItemContent> a_AllyGifts, int a_NewInvites, List<Ally> a_NewAllies, List<ChallengeProgress> a_NewlyCompletedChallenges);
	public void GetNews(GetNewsCallback a_Callback, Action<ServerAPI.EErrorCode> a_Failure)
	{
		// Offers up to NumNewsUnitIndices empty arsenal slots so the server can place units
		// received as daily items or gifts.
		ServerAPI.Get().GetNews(GetFreeUnitIndices(NumNewsUnitIndices),
			(GetNewsData a_GetNewsData) =>
			{
				// One Earn analytics event is sent per daily item, and the loop below does the
				// same for each ally gift.
				foreach (ItemContent dailyItem in a_GetNewsData.m_DailyItems)
				{
					Dictionary<string, String> analyticsParameters = AnalyticsUtils.CreateEconParameters(
						EAnalyticsEconType.Earn,
						"daily_reward",
						"daily_reward");

					AnalyticsUtils.AddEconParameters(analyticsParameters, EAnalyticsEconType.Earn, dailyItem);
					AnalyticsManager.Get().TrackEcon(analyticsParameters);
				}
				foreach (ItemContent dailyItem in a_GetNewsData.m_AllyGifts)
				{
					Dictionary<string, String> analyticsParameters = AnalyticsUtils.CreateEconParameters(
						EAnalyticsEconType.Earn,
						"ally_gift",
						"ally_gift");

					AnalyticsUtils.AddEconParameters(analyticsParameters, EAnalyticsEconType.Earn, dailyItem);
					AnalyticsManager.Get().TrackEcon(analyticsParameters);
				}

				// Both lists share one flag through ref, so PlayerUnitsChanged fires at most once
				// even when both lists add units.
				bool unitsAdded = false;

				UpdatePlayerDataFromItemContents(a_GetNewsData.m_DailyItems, ref unitsAdded);
				UpdatePlayerDataFromItemContents(a_GetNewsData.m_AllyGifts, ref unitsAdded);
				if (unitsAdded)
				{
					OnPlayerUnitsChanged();
				}

				// Challenge updates are applied before the callback, which receives the
				// completions they produce.
				List<ChallengeProgress> newlyCompleteChallenges = ProcessChallengeUpdates(a_GetNewsData.m_ChallengeUpdates);

				if (a_Callback != null)
				{
					a_Callback(a_GetNewsData.m_DailyItems, a_GetNewsData.m_AllyGifts, a_GetNewsData.m_NewInvites, a_GetNewsData.m_NewAllies, newlyCompleteChallenges);
				}
			},
			a_Failure);
	}

	public enum XpOrFuelExpected
	{
		False,
		True
	}

	/// <summary>
	/// Applies each item to the player data. a_UnitsAdded is only ever set to true here, so callers
	/// start it at false. The method returns true only when every item ends with addedItem set.
	/// </summary>
	public bool UpdatePlayerDataFromItemContents(List<ItemContent> a_ItemsCollected, ref bool a_UnitsAdded, XpOrFuelExpected a_XPRewardsExpected = XpOrFuelExpected.False)
	{
		bool success = true;
		foreach(ItemContent item in a_ItemsCollected)
		{
			bool addedItem = false;
			switch(item.ItemType)
			{
				case ItemContent.EItemType.Unit:
					{
						// An item whose type says Unit but which is another subclass fails the
						// `as` cast and counts as not added.
						ItemContent_Unit content_Unit = item as ItemContent_Unit;
						if (content_Unit != null)
						{
							// AddUnit refuses an occupied slot or an unknown unit ID. The flag is
							// ORed so an earlier success is kept.
							addedItem = AddUnit(content_Unit.SlotID, content_Unit.UnitID, content_Unit.UnitPoints, content_Unit.AttackOffset, content_Unit.DefenseOffset);
							a_UnitsAdded = a_UnitsAdded || addedItem;
						}
						else
						{
							addedItem = false;
						}
						break;
					}
				case ItemContent.EItemType.Credits:
					{
						ItemContent_Credits content_Credits = item as ItemContent_Credits;
						if (content_Credits != null)
						{
							// AddCredits caps at MaxCredits and reports true even when nothing
							// could be added.
							addedItem = AddCredits(content_Credits.Amount);
						}
						else
						{
							addedItem = false;
						}
					}
					break;

				// Xp and Fuel items change nothing here. Rank and XP come in through
				// UpdateRankAndXP with RankUpData elsewhere in this class.
				case ItemContent.EItemType.Xp:
				case ItemContent.EItemType.Fuel:
				{
					break;
				}

				case ItemContent.EItemType.Coins:
				{
					ItemContent_Coins content_Coins = item as ItemContent_Coins;
					if (content_Coins != null)
					{
						// Coins are added straight to PlayerData, and each coin item raises its
						// own PlayerInfoChanged.
						m_PlayerData.m_Coins += content_Coins.Amount;
						OnPlayerInfoChanged();
					}
					else
					{
						addedItem = false;
					}
					break;
				}

				default:
				{
					// Unknown item types are logged and counted as not added.
					Debug.LogError("Unknown itemtype in UpdatePlayerDataFromItemContents! " + item.ItemType);
					addedItem = false;
					break;
				}
			}
			
			if(addedItem == false)
			{
				success = false;
			}
		}

		return success;
	}

	public delegate void ClaimCallback(List<ItemContent> a_Rewards, RankUpData a_RankUpData, int[] a_ProcessedClaims, List<EChallengeCategory> a_CategoriesWithUpdates, List<ChallengeProgress> a_NewlyCompletedChallenges);

	public void ClaimChallengeRewards(int[] a_ChallengeIndices, ClaimCallback a_Success)
	{
		// Offers NumClaimChallengeRewardsUnitIndicesPerChallenge free arsenal slots per claimed
		// challenge for unit rewards. a_Success is called without a null check, and no error
		// callback is passed.
		ServerAPI.Get().ClaimChallengeRewards(a_ChallengeIndices, GetFreeUnitIndices(NumClaimChallengeRewardsUnitIndicesPerChallenge * a_ChallengeIndices.Length), 
			(List<ItemContent> a_Rewards, RankUpData a_RankUpData, int[] a_ProcessedClaims, ChallengeUpdates a_ChallengeUpdates) =>
			{
				foreach (ItemContent reward in a_Rewards)
				{
					Dictionary<string, String> analyticsParameters = AnalyticsUtils.CreateEconParameters(
						EAnalyticsEconType.Earn,
						"challenge_reward",
						"challenge_reward");

					AnalyticsUtils.AddEconParameters(analyticsParameters, EAnalyticsEconType.Earn, reward);
					AnalyticsManager.Get().TrackEcon(analyticsParameters);
				}

				// The server's rank, XP and gold reward are applied before the challenge table is
				// touched.
				m_PlayerData.UpdateRankAndXP(a_RankUpData.NewRank, a_RankUpData.NewXP, a_RankUpData.RewardGold);

				ChallengeProgressTable challengeProgress = Challenges;
				// Indices the table does not know are skipped. Each known one loses its unclaimed
				// flag.
				foreach (int claimedChallengeIndex in a_ChallengeIndices)
				{
					ChallengeProgress progress = challengeProgress.GetByServerIndex(claimedChallengeIndex);
					if (progress != null)
					{
						progress.m_UnclaimedReward = false;
					}
				}

				// These categories are found by comparing the reply with the challenge table
				// before ProcessChallengeUpdates runs. After it runs, deadlines and progress
				// already match the reply and nothing would be found.
				List<EChallengeCategory> categoriesWithUpdates = new List<EChallengeCategory>();
				if (a_ChallengeUpdates != null)
				{
					// categories with new challenges
					if (a_ChallengeUpdates.DeadlineUTCDaily != challengeProgress.m_DailyDeadlineUTC)
					{
						categoriesWithUpdates.Add(EChallengeCategory.Daily);
					}
					if (a_ChallengeUpdates.DeadlineUTCWeekly != challengeProgress.m_WeeklyDeadlineUTC)
					{
						categoriesWithUpdates.Add(EChallengeCategory.Weekly);
					}

					// categories that have new challenges that have unclaimed rewards
					foreach (int unclaimedChallengeIndex in a_ChallengeUpdates.UnclaimedRewards)
					{
						ChallengeProgress progress = challengeProgress.GetByServerIndex(unclaimedChallengeIndex);
						if (progress != null && !progress.m_UnclaimedReward)
						{
							EChallengeCategory category = challengeProgress.GetCategory(progress);
							if (!categoriesWithUpdates.Contains(category))
							{
								categoriesWithUpdates.Add(category);
							}
						}
					}

					// categories that have progress to display
					foreach (ChallengeProgressUpdate progressUpdate in a_ChallengeUpdates.ProgressUpdates)
					{
						ChallengeProgress progress = challengeProgress.GetByServerIndex(progressUpdate.ServerIndex);
						if (progress != null)
						{
							// Progress is clamped to 0 and the goal before comparing. For example,
							// a goal of 10, a server value of 12 and a stored 7 gives 10, which
							// differs from 7, so the category is listed.
							int newProgress = Mathf.Clamp(progressUpdate.Progress, 0, progress.m_Definition.m_Goal);
							int oldProgress = progress.m_CurrentCompleted;
							if (newProgress != oldProgress)
							{
								EChallengeCategory category = challengeProgress.GetCategory(progress);
								if (!categoriesWithUpdates.Contains(category))
								{
									categoriesWithUpdates.Add(category);
								}
							}
						}
					}
				}

				List<ChallengeProgress> newlyCompletedChallenges = ProcessChallengeUpdates(a_ChallengeUpdates);

				bool unitsAdded = false;
				// Rewards are applied after the challenge changes, and PlayerUnitsChanged follows
				// PlayerInfoChanged only when a unit was placed.
				UpdatePlayerDataFromItemContents(a_Rewards, ref unitsAdded, XpOrFuelExpected.True);

				OnPlayerInfoChanged();
				if (unitsAdded)
				{
					OnPlayerUnitsChanged();
				}

				a_Success(a_Rewards, a_RankUpData, a_ProcessedClaims, categoriesWithUpdates, newlyCompletedChallenges);
			});
	}

	public void VerifyCosts(int a_CreditCost, CurrencyData a_ServerCostData, string a_QueryName)
	{
		if (a_ServerCostData != null)
		{
			//Debug Calculate the payment flow for sanity
			int coinCost;
			int playerCoinChange;
			int playerCreditChange;
			CurrencyHelpers.CalculatePaymentCurrency(Data.m_Credits, Data.m_Coins, a_CreditCost, out coinCost, out playerCreditChange, out playerCoinChange);
		}
	}

	public void VerifyCurrency(CurrencyData a_ServerPlayerCurrency, string a_QueryName)
	{
		CurrencyData playerCurrency = new CurrencyData();
		playerCurrency.Credits = Credits;
		playerCurrency.Coins = Coins;
		VerifyCurrency(playerCurrency, a_ServerPlayerCurrency, a_QueryName);
	}

	public void VerifyCurrency(CurrencyData a_PlayerCurrency, CurrencyData a_ServerPlayerCurrency, string a_QueryName)
	{		
		if (a_ServerPlayerCurrency != null)
		{	
		}
	}

	/// <summary>
	/// Returns 0 for an empty slot. Otherwise it packs the unit ID, unit points, DPS bonus and
	/// health bonus through UnitBitField. GetBaseUpdate uses it for unit moves and FuseUnits uses
	/// it for the fusion check.
	/// </summary>
	private static long CreateUnitBitField(AvailableUnit a_Unit)
	{
		long unitAfterBitfield = 0;
		if (a_Unit != null)
		{
			int unitID = a_Unit.m_UnitDefinition.m_UnitID;
			int unitPoints = a_Unit.UnitPoints;
			int dpsBoost = a_Unit.DPSBonus;
			int healthBoost = a_Unit.HealthBonus;
			unitAfterBitfield = UnitBitField.CreateBitField(unitID, unitPoints, dpsBoost, healthBoost);
		}
		return unitAfterBitfield;
	}


	/// <summary>
	/// a_PlayerData is the caller's edited copy of the base. Any pending base edits in it are sent
	/// with the fusion and applied locally first, then the fusion runs on m_PlayerData.
	/// </summary>
	public void FuseUnits(PlayerData a_PlayerData,
		Dictionary<SteelGeneratorID, List<SteelGenerator.SteelCollection>> a_ProcessedSteelCollections,
		int a_BaseUnitSlotID,
		int[] a_MaterialUnitSlotIDs,
		Action<List<ChallengeProgress>> a_Success)
	{
		BaseUpdateInput baseUpdateInput;
		// GetBaseUpdate builds the diff between the caller's copy and the held data. The flag says
		// whether there is anything to send.
		bool changed = GetBaseUpdate(a_PlayerData, /*a_BuyAllowed =*/false, out baseUpdateInput);

		// Steel waiting in generators is counted only when there are base changes to apply with
		// it.
		int creditsCollected = changed ? GetTotalCreditsCollected(a_PlayerData) : 0;

		//FULLFILL TRY SERVER OPERATION
		//----------------------------------------
		PlayerData newStateData = null;
		if (changed)
		{
			// The copy is taken now, so later edits to the caller's object do not reach what the
			// success callback applies.
			newStateData = new PlayerData(a_PlayerData);
		}

		Action<AvailableUnit, CurrencyData, CurrencyData, ChallengeUpdates> tryServerCommand = (AvailableUnit debugServerFusedUnit, CurrencyData debugCostData, CurrencyData debugPlayerCurrency, ChallengeUpdates a_ChallengeUpdates) =>
		{
			//SUCCESS COMMAND
			if (changed) {
				m_PlayerData.CopyDistricts(newStateData.m_Districts);
				m_PlayerData.CopyUnits(newStateData.m_AvailableUnits);
				// Collected steel is capped by the room left. For example, a max of 1000, current
				// 900 and 250 collected adds 100.
				m_PlayerData.m_Credits += Mathf.Min(creditsCollected, m_PlayerData.m_MaxCredits - m_PlayerData.m_Credits);
				m_PlayerData.RemoveProcessedSteelCollections(a_ProcessedSteelCollections);
			}

			//TRACK AND PERFORM OPERATION
			//----------------------------------------
			int fusionCreditsCost = FusionFunctions.GetFusionCost(AvailableUnits, a_BaseUnitSlotID, a_MaterialUnitSlotIDs);

			//analytics track: player spends steel
			int fusionPoints = 0;
			// Sums the levels of the material units for the analytics event only.
			Array.ForEach(a_MaterialUnitSlotIDs, 
				(int unitSlot) =>
				{
					fusionPoints += m_PlayerData.m_AvailableUnits[unitSlot].Level;
				});

			AvailableUnit existingBase = m_PlayerData.m_AvailableUnits[a_BaseUnitSlotID];
			// A copy is fused only to report the result to analytics. The real fusion happens in
			// m_PlayerData.FuseUnits below.
			AvailableUnit finalUnit = new AvailableUnit(existingBase);
			List<AvailableUnit> materialUnits = m_PlayerData.GetUnitList(a_MaterialUnitSlotIDs);
			finalUnit.FuseWith(materialUnits);
			string analyticsFuseAct = "fusion";
			string analyticsEvolveAct = AnalyticsUtils.GetFuseEvolveAct(existingBase);
			Dictionary<string, String> analyticsFusionParameters = AnalyticsUtils.CreateFuseEvolveParameters(analyticsFuseAct, analyticsEvolveAct, fusionCreditsCost, existingBase, finalUnit, fusionPoints, a_MaterialUnitSlotIDs.Length);
			AnalyticsManager.Get().TrackEcon(analyticsFusionParameters);

			//analytics track: material units spent during fusion
			foreach (int materialUnitIndex in a_MaterialUnitSlotIDs)
			{
				Dictionary<string, String> analyticsSpendUnitParameters = AnalyticsUtils.CreateEconParameters(
					EAnalyticsEconType.Spend,
					analyticsFuseAct,
					analyticsEvolveAct);

				AnalyticsUtils.AddEconUnitParameters(analyticsSpendUnitParameters, EAnalyticsEconType.Spend, m_PlayerData.m_AvailableUnits[materialUnitIndex]);
				AnalyticsManager.Get().TrackEcon(analyticsSpendUnitParameters);
			}

			// The mirror is synced before PlayerData.FuseUnits and given the new credit value
			// after it, so it follows whatever credit change the fusion makes.
			TestCreditValueInSync();
			m_Credits.SyncToLatestRevision();
			VerifyCosts(fusionCreditsCost, debugCostData, "fusion");
			AvailableUnit fusedUnit = m_PlayerData.FuseUnits(a_BaseUnitSlotID, a_MaterialUnitSlotIDs);

			m_Credits.SubmitValue(m_PlayerData.m_Credits);
			VerifyCurrency(debugPlayerCurrency, "Fusion");


			List<ChallengeProgress> newlyCompletedChallenges = ProcessChallengeUpdates(a_ChallengeUpdates);
			OnPlayerInfoChanged();
			OnPlayerUnitsChanged();
			a_Success(newlyCompletedChallenges);
		};

		//TRY SERVER OPERATION
		//----------------------------------------
		bool isTutorialPending = !IsTutorialCompleted();

		if (isTutorialPending)
		{
			// During the tutorial the server is skipped and the success path runs at once. A null
			// ChallengeUpdates makes ProcessChallengeUpdates return null.
			tryServerCommand(null, null, null, null);
		}
		else 
		{
			// The base slot of the caller's copy is packed into a bitfield and sent with the
			// fusion request.
			AvailableUnit fusedUnitCheck = a_PlayerData.m_AvailableUnits[a_BaseUnitSlotID];
			long afterBitfieldCheck = CreateUnitBitField(fusedUnitCheck);

			ServerAPI.Get().FuseUnits(baseUpdateInput, a_BaseUnitSlotID, afterBitfieldCheck, a_MaterialUnitSlotIDs, tryServerCommand);
		}
	}
	

	/// <summary>
	/// Follows the same pattern as FuseUnits: apply the pending base diff on success, then evolve.
	/// There is no tutorial branch, so this always calls the server.
	/// </summary>
	public void EvolveUnit(PlayerData a_PlayerData,
		Dictionary<SteelGeneratorID, List<SteelGenerator.SteelCollection>> a_ProcessedSteelCollections,
		int a_BaseUnitSlotId,
		int a_MaterialUnitSlotId,
		Action<List<ChallengeProgress>> a_Success)
	{
		BaseUpdateInput baseUpdateInput;
		bool changed = GetBaseUpdate(a_PlayerData, /*a_BuyAllowed =*/false, out baseUpdateInput);

		int creditsCollected = changed ? GetTotalCreditsCollected(a_PlayerData) : 0;

		//FULLFILL TRY SERVER OPERATION
		//----------------------------------------
		PlayerData newStateData = null;
		if (changed)
		{
			newStateData = new PlayerData(a_PlayerData);
		}

		Action<AvailableUnit, CurrencyData, CurrencyData, ChallengeUpdates> tryServerCommand = (AvailableUnit debugServerEvolvedUnit, CurrencyData debugCostData, CurrencyData debugPlayerCurrency, ChallengeUpdates a_ChallengeUpdates) =>
		{
			//SUCCESS COMMAND
			if (changed) {
				m_PlayerData.CopyDistricts(newStateData.m_Districts);
				m_PlayerData.CopyUnits(newStateData.m_AvailableUnits);
				m_PlayerData.m_Credits += Mathf.Min(creditsCollected, m_PlayerData.m_MaxCredits - m_PlayerData.m_Credits);
				m_PlayerData.RemoveProcessedSteelCollections(a_ProcessedSteelCollections);
			}

			//TRACK AND PERFORM OPERATION
			//----------------------------------------
			AvailableUnit existingBase = AvailableUnits[a_BaseUnitSlotId];
			// The cost and both units are read before evolution, so analytics sees the unevolved
			// base and material.
			int evolutionCreditsCost = FusionFunctions.GetEvolutionCreditsCost(existingBase);
			AvailableUnit existingMaterial = AvailableUnits[a_MaterialUnitSlotId];

			//analytics event start
			AvailableUnit finalUnit = new AvailableUnit(existingBase);
			// As in fusion, this copy is evolved only to describe the result to analytics.
			finalUnit.EvolveWith(existingMaterial);
			string analyticsFuseAct = "evolution";
			string analyticsEvolveAct = AnalyticsUtils.GetFuseEvolveAct(existingBase);
			Dictionary<string, String> analyticsEvolveParameters = AnalyticsUtils.CreateFuseEvolveParameters(analyticsFuseAct, analyticsEvolveAct, evolutionCreditsCost, existingBase, finalUnit, existingMaterial.Level, 1);
			analyticsEvolveParameters.Add("base_unit_attack_offset", existingBase.UIEvolutionAttackOffsetBonus.ToString());
			analyticsEvolveParameters.Add("base_unit_defense_offset", existingBase.UIEvolutionDefenseOffsetBonus.ToString());
			analyticsEvolveParameters.Add("material_unit_attack_offset", existingMaterial.UIEvolutionAttackOffsetBonus.ToString());
			analyticsEvolveParameters.Add("material_unit_defense_offset", existingMaterial.UIEvolutionDefenseOffsetBonus.ToString());
			AnalyticsManager.Get().TrackEcon(analyticsEvolveParameters);

			//analytics track: material unit spent during evolution
			Dictionary<string, String> analyticsParameters = AnalyticsUtils.CreateEconParameters(
				EAnalyticsEconType.Spend,
				analyticsFuseAct,
				analyticsEvolveAct);

			AnalyticsUtils.AddEconUnitParameters(analyticsParameters, EAnalyticsEconType.Spend, existingMaterial);
			AnalyticsManager.Get().TrackEcon(analyticsParameters);

			TestCreditValueInSync();
			m_Credits.SyncToLatestRevision();
			VerifyCosts(evolutionCreditsCost, debugCostData, "evolution");
			// The credit mirror is synced and then submitted around PlayerData.EvolveUnit, the
			// same way as for fusion.
			AvailableUnit rankedUpUnit = m_PlayerData.EvolveUnit(a_BaseUnitSlotId, a_MaterialUnitSlotId);

			m_Credits.SubmitValue(m_PlayerData.m_Credits);
			VerifyCurrency(debugPlayerCurrency, "Evolution");

			List<ChallengeProgress> newlyCompletedChallenges = ProcessChallengeUpdates(a_ChallengeUpdates);
			OnPlayerInfoChanged();
			OnPlayerUnitsChanged();
			a_Success(newlyCompletedChallenges);
		};

	    //TRY SERVER OPERATION
	    //----------------------------------------
		ServerAPI.Get().EvolveUnit(baseUpdateInput, a_BaseUnitSlotId, a_MaterialUnitSlotId, tryServerCommand);
	}

	/// <summary>
	/// Follows the same pattern as FuseUnits. Here the removal of processed steel collections
	/// tolerates a null dictionary.
	/// </summary>
	public void SellUnit(PlayerData a_PlayerData,
		Dictionary<SteelGeneratorID, List<SteelGenerator.SteelCollection>> a_ProcessedSteelCollections,
		int a_UnitSlotId, 
		Action<List<ChallengeProgress>> a_Success)
	{
		BaseUpdateInput baseUpdateInput;
		bool changed = GetBaseUpdate(a_PlayerData, /*a_BuyAllowed =*/false, out baseUpdateInput);

		int creditsCollected = changed ? GetTotalCreditsCollected(a_PlayerData) : 0;

		//FULLFILL TRY SERVER OPERATION
		//----------------------------------------
		PlayerData newStateData = null;
		if (changed)
		{
			newStateData = new PlayerData(a_PlayerData);
		}

		Action<int, ChallengeUpdates> tryServerCommand = (int serverSoldCredits, ChallengeUpdates a_ChallengeUpdates) =>
		{
			//SUCCESS COMMAND
			if (changed) {
				m_PlayerData.CopyDistricts(newStateData.m_Districts);
				m_PlayerData.CopyUnits(newStateData.m_AvailableUnits);
				m_PlayerData.m_Credits += Mathf.Min(creditsCollected, m_PlayerData.m_MaxCredits - m_PlayerData.m_Credits);
				if (a_ProcessedSteelCollections != null) {
					m_PlayerData.RemoveProcessedSteelCollections(a_ProcessedSteelCollections);
				}
			}

			//TRACK AND PERFORM OPERATION
			//----------------------------------------
			int credits = a_PlayerData.m_AvailableUnits[a_UnitSlotId].SellValue;

			Dictionary<string, String> analyticsParameters = AnalyticsUtils.CreateEconSpendEarnParameters(
				"shop",
				"sell_unit");

			AnalyticsUtils.AddEconUnitParameters(analyticsParameters, EAnalyticsEconType.Spend, a_PlayerData.m_AvailableUnits[a_UnitSlotId]);
			analyticsParameters.Add("steel_earn", credits.ToString());

			AnalyticsManager.Get().TrackEcon(analyticsParameters);

			m_PlayerData.RemoveUnit(a_UnitSlotId);
			// Removes the unit, then adds its sell value through AddCredits, which caps at
			// MaxCredits.
			AddCredits(credits);

			List<ChallengeProgress> newlyCompletedChallenges = ProcessChallengeUpdates(a_ChallengeUpdates);

			OnPlayerInfoChanged();
			OnPlayerUnitsChanged();
			a_Success(newlyCompletedChallenges);
		};



		//TRY SERVER OPERATION
		//----------------------------------------
		ServerAPI.Get().SellUnit(baseUpdateInput, a_UnitSlotId, tryServerCommand);
	}

	private void FinishCampaign(CampaignPlayableMission a_Mission,
		bool a_HasWon, 
		int a_UnitCredits,
		int a_EnemiesTotal, 
		int a_EnemiesKilled,
		bool a_Aborted,
		Action<MissionCompletedResult, List<ChallengeProgress>> a_Callback)
	{
		// Five free arsenal indices are offered for unit rewards from the mission.
		int slotCount = 5;
		int[] freeSlots = GetFreeUnitIndices(slotCount);

		bool isTutorialPending = !IsTutorialCompleted();

		int creditsCollected = a_UnitCredits;
		// The special event may override the amount first. A loss then cuts the result with
		// AttackLostCreditsPercentage. This adjusted value is what gets credited locally.
		creditsCollected = GameData.OverrideSpecialEventCredits(GameData.EMissionType.CAMPAIGN, creditsCollected, a_Mission.SpecialEvent);
		if (!a_HasWon)
		{
			creditsCollected = MathFunctions.GetPercent(creditsCollected, GameData.GameValues.AttackLostCreditsPercentage);
		}
		
		Action<FinishMissionData, List<ItemContent>> resultServerCommand = 
			(FinishMissionData a_FinishMissionData, List<ItemContent> a_ChapterRewards) => 
			{
				//TRACK AND PERFORM OPERATION
				//----------------------------------------
				if (a_Mission.MissionType != GameData.EMissionType.TUTORIAL)
				{	
					Dictionary<string, string> missionParameters = AnalyticsUtils.GetCommonMissionEventParameters(a_Mission);
					// Despite the name, this is the share of enemies killed, in integer percent.
					// For example, 3 of 4 gives 75. A total of 0 gives 0 rather than dividing by
					// zero.
					int percentUnitsAliveAtMissionEnd = a_EnemiesTotal == 0 ? 0 : (a_EnemiesKilled * 100 / a_EnemiesTotal);

					// Add chapter rewards
					List<ItemContent> analyticsRewards = new List<ItemContent>(a_FinishMissionData.m_MissionRewards);
					if (a_ChapterRewards != null)
					{
						analyticsRewards.AddRange(a_ChapterRewards);
					}

					AnalyticsUtils.AddCommonMissionFinishEventParameters(missionParameters, a_Mission, a_HasWon, percentUnitsAliveAtMissionEnd, creditsCollected, analyticsRewards);
					AnalyticsManager.Get().Track("om_battle", missionParameters);
					AnalyticsUtils.TrackMissionRewards(a_Mission, creditsCollected, analyticsRewards);
				}

				EMedalType earnedMedal = ServerAPIUtils.GetMedal(GameData.EMissionType.CAMPAIGN, a_EnemiesKilled, a_EnemiesTotal);
				// Passing -1 as the trophy count leaves trophies unchanged.
				MissionCompletedResult result = ProcessMissionCompleted(a_Mission, creditsCollected, -1, a_HasWon, earnedMedal, a_FinishMissionData.m_MissionRewards, a_ChapterRewards, a_FinishMissionData.m_RankUpData);
				VerifyCurrency(a_FinishMissionData.m_PlayerCurrency, "Finish Campaign");

				List<ChallengeProgress> newlyCompletedChallenges = ProcessChallengeUpdates(a_FinishMissionData.m_ChallengeUpdates);
				Utils.SafeCall(a_Callback, result, newlyCompletedChallenges);
			};

		//TRY SERVER OPERATION
		//----------------------------------------
		if (isTutorialPending)
		{
			// The tutorial path finishes through ServerAPIUtils and the update cache, and says
			// whether the mission type is TUTORIAL.
			ServerAPIUtils.FinishCampaignAttack(a_Mission.MissionID, a_HasWon, a_EnemiesTotal, a_EnemiesKilled,
				freeSlots, a_Aborted, a_Mission.MissionType == GameData.EMissionType.TUTORIAL, m_PlayerUpdateCache,
				resultServerCommand);
		}
		else 
		{
			// The server gets the raw unit credits. The event override and the loss cut above
			// apply only to the locally credited amount.
			ServerAPI.Get().FinishCampaignAttack(a_Mission.MissionID, a_HasWon, a_UnitCredits, a_EnemiesTotal, a_EnemiesKilled, freeSlots, a_Aborted, 
				resultServerCommand);
		}
	}

	private void FinishPVP(PVPPlayableMission a_Mission,
		bool a_HasWon, 
		int a_StolenCreditsFoundries, 
		int a_StolenCreditsHQ, 
		int a_StructureCredits, 
		int a_UnitCredits,
		int a_EnemiesTotal, 
		int a_EnemiesKilled, 
		int a_VehiclesDestroyed, 
		int a_KilledDistrict, 
		int[] a_DistrictInfo, 
		bool a_Aborted,
		Action<MissionCompletedResult, List<ChallengeProgress>> a_Callback)
	{
		int slotCount = 5;
		int[] freeSlots = GetFreeUnitIndices(slotCount);

		bool isTutorialPending = !IsTutorialCompleted();

		// Adds all four credit sources before the event override and loss cut, the same order as
		// in FinishCampaign.
		int creditsCollected = a_StructureCredits + a_UnitCredits + a_StolenCreditsFoundries + a_StolenCreditsHQ;
		creditsCollected = GameData.OverrideSpecialEventCredits(GameData.EMissionType.PVP, creditsCollected, a_Mission.SpecialEvent);
		if (!a_HasWon)
		{
			creditsCollected = MathFunctions.GetPercent(creditsCollected, GameData.GameValues.AttackLostCreditsPercentage);
		}

		Action<FinishMissionData, int> serverSuccessCommand = 
			(FinishMissionData a_FinishMissionData, int a_NewTrophyCount) => 
			{		
				//TRACK AND PERFORM OPERATION
				//----------------------------------------
				Dictionary<string, string> missionParameters = AnalyticsUtils.GetCommonMissionEventParameters(a_Mission);
				int percentUnitsAliveAtMissionEnd = a_EnemiesTotal == 0 ? 0 : (a_EnemiesKilled * 100 / a_EnemiesTotal);

				AnalyticsUtils.AddCommonMissionFinishEventParameters(missionParameters, a_Mission, a_HasWon, percentUnitsAliveAtMissionEnd, creditsCollected, a_FinishMissionData.m_MissionRewards);

				int stolenCredits_Foundries = a_StolenCreditsFoundries;
				int stolenCredits_HQ = a_StolenCreditsHQ;
				// On a loss the stolen amounts are cut by the same percentage, for the analytics
				// fields only.
				if (!a_HasWon)
				{
					int attackLostCreditsPercentage = GameData.GameValues.AttackLostCreditsPercentage;
					stolenCredits_Foundries = MathFunctions.GetPercent(stolenCredits_Foundries, attackLostCreditsPercentage);
					stolenCredits_HQ = MathFunctions.GetPercent(stolenCredits_HQ, attackLostCreditsPercentage);
				}
				missionParameters.Add("steel_stolen_foundries", stolenCredits_Foundries.ToString());
				missionParameters.Add("steel_stolen_hq", stolenCredits_HQ.ToString());

				int addedTrophies = 0;
				// -1 means the server sent no trophy count. The gain is computed here, before
				// ProcessMissionCompleted overwrites Trophies with the new count.
				if (a_NewTrophyCount != -1)
				{
					addedTrophies = a_NewTrophyCount - Trophies;
				}
				missionParameters.Add("trophies_gained", addedTrophies.ToString());

				AnalyticsManager.Get().Track("om_battle", missionParameters);
				AnalyticsUtils.TrackMissionRewards(a_Mission, creditsCollected, a_FinishMissionData.m_MissionRewards);

				// A loss always records the Loss medal. A win grades the medal by kills.
				EMedalType earnedMedal = a_HasWon ? ServerAPIUtils.GetMedal(GameData.EMissionType.PVP, a_EnemiesKilled, a_EnemiesTotal) : EMedalType.Loss; 
				MissionCompletedResult result = ProcessMissionCompleted(a_Mission, creditsCollected, a_NewTrophyCount, a_HasWon, earnedMedal, a_FinishMissionData.m_MissionRewards, null, a_FinishMissionData.m_RankUpData);
				VerifyCurrency(a_FinishMissionData.m_PlayerCurrency, "Finish Raid");

				List<ChallengeProgress> newlyCompletedChallenges = ProcessChallengeUpdates(a_FinishMissionData.m_ChallengeUpdates);
				Utils.SafeCall(a_Callback, result, newlyCompletedChallenges);
			};

		//TRY SERVER OPERATION
		//----------------------------------------
		if (isTutorialPending)
		{
			// The tutorial path passes fixed values instead of opponent data.
			ServerAPIUtils.FinishPVPAttack(1, 0, a_HasWon, a_EnemiesTotal, a_EnemiesKilled,
				freeSlots, a_Aborted, m_PlayerUpdateCache, serverSuccessCommand);
		}
		else 
		{
			// Foundry and HQ stolen credits are sent as one sum.
			ServerAPI.Get().FinishPVPAttack(a_Mission.OpponentUserId, a_UnitCredits, a_StructureCredits, a_StolenCreditsFoundries + 
				a_StolenCreditsHQ, a_KilledDistrict, a_DistrictInfo, a_EnemiesTotal, a_EnemiesKilled, a_VehiclesDestroyed,
				freeSlots, a_Aborted, serverSuccessCommand);
		}
	}

	private void FinishEvent(EventPlayableMission a_Mission,
		bool a_HasWon, 
		int a_UnitCredits, 
		bool a_Aborted, 
		int a_VehiclesDestroyed, 
		Action<MissionCompletedResult, List<ChallengeProgress>> a_Callback)
	{
		int slotCount = 5;
		int[] freeSlots = GetFreeUnitIndices(slotCount);

		int creditsCollected = a_UnitCredits;
		creditsCollected = GameData.OverrideSpecialEventCredits(GameData.EMissionType.BOSSEVENT, creditsCollected, a_Mission.SpecialEvent);
		if (!a_HasWon)
		{
			creditsCollected = MathFunctions.GetPercent(creditsCollected, GameData.GameValues.AttackLostCreditsPercentage);
		}

		//TRY SERVER OPERATION
        //----------------------------------------
        ServerAPI.Get().FinishEvent(a_Mission.BossEventStage.m_StageID, a_UnitCredits, a_HasWon, freeSlots, a_Aborted, a_VehiclesDestroyed,
			(FinishMissionData a_FinishMissionData) =>
			{
					//TRACK AND PERFORM OPERATION
					//----------------------------------------
					Dictionary<string, String> missionParameters = AnalyticsUtils.GetCommonMissionEventParameters(a_Mission);
					int percentUnitsAliveAtMissionEnd = a_HasWon ? 100 : 0; //It's a boss battle so either all units are dead or alive. unless you lose and + units left

					AnalyticsUtils.AddCommonMissionFinishEventParameters(missionParameters, a_Mission, a_HasWon, percentUnitsAliveAtMissionEnd, creditsCollected, a_FinishMissionData.m_MissionRewards);

					AnalyticsManager.Get().Track("om_battle", missionParameters);
					AnalyticsUtils.TrackMissionRewards(a_Mission, creditsCollected, a_FinishMissionData.m_MissionRewards);

					// A boss fight has only Gold on a win or Loss.
					EMedalType earnedMedal = a_HasWon ? EMedalType.Gold : EMedalType.Loss;
					MissionCompletedResult result = ProcessMissionCompleted(a_Mission, creditsCollected, -1, a_HasWon, earnedMedal, a_FinishMissionData.m_MissionRewards, null, a_FinishMissionData.m_RankUpData);
					VerifyCurrency(a_FinishMissionData.m_PlayerCurrency, "Finish BossEvent");

					List<ChallengeProgress> newlyCompletedChallenges = ProcessChallengeUpdates(a_FinishMissionData.m_ChallengeUpdates);
					Utils.SafeCall(a_Callback, result, newlyCompletedChallenges);
			});
	}

    /// <summary>
    /// Reports the mission as an aborted loss with zero credits and kills. The challenge
    /// completions from the reply are dropped, and only the mission result reaches a_Callback.
    /// </summary>
    public void MissionQuit(PlayableMission a_Mission, Action<MissionCompletedResult> a_Callback)
    {
		Action<MissionCompletedResult, List<ChallengeProgress>> processResultCallback = 
			(MissionCompletedResult a_MissionCompletedResult, List<ChallengeProgress> a_NewlyCompletedChallenges) =>
			{
				a_Callback(a_MissionCompletedResult);
			};

		switch(a_Mission.MissionType)
        {
        case GameData.EMissionType.CAMPAIGN:
        case GameData.EMissionType.CHAPTEREND:
        case GameData.EMissionType.TUTORIAL:
            FinishCampaign((CampaignPlayableMission)a_Mission, false, 0, 0, 0, true, processResultCallback);
            break;
        case GameData.EMissionType.PVP:
            // An empty district array stands for no districts destroyed.
            FinishPVP((PVPPlayableMission)a_Mission, false, 0, 0, 0, 0, 0, 0, 0, 0, new int[0], true, processResultCallback);
            break;
        case GameData.EMissionType.BOSSEVENT:
            FinishEvent((EventPlayableMission)a_Mission, false, 0, true, 0, processResultCallback);
            break;
		// For other mission types nothing is sent and a_Callback is never invoked.
		default:
			break;
        }
    }

	public void MissionCompleted(
		PlayableMission a_Mission,
		int a_UnitCreditsCollected,
		int a_StructureCreditsCollected,
		int a_StolenCreditsFoundries,
		int a_StolenCreditsHQ,
		bool a_HasWon,
		int a_KilledDistrict,
		int[] a_DistrictInfo,
		int a_EnemiesTotal,
		int a_EnemiesKilled,
		int a_VehiclesDestroyed,
		Action<MissionCompletedResult, List<ChallengeProgress>> a_Callback)
	{
		// Dispatches by mission type. CHAPTEREND and TUTORIAL missions go through the campaign
		// path.
		switch (a_Mission.MissionType)
		{
		case GameData.EMissionType.CAMPAIGN:
		case GameData.EMissionType.CHAPTEREND:
		case GameData.EMissionType.TUTORIAL:
			FinishCampaign((CampaignPlayableMission)a_Mission, a_HasWon, a_UnitCreditsCollected, a_EnemiesTotal, a_EnemiesKilled, false, a_Callback);
			break;
		case GameData.EMissionType.PVP:
			FinishPVP((PVPPlayableMission)a_Mission, a_HasWon, a_StolenCreditsFoundries, a_StolenCreditsHQ, a_StructureCreditsCollected, a_UnitCreditsCollected, a_EnemiesTotal, a_EnemiesKilled, a_VehiclesDestroyed, a_KilledDistrict, a_DistrictInfo, false, a_Callback);
			break;
		case GameData.EMissionType.BOSSEVENT:
			FinishEvent((EventPlayableMission)a_Mission, a_HasWon, a_UnitCreditsCollected, false, a_VehiclesDestroyed, a_Callback);
			break;
		// Other mission types fall through without calling a_Callback.
		default:
			break;
		}
	}

	public static int GetArsenalSize()
	{
		// The last SquadSize slots below MaxPlayerUnits are the squad, and the slots before them
		// are the arsenal. With MaxPlayerUnits 50, slots 0 to 46 form the arsenal.
		return GameData.GameValues.MaxPlayerUnits - SquadSize;
	}

	public int[] GetFreeUnitIndices(int a_NumRequiredIndices)
    {
		// Asks for no more than the free-unit allowance. For example, asking for 5 with 3 free and
		// arsenal slots 2, 7 and 9 empty returns [2, 7, 9]. Fewer empty arsenal slots mean a
		// shorter array.
		int numIndices = Math.Min(a_NumRequiredIndices, NumFreeUnitIndices);
		List<int> indices = new List<int>(numIndices);
		int arsenalSize = GetArsenalSize();
		for (int i = 0; i < arsenalSize; ++i)
		{
			if (AvailableUnits[i] == null)
			{
				indices.Add(i);
				if (indices.Count >= numIndices)
				{
					break;
				}
			}
		}
		return indices.ToArray();
    }


    public DistrictData GetDistrict(int a_DistrictID)
    {
        // The district ID is used directly as the list position.
        return Districts[a_DistrictID];
    }

    public bool RequiredUpdateBase(PlayerData a_PlayerData, Dictionary<SteelGeneratorID, List<SteelGenerator.SteelCollection>> a_ProcessedSteelCollections, bool a_BuyAllowed, Action<RankUpData, DateTime?, List<ChallengeProgress>> a_Success)
    {
        BaseUpdateInput baseUpdateInput;
        // Unlike UpdateBase, this changes nothing locally until the server answers. Coins,
        // credits, units and districts all come from a snapshot of the caller's copy taken now.
        bool changed = GetBaseUpdate(a_PlayerData, a_BuyAllowed, out baseUpdateInput);

        if (changed)
        {
            PlayerData newStateData = new PlayerData(a_PlayerData);
            Action<RankUpData, DateTime?, CurrencyData, ChallengeUpdates> success = (a_RankUpData, a_GenerationStartTime, a_PlayerCurrencyAfter, a_ChallengeUpdate) =>
            {
				m_PlayerData.CopyDistricts(newStateData.m_Districts);
				m_PlayerData.CopyUnits(newStateData.m_AvailableUnits);

				if (a_ProcessedSteelCollections != null)
				{
					m_PlayerData.RemoveProcessedSteelCollections(a_ProcessedSteelCollections);
				}
				m_PlayerData.m_Coins = newStateData.m_Coins;
				m_PlayerData.m_Credits = newStateData.m_Credits;
				// Rank and XP come from the server reply before the credit mirror is synced.
				m_PlayerData.UpdateRankAndXP(a_RankUpData.NewRank, a_RankUpData.NewXP, a_RankUpData.RewardGold);

				TestCreditValueInSync();
				m_Credits.SyncToLatestRevision();
				VerifyCurrency(a_PlayerCurrencyAfter, "RequiredUpdateBase");

				List<ChallengeProgress> newlyCompletedChallenges = ProcessChallengeUpdates(a_ChallengeUpdate);
				OnPlayerInfoChanged();
				if (a_Success != null)
				{
					a_Success(a_RankUpData, a_GenerationStartTime, newlyCompletedChallenges);
				}
            };

        	bool isTutorialPending = !IsTutorialCompleted();
        	if (isTutorialPending)
        	{
		        // The tutorial path routes through ServerAPIUtils with the update cache.
		        ServerAPIUtils.RequiredUpdateBase(baseUpdateInput, m_PlayerUpdateCache, true, success);
        	}
	        else 
	        {
	        	ServerAPI.Get().RequiredUpdateBase(baseUpdateInput, success);	
	        }
        }
        else
        {
            // With no diff, nothing is sent and a_Success is not called. AddBlockToRequestQueue is
            // queued instead, and the method returns false.
            ServerAPI.Get().AddBlockToRequestQueue();
        }

        return changed;
    }

	/// <summary>
	/// Applies the caller's edits to m_PlayerData at once, before the server replies. The reply is
	/// used only to compare currency and to process challenge updates. Returns false, and sends
	/// nothing, when there is no diff.
	/// </summary>
	public bool UpdateBase(PlayerData a_PlayerData, Dictionary<SteelGeneratorID, List<SteelGenerator.SteelCollection>> a_ProcessedSteelCollections, Action<List<ChallengeProgress>> a_Success)
    {
        BaseUpdateInput baseUpdateInput;
        bool changed = GetBaseUpdate(a_PlayerData, /*a_BuyAllowed =*/false, out baseUpdateInput);

        if (changed)
        {
            m_PlayerData.CopyDistricts(a_PlayerData.m_Districts);
            m_PlayerData.CopyUnits(a_PlayerData.m_AvailableUnits);
			m_PlayerData.RemoveProcessedSteelCollections(a_ProcessedSteelCollections);
            // Credits are copied from the caller's copy, which already includes any collected
            // steel.
            m_PlayerData.m_Credits = a_PlayerData.m_Credits;

			TestCreditValueInSync();
			m_Credits.SyncToLatestRevision();
            OnPlayerInfoChanged();

			// Currency is captured after the local apply so the server's value can be compared
			// with it in the callback.
			CurrencyData playerCurrencyAfter = new CurrencyData();
			playerCurrencyAfter.Coins = Coins;
			playerCurrencyAfter.Credits = Credits;

            Action<CurrencyData, ChallengeUpdates> success = (CurrencyData a_ServerPlayerCurrencyAfter, ChallengeUpdates a_ChallengeUpdates) =>
            {
				VerifyCurrency(playerCurrencyAfter, a_ServerPlayerCurrencyAfter, "UpdateBase");

				List<ChallengeProgress> newlyCompletedChallenges = ProcessChallengeUpdates(a_ChallengeUpdates);
				if (a_Success != null)
				{
					a_Success(newlyCompletedChallenges);
				}
            };

			bool isTutorialPending = !IsTutorialCompleted();
			if (isTutorialPending)
			{
				// During the tutorial the callback runs at once with nulls, so no challenges are
				// processed.
				success(null, null);
			}
			else
			{
				ServerAPI.Get().UpdateBase(baseUpdateInput, success);
			}
        }

        return changed;
    }

	/// <summary>
	/// Builds the request by comparing the caller's copy with m_PlayerData district by district and
	/// unit slot by unit slot. It assumes both have the same district count and at least as many
	/// structures in the client's copy. Level-up, new structure and destructible are single values,
	/// so if several districts have one, the last district scanned wins, along with
	/// workingDistrict.
	/// </summary>
	private bool GetBaseUpdate(PlayerData a_PlayerData, bool a_BuyAllowed, out BaseUpdateInput a_BaseUpdateInput)
	{
		bool updatePending = false;

		List<StructureMoveInput> moveDistricts = new List<StructureMoveInput>();
		List<MovedUnitInput> moveUnits = new List<MovedUnitInput>();
		List<DistrictSteelCollectInput> steelCollect = new List<DistrictSteelCollectInput>();

		int workingDistrict = -1;
		StructureInput? newStructure = null;
		uint? levelUpId = null;
		int? destructible = null;

		for (int d = 0; d < a_PlayerData.m_Districts.Count; d++)
		{
			DistrictData clientDistrict = a_PlayerData.m_Districts[d];
			DistrictData serverDistrict = m_PlayerData.m_Districts[d];

			List<StructureInput> structureMoveInput = new List<StructureInput>();
			List<SteelCollect> steelCollects = new List<SteelCollect>();

			int serverStructures = serverDistrict.m_Structures.Count; 
			int clientStructures = clientDistrict.m_Structures.Count;

			foreach(KeyValuePair<uint, SteelGenerator> steelGenerator in clientDistrict.m_SteelGenerators)
			{
				SteelGenerator generator = steelGenerator.Value;
				List<SteelGenerator.SteelCollection> steelCollections = generator.GetSteelCollections();
				if (steelCollections.Count > 0)
				{
					// Each collection time is sent as epoch seconds cast to int.
					List<int> timeCollected = steelCollections.ConvertAll((SteelGenerator.SteelCollection a_Collection) => { return (int)ServerDataUtils.ToEpochTime(a_Collection.CollectionTime); });
					SteelCollect collection = new SteelCollect { Id = steelGenerator.Key, TimeCollected = timeCollected };
					steelCollects.Add(collection);
					updatePending = true;
				}
			}

			if (steelCollects.Count > 0)
			{
				DistrictSteelCollectInput districtSteelCollect = new DistrictSteelCollectInput { District = d, SteelCollects = steelCollects };
				steelCollect.Add(districtSteelCollect);
			}

			// Structures are compared by list position, only over the server's count, so they must
			// keep their order in the caller's copy.
			for (int s = 0; s < serverStructures; ++s)
			{
				StructurePlacement serverPlacement = serverDistrict.m_Structures[s];
				StructurePlacement clientPlacement = clientDistrict.m_Structures[s];

				if (serverPlacement.Level < clientPlacement.Level)
				{
					workingDistrict = d;
					levelUpId = clientPlacement.m_StructureID;
					updatePending = true;
				}

				// Moves are sent with the server-side structure ID and the client position.
				if (serverPlacement.Position != clientPlacement.Position)
				{
					StructureInput structureInput = new StructureInput { Id = serverPlacement.m_StructureID, Pos = clientPlacement.m_Pos };
					structureMoveInput.Add(structureInput);
					updatePending = true;
				}
			}

			if (structureMoveInput.Count > 0)
			{
				StructureMoveInput structureMove = new StructureMoveInput { District = d, Moves = structureMoveInput };
				moveDistricts.Add(structureMove);
			}

			if (clientStructures > serverStructures)
			{
				workingDistrict = d;
				// Only the first structure past the server's count is taken as new, one per
				// district.
				StructurePlacement addedStructure = clientDistrict.m_Structures[serverStructures];
				newStructure = new StructureInput { Id = addedStructure.m_StructureID, Pos = addedStructure.m_Pos };
				updatePending = true;
			}

			if (a_BuyAllowed)
			{
				// Destructible removals are considered only when buying is allowed. The first
				// index not yet removed on the server is taken for each district.
				foreach (int index in clientDistrict.m_RemovedDestructibleIndices)
				{
					if (!serverDistrict.m_RemovedDestructibleIndices.Contains(index))
					{
						workingDistrict = d;
						destructible = index;
						updatePending = true;
						break;
					}
				}
			}
		}

		// get updated units
		int serverUnits = GameData.TotalNumPlayerUnitSlots;
		int numUpdatedUnits = 0;
		int[] updatedUnits = new int[serverUnits];

		// find which units have changed
		for (int s = 0; s < serverUnits; ++s)
		{
			// Slots are compared one by one with !=, and the changed slot numbers are collected
			// into the front of updatedUnits.
			if (m_PlayerData.m_AvailableUnits[s] != a_PlayerData.m_AvailableUnits[s])
			{
				updatedUnits[numUpdatedUnits++] = s;
			}
		}

		// calculate unit moves
		if (numUpdatedUnits > 0)
		{
			// For each changed slot, the unit now there is searched for among the old units of the
			// changed slots. A match gives the move's source slot. For example, swapping slots 2
			// and 5 gives the moves 5 to 2 and 2 to 5. No match leaves -1, marking a unit with no
			// earlier slot.
			for (int s = 0; s < serverUnits; ++s)
			{
				AvailableUnit oldUnit = m_PlayerData.m_AvailableUnits[s];
				AvailableUnit newUnit = a_PlayerData.m_AvailableUnits[s];
				if (newUnit != oldUnit)
				{
					// find old slot in new list
					int oldSlot = -1;
					for (int i = 0; i < numUpdatedUnits; ++i)
					{
						int index = updatedUnits[i];
						AvailableUnit unit = m_PlayerData.m_AvailableUnits[index];
						if (AvailableUnit.UnitsEqualExceptSlot(unit, newUnit))
						{
							oldSlot = index;

							// remove from list
							--numUpdatedUnits;
							// Swap-remove: the last entry fills the hole and the count drops, so a
							// matched old slot cannot be used twice. The order is not kept, which
							// the linear search does not need.
							updatedUnits[i] = updatedUnits[numUpdatedUnits];
							
							break;
						}
					}

					// An emptied slot has a null new unit, which packs to bitfield 0.
					MovedUnitInput moveUnit = new MovedUnitInput { Index = oldSlot, NewIndex = s, UnitBitField = CreateUnitBitField(newUnit) };
					moveUnits.Add(moveUnit);
					updatePending = true;
				}
			}
		}

		a_BaseUpdateInput = new BaseUpdateInput
		{
			Districts = moveDistricts,
			UnitMoves = moveUnits,
			DistrictSteelCollect = steelCollect,
			WorkingDistrict = workingDistrict,
			NewStructure = newStructure,
			LevelUpId = levelUpId,
			Destructible = destructible
		};
		return updatePending;
	}

	/// <summary>
	/// Follows the same success pattern as FuseUnits, but applies a_PlayerDataCopy itself rather
	/// than a snapshot. The caller must therefore leave that object alone until the callback runs.
	/// </summary>
	public void UnlockDistrict(PlayerData a_PlayerDataCopy, Dictionary<SteelGeneratorID, List<SteelGenerator.SteelCollection>> a_ProcessedSteelCollections, DistrictData a_NewDistrict, Action<RankUpData, List<ChallengeProgress>> a_Success)
	{
        BaseUpdateInput baseUpdateInput;
        bool changed = GetBaseUpdate(a_PlayerDataCopy, false, out baseUpdateInput);

        int creditsCollected = changed ? GetTotalCreditsCollected(a_PlayerDataCopy) : 0;

		int districtId = a_NewDistrict.m_DistrictID;
        uint structureGeneratorID = uint.MaxValue;
        uint structureRoadblockID = uint.MaxValue;
        // Positions of the new district's generator and roadblock stay uint.MaxValue when that
        // structure type is absent. If several match, the last one found wins.
        for (int s = 0, count = a_NewDistrict.m_Structures.Count; s < count; ++s)
        {
            StructurePlacement placement = a_NewDistrict.m_Structures[s];
            switch (placement.StructureType)
            {
                case GameData.EStructureType.Generator:
                    structureGeneratorID = placement.m_Pos;
                    break;
                case GameData.EStructureType.Roadblock:
                    structureRoadblockID = placement.m_Pos;
                    break;
            }
        }

        Action<RankUpData, ChallengeUpdates> serverSuccessCommand =
            (RankUpData a_rankUpData, ChallengeUpdates a_ChallengeUpdates) =>
            {
				//SUCCESS COMMAND
				if (changed) {
					m_PlayerData.CopyDistricts(a_PlayerDataCopy.m_Districts);
					m_PlayerData.CopyUnits(a_PlayerDataCopy.m_AvailableUnits);
					m_PlayerData.m_Credits += Mathf.Min(creditsCollected, m_PlayerData.m_MaxCredits - m_PlayerData.m_Credits);
					m_PlayerData.RemoveProcessedSteelCollections(a_ProcessedSteelCollections);
				}

				//TRACK AND PERFORM OPERATION
				//----------------------------------------
				Dictionary<string, String> analyticsParameters = AnalyticsUtils.CreateEconParameters(
					EAnalyticsEconType.Spend,
					"base",
					"unlock_district");

				analyticsParameters.Add("district_id", districtId.ToString());
				// The district's cost from metadata is reported as the steel spent.
				AnalyticsUtils.AddSteelSpendParameters(analyticsParameters, GameData.DistrictsMetaData[districtId].m_Cost);

				AnalyticsManager.Get().TrackEcon(analyticsParameters);

        		TestCreditValueInSync();
                m_Credits.SyncToLatestRevision();
                // Sync, unlock, then submit lets the mirror follow the credit change made by
                // PlayerData.UnlockDistrict.
                m_PlayerData.UnlockDistrict(a_NewDistrict, a_rankUpData.NewRank, a_rankUpData.NewXP, a_rankUpData.RewardGold);
                m_Credits.SubmitValue(m_PlayerData.m_Credits);
                OnPlayerInfoChanged();

                List<ChallengeProgress> newlyCompletedChallenges = ProcessChallengeUpdates(a_ChallengeUpdates);
                a_Success(a_rankUpData, newlyCompletedChallenges);
            };

		bool isTutorialPending = !IsTutorialCompleted();
		if (isTutorialPending)
		{
			// During the tutorial only the district ID goes to ServerAPIUtils, and no base diff is
			// sent.
			ServerAPIUtils.UnlockDistrict(districtId, m_PlayerUpdateCache, serverSuccessCommand);
		}
		else 
		{
            ServerAPI.Get().UnlockDistrict(baseUpdateInput, districtId, structureGeneratorID, structureRoadblockID, serverSuccessCommand);
        }
	}

	/// <summary>
	/// Sums SteelCollected over every pending collection of every generator in every district of
	/// the given data.
	/// </summary>
	private static int GetTotalCreditsCollected(PlayerData a_PlayerData)
  	{
        int collectableCredits = 0;

        foreach (DistrictData district in a_PlayerData.m_Districts)
        {
            foreach (var steelGenerator in district.m_SteelGenerators)
            {
                List<SteelGenerator.SteelCollection> collections = steelGenerator.Value.GetSteelCollections();
                for(int s = 0; s < collections.Count; ++s)
                {
                    collectableCredits += collections[s].SteelCollected;
                }
            }
        }
        return collectableCredits;
    }

	private string GetTutorialSaveDataFilepath(String a_SaveID)
	{
		return GetSaveDataFilepath(TutorialDataFileName, a_SaveID);
	}

	private string GetLocalSaveDataFilepath(String a_SaveID)
	{
		return GetSaveDataFilepath(PlayerDataFileName, a_SaveID);
	}

	private String GetSaveDataFilepath(String a_SaveFile, String a_SaveID)
    {
		// An empty save ID leaves out the middle part. For example, the ID abc gives
		// Player.abc.xml and the empty ID gives Player.xml, both under
		// Application.persistentDataPath.
		String filename = a_SaveFile + (a_SaveID.Length == 0 ? String.Empty : ("." + a_SaveID)) + PlayerDataFileExtension;
        return Path.Combine(Application.persistentDataPath, filename);
    }

	private bool HasTutorialData(String a_SaveID)
	{
		// Only checks that the file exists. Whether it reads correctly is decided later, by
		// LoadFromXML.
		return File.Exists(GetTutorialSaveDataFilepath(a_SaveID));
	}

	private void DeleteTutorialSaveData(String a_SaveID)
	{
		string filepath = GetTutorialSaveDataFilepath(a_SaveID);
		if (File.Exists(filepath))
		{
			File.Delete(filepath);
		}
	}


	/// <summary>
	/// Removes the tutorial file as well as the regular local save.
	/// </summary>
	private void DeleteLocalSaveData(String a_SaveID)
	{
		DeleteTutorialSaveData(a_SaveID);

		string filepath = GetLocalSaveDataFilepath(a_SaveID);
		if (File.Exists(filepath))
		{
			File.Delete(filepath);
		}
	}

	public PlayerData LoadLocalDataFromXML(String a_SaveID, PlayerData.ERecentRaidDebug a_RecentRaidDebug = PlayerData.ERecentRaidDebug.DoNothing)
	{
		// Local data loads with user ID 1 and no FB link, since the file does not carry them.
		return LoadFromXML(1, false, PlayerDataFileName, a_SaveID, a_RecentRaidDebug);
	}
	private PlayerData LoadTutorialDataFromXML(Int32 a_UserId, bool a_FBLinked, String a_SaveID, PlayerData.ERecentRaidDebug a_RecentRaidDebug = PlayerData.ERecentRaidDebug.DoNothing)
	{
		return LoadFromXML(a_UserId, a_FBLinked, TutorialDataFileName, a_SaveID, a_RecentRaidDebug);
	}

	/// <summary>
	/// Returns null when the file is missing or when reading or deserializing throws, and logs the
	/// error in that case. Setting XmlResolver to null stops the reader from resolving external
	/// resources named in the file.
	/// </summary>
	private PlayerData LoadFromXML(Int32 a_UserId, bool a_FBLinked, String a_SaveFile, String a_SaveID, PlayerData.ERecentRaidDebug a_RecentRaidDebug = PlayerData.ERecentRaidDebug.DoNothing)
	{
		try
		{
			String filename = GetSaveDataFilepath(a_SaveFile, a_SaveID);
			if (!File.Exists(filename))
			{
				return null;
			}
			
			PlayerDataXML playerDataXML = null;
			using (StreamReader reader = new StreamReader(filename))
			using (XmlReader xmlReader = XmlReader.Create(reader, new XmlReaderSettings { XmlResolver = null }))
			{
				XmlSerializer serializer = new XmlSerializer(typeof(PlayerDataXML));
				playerDataXML = (PlayerDataXML)serializer.Deserialize(xmlReader);
			}

			// The stored XML form is turned into PlayerData together with the caller-supplied user
			// ID and link flag.
			return new PlayerData(a_UserId, a_FBLinked, playerDataXML, a_RecentRaidDebug);
		}
		catch(Exception e)
		{
			Debug.LogError(String.Format("Failed to load Player Data: {0}", e.Message));
			return null;
		}
	}

	public void SaveTutorialProgress(String a_Client)
	{
		SaveToXML(TutorialDataFileName, Data, a_Client);
	}

	public void SaveToLocalXML(String a_Client)
	{
		SaveToXML(PlayerDataFileName, Data, a_Client);
	}
	
	/// <summary>
	/// Overwrites the whole file with the current data in its XML form. Errors are logged and not
	/// rethrown, so a failed save goes unnoticed by callers.
	/// </summary>
	private void SaveToXML(String a_SaveFile, PlayerData a_PlayerData, String a_Client)
	{
		try
		{
			String filename = GetSaveDataFilepath(a_SaveFile, a_Client);

	        using (StreamWriter writer = new StreamWriter(filename))
	        {
				XmlSerializer serializer = new XmlSerializer(typeof(PlayerDataXML));
				serializer.Serialize(writer, new PlayerDataXML(a_PlayerData)); 
			}
		}
		catch(Exception e)
		{
			Debug.LogError(String.Format("Failed to save Player Data: {0}", e.Message));
		}
	}

	public void RequestItemPurchase(DateTime a_DateTime, GameData.ShopItem.ECURRENCYTYPE a_Currency, GameData.ShopItem a_Item, Action<List<ItemContent>, List<ChallengeProgress>> a_FinishedCallback, Action<ServerAPI.EErrorCode> a_ErrorCallback)
	{
		int cost = 0;
		// The cost is read with the currency as passed in, and a None currency is replaced by the
		// item's own currency afterwards.
		bool parseTimeCost = a_Item.GetCost(a_DateTime, a_Currency, out cost);

		if (a_Currency == GameData.ShopItem.ECURRENCYTYPE.None)
		{
			a_Currency = a_Item.CurrencyType;
		}

		// Offers up to NumShopPurchaseGachaIndices free arsenal slots for units the purchase may
		// yield. The local balance changes only in this success callback.
		ServerAPI.Get().RequestItemPurchase(a_DateTime, a_Currency, a_Item, GetFreeUnitIndices(NumShopPurchaseGachaIndices),
			(List<ItemContent> a_ResultItems, ChallengeUpdates a_ChallengeUpdates) =>
			{
				bool trackEconCalled = true;
				Dictionary<string, String> analyticsParameters = AnalyticsUtils.CreateEconSpendEarnParameters(
					"shop",
					"buy");

				analyticsParameters.Add("item_id", a_Item.m_ItemID);

				TestCreditValueInSync();
				m_Credits.SyncToLatestRevision();
				switch (a_Currency)
				{
					case GameData.ShopItem.ECURRENCYTYPE.Credits:
						// A Credits purchase changes both PlayerData and the mirror. A Coins
						// purchase changes PlayerData alone, since coins have no mirror.
						m_PlayerData.m_Credits -= cost;
						m_Credits.SubmitValue(m_PlayerData.m_Credits);

						analyticsParameters.Add("steel_spend", cost.ToString());
						break;

					case GameData.ShopItem.ECURRENCYTYPE.Coins:
						m_PlayerData.m_Coins -= cost;
						analyticsParameters.Add("gold_spend", cost.ToString());
						break;

					default:
						Debug.LogError("Player.RequestItemPurchase(): Currency not expected");
						break;
				}

				if (a_Item.m_ShopItemType == GameData.ShopItem.ESHOPITEMTYPE.ENERGY)
				{
					int seconds = m_PlayerUpdateCache.GetEnergySeconds();
					int fuelAmount = 1;

					// The fuel amount is the text after the first underscore of the item ID. An ID
					// ending in _5 adds 5. With no underscore it stays 1, and unparsable text
					// makes TryParse set it to 0.
					string[] itemIDComponents = a_Item.m_ItemID.Split(new char[] { '_' }, 2);
					if (itemIDComponents.Length >= 2)
					{
						int.TryParse(itemIDComponents[1], out fuelAmount);
					}

					analyticsParameters.Add("fuel_earn", fuelAmount.ToString());

					seconds += (fuelAmount * GameData.GameValues.SecondsPerEnergy);

					// Cap seconds as if it is already at max
					int maximumPossibleSeconds = GameData.GameValues.MaxEnergy * GameData.GameValues.SecondsPerEnergy;
					if (seconds > maximumPossibleSeconds)
					{
						seconds = maximumPossibleSeconds;
					}

					m_PlayerUpdateCache.UpdateEnergy(seconds);
				}
				else if (a_Item.m_ShopItemType == GameData.ShopItem.ESHOPITEMTYPE.CREDITS)
				{
					analyticsParameters.Add("steel_earn", a_Item.m_Amount.ToString());
					// Bought credits are capped at MaxCredits.
					m_PlayerData.m_Credits = Mathf.Min(m_PlayerData.m_Credits + a_Item.m_Amount, MaxCredits);
					m_Credits.SubmitValue(m_PlayerData.m_Credits);
				}
				else
				{
					bool unitsAdded = false;

					// Other item types are applied from the server's result list.
					UpdatePlayerDataFromItemContents(a_ResultItems, ref unitsAdded);
					if (unitsAdded)
					{
						OnPlayerUnitsChanged();
					}

					int countNonUnitItems = 0;
					int countUnitItems = 0;
					foreach (ItemContent item in a_ResultItems)
					{
						if (item.ItemType != ItemContent.EItemType.Unit)
						{
							countNonUnitItems++;

							AnalyticsUtils.AddEconParameters(analyticsParameters, EAnalyticsEconType.Earn, item);
						}
						else
						{
							countUnitItems++;
						}
					}
					
					// A single unit joins the main analytics event. With several units, each gets
					// its own event, and the first reuses the main one only when there are no
					// non-unit items. trackEconCalled then stops the main event from being sent a
					// second time.
					if (countUnitItems == 1)
					{
						//A single unit is included in the shop purchase Econ event
						foreach (ItemContent item in a_ResultItems)
						{
							if (item.ItemType == ItemContent.EItemType.Unit)
							{
								AnalyticsUtils.AddEconParameters(analyticsParameters, EAnalyticsEconType.Earn, item);
								break;
							}
						}
					}
					else if (countUnitItems > 1)
					{
						// Several units are tracked as separate events
						trackEconCalled = false;

						{
							bool firstEventUsed = true;
							if(countNonUnitItems > 0)
							{
								//Send the first event for the non-unit items, use a new event for each unit
								firstEventUsed = false;
								AnalyticsManager.Get().TrackEcon(analyticsParameters);
							}

							foreach (ItemContent item in a_ResultItems)
							{
								if (item.ItemType == ItemContent.EItemType.Unit)
								{
									Dictionary<string, String> analyticsParametersCombined = null;
									if (firstEventUsed)
									{
										analyticsParametersCombined = new Dictionary<string, String>(analyticsParameters);
										firstEventUsed = false;
									}
									else
									{
										analyticsParametersCombined = AnalyticsUtils.CreateEconParameters(
											EAnalyticsEconType.Earn,
											"shop",
											"buy");

										analyticsParametersCombined.Add("item_id", a_Item.m_ItemID);
									}
									
									AnalyticsUtils.AddEconParameters(analyticsParametersCombined, EAnalyticsEconType.Earn, item);
									AnalyticsManager.Get().TrackEcon(analyticsParametersCombined);
								}
							}
						}
					}
				}
				if (trackEconCalled)
				{
					AnalyticsManager.Get().TrackEcon(analyticsParameters);
				}

				OnPlayerInfoChanged();

				List<ChallengeProgress> newlyCompletedChallenges = ProcessChallengeUpdates(a_ChallengeUpdates);
				if (a_FinishedCallback != null)
				{
					a_FinishedCallback(a_ResultItems, newlyCompletedChallenges);
				}
			}, a_ErrorCallback);

	}

	/// <summary>
	/// Handles stored purchases one at a time. Each is validated with the server, then consumed,
	/// then reported through a_OutstandingPurchaseCompleted, which must invoke the given
	/// continuation. The continuation recurses on a copy without the first element, and a_Completed
	/// runs after the last one. The array must not be empty.
	/// </summary>
	private void ProcessOutstandingPurchases(PurchasedConsumable[] purchasedConsumables, Action<GameData.ShopItem, Action> a_OutstandingPurchaseCompleted, Action a_Completed)
	{
		Action nextPurchase = () =>
		{
			if (purchasedConsumables.Length > 1)
			{
				PurchasedConsumable[] newArray = new PurchasedConsumable[purchasedConsumables.Length - 1];
				Array.Copy(purchasedConsumables, 1, newArray, 0, newArray.Length);
				ProcessOutstandingPurchases(newArray, a_OutstandingPurchaseCompleted, a_Completed);
			}
			else
			{
				a_Completed();
			}
		};

		PurchasedConsumable purchasedConsumable = purchasedConsumables[0];
		string productID = purchasedConsumable.ProductID;
		string receipt = purchasedConsumable.Receipt;
		string transactionId = purchasedConsumable.TransactionId;

		// Matches the product ID against COINS shop items only. No match leaves item null, and
		// ProcessCoinPurchases then skips revenue tracking.
		GameData.ShopItem item = Array.Find(GameData.ShopItems, delegate(GameData.ShopItem currentShopItem)
		{
			return currentShopItem.m_ShopItemType == GameData.ShopItem.ESHOPITEMTYPE.COINS
				&& currentShopItem.GetInAppPurchaseID() == productID;
		});

		Action purchaseCompleted = () =>
		{
			a_OutstandingPurchaseCompleted(item, nextPurchase);
		};

		Action consumed = () =>
		{
			// Consume success and consume cancel both continue to purchaseCompleted.
			ConsumePurchase(purchasedConsumable.ProductID, purchaseCompleted, purchaseCompleted);
		};

		// If validation is cancelled, this purchase is skipped unconsumed and the chain moves to
		// the next one.
		ProcessCoinPurchases(item, receipt, transactionId, consumed, nextPurchase);
	}

	public bool HasOutstandingPurchases()
	{
		PurchasedConsumable[] ownedConsumables = InAppPurchases.Instance.GetOwnedConsumables();
		// A null array from InAppPurchases is treated as having no purchases.
		return ownedConsumables != null && ownedConsumables.Length > 0;
	}

	public void ProcessOutstandingPurchases(Action<GameData.ShopItem, Action> a_OutstandingPurchaseCompleted, Action a_Completed)
	{
		PurchasedConsumable[] ownedConsumables = InAppPurchases.Instance.GetOwnedConsumables();
		if(ownedConsumables != null && ownedConsumables.Length > 0)
		{
			ProcessOutstandingPurchases(ownedConsumables, a_OutstandingPurchaseCompleted, a_Completed);
		}
		else
		{
			Utils.SafeCall(a_Completed);
        }
	}

	private void ConsumePurchase(string a_ProductID, Action a_Success, Action a_Cancelled)
	{
		// A failed consume shows a retry/cancel popup. Retry calls this method again with the same
		// callbacks.
		InAppPurchases.Instance.Consume(a_ProductID, a_Success, () =>
		{
			ErrorUtils.ShowErrorRetryCancelPopup(() =>
				{
					ConsumePurchase(a_ProductID, a_Success, a_Cancelled);
				}, a_Cancelled);
		});
	}

	private void ProcessCoinPurchases(GameData.ShopItem a_Item, string a_Receipt, string a_TransactionId, Action a_ProcessPurchaseSuccess, Action a_Cancelled)
	{
		// The server returns the total coin balance after validation, and that total replaces the
		// local count.
		ServerAPI.Get().ProcessCoinPurchase(a_Receipt, (int a_TotalCoins) =>
		{
			if (a_Item != null)
			{
				decimal amount;
				string currency;

				string name = a_Item.GetInAppPurchaseID();
				GooglePlayReceipt googleReceipt = GoogleAPI.ParseGooglePlayReceipt(a_Receipt);
				string playStorePurchaseToken = googleReceipt.purchaseToken;
				
				if (InAppPurchases.GetItemCost(name, out amount, out currency))
				{
					AnalyticsManager.Get().TrackRevenue(amount, currency, new Dictionary<string, string>
						{
							{ "name", name },
							{ "version", GameData.GameVersion.ToString() },
							{ "play_store_purchase_token", playStorePurchaseToken }
						});
				}
			}

			// Only an increase is reported as earned. For example, a local 100 and a total of 600
			// report 500.
			if (a_TotalCoins > m_PlayerData.m_Coins)
			{
				AnalyticsManager.Get().TrackEcon(AnalyticsUtils.CreateEconParameters(
					EAnalyticsEconType.Earn,
					"shop", 
					"buy_hard_currency", 
					0,
					a_TotalCoins - m_PlayerData.m_Coins));
			}

			m_PlayerData.m_Coins = a_TotalCoins;
			OnPlayerInfoChanged();
			a_ProcessPurchaseSuccess();
		}, () =>
		{
			// A failed validation offers retry, which repeats the whole validation, or cancel.
			ErrorUtils.ShowErrorCannotValidatePurchasePopup(() =>
			{
				ProcessCoinPurchases(a_Item, a_Receipt, a_TransactionId, a_ProcessPurchaseSuccess, a_Cancelled);
			}, a_Cancelled);
		});
	}

	public void RequestHardCurrencyPurchase(GameData.ShopItem a_Item, Action a_Success, Action a_Failed, Action a_Cancelled)
	{
		Debug.Log("Trying to purchase " + a_Item.m_ItemID);

		string payload = string.Empty;

		InAppPurchases iaPurchases = InAppPurchases.Instance;

		// The order is store purchase, server validation, then consume, and only then a_Success.
		// The payload sent is empty.
		iaPurchases.Purchase(a_Item.GetInAppPurchaseID(), payload, (string a_Receipt, string a_TransactionId ) =>
		{
			ProcessCoinPurchases(a_Item, a_Receipt, a_TransactionId, () =>
			{
				ConsumePurchase(a_Item.GetInAppPurchaseID(), a_Success, a_Cancelled);
			}, a_Cancelled);
		}, a_Failed, a_Cancelled);
	}

	private void SetRank(int a_Rank, int a_Experience)
	{
		m_PlayerData.SetRank(a_Rank, a_Experience);
		// Dropping the cached opponents makes the next GetMatchmakingOpponent fetch a new list.
		m_RetrievedOpponents = null;
	}

	public void StartCampaignAttack(int a_MissionID, int a_SpecialEventID, Action a_Callback, Action a_ErrorCallback)
	{
		bool isTutorialPending = !IsTutorialCompleted();

		if (isTutorialPending)
		{
			// The tutorial path ignores the mission and event IDs and never calls the error
			// callback.
			ServerAPIUtils.StartCampaignAttack(m_PlayerUpdateCache, a_Callback);
		}
		else 
		{
			ServerAPI.Get().StartCampaignAttack(a_MissionID, a_SpecialEventID,
			a_Callback, a_ErrorCallback);
		}
	}

	public void StartPVPAttack(Opponent a_Opponent, int a_SpecialEventID, Action<PlayerData, RaidDistricts> a_Callback, Action<ServerAPI.EErrorCode> a_ErrorCallback)
	{
		bool isTutorialPending = !IsTutorialCompleted();

		if (isTutorialPending)
		{
			ServerAPIUtils.StartPVPAttack(a_Opponent, m_PlayerUpdateCache, a_Callback);
		}
		else 
		{
			ServerAPI.Get().StartPVPAttack(a_Opponent, a_SpecialEventID, a_Callback, a_ErrorCallback);
		}
	}

	public void StartBossEvent(int a_StageId, int a_SpecialEventID, string a_AllyID, Action<List<ChallengeProgress>> a_Callback, Action<ServerAPI.EErrorCode> a_ErrorCallback)
	{
		// The ally is looked up before the request. Its LastUsedUTC is stamped with NowUTC only on
		// success, and then the stored boss-assisting ally is cleared.
		Ally assistingAlly = m_Allies.Find(delegate(Ally ally)
		{
			return ally.UserID == a_AllyID;
		});

        ServerAPI.Get().StartEvent(a_StageId, a_SpecialEventID, a_AllyID,
            (ChallengeUpdates a_ChallengeUpdates) =>
            {
                if (assistingAlly != null)
                {
                    assistingAlly.LastUsedUTC = NowUTC;
                }

                BossAssistingAlly = null;

                List<ChallengeProgress> newlyCompletedChallenges = ProcessChallengeUpdates(a_ChallengeUpdates);
                a_Callback(newlyCompletedChallenges);
            }, a_ErrorCallback);
	}

	public bool IsCampaignMissionUnlocked(GameData.MissionDefinition a_MissionDescription)
	{
		if (DebugMode)
		{
			return true;
		}
		// Missions up to and including the last unlocked ID, as clamped by LastUnlockedMissionID,
		// are playable.
		return a_MissionDescription.MissionID <= LastUnlockedMissionID;
	}

	public EMedalType GetCampaignMissionMedal(GameData.MissionDefinition a_MissionDescription)
	{
		return MedalsBitField.ReadMedalType(m_PlayerData.m_MissionMedals, a_MissionDescription.MissionID);
	}

	public bool IsCampaignMissionCompleted(int a_MissionID)
	{
		if (DebugMode)
		{
			return true;
		}
		// Compares against the raw stored value, so every mission below the current unlocked one
		// counts as completed.
		return a_MissionID < m_PlayerData.m_LastUnlockedMissionID;
	}

	public void UpdateAvatar(Action a_Success, Action a_Failure)
	{
		// An empty user ID asks for this player's own avatar. a_Success runs before
		// PlayerInfoChanged.
		ServerAPI.Get().GetUserAvatar(String.Empty,
			(UnityEngine.Texture2D a_NewAvatar) =>
			{
				m_Avatar.Texture = a_NewAvatar;
				if (a_Success != null)
				{
					a_Success();
				}
				OnPlayerInfoChanged();
			},
			a_Failure);
	}

	public Opponent GetAvailableMatchmakingOpponent()
	{
		// Returns the last opponent in the list without removing it. MatchmakingOpponentUsed does
		// the removal.
		if (m_RetrievedOpponents != null)
		{
			return GetOpponent(m_RetrievedOpponents);
		}
		return null;
	}

	public void GetMatchmakingOpponent(Action<Opponent> a_Callback, Action a_CancelCallback)
	{
		if (m_RetrievedOpponents != null)
		{
			a_Callback(GetOpponent(m_RetrievedOpponents));
		}
		else
		{
			ServerAPI.Get().LoadMatchmakingOpponents(
				(List<Opponent> a_Opponents) =>
				{
					// An empty result resets the cache and hands back null. Otherwise an avatar
					// request is issued for each opponent before the callback, and the textures
					// arrive later.
					if (a_Opponents.Count > 0)
					{
						m_RetrievedOpponents = a_Opponents;

						foreach (var a_MatchmakingOpponent in m_RetrievedOpponents)
						{
							Opponent opponent_lambda = a_MatchmakingOpponent; //Copy To Prevent Closure Bug
							ServerAPI.Get().GetUserAvatar(opponent_lambda.UserID,
								(UnityEngine.Texture2D a_Avatar) =>
								{
									if (opponent_lambda != null)
									{
										opponent_lambda.Avatar.Texture = a_Avatar;
									}
								},
								null);
						}

						a_Callback(GetOpponent(m_RetrievedOpponents));
					}
					else
					{
						m_RetrievedOpponents = null;
						a_Callback(null);
					}
				},
				a_CancelCallback);
		}
	}

	public void MatchmakingOpponentUsed(String a_OpponentID)
	{
		if (m_RetrievedOpponents != null)
		{
			// Removes the last entry with that user ID. If the list then becomes empty it goes
			// back to null, forcing a fresh fetch.
			int index = m_RetrievedOpponents.FindLastIndex(delegate(Opponent opp)
			{
				return opp.UserID == a_OpponentID;
			});

			if (index >= 0)
			{
				m_RetrievedOpponents.RemoveAt(index);
			}

			if (m_RetrievedOpponents.Count == 0)
            {
                m_RetrievedOpponents = null;
            }
        }
	}

	public void DebugAddCredits(Int32 a_Amount, Action a_Completed)
	{
		// The request is clamped to the room left. For example, a max of 1000, credits 800 and a
		// request of 500 send 200.
		a_Amount = Mathf.Min(MaxCredits - Credits, a_Amount);
		ServerAPI.Get().DebugAddCredits(a_Amount, () =>
		{
			AddCredits(a_Amount);
			AnalyticsManager.Get().TrackEcon(AnalyticsUtils.CreateEconParameters(
				EAnalyticsEconType.Earn,
				"debug",
				"debug_add_steel",
				a_Amount,
				0));
			a_Completed();
		});
	}

	public void DebugAddCoins(Int32 a_Amount, Action a_Completed)
	{
		ServerAPI.Get().DebugAddCoins(a_Amount, () =>
		{
			m_PlayerData.m_Coins += a_Amount;
			OnPlayerInfoChanged();

			AnalyticsManager.Get().TrackEcon(AnalyticsUtils.CreateEconParameters(
				EAnalyticsEconType.Earn,
				"debug",
				"debug_add_gold",
				0,
				a_Amount));

			a_Completed();
		});
	}

	public void DebugAddRank(int a_Amount, Action a_Completed)
	{
		ServerAPI.Get().DebugAddRank(a_Amount, () =>
		{
			int newRank = (m_PlayerData.m_Rank + a_Amount);
			// Adds to the rank and keeps the current experience.
			m_PlayerData.SetRank(newRank, m_PlayerData.m_Experience);
			OnPlayerInfoChanged();
			a_Completed();
		});
	}

	public void DebugResetAllChallenges(Action a_Completed)
	{
		ServerAPI.Get().DebugResetAllChallenges(() =>
			{
				ChallengeProgressTable challengeProgressTable = Challenges;

				for(int i = 0,
				        challengeCategories = Enum.GetNames(typeof(EChallengeCategory)).Length;
				    i < challengeCategories;
				    i++)
				{
					// Each category's challenges are zeroed and unflagged, and their current state
					// is stored as previous. The flags are then recomputed, which may raise the
					// events.
					ChallengeProgress[] progressList = challengeProgressTable.GetByCategory((EChallengeCategory)i);
					foreach (ChallengeProgress challengeProgress in progressList)
					{
				        challengeProgress.m_CurrentCompleted = 0;
				        challengeProgress.m_UnclaimedReward = false;
				        challengeProgress.SetCurrentAsPrevious();
					}
				}

				UpdateUnclaimedChallengeRewards(challengeProgressTable);
				a_Completed();
			});
	}
	
	public void DebugCompleteAllChallenges(Action a_Completed)
	{
		ServerAPI.Get().DebugCompleteAllChallenges(() =>
			{
				ChallengeProgressTable challengeProgressTable = Challenges;
				
				for(int i = 0,
				    challengeCategories = Enum.GetNames(typeof(EChallengeCategory)).Length;
				    i < challengeCategories;
				    i++)
				{
					ChallengeProgress[] progressList = challengeProgressTable.GetByCategory((EChallengeCategory)i);
					foreach (ChallengeProgress challengeProgress in progressList)
					{
				        // Each challenge is set to its goal and flagged unclaimed on the client
				        // alone, after the server call succeeds.
				        challengeProgress.m_CurrentCompleted = challengeProgress.m_Definition.m_Goal;
				        challengeProgress.m_UnclaimedReward = true;
					}
				}

				UpdateUnclaimedChallengeRewards(challengeProgressTable);
				a_Completed();
			});
	}

	private Opponent GetOpponent(System.Collections.Generic.List<Opponent> a_List)
	{
		if (a_List.Count > 0)
		{
			// Takes the last element, which matches MatchmakingOpponentUsed removing from the end.
			return a_List[a_List.Count-1];
		}

		return null;
	}

	public void UpdateAllies(Action<List<ChallengeProgress>> a_Success, Action a_Failure)
	{
		ServerAPI.Get().LoadAllies((List<Ally> a_UpdatedAllies, ChallengeUpdates a_ChallengeUpdates) =>
			{
				// UpdateAllyList.Update merges the server list into m_Allies in place.
				UpdateAllyList.Update(m_Allies, a_UpdatedAllies);

				Ally bossAssistingAlly = Data.m_BossAssistingAlly;
				foreach (Ally ally in m_Allies)
				{
					// The stored boss-assisting ally is a separate object, so its details are
					// refreshed from the matching ally.
					if (bossAssistingAlly != null && bossAssistingAlly.UserID == ally.UserID)
					{
						bossAssistingAlly.Name = ally.Name;
						bossAssistingAlly.Rank = ally.Rank;
						bossAssistingAlly.AssistingUnit = ally.AssistingUnit;
						bossAssistingAlly.LastUsedUTC = ally.LastUsedUTC;
					}

					//Copy To Prevent Closure Bug
					Ally bossAssistingAllyCopy = bossAssistingAlly;
					Ally allyCopy = ally; 
					// Avatars are fetched only for allies that have no texture yet. The
					// boss-assisting copy gets the same texture.
					if (allyCopy.Avatar.Texture == null)
					{
						ServerAPI.Get().GetUserAvatar(allyCopy.UserID, (Texture2D a_Avatar) =>
							{
								if (allyCopy != null)
								{
									allyCopy.Avatar.Texture = a_Avatar;
								}

								if (bossAssistingAllyCopy != null && bossAssistingAllyCopy.UserID == allyCopy.UserID)
								{
									bossAssistingAllyCopy.Avatar.Texture = a_Avatar;
								}
							}, null);
					}
				}
				// The boss-assisting ally is cleared once it is no longer in the ally list.
				if (bossAssistingAlly != null && Allies.Find(a => a.UserID == bossAssistingAlly.UserID) == null)
				{
					Data.m_BossAssistingAlly = null;
				}

				List<ChallengeProgress> newlyCompletedChallenges = ProcessChallengeUpdates(a_ChallengeUpdates);
				Utils.SafeCall(a_Success, newlyCompletedChallenges);

				// PlayerInfoChanged fires after a_Success.
				OnPlayerInfoChanged();
			},
			() =>
			{
				Utils.SafeCall(a_Failure);
			});
	}

	public void AcceptAlly(Ally a_Ally, Action<List<ChallengeProgress>> a_Success, Action<ServerAPI.EErrorCode> a_Failure)
	{
		ServerAPI.Get().AcceptAlly(a_Ally.UserID, (ChallengeUpdates a_ChallengeUpdates) =>
			{
				// The accepted ally is added only if no ally with that user ID is already listed.
				// a_Success is called without a null check.
				if (m_Allies.Find(existingAlly => existingAlly.UserID == a_Ally.UserID) == null)
				{
					m_Allies.Add(a_Ally);
				}
				
				List<ChallengeProgress> newlyCompletedChallenges = ProcessChallengeUpdates(a_ChallengeUpdates);
				a_Success(newlyCompletedChallenges);
			}, a_Failure);
	}
	
	public void GiveUser(string a_UserID, AvailableUnit a_Unit, Action<List<ChallengeProgress>> a_Success, Action<ServerAPI.EErrorCode> a_Failure)
	{
		ServerAPI.Get().GiveUser(a_UserID, a_Unit, (ChallengeUpdates a_ChallengeUpdates) =>
			{
				Dictionary<string, String> analyticsParameters = AnalyticsUtils.CreateEconParameters(
					EAnalyticsEconType.Spend,
					"ally_gift",
					"ally_gift");

				AnalyticsUtils.AddEconUnitParameters(analyticsParameters, EAnalyticsEconType.Spend, a_Unit);
				AnalyticsManager.Get().TrackEcon(analyticsParameters);

				// After the server accepts the gift, the unit is removed from the slot it
				// occupies.
				int slotId = a_Unit.m_SlotID;
				m_PlayerData.RemoveUnit(slotId);
				OnPlayerUnitsChanged();
				
				List<ChallengeProgress> newlyCompletedChallenges = ProcessChallengeUpdates(a_ChallengeUpdates);
				Utils.SafeCall(a_Success, newlyCompletedChallenges);
			}, a_Failure);
	}

	public void RemoveAlly(string a_UserID, Action a_Success, Action a_Failure)
	{
		ServerAPI.Get().RemoveAlly(a_UserID, delegate()
		                           {
			// Every ally with that user ID is removed, and so is the boss-assisting ally if it is
			// the same user.
			m_Allies.RemoveAll(delegate(Ally a)
			                   {
				return a.UserID == a_UserID;
			});
			if (Data.m_BossAssistingAlly != null && Data.m_BossAssistingAlly.UserID == a_UserID)
			{
				Data.m_BossAssistingAlly = null;
			}
			Utils.SafeCall(a_Success);
		}, a_Failure);
	}

	public bool CanBeInvited(string a_UserID)
	{
		// Requires a free ally slot and that the user is not already an ally.
		int count = GameData.GameValues.NumAllySlots - Allies.Count;
		return (count > 0) && Allies.Find(a => a.UserID == a_UserID) == null;
	}

    /// <summary>
    /// Checks whether the specified unit will actually be used in the player's squad
    /// </summary>
    /// <returns><c>true</c> if the unit is in squad and will be used in battle; otherwise, <c>false</c>.</returns>
    /// <param name="a_Unit">Unit.</param>
    public bool IsUnitInAttackSquad(AvailableUnit a_Unit)
    {
        int squadUnitIndex = BaseEditorFunctions.GetSquadUnitIndexForUnitSlot(a_Unit.m_SlotID);
        return squadUnitIndex >= 0;
    }

    /// <summary>
    /// Checks whether the specified unit is currently in base
    /// </summary>
    /// <returns><c>true</c> if the unit is in base; otherwise, <c>false</c>.</returns>
    /// <param name="a_Unit">Unit.</param>
    public bool IsUnitUsedInBase(AvailableUnit a_Unit)
    {
        return a_Unit.m_SlotID >= GameData.GameValues.MaxPlayerUnits;
    }

	public bool IsItemAffordable(DateTime a_DateTime, GameData.ShopItem.ECURRENCYTYPE a_Currency, GameData.ShopItem a_Item)
	{
		// Coin items are bought with real money, so they are always affordable.
		if(a_Item.m_ShopItemType == GameData.ShopItem.ESHOPITEMTYPE.COINS)
		{
			return true;
		}

		int cost = 0;
		// A cost that cannot be found for this time and currency counts as unaffordable.
		if (!a_Item.GetCost(a_DateTime, a_Currency, out cost))
		{
			return false;
		}

		// The check uses the item's own currency, not a_Currency. Any other currency type counts
		// as affordable.
		if(a_Item.CurrencyType == GameData.ShopItem.ECURRENCYTYPE.Coins)
		{
			return cost <= Coins;
		}
		else if(a_Item.CurrencyType == GameData.ShopItem.ECURRENCYTYPE.Credits)
		{
			return CanAffordWithCredits(cost);
		}

		return true;
	}

	/// <summary>
	/// True when the last completed event was a different one. Otherwise it is true when the last
	/// finish time falls before the start of the current reset window.
	/// </summary>
	private bool HasBossStageReset(DateTime a_NowUTC, GameData.BossEvent a_BossEvent)
	{
		if (a_BossEvent.m_EventID != m_PlayerData.m_LastCompletedEventID)
		{
			return true;
		}

		long lastEventSecondsSinceStart = (long)(a_NowUTC - a_BossEvent.m_StartUTC).TotalSeconds;
		// The elapsed time is rounded down to a whole reset period. For example, a period of 3600
		// and 9000 seconds since start gives a window starting at 7200, so a finish at 5000 means
		// reset and one at 8000 does not.
		long resetTimeSeconds = lastEventSecondsSinceStart - (lastEventSecondsSinceStart % a_BossEvent.m_StageResetSeconds);
		
		DateTime lastEventFinishTimeUTC = ServerDataUtils.FromEpochTime(m_PlayerData.m_LastEventFinishTime);
		long finishedSecondsSinceStart = (long)(lastEventFinishTimeUTC - a_BossEvent.m_StartUTC).TotalSeconds;

		return finishedSecondsSinceStart < resetTimeSeconds;
	}

	public int GetCurrentBossStage(DateTime a_NowUTC)
	{
		// Returns 0 with no active event and 1 after a reset. With a 3-stage event it returns 0
		// once stage 3 was the last completed, and stage 2 when stage 1 was.
		GameData.BossEvent activeBossEvent = GameData.GetActiveBossEvent(a_NowUTC);
		if (activeBossEvent != null)
		{
			if (HasBossStageReset(a_NowUTC, activeBossEvent))
			{
				return 1;
			}
			else if (m_PlayerData.m_LastCompletedEventBossStageID >= activeBossEvent.m_Stages.Length)
			{
				return 0;
			}
			else
			{
				return m_PlayerData.m_LastCompletedEventBossStageID + 1;
			}
		}
		return 0;
	}

	/// <summary>
	/// Utils.SafeCall invokes the event on the player's behalf. The same helper is used for
	/// PlayerUnitsChanged below.
	/// </summary>
	private void OnPlayerInfoChanged()
	{
		Utils.SafeCall(PlayerInfoChanged);
	}

	private void OnPlayerUnitsChanged()
	{
		Utils.SafeCall(PlayerUnitsChanged);
	}

	/// <summary>
	/// Does nothing when credits are already at the cap, and returns true either way. For example,
	/// 950 of 1000 plus 100 adds 50.
	/// </summary>
	private bool AddCredits(Int32 a_Amount)
	{
		if (m_PlayerData.m_Credits < m_PlayerData.m_MaxCredits)
		{
			TestCreditValueInSync();
			m_Credits.SyncToLatestRevision();

			m_PlayerData.m_Credits += Mathf.Min(a_Amount, m_PlayerData.m_MaxCredits - m_PlayerData.m_Credits);
			m_Credits.SubmitValue(m_PlayerData.m_Credits);
			OnPlayerInfoChanged();
		}

		return true;
	}

	void TestCreditValueInSync()
	{
	}

	/// <summary>
	/// Places a new unit and raises the owned count. An occupied slot is logged and rejected, and
	/// an unknown unit ID is rejected without a log.
	/// </summary>
	private bool AddUnit(int a_SlotID, int a_UnitID, int a_UnitPoints, int a_AttackOffset, int a_DefenseOffset)
    {
        if (AvailableUnits[a_SlotID] != null)
        {
            Debug.LogError("Player.AddUnit(): duplicate SlotID " + a_SlotID);
            return false;
        }

        GameData.UnitDefinition unitDefinition;
        if (GameData.FindUnitDefinitionForUnitID(a_UnitID, out unitDefinition))
        {
            AvailableUnits[a_SlotID] = new AvailableUnit(unitDefinition, a_UnitPoints, a_AttackOffset, a_DefenseOffset, a_SlotID);
            m_PlayerData.m_NumUnitsOwned++;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Applies a finished mission locally: capped credits, rank and XP from the server, reward
    /// items, trophies, the PvP win/loss record, boss-stage progress and campaign medals and
    /// unlocks. Returns what the result screen needs.
    /// </summary>
    private MissionCompletedResult ProcessMissionCompleted(
        PlayableMission a_Mission,
        int a_CreditsCollected,
        int a_NewTrophyCount,
        bool a_HasWon, 
        EMedalType a_EarnedMedal,
        List<ItemContent> a_MissionRewards, List<ItemContent> a_ChapterRewards,
        RankUpData a_RankUpData)
    {
        GameData.EMissionType missionType = a_Mission.MissionType;

		TestCreditValueInSync();
        m_Credits.SyncToLatestRevision();
        // The credited amount is capped by the room left. For example, a max of 1000, current 950
        // and 200 collected credit 50.
        int spaceLeftInBank = m_PlayerData.m_MaxCredits - m_PlayerData.m_Credits;
        int creditsAdded = Mathf.Min(spaceLeftInBank, a_CreditsCollected);
        m_PlayerData.m_Credits += creditsAdded;
        m_Credits.SubmitValue(m_PlayerData.m_Credits);

		m_PlayerData.UpdateRankAndXP(a_RankUpData.NewRank, a_RankUpData.NewXP, a_RankUpData.RewardGold);

        bool unitsAdded = false;
        UpdatePlayerDataFromItemContents(a_MissionRewards, ref unitsAdded);

        if (a_ChapterRewards != null)
        {
            UpdatePlayerDataFromItemContents(a_ChapterRewards, ref unitsAdded);
        }

        // track trophies
        int trophiesGained = 0;
        if (a_NewTrophyCount != -1)
        {
            // The gain is computed before overwriting the count, so it is the difference from the
            // previous total.
            trophiesGained = a_NewTrophyCount - Trophies;
            m_PlayerData.m_Trophies = a_NewTrophyCount;
        }

        if (missionType == GameData.EMissionType.PVP)
        {
            if (a_HasWon)
            {
                m_PlayerData.AddPVPWin();
            }
            else
            {
                m_PlayerData.AddPVPLoss();
            }
        }

        if (a_HasWon)
        {
            if (missionType == GameData.EMissionType.BOSSEVENT)
            {
                EventPlayableMission eventMission = (EventPlayableMission)a_Mission;

                int newBossMissionID = eventMission.BossEventStage.m_StageID;

                // if stage reset
                DateTime now = NowUTC;
                GameData.BossEvent activeBossEvent = GameData.GetActiveBossEvent(now);
                // When the stage window has reset and the won stage is beyond the first, the
                // stored stage becomes 0.
                if (activeBossEvent != null && HasBossStageReset(now, activeBossEvent))
                {
                    if (newBossMissionID > 1)
                    {
                        newBossMissionID = 0;
                    } 
                }

                m_PlayerData.m_LastCompletedEventID = eventMission.BossEvent.m_EventID;
                m_PlayerData.m_LastCompletedEventBossStageID = newBossMissionID;
                // The finish time is stored as epoch seconds, and HasBossStageReset reads it back.
                m_PlayerData.m_LastEventFinishTime = ServerDataUtils.ToEpochTime(now);
            }
            else if (missionType == GameData.EMissionType.CAMPAIGN || missionType == GameData.EMissionType.CHAPTEREND)
            {
                CampaignPlayableMission campaignMission = (CampaignPlayableMission)a_Mission;
                int missionId = campaignMission.MissionID;

                EMedalType previousMedal = MedalsBitField.ReadMedalType(m_PlayerData.m_MissionMedals, missionId);
                // A medal is only ever upgraded. This relies on better medals having higher
                // EMedalType values.
                if (a_EarnedMedal > previousMedal)
                {
                    m_PlayerData.m_MissionMedals = MedalsBitField.WriteMedalType(m_PlayerData.m_MissionMedals, missionId, a_EarnedMedal);
                }

                // Only a win on the current last unlocked mission advances the unlock. Replaying
                // earlier missions does not.
                if (a_Mission.MissionID == m_PlayerData.m_LastUnlockedMissionID)
                {
                    m_PlayerData.m_LastUnlockedMissionID++;
                }
            }
        }

		if (unitsAdded)
		{
			OnPlayerUnitsChanged();
		}

        MissionCompletedResult result = new MissionCompletedResult();
		result.m_RankUpData = a_RankUpData;
        result.m_MissionRewards = a_MissionRewards;
        result.m_ChapterRewards = a_ChapterRewards;
        result.m_AddedTrophies = trophiesGained;
        return result;
    }

	/// <summary>
	/// Returns null when a_Updates is null or nothing was newly completed. A changed deadline
	/// resets that category before updates are applied. The returned challenges are those whose
	/// progress changed in this call and that are now complete with an unclaimed reward.
	/// </summary>
	private List<ChallengeProgress> ProcessChallengeUpdates(ChallengeUpdates a_Updates)
	{
		List<ChallengeProgress> result = null;
		if (a_Updates != null)
		{
			ChallengeProgressTable progress = Challenges;
			if (a_Updates.DeadlineUTCDaily != progress.m_DailyDeadlineUTC)
			{
				progress.ResetChallengeProgress(EChallengeCategory.Daily);
				progress.m_DailyDeadlineUTC = a_Updates.DeadlineUTCDaily;
			}
			if (a_Updates.DeadlineUTCWeekly != progress.m_WeeklyDeadlineUTC)
			{
				progress.ResetChallengeProgress(EChallengeCategory.Weekly);
				progress.m_WeeklyDeadlineUTC = a_Updates.DeadlineUTCWeekly;
			}
			// Unclaimed flags are set before progress is applied, so a challenge completed in this
			// same reply qualifies for the result list.
			foreach (int index in a_Updates.UnclaimedRewards)
			{
				ChallengeProgress challenge = progress.GetByServerIndex(index);
				if (challenge != null && !challenge.m_UnclaimedReward)
				{
					challenge.m_UnclaimedReward = true;
				}
			}
			foreach (ChallengeProgressUpdate update in a_Updates.ProgressUpdates)
			{
				ChallengeProgress challenge = progress.GetByServerIndex(update.ServerIndex);
				if (challenge != null)
				{
					// Progress is clamped to 0 and the goal. A value equal to the stored one is
					// skipped, so repeated replies do not report a completion twice.
					int newProgress = Mathf.Clamp(update.Progress, 0, challenge.m_Definition.m_Goal);
					if (newProgress != challenge.m_CurrentCompleted)
					{
						challenge.m_CurrentCompleted = newProgress;
						if (challenge.IsCompleted && challenge.m_UnclaimedReward)
						{
							if (result == null)
							{
								result = new List<ChallengeProgress>();
							}
							result.Add(challenge);
						}
					}
				}
			}

			// The per-category flags are recomputed once at the end, which raises the
			// unclaimed-reward events only on a change.
			UpdateUnclaimedChallengeRewards(progress);
		}
		return result;
	}

	private void UpdateUnclaimedChallengeRewards(ChallengeProgressTable a_ProgressTable)
	{
		// store state
		for (int unclaimedIndex = 0; unclaimedIndex < m_HasUnclaimedChallengeRewards.m_UnclaimedRewards.Length; ++unclaimedIndex)
		{
			// The current state is rebuilt from the table for every category.
			m_HasUnclaimedChallengeRewards.m_UnclaimedRewards[unclaimedIndex] = a_ProgressTable.HasAnyUnclaimedChallengeReward((EChallengeCategory)unclaimedIndex);
		}

		// any global change
		bool newUnclaimedCheck = m_HasUnclaimedChallengeRewards.AnyUnclaimedRewards;
		// The global check compares with the Had state before the loop below updates it. This
		// order lets a global change be detected.
		bool anyChanged = (newUnclaimedCheck != m_HadUnclaimedChallengeRewards.AnyUnclaimedRewards);

		// category and data changed?
		bool categoryDataChanged = false;
		for (int unclaimedIndex = 0; unclaimedIndex < m_HasUnclaimedChallengeRewards.m_UnclaimedRewards.Length; ++unclaimedIndex)
		{
			bool newUnclaimed = m_HasUnclaimedChallengeRewards.m_UnclaimedRewards[unclaimedIndex];
			if (newUnclaimed != m_HadUnclaimedChallengeRewards.m_UnclaimedRewards[unclaimedIndex])
			{
				// Had is updated per category as each difference is found, making it the reported
				// state for the next call.
				m_HadUnclaimedChallengeRewards.m_UnclaimedRewards[unclaimedIndex] = newUnclaimed;
				categoryDataChanged = true;
			}
		}

		// fire only if changed
		if (anyChanged && OnUnclaimedChallengeRewardsStatusChanged != null)
		{
			OnUnclaimedChallengeRewardsStatusChanged(newUnclaimedCheck);
		}
		if (categoryDataChanged && OnUnclaimedChallengeRewardsPerCategoryStatusChanged != null)
		{
			OnUnclaimedChallengeRewardsPerCategoryStatusChanged(m_HasUnclaimedChallengeRewards.m_UnclaimedRewards);
		}
	}

	public static bool IsGuideCompleted(EGuides a_Mask, EGuides a_Guide)
    {
        // Needs every bit of a_Guide set. For example, a mask of 0b101 with a guide of 0b100 is
        // true, and with 0b110 it is false.
        return (a_Mask & a_Guide) == a_Guide;
    }

    public bool IsGuideCompleted(EGuides a_Guide)
    {
        return IsGuideCompleted(m_PlayerData.m_GuidesMask, a_Guide);
    }

    public bool HasCompletedGuides()
    {
        // True if any guide bit is set, MainTutorial included.
        return m_PlayerData.m_GuidesMask != 0;
    }

    public void CompleteGuide(EGuides a_Guide)
    {
        m_PlayerData.m_GuidesMask |= a_Guide;
        // Sends the whole updated mask, not just the new bit.
        ServerAPI.Get().CompleteGuide(m_PlayerData.m_GuidesMask);
    }

	public bool IsTutorialStarted()
	{
		return m_PlayerData.m_TutorialMask != 0;
	}

	public bool IsTutorialCompleted()
	{
		// Completion is judged by the MainTutorial guide bit, not by the tutorial stage mask.
		return IsGuideCompleted(EGuides.MainTutorial);
	}

	public bool IsTutorialStageCompleted(ETutorialStages a_TutorialStage)
    {
        return ((m_PlayerData.m_TutorialMask & a_TutorialStage) == a_TutorialStage);
    }

    public void CompleteTutorialStage(ETutorialStages a_TutorialStage)
    {
        AnalyticsManager.Get().Track("om_funnel_tutorial", new Dictionary<string, string>()
            {
                {"stage", a_TutorialStage.ToString()}
            });

        // After setting the bit, the tutorial data is saved to XML under the current server ID.
        // LogIn reloads that file when the server reports no tutorial stages.
        m_PlayerData.m_TutorialMask |= a_TutorialStage;

        SaveTutorialProgress(ServerAPI.Get().ServerID);
    }

    public void TutorialSetFusionCredits()
    {
        // Moves credits toward 150 by adding the difference. From 80, it adds 70. Nothing changes
        // when credits are already at MaxCredits.
        AddCredits(150 - Credits);
    }

	public void CompleteTutorial(PlayerData a_PlayerData, Action<List<ChallengeProgress>> a_Success)
    {
        // Reads the unit points of the first squad position from the caller's copy.
        int reqPoints = a_PlayerData.m_AvailableUnits[GetSlotIDForSquadIndex(0)].UnitPoints;

		// all the remaining units
		List<AvailableUnit> remainingUnits = new List<AvailableUnit>();
		// Sends the occupied arsenal slots, those below the squad range, as the remaining units.
		int arsenalSize = GetArsenalSize();
        for (int i = 0; i < arsenalSize; ++i)
		{
			if (a_PlayerData.m_AvailableUnits[i] != null)
			{
				remainingUnits.Add(a_PlayerData.m_AvailableUnits[i]);
			}
		}

        ServerAPI serverAPI = ServerAPI.Get();
		
        // send data to server
        DistrictData secondDistrict = a_PlayerData.m_Districts[1];
        StructurePlacement addedDefence = secondDistrict.m_Structures.Find((StructurePlacement structure) => structure.StructureType == GameData.EStructureType.Roadblock);
        StructurePlacement addedGenerator = secondDistrict.m_Structures.Find((StructurePlacement structure) => structure.StructureType == GameData.EStructureType.Generator);
        StructurePlacement addedSilo = secondDistrict.m_Structures.Find((StructurePlacement structure) => structure.StructureType == GameData.EStructureType.Silo);
        DateTime newGenerationStartTime = secondDistrict.GetSteelGenerator(addedSilo.m_StructureID, true).GenerationStartTime;
        int newGenerationStartTimeUnix = (int)ServerDataUtils.ToEpochTime(newGenerationStartTime);

        // The medal sent is the one stored for mission 1.
        EMedalType finalMedal = MedalsBitField.ReadMedalType(a_PlayerData.m_MissionMedals, 1);

        // Experience, Credits and Coins come from the held data, while units and structures come
        // from the caller's copy.
        serverAPI.CompleteTutorial(Experience, Credits, Coins, reqPoints, finalMedal, addedDefence.m_Pos, addedGenerator.m_Pos, addedSilo.m_Pos, newGenerationStartTimeUnix, remainingUnits.ToArray(), (ChallengeUpdates a_ChallengeUpdates) =>
			{
				// Only on success are all tutorial stage bits and the MainTutorial guide bit set.
				// The tutorial save file is then deleted, so LogIn no longer reloads it.
				m_PlayerData.m_TutorialMask |= ETutorialStages.All;
				m_PlayerData.m_GuidesMask |= EGuides.MainTutorial;

				DeleteTutorialSaveData(serverAPI.ServerID);
				
				List<ChallengeProgress> newlyCompletedChallenges = ProcessChallengeUpdates(a_ChallengeUpdates);
				Utils.SafeCall(a_Success, newlyCompletedChallenges);

				OnPlayerInfoChanged();
            });
    }
}
