/*
 * Lets the player evolve a base unit by consuming a second unit with the same unit ID, previews
 * the resulting unit, and charges credits for it, going through a coin-spend popup when
 * CalculatePaymentCurrency reports coins needed. OpenEvolutionScreen stores the roster and the
 * evolve callback. SetBaseUnit and SetMaterialUnit then each refresh the clear and auto-fill
 * buttons and rebuild the preview held in m_TargetExampleUnit, and UpdateEvolutionScreen pushes
 * that state into the widgets. Evolving goes from a confirmation popup to the external callback,
 * then to EvolutionAnimation and the result popup. After that the screen either resets for another
 * evolution or goes back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EvolutionScreen : ScreenBase
{
	[SerializeField]
	string m_ConfirmationTitleLabel = "Label_ConfirmEvolution_Title";
	[SerializeField]
	string m_ConfirmationLabel = "Label_ConfirmEvolution";
	[SerializeField]
	string m_ConfirmationOkLabel = "Button_OK";
	[SerializeField]
	string m_ConfirmationCancelLabel = "Button_Cancel";
	[SerializeField]
	string m_EvolutionResultTitleLabel = "Label_EvolutionResultTitle";

	[SerializeField]
	string m_UnitIsBaseUnitLabel = "Label_UnitIsBaseEvolveUnit";
	[SerializeField]
	string m_UnitIsSelectedLabel = "Label_UnitIsSelectedUnit";

	[SerializeField]
	UnitInfo m_BaseUnitInfo;
	[SerializeField]
	UILabel m_BaseDefenseBonus;
	[SerializeField]
	UILabel m_BaseAttackBonus;
	[SerializeField]
	GameObject m_BaseUnitBonusStats;
	[SerializeField]
	Animation m_BaseUnitAnim;

	[SerializeField]
	UnitInfo m_MaterialUnitInfo;
	[SerializeField]
	UILabel m_MaterialDefenseBonus;
	[SerializeField]
	UILabel m_MaterialAttackBonus;
	[SerializeField]
	GameObject m_MaterialUnitClearButton;
	[SerializeField]
	GameObject m_MaterialUnitAutoFillButton;
	[SerializeField]
	GameObject m_MaterialBonusStats;
	[SerializeField]
	Animation m_MaterialUnitAnim;

	[SerializeField]
	string m_NoEvolutionMaterialLabelTitle = "Label_NoEvolutionMaterialTitle";
	[SerializeField]
	string m_NoEvolutionMaterialMessageLabel = "Label_NoEvolutionMaterial";
	[SerializeField]
	string m_EvolutionMaterialIsInHQTitle = "Label_EvolutionMaterialIsInHQTitle";
	[SerializeField]
	string m_EvolutionMaterialIsInHQMessageLabel = "Label_EvolutionMaterialIsInHQ";

	[SerializeField]
	UnitInfo m_TargetUnitInfo;
	[SerializeField]
	Animation m_TargetUnitAnim;

	[SerializeField]
	GameObject[] m_RarityBackground;


	[SerializeField]
	GameObject m_EvolveButton_SoftCurrency;
	[SerializeField]
	UILabel m_EvolveCostLabel_SoftCurrency;
	[SerializeField]
	GameObject m_EvolveCostIcon_SoftCurrency;

	[SerializeField]
	Animation[] m_BaseUnitEvolveAnimations;
	[SerializeField]
	UITweenTargetColor[] m_EvolutionTweenColors;
	[SerializeField]
	float m_TweenColorDelay = 1f;
	[SerializeField]
	float m_PopupDelay = 2f;
	[SerializeField]
	float m_TargetUnitHighlightDelay = 1f;

	[SerializeField]
	string m_EvolveAudioName;

	AvailableUnit m_BaseUnit;
	AvailableUnit m_MaterialUnit;
	AvailableUnit m_TargetExampleUnit;
	AvailableUnit[] m_AvailableUnits;

	EvolveUnitDelegate m_OnEvolveCallback;
	bool m_ScreenOpenedFromBase = true;

	/// <summary>
	/// Purchase analytics for coin payments: the funnel is created on the first showing after
	/// opening, tracks Try_Spend and Complete_Purchase, is cancelled when the spend popup is
	/// cancelled, and is cleared on leaving.
	/// </summary>
	readonly AnalyticsPurchaseFunnelHelper m_PurchaseFunnel = new AnalyticsPurchaseFunnelHelper(AnalyticsPurchaseFunnel.ESource.Evolution);

	/// <summary>
	/// These popups are fetched from PopupManager on every access rather than cached.
	/// </summary>
	OkCancelPopup ConfirmEvolutionPopup { get { return PopupManager.Get().OkCancelPopup; } }
	SpendHCPopup ConfirmEvolutionCoinsPopup { get { return PopupManager.Get().ConfirmSpendHCPopup; } }
	BuyHCPopup BuyHCPopup { get { return PopupManager.Get().BuyHCPopup; } }

	/// <summary>
	/// Clicks are wired once here. The initial SetBaseUnit(null) and SetMaterialUnit(-1) leave no
	/// preview unit and hide both material buttons, and the -1 path never indexes m_AvailableUnits,
	/// so it works before any roster is set.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();

		UIEventListener.Get(m_EvolveButton_SoftCurrency).onClick += OnEvolveClicked;
		UIEventListener.Get(m_MaterialUnitInfo.GetButton()).onClick += (a_Button) =>
		{
			OnMaterialUnitClicked();
		};
		UIEventListener.Get(m_MaterialUnitClearButton).onClick += (a_Button) =>
		{
			OnMaterialUnitClearClicked();
		};
		UIEventListener.Get(m_MaterialUnitAutoFillButton).onClick += (a_Button) =>
		{
			OnMaterialUnitAutoFillClicked();
		};

		m_BaseUnitInfo.HideButtonWhenNoUnitSet = true;
		m_TargetUnitInfo.HideButtonWhenNoUnitSet = true;

		SetBaseUnit(null);
		SetMaterialUnit(-1);
	}

	public void OpenEvolutionScreen(AvailableUnit a_Unit, AvailableUnit[] a_AvailableUnits, EvolveUnitDelegate a_OnEvolveCallback)
	{
		m_AvailableUnits = a_AvailableUnits;
		m_OnEvolveCallback = a_OnEvolveCallback;

		// The material is cleared before the new base is set, so the preview built for the new
		// base is the generic example, not one evolved with a material left over from a previous
		// opening.
		SetMaterialUnit(-1);
		SetBaseUnit(a_Unit);

		SetUnitInfoUnit(m_TargetUnitInfo, m_TargetExampleUnit);
		m_TargetUnitInfo.SetEvolutionTargetStats(m_BaseUnit, m_TargetExampleUnit, true);

		// Makes the next OnShown play the base intro and create the funnel once; later showings,
		// such as returning from the selection screen, skip that.
		m_ScreenOpenedFromBase = true;
	}

	/// <summary>
	/// Runs on every showing, including the return from SelectUnitScreen. A chosen material gets
	/// its highlight and the target animation, while the base intro plays only on the first showing
	/// after OpenEvolutionScreen.
	/// </summary>
	protected override void OnShown()
	{
		UpdateEvolutionScreen();

		if (m_MaterialUnit == null)
		{
			if (m_ScreenOpenedFromBase)
			{
				m_PurchaseFunnel.CreateFunnel();

				m_BaseUnitAnim.Play();
				m_BaseUnitInfo.PlayHighlightAnimation();
				StartCoroutine(TargetUnitAnimation(m_TargetUnitHighlightDelay));

				m_ScreenOpenedFromBase = false;
			}
		}
		else
		{
			m_MaterialUnitAnim.Play();
			m_MaterialUnitInfo.PlayHighlightAnimation();
			StartCoroutine(TargetUnitAnimation(m_TargetUnitHighlightDelay));
		}

		m_PurchaseFunnel.VerifyFunnelCreated();
	}

	void SetBaseUnit(AvailableUnit a_BaseUnit)
	{
		m_BaseUnit = a_BaseUnit;
		
		UpdateClearAutoFillButton();
		UpdateEvolveTargetExample();
	}

	/// <summary>
	/// The slot ID is used directly as an index into m_AvailableUnits, and any negative value
	/// clears the material.
	/// </summary>
	void SetMaterialUnit(int a_UnitSlotID)
	{
		m_MaterialUnit = a_UnitSlotID >= 0 ? m_AvailableUnits[a_UnitSlotID] : null;
		
		UpdateClearAutoFillButton();
		UpdateEvolveTargetExample();
	}

	/// <summary>
	/// Clear appears only with a material chosen, and auto-fill only without one. Neither shows
	/// when there is no base or the base can't evolve.
	/// </summary>
	void UpdateClearAutoFillButton()
	{
		bool materialPresent = m_MaterialUnit != null;
		bool isEvolveScreen = m_BaseUnit != null && FusionFunctions.CanEvolveUnit(m_BaseUnit);

		m_MaterialUnitClearButton.SetActive(materialPresent && isEvolveScreen);
		m_MaterialUnitAutoFillButton.SetActive(!materialPresent && isEvolveScreen);
	}
	
	/// <summary>
	/// The selection screen lists only units sharing the base's unit ID, marks base and current
	/// material unavailable, and reports the choice to OnMaterialUnitChosen.
	/// </summary>
	void OnMaterialUnitClicked()
	{
		// Check if there are valid material units to bring up selection screen
		if (DoEvolutionMaterialUnitsExist())
		{
			SelectUnitScreen selectScreen = OwnerMenu.GetScreen<SelectUnitScreen>();
			selectScreen.OpenSelectUnitScreen(m_AvailableUnits, m_BaseUnit.m_SlotID, OnMaterialUnitChosen, GetEvolutionAvailabilityState,
				string.Empty, SelectUnitScreen.ESortingType.AscendingRarityAndLevel,
				a_ShowFilterDelegate: HasBaseUnitID);
			OwnerMenu.GoToScreen(selectScreen);
		}
		else
		{
			PopupManager.Get().OkPopup.ActivateWithTitle(m_NoEvolutionMaterialLabelTitle, m_NoEvolutionMaterialMessageLabel, m_ConfirmationOkLabel, null);
		}
	}

	private bool HasBaseUnitID(AvailableUnit a_Unit)
	{
		return a_Unit.m_UnitDefinition.m_UnitID == m_BaseUnit.m_UnitDefinition.m_UnitID;
	}

	/// <summary>
	/// Only checks that another non-null unit with the same unit ID exists. Availability is not
	/// checked, so a unit the selection screen later marks unavailable still counts here.
	/// </summary>
	bool DoEvolutionMaterialUnitsExist()
	{
		foreach (AvailableUnit au in m_AvailableUnits)
		{
			if (au != null && HasBaseUnitID(au) && au != m_BaseUnit)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// The base and the current material are rejected with their own reason labels before the
	/// standard availability rules are asked.
	/// </summary>
	UnitAvailabilityState.EState GetEvolutionAvailabilityState(AvailableUnit a_AvailableUnit, out string a_Reason)
	{
		if (a_AvailableUnit == m_BaseUnit)
		{
			a_Reason = m_UnitIsBaseUnitLabel;
			return UnitAvailabilityState.EState.NOT_AVAILABLE;
		}
		if (a_AvailableUnit == m_MaterialUnit)
		{
			a_Reason = m_UnitIsSelectedLabel;
			return UnitAvailabilityState.EState.NOT_AVAILABLE;
		}

		return UnitAvailabilityState.GetStandardUnitAvailability(a_AvailableUnit, out a_Reason);
	}

	void OnMaterialUnitChosen(int a_UnitSlotID)
	{
		SetMaterialUnit(a_UnitSlotID);
	}

	/// <summary>
	/// The target animation runs with no delay and with a_AfterClear set, so the preview refreshes
	/// without the highlight.
	/// </summary>
	void OnMaterialUnitClearClicked()
	{
		SetMaterialUnit(-1);
		UpdateEvolutionScreen();

		StartCoroutine(TargetUnitAnimation(0f, true));
	}

	/// <summary>
	/// Picks the highest-level available unit with the base's unit ID, and a tie keeps the first
	/// one found: levels 3, 7, 7 pick the first 7. The in-HQ popup appears only when no candidate
	/// is available but an unavailable one other than the base is in the attack squad.
	/// </summary>
	void OnMaterialUnitAutoFillClicked()
	{
		string reason;
		AvailableUnit bestUnit = null;
		bool isMaterialInHQ = false;

		foreach (AvailableUnit au in m_AvailableUnits)
		{
			if (au != null && HasBaseUnitID(au))
			{
				if (GetEvolutionAvailabilityState(au, out reason) != UnitAvailabilityState.EState.NOT_AVAILABLE)
				{
					if (bestUnit == null || au.Level > bestUnit.Level)
					{
						bestUnit = au;
					}
				}
				else if (au != m_BaseUnit && Player.Get().IsUnitInAttackSquad(au))
				{
					isMaterialInHQ = true;
				}
			}
		}

		if (bestUnit != null)
		{
			SetMaterialUnit(bestUnit.m_SlotID);
			UpdateEvolutionScreen();

			m_MaterialUnitAnim.Play();
			m_MaterialUnitInfo.PlayHighlightAnimation();
			StartCoroutine(TargetUnitAnimation(m_TargetUnitHighlightDelay));
		}
		else if (isMaterialInHQ)
		{
			// Inform player that material is in HQ
			PopupManager.Get().OkPopup.ActivateWithTitle(m_EvolutionMaterialIsInHQTitle, m_EvolutionMaterialIsInHQMessageLabel, m_ConfirmationOkLabel, null);
		}
		else
		{
			PopupManager.Get().OkPopup.ActivateWithTitle(m_NoEvolutionMaterialLabelTitle, m_NoEvolutionMaterialMessageLabel, m_ConfirmationOkLabel, null);
		}
	}

	void UpdateEvolutionScreen()
	{
		SetUnitInfoUnit(m_BaseUnitInfo, m_BaseUnit);
		SetUnitBonusLabels(m_BaseUnit, m_BaseDefenseBonus, m_BaseAttackBonus, m_BaseUnitBonusStats);

		SetUnitInfoUnit(m_MaterialUnitInfo, m_MaterialUnit);
		SetUnitBonusLabels(m_MaterialUnit, m_MaterialDefenseBonus, m_MaterialAttackBonus, m_MaterialBonusStats);

		UpdateEvolveAndCostButton();

		// The material slot is clickable only while the base can evolve.
		UICommon.SetButtonEnabled(m_MaterialUnitInfo.GetButton(), FusionFunctions.CanEvolveUnit(m_BaseUnit));
	}

	/// <summary>
	/// The stats parent is hidden when there is no unit, and the attack and defense labels are
	/// filled only when there is one.
	/// </summary>
	void SetUnitBonusLabels(AvailableUnit a_Unit, UILabel a_DefenseLabel, UILabel a_AttackLabel, GameObject a_StatsParent)
	{
		a_StatsParent.SetActive(a_Unit != null);

		if (a_Unit != null)
		{
			a_AttackLabel.localize.ReplacekeyWithString("Replace_DiffAttack", a_Unit.UIEvolutionAttackOffsetBonus.ToString());
			a_DefenseLabel.localize.ReplacekeyWithString("Replace_DiffDefense", a_Unit.UIEvolutionDefenseOffsetBonus.ToString());

			UICommon.UpdateColor(a_DefenseLabel, ElementStyle.StatsFeedForwardColor, true);
			UICommon.UpdateColor(a_AttackLabel, ElementStyle.StatsFeedForwardColor, true);
		}
	}

	void SetUnitInfoUnit(UnitInfo a_UnitInfo, AvailableUnit a_Unit)
	{
		if (a_Unit != null)
		{
			a_UnitInfo.SetUnit(a_Unit);
		}
		else
		{
			a_UnitInfo.ClearUnit();
		}
	}

	/// <summary>
	/// The preview is checked only after the delay, since it may have become null meanwhile. It
	/// then refreshes the target stats with false, unlike the true used on opening, and highlights
	/// only when no material is chosen and this isn't the post-clear run.
	/// </summary>
	IEnumerator TargetUnitAnimation(float a_Delay, bool a_AfterClear = false)
	{
		yield return new WaitForSeconds(a_Delay);
		if (m_TargetExampleUnit != null)
		{
			m_TargetUnitInfo.SetEvolutionTargetStats(m_BaseUnit, m_TargetExampleUnit, false);
			
			m_TargetUnitAnim.Play();

			if (m_MaterialUnit == null && !a_AfterClear)
			{
				m_TargetUnitInfo.PlayHighlightAnimation();
			}
		}
	}

	/// <summary>
	/// The cost is 0 when the base can't evolve. N0 adds group separators, for example 12500
	/// becomes "12,500" in an English culture. The label is coloured whenever credits alone can't
	/// cover the cost. The guide check runs on every refresh until that guide is completed.
	/// </summary>
	void UpdateEvolveAndCostButton()
	{
		bool canEvolve = FusionFunctions.CanEvolveUnit(m_BaseUnit);
		int evolutionCost = canEvolve ? FusionFunctions.GetEvolutionCreditsCost(m_BaseUnit) : 0;

		m_EvolveCostLabel_SoftCurrency.localize.ReplacekeyWithString("Replace_EvolutionCostSoft", evolutionCost.ToString("N0"));
		
		UICommon.SetButtonEnabled(m_EvolveButton_SoftCurrency, canEvolve && m_MaterialUnit != null);
		UICommon.UpdateColor(m_EvolveCostLabel_SoftCurrency, ElementStyle.NotEnoughCreditsColor, !Player.Get().CanAffordWithCredits(evolutionCost));

		// Trigger the evolution guide if it has not been completed yet
		if (TutorialUtils.AreGuidesEnabled() && !Player.Get().IsGuideCompleted(Player.EGuides.Evolution))
		{
			TutorialUtils.TriggerGuide(Player.EGuides.Evolution);
		}
	}

	/// <summary>
	/// When coinsNeeded is positive, the hard-currency popup gets the full evolution cost and
	/// confirms with true so the completed purchase is tracked. Otherwise a plain OK/Cancel popup
	/// confirms with false.
	/// </summary>
	void OnEvolveClicked(GameObject a_Button)
	{
		int evolutionCost = FusionFunctions.GetEvolutionCreditsCost(m_BaseUnit);

		int creditsToSpend, coinsToSpend, coinsNeeded;
		CurrencyHelpers.CalculatePaymentCurrency(Player.Get().Credits, Player.Get().Coins, evolutionCost, out creditsToSpend, out coinsToSpend, out coinsNeeded);

		if (coinsNeeded > 0)
		{
			m_PurchaseFunnel.Funnel.SetItemID("steel", coinsNeeded, null);
			m_PurchaseFunnel.Funnel.TrackStep(AnalyticsPurchaseFunnel.EStep.Try_Spend);

			ConfirmEvolutionCoinsPopup.SetIcon(m_TargetExampleUnit.m_UnitDefinition.m_Icon);
			UICommon.ShowSpendHardCurrencyPopup(
				m_PurchaseFunnel.Funnel,
				ConfirmEvolutionCoinsPopup,
				BuyHCPopup,
				evolutionCost,
				() => OnEvolutionConfirmed(true),
				null,
				() => m_PurchaseFunnel.CancelFunnel(),
				true);
		}
		else
		{
			ConfirmEvolutionPopup.ActivateWithTitle(m_ConfirmationTitleLabel, m_ConfirmationLabel, m_ConfirmationOkLabel, m_ConfirmationCancelLabel, () => OnEvolutionConfirmed(false), null, true);
		}
	}

	/// <summary>
	/// The waiting screen stays up until the callback passed to m_OnEvolveCallback calls
	/// OnEvolutionProcessed. The material slot is read here, and the evolve button is only enabled
	/// while a material is set.
	/// </summary>
	void OnEvolutionConfirmed(bool a_TrackCompletePurchase)
	{
		PopupManager.Get().ShowWaitingScreen();

		m_OnEvolveCallback.Invoke(m_BaseUnit.m_SlotID, m_MaterialUnit.m_SlotID,
			(List<ChallengeProgress> a_NewlyCompletedChallenges) => OnEvolutionProcessed(a_TrackCompletePurchase, a_NewlyCompletedChallenges));
	}

	/// <summary>
	/// Complete_Purchase is tracked only on the coin path and only when ResetFunnelIfNeeded returns
	/// false. The info bar is refreshed to show the new currency values.
	/// </summary>
	void OnEvolutionProcessed(bool a_TrackCompletePurchase, List<ChallengeProgress> a_NewlyCompletedChallenges)
	{
		PopupManager.Get().HideWaitingScreen();

		if (a_TrackCompletePurchase && !m_PurchaseFunnel.ResetFunnelIfNeeded())
		{
			m_PurchaseFunnel.Funnel.TrackStep(AnalyticsPurchaseFunnel.EStep.Complete_Purchase);
		}

		OwnerMenu.PlayerInfoBar.SetValuesFromPlayer(false);

		StartCoroutine(EvolutionAnimation(a_NewlyCompletedChallenges));
	}

	/// <summary>
	/// The invisible waiting screen blocks input during the effects. The second wait is the
	/// remainder, so the result popup opens m_PopupDelay after the start: with the defaults 1 and 2
	/// that is 1s, then 1s. The popup shows the preview unit built before evolving.
	/// </summary>
	IEnumerator EvolutionAnimation(List<ChallengeProgress> a_NewlyCompletedChallenges)
	{
		PopupManager.Get().ShowInvisibleWaitingScreen();

		AudioController.Play(m_EvolveAudioName);

		foreach (Animation anim in m_BaseUnitEvolveAnimations)
		{
			anim.Play();
		}

		yield return new WaitForSeconds(m_TweenColorDelay);

		foreach (UITweenTargetColor tweener in m_EvolutionTweenColors)
		{
			tweener.Play(true);
		}

		yield return new WaitForSeconds(m_PopupDelay - m_TweenColorDelay);

		PopupManager.Get().HideInvisibleWaitingScreen();

		PopupManager.Get().RewardPopup.Activate(m_TargetExampleUnit, m_EvolutionResultTitleLabel, true, () => OnEvolutionResultsOk(a_NewlyCompletedChallenges));
	}

	/// <summary>
	/// Re-reads the roster entry at the base's slot. If that unit can evolve again, the screen
	/// resets with a fresh preview; otherwise it goes back.
	/// </summary>
	void OnEvolutionResultsOk(List<ChallengeProgress> a_NewlyCompletedChallenges)
	{
		Popups.ShowChallengeCompletePopups(a_NewlyCompletedChallenges);

		int baseUnitSlotID = m_BaseUnit.m_SlotID;
		if (FusionFunctions.CanEvolveUnit(m_AvailableUnits[baseUnitSlotID]))
		{
			SetMaterialUnit(-1);
			SetBaseUnit(m_AvailableUnits[baseUnitSlotID]);

			SetUnitInfoUnit(m_TargetUnitInfo, m_TargetExampleUnit);
			UpdateEvolutionScreen();
		}
		else
		{
			BackPressed();
		}
	}

	/// <summary>
	/// Clearing the base also nulls the preview. The callback and funnel are dropped before
	/// returning to the previous screen.
	/// </summary>
	public override void BackPressed()
	{
		SetBaseUnit(null);
		m_OnEvolveCallback = null;
		m_PurchaseFunnel.ClearFunnel();

		OwnerMenu.GoToPreviousScreen();
	}

	/// <summary>
	/// The preview is a new AvailableUnit built from the base, either evolved with the chosen
	/// material or turned into a generic example. The rarity background follows it. With no base,
	/// or one that can't evolve, the preview is null and the background is left as it was.
	/// </summary>
	void UpdateEvolveTargetExample()
	{
		if (m_BaseUnit != null && FusionFunctions.CanEvolveUnit(m_BaseUnit))
		{
			m_TargetExampleUnit = new AvailableUnit(m_BaseUnit);

			if (m_MaterialUnit != null)
			{
				m_TargetExampleUnit.EvolveWith(m_MaterialUnit);
			}
			else
			{
				m_TargetExampleUnit.MakeEvolutionExample();
			}

			UpdateBackground(m_TargetExampleUnit.Rarity);
		}
		else
		{
			m_TargetExampleUnit = null;
		}
	}

	/// <summary>
	/// Index 0 is never touched. A rarity of 3 with five entries activates index 3 and hides 1, 2
	/// and 4, and a rarity outside 1 to Length-1 hides all of them from 1 up.
	/// </summary>
	void UpdateBackground(int a_Rarity)
	{
		for (int i = 1; i < m_RarityBackground.Length; ++i)
		{
			m_RarityBackground[i].SetActive(i == a_Rarity);
		}
	}

	/// <summary>
	/// The implementer gets both slot IDs and must invoke the action with the newly completed
	/// challenges to resume the screen's flow.
	/// </summary>
	public delegate void EvolveUnitDelegate(int a_BaseUnitSlotId, int a_MaterialUnitSlotId, Action<List<ChallengeProgress>> a_EvolutionProcessed);
}
