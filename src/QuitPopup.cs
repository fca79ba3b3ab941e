/*
 * Confirmation popup for leaving the application: OK hides the listed objects and then quits
 * through LoadLevelUtil, while Cancel or the back key only deactivates the popup.
 */
using UnityEngine;

public class QuitPopup : Popup
{
	[SerializeField] private GameObject m_OKButton;
	[SerializeField] private GameObject m_CancelButton;
	[SerializeField] private Animation m_PlopAnimation;
	[SerializeField] private GameObject[] m_HideAfterConfirm;

	/// <summary>
	/// Falls back to the OK button when no cancel button is assigned, so the back key still maps to
	/// a button of this popup.
	/// </summary>
	protected override GameObject BackButton { get { return m_CancelButton != null ? m_CancelButton : m_OKButton; } }

	protected override void Awake()
	{
		UIEventListener.Get(m_OKButton).onClick += OnOkClicked;
		if (m_CancelButton != null)
			UIEventListener.Get(m_CancelButton).onClick += OnCancelClicked;
		base.Awake();
	}

	public override void Activate()
	{
		base.Activate();
		if (m_PlopAnimation != null) m_PlopAnimation.Play();
	}

	void OnOkClicked(GameObject a_Button)
	{
		// Objects are switched off before the quit call so they disappear first.
		foreach (var go in m_HideAfterConfirm)
			go.SetActive(false);
		LoadLevelUtil.QuitApplication();
	}

	void OnCancelClicked(GameObject a_Button)
	{
		Deactivate();
	}

	protected override void OnBackPressed()
	{
		OnCancelClicked(null);
	}
}
