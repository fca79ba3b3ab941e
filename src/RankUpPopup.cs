/*
 * Popup announcing a rank change: Activate shows it, plays an animation and sound, lowers the
 * music category, fills the rank placeholder in both labels and stores a callback that the OK
 * button or back key runs before Deactivate restores the music volume.
 */
using System;
using UnityEngine;

public class RankUpPopup : Popup
{
	[SerializeField] private UILabel m_OldRankLabel;
	[SerializeField] private UILabel m_NewRankLabel;
	[SerializeField] private GameObject m_OKButton;
	[SerializeField] private Animation m_PlopAnimation;

	[SerializeField]
	private string m_AudioItemName;
	private Action m_OnOk;

	protected override GameObject BackButton { get { return m_OKButton; } }

	protected override void Awake()
	{
		UIEventListener.Get(m_OKButton).onClick += OnOkClicked;
		base.Awake();
	}

	public void Activate(int a_OldRank, int a_NewRank, Action a_OnOk)
	{
		Show();
		if (m_PlopAnimation != null) m_PlopAnimation.Play();
		// Music is halved while the popup is open, e.g. 0.8 becomes 0.4, and Deactivate doubles it
		// back to 0.8, so each Activate should be paired with exactly one Deactivate to keep the
		// level unchanged.
		float Vol = AudioController.GetCategoryVolume("Music");
		if( Vol > 0f )
		{
			AudioController.SetCategoryVolume("Music", Vol / 2f);
		}
		AudioController.Play( m_AudioItemName );
		UILocalize newRankText = m_NewRankLabel.localize;
		UILocalize oldRankText = m_OldRankLabel.localize;
		newRankText.ReplacekeyWithString("Replace_PlayerRank",a_NewRank.ToString());
		oldRankText.ReplacekeyWithString("Replace_PlayerRank",a_OldRank.ToString());

		m_OnOk = a_OnOk;
	}

	public override void Deactivate()
	{
		float Vol = AudioController.GetCategoryVolume("Music");
		if( Vol > 0f )
		{
			AudioController.SetCategoryVolume("Music", Vol * 2f);
		}
		base.Deactivate();
		// The callback is cleared after hiding so a later close cannot run it a second time.
		m_OnOk = null;
	}

	void OnOkClicked(GameObject a_Button)
	{
		OnBackPressed();
	}

	protected override void OnBackPressed()
	{
		if (m_OnOk != null)
			m_OnOk();
		Deactivate();
	}
}
