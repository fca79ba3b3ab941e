using UnityEngine;

/// <summary>
/// The in-mission HUD: end and standoff texts, the speed-up button, the health aura, the squad's ability
/// buttons and the pause button (its back button: the back key pauses too).
/// </summary>
public class HudScreen : ScreenBase
{
	[SerializeField]
	private ScreenTextHandler m_ScreenTextHandler;

	[SerializeField]
	private GameObject m_SpeedButton;

	[SerializeField]
	private GameObject m_HealthAura;

	/// <summary>One button per squad unit, in squad order; each unit's AbilityManager drives its button.</summary>
	[SerializeField]
	private AbilityButton[] m_AbilityButtons;

	public ScreenTextHandler ScreenTextHandler
	{
		get { return m_ScreenTextHandler; }
	}

	public GameObject SpeedButton
	{
		get { return m_SpeedButton; }
	}

	public GameObject HealthAura
	{
		get { return m_HealthAura; }
	}

	public AbilityButton[] AbilityButtons
	{
		get { return m_AbilityButtons; }
	}

	/// <summary>Opens the pause screen and pauses the game (PauseScreen's back unpauses).</summary>
	public override void BackPressed()
	{
		PauseScreen pauseScreen = OwnerMenu.GoToScreen<PauseScreen>();
		pauseScreen.PauseGame();
	}
}
