/*
 * On Awake, finds the first GameData.ShopItems entry whose m_ItemID equals m_ShopItemID and passes
 * it, with the player's current UTC time, to the sibling ShopItemInfo; no match leaves it unset.
 */
using UnityEngine;

[RequireComponent(typeof(ShopItemInfo))]
public class ShopItemInfoSetter : MonoBehaviour
{
	[SerializeField]
	private string m_ShopItemID;

	void Awake()
	{
		GameData.ShopItem ReferencedItem = null;
		foreach (GameData.ShopItem shopItem in GameData.ShopItems)
		{
			if (shopItem.m_ItemID == m_ShopItemID)
			{
				ReferencedItem = shopItem;
				break;
			}
		}
		
		if (ReferencedItem != null)
		{
			GetComponent<ShopItemInfo>().SetItem(ReferencedItem, Player.Get().NowUTC);
		}
	}
}
