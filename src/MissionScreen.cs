/*
 * Screen for starting either a campaign mission or a PVP match with the player's current squad.
 * SetScreenMode picks the mode, and ShowModePanel routes to RefreshMission for campaign or
 * RefreshOpponentMode for PVP. Both paths call UpdateMissionCost, which writes the energy cost
 * label. Initialise must supply the unit array before the screen is shown, because OnShown and the
 * squad handlers index it by unit slot. Update polls for the end of the opponent refresh cooldown
 * and for changes that alter the energy cost, and OnPlay hands the squad and target to a
 * mode-specific load flow controller.
 */
using System;
using UnityEngine;

public class MissionScreen : ScreenBase
{
	[SerializeField] UnitInfo[] m_SquadUnitButtons;
	[SerializeField] GameObject m_PlayButton;
	[SerializeField] UISprite m_HQButtonSprite;
	[SerializeField] string m_HQSprite;
	[SerializeField] string m_BackSprite;
	[SerializeField] GameObject m_MissionPanel;
	[SerializeField] GameObject m_SelectMissionButton;	
	[SerializeField] GameObject m_OpponentPanel;
	[SerializeField] Button3D m_OpponentRefresh;
	[SerializeField] UITweenTargetColor m_FuelIconTutorialTweenColor;
	[SerializeField] UILabel m_EnergyCostLabel;
	[SerializeField] string m_CampaignModeTitleLabel;
	[SerializeField] string m_PVPModeTitleLabel;
	/// <summary>
	/// Seconds between matchmaking requests in PVP mode.
	/// </summary>
	private const float m_OpponentRefreshTime = 5f;

	public enum EScreenMode
	{
		Campaign,
		PVP
	}

	AvailableUnit[] m_AvailableUnits;
	/// <summary>
	/// Called with (current slot, chosen slot) when a squad unit is swapped.
	/// </summary>
	System.Action<int, int> m_UnitChosenCallback;
	BaseEditor.BaseUpdateProvider m_BaseUpdateProvider;

	/// <summary>
	/// MinValue lets the first opponent refresh run immediately.
	/// </summary>
	float m_NextRefreshAllowedTime = float.MinValue;
	bool m_RefreshEnabled = true;

	/// <summary>
	/// Both popup properties return shared PopupManager instances that OnPlay passes to the load
	/// flow controllers.
	/// </summary>
	private OkCancelPopup EnergyCostIncreasedPopup
	{
		get { return PopupManager.Get().OkPopup; }
	}

	private OkCancelPopup ArsenalWarningPopup
	{
		get { return PopupManager.Get().OkCancelPopup; }
	}

	/// <summary>
	/// Only read while m_WaitingForEnergy is true; holds the time at which energy should cover the
	/// shown cost.
	/// </summary>
	float m_EnergySufficientTime = float.MaxValue;
	bool m_WaitingForEnergy = false;
	/// <summary>
	/// The special event the cost label was last computed with; Update compares against it each
	/// frame.
	/// </summary>
	GameData.SpecialEvent m_CurrentSpecialEvent;

	EScreenMode m_ScreenMode = EScreenMode.Campaign;

	Opponent m_SelectedOpponent = null;
	GameData.MissionDefinition m_SelectedMission = null;

	MissionInfo m_MissionInfo;
	ChapterPage m_ChapterPage;
	/// <summary>
	/// Stays -1 until a squad button is clicked; OnSquadUnitChosen relies on a click having set it.
	/// </summary>
	int m_SelectedSquadIndex = -1;

	OpponentInfo m_OpponentInfo;
	/// <summary>
	/// Set when a unit is swapped, so the next OnShown after returning from the unit screen plays
	/// the highlight on that button.
	/// </summary>
	bool m_PlaySquadHighlight;
	int m_SquadHighlightSlot;

	private readonly AnalyticsPurchaseFunnelHelper m_PurchaseFunnel = new AnalyticsPurchaseFunnelHelper(AnalyticsPurchaseFunnel.ESource.Campaign);

	public void SetScreenMode(EScreenMode a_Mode)
	{
		m_ScreenMode = a_Mode;
		switch(a_Mode)
		{
		case EScreenMode.Campaign:
			Title = m_CampaignModeTitleLabel;
			break;
		case EScreenMode.PVP:
			Title = m_PVPModeTitleLabel;
			break;
		}

		// While the screen is inactive ShowModePanel does nothing, and the mode is applied when
		// OnShown calls it.
		ShowModePanel();
	}

	public void SetMission(GameData.MissionDefinition a_MissionDefinition)
	{
		m_SelectedMission = a_MissionDefinition;
		// RefreshMission acts only in campaign mode; in PVP the mission is just stored.
		RefreshMission();
	}

	public void Initialise(AvailableUnit[] a_AvailableUnits, Action<int, int> a_UnitChosenCallback, BaseEditor.BaseUpdateProvider a_BaseUpdateProvider)
	{
		m_AvailableUnits = a_AvailableUnits;
		m_UnitChosenCallback = a_UnitChosenCallback;
		m_BaseUpdateProvider = a_BaseUpdateProvider;
	}

	protected override void Awake()
	{
		base.Awake();

		int numSquadButtons = m_SquadUnitButtons.Length;
		for (int squadButtonIter = 0; squadButtonIter < numSquadButtons; ++squadButtonIter)
		{
			// Copied per iteration so each click handler keeps its own index.
			int squadIndex = squadButtonIter;
			Collider collider = m_SquadUnitButtons[squadButtonIter].GetComponentInChildren<Collider>();
			if(collider != null)
			{
				UIEventListener.Get(collider.gameObject).onClick += (GameObject a_Button) => 
				{
					OnSquadButtonClicked(squadIndex);
				};
			}
		}

		UIEventListener.Get(m_SelectMissionButton).onClick += OnMissionButtonClicked;

		m_MissionInfo = GetComponentInChildren<MissionInfo>();
		if (m_MissionInfo == null)
		{
			Debug.LogError("Couldn't find mission info element");
		}

		m_ChapterPage = GetComponentInChildren<ChapterPage>();
		if (m_ChapterPage == null)
		{
			Debug.LogError("Couldn't find chapter info element");
		}

		m_OpponentInfo = GetComponentInChildren<OpponentInfo>();
		if (m_OpponentInfo == null)
		{
			Debug.LogError("Couldn't find opponent info element");
		}

		UIEventListener.Get(m_PlayButton).onClick += OnPlay;
		UIEventListener.Get(m_OpponentRefresh.gameObject).onClick += OnRefreshClicked;
	}

	protected override void OnShown()
	{
		PopupManager.Get().HideWaitingScreen();

		// Falls back to the player's last unlocked mission when none is chosen yet; the out
		// argument assigns m_SelectedMission directly.
		if(m_SelectedMission == null	&& !GameData.FindMissionForID(Player.Get().LastUnlockedMissionID, out m_SelectedMission))
		{
			Debug.LogError("Invalid mission ID " + Player.Get().LastUnlockedMissionID);
		}
		int numSquadButtons = m_SquadUnitButtons.Length;
		// Bounded by the smaller of the button count and the squad slot count.
		for(int squadButtonIter = 0; squadButtonIter < numSquadButtons && squadButtonIter < BaseEditorFunctions.NumSquadSlots; ++squadButtonIter)
		{
			int unitSlot = BaseEditorFunctions.GetUnitSlotForSquadIndex(squadButtonIter);
			m_SquadUnitButtons[squadButtonIter].SetUnit(m_AvailableUnits[unitSlot]);
		}
		if(m_PlaySquadHighlight)
		{
			m_SquadUnitButtons[m_SquadHighlightSlot].PlayHighlightAnimation();
			m_PlaySquadHighlight = false;
		}

		// The phase is tested as a flag: any phase including GamePlay shows the HQ sprite,
		// otherwise the back sprite.
		if((LoadLevelUtil.GetGamePhase() & LoadLevelUtil.EGamePhase.GamePlay) != 0) // when coming straight from scenario select screen
		{
			m_HQButtonSprite.spriteName = m_HQSprite;
			m_HQButtonSprite.MakePixelPerfect();
		}
		else
		{
			m_HQButtonSprite.spriteName = m_BackSprite;
			m_HQButtonSprite.MakePixelPerfect();
		}

		PopupManager.Get().EnergyPopup.Deactivate();

		AnalyticsPurchaseFunnel.ESource funnelSource = AnalyticsPurchaseFunnel.ESource.Campaign;
		// The funnel source follows the mode: Raid for PVP, Campaign otherwise.
		switch(m_ScreenMode)
		{
		case EScreenMode.Campaign:
			funnelSource = AnalyticsPurchaseFunnel.ESource.Campaign;
			break;
		case EScreenMode.PVP:
			funnelSource = AnalyticsPurchaseFunnel.ESource.Raid;
			break;
		}
		m_PurchaseFunnel.RecreateFunnelForNewSource(funnelSource);

		ShowModePanel();

		m_PurchaseFunnel.VerifyFunnelCreated();
	}

	// Update is called once per frame
	void Update ()
	{
		// Re-enables refresh once the cooldown set in RefreshOpponentMode has passed, only in PVP.
		if(!m_RefreshEnabled &&
			m_ScreenMode == EScreenMode.PVP && 
			VGTime.realtimeSinceStartup >= m_NextRefreshAllowedTime)
		{
			EnableRefreshButton(true);
		}

		bool needToRefreshCost = false;
		GameData.SpecialEvent currentSpecialEvent = null;
		currentSpecialEvent = Player.GetCurrentSpecialEvent();
		// The cost is recomputed when the active special event changes, since it can override the
		// fuel cost, or when the time computed for enough energy is reached. UpdateMissionCost
		// stores the event and clears the waiting flag, so each change triggers one recompute.
		if (currentSpecialEvent != m_CurrentSpecialEvent)
		{
			needToRefreshCost = true;
		}
		if (!needToRefreshCost && m_WaitingForEnergy
			&& VGTime.realtimeSinceStartup >= m_EnergySufficientTime)
		{
			needToRefreshCost = true;
		}

		if (needToRefreshCost)
		{
			UpdateMissionCost(currentSpecialEvent);
		}
	}

	void EnableRefreshButton(bool a_Enable)
	{
		UICommon.SetButtonEnabled(m_OpponentRefresh.gameObject, a_Enable);
		m_RefreshEnabled = a_Enable;
	}

	void RefreshMission()
	{
		if (m_ScreenMode == EScreenMode.Campaign)
		{
			// refresh mission info
			if (m_MissionInfo != null)
			{
				if (m_SelectedMission != null)
				{
					Player player = Player.Get();

					EMedalType medal = player.GetCampaignMissionMedal(m_SelectedMission);
					m_MissionInfo.SetMission(m_SelectedMission, medal);
					m_MissionInfo.gameObject.SetActive(true);
					UICommon.SetButtonEnabled(m_PlayButton, true);
				}
				else
				{
					m_MissionInfo.ClearMission();
					m_MissionInfo.gameObject.SetActive(false);
					UICommon.SetButtonEnabled(m_PlayButton, false);
				}
			}

			UpdateMissionCost();

			SetChapter();
		}
	}

	private void OnRefreshClicked(GameObject a_Object)
	{
		// If we have a cached opponent then claim it.
		if(m_SelectedOpponent != null)
		{
			// Marks the shown opponent as used by user ID and drops it, so RefreshOpponentMode
			// fetches another instead of reusing it.
			Player.Get().MatchmakingOpponentUsed(m_SelectedOpponent.UserID);
			m_SelectedOpponent = null;
		}

		RefreshOpponentMode();
	}

	private void ForcedRefreshOpponent()
	{
		// Resets the cooldown to now so the refresh below is not blocked; unlike OnRefreshClicked,
		// the opponent is dropped without being marked used.
		m_NextRefreshAllowedTime = VGTime.realtimeSinceStartup;
		m_SelectedOpponent = null;
		RefreshOpponentMode();
	}

	void RefreshOpponentMode()
	{
		// Inside the cooldown the call does nothing and the current opponent stays shown.
		if (VGTime.realtimeSinceStartup >= m_NextRefreshAllowedTime)
		{
			if(m_SelectedOpponent == null)
			{
				// A locally available opponent is used first; a request is only made when none
				// exists.
				m_SelectedOpponent = Player.Get().GetAvailableMatchmakingOpponent();
			}

			if(m_SelectedOpponent == null)
			{
				PopupManager.Get().ShowWaitingScreen();
				// With no opponent yet, UpdateMissionCost hides the cost label.
				UpdateMissionCost();
				EnableRefreshButton(false);

				// Starts the 5 second cooldown; Update re-enables the button when it ends.
				m_NextRefreshAllowedTime = VGTime.realtimeSinceStartup + m_OpponentRefreshTime;
				Player.Get().GetMatchmakingOpponent((Opponent a_Opponent) =>
				{
					PopupManager.Get().HideWaitingScreen();
					m_SelectedOpponent = a_Opponent;
					RefreshOpponent();
				}, () =>
				{
					PopupManager.Get().HideWaitingScreen();
				});
			}
			else
			{
				RefreshOpponent();
			}
		}
	}

	void RefreshOpponent()
	{
		// Does nothing outside PVP, so a reply arriving after a switch to campaign only stores the
		// opponent.
		if (m_ScreenMode == EScreenMode.PVP)
		{
			if (m_OpponentInfo != null)
			{
				if (m_SelectedOpponent != null)
				{
					m_OpponentInfo.gameObject.SetActive(true);
					m_OpponentInfo.SetOpponent(m_SelectedOpponent);
					UICommon.SetButtonEnabled(m_PlayButton, true);

					if(TutorialUtils.AreGuidesEnabled() && !Player.Get().IsGuideCompleted(Player.EGuides.OpponentInfo))
					{
						TutorialUtils.TriggerGuide(Player.EGuides.OpponentInfo);
					}
				}
				else
				{
					m_OpponentInfo.Clear();
					// The info panel stays active even when cleared; only Play is disabled.
					m_OpponentInfo.gameObject.SetActive(true);
					UICommon.SetButtonEnabled(m_PlayButton, false);
				}
			}

			UpdateMissionCost();
		}
	}

	void ShowModePanel()
	{
		// Inactive screens skip this, and OnShown calls it again once shown.
		if (gameObject.activeInHierarchy)
		{
			switch (m_ScreenMode)
			{
			case EScreenMode.Campaign:
				// show guide if applicable
				if (TutorialUtils.AreGuidesEnabled() && !Player.Get().IsGuideCompleted(Player.EGuides.MissionBriefing))
				{
					TutorialUtils.TriggerGuide(Player.EGuides.MissionBriefing);
				}

				m_MissionPanel.SetActive(true);
				m_OpponentPanel.SetActive(false);
				RefreshMission();
				break;

			case EScreenMode.PVP:
				m_MissionPanel.SetActive(false);
				m_OpponentPanel.SetActive(true);
				RefreshOpponentMode();
				break;
			}
		}
	}

	void OnSquadButtonClicked(int a_SquadIndex)
	{
		int numSquadButtons = m_SquadUnitButtons.Length;
		// Guards the index against the button array before it is used as a squad index.
		if(a_SquadIndex < 0 || a_SquadIndex >= numSquadButtons)
		{
			Debug.LogError("Invalid squad index");
			return;
		}

		m_SelectedSquadIndex = a_SquadIndex;
		int unitSlot = BaseEditorFunctions.GetUnitSlotForSquadIndex(m_SelectedSquadIndex);

		SelectUnitScreen selectScreen = OwnerMenu.GetScreen<SelectUnitScreen>();
		selectScreen.OpenSelectUnitScreen(m_AvailableUnits, unitSlot, OnSquadUnitChosen, UnitAvailabilityState.GetUnitAvailabilityForMissionSquad, string.Empty, SelectUnitScreen.ESortingType.DescendingRarityAndLevel, null, true, false, null);
		OwnerMenu.GoToScreen(selectScreen);
	}

	void OnSquadUnitChosen(int a_UnitSlotID)
	{
		int currentUnitSlot = BaseEditorFunctions.GetUnitSlotForSquadIndex(m_SelectedSquadIndex);
		// Picking the unit already in the slot changes nothing and plays no highlight.
		if (currentUnitSlot != a_UnitSlotID)
		{
			m_UnitChosenCallback(currentUnitSlot, a_UnitSlotID);
			// The button is refreshed from currentUnitSlot after the callback has run, so it shows
			// whatever the callback left in that slot.
			m_SquadUnitButtons[m_SelectedSquadIndex].SetUnit(m_AvailableUnits[currentUnitSlot]);
			m_PlaySquadHighlight = true;
			m_SquadHighlightSlot = m_SelectedSquadIndex;
		}
	}

	void OnMissionButtonClicked(GameObject a_Object)
	{
		if (m_ScreenMode == EScreenMode.Campaign)
		{
			SelectMissionScreen missionScreen = OwnerMenu.GetScreen<SelectMissionScreen>();
			// Passes the current mission to the selection screen; the choice comes back through
			// OnMissionChosen.
			missionScreen.ChooseMission(m_SelectedMission, OnMissionChosen);
			OwnerMenu.GoToScreen(missionScreen);
		}
	}

	void OnMissionChosen(GameData.MissionDefinition a_Mission)
	{
		m_SelectedMission = a_Mission;
		RefreshMission();
	}

	void UpdateMissionCost()
	{
		GameData.SpecialEvent currentSpecialEvent = Player.GetCurrentSpecialEvent();
		UpdateMissionCost(currentSpecialEvent);
	}

	void UpdateMissionCost(GameData.SpecialEvent a_CurrentSpecialEvent)
	{
		// Clearing the flag and storing the event first keeps Update from recomputing every frame.
		m_WaitingForEnergy = false;
		m_CurrentSpecialEvent = a_CurrentSpecialEvent;

		if(m_EnergyCostLabel != null)
		{
			GameData.MissionType missionType = null;
			// In PVP a cost only exists once an opponent is selected; without a mission type the
			// label is hidden.
			switch (m_ScreenMode)
			{
			case EScreenMode.Campaign:
				if(m_SelectedMission != null)
				{
					missionType = GameData.GetMissionType(m_SelectedMission);
				}
				break;
			case EScreenMode.PVP:
				if(m_SelectedOpponent != null)
				{
					missionType = GameData.GetMissionType(GameData.EMissionType.PVP);
				}
				break;
			}

			Player player;
			if(missionType != null && Player.TryGetInstance(out player))
			{
				int energyCost = missionType.m_EnergyCost;
				// A special event may replace the base energy cost in place.
				GameData.OverrideSpecialEventFuel(a_CurrentSpecialEvent, missionType.m_Type, ref energyCost);
				bool enoughCredits = energyCost <= player.Energy;
				if (!enoughCredits)
				{
					// Example: with a cost of 10 and 6 energy, GetSecondsUntilEnergyAt(10) is
					// added to now, and Update recomputes the label at that time.
					m_EnergySufficientTime = VGTime.realtimeSinceStartup + Player.Get().GetSecondsUntilEnergyAt(energyCost);
					m_WaitingForEnergy = true;
				}
				UICommon.UpdateColor(m_EnergyCostLabel, ElementStyle.NotEnoughCreditsColor, !enoughCredits);

				m_EnergyCostLabel.localize.ReplacekeyWithString("Replace_EnergyCost", energyCost.ToString());
				m_EnergyCostLabel.alpha = 1f;

			}
			else
			{
				m_EnergyCostLabel.alpha = 0f;
			}
		}
	}


	public override void BackPressed()
	{
		m_PurchaseFunnel.ClearFunnel();
		// Exact equality here, unlike the flag test in OnShown: only the base editor phase returns
		// to the previous screen, any other phase loads the HQ.
		if(LoadLevelUtil.GetGamePhase() == LoadLevelUtil.EGamePhase.BaseEditor)
		{
			OwnerMenu.GoToPreviousScreen();
		}
		else
		{
			LoadLevelUtil.LoadHQ(LoadingScreen.ETipsType.Menus);
		}
	}

	private void OnPlay(GameObject a_Button)
	{
		m_PurchaseFunnel.ResetFunnelIfNeeded();

		switch (m_ScreenMode)
		{
			case EScreenMode.Campaign:
			{
				MissionLoadFlowControllerBase mlfc = new CampaignLoadFlowController(PopupManager.Get().EnergyPopup,
																					EnergyCostIncreasedPopup,
																					ArsenalWarningPopup,
																					GetSquadUnits(),
																					m_SelectedMission,
																					m_BaseUpdateProvider,
																					m_PurchaseFunnel.Funnel);
				mlfc.PlayMission();
				break;
			}

			case EScreenMode.PVP:
				{
					// PVP play needs an opponent; without one the click does nothing.
					if (m_SelectedOpponent != null)
					{
						// ForcedRefreshOpponent is handed over so the flow can request a new
						// opponent without waiting out the cooldown.
						MissionLoadFlowControllerBase mlfc = new PVPLoadFlowController(PopupManager.Get().EnergyPopup,
																					   EnergyCostIncreasedPopup,
																					   ArsenalWarningPopup,
																					   m_SelectedOpponent,
																					   GetSquadUnits(),
																					   m_BaseUpdateProvider,
																					   ForcedRefreshOpponent,
																					   m_PurchaseFunnel.Funnel);
						mlfc.PlayMission();
					}
					break;
				}

		}
	}

	private AvailableUnit[] GetSquadUnits()
	{
		// Entry i is the unit in the slot mapped from squad index i, so the array is in squad
		// order.
		AvailableUnit[] availableSquad = new AvailableUnit[BaseEditorFunctions.NumSquadSlots];
		for (int unitIter = 0; unitIter < availableSquad.Length; ++unitIter)
		{
			availableSquad[unitIter] = m_AvailableUnits[BaseEditorFunctions.GetUnitSlotForSquadIndex(unitIter)];
		}
		return availableSquad;
	}

	private void SetChapter()
	{
		// Does nothing when no chapter page was found or no mission is selected.
		if (m_ChapterPage != null && m_SelectedMission != null)
		{
			GameData.Chapter chapter = GameData.GetChapterForMission(m_SelectedMission);
			if (chapter != null)
			{
				m_ChapterPage.SetChapter(chapter, false, true);
			}
		}
	}

	public void TutorialSetOpponent()
	{
		// Builds a local Opponent with user ID 0 from tutorial player data instead of using
		// matchmaking.
		PlayerData tutorialPlayerData = TutorialUtils.GetTutorialPVPOpponentPlayerData();

		// Squad
		PackedRaidSquad dummySquad = null;
		int[] unitClasses = new int[BaseEditorFunctions.NumSquadSlots];
		int[] rarities = new int[BaseEditorFunctions.NumSquadSlots];
		int[] levels = new int[BaseEditorFunctions.NumSquadSlots];

		for (int unitIter = 0; unitIter < BaseEditorFunctions.NumSquadSlots; ++unitIter)
		{
			AvailableUnit squadUnit = tutorialPlayerData.m_AvailableUnits[BaseEditorFunctions.GetUnitSlotForSquadIndex(unitIter)];
			unitClasses[unitIter] = squadUnit.m_UnitDefinition.m_Class.m_ClassIndex;
			rarities[unitIter] = squadUnit.Rarity + 1;
			levels[unitIter] = squadUnit.Level;
		}
		dummySquad = PackedRaidSquad.CreateDummySquad(unitClasses, rarities, levels);


		// Loot
		int totalCredits = MathFunctions.GetPercent(tutorialPlayerData.m_Credits, GameData.GameValues.PVPHQStealPercentage);
		int foundryCredits = 0;
		int totalUnitCredits = 0;
		foreach (var district in tutorialPlayerData.m_Districts)
		{
			// District 0 is not counted itself; it is scanned for turrets whose Index matches each
			// other district's ID.
			if (district.m_DistrictID > 0)
			{

				int baseTurretCredits = 0;
				foreach (var baseStruct in tutorialPlayerData.m_Districts[0].m_Structures)
				{
					if (baseStruct.StructureType == GameData.EStructureType.Turret && baseStruct.Index == district.m_DistrictID)
					{
						GameData.StructureDefinition baseTurretDef = null;
						GameData.FindValidStructureDefinition(baseStruct.StructureType, baseStruct.Level, out baseTurretDef);
						// baseTurretCredits sums the rewards of those matching turrets for the
						// current district.
						baseTurretCredits += baseTurretDef.m_CreditsReward;
					}
				}

				for (int i = 0; i < district.m_Structures.Count; ++i)
				{
					var placement = district.m_Structures[i];
					GameData.StructureDefinition definition;
					GameData.FindValidStructureDefinition(placement.StructureType, placement.Level, out definition);

					if (placement.StructureType == GameData.EStructureType.Silo)
					{
						// Each silo adds a foundry share of the fixed 200 plus the larger of its
						// own reward and the district's turret total; other structures add only
						// their own reward.
						foundryCredits += MathFunctions.GetPercent(200, GameData.GameValues.PVPFoundryStealPercentage);
						totalCredits += Mathf.Max(definition.m_CreditsReward, baseTurretCredits);
					}
					else
					{
						totalCredits += definition.m_CreditsReward;
					}
				}
			}
		}


		// Every non-null unit adds the reward for its level.
		foreach (AvailableUnit unit in tutorialPlayerData.m_AvailableUnits)
		{
			if (unit != null)
			{
				totalUnitCredits += GameData.GetCreditsRewardForUnitLevel(unit.Level);
			}
		}

		// This sum is shown as the opponent's potential credits.
		int potentialCredits = totalCredits + foundryCredits + totalUnitCredits;

		m_SelectedOpponent = new Opponent(0, Localization.Localize(tutorialPlayerData.m_Name),
			tutorialPlayerData.m_Rank,
			tutorialPlayerData.m_Trophies,
			potentialCredits,
			dummySquad);
	}

	public void TutorialDisableButtons(bool a_SelectMission, bool a_HQ, bool a_Play, bool a_Refresh)
	{
		// Each true flag disables its button and each false flag enables it.
		UICommon.SetButtonEnabled(m_SelectMissionButton, !a_SelectMission);
		UICommon.SetButtonEnabled(BackButton, !a_HQ);
		UICommon.SetButtonEnabled(m_PlayButton, !a_Play);
		UICommon.SetButtonEnabled(m_OpponentRefresh.gameObject, !a_Refresh);
	}

	public void TutorialHighlightFuelIcon()
	{
		m_FuelIconTutorialTweenColor.PlayAndReverseRepeat();
	}
}
