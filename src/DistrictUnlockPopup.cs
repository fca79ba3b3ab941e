using System;
using UnityEngine;

/// <summary>
/// Offer to unlock a district: shows its title, text, icon, cost and required rank. Unlock is refused below
/// the rank; credits the player lacks are made up with coins through the spend popup. In the tutorial the
/// player cannot back out.
/// </summary>
public class DistrictUnlockPopup : Popup
{
	[SerializeField]
	private UILabel m_TitleLabel;

	[SerializeField]
	private UILabel m_MessageLabel;

	[SerializeField]
	private UITexture m_Icon;

	/// <summary>Shows the cost through its "Replace_Credits" placeholder.</summary>
	[SerializeField]
	private UILabel m_CostLabel;

	/// <summary>Shown while the player's rank is below the district's; its label fills "Replace_PlayerRank".</summary>
	[SerializeField]
	private GameObject m_RankRequiredNode;

	[SerializeField]
	private UILabel m_RankRequiredLabel;

	[SerializeField]
	private GameObject m_UnlockButton;

	[SerializeField]
	private GameObject m_CancelButton;

	[SerializeField]
	private Animation m_PlopAnimation;

	private GameData.DistrictMetaData m_District;
	private Action<AnalyticsPurchaseFunnel> m_OnUnlock;
	private bool m_IsTutorial;

	protected override GameObject BackButton { get { return m_CancelButton; } }

	protected override void Awake()
	{
		UIEventListener.Get(m_UnlockButton).onClick += OnUnlockClicked;
		UIEventListener.Get(m_CancelButton).onClick += OnCancelClicked;
		base.Awake();
	}

	/// <summary>Offers district a_DistrictId; a_OnUnlock runs once the player has agreed and can pay.</summary>
	public void Activate(int a_DistrictId, Action<AnalyticsPurchaseFunnel> a_OnUnlock, bool a_IsTutorial)
	{
		m_District = Array.Find(GameData.DistrictsMetaData, (GameData.DistrictMetaData a_Data) => a_Data.m_DistrictID == a_DistrictId);
		m_OnUnlock = a_OnUnlock;
		m_IsTutorial = a_IsTutorial;

		Show();
		if (m_PlopAnimation != null)
		{
			m_PlopAnimation.Play();
		}

		m_TitleLabel.localize.key = m_District.m_UnlockTitle;
		m_MessageLabel.localize.key = m_District.m_UnlockLabel;
		UICommon.LoadAndSetTexture(m_Icon, m_District.m_UnlockIcon);
		m_CostLabel.localize.ReplacekeyWithString("Replace_Credits", m_District.m_Cost.ToString("N0"));

		bool rankReached = Player.Get().Rank >= m_District.m_UnlockRank;
		m_RankRequiredNode.SetActive(!rankReached);
		m_RankRequiredLabel.localize.ReplacekeyWithString("Replace_PlayerRank", m_District.m_UnlockRank.ToString());
		UICommon.SetButtonEnabled(m_UnlockButton, rankReached);
		UICommon.SetButtonEnabled(m_CancelButton, !a_IsTutorial);
	}

	public override void Deactivate()
	{
		base.Deactivate();
		m_OnUnlock = null;
	}

	protected override void OnBackPressed()
	{
		if (!m_IsTutorial)
		{
			Deactivate();
		}
	}

	private void OnCancelClicked(GameObject a_Button)
	{
		OnBackPressed();
	}

	private void OnUnlockClicked(GameObject a_Button)
	{
		// Copied first: Deactivate clears it.
		Action<AnalyticsPurchaseFunnel> onUnlock = m_OnUnlock;
		int cost = m_District.m_Cost;
		Deactivate();

		AnalyticsPurchaseFunnel funnel = new AnalyticsPurchaseFunnel(AnalyticsPurchaseFunnel.ESource.Unlock_District);
		int creditsToSpend, coinsToSpend, missingCredits;
		CurrencyHelpers.CalculatePaymentCurrency(Player.Get().Credits, Player.Get().Coins, cost, out creditsToSpend, out coinsToSpend, out missingCredits);
		if (missingCredits <= 0)
		{
			Utils.SafeCall(onUnlock, funnel);
			return;
		}

		funnel.SetItemID("steel", missingCredits);
		funnel.TrackStep(AnalyticsPurchaseFunnel.EStep.Try_Spend);
		PopupManager popupManager = PopupManager.Get();
		popupManager.ConfirmSpendHCPopup.SetDistrictUnlockIcon();
		UICommon.ShowSpendHardCurrencyPopup(funnel, popupManager.ConfirmSpendHCPopup, popupManager.BuyHCPopup, cost,
			() => Utils.SafeCall(onUnlock, funnel),
			null,
			funnel.MarkCancel,
			!m_IsTutorial);
	}
}
