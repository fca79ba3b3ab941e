/*
 * Confirmation popup for spending hard currency: Activate shows it, optionally disables the cancel
 * button, stores OK and cancel callbacks and writes the price and remaining credits as label keys,
 * while SetIcon and the two Set*Icon methods choose the image. OK only invokes its callback and
 * leaves closing to the caller, whereas Cancel or the back key invokes the cancel callback and
 * then deactivates, which clears both callbacks.
 */
using System;
using UnityEngine;

public class SpendHCPopup : Popup
{
	[SerializeField]
	private UILabel m_BuyCreditsLabel;

	[SerializeField]
	private UILabel m_RemainingCredits;

	[SerializeField]
	private UILabel m_HCPrice;

	[SerializeField]
	private GameObject m_OKButton;

	[SerializeField]
	private GameObject m_CancelButton;

	[SerializeField] 
	private Animation m_PlopAnimation;
	
	[SerializeField]
	private UITexture m_Icon;

	[SerializeField]
	private Texture m_DestructibleTexture;

	[SerializeField]
	private Texture m_DistrictUnlockTexture;

	private Action m_OnOk;
	private Action m_OnCancel;

	protected override GameObject BackButton { get { return m_CancelButton; } }

	protected override void Awake()
	{
		UIEventListener.Get(m_OKButton).onClick += OnOkButtonClicked;
		UIEventListener.Get(m_CancelButton).onClick += OnCancelButtonClicked;
		base.Awake();
	}

	public void SetIcon(string a_TextureName)
	{
		UICommon.LoadAndSetTexture(m_Icon, a_TextureName, true);
	}

	public void SetDestructibleIcon()
	{
		m_Icon.mainTexture = m_DestructibleTexture;
		m_Icon.MakePixelPerfect();
	}

	public void SetDistrictUnlockIcon()
	{
		m_Icon.mainTexture = m_DistrictUnlockTexture;
		m_Icon.MakePixelPerfect();
	}

	public void Activate(int a_HardCurrency, int a_SoftCurrency, Action a_OnOk, Action a_OnCancel, bool a_ShowCancelButton = true)
	{
		Show();
		if (m_PlopAnimation != null) m_PlopAnimation.Play();
		// With a_ShowCancelButton false the cancel button is disabled rather than removed.
		UICommon.SetButtonEnabled(m_CancelButton, a_ShowCancelButton);

		m_OnOk = a_OnOk;
		m_OnCancel = a_OnCancel;

		// The formatted amount itself is assigned as the localize key, e.g. 1500 gives "$1,500"
		// under an English culture.
		m_RemainingCredits.localize.key = "$" + a_SoftCurrency.ToString("N0");
		m_HCPrice.localize.key = "$" + a_HardCurrency.ToString("N0");
	}

	public override void Deactivate()
	{
		base.Deactivate();
		m_OnOk = null;
		m_OnCancel = null;
	}

	/// <summary>
	/// Does not deactivate: the popup stays open until the callback or other code closes it.
	/// </summary>
	void OnOkButtonClicked(GameObject a_Button)
	{
		if (m_OnOk != null)
			m_OnOk();
	}

	void OnCancelButtonClicked(GameObject a_Button)
	{
		OnBackPressed();
	}

	protected override void OnBackPressed()
	{
		if (m_OnCancel != null)
			m_OnCancel();
		Deactivate();
	}
}
