/*
 * Lets the player pick one unit and sell it after confirmation. ShopScreen supplies, through
 * PrepareShowSellPage, the callback that opens unit selection and the provider that performs the
 * sale; both must be set before the select or sell buttons are clicked. The chosen slot is kept in
 * m_SellUnitSlotID, where -1 means none. The sell button is enabled only while a unit is shown,
 * and opening, closing or finishing a sale clears the selection.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A page within the shop screen for selling units
/// </summary>
public class ShopSellPage : UITabPage
{
	public delegate void ChooseSellUnitDelegate( int a_UnitSlotID, System.Action<int, AvailableUnit> a_SelectCallback );

	private const string m_SellConfirmationTitleLabel = "Label_SellConfirmation_Title";
	private const string m_SellConfirmationLabel = "Label_SellConfirmation";
	private const string m_OkButton = "Button_OK";
	private const string m_CancelButton = "Button_Cancel";

	// Components
	[SerializeField]
	private UnitInfo m_SellUnitInfo;

	[SerializeField]
	private GameObject m_SellButton;

	// Variables
	private ChooseSellUnitDelegate m_ChooseSellUnitCallback;
	private ShopScreen.SellUnitProvider m_SellUnitProvider;
	/// <summary>
	/// The value -1 means no unit is chosen; it is also passed to the chooser as the initial slot.
	/// </summary>
	private int m_SellUnitSlotID = -1;

	// Properties
	private OkCancelPopup ConfirmationPopup	{ get { return PopupManager.Get().OkCancelPopup; } }


	private void Awake()
	{
		UIEventListener.Get(m_SellButton).onClick += (GameObject button) => OnSellButtonClicked();
		UIEventListener.Get(m_SellUnitInfo.GetButton()).onClick += (GameObject button) => OnSelectSellUnitButtonClicked();

		ClearUnit();
	}


	protected override void OnOpened()
	{
		ClearUnit();
	}


	protected override void OnClosed()
	{
		ClearUnit();
	}


	public void PrepareShowSellPage(ChooseSellUnitDelegate a_ChooseSellUnitCallback, ShopScreen.SellUnitProvider a_SellUnitProvider)
	{
		m_ChooseSellUnitCallback = a_ChooseSellUnitCallback;
		m_SellUnitProvider = a_SellUnitProvider;
	}


	private void ClearUnit()
	{
		m_SellUnitSlotID = -1;
		m_SellUnitInfo.ClearUnit();
		m_SellUnitInfo.UnitSellInfo.HideSellInfo();
		UICommon.SetButtonEnabled( m_SellButton, false );
	}

	private void SetUnit( AvailableUnit a_SelectedUnit )
	{
		m_SellUnitInfo.SetUnit( a_SelectedUnit );
		m_SellUnitInfo.UnitSellInfo.SetSellPrice( a_SelectedUnit.SellValue, true );

		m_SellUnitInfo.PlayHighlightAnimation();
	}

	private void OnSelectSellUnitButtonClicked()
	{
		m_ChooseSellUnitCallback.Invoke(m_SellUnitSlotID, OnUnitChosen);
	}

	private void OnUnitChosen( int a_SelectedUnitSlotID, AvailableUnit a_SelectedUnit )
	{
		m_SellUnitSlotID = a_SelectedUnitSlotID;
		// A negative slot from the selection clears the page instead of showing a unit.
		if( m_SellUnitSlotID >= 0 )
		{
			SetUnit( a_SelectedUnit );
		}
		else
		{
			ClearUnit();
		}

		UICommon.SetButtonEnabled( m_SellButton, m_SellUnitInfo.HasUnitSet );
	}

	private void OnSellButtonClicked()
	{
		// The slot is read when the player confirms, not when the popup opens.
		ConfirmationPopup.ActivateWithTitle( m_SellConfirmationTitleLabel, m_SellConfirmationLabel, m_OkButton, m_CancelButton, () => SellUnit( m_SellUnitSlotID ) );
	}

	private void SellUnit( int a_UnitSlotID )
	{
		// The waiting screen stays up until the provider calls back; the callback hides it, clears
		// the selection, then shows any newly completed challenges.
		PopupManager.Get().ShowWaitingScreen();
		m_SellUnitProvider.Invoke( a_UnitSlotID, (List<ChallengeProgress> a_NewlyCompletedChallenges) =>
		{
			PopupManager.Get().HideWaitingScreen();
			ClearUnit();
			Popups.ShowChallengeCompletePopups( a_NewlyCompletedChallenges, null, null );
		} );
	}
}
