/*
 * Clickable banner that reports its configured link target. Awake hooks the click of every child
 * collider to OnClicked, which passes m_LinksTo to BannerClicked if a handler is set.
 */
using UnityEngine;

public class Banner : MonoBehaviour
{
	public enum ELinkTypes
	{
		Shop_Gacha,
		Shop_Steel,
		Shop_Gold,
		BossEvent,
		Campaign,
		PVP,
		AttackSelect
	}
	
	[SerializeField]
	ELinkTypes m_LinksTo;
	
	/// <summary>
	/// A plain delegate field, so each assignment, such as BannerSlot's, replaces any earlier
	/// handler.
	/// </summary>
	public System.Action<ELinkTypes> BannerClicked;
	
	void Awake()
	{
		Collider[] cols = GetComponentsInChildren<Collider>();
		foreach (Collider c in cols)
		{
			UIEventListener.Get(c.gameObject).onClick += OnClicked;
		}
	}

	void OnClicked(GameObject a_Button)
	{
		if (BannerClicked != null)
		{
			BannerClicked(m_LinksTo);
		}
	}
}
