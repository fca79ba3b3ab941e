using System;
using UnityEngine;

/// <summary>
/// Message popup with a title, a message and an OK button, and a cancel button in the forms that name one.
/// Texts are localisation keys; an empty key keeps the label's text from the prefab. A button closes the
/// popup, then calls its callback.
/// </summary>
public class OkCancelPopup : Popup
{
	[SerializeField]
	private UILabel m_TitleLabel;

	[SerializeField]
	private UILabel m_MessageLabel;

	[SerializeField]
	private GameObject m_OkButton;

	[SerializeField]
	private UILabel m_OkLabel;

	[SerializeField]
	private GameObject m_CancelButton;

	[SerializeField]
	private UILabel m_CancelLabel;

	[SerializeField]
	private Animation m_PlopAnimation;

	private Action m_OnOk;
	private Action m_OnCancel;
	private bool m_ShowsCancel;
	private bool m_BackAllowed = true;

	/// <summary>The back key stands for cancel when it is shown, else for OK.</summary>
	protected override GameObject BackButton
	{
		get { return m_ShowsCancel ? m_CancelButton : m_OkButton; }
	}

	protected override void Awake()
	{
		UIEventListener.Get(m_OkButton).onClick += OnOkClicked;
		if (m_CancelButton != null)
		{
			UIEventListener.Get(m_CancelButton).onClick += OnCancelClicked;
		}
		base.Awake();
	}

	public void ActivateWithTitle(string a_TitleKey, string a_MessageKey, string a_OkKey, Action a_OnOk = null)
	{
		SetKey(m_TitleLabel, a_TitleKey);
		Activate(a_MessageKey, a_OkKey, a_OnOk);
	}

	/// <summary>a_Wrap lets the message run over several lines; without it the message shrinks to fit.</summary>
	public void ActivateWithTitle(string a_TitleKey, string a_MessageKey, string a_OkKey, string a_CancelKey, Action a_OnOk, Action a_OnCancel = null, bool a_Wrap = false)
	{
		SetKey(m_TitleLabel, a_TitleKey);
		Open(a_MessageKey, a_OkKey, a_CancelKey, true, a_OnOk, a_OnCancel, true);
		SetWrap(a_Wrap);
	}

	/// <summary>As the two-button ActivateWithTitle, but the back key does nothing: only a button closes it.</summary>
	public void ActivateWithTitleNoBackAllowed(string a_TitleKey, string a_MessageKey, string a_OkKey, string a_CancelKey, Action a_OnOk, Action a_OnCancel, bool a_Wrap)
	{
		SetKey(m_TitleLabel, a_TitleKey);
		Open(a_MessageKey, a_OkKey, a_CancelKey, true, a_OnOk, a_OnCancel, false);
		SetWrap(a_Wrap);
	}

	/// <summary>Two-button form that keeps the title of the prefab.</summary>
	protected void Activate(string a_MessageKey, string a_OkKey, string a_CancelKey, Action a_OnOk, Action a_OnCancel)
	{
		Open(a_MessageKey, a_OkKey, a_CancelKey, true, a_OnOk, a_OnCancel, true);
	}

	/// <summary>OK-only form that keeps the title of the prefab.</summary>
	protected void Activate(string a_MessageKey, string a_OkKey, Action a_OnOk)
	{
		Open(a_MessageKey, a_OkKey, string.Empty, false, a_OnOk, null, true);
	}

	/// <summary>The message label's localisation, for placeholders filled in after activation.</summary>
	public UILocalize GetMessageLabelText()
	{
		return m_MessageLabel.localize;
	}

	public override void Deactivate()
	{
		base.Deactivate();
		m_OnOk = null;
		m_OnCancel = null;
	}

	protected override void OnBackPressed()
	{
		if (!m_BackAllowed)
		{
			return;
		}
		if (m_ShowsCancel)
		{
			OnCancelClicked(null);
		}
		else
		{
			OnOkClicked(null);
		}
	}

	private void Open(string a_MessageKey, string a_OkKey, string a_CancelKey, bool a_ShowCancel, Action a_OnOk, Action a_OnCancel, bool a_BackAllowed)
	{
		Show();
		if (m_PlopAnimation != null)
		{
			m_PlopAnimation.Play();
		}

		m_ShowsCancel = a_ShowCancel && m_CancelButton != null;
		if (m_CancelButton != null)
		{
			m_CancelButton.SetActive(m_ShowsCancel);
		}
		SetKey(m_MessageLabel, a_MessageKey);
		SetKey(m_OkLabel, a_OkKey);
		SetKey(m_CancelLabel, a_CancelKey);

		m_OnOk = a_OnOk;
		m_OnCancel = a_OnCancel;
		m_BackAllowed = a_BackAllowed;
	}

	private void SetWrap(bool a_Wrap)
	{
		if (m_MessageLabel != null)
		{
			m_MessageLabel.shrinkToFit = !a_Wrap;
		}
	}

	private static void SetKey(UILabel a_Label, string a_Key)
	{
		if (a_Label != null && !string.IsNullOrEmpty(a_Key))
		{
			a_Label.localize.key = a_Key;
		}
	}

	private void OnOkClicked(GameObject a_Button)
	{
		// Copied first: Deactivate clears both callbacks, and the callback may open this popup again.
		Action onOk = m_OnOk;
		Deactivate();
		Utils.SafeCall(onOk);
	}

	private void OnCancelClicked(GameObject a_Button)
	{
		Action onCancel = m_OnCancel;
		Deactivate();
		Utils.SafeCall(onCancel);
	}
}
