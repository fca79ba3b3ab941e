/*
 * Builds a scene with a PopupManager and an InputManager and links them. It then drives the shared
 * OkCancelPopup through ActivateWithTitle and NGUI-style clicks, counting the callbacks and the
 * back-key handlers the popup adds and removes. BuildPopups must run first in each test, because
 * the builder delegate fills m_Popups and m_Input.
 */
using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The scene's PopupManager with its shared popups and waiting screens; OkCancelPopup's texts, buttons and
/// callbacks, and its hold on the InputManager's back key while open.
/// </summary>
public class PopupTests : UiTestBase
{
	/// <summary>
	/// Set only inside the BuildScene delegate, so they are null until BuildPopups has run.
	/// </summary>
	private PopupManager m_Popups;
	private InputManager m_Input;

	private void BuildPopups()
	{
		LogInOffline();
		LoadTexts();
		BuildScene(() =>
		{
			m_Popups = AddPopupManager();
			m_Input = Add<InputManager>("InputManager");
		});
		// BackListeners reads this InputManager's event, so the popups must be given it before any
		// count is meaningful.
		m_Popups.SetInputManager(m_Input);
	}

	/// <summary>How many handlers listen to the back key.</summary>
	private int BackListeners()
	{
		// Reads the event's backing delegate by field name. An event with no subscribers is null,
		// which is counted as 0; one open popup gives an invocation list of length 1.
		Delegate handlers = Get<Delegate>(m_Input, "BackPressed");
		return handlers == null ? 0 : handlers.GetInvocationList().Length;
	}

	private static UILabel Label(OkCancelPopup a_Popup, string a_Field)
	{
		return Get<UILabel>(a_Popup, a_Field);
	}

	[Fact]
	public void SharedPopupsAskAndCallBackOnTheirButtons()
	{
		BuildPopups();
		Assert.Same(m_Popups, PopupManager.Get());
		m_Popups.ShowWaitingScreen();
		m_Popups.ShowInvisibleWaitingScreen();
		Assert.True(m_Popups.WaitingScreen.activeSelf);
		Assert.True(m_Popups.InvisibleWaitingScreen.activeSelf);
		m_Popups.HideWaitingScreen();
		m_Popups.HideInvisibleWaitingScreen();
		Assert.False(m_Popups.WaitingScreen.activeSelf);
		Assert.False(m_Popups.InvisibleWaitingScreen.activeSelf);

		OkCancelPopup confirm = m_Popups.OkCancelPopup;
		int ok = 0;
		int cancel = 0;
		confirm.ActivateWithTitle("Label_Error_NameInUseTitle", "Label_Error_NameInUse", "Button_OK", "Button_Cancel", () => ok++, () => cancel++);
		Assert.True(confirm.IsActive());
		Assert.Equal(Localization.Localize("Label_Error_NameInUseTitle"), Label(confirm, "m_TitleLabel").text);
		Assert.Equal("OK", Label(confirm, "m_OkLabel").text);
		Assert.True(Get<GameObject>(confirm, "m_CancelButton").activeSelf);
		// While open, the popup holds exactly one back handler.
		Assert.Equal(1, BackListeners());

		Click(Get<GameObject>(confirm, "m_CancelButton"));
		// The cancel click runs only the cancel callback (ok 0, cancel 1), and closing removes the
		// back handler again.
		Assert.Equal(new[] { 0, 1 }, new[] { ok, cancel });
		Assert.False(confirm.IsActive());
		Assert.Equal(0, BackListeners());

		// The OK-only form hides the cancel button; an empty key keeps the label's text.
		confirm.ActivateWithTitle(string.Empty, "Label_Error_NameInUse", "Button_OK", () => ok++);
		Assert.False(Get<GameObject>(confirm, "m_CancelButton").activeSelf);
		// The title still shows the earlier localized title, because the empty key left the label
		// untouched.
		Assert.Equal(Localization.Localize("Label_Error_NameInUseTitle"), Label(confirm, "m_TitleLabel").text);
		Click(Get<GameObject>(confirm, "m_OkButton"));
		Assert.Equal(new[] { 1, 1 }, new[] { ok, cancel });
	}

	[Fact]
	public void ACallbackMayOpenThePopupAgain()
	{
		BuildPopups();
		OkCancelPopup popup = m_Popups.OkPopup;
		bool second = false;
		popup.ActivateWithTitle("Label_Error_NameInUseTitle", "Label_Error_NameInUse", "Button_OK", () =>
		{
			// This passes only if the popup closes before it calls the callback. Closing
			// afterwards would hide the reopened popup, and the back count of 1 shows the handler
			// was neither lost nor doubled.
			popup.ActivateWithTitle("Label_Error_NameIsProfaneTitle", "Label_Error_NameIsProfane", "Button_OK", () => second = true);
		});
		Click(Get<GameObject>(popup, "m_OkButton"));
		Assert.True(popup.IsActive());
		Assert.Equal(Localization.Localize("Label_Error_NameIsProfane"), Label(popup, "m_MessageLabel").text);
		Assert.Equal(1, BackListeners());

		Click(Get<GameObject>(popup, "m_OkButton"));
		Assert.True(second);
		Assert.False(popup.IsActive());
		// A stray second click after closing calls nothing again.
		second = false;
		Click(Get<GameObject>(popup, "m_OkButton"));
		Assert.False(second);
	}
}
