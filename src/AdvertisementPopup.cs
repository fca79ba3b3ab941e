/*
 * Shows a big and a small banner slot plus a close button, and handles what happens when each is
 * used. Activate wires each slot that is present to OnBannerClicked and the close button to
 * OnClickNext, then shows the popup and plays the plop animation. Closing, by the button or by
 * back, runs the stored closed callback once and hides. A banner click instead sends the menu to
 * the linked screen and hides without running that callback.
 */
using UnityEngine;

public class AdvertisementPopup : Popup
{
	[SerializeField]
	private GameObject m_CloseButton = null;
	[SerializeField]
	private BannerSlot m_AdBig = null;
	[SerializeField]
	private BannerSlot m_AdSmall = null;
	[SerializeField]
	private Animation m_PlopAnimation = null;

	/// <summary>
	/// Set by Activate(Action) and cleared on close, so each callback that is set runs at most
	/// once.
	/// </summary>
	private System.Action m_Closed = null;


	protected override GameObject BackButton
	{
		get { return m_CloseButton; }
	}


	public void Activate(System.Action a_Closed)
	{
		m_Closed = a_Closed;

		Activate();
	}

	public override void Activate()
	{
		ConnectBannerSlot(m_AdBig);
		ConnectBannerSlot(m_AdSmall);
		ConnectNextButton(m_CloseButton);

		base.Activate();

		if(m_PlopAnimation != null)
		{
			m_PlopAnimation.Play();
		}
	}

	/// <summary>
	/// False only when neither slot both exists and has a banner to show.
	/// </summary>
	public bool HasAdvertisementsToShow()
	{
		return (m_AdBig != null && m_AdBig.HasBannerToShow()) || (m_AdSmall != null && m_AdSmall.HasBannerToShow());
	}


	private void ConnectNextButton(GameObject a_Button)
	{
		if(a_Button != null)
		{
			Button3D b3d = a_Button.GetComponent<Button3D>();
			if(b3d != null)
			{
				b3d.SetLabel("Button_Next");
			}

			UIEventListener.Get(a_Button).onClick += OnClickNext;
		}
	}

	private void ConnectBannerSlot(BannerSlot a_BannerSlot)
	{
		if(a_BannerSlot != null)
			a_BannerSlot.SetClickAction(OnBannerClicked);
	}

	private void OnClickNext(GameObject a_Button)
	{
		OnBackPressed();
	}

	protected override void OnBackPressed()
	{
		Utils.SafeCall(m_Closed);

		m_Closed = null;

		Hide();
	}

	private void OnBannerClicked(Banner.ELinkTypes a_LinkType)
	{
		// Shop links only choose a bundle here; the shop itself is opened after the switch. For
		// example, Shop_Steel sets index 1, so the shop opens at bundle 1 with the Promo source.
		bool l_HCBundle = false;
		int l_BundleIndex = 0;
		
		switch (a_LinkType)
		{
			case Banner.ELinkTypes.Shop_Gacha:	l_HCBundle = true; l_BundleIndex = 0;	break;
			case Banner.ELinkTypes.Shop_Steel:	l_HCBundle = true; l_BundleIndex = 1;	break;
			case Banner.ELinkTypes.Shop_Gold:	l_HCBundle = true; l_BundleIndex = 2;	break;
			
			case Banner.ELinkTypes.BossEvent:
				MenuBase l_Menu2 = MenuBase.GetInstance();
				l_Menu2.GoToScreen<EventBriefingScreen>();
				break;
			
			case Banner.ELinkTypes.Campaign:
				MenuBase l_Menu = MenuBase.GetInstance();
				MissionScreen l_MSC = l_Menu.GetScreen<MissionScreen>();
				l_MSC.SetScreenMode(MissionScreen.EScreenMode.Campaign);
				l_Menu.GoToScreen(l_MSC);
				
				break;
			
			case Banner.ELinkTypes.PVP:

				MenuBase MB = MenuBase.GetInstance();
				MissionScreen MSC = MB.GetScreen<MissionScreen>();
				MSC.SetScreenMode(MissionScreen.EScreenMode.PVP);
				MB.GoToScreen(MSC);

				break;
			
			case Banner.ELinkTypes.AttackSelect:
				MenuBase.GetInstance().GoToScreen<SelectAttackModeScreen>();
				break;

			// An unknown link is logged, but the popup is still hidden below.
			default:
				Debug.LogError(string.Format("Unexpected banner link. Type = '{0}'", a_LinkType));
				break;
		}
		
		if (l_HCBundle)
		{
			MenuBase l_Menu = MenuBase.GetInstance();
			ShopScreen l_ShopScreen = l_Menu.GetScreen<ShopScreen>();
			l_ShopScreen.OpenShopScreen(AnalyticsPurchaseFunnel.ESource.Promo, l_BundleIndex, true);
			l_Menu.GoToScreen<ShopScreen>();
		}
		
		Hide();
	}
}
