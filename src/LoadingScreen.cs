/*
 * Keeps one loading overlay alive across scene loads. CreateInstance builds it from a Resources
 * prefab and starts it inactive. Static Get, Show and Hide reach that instance. Show picks a
 * random localisation key for the tip label from a set chosen by mode: menu tips alone, or core
 * tips combined with campaign, PvP or event tips. Show and Hide act only when the shown state
 * actually changes. An optional set of tutorial screens can be instantiated under a parent and
 * shown in place of the normal load screen.
 */
using UnityEngine;

public sealed class LoadingScreen : MonoBehaviour
{
	private const string LoadingScreenPath = "UI/UIRoot_LoadingScreen";

	[SerializeField]
	private TutorialLoadingScreens m_TutorialLoadingScreensPrefab = null;
	[SerializeField]
	private Transform m_TutorialLoadingScreensParent = null;
	[SerializeField]
	private GameObject m_NormalLoadScreen = null;

	[SerializeField]
	private UILabel m_TipsLabel = null;
	[SerializeField]
	private string[] m_MenusLocalisedTips = null;
	[SerializeField]
	private string[] m_CoreGameLocalisedTips = null;
	[SerializeField]
	private string[] m_CampaignLocalisedTips = null;
	[SerializeField]
	private string[] m_PVPLocalisedTips = null;
	[SerializeField]
	private string[] m_EventLocalisedTips = null;

	public enum ETipsType
	{
		Menus,
		Campaign,
		PvP,
		Event
	}

	/// <summary>
	/// Null until CreateInstance and again after DestroyInstance; Get only logs in that case and
	/// returns null, so Show and Hide then throw.
	/// </summary>
	private static LoadingScreen m_Instance = null;

	private GameObject m_CachedGameObject = null;
	/// <summary>
	/// Lets repeated Show calls keep the current tip instead of picking a new one.
	/// </summary>
	private bool m_IsShown = false;

	private TutorialLoadingScreens m_TutorialScreens = null;

	public static LoadingScreen Get()
	{
		if(m_Instance == null)
		{
			Debug.LogError("LoadingScreen.Get(): No instance of the LoadingScreen has been found!");
		}
		return m_Instance;
	}

	public static void Show(ETipsType a_TipsType)
	{
		Get().ShowImp(a_TipsType);
	}

	public static void Hide()
	{
		Get().HideImp();
	}

	public static void CreateInstance()
	{
		if(m_Instance != null)
		{
			Debug.LogError("LoadingScreen.CreateInstance(): This class is supposed to have only one instance!");
			return;
		}

		LoadingScreen prefab = Resources.Load(LoadingScreenPath, typeof(LoadingScreen)) as LoadingScreen;
		m_Instance = Object.Instantiate(prefab) as LoadingScreen;
		m_Instance.m_CachedGameObject = m_Instance.gameObject;
		// Kept across scene loads and left inactive until ShowImp activates it.
		Object.DontDestroyOnLoad(m_Instance.m_CachedGameObject);
		m_Instance.m_CachedGameObject.SetActive(false);
	}

	public static bool DoesInstanceExist()
	{
		return m_Instance != null;
	}

	public static void DestroyInstance()
	{
		// Requires an existing instance; the static reference is cleared before the object is
		// destroyed.
		GameObject deadInstance = m_Instance.gameObject;
		m_Instance = null;
		Object.Destroy(deadInstance);
	}

	/// <summary>
	/// Must run before ShowTutorialLoadScreen or HideTutorialLoadScreen, which use
	/// m_TutorialScreens without a null check.
	/// </summary>
	public void LoadTutorialScreens()
	{
		m_TutorialScreens = Object.Instantiate(m_TutorialLoadingScreensPrefab) as TutorialLoadingScreens;
		Transform tutorialScreensTransform = m_TutorialScreens.transform;
		// Resets the local transform so the tutorial screens sit at the parent's origin with unit
		// scale.
		tutorialScreensTransform.parent = m_TutorialLoadingScreensParent;
		tutorialScreensTransform.localRotation = Quaternion.identity;
		tutorialScreensTransform.localPosition = Vector3.zero;
		tutorialScreensTransform.localScale = Vector3.one;
	}

	public void ShowTutorialLoadScreen(int a_ScreenIndex)
	{
		m_TutorialScreens.ShowScreen(a_ScreenIndex);
		m_NormalLoadScreen.SetActive(false);
	}

	public void HideTutorialLoadScreen()
	{
		m_TutorialScreens.HideScreen();
		m_NormalLoadScreen.SetActive(true);
	}

	public void DestroyTutorialScreens()
	{
		if(m_TutorialScreens != null)
		{
			Destroy(m_TutorialScreens.gameObject);
			// Restores the normal screen in case a tutorial screen had hidden it.
			m_NormalLoadScreen.SetActive(true);
		}
	}

	private void ShowImp(ETipsType a_TipsType)
	{
		if(!m_IsShown)
		{
			string[] tipsSet = null;
			// Menus uses only the menu tips; the other modes put the core tips first and the
			// mode-specific tips after them.
			switch(a_TipsType)
			{
			case ETipsType.Menus:
				{
					tipsSet = m_MenusLocalisedTips;
				}
				break;
			case ETipsType.Campaign:
				{
					tipsSet = CombineTipsCollections(m_CoreGameLocalisedTips, m_CampaignLocalisedTips);
				}
				break;
			case ETipsType.PvP:
				{
					tipsSet = CombineTipsCollections(m_CoreGameLocalisedTips, m_PVPLocalisedTips);
				}
				break;
			case ETipsType.Event:
				{
					tipsSet = CombineTipsCollections(m_CoreGameLocalisedTips, m_EventLocalisedTips);
				}
				break;
			default:
				break;
			}

			if(tipsSet != null &&
					tipsSet.Length > 0)
			{
				// The int overload of Random.Range excludes the maximum, so 5 tips give an index
				// from 0 to 4.
				int tipIndex = UnityEngine.Random.Range(0, tipsSet.Length);
				string localisedTip = tipsSet[tipIndex];
				// The tip strings are localisation keys, and the label resolves the text from the
				// key.
				m_TipsLabel.localize.key = localisedTip;
			}

			m_CachedGameObject.SetActive(true);
			m_IsShown = true;
		}
	}

	private string[] CombineTipsCollections(string[] a_CollectionA, string[] a_CollectionB)
	{
		int index = 0;
		// Example: 3 core tips and 2 campaign tips give a 5-slot array, with the core tips in
		// slots 0 to 2.
		string[] combinedCollection = new string[a_CollectionA.Length + a_CollectionB.Length];
		foreach(string tip in a_CollectionA)
		{
			combinedCollection[index++] = tip;
		}
		foreach(string tip in a_CollectionB)
		{
			combinedCollection[index++] = tip;
		}
		return combinedCollection;
	}

	private void HideImp()
	{
		if(m_IsShown)
		{
			m_CachedGameObject.SetActive(false);
			m_IsShown = false;
		}
	}
}
