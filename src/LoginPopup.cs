using System;
using UnityEngine;

/// <summary>
/// Name entry at the end of the tutorial. OK hands a valid name to the callback and leaves the popup open:
/// the caller closes it once the rename went through, so a refused name can be changed and sent again.
/// The back key does nothing.
/// </summary>
public class LoginPopup : Popup
{
	[SerializeField]
	private UIInput m_NameInput;

	[SerializeField]
	private GameObject m_OkButton;

	[SerializeField]
	private Animation m_PlopAnimation;

	private Action<string> m_OnNameEntered;

	protected override GameObject BackButton { get { return m_OkButton; } }

	protected override void Awake()
	{
		UIEventListener.Get(m_OkButton).onClick += OnOkClicked;
		m_NameInput.validator = ValidateName;
		m_NameInput.onSubmit = OnNameSubmitted;
		base.Awake();
	}

	public void Activate(Action<string> a_OnNameEntered)
	{
		Show();
		if (m_PlopAnimation != null)
		{
			m_PlopAnimation.Play();
		}
		m_OnNameEntered = a_OnNameEntered;
		UICommon.SetButtonEnabled(m_OkButton, IsValid(m_NameInput.text));
	}

	public override void Deactivate()
	{
		base.Deactivate();
		m_OnNameEntered = null;
	}

	protected override void OnBackPressed()
	{
	}

	private char ValidateName(string a_CurrentText, char a_NextChar)
	{
		UICommon.EUsernameIncompatibility reason;
		char result = UICommon.ValidateGunstormUsername(Player.Get().Name, a_CurrentText, a_NextChar, out reason);
		UICommon.SetButtonEnabled(m_OkButton, reason == UICommon.EUsernameIncompatibility.Valid);
		return result;
	}

	private static bool IsValid(string a_Name)
	{
		return UICommon.ValidateGunstormUsername(Player.Get().Name, a_Name) == UICommon.EUsernameIncompatibility.Valid;
	}

	private void OnNameSubmitted(string a_Name)
	{
		if (IsValid(a_Name))
		{
			Utils.SafeCall(m_OnNameEntered, a_Name);
		}
		else
		{
			UICommon.SetButtonEnabled(m_OkButton, false);
		}
	}

	private void OnOkClicked(GameObject a_Button)
	{
		OnNameSubmitted(m_NameInput.text);
	}
}
