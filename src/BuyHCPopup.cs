/*
 * Offers hard-currency bundles and reports the outcome through callbacks passed to Activate.
 * Activate shows the popup and keeps the shop items that are coin items flagged for this popup. It
 * binds each of those items to the bundle display at the same index, with a buy handler. Buying or
 * cancelling first reads the stored callback, then deactivates, which clears both callbacks, and
 * then invokes the copy.
 */
using UnityEngine;

using System;

public class BuyHCPopup : Popup
{
	[SerializeField]
	private ShopItemInfo[] m_HCBundles = null;
	[SerializeField]
	private GameObject m_CancelButton = null;
	[SerializeField]
	private Animation m_PlopAnimation = null;


	private Action<GameData.ShopItem> m_OnBuy = null;
	private Action m_OnCancel = null;


	protected override GameObject BackButton
	{
		get { return m_CancelButton; }
	}


	protected override void Awake()
	{
		if(m_CancelButton != null)
		{
			UIEventListener.Get(m_CancelButton).onClick += OnCancelClicked;
		}

		base.Awake();
	}

	public void Activate(DateTime a_DateTime, Action<GameData.ShopItem> a_OnBuy, Action a_OnCancel)
	{
		Show();

		if (m_PlopAnimation != null)
		{
			m_PlopAnimation.Play();
		}

		GameData.ShopItem[] l_Items = Array.FindAll(GameData.ShopItems, IsCoinItemForPopup);
		for (int i = 0, count = l_Items.Length; i < count; ++i)
		{
			ShopItemInfo l_HCBundle = m_HCBundles[i];
			GameData.ShopItem l_Item = l_Items[i];

			// Assigned with =, not +=, so activating again replaces the previous item handler
			// instead of adding a second one.
			UIEventListener.Get(l_HCBundle.BuyButton).onClick =
				(GameObject button) => OnBuy(l_Item);

			l_HCBundle.SetItem(l_Item, a_DateTime);
		}

		m_OnBuy = a_OnBuy;
		m_OnCancel = a_OnCancel;
	}


	private bool IsCoinItemForPopup(GameData.ShopItem a_Item)
	{
		return a_Item.m_ShopItemType == GameData.ShopItem.ESHOPITEMTYPE.COINS &&
			a_Item.m_HardCurrencyPopupItem;
	}

	public override void Deactivate()
	{
		base.Deactivate();

		m_OnBuy = null;
		m_OnCancel = null;
	}

	private void OnBuy(GameData.ShopItem a_Item)
	{
		// Copied before Deactivate nulls the field; without the copy the callback would be lost.
		Action<GameData.ShopItem> l_OnBuy = m_OnBuy;

		Deactivate();

		if(l_OnBuy != null)
		{
			l_OnBuy(a_Item);
		}
	}

	private void OnCancelClicked(GameObject a_Button)
	{
		OnBackPressed();
	}

	protected override void OnBackPressed()
	{
		Action l_OnCancel = m_OnCancel;

		Deactivate();

		if(l_OnCancel != null)
		{
			l_OnCancel();
		}
	}
}
