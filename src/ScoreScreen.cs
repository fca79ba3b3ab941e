/*
 * Shows the end-of-mission score screen. On its first show it turns off the main camera's
 * rendering, picks the victory or defeat panel, prepares the score bars and fades its widgets in.
 * It then reports the mission result to the Player and waits for the result callback. The callback
 * starts a coroutine chain that ticks credits, trophies, experience and kill percentage into the
 * bars and into a local player-info-bar copy, showing a rank-up popup when the rank changed. On a
 * win, tapping the medal opens the reward popups in sequence before the buttons, shop and
 * challenges are enabled; on a loss that last step runs at once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public sealed class ScoreScreen : ScreenBase
{
	/// <summary>
	/// Only one of the two panels is active at a time, chosen by DisplayInfoScreen; Awake hides
	/// both.
	/// </summary>
	[SerializeField] MissionEndInfo m_VictoryScreen;
	[SerializeField] MissionEndInfo m_DefeatScreen;

	/// <summary>
	/// Holds the credits, trophies, experience and units-killed bars; DisplayMissionRewards
	/// animates a bar only when it reports IsActive.
	/// </summary>
	[SerializeField] ScoreBars m_ScoreBars;
	/// <summary>
	/// Catches taps anywhere on the screen so bar animations can be skipped while m_SkipAllowed is
	/// set.
	/// </summary>
	[SerializeField] GameObject m_FullScreenCollider;

	// Medals
	[SerializeField] GameObject m_MedalsRoot;
	/// <summary>
	/// SetMedalSprite reaches these through m_Medals with index (int)medal - 1.
	/// </summary>
	[SerializeField] GameObject m_BronzeMedal;
	[SerializeField] GameObject m_SilverMedal;
	[SerializeField] GameObject m_GoldMedal;
	/// <summary>
	/// Played together with the glow audio once a won mission's stats finish, when the medal
	/// becomes tappable.
	/// </summary>
	[SerializeField] Animation m_PressMedalAnimation;
	[SerializeField] string m_MedalGlowAudioName;

	// Gachas + Special Events
	[SerializeField] GameObject m_GachaNodeToShowForSpecialEvent;
	/// <summary>
	/// Its Replace_BonusPercentage key is replaced with the special event's gacha override string.
	/// </summary>
	[SerializeField] UILabel m_GachaBonusLabel;

	// Screen Buttons
	[SerializeField] GameObject m_NextMissionButton;
	[SerializeField] GameObject m_ReplayMissionButton;
	[SerializeField] GameObject m_ShopPanel;
	[SerializeField] GameObject m_ShopButton;
	[SerializeField] GameObject m_ChallengesPanel;
	[SerializeField] ChallengesButton m_ChallengesButton;

	// Music
	[SerializeField] string m_ScoreScreenMusicName;
	[SerializeField] string m_MenuMusicName;

	// Visuals
	[SerializeField] float m_ScreenFadeInDuration = 1.0f;
	/// <summary>
	/// Seconds the stat ticker runs for each bar; it is also passed to the rank-up sequence.
	/// </summary>
	[SerializeField] float m_TickUpStatDuration = 0.5f;
	/// <summary>
	/// Pause after each bar finishes before the next one starts.
	/// </summary>
	[SerializeField] float m_WaitAfterStatTickDuration = 0.25f;

	// References
	RetryNextFlow m_retryNextFlow = new RetryNextFlow();
	[SerializeField]
	UIWidget[] m_ExcludeFromFadeInWidgets;
	/// <summary>
	/// Every child widget found in Awake. Excluded widgets are set to null in place rather than
	/// removed, so loops over this array must skip nulls.
	/// </summary>
	UIWidget[] m_FadeInWidgets;

	GameObject[] m_Medals;
	PoolableReference<AudioObject> m_PlayingAudio;
	/// <summary>
	/// Local copy of the info bar values that the screen advances step by step while ticking. It is
	/// created on the first show and set to null in OnRewardsShown, so none of the Update* helpers
	/// may run after that.
	/// </summary>
	ManualPlayerInfoBar m_ManualPlayerInfoBar;

	/// <summary>
	/// Loss means no medal is shown. SetMedalSprite compares against this value to skip repeated
	/// calls.
	/// </summary>
	EMedalType m_CurrentMedal;
	/// <summary>
	/// Running total of the kill percentage, built from the ticker's increments.
	/// </summary>
	int m_CurrentKilledPercentage;
	/// <summary>
	/// Filled by RetrieveMedalTresholds before each medal calculation.
	/// </summary>
	int m_SilverMedalTreshold;
	int m_GoldMedalTreshold;

	/// <summary>
	/// Makes OnShown start the sequence only once per instance.
	/// </summary>
	bool m_HasBeenShown;
	/// <summary>
	/// Set when the rewards display starts, cleared for the length of the rank-up popup sequence
	/// and set again when that sequence ends.
	/// </summary>
	bool m_SkipAllowed;
	/// <summary>
	/// Once the player has tapped to skip, StartRankupPopupSequence uses the short popup path.
	/// </summary>
	bool m_Skipped;
	/// <summary>
	/// True from the start of the rewards display until the rank-up sequence ends; while it is set,
	/// a skip does not interrupt the units-killed bar.
	/// </summary>
	bool m_WillRankUp;

	/// <summary>
	/// Raised when the mission-completed result arrives, before any reward animation starts.
	/// </summary>
	public event Action OnScoreProcessed;
	/// <summary>
	/// Raised at the end of OnRewardsShown, after the buttons are enabled.
	/// </summary>
	public event Action OnRewardClosed;

	/// <summary>
	/// Localisation key for the title of the mission reward popups.
	/// </summary>
	[SerializeField]
	string m_AttackRewardTitleLocalisedLabel = "Label_SupplyDrop";

	/// <summary>
	/// Localisation key for the title of the chapter reward popups.
	/// </summary>
	[SerializeField]
	string m_ChapterRewardTitleLocalisedLabel = "Label_Reward_ChapterReward";


	protected override void Awake()
	{
		base.Awake();

		// Both mission buttons share one handler, which tells them apart by the sender. These use
		// = while the other buttons use +=.
		UIEventListener.Get(m_NextMissionButton).onClick = OnContinueMissionsClicked;
		UIEventListener.Get(m_ReplayMissionButton).onClick = OnContinueMissionsClicked;
		UIEventListener.Get(m_ShopButton).onClick += OnShopClicked;
		UIEventListener.Get(m_ChallengesButton.gameObject).onClick += OnChallengesClicked;
		UIEventListener.Get(m_FullScreenCollider).onClick += OnFullScreenColliderClicked;
		// Every widget in the exclude list is compared against every child widget, and matches are
		// nulled.
		m_FadeInWidgets = transform.GetComponentsInChildren<UIWidget>();
		foreach (UIWidget excludeWidget in m_ExcludeFromFadeInWidgets)
		{
			for (int i = 0; i < m_FadeInWidgets.Length; ++i)
			{
				if (m_FadeInWidgets[i] == excludeWidget)
				{
					m_FadeInWidgets[i] = null;
				}
			}
		}
		// SetMedalSprite indexes this array with (int)medal - 1, so the order here must follow the
		// medal enum, with Loss mapping below index 0.
		m_Medals = new GameObject[3] { m_BronzeMedal, m_SilverMedal, m_GoldMedal };

		m_DefeatScreen.gameObject.SetActive(false);
		m_VictoryScreen.gameObject.SetActive(false);
	}

	/// <summary>
	/// Undoes the subscriptions made by Initialize and by the result callback's
	/// m_retryNextFlow.Init.
	/// </summary>
	void OnDestroy()
	{
		m_retryNextFlow.DeInit();
		m_ChallengesButton.UnsubscribeFromPlayer();
	}

	/// <summary>
	/// Must run before the screen is used; OnDestroy undoes the challenges subscription made here.
	/// </summary>
	public void Initialize()
	{
		m_DefeatScreen.Init();
		m_VictoryScreen.Init();
		m_ChallengesButton.SubscribeToPlayer();
	}

	protected override void OnShown()
	{
		if (!m_HasBeenShown)
		{
			m_HasBeenShown = true;
			// A culling mask of 0 makes the main camera draw no layers, so only the UI remains
			// visible.
			Camera.main.cullingMask = 0;
			// The info bar copy must exist before ProcessRegularMission, which runs after the
			// fade.
			InitPlayerInfoBarValues();
			StartCoroutine(FadeInThenDisplay());
		}
	}

	void InitPlayerInfoBarValues()
	{
		// Starting at Loss makes the first medal shown go through the path that activates the
		// medal root.
		m_CurrentMedal = EMedalType.Loss;
		m_CurrentKilledPercentage = 0;

		// The copy starts from the owner menu's player info bar, and Update(true) snaps the
		// display to those values.
		m_ManualPlayerInfoBar = new ManualPlayerInfoBar(OwnerMenu.PlayerInfoBar);
		m_ManualPlayerInfoBar.Update(true);
	}

	/// <summary>
	/// The ticker passes increments, so the medal follows the running total. For example, with
	/// silver at 50 and gold at 80, increments of 30 and then 45 give 75 and switch the medal to
	/// Silver.
	/// </summary>
	void UpdateMedalAndGacha(int a_KilledPercentageDelta)
	{
		m_CurrentKilledPercentage += a_KilledPercentageDelta;
		SetMedalSprite(CalcMedal(m_CurrentKilledPercentage));
	}

	void UpdateTrophies(int a_TrophiesDelta)
    {
        m_ManualPlayerInfoBar.Trophies += a_TrophiesDelta;
        m_ManualPlayerInfoBar.Update(true);
    }

	void UpdateCredits(int a_CreditsDelta)
	{
		UpdateCredits(a_CreditsDelta, true);
	}

	/// <summary>
	/// The one-argument overloads snap and serve as ticker callbacks; reward popups pass false
	/// instead.
	/// </summary>
	void UpdateCredits(int a_CreditsDelta, bool a_Snap)
	{
		// The result is capped at the player's MaxCredits. For example, 900 shown plus 300 with a
		// cap of 1000 displays 1000.
		m_ManualPlayerInfoBar.Credits = Mathf.Min(m_ManualPlayerInfoBar.Credits + a_CreditsDelta, Player.Get().MaxCredits);
		m_ManualPlayerInfoBar.Update(a_Snap);
	}

	void UpdateExperience(int a_ExperienceDelta)
	{
		UpdateExperience(a_ExperienceDelta, true);
	}

	void UpdateExperience(int a_ExperienceDelta, bool a_Snap)
	{
		m_ManualPlayerInfoBar.Experience += a_ExperienceDelta;
		m_ManualPlayerInfoBar.Update(a_Snap);
	}

	/// <summary>
	/// Read from MissionLoader, while the squad below comes from Mission.CurrentMission.
	/// </summary>
	PlayableMission CompletedPlayableMission()
	{
		return MissionLoader.CurrentMission;
	}

	Squad CompletedMissionSquad()
	{
		return Mission.CurrentMission.Squad;
	}

	bool WasCompletedMissionWon()
	{
		return CompletedMissionSquad().Victory;
	}

	/// <summary>
	/// Hides the buttons, shop and medal, and disables the medal collider until a win makes it
	/// tappable. It then shows the skip collider and fills the chosen info panel and the bars.
	/// </summary>
	void InitialiseScreen()
	{
		EnableButtonsAndShop(false);

		m_MedalsRoot.gameObject.SetActive(false);
		m_MedalsRoot.collider.enabled = false;

		if (m_FullScreenCollider != null)
		{
			m_FullScreenCollider.SetActive(true);
		}

		PlayableMission completedMission = CompletedPlayableMission();
		MissionEndInfo infoScreen = DisplayInfoScreen(WasCompletedMissionWon());
		infoScreen.InitialiseMissionStatValues(completedMission);
		infoScreen.PlayIntroAnimation();

		m_ScoreBars.InitialiseBarsForMission(completedMission);

		// Records whether the gacha node was shown, so the node is hidden otherwise, including
		// when there is no special event.
		bool specialEventHasGacha = false;
		GameData.SpecialEvent specialEvent = completedMission.SpecialEvent;
		if (specialEvent != null)
		{
			int credits = GameData.GetSpecialEventCreditsBonus(completedMission.MissionType, specialEvent);
			int xp = GameData.GetSpecialEventXPBonus(completedMission.MissionType, specialEvent);
			m_ScoreBars.SetSpecialEventData(credits, xp);

			string gachaOverride = GameData.GetSpecialEventGachaOverride(completedMission.MissionType, specialEvent);
			if (!string.IsNullOrEmpty(gachaOverride))
			{
				specialEventHasGacha = true;
				if (m_GachaNodeToShowForSpecialEvent != null)
				{
					m_GachaNodeToShowForSpecialEvent.SetActive(true);
				}
				if (m_GachaBonusLabel != null)
				{
					m_GachaBonusLabel.localize.ReplacekeyWithString("Replace_BonusPercentage", gachaOverride);
				}
			}
		}
		if (!specialEventHasGacha && m_GachaNodeToShowForSpecialEvent != null)
		{
			m_GachaNodeToShowForSpecialEvent.SetActive(false);
		}

		// Set medal text
		if (completedMission.MissionType != GameData.EMissionType.BOSSEVENT)
		{
			m_VictoryScreen.SetText(CalcMedal());
		}
	}

	/// <summary>
	/// Only a win switches to the score music; a defeat keeps the current music.
	/// </summary>
	MissionEndInfo DisplayInfoScreen(bool a_WonGame)
	{
		if (a_WonGame)
		{
			AudioController.PlayMusic(m_ScoreScreenMusicName);

			m_DefeatScreen.gameObject.SetActive(false);
			m_VictoryScreen.gameObject.SetActive(true);
			return m_VictoryScreen;
		}

		m_VictoryScreen.gameObject.SetActive(false);
		m_DefeatScreen.gameObject.SetActive(true);
		return m_DefeatScreen;
	}

	/// <summary>
	/// Each frame alpha rises by deltaTime divided by the duration. With 1 second at 60 fps that
	/// takes about 60 frames, and the last step is clamped to exactly 1.
	/// </summary>
	IEnumerator FadeInThenDisplay()
	{
		InitialiseScreen();

		float fade = 0.0f;

		while (fade < 1.0f)
		{
			fade += Time.deltaTime / m_ScreenFadeInDuration;
			if (fade >= 1.0f)
			{
				fade = 1.0f;
			}

			foreach(UIWidget widget in m_FadeInWidgets) 
			{
				if (widget != null)
				{
					widget.alpha = fade;
				}
			}

			yield return null;
		}

		// Reporting the mission waits until the fade has finished.
		ProcessRegularMission(CompletedPlayableMission());
	}

	void ProcessRegularMission(PlayableMission a_MissionCompleted)
	{
		//Retrieve User data
		Squad completedMissionSquad = CompletedMissionSquad();
		bool wasMissionWon = WasCompletedMissionWon();

		//Adding Score
		int displayAccumulatedCredits = completedMissionSquad.AccumulatedUnitCredits + completedMissionSquad.AccumulatedStructureCredits + completedMissionSquad.StolenCreditsFoundries + completedMissionSquad.StolenCreditsHQ;

		displayAccumulatedCredits = GameData.OverrideSpecialEventCredits(a_MissionCompleted.MissionType, displayAccumulatedCredits, a_MissionCompleted.SpecialEvent);

		if(wasMissionWon && a_MissionCompleted.MissionType == GameData.EMissionType.PVP)
		{
			LeaderboardUtils.IncrementRaidWins();
		}
		LeaderboardUtils.IncrementTotalAttacks();

		//Removing points if the mission was lost
		if (!wasMissionWon)
		{
			displayAccumulatedCredits = MathFunctions.GetPercent(displayAccumulatedCredits, GameData.GameValues.AttackLostCreditsPercentage);
		}

		// Integer division truncates: 7 of 9 killed gives 700 / 9 = 77. An empty pool gives 0.
		int enemiesPool = completedMissionSquad.MaxNumOfEnemyUnits + completedMissionSquad.MaxNumOfStructures;
		int enemiesKilled = completedMissionSquad.EnemiesKilled + completedMissionSquad.StructuresDestroyed;
		int enemiesKilledPercentage = (enemiesPool != 0) ? (enemiesKilled * 100) / enemiesPool : 0;

		// Old XP and rank are captured before MissionCompleted, so the bars can start from them
		// and a rank change can be detected.
		int oldXp = Player.Get().Experience;
		int oldRank = Player.Get().Rank;

		// Energy auto-sync is turned off during the animations. It is turned back on in the
		// callback when the rank is unchanged, and otherwise by onRankTickerDone in
		// StartRankupPopupSequence.
		m_ManualPlayerInfoBar.PlayerInfoBar.SetAutoSyncEnergy(false);

		// The lambda captures the credit, percentage and old XP and rank values computed above,
		// then starts the reward display.
		Action<MissionCompletedResult, List<ChallengeProgress>> onMissionCompleted = (MissionCompletedResult a_Result, List<ChallengeProgress> a_NewlyCompletedChallenges) =>
		{
			PopupManager.Get().HideWaitingScreen();

			if (oldRank == a_Result.m_RankUpData.NewRank)
			{
				m_ManualPlayerInfoBar.PlayerInfoBar.SetAutoSyncEnergy(true);
			}

			m_retryNextFlow.Init(OwnerMenu);

			Utils.SafeCall(OnScoreProcessed);

			StartCoroutine(DisplayMissionRewards(displayAccumulatedCredits, enemiesKilledPercentage, wasMissionWon, a_MissionCompleted.MissionType, a_Result, a_NewlyCompletedChallenges, oldXp, oldRank));
		};

		// The waiting screen stays up until the callback hides it.
		PopupManager.Get().ShowWaitingScreen();
		// A lost mission passes LastReachedDistrictID; a won one passes -1.
		Player.Get().MissionCompleted(a_MissionCompleted, completedMissionSquad.AccumulatedUnitCredits, completedMissionSquad.AccumulatedStructureCredits,
			completedMissionSquad.StolenCreditsFoundries, completedMissionSquad.StolenCreditsHQ, wasMissionWon, wasMissionWon
				? -1 : completedMissionSquad.LastReachedDistrictID, completedMissionSquad.DistrictAttackInfoBits, enemiesPool, enemiesKilled, completedMissionSquad.EnemiesKilled, onMissionCompleted);
	}

	/// <summary>
	/// Campaign, chapter-end and tutorial missions use the definition, PVP uses the opponent's rank
	/// and boss events use the stage. The first two also factor in the medal for the kill
	/// percentage. Any other type gives 0.
	/// </summary>
	int GetExperience(PlayableMission a_Mission, bool a_Victory, int a_EnemiesKilledPercentage)
	{
		int experience = 0;

		switch (a_Mission.MissionType)
		{
			case GameData.EMissionType.CAMPAIGN:
			case GameData.EMissionType.CHAPTEREND:
			case GameData.EMissionType.TUTORIAL:
			{
				GameData.MissionDefinition campaignMissionDef = a_Mission.Definition;
				return GameData.GetCampaignXP(campaignMissionDef, a_Victory, a_Mission.SpecialEvent, CalcMedal(a_EnemiesKilledPercentage));
			}
			case GameData.EMissionType.PVP:
			{
				PVPPlayableMission pvpPlayableMission = (PVPPlayableMission)a_Mission;
				return GameData.GetPVPXP(pvpPlayableMission.OpponentRank, a_Victory, a_Mission.SpecialEvent, CalcMedal(a_EnemiesKilledPercentage));
			}
			case GameData.EMissionType.BOSSEVENT:
			{
				EventPlayableMission eventPlayableMission = (EventPlayableMission)a_Mission;
				return GameData.GetEventXP(eventPlayableMission.BossEventStage, a_Victory, a_Mission.SpecialEvent);
			}
		}

		return experience;
	}

	/// <summary>
	/// Swaps world positions, so calling it twice restores the layout.
	/// </summary>
	static void SwapPositions(GameObject a_Lhs, GameObject a_Rhs)
	{
		Vector3 temp = a_Lhs.transform.position;
		a_Lhs.transform.position = a_Rhs.transform.position;
		a_Rhs.transform.position = temp;
	}

	/// <summary>
	/// Runs after EnableButtonsAndShop(true) has activated both buttons. For a campaign mission
	/// with ID 5 and last unlocked 6, Next stays shown; with both at 6, Next is hidden and Replay
	/// takes Next's place. Other non-boss types hide only Replay.
	/// </summary>
	void UpdateMissionButtons()
	{
		PlayableMission playableMission = CompletedPlayableMission();
		GameData.EMissionType missionType = playableMission.MissionType;
		bool buttonsSwapPosition = false;

		if(missionType == GameData.EMissionType.CAMPAIGN 
		|| missionType == GameData.EMissionType.CHAPTEREND)
		{
			m_ReplayMissionButton.SetActive(true);

			Player player = Player.Get();
			int currentMissionID = playableMission.MissionID;
			int lastUnlockedMission = player.LastUnlockedMissionID;

			bool nextCampaignMissionUnlocked = currentMissionID < lastUnlockedMission && currentMissionID != player.FinalMissionID;

			buttonsSwapPosition = !nextCampaignMissionUnlocked;

			m_NextMissionButton.SetActive(nextCampaignMissionUnlocked);
		}
		else if(missionType == GameData.EMissionType.BOSSEVENT)
		{
			bool isVictory = WasCompletedMissionWon();

			m_NextMissionButton.SetActive(isVictory);
			m_ReplayMissionButton.SetActive(!isVictory);

			buttonsSwapPosition = !isVictory;
		}
		else
		{
			m_ReplayMissionButton.SetActive(false);
		}

		if(buttonsSwapPosition)
		{
			SwapPositions(m_NextMissionButton, m_ReplayMissionButton);
		}
	}

	void OnRewardsShown(MissionCompletedResult a_Result, List<ChallengeProgress> a_NewlyCompletedChallenges, bool a_won)
	{
		// Brings coins back in line with player data, then drops the local copy; the rest of this
		// method no longer uses it.
		m_ManualPlayerInfoBar.SyncCoinsWithPlayerData();
		m_ManualPlayerInfoBar.Update(false);
		m_ManualPlayerInfoBar = null;

		if (RewardsContainUnit(a_Result))
		{
			UICommon.TryShowArsenalWarning(PopupManager.Get().OkPopup, null);
		}

		EnableButtonsAndShop(true);
		Player.Get().AddPendingNewlyCompletedChallenges(a_NewlyCompletedChallenges);
		Player.Get().ShowAndClearPendingNewlyCompletedChallenges(null, null);

		UpdateMissionButtons();

		if (a_won) 
		{
			// The rate prompt is considered only past a minimum mission and when no version has
			// been rated or declined. A pending remind-later must also have run out of days.
			if (Player.Get().Data.m_LastUnlockedMissionID > GameData.GameValues.MinimumMissionForRatePrompt && !UniRate.Instance.ratedAnyVersion && !UniRate.Instance.declinedAnyVersion) 
			{
				if (!UniRate.Instance.waitingByRemindLater || UniRate.Instance.leftRemindDays <= 0) 
				{
					UniRate.Instance.ShowPrompt ();
				}
			}
		}

		Utils.SafeCall(OnRewardClosed);
	}

	/// <summary>
	/// Thresholds depend on the mission type.
	/// </summary>
	void RetrieveMedalTresholds()
	{
		PlayableMission playableMission = CompletedPlayableMission();
		GameData.GetMedalTreshold(playableMission.MissionType, out m_SilverMedalTreshold, out m_GoldMedalTreshold);
	}

	/// <summary>
	/// Recomputes the kill percentage from the squad with the same formula as
	/// ProcessRegularMission.
	/// </summary>
	EMedalType CalcMedal()
	{
		Squad squad = CompletedMissionSquad();
		int enemiesPool = squad.MaxNumOfEnemyUnits + squad.MaxNumOfStructures;
		int enemiesKilled = squad.EnemiesKilled + squad.StructuresDestroyed;
		int enemiesKilledPercentage = (enemiesPool != 0) ? (enemiesKilled * 100) / enemiesPool : 0;

		return CalcMedal(enemiesKilledPercentage);
	}

	/// <summary>
	/// Thresholds are inclusive and gold is checked first; Loss is never returned. With silver at
	/// 50 and gold at 80, 80 gives Gold, 79 gives Silver and 10 gives Bronze.
	/// </summary>
	EMedalType CalcMedal(int a_EnemiesKilledPercentage)
	{
		RetrieveMedalTresholds();

		if (a_EnemiesKilledPercentage >= m_GoldMedalTreshold)
		{
			return EMedalType.Gold;
		}
		if (a_EnemiesKilledPercentage >= m_SilverMedalTreshold)
		{
			return EMedalType.Silver;
		}

		return EMedalType.Bronze;
	}

	/// <summary>
	/// Loss hides the medal root. Coming from Loss, the root is shown and every other medal is
	/// hidden, leaving the new one as it is. Otherwise the old medal is hidden and the new one
	/// shown. The medal and the units bar icon then animate, with the icon switched to the medal
	/// index.
	/// </summary>
	void SetMedalSprite(EMedalType a_Medal)
	{
		if (a_Medal == m_CurrentMedal)
		{
			return;
		}

		int medalIndex = (int)a_Medal - 1;
		int oldMedalIndex = (int)m_CurrentMedal - 1;

		if (medalIndex < 0)
		{
			m_MedalsRoot.SetActive(false);
		}
		else
		{
			if (oldMedalIndex < 0)
			{
				m_MedalsRoot.SetActive(true);

				for (int i = 0; i < m_Medals.Length; ++i)
				{
					if (i != medalIndex)
					{
						m_Medals[i].SetActive(false);
					}
				}
			}
			else
			{
				m_Medals[medalIndex].SetActive(true);
				m_Medals[oldMedalIndex].SetActive(false);
			}

			Animation anim = m_Medals[medalIndex].animation;
			if (anim != null)
			{
				anim.Play();
			}
			ScoreBar bar = m_ScoreBars.UnitsKilledBar;
			bar.PlayIconAnimation();
			bar.ChangeIconSprite(medalIndex);
		}

		m_CurrentMedal = a_Medal;
	}

	/// <summary>
	/// The bottom text panel of the active info screen is shown exactly when the buttons are
	/// hidden.
	/// </summary>
	void EnableButtonsAndShop(bool a_Enable)
	{
		m_ShopPanel.SetActive(a_Enable);
		m_ChallengesPanel.SetActive(a_Enable);

		if(a_Enable)
		{
			m_ChallengesButton.RefreshState();
		}
		m_ReplayMissionButton.SetActive(a_Enable);
		m_NextMissionButton.SetActive(a_Enable);
		BackButton.SetActive(a_Enable);

		MissionEndInfo infoScreen = WasCompletedMissionWon() ? m_VictoryScreen : m_DefeatScreen;
		infoScreen.BottomTextPanel.SetActive(!a_Enable);
	}

	/// <summary>
	/// Runs each active bar in turn (credits, trophies, experience, kills), waiting for each to
	/// finish. On a win the medal becomes tappable; on a loss the final step runs at once.
	/// </summary>
	IEnumerator DisplayMissionRewards(int a_AccumulatedCredits, int a_EnemiesKilledPercentage, bool a_Won, GameData.EMissionType a_MissionType, MissionCompletedResult a_Result, List<ChallengeProgress> a_NewlyCompletedChallenges, int a_OldXp, int a_OldRank)
	{
		m_SkipAllowed = true;
		m_WillRankUp = a_OldRank != a_Result.m_RankUpData.NewRank;

		if (m_ScoreBars.CreditsBar.IsActive())
		{
			yield return StartCoroutine(DisplayStatistic(
				a_AccumulatedCredits,
				m_ScoreBars.CreditsBar,
				new Action(m_ManualPlayerInfoBar.PlayerInfoBar.PlaySteelIconHighlight),
				new Action(m_ManualPlayerInfoBar.PlayerInfoBar.StopSteelIconHighlight),
				UpdateCredits
			));
		}

		if(m_ScoreBars.TrophiesBar.IsActive())
		{
			// A trophy loss is shown in the negative colour.
			m_ScoreBars.TrophiesBar.SetLabelColor(a_Result.m_AddedTrophies < 0? ElementStyle.NegativeMetalAndMedalColor : ElementStyle.ScoreScreenStatColor);
			yield return StartCoroutine(DisplayStatistic(
				a_Result.m_AddedTrophies,
				m_ScoreBars.TrophiesBar,
				new Action(m_ManualPlayerInfoBar.PlayerInfoBar.PlayTrophyIconHighlight),
				new Action(m_ManualPlayerInfoBar.PlayerInfoBar.StopTrophyIconHighlight),
				UpdateTrophies
			));		
		}

		if (m_ScoreBars.ExperienceBar.IsActive())
		{
			RankUpData rankupData = a_Result.m_RankUpData;
            yield return StartCoroutine(DisplayXPBarAndRankupSequence(
                a_EnemiesKilledPercentage, a_OldRank, rankupData.NewRank, a_OldXp, rankupData.NewXP, rankupData.RewardGold));
		}

		if (m_ScoreBars.UnitsKilledBar.IsActive())
		{
			// Loads the thresholds before the ticker feeds UpdateMedalAndGacha.
			RetrieveMedalTresholds();
			yield return StartCoroutine(DisplayStatistic(
				a_EnemiesKilledPercentage, 
				m_ScoreBars.UnitsKilledBar, null, null,
				UpdateMedalAndGacha
			));
		}
		else if (a_Won)
		{
			// With no kills bar, a win shows the gold medal directly.
			SetMedalSprite(EMedalType.Gold);
		}

		if (a_Won)
		{
			m_PressMedalAnimation.Play();
			AudioController.Play(m_MedalGlowAudioName);

			m_MedalsRoot.collider.enabled = true;
			// The tap opens the reward popup chain, which ends in OnRewardsShown.
			UIEventListener.Get(m_MedalsRoot.gameObject).onClick += delegate
			{
				DisplayMissionGachas(a_Result, () =>
				{
					OnRewardsShown(a_Result, a_NewlyCompletedChallenges, a_Won);
				});

				// Hides the medal root while the popups run.
				SetMedalSprite(EMedalType.Loss);
			};

			if (a_MissionType != GameData.EMissionType.BOSSEVENT)
			{
				// Non-boss wins trigger the supply crate guide until the player has completed it.
				if(TutorialUtils.AreGuidesEnabled() && Player.Get().IsGuideCompleted(Player.EGuides.SupplyCrate) == false)
				{
					TutorialUtils.TriggerGuide(Player.EGuides.SupplyCrate);
				}
			}
		}
		else
		{
			OnRewardsShown(a_Result, a_NewlyCompletedChallenges, a_Won);
		}
	}

	IEnumerator DisplayXPBarAndRankupSequence(int a_EnemiesKilledPercentage, int a_OldRank, int a_NewRank, int a_OldXp, int a_NewXp, int a_RewardGold)
	{
		// The XP shown on the bar is computed locally, while rank, new XP and gold come from the
		// result.
		int gainedXp = GetExperience(CompletedPlayableMission(), WasCompletedMissionWon(), a_EnemiesKilledPercentage);
		// On a rank change the ticker gets no update action, so the info bar is brought up to date
		// by the rank-up sequence. The coroutine polls each frame until that sequence reports
		// done.
		if (a_OldRank != a_NewRank)
		{
			bool rankupPopupSequenceDone = false;
			Action OnRankUpSequenceDone = () =>
			{
				rankupPopupSequenceDone = true;
				m_WillRankUp = false;
				m_SkipAllowed = true; // Do allow popup to be skipped
			};
			Action OnBarAnimationDone = () =>
			{
				m_SkipAllowed = false; // Do not allow skip during the rank up sequence
				StartRankupPopupSequence(a_OldRank, a_NewRank, a_OldXp, a_NewXp, a_RewardGold, OnRankUpSequenceDone);
			};
			yield return StartCoroutine(DisplayStatistic(
				gainedXp, 
				m_ScoreBars.ExperienceBar,
				OnBarAnimationDone,
				null, // onStatTickerDone
				null // stat update
			));
			while (!rankupPopupSequenceDone)
			{
				yield return null;
			}
		}
		else // Only show add XP sequence, skip the rank up one
		{
			yield return StartCoroutine(DisplayStatistic(
				gainedXp, 
				m_ScoreBars.ExperienceBar,
				new Action(() =>
				{
					OwnerMenu.PlayerInfoBar.PlayRankBarTween(true);
				}),
				new Action(() =>
				{
					OwnerMenu.PlayerInfoBar.PlayRankBarTween(false);
				}),
				UpdateExperience
			));
			// Replaces the locally added XP with the player's stored rank and XP.
			SyncRankAndXP();
		}
	}

	/// <summary>
	/// If the player has skipped, rank and XP are synced at once and only the popup is shown;
	/// otherwise the full ticker sequence runs. Either way onRankTickerDone adds the gold reward
	/// and turns energy sync back on.
	/// </summary>
	void StartRankupPopupSequence(int a_OldRank, int a_NewRank, int a_OldXp, int a_NewXp, int a_RewardGold, Action a_OnSequenceDone)
	{
		Action onRankTickerDone = () =>
		{
			m_ManualPlayerInfoBar.Coins += a_RewardGold;
			m_ManualPlayerInfoBar.Update(false);
			m_ManualPlayerInfoBar.PlayerInfoBar.SetAutoSyncEnergy(true);
		};
		if (!m_Skipped)
		{
			RankupPopupSequence.Execute(a_OldRank, a_NewRank, a_OldXp, a_NewXp, a_RewardGold, m_TickUpStatDuration, OwnerMenu.PlayerInfoBar, SyncRankAndXP, onRankTickerDone, null, a_OnSequenceDone);
		}
		else
		{
			SyncRankAndXP();
			RankupPopupSequence.ShowRankupPopup(a_OldRank, a_NewRank, a_RewardGold, onRankTickerDone, null, a_OnSequenceDone);
		}
	}

	void SyncRankAndXP()
	{
		m_ManualPlayerInfoBar.SyncRankWithPlayerData();
		m_ManualPlayerInfoBar.SyncExperienceWithPlayerData();
		m_ManualPlayerInfoBar.Update(true);
	}

	/// <summary>
	/// Plays the bar animation, then runs the bar-done callback. A non-zero value also runs the
	/// icon, the ticker and the sprite and label animations; zero skips these. The stats-done
	/// callback and the pause run in both cases. The update callbacks used here all add their
	/// argument to a running value.
	/// </summary>
	IEnumerator DisplayStatistic(int a_FinalValue, ScoreBar a_ScoreBar, Action a_OnBarAnimationDone, Action a_OnStatsTickerDone, Action<int> a_StatUpdateAction)
	{
		yield return StartCoroutine(a_ScoreBar.PlayBarAnimations());
		Utils.SafeCall(a_OnBarAnimationDone);

		if (a_FinalValue != 0)
		{
			a_ScoreBar.PlayIconAnimation();
			yield return StartCoroutine(a_ScoreBar.PlayStatsTickerAnimation(a_FinalValue, m_TickUpStatDuration, a_StatUpdateAction));
			yield return StartCoroutine(a_ScoreBar.PlaySpriteAndLabelAnimation());
		}

		Utils.SafeCall(a_OnStatsTickerDone);
		yield return StartCoroutine(a_ScoreBar.Wait(m_WaitAfterStatTickDuration));
	}

	/// <summary>
	/// Each step receives the next one as its completion callback, so the popups appear strictly
	/// one after another.
	/// </summary>
	void DisplayMissionGachas(MissionCompletedResult a_Result, Action a_OnRewardsShown)
	{
		// Popups order: mission rewards -> chapter coins -> chapter rewards
		ShowMissionRewards(a_Result.m_MissionRewards, () =>
		{
			ShowChapterCoinRewards(a_Result.m_ChapterRewards, () =>
			{
				ShowChapterRewardsScreen(a_Result.m_ChapterRewards, a_OnRewardsShown);
			});
		});
	}

	void ShowMissionRewards(List<ItemContent> missionRewards, Action a_OnRewardsShown)
	{
		// An empty reward list while the unit hard cap is reached shows the hard-cap notice
		// instead.
		if (missionRewards.Count == 0 && Player.Get().HasReachedUnitsHardCap)
		{
			UICommon.ShowArsenalHardCapNoReward(PopupManager.Get().OkPopup, a_OnRewardsShown);
		}
		else
		{
			// AddCreditsFromReward runs for each reward, so credit rewards rise on the info bar as
			// they are shown.
			Popups.ShowRewardPopups(PopupManager.Get().RewardPopup, m_AttackRewardTitleLocalisedLabel, missionRewards, a_OnRewardsShown, AddCreditsFromReward);
		}
	}

	void ShowChapterCoinRewards(List<ItemContent> chapterRewards, Action a_OnRewardsShown)
	{
		if (chapterRewards != null && chapterRewards.Count > 0)
		{
			if (chapterRewards[0].ItemType == ItemContent.EItemType.Coins) // Check first reward only, server should always have the coin reward at the first slot
			{
				ItemContent coinReward = chapterRewards[0];
				// The coin reward is removed from the result's own list, so the later chapter
				// steps and RewardsContainUnit see only what remains. If coins were the only
				// entry, the chapter rewards screen is skipped.
				chapterRewards.RemoveAt(0);

				AddCoinsFromReward(coinReward);
				PopupManager.Get().MissionCompletePopup.Activate(CompletedPlayableMission(), coinReward, a_OnRewardsShown);
			}
			else
			{
				a_OnRewardsShown.Invoke();
			}
		}
		else
		{
			a_OnRewardsShown.Invoke();
		}
	}

	void ShowChapterRewardsScreen(List<ItemContent> chapterRewards, Action a_OnRewardsShown)
	{
		if (chapterRewards != null && chapterRewards.Count > 0)
		{
			StartCoroutine(DisplayChapterRewards(chapterRewards, a_OnRewardsShown));
		}
		else
		{
			a_OnRewardsShown.Invoke();
		}
	}

	/// <summary>
	/// Shows the chapter popup, polls its dismissal flag each frame, then shows the remaining
	/// chapter rewards.
	/// </summary>
	IEnumerator DisplayChapterRewards(List<ItemContent> chapterRewards, Action a_OnRewardsShown)
	{
		PopupManager popupManager = PopupManager.Get();
		GameData.Chapter completedChapter = GameData.GetChapterForMission(CompletedPlayableMission().Definition);
		bool popupDismissed = false;
		popupManager.ChapterRewardPopup.Activate(completedChapter, () => { popupDismissed = true; });

		while (!popupDismissed)
		{
			yield return null;
		}

		if (chapterRewards != null && chapterRewards.Count > 0)
		{
			Popups.ShowRewardPopups(popupManager.RewardPopup, m_ChapterRewardTitleLocalisedLabel, chapterRewards, a_OnRewardsShown, AddCreditsFromReward);
		}
		else
		{
			a_OnRewardsShown.Invoke();
		}
	}

	/// <summary>
	/// Only credit rewards are added, without snapping the display.
	/// </summary>
	void AddCreditsFromReward(ItemContent a_Reward)
	{
		if (a_Reward.ItemType == ItemContent.EItemType.Credits)
		{
			ItemContent_Credits creditsReward = a_Reward as ItemContent_Credits;
			if (creditsReward != null)
			{
				UpdateCredits(creditsReward.Amount, false);
			}
		}
	}

	/// <summary>
	/// Only coin rewards are added to the local info bar, without snapping the display.
	/// </summary>
	void AddCoinsFromReward(ItemContent a_Reward)
	{
		if (a_Reward.ItemType == ItemContent.EItemType.Coins)
		{
			ItemContent_Coins coinsReward = a_Reward as ItemContent_Coins;

			if (coinsReward != null)
			{
				int coins = m_ManualPlayerInfoBar.Coins;
				coins += coinsReward.Amount;
				m_ManualPlayerInfoBar.Coins = coins;
				m_ManualPlayerInfoBar.Update(false);
			}
		}
	}

	/// <summary>
	/// Interrupts the credits, trophies and experience bars, and the units bar unless a rank-up is
	/// pending.
	/// </summary>
	void OnFullScreenColliderClicked(GameObject a_Button)
	{
		if (m_SkipAllowed)
		{
			m_ScoreBars.CreditsBar.InterruptAnimation();
			m_ScoreBars.TrophiesBar.InterruptAnimation();
			m_ScoreBars.ExperienceBar.InterruptAnimation();
			if (!m_WillRankUp) // when there is rankup, let unitBar finished animating if we just skipped rankupPopup
			{
				m_ScoreBars.UnitsKilledBar.InterruptAnimation();
			}
			m_Skipped = true;
		}
	}

	/// <summary>
	/// The sender decides between next and replay. If the next mission could not be opened, the
	/// Next button is disabled.
	/// </summary>
	void OnContinueMissionsClicked(GameObject a_Button)
	{
		PlayMenuMusic();
		bool nextMission = a_Button == m_NextMissionButton;
		bool nextMissionLaunched = m_retryNextFlow.OpenMissionScreen(CompletedPlayableMission(), nextMission);

		if (nextMissionLaunched == false)
		{
			UICommon.SetButtonEnabled(m_NextMissionButton, false);
		}
	}

	void OnShopClicked(GameObject a_Button)
	{
		PlayMenuMusic();
		ShopScreen shopScreen = OwnerMenu.GetScreen<ShopScreen>();
		shopScreen.OpenShopScreen(AnalyticsPurchaseFunnel.ESource.Score, 0, true);
		OwnerMenu.GoToScreen<ShopScreen>();
	}

	void OnChallengesClicked(GameObject a_Button)
	{
		PlayMenuMusic();
		ChallengesScreen challengesScreen = OwnerMenu.GetScreen<ChallengesScreen>();
		challengesScreen.OpenChallengesScreen(EChallengeCategory.Daily);
	}

	/// <summary>
	/// Back always loads the HQ, whatever point the sequence has reached.
	/// </summary>
	public override void BackPressed()
	{
		LoadLevelUtil.LoadHQ(LoadingScreen.ETipsType.Menus);
	}

	/// <summary>
	/// Checks mission rewards and chapter rewards, skipping either list when it is null.
	/// </summary>
	bool RewardsContainUnit(MissionCompletedResult a_Result)
	{
		if (a_Result.m_MissionRewards != null && ItemContent.ContainsUnit(a_Result.m_MissionRewards))
		{
			return true;
		}
		if (a_Result.m_ChapterRewards != null && ItemContent.ContainsUnit(a_Result.m_ChapterRewards))
		{
			return true;
		}
		return false;
	}

	void PlayMenuMusic()
	{
		AudioController.PlayMusic(m_MenuMusicName);
	}
}
