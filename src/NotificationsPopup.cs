/*
 * Lets the player switch foundry, fuel, event and social notifications on or off. Each checkbox
 * click copies all four checkbox states into the Player at once through Apply. Save calls
 * ApplyDisabledNotifications on the player and runs on back or on application pause while the
 * popup is active. Analytics records the settings when the popup wakes and again after any click
 * that changes the player's DisabledNotifications.
 */
using UnityEngine;

public class NotificationsPopup : Popup
{	
	[SerializeField]
	private UICheckbox m_FoundryNotificationCheckbox;

	[SerializeField]
	private UICheckbox m_FuelNotificationCheckbox;
	
	[SerializeField]
	private UICheckbox m_EventNotificationCheckbox;
	
	[SerializeField]
	private UICheckbox m_SocialNotificationCheckbox;
	
	[SerializeField]
	private GameObject m_BackButton;
	
	[SerializeField]
	private Animation m_PlopAnimation;
	
	protected override GameObject BackButton
	{
		get
		{
			return this.m_BackButton;
		}
	}

	protected override void Awake()
	{
		UIEventListener.Get(m_FoundryNotificationCheckbox.gameObject).onClick += OnFoundryClicked;
		UIEventListener.Get(m_FuelNotificationCheckbox.gameObject).onClick += OnFuelClicked;
		UIEventListener.Get(m_EventNotificationCheckbox.gameObject).onClick += OnEventsClicked;
		UIEventListener.Get(m_SocialNotificationCheckbox.gameObject).onClick += OnSocialClicked;
		UIEventListener.Get(this.m_BackButton).onClick += this.OnBackClicked;

		Player player = Player.Get();
		// Both isChecked and startsChecked come from the player, so the boxes open showing the
		// stored settings.
		m_FoundryNotificationCheckbox.isChecked = m_FoundryNotificationCheckbox.startsChecked = player.FoundryNotificationsEnabled;
		m_FuelNotificationCheckbox.isChecked = m_FuelNotificationCheckbox.startsChecked = player.FuelNotificationsEnabled;
		m_EventNotificationCheckbox.isChecked = m_EventNotificationCheckbox.startsChecked = player.EventNotificationsEnabled;
		m_SocialNotificationCheckbox.isChecked = m_SocialNotificationCheckbox.startsChecked = player.SocialNotificationsEnabled;
		
		// base.Awake runs only after the handlers are hooked up and the boxes are initialised.
		base.Awake();

		AnalyticsManager.Get().TrackPlayerNotificationSettings(player);
	}
	
	public override void Activate()
	{
		base.Activate();
		
		if (this.m_PlopAnimation != null)
		{
			this.m_PlopAnimation.Play();
		}
	}
	
	private void OnBackClicked(GameObject a_Button)
	{
		this.OnBackPressed();
	}
	
	/// <summary>
	/// The back button's click handler routes here, so the settings are saved before the popup
	/// deactivates.
	/// </summary>
	protected override void OnBackPressed()
	{
		Save();
		Deactivate();
	}

	private void OnApplicationPause()
	{
		if (this.IsActive() == true)
		{
			this.Save();
		}
	}

	private void OnFoundryClicked(GameObject a_GameObject)
	{
		Apply();
	}

	private void OnFuelClicked(GameObject a_GameObject)
	{
		Apply();
	}
	
	private void OnEventsClicked(GameObject a_GameObject)
	{
		Apply();
	}	
	
	private void OnSocialClicked(GameObject a_GameObject)
	{
		Apply();
	}

	/// <summary>
	/// Does nothing when no Player instance exists. DisabledNotifications is read before and after
	/// the four assignments, so a click that leaves it unchanged sends no analytics event.
	/// </summary>
	private void Apply()
	{
		Player player = null;
		
		if (Player.TryGetInstance(out player) == true)
		{
			Player.ENotificationTypes orig_notification_types = player.DisabledNotifications;

			player.FoundryNotificationsEnabled = m_FoundryNotificationCheckbox.isChecked;
			player.FuelNotificationsEnabled = m_FuelNotificationCheckbox.isChecked;
			player.EventNotificationsEnabled = m_EventNotificationCheckbox.isChecked;
			player.SocialNotificationsEnabled = m_SocialNotificationCheckbox.isChecked;

			if (orig_notification_types != player.DisabledNotifications)
			{
				AnalyticsManager.Get().TrackPlayerNotificationSettings(player);
			}
		}
	}

	private void Save()
	{
		Player player = null;
		
		if (Player.TryGetInstance(out player) == true)
		{
			player.ApplyDisabledNotifications();
		}
	}
}
