/*
 * Shows the rewards for a finished chapter and waits for the continue button or back. Activate
 * fills in the title, boss icon and background from the chapter, shows the popup, stores the
 * continue callback and may start the chapter-complete guide. Continuing deactivates the popup,
 * which clears the callback, and then runs the copy taken beforehand.
 */
using UnityEngine;

public class ChapterRewardsPopup : Popup
{
	[SerializeField]
	private UILabel m_RewardsTitle = null;
	[SerializeField]
	private UITexture m_BossIcon = null;
	[SerializeField]
	private GameObject m_Background = null;
	[SerializeField]
	private GameObject m_ContinueButton = null;
	[SerializeField]
	private Animation m_PlopAnimation = null;
	[SerializeField] 
	private string m_AudioItemName = null;

	private System.Action m_OnContinue = null;


	protected override GameObject BackButton
	{
		get { return m_ContinueButton; }
	}


	protected override void Awake()
	{
		UIEventListener.Get(m_ContinueButton).onClick += OnContinueClicked;
		
		base.Awake();
	}
	
	public void Activate(GameData.Chapter a_Chapter, System.Action a_OnContinue)
	{
		if (m_PlopAnimation != null)
		{
			m_PlopAnimation.Play();
		}
		AudioController.Play(m_AudioItemName);
		m_RewardsTitle.localize.ReplacekeyWithKey("Replace_ChapterNumber", a_Chapter.ChapterLabel);

		if(m_BossIcon != null)
		{
			UICommon.LoadAndSetTexture(m_BossIcon, a_Chapter.EndChapterUnlockedIcon, true);
		}
		
		if (m_Background != null)
		{
			// The texture comes back through a callback, and the renderer is switched back on
			// there. The texture is set on the shared material, so any other renderer using that
			// material shows it too.
			Renderer l_BackgroundRenderer = m_Background.renderer;
			l_BackgroundRenderer.enabled = false; //Hide before load
			
			AssetManager.GetInstance().LoadAsset<Texture2D>(a_Chapter.ChapterBG, delegate(Texture2D texture) {
				l_BackgroundRenderer.enabled = true; //Reactivates Renderer
				l_BackgroundRenderer.sharedMaterial.mainTexture = texture; //Set the texture
			});
		}
		
		Show();			
		m_OnContinue = a_OnContinue;

		if(TutorialUtils.AreGuidesEnabled() && !Player.Get().IsGuideCompleted(Player.EGuides.ChapterComplete))
		{
			TutorialUtils.TriggerGuide(Player.EGuides.ChapterComplete);
		}
	}

	public override void Deactivate()
	{
		base.Deactivate();

		m_OnContinue = null;
	}

	private void OnContinueClicked(GameObject a_Button)
	{
		OnBackPressed();
	}

	protected override void OnBackPressed()
	{
		System.Action l_OnContinue = m_OnContinue;

		Deactivate();

		if(l_OnContinue != null)
		{
			l_OnContinue();
		}
	}

}
