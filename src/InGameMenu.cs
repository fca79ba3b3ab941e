/*
 * Gameplay menu. Awake caches the HUD screen and an optional credits counter, and Start prepares
 * the score screen and opens the HUD. Init subscribes to the squad's OnGameEnd so the game end
 * switches to the score screen; DisableScoreScreenFlow removes that subscription.
 */
using UnityEngine;

public class InGameMenu : MenuBase 
{


	[SerializeField] EnergyPopup m_EnergyPopup = null;

	public GameObject HealthAura
	{
		get {return m_HudScreen.HealthAura; }
	}

	public HudScreen HudScreen
	{
		get { return m_HudScreen; }
	}
	
	public PauseScreen PauseScreen
	{
		get { return GetScreen<PauseScreen>(); }
	}
	
	public ScoreScreen ScoreScreen
	{
		get { return GetScreen<ScoreScreen>(); }
	}

    CreditsCounter m_CreditsCounter;
    HudScreen m_HudScreen;

	protected override void Awake()
	{
		base.Awake();
		
		m_HudScreen = GetScreen<HudScreen>();
        m_CreditsCounter = GetComponentInChildren<CreditsCounter>();
		
        // HealthAura reads through m_HudScreen, so this line must come after the HUD screen is
        // cached.
        HealthAura.SetActive(false);
	}

    protected override void Start()
    {
        base.Start();

        // Prepared here so the screen is set up before OnGameEnd can open it.
        ScoreScreen.Initialize();
        GoToScreen(m_HudScreen);
    }

	public void Init(Squad a_Squad)
    {
        // A credits counter is optional here.
        if (m_CreditsCounter!= null) {
            m_CreditsCounter.Init(a_Squad);
        }

        // Each Init call adds another subscription, and each DisableScoreScreenFlow call removes
        // one.
        a_Squad.OnGameEnd += GoToScoreScreen;
    }

    public void DisableScoreScreenFlow(Squad a_Squad) { a_Squad.OnGameEnd -= GoToScoreScreen; }

    public void GoToScoreScreen()               { GoToScreen<ScoreScreen>(); }

    public void HideOverlayScreens()            { GoBackToScreen(HudScreen); }

    /// <summary>
    /// Unlike Init, this assumes a CreditsCounter exists among the children.
    /// </summary>
    public void DeductCreditsEarned(float a_CreditsLeftFraction) { m_CreditsCounter.DeductCredits(a_CreditsLeftFraction); }
}
