using UnityEngine;
using static GameTestBase;

/// <summary>
/// Test helper: a menu scene's PopupManager with the popups that the rank-up and challenge tests open, each on its own object
/// as the scene holds it (the engine fills their other references with blank placeholders); and the clicks NGUI sends.
/// </summary>
public static class PopupScene
{
	private const string c_SceneName = "PopupTestScene";

	/// <summary>Loads the main text table and a scene holding a PopupManager and its rank-up, reward, unlock and
	/// challenge popups (closed).</summary>
	public static PopupManager Load()
	{
		bool texts = false;
		VGLocalization.LocalizationManager.instance.InitLanguage("LanguageContainer", () => texts = true);
		Engine.RunUntil(() => texts, 100);
		Engine.RegisterScene(c_SceneName, delegate()
		{
			PopupManager manager = new GameObject("PopupManager").AddComponent<PopupManager>();
			Set(manager, "m_RankUpPopup", Closed<RankUpPopup>("RankUpPopup"));
			Set(manager, "m_RankUpRewardPopup", AddRewardPopup("RankUpRewardPopup"));
			Set(manager, "m_RewardPopup", AddRewardPopup("RewardPopup"));
			Set(manager, "m_ChallengeCompletePopup", Closed<ChallengeCompletePopup>("ChallengeCompletePopup"));
			UnlockPopup unlock = Closed<UnlockPopup>("UnlockPopup");
			GameObject element = new GameObject("UnlockUIElement");
			element.AddComponent<UnlockUIElement>();
			element.transform.parent = unlock.transform;
			Set(unlock, "m_UnlockUIElementPrefab", element);
			Set(manager, "m_UnlockPopup", unlock);
		});
		Application.LoadLevel(c_SceneName);
		Engine.Tick();
		return PopupManager.Get();
	}

	/// <summary>Clicks the popup's button (a serialized field) as NGUI does: the OnClick message to its object.</summary>
	public static void Click(Component a_Popup, string a_ButtonField)
	{
		object button = Get<object>(a_Popup, a_ButtonField);
		GameTestBase.Click(button is Component ? ((Component)button).gameObject : (GameObject)button);
	}

	/// <summary>A popup on its own object, closed, as the scene holds it.</summary>
	public static T Closed<T>(string a_Name) where T : Component
	{
		GameObject go = new GameObject(a_Name);
		go.SetActive(false);
		return go.AddComponent<T>();
	}

	/// <summary>A reward popup stays active and shows itself through its blocker, closed until activated.</summary>
	private static RewardPopup AddRewardPopup(string a_Name)
	{
		RewardPopup popup = new GameObject(a_Name).AddComponent<RewardPopup>();
		GameObject blocker = new GameObject("Blocker");
		blocker.transform.parent = popup.transform;
		blocker.SetActive(false);
		Set(popup, "m_Blocker", blocker);
		return popup;
	}
}
