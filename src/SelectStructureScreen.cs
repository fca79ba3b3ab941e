/*
 * Fills a row of structure slots with build options for one district and reports the player's pick
 * back to the caller. ChooseStructure stores the chosen-callback and a confirmation hook, opens a
 * purchase funnel, and wires each slot's click to StructureSelected with that slot's definition
 * and shortfall. StructureSelected either confirms at once or goes through the hard-currency spend
 * popup, and both paths end in ConfirmSelectedStructure. That method leaves the screen, invokes
 * the callback, and clears the stored callbacks and funnel; BackPressed clears the same state
 * without a pick.
 */
using System;
using UnityEngine;

public class SelectStructureScreen : ScreenBase
{
	public struct SelectableStructure
	{
		public GameData.EStructureType m_StructureType;
		public string m_LocalizationID;

		public SelectableStructure(GameData.EStructureType a_StructureType, string a_LocalizationID)
		{
			m_StructureType = a_StructureType;
			m_LocalizationID = a_LocalizationID;
		}
	}

	public delegate StructureInfo.EStructurePlacementState CanSelectStructure(GameData.EStructureType a_StructureType, DistrictData a_DistrictData);

	private SpendHCPopup SpendHCPopup { get { return PopupManager.Get().ConfirmSpendHCPopup; } }
	private BuyHCPopup BuyHCPopup { get { return PopupManager.Get().BuyHCPopup; } }
	private OkCancelPopup NotEnoughCapacityPopup { get { return PopupManager.Get().OkPopup; } }

	private const int s_NewStructureLevel = 1;
	[SerializeField] private string m_NotEnoughCapacityTitleLabel = "Label_District_CannotUnlock_NoCapacity_Title";
	[SerializeField] private string m_NotEnoughCapacityMessageLabel = "Label_District_CannotUnlock_NoCapacity";
	[SerializeField] private string m_NotEnoughCapacityOKLabel;

	[SerializeField] private StructureInfo[] m_StructureInfos;

	/// <summary>
	/// Receives the action that completes the selection, so a caller can show its own prompt and
	/// run that action only on approval; DefaultConfirmation runs it at once.
	/// </summary>
	private Action<Action> m_ConfirmationCallback;
	private Action<GameData.EStructureType, AnalyticsPurchaseFunnel> OnStructureChosen;

	private readonly AnalyticsPurchaseFunnelHelper m_PurchaseFunnel = new AnalyticsPurchaseFunnelHelper(AnalyticsPurchaseFunnel.ESource.Build_Structure);

	private void StructureSelected(GameData.StructureDefinition a_Definition, int a_MissingCredits, int a_District)
	{
		// A shortfall of zero or less means no spend popup is needed, so confirmation runs
		// directly and no funnel is passed on.
		if(a_MissingCredits <= 0)
		{
			m_ConfirmationCallback(() => ConfirmSelectedStructure(a_Definition.m_StructureType, false));
		}
		else
		{
			m_PurchaseFunnel.Funnel.SetItemID("steel", a_MissingCredits);
			m_PurchaseFunnel.Funnel.TrackStep(AnalyticsPurchaseFunnel.EStep.Try_Spend);

			SpendHCPopup.SetIcon(a_Definition.m_Icon);
			// Accepting confirms with funnel tracking, the second action shows the no-capacity
			// popup with the serialized labels, and cancelling closes the funnel.
			UICommon.ShowSpendHardCurrencyPopup(
				m_PurchaseFunnel.Funnel,
				SpendHCPopup, BuyHCPopup,
				a_Definition.GetCostForDistrict(a_District),
				() => { m_ConfirmationCallback(() => ConfirmSelectedStructure(a_Definition.m_StructureType, true)); },
				() => { NotEnoughCapacityPopup.ActivateWithTitle(m_NotEnoughCapacityTitleLabel, m_NotEnoughCapacityMessageLabel, m_NotEnoughCapacityOKLabel, null); },
				() => { m_PurchaseFunnel.CancelFunnel(); },
				true
			);
		}
	}

	private void ConfirmSelectedStructure(GameData.EStructureType a_StructureType, bool a_TrackCompletePurchase)
	{
		OwnerMenu.GoToPreviousScreen();

		if(OnStructureChosen != null)
		{
			// The callback gets the funnel only on the hard-currency path, so it can record the
			// completed purchase; otherwise it gets null.
			OnStructureChosen(a_StructureType, a_TrackCompletePurchase ? m_PurchaseFunnel.Funnel : null);
		}

		OnStructureChosen = null;
		m_ConfirmationCallback = null;
		m_PurchaseFunnel.ClearFunnel();
	}

	public override void BackPressed()
	{
		OwnerMenu.GoToPreviousScreen();

		OnStructureChosen = null;
		m_ConfirmationCallback = null;
		m_PurchaseFunnel.ClearFunnel();
	}

	private void DefaultConfirmation(Action a_Confirmed)
	{
		a_Confirmed();
	}

	public void ChooseStructure(DistrictData a_DistrictData, SelectableStructure[] a_SelectableStructures, CanSelectStructure a_CanSelectStructure,
								Action<GameData.EStructureType, AnalyticsPurchaseFunnel> a_StructureChosenAction,
								Action<Action> a_ConfirmationCallback = null)
	{
		OnStructureChosen = a_StructureChosenAction;
		m_ConfirmationCallback = a_ConfirmationCallback ?? DefaultConfirmation;

		m_PurchaseFunnel.CreateFunnel();
		// Options are read by the slot index, so a_SelectableStructures needs at least as many
		// entries as m_StructureInfos.
		int structureInfoCount = m_StructureInfos.Length;
		int targetDistrict = a_DistrictData.m_DistrictID;

		for(int i = 0; i < structureInfoCount; ++i)
		{
			var structureInfo = m_StructureInfos[i];
			var selectableStructure = a_SelectableStructures[i];

			var structType = selectableStructure.m_StructureType;

			GameData.StructureDefinition definition;
			GameData.FindValidStructureDefinition(structType, s_NewStructureLevel, out definition);
			int cost = definition.GetCostForDistrict(targetDistrict);

			int hardCost;
			int softCost;
			int missingCredits;
			// missingCredits comes from the player's credits and coins at this moment and later
			// decides whether the spend popup appears.
			CurrencyHelpers.CalculatePaymentCurrency(Player.Get().Credits, Player.Get().Coins, cost, out hardCost, out softCost, out missingCredits);

			StructureInfo.ESoftCurrencyStatus softCurrencyStatus = Player.Get().CanAffordWithCredits(cost) ? StructureInfo.ESoftCurrencyStatus.EnoughSoftCurrency : StructureInfo.ESoftCurrencyStatus.InsufficientSoftCurrency;
			structureInfo.SetStructure(definition, targetDistrict, softCurrencyStatus);
			var placementState = a_CanSelectStructure(structType, a_DistrictData);
			structureInfo.SetAvailable(placementState, definition.m_UnlockRank);

			// definition and missingCredits are declared inside the loop body, so each lambda
			// captures its own slot's values; the shortfall is not recomputed on click.
			structureInfo.GetColliderEventListener().onClick = (selectedStructure) => { StructureSelected(definition, missingCredits, targetDistrict); };
		}

		m_PurchaseFunnel.VerifyFunnelCreated();
	}
}
