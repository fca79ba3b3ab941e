using System;
using System.Collections;
using UnityEngine;

public class EventBriefingScreen : ScreenBase
{
	[SerializeField] UnitInfo[] m_SquadUnitButtons = null;
	[SerializeField] AllySlot m_AssistingAllySlot = null;
	[SerializeField] GameObject m_ClearAllyButton = null;
	[SerializeField] GameObject m_PlayButton = null;
	[SerializeField] UISprite m_HQButtonSprite = null;

	[SerializeField] string m_HQSprite;
	[SerializeField] string m_BackSprite;

	[SerializeField] GameObject m_BossInfoPanel = null;

	[SerializeField]
	string m_EventHasEndedTitleLabel	= "Label_EventOver_Title";

	[SerializeField] string m_EventHasEndedLabel = "Label_EventOver";

	[SerializeField] UILabel m_EnergyCostLabel = null;

	[SerializeField]
	string m_ErrorNoLongerAllyTitle		= "Label_Error_NoLongerAlly_Title";

	[SerializeField]
	string m_ErrorNoLongerAlly			= "Label_Error_NoLongerAlly";
	private AvailableUnit[] m_AvailableUnits;
	private System.Action<int, int> m_UnitChosenCallback = null;
	BaseEditor.BaseUpdateProvider m_BaseUpdateProvider = null;

	/// <summary>
	/// -1 until a squad button is clicked; OnSquadUnitChosen relies on a click having set it first.
	/// </summary>
	private int m_SelectedSquadIndex = -1;

	private GameData.BossEvent m_BossEvent;
	private int m_EventStage;
	private BossInfo m_BossInfo;

	private bool m_PlayAllyHighlight	= false;

	private bool m_PlaySquadHighlight	= false;		// whether we should play the highlight animation when the screen is shown.
	private int m_SquadHighlightSlot;					// the squad index to highlight (if any)

	private bool m_WaitingForEnergy		= false;
	private float m_EnergySufficientTime= float.MaxValue;

	private GameData.SpecialEvent m_CurrentSpecialEvent = null;

	private readonly AnalyticsPurchaseFunnelHelper m_PurchaseFunnel = new AnalyticsPurchaseFunnelHelper(AnalyticsPurchaseFunnel.ESource.Event);

	OkCancelPopup ArsenalWarningPopup
	{
		get
		{
			return PopupManager.Get().OkCancelPopup;
		}
	}

	public void Initialise(AvailableUnit[] a_AvailableUnits, System.Action<int, int> a_UnitChosenCallback, BaseEditor.BaseUpdateProvider a_BaseUpdateProvider)
	{
		m_AvailableUnits = a_AvailableUnits;
		m_UnitChosenCallback = a_UnitChosenCallback;
		m_BaseUpdateProvider = a_BaseUpdateProvider;
	}

	protected override void Awake()
	{
		base.Awake();

		// `buttonCount` caches the array length for the loop bound.
		for (int buttonCount = m_SquadUnitButtons.Length, i = 0; i < buttonCount; i ++)
		{
			// Copy function param for C++ fallback lambda expression
			int squadIndex = i;
			Collider collider = m_SquadUnitButtons[i].GetComponentInChildren<Collider>();
			if (collider != null)
			{
				UIEventListener.Get(collider.gameObject).onClick += (GameObject a_Button) => { OnSquadButtonClicked(squadIndex); };
			}
		}

		m_BossInfo = GetComponentInChildren<BossInfo>();
		if (m_BossInfo == null)
		{
			Debug.LogError("Couldn't find boss info element");
		}

		UIEventListener.Get(m_PlayButton).onClick += OnPlay;
		UIEventListener.Get(m_AssistingAllySlot.AllyCollider).onClick += OnAssistingAllyClicked;
		UIEventListener.Get(m_ClearAllyButton).onClick += ClearAlly;		
	}
	
	protected override void OnShown()
	{
		// At most three squad slots are filled, matching the three squad units passed to the
		// mission in OnPlay.
		for(int buttonCount = m_SquadUnitButtons.Length, i = 0; i < buttonCount && i < BaseEditorFunctions.NumSquadSlots; i++)
		{
			int unitSlot = BaseEditorFunctions.GetUnitSlotForSquadIndex(i);
			m_SquadUnitButtons[i].SetUnit(m_AvailableUnits[unitSlot]);
		}

		// Unit might have died in the meantime -> player presses back and the updates ally selection button text
		Ally assistingAlly = Player.Get().BossAssistingAlly;
		// Refreshes only when the stored ally differs and drops any pending highlight, so an ally
		// that changed while away does not flash.
		if (assistingAlly != m_AssistingAllySlot.InspectedAlly)
		{
			m_AssistingAllySlot.SetAlly(assistingAlly);
			m_PlayAllyHighlight = false;
		}

		// play the highlight animation if needed.
		if (m_PlaySquadHighlight) m_SquadUnitButtons[m_SquadHighlightSlot].PlayHighlightAnimation();

		// play the highlight animation on the ally element, if needed.
		if (m_PlayAllyHighlight) m_AssistingAllySlot.AllyInfo.PlayHighlightAnimation();

		// reset
		m_PlayAllyHighlight = false;
		m_PlaySquadHighlight = false;

		// Reset play button (might have been blocked if there was a popup active while leaving this screen earlier}
		UICommon.SetButtonEnabled(m_PlayButton, true);

		// Replace the HQ button with the back button since this screen is shown when loading up an event from the HQ, or base edit.
		// @see: BossBanner script.
		if ((LoadLevelUtil.GetGamePhase() & LoadLevelUtil.EGamePhase.GamePlay) != 0)
		{
			m_HQButtonSprite.spriteName = m_HQSprite;
			m_HQButtonSprite.MakePixelPerfect();
		}
		else
		{
			m_HQButtonSprite.spriteName = m_BackSprite;
			m_HQButtonSprite.MakePixelPerfect();
		}

		// Deactivate energy popup to deal with case where the user desyncs and after refilling their energy from the server we detect the need
		// to enhance their events and we end up back at the event briefing screen (where we would see the energy popup)
		PopupManager.Get().EnergyPopup.Deactivate();

		DateTime now = Player.Get().NowUTC;
		m_BossEvent = GameData.GetActiveBossEvent(now);
		// -1 forces the first coroutine tick to see a stage change and run RefreshEventInfo.
		m_EventStage = -1;

		StartCoroutine(UpdateTimeToReset());

		m_PurchaseFunnel.CreateFunnel();

		if (TutorialUtils.AreGuidesEnabled() && !Player.Get().IsGuideCompleted(Player.EGuides.EventBriefing))
		{
			TutorialUtils.TriggerGuide(Player.EGuides.EventBriefing);
		}

		m_PurchaseFunnel.VerifyFunnelCreated();
	}

	protected override void OnHidden()
	{
		m_PurchaseFunnel.ClearFunnel();
		StopAllCoroutines();
	}

	private void Update()
	{
		// m_EnergySufficientTime is only meaningful while m_WaitingForEnergy is set; the refresh
		// clears the flag, so it fires once per wait.
		if (m_WaitingForEnergy && VGTime.realtimeSinceStartup >= m_EnergySufficientTime)
		{
			// Update button to flash again if the player had only sufficient energy after the energy refill
			UpdateMissionCostAndPlayButton();
		}
	}

	private void RefreshEventInfo()
	{
		if (m_BossInfo != null)
		{
			if (m_BossEvent != null)
			{
				m_BossInfo.SetInfo(m_BossEvent, m_EventStage, m_CurrentSpecialEvent);
			}
			else
			{
				m_BossInfo.ClearInfo();
			}
		}

		UpdateMissionCostAndPlayButton();
	}

	private void OnSquadButtonClicked(int a_SquadIndex)
	{
		int unitSlotCount = m_SquadUnitButtons.Length;
		if (a_SquadIndex < 0 || a_SquadIndex >= unitSlotCount)
		{
			Debug.LogError("Invalid squad index");
			return;
		}

		m_SelectedSquadIndex = a_SquadIndex;
		SelectUnitScreen selectUnitScreen = OwnerMenu.GetScreen<SelectUnitScreen>();
		int unitSlot = BaseEditorFunctions.GetUnitSlotForSquadIndex(m_SelectedSquadIndex);
		selectUnitScreen.OpenSelectUnitScreen(m_AvailableUnits, unitSlot, OnSquadUnitChosen,
			UnitAvailabilityState.GetUnitAvailabilityForMissionSquad, string.Empty, SelectUnitScreen.ESortingType.DescendingRarityAndLevel, null,
			true, false, null);
		OwnerMenu.GoToScreen(selectUnitScreen);
	}

	private void OnSquadUnitChosen(int a_UnitSlotID)
	{
		int oldUnitSlotID = BaseEditorFunctions.GetUnitSlotForSquadIndex(m_SelectedSquadIndex);
		if (oldUnitSlotID != a_UnitSlotID)
		{
			m_UnitChosenCallback(oldUnitSlotID, a_UnitSlotID);

			// The button is given the unit now in the old slot ID, which depends on the callback
			// having swapped the two slots.
			m_SquadUnitButtons[m_SelectedSquadIndex].SetUnit(m_AvailableUnits[oldUnitSlotID]);

			// play highlight animation if we actually replaced a unit in the currently selected slot
			m_PlaySquadHighlight = true;
			m_SquadHighlightSlot = m_SelectedSquadIndex;
		}
	}

	private void UpdateMissionCostAndPlayButton()
	{
		// Cleared first; it is set again below only if energy is still short.
		m_WaitingForEnergy = false;

		if (m_EnergyCostLabel != null && m_BossEvent != null)
		{
			// Stage 0 or below, including the -1 start value, hides the cost and disables play.
			if (m_EventStage > 0)
			{
				GameData.BossEventStage stage = m_BossEvent.GetEventStage(m_EventStage);
				if (stage != null)
				{
					int missionCost = stage.m_RequiredEnergy;
					// A special event may change the cost before it is compared with the player's
					// energy.
					GameData.OverrideSpecialEventFuel(m_CurrentSpecialEvent, GameData.EMissionType.BOSSEVENT, ref missionCost);

					// Energy sufficience updated with fresh data every now and then!?!?!
					bool bIsSufficientEnergy = missionCost <= Player.Get().Energy;

					if (!bIsSufficientEnergy)
					{
						// Records when energy will cover the cost, so Update can refresh the label
						// and button at that moment.
						m_EnergySufficientTime = VGTime.realtimeSinceStartup + Player.Get().GetSecondsUntilEnergyAt(missionCost);
						m_WaitingForEnergy = true;
					}

					// NOTE: same as in DailyChallengeScreen
					m_EnergyCostLabel.gameObject.SetActive(true);
					UICommon.UpdateColor(m_EnergyCostLabel, ElementStyle.NotEnoughCreditsColor, !bIsSufficientEnergy);
					m_EnergyCostLabel.localize.ReplacekeyWithString("Replace_EnergyCost", missionCost.ToString());
					// Energy notification state is now shown in the HQ events screen
					UICommon.SetButtonEnabled(m_PlayButton, true);
				}
			}
			else
			{
				m_EnergyCostLabel.gameObject.SetActive(false);
				UICommon.SetButtonEnabled(m_PlayButton, false);
			}
		}
	}

	private void OnPlay(GameObject a_Button)
	{
		if (m_BossEvent != null)
		{
			Ally assistingAlly = Player.Get().BossAssistingAlly;
			bool hasAssistingAlly = (assistingAlly != null);
			// Three squad units always go in; an assisting ally adds a fourth, which is always
			// placed last.
			int numUnits = BaseEditorFunctions.NumSquadSlots;
			if (hasAssistingAlly) numUnits ++;

			AvailableUnit[] missionUnits = new AvailableUnit[numUnits];
			for (int squadIndex = 0; squadIndex < BaseEditorFunctions.NumSquadSlots; ++squadIndex)
			{
				missionUnits[squadIndex] = m_AvailableUnits[BaseEditorFunctions.GetUnitSlotForSquadIndex(squadIndex)];
			}

			if (hasAssistingAlly)
			{
				missionUnits[numUnits - 1] = assistingAlly.AssistingUnit;
			}

			System.Action<ServerAPI.EErrorCode> OnError = (ServerAPI.EErrorCode a_ErrorCode) =>
			{
				if (a_ErrorCode == ServerAPI.EErrorCode.NoLongerAlly)
				{
					PopupManager.Get().OkPopup.ActivateWithTitle(m_ErrorNoLongerAllyTitle, m_ErrorNoLongerAlly, "Button_OK", null);
					// Clearing the ally after this error also clears the stored BossAssistingAlly.
					UpdateAlly(null);
				}
			};

			m_PurchaseFunnel.ResetFunnelIfNeeded();

			MissionLoadFlowControllerBase eventController = new EventLoadFlowController(
				PopupManager.Get().EnergyPopup,
				PopupManager.Get().OkPopup,
				ArsenalWarningPopup,
				missionUnits,
				assistingAlly,
				m_BossEvent,
				m_EventStage,
				m_BaseUpdateProvider,
				OnError,
				m_PurchaseFunnel.Funnel
			);
			eventController.PlayMission();
		}

	}

	private IEnumerator UpdateTimeToReset()
	{
		while (true)
		{
			DateTime now;
			// Without a valid time the check is skipped for this tick and tried again a second
			// later.
			if (Player.TryGetValidNowUTC(out now))
			{
				GameData.BossEvent currentEvent = GameData.GetActiveBossEvent(now);
				// A changed or ended event stops the loop and sends the player back once the popup
				// is confirmed.
				if (currentEvent == m_BossEvent && currentEvent != null)
				{
					bool shouldRefresh = false;
					int currentStage = Player.Get().GetCurrentBossStage(now);
					if (currentStage != m_EventStage)
					{
						m_EventStage = currentStage;
						shouldRefresh = true;
					}

					TimeSpan timeLeft = GameData.GetTimeLeftUntilReset(now, currentEvent);
					m_BossInfo.UpdateTimeToReset(timeLeft);
					
					// check for Special Event which may change energy cost and control FreeToPlay status
					GameData.SpecialEvent currentSpecialEvent = Player.GetCurrentSpecialEvent();					
					if ( currentSpecialEvent != m_CurrentSpecialEvent)
					{						
						m_CurrentSpecialEvent = currentSpecialEvent;
						shouldRefresh = true;
					}

					if (shouldRefresh)
					{
						RefreshEventInfo();
					}
				}
				else
				{
					UICommon.SetButtonEnabled(m_PlayButton, false);
					m_BossInfo.UpdateTimeToReset(TimeSpan.Zero);
					PopupManager.Get().OkPopup.ActivateWithTitle(m_EventHasEndedTitleLabel, m_EventHasEndedLabel, "Button_OK", OwnerMenu.GoToPreviousScreen);
					break;
				}
			}
			// Checks once a second; OnHidden stops the loop through StopAllCoroutines.
			yield return new WaitForSeconds(1.0f);
		}
	}

	private void OnAssistingAllyClicked(GameObject a_Button)
	{
		AllySelectScreen allySelect = OwnerMenu.GetScreen<AllySelectScreen>();
		OwnerMenu.GoToScreen(allySelect);
		// The handler is added on every click with no removal shown here, so repeated visits can
		// register UpdateAlly more than once.
		allySelect.OnAllySelected += UpdateAlly;
	}

	private void UpdateAlly(Ally ally)
	{
		Player.Get().BossAssistingAlly = ally;
		m_AssistingAllySlot.SetAlly(ally);

		// The highlight is only played on the next OnShown, and only when an ally was chosen.
		m_PlayAllyHighlight = (ally != null);
	}

	public override void BackPressed()
	{
		if (LoadLevelUtil.GetGamePhase() == LoadLevelUtil.EGamePhase.BaseEditor) 
		{
			OwnerMenu.GoToPreviousScreen();
		} else {
			LoadLevelUtil.LoadHQ(LoadingScreen.ETipsType.Menus);
		}
	}

	private void ClearAlly(GameObject a_Object)
	{
		Player.Get().BossAssistingAlly = null;
		// No InspectedAlly->Otherwise it's assumed that we're already up-to-date
		m_AssistingAllySlot.SetAlly(null, false);
	}
}
