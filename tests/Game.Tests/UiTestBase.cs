using System;
using UnityEngine;

/// <summary>
/// Base of the tests of screens, popups and scene components: builds their objects as a scene does (a registered
/// builder, so the engine fills unset references with blank placeholders and runs Awake); GameTestBase sets their
/// serialized fields, clicks through NGUI's OnClick message and loads the text tables.
/// </summary>
public abstract class UiTestBase : GameTestBase
{
	private const string c_SceneName = "UiTestScene";

	/// <summary>Loads a scene whose objects a_Builder creates; Awake has run when this returns, Start on the next tick.</summary>
	protected static void BuildScene(Action a_Builder)
	{
		Engine.RegisterScene(c_SceneName, a_Builder);
		Application.LoadLevel(c_SceneName);
	}

	/// <summary>The scene's PopupManager with its OK/Cancel and OK popups (the shipped prefabs), closed.</summary>
	protected static PopupManager AddPopupManager()
	{
		PopupManager popups = Add<PopupManager>("PopupManager");
		Set(popups, "m_OkCancelPopup", ClosedPopup("UI/ErrorOkCancelPopup"));
		Set(popups, "m_OkPopup", ClosedPopup("UI/ErrorOkPopup"));
		return popups;
	}
}
