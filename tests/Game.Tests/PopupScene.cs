using System.Reflection;
using UnityEngine;

/// <summary>
/// Test helper: a menu scene's PopupManager with the popups the progress jobs (J48, J50) open, each on its own object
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
			Set(manager, "m_RankUpPopup", Add<RankUpPopup>("RankUpPopup"));
			Set(manager, "m_RankUpRewardPopup", AddRewardPopup("RankUpRewardPopup"));
			Set(manager, "m_RewardPopup", AddRewardPopup("RewardPopup"));
			Set(manager, "m_ChallengeCompletePopup", Add<ChallengeCompletePopup>("ChallengeCompletePopup"));
			UnlockPopup unlock = Add<UnlockPopup>("UnlockPopup");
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
		object button = Get(a_Popup, a_ButtonField);
		GameObject go = button is Component ? ((Component)button).gameObject : (GameObject)button;
		go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
	}

	public static object Get(object a_Target, string a_Field)
	{
		return Field(a_Target, a_Field).GetValue(a_Target);
	}

	private static T Add<T>(string a_Name) where T : Component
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

	private static void Set(object a_Target, string a_Field, object a_Value)
	{
		Field(a_Target, a_Field).SetValue(a_Target, a_Value);
	}

	private static FieldInfo Field(object a_Target, string a_Field)
	{
		for (System.Type type = a_Target.GetType(); type != null; type = type.BaseType)
		{
			FieldInfo field = type.GetField(a_Field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
			if (field != null)
			{
				return field;
			}
		}
		throw new System.MissingFieldException(a_Target.GetType().Name, a_Field);
	}
}
