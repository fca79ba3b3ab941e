using System;
using UnityEngine;

/// <summary>
/// Out-of-fuel popup offering the energy refill from the shop at its price at the display time. Buying
/// leaves the popup open (the buyer closes it once the purchase went through); cancel closes it.
/// </summary>
public class EnergyPopup : Popup
{
	[SerializeField]
	private ShopItemInfo m_EnergyItemInfo;

	[SerializeField]
	private GameObject m_BuyButton;

	[SerializeField]
	private GameObject m_CancelButton;

	[SerializeField]
	private Animation m_PlopAnimation;

	private GameData.ShopItem m_EnergyItem;
	private Action<GameData.ShopItem> m_OnBuy;
	private Action m_OnCancel;

	protected override GameObject BackButton { get { return m_CancelButton; } }

	protected override void Awake()
	{
		UIEventListener.Get(m_BuyButton).onClick += OnBuyClicked;
		UIEventListener.Get(m_CancelButton).onClick += OnCancelClicked;
		base.Awake();
	}

	/// <summary>Shows the energy item priced at a_DisplayTime; a_OnBuy gets the item (null when the shop has none).</summary>
	public void Activate(DateTime a_DisplayTime, Action<GameData.ShopItem> a_OnBuy, Action a_OnCancel)
	{
		Show();
		if (m_PlopAnimation != null)
		{
			m_PlopAnimation.Play();
		}

		m_EnergyItem = Array.Find(GameData.ShopItems, (GameData.ShopItem a_Item) => a_Item.m_ShopItemType == GameData.ShopItem.ESHOPITEMTYPE.ENERGY);
		if (m_EnergyItem != null)
		{
			m_EnergyItemInfo.SetItem(m_EnergyItem, a_DisplayTime);
		}

		m_OnBuy = a_OnBuy;
		m_OnCancel = a_OnCancel;
	}

	public override void Deactivate()
	{
		base.Deactivate();
		m_OnBuy = null;
		m_OnCancel = null;
	}

	protected override void OnBackPressed()
	{
		// Copied first: Deactivate clears it.
		Action onCancel = m_OnCancel;
		Deactivate();
		Utils.SafeCall(onCancel);
	}

	private void OnBuyClicked(GameObject a_Button)
	{
		Utils.SafeCall(m_OnBuy, m_EnergyItem);
	}

	private void OnCancelClicked(GameObject a_Button)
	{
		OnBackPressed();
	}
}
