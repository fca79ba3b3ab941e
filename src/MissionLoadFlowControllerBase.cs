/*
 * Runs the steps before a mission loads: energy cost check, energy purchase, unit cap warning and
 * an optional base update, then hands over to a subclass's StartMission. PlayMission is the entry
 * point. Later steps loop back through PlayMission or CheckBaseUpdatesAndStartMission, which read
 * the current special event and cost again, so a purchase or popup doesn't start a mission on
 * stale figures. Subclasses supply the mission type, the default energy cost, the loading tips and
 * the start itself, and can call LoadMission to track and load a mission.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static GameData;

public abstract class MissionLoadFlowControllerBase
{
	private const string EnergyCostIncreasedTitleLabel = "Label_EnergyCostIncreased_Title";
	private const string EnergyCostIncreasedLabel = "Label_EnergyCostIncreased";
	
	private readonly EnergyPopup m_EnergyPopup;
	private readonly OkCancelPopup m_EnergyCostIncreasedPopup;
	private readonly OkCancelPopup m_ArsenalWarningPopup;
	
	/// <summary>
	/// Runs at most once: its callback clears the field before going on, so later starts skip the
	/// base update.
	/// </summary>
	private BaseEditor.BaseUpdateProvider m_BaseUpdateProvider;
	
	/// <summary>
	/// Time the energy popup opened; a purchase is checked against the price at this time.
	/// </summary>
	private DateTime m_DisplayTime;
	private readonly AnalyticsPurchaseFunnel m_PurchaseFunnel;
	/// <summary>
	/// Created each time the energy screen opens and used if the player later lacks coins for the
	/// energy.
	/// </summary>
	private AnalyticsPurchaseFunnel m_UpsellFunnel;

	protected SpecialEvent m_SpecialEvent;

	public MissionLoadFlowControllerBase(EnergyPopup a_EnergyPopup, OkCancelPopup a_EnergyCostIncreasedPopup, OkCancelPopup a_ArsenalWarningPopup, BaseEditor.BaseUpdateProvider a_BaseUpdateProvider, AnalyticsPurchaseFunnel a_PurchaseFunnel)
	{
		m_EnergyPopup = a_EnergyPopup;
		m_EnergyCostIncreasedPopup = a_EnergyCostIncreasedPopup;
		m_ArsenalWarningPopup = a_ArsenalWarningPopup;
		m_BaseUpdateProvider = a_BaseUpdateProvider;
		m_PurchaseFunnel = a_PurchaseFunnel;
	}
	
	protected int GetSpecialEventID()
	{
		// 0 stands for no active special event.
		return m_SpecialEvent != null ? m_SpecialEvent.m_ID : 0;
	}
	
	private int GetMissionEnergyCost()
	{
		int cost = GetDefaultMissionEnergyCost();
		// The active special event may change the default cost for this mission type.
		GameData.OverrideSpecialEventFuel(m_SpecialEvent, GetMissionType(), ref cost);
		return cost;
	}
	
	protected abstract LoadingScreen.ETipsType GetLoadingScreenTipsType();
	protected abstract void StartMission();
	protected abstract int GetDefaultMissionEnergyCost();
	protected abstract EMissionType GetMissionType();
	
	public void PlayMission()
	{
		m_SpecialEvent = Player.GetCurrentSpecialEvent();
		
		int missionFuelCost = GetMissionEnergyCost();
		
		// A cost of zero or less is treated as no mission to load.
		if (missionFuelCost > 0)
		{
			if (missionFuelCost > Player.Get().Energy) // Go to the Energy Screen
			{
				GoToEnergyScreen();
			}
			else if (Player.Get().HasReachedUnitsHardCap || Player.Get().HasReachedUnitsSoftCap)
			{
				// At either unit cap, the arsenal warning decides whether to go on into the same
				// start path.
				UICommon.TryShowArsenalWarning(m_ArsenalWarningPopup, CheckBaseUpdatesAndStartMission);
			}
			else // Load Mission
			{
				CheckBaseUpdatesAndStartMission();
			}
		}
		else
		{
			Debug.LogError("No mission set to load for attack!");
		}
	}
	
	protected void LoadMission(PlayableMission a_PlayableMission)
	{
		TrackStartMissionEvent(a_PlayableMission);
		MissionLoader.LoadMission(a_PlayableMission);
	}
	
	protected void TrackStartMissionEvent(PlayableMission a_Mission)
	{
		Dictionary<string, string> parameters = AnalyticsUtils.GetCommonMissionEventParameters(a_Mission);
		
		if(parameters != null)
		{
			parameters.Add("type", "battle_start");
			AnalyticsManager.Get().Track("om_battle", parameters);
		}
	}

	private void GoToEnergyScreen()
	{
		m_DisplayTime = Player.Get().NowUTC;
		
		// The funnel records the energy missing up to the maximum; with a maximum of 30 and 12
		// held, that is 18.
		int neededValue = GameValues.MaxEnergy - Player.Get().Energy;
		
		m_PurchaseFunnel.SetItemID("fuel", null, neededValue);
		m_PurchaseFunnel.TrackStep(AnalyticsPurchaseFunnel.EStep.Try_Spend);
		
		m_UpsellFunnel = new AnalyticsPurchaseFunnel(m_PurchaseFunnel.Source, true);
		m_EnergyPopup.Activate(m_DisplayTime, OnBuyEnergy, () => m_PurchaseFunnel.MarkCancel());
	}
	
	private void OnBuyEnergy(ShopItem a_EnergyItem)
	{
		DateTime buyTime = Player.Get().NowUTC;
		
		// Non-coin items are rejected first; a null item then only logs an error and stops.
		if (a_EnergyItem != null && a_EnergyItem.CurrencyType != ShopItem.ECURRENCYTYPE.Coins)
		{
			Debug.LogError("MissionLoadFlowController.OnBuyEnergy(): Energy is supposed to be buyable only with Coins!");
			return;
		}

		if (a_EnergyItem == null)
		{
			Debug.LogError("Unable to find shop entry for energy item");
		}
		else if (!a_EnergyItem.IsNewTimeEqualOrCheaper(m_DisplayTime, buyTime, ShopItem.ECURRENCYTYPE.None))
		{
			// If the price rose since the popup opened, confirming reopens the energy screen with
			// a new display time.
			m_EnergyCostIncreasedPopup.ActivateWithTitle(EnergyCostIncreasedTitleLabel, EnergyCostIncreasedLabel, "Button_OK", GoToEnergyScreen);
		}
		else 
		{
			if (m_BaseUpdateProvider != null)
			{
				m_BaseUpdateProvider(delegate
				{
					m_BaseUpdateProvider = null;
					
					BuyEnergyAndStartMission(buyTime, a_EnergyItem);
				});
			}
			else
			{
				BuyEnergyAndStartMission(buyTime, a_EnergyItem);	
			}
		}
	}

	private void CheckBaseUpdatesAndStartMission()
	{
		// Event and cost are read again because this can run after a popup; if energy no longer
		// covers the cost, control goes back to PlayMission.
		m_SpecialEvent = Player.GetCurrentSpecialEvent();
		int missionFuelCost = GetMissionEnergyCost();
		
		if (missionFuelCost > Player.Get().Energy)
		{
			PlayMission();
		}
		else
		{
			// The loading screen is shown before waiting on any base update.
			LoadingScreen.Show(GetLoadingScreenTipsType());
			
			if (m_BaseUpdateProvider != null)
			{
				m_BaseUpdateProvider(delegate
				                     {
					m_BaseUpdateProvider = null;
					StartMission();
				});
			}
			else
			{
				StartMission();
			}
		}
	}
	
	private void BuyEnergyAndStartMission(DateTime a_BuyTime, ShopItem a_EnergyItem)
	{
		int cost;
		// Coin price at the buy time; too few coins completes this funnel and opens the hard
		// currency popup with the upsell funnel.
		a_EnergyItem.GetCost(a_BuyTime, ShopItem.ECURRENCYTYPE.Coins, out cost);
		
		if (cost > Player.Get().Coins)
		{
			m_PurchaseFunnel.MarkCompleted();
			UICommon.ShowBuyHardCurrencyPopup(m_UpsellFunnel, PopupManager.Get().BuyHCPopup);
		}
		else
		{
			PopupManager.Get().ShowWaitingScreen();
			
			Player.Get().RequestItemPurchase(a_BuyTime, ShopItem.ECURRENCYTYPE.Coins, a_EnergyItem,
				(List<ItemContent> items, List<ChallengeProgress> a_NewlyCompletedChallenges) =>
				{
					m_PurchaseFunnel.TrackStep(AnalyticsPurchaseFunnel.EStep.Complete_Purchase);
					
					m_EnergyPopup.Deactivate();
					
					PopupManager.Get().HideWaitingScreen();
					
					// After the challenge popups, PlayMission runs again with the bought energy;
					// choosing a challenge opens the challenges screen instead.
					Popups.ShowChallengeCompletePopups(a_NewlyCompletedChallenges, AbortLoadingAndGoToChallengesScreen, PlayMission);
				},
				(ServerAPI.EErrorCode reason) =>
				{
					m_PurchaseFunnel.MarkCancel();
					PopupManager.Get().HideWaitingScreen();
				}
			);
		}
	}
	
	private void AbortLoadingAndGoToChallengesScreen(ChallengeProgress a_Challenge)
	{
		MenuBase.GetInstance().GetScreen<ChallengesScreen>().OpenChallengesScreen(a_Challenge);
	}
}
