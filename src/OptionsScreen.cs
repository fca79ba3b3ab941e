/*
 * Options menu screen that wires its buttons to handlers in Awake. The guides checkbox reads and
 * writes the tutorial guides flag, two buttons open external pages from URLs in game data, and two
 * more open the account and notifications popups. Back returns to the screen the owning menu
 * showed before.
 */
using UnityEngine;

public class OptionsScreen : ScreenBase
{
	[SerializeField]
	private UICheckbox m_GuidesButton;

	[SerializeField]
	private Button3D m_CustomerSupportButton;

	[SerializeField]
	private Button3D m_PrivacyPolicyButton;

	[SerializeField]
	private GameObject m_AccountButton;

	[SerializeField]
	private AccountPopup m_AccountPopup;

	[SerializeField]
	private GameObject m_NotificationsButton;

	[SerializeField]
	private NotificationsPopup m_NotificationsPopup;

	protected override void Awake()
	{
		base.Awake();
		// These onClick assignments use =, so each one replaces any handler already on that
		// listener rather than adding to it.
		UIEventListener.Get(m_GuidesButton.gameObject).onClick = new UIEventListener.VoidDelegate(OnGuidesClicked);
		UIEventListener.Get(m_CustomerSupportButton.gameObject).onClick = new UIEventListener.VoidDelegate(OnCustomerSupportButtonClicked);
		UIEventListener.Get(m_PrivacyPolicyButton.gameObject).onClick = new UIEventListener.VoidDelegate(OnPrivacyPolicyButtonClicked);
		UIEventListener.Get(m_AccountButton).onClick = new UIEventListener.VoidDelegate(OnAccountClicked);
		UIEventListener.Get(m_NotificationsButton).onClick = new UIEventListener.VoidDelegate(OnNotificationsClicked);
		// The checkbox starts from the stored flag, and OnGuidesClicked then saves whatever state
		// the checkbox shows after the click.
		m_GuidesButton.isChecked = TutorialUtils.IsGuidesFlagEnabled();
	}

	public override void BackPressed()
	{
		base.OwnerMenu.GoToPreviousScreen();
	}

	private void OnGuidesClicked(GameObject a_Button)
	{
		TutorialUtils.EnableGuides(m_GuidesButton.isChecked);
	}

	private void OnPrivacyPolicyButtonClicked(GameObject a_Button)
	{
		Application.OpenURL(GameData.OptionsScreenURLs.PrivacyPolicyURL);
	}

	private void OnCustomerSupportButtonClicked(GameObject a_Button)
	{
		Application.OpenURL(GameData.OptionsScreenURLs.CustomerSupportURL);
	}

	private void OnAccountClicked(GameObject a_Button)
	{
		m_AccountPopup.Activate();
	}

	private void OnNotificationsClicked(GameObject a_Button)
	{
		m_NotificationsPopup.Activate();
	}
}
