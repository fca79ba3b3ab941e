/*
 * Shows the difference between a structure's current and next level and lets the player buy the
 * upgrade. SetUpgradeInfo must be called before the screen is shown. OnShown reads the stored
 * definitions, missing credits and district to fill both StructureInfo panels, one stat-difference
 * panel chosen by structure type, and the cost or rank requirement on the upgrade button. Clicking
 * upgrade either upgrades directly when no credits are missing or goes through the hard-currency
 * spend popup, with a purchase funnel tracking the attempt. Leaving by back or after upgrading
 * clears the stored info and the funnel.
 */
using System;
using UnityEngine;

public class UpgradeStructureScreen : ScreenBase
{
	[SerializeField]
	private GameObject m_UpgradeButton;

	[SerializeField]
	private UILabel m_UpgradeCostLabel;

	[SerializeField]
	private UISprite m_CostIcon;

	[SerializeField]
	private GameObject m_RankTooLowNode;

	[SerializeField]
	private UILabel m_RankRequiredLabel;

	[SerializeField]
	private string m_NotEnoughCapacityTitleLabel = "Label_Upgrade_NoCapacity_Title";

	[SerializeField]
	private string m_NotEnoughCapacityMessageLabel = "Label_Upgrade_NoCapacity";

	[SerializeField]
	private string m_NotEnoughCapacityForSiloMessageLabel = "Label_Upgrade_NoCapacity_Silo";

	[SerializeField]
	private string m_NotEnoughCapacityOKLabel = "Button_OK";

	[SerializeField]
	private StructureInfo m_BaseStructureInfo;

	[SerializeField]
	private StructureInfo m_TargetStructureInfo;

	[SerializeField]
	private GameObject m_DefenseAttackNode;

	[SerializeField]
	private UILabel m_DefenseAttackStatDefense;

	[SerializeField]
	private UILabel m_DefenseAttackStatAttack;

	[SerializeField]
	private GameObject m_DefenseOnlyNode;

	[SerializeField]
	private UILabel m_DefenseOnlyStatDefense;

	[SerializeField]
	private GameObject m_DefenseCapacityNode;

	[SerializeField]
	private UILabel m_DefenseCapacityStatCapacity;

	[SerializeField]
	private UILabel m_DefenseCapacityStatDefense;

	private GameData.StructureDefinition m_BaseDefinition;

	private GameData.StructureDefinition m_TargetDefinition;

	private int m_MissingCredits;

	private Action<AnalyticsPurchaseFunnel> m_UpgradeSelectedStructure;

	private int m_District;

	private bool m_DisplayingPopup;

	/// <summary>
	/// A single funnel helper: created on each show, cleared whenever the upgrade info is cleared,
	/// and cancelled if the spend popup is cancelled.
	/// </summary>
	private readonly AnalyticsPurchaseFunnelHelper m_PurchaseFunnel = new AnalyticsPurchaseFunnelHelper(AnalyticsPurchaseFunnel.ESource.Upgrade_Structure);

	private SpendHCPopup SpendHCPopup
	{
		get
		{
			return PopupManager.Get().ConfirmSpendHCPopup;
		}
	}

	private BuyHCPopup BuyHCPopup
	{
		get
		{
			return PopupManager.Get().BuyHCPopup;
		}
	}

	private OkCancelPopup NotEnoughCapacityPopup
	{
		get
		{
			return PopupManager.Get().OkPopup;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		UIEventListener.Get(m_UpgradeButton).onClick += OnUpgradeClicked;
	}

	protected override void OnShown()
	{
		// The funnel is created even when no upgrade info was set, and VerifyFunnelCreated runs at
		// the end either way.
		m_PurchaseFunnel.CreateFunnel();
		if (m_BaseDefinition != null && m_TargetDefinition != null)
		{
			if (m_BaseStructureInfo != null)
			{
				m_BaseStructureInfo.SetStructure(m_BaseDefinition, -1, StructureInfo.ESoftCurrencyStatus.DontCare);
			}
			if (m_TargetStructureInfo != null)
			{
				// Only the target panel can flag insufficient soft currency, and only when
				// m_MissingCredits is positive.
				m_TargetStructureInfo.SetStructure(m_TargetDefinition, -1, (m_MissingCredits <= 0) ? StructureInfo.ESoftCurrencyStatus.DontCare : StructureInfo.ESoftCurrencyStatus.InsufficientSoftCurrency);
			}
			// At most one of the three panels is shown; for UnitSlot all three stay hidden.
			bool showDefenseAttack = false;
			bool showDefenseOnly = false;
			bool showDefenseCapacity = false;
			// Each stat is shown as target minus base: hit points going from 500 to 650 show
			// GetUIDefenseValue(150).
			switch (m_BaseDefinition.m_StructureType)
			{
			case GameData.EStructureType.Silo:
				showDefenseCapacity = true;
				if (m_DefenseCapacityStatDefense != null)
				{
					m_DefenseCapacityStatDefense.localize.ReplacekeyWithString("Replace_DiffDefense", UICommon.GetUIDefenseValue(m_TargetDefinition.m_HitPoints - m_BaseDefinition.m_HitPoints).ToString());
				}
				if (m_DefenseCapacityStatCapacity != null)
				{
					// N0 adds group separators for the current culture, so a gain of 12000 can
					// show as 12,000.
					m_DefenseCapacityStatCapacity.localize.ReplacekeyWithString("Replace_DiffCapacity", (m_TargetDefinition.m_Capacity - m_BaseDefinition.m_Capacity).ToString("N0"));
				}
				break;
			// Roadblock and Turret fill the same two attack and defense labels.
			case GameData.EStructureType.Roadblock:
				showDefenseAttack = true;
				if (m_DefenseAttackStatAttack != null)
				{
					m_DefenseAttackStatAttack.localize.ReplacekeyWithString("Replace_DiffAttack", UICommon.GetUIAttackValue(m_TargetDefinition.m_Damage - m_BaseDefinition.m_Damage).ToString());
				}
				if (m_DefenseAttackStatDefense != null)
				{
					m_DefenseAttackStatDefense.localize.ReplacekeyWithString("Replace_DiffDefense", UICommon.GetUIDefenseValue(m_TargetDefinition.m_HitPoints - m_BaseDefinition.m_HitPoints).ToString());
				}
				break;
			case GameData.EStructureType.Turret:
				showDefenseAttack = true;
				if (m_DefenseAttackStatAttack != null)
				{
					m_DefenseAttackStatAttack.localize.ReplacekeyWithString("Replace_DiffAttack", UICommon.GetUIAttackValue(m_TargetDefinition.m_Damage - m_BaseDefinition.m_Damage).ToString());
				}
				if (m_DefenseAttackStatDefense != null)
				{
					m_DefenseAttackStatDefense.localize.ReplacekeyWithString("Replace_DiffDefense", UICommon.GetUIDefenseValue(m_TargetDefinition.m_HitPoints - m_BaseDefinition.m_HitPoints).ToString());
				}
				break;
			case GameData.EStructureType.Generator:
			case GameData.EStructureType.Wall:
				showDefenseOnly = true;
				if (m_DefenseOnlyStatDefense != null)
				{
					m_DefenseOnlyStatDefense.localize.ReplacekeyWithString("Replace_DiffDefense", UICommon.GetUIDefenseValue(m_TargetDefinition.m_HitPoints - m_BaseDefinition.m_HitPoints).ToString());
				}
				break;
			case GameData.EStructureType.UnitSlot:
				break;
			default:
				// Any other type logs an error and leaves all three panels hidden.
				Debug.LogError(string.Format("Unexpected structure type: '{0}'", m_BaseDefinition.m_StructureType));
				break;
			}
			if (m_DefenseAttackNode != null)
			{
				m_DefenseAttackNode.SetActive(showDefenseAttack);
			}
			if (m_DefenseOnlyNode != null)
			{
				m_DefenseOnlyNode.SetActive(showDefenseOnly);
			}
			if (m_DefenseCapacityNode != null)
			{
				m_DefenseCapacityNode.SetActive(showDefenseCapacity);
			}
			// The rank gate and cost update only when the button has a Button3D. On this path
			// m_RankTooLowNode, m_UpgradeCostLabel and m_RankRequiredLabel must be assigned.
			if (m_UpgradeButton != null)
			{
				Button3D button3D = m_UpgradeButton.GetComponent<Button3D>();
				if (button3D != null)
				{
					int unlockRank = m_TargetDefinition.m_UnlockRank;
					// Equal rank counts as high enough: unlock rank 5 with player rank 5 enables
					// the button.
					bool isRankHighEnough = unlockRank <= Player.Get().Rank;
					m_RankTooLowNode.gameObject.SetActive(!isRankHighEnough);
					UICommon.SetWidgetVisible(m_CostIcon, isRankHighEnough);
					UICommon.SetButtonEnabled(m_UpgradeButton, isRankHighEnough);
					if (isRankHighEnough)
					{
						// The cost depends on the district given to SetUpgradeInfo. The label
						// turns NotEnoughCreditsColor when the cost exceeds current credits, for
						// example a cost of 1200 against 1000 credits.
						int costForDistrict = m_TargetDefinition.GetCostForDistrict(m_District);
						UICommon.UpdateColor(m_UpgradeCostLabel, ElementStyle.NotEnoughCreditsColor, costForDistrict > Player.Get().Credits);
						m_UpgradeCostLabel.text = costForDistrict.ToString("N0");
					}
					else
					{
						// Below the unlock rank, the cost icon and cost text are hidden, the
						// button is disabled, and the required rank is shown in the warning color.
						m_RankRequiredLabel.localize.ReplacekeyWithString("Replace_RankRequired", unlockRank.ToString());
						UICommon.UpdateColor(m_RankRequiredLabel, ElementStyle.NotEnoughCreditsColor, true);
						m_UpgradeCostLabel.text = string.Empty;
					}
				}
			}
			// While guides are enabled, the upgrading guide triggers on each showing until the
			// player completes it.
			if (TutorialUtils.AreGuidesEnabled() && !Player.Get().IsGuideCompleted(Player.EGuides.StructureUpgrading))
			{
				TutorialUtils.TriggerGuide(Player.EGuides.StructureUpgrading);
			}
		}
		m_PurchaseFunnel.VerifyFunnelCreated();
	}

	/// <summary>
	/// Only stores state, which takes effect on the next OnShown and in the click handlers.
	/// ClearUpgradeInfo does not reset m_MissingCredits or m_District.
	/// </summary>
	public void SetUpgradeInfo(GameData.StructureDefinition a_BaseDefinition, GameData.StructureDefinition a_TargetDefinition, Action<AnalyticsPurchaseFunnel> a_UpgradeSelectedStructure, int a_MissingCredits, int a_District)
	{
		m_BaseDefinition = a_BaseDefinition;
		m_TargetDefinition = a_TargetDefinition;
		m_MissingCredits = a_MissingCredits;
		m_UpgradeSelectedStructure = a_UpgradeSelectedStructure;
		m_District = a_District;
	}

	private void ClearUpgradeInfo()
	{
		m_BaseDefinition = null;
		m_TargetDefinition = null;
		m_UpgradeSelectedStructure = null;
		m_PurchaseFunnel.ClearFunnel();
	}

	public override void BackPressed()
	{
		// Back is ignored while the spend popup is open, so the upgrade info is not cleared under
		// a pending popup callback.
		if (!m_DisplayingPopup)
		{
			ClearUpgradeInfo();
			base.OwnerMenu.GoToPreviousScreen();
		}
	}

	private void OnUpgradeClicked(GameObject a_Button)
	{
		// Zero or negative missing credits means credits cover the cost, so the upgrade goes ahead
		// without tracking a completed purchase.
		if (m_MissingCredits <= 0)
		{
			Upgrade(false);
			return;
		}
		// Otherwise the shortfall is recorded in the funnel under the item ID steel before the
		// popup opens.
		m_PurchaseFunnel.Funnel.SetItemID("steel", m_MissingCredits);
		m_PurchaseFunnel.Funnel.TrackStep(AnalyticsPurchaseFunnel.EStep.Try_Spend);
		SpendHCPopup spendHCPopup = this.SpendHCPopup;
		spendHCPopup.SetIcon(m_TargetDefinition.m_Icon);
		m_DisplayingPopup = true;
		// The popup is given the full district cost, not the shortfall. The three callbacks are
		// confirm (upgrade with purchase tracking), a not-enough-capacity case, and cancel; each
		// clears m_DisplayingPopup first.
		UICommon.ShowSpendHardCurrencyPopup(m_PurchaseFunnel.Funnel, spendHCPopup, BuyHCPopup, m_TargetDefinition.GetCostForDistrict(m_District), delegate
		{
			m_DisplayingPopup = false;
			Upgrade(true);
		}, delegate
		{
			m_DisplayingPopup = false;
			// Silo structures get their own capacity message key.
			string text = (m_BaseDefinition.m_StructureType != GameData.EStructureType.Silo) ? m_NotEnoughCapacityMessageLabel : m_NotEnoughCapacityForSiloMessageLabel;
			NotEnoughCapacityPopup.ActivateWithTitle(m_NotEnoughCapacityTitleLabel, text, m_NotEnoughCapacityOKLabel);
			// m_DisplayingPopup was cleared above, so this call actually leaves the screen and
			// clears the upgrade info.
			BackPressed();
		}, delegate
		{
			m_DisplayingPopup = false;
			m_PurchaseFunnel.CancelFunnel();
		});
	}

	private void Upgrade(bool a_TrackCompletePurchase)
	{
		// Navigates back first, then passes the funnel only when tracking was requested (null
		// otherwise), and clears the funnel and stored info only after the callback returns.
		base.OwnerMenu.GoToPreviousScreen();
		if (m_UpgradeSelectedStructure != null)
		{
			m_UpgradeSelectedStructure(a_TrackCompletePurchase ? m_PurchaseFunnel.Funnel : null);
		}
		ClearUpgradeInfo();
	}
}
