/*
 * Drives the boot sequence: Start shows the splash, loads pre-localisation and the audio
 * controller, registers download handlers, starts DLC handling, then holds the splash for at least
 * its minimum duration. When DLC handling finishes, GotoGame runs as a separate coroutine that
 * loads main localisation, in-app purchases and the pools scene, then enters the tutorial or the
 * HQ. The two coroutines meet through m_SplashScreensFinished, which GotoGame waits on, and
 * m_WillDisplayTutorialScreens, which stops Start from hiding the splash when tutorial story
 * screens will replace it. The download callbacks drive the progress bar, file counter and waiting
 * screen.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(ServerInitialiser))]
public sealed class StartupScreen : MonoBehaviour
{
	private const string AudioControllerPrefab = "Sounds/GSAudioController";
	[SerializeField] private float m_SplashScreenDuration = 1.5f;
	[SerializeField] private UIFilledSprite m_ProgressBar;
	[SerializeField] private UILabel m_DownloadLabel;
	[SerializeField] private GameObject m_NodesToShowWhenDownloading;

	[SerializeField] private GameObject m_SplashScreenIcon1;
	[SerializeField] private GameObject m_SplashScreenIcon2;
	[SerializeField] private GameObject m_SplashScreenBackground;

	[SerializeField] private GameObject m_WaitingScreen;
	[SerializeField] private OkCancelPopup m_SkipTutorialPopup;
	[SerializeField] private GameObject[] m_ElementsToHideOnSkipTutorialPopup;

	private int m_TotalFileNumber;
	private bool m_SplashScreensFinished;
	private bool m_WillDisplayTutorialScreens;

	
	private void Awake()
	{
		if(m_ProgressBar != null)
		{
			m_ProgressBar.fillAmount = 0.0f;
		}
		
		m_NodesToShowWhenDownloading.SetActive(false);
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	private IEnumerator Start()
	{
		if(LoadingScreen.DoesInstanceExist())
		{
			LoadingScreen.DestroyInstance();
		}

		// start server stuff
		ServerAPI.CreateInstance(GetComponent<ServerInitialiser>());
		
		ShowSecondSplashScreen();
		
		// The deadline is taken before loading, so load time counts toward the splash duration;
		// realtimeSinceStartup keeps it independent of time scale.
		float endDisplayTime = Time.realtimeSinceStartup + m_SplashScreenDuration;
		yield return null;

		yield return Localization.instance.LoadPreLocalisation();
		yield return null;

		AssetManager.AssetLoader<GameObject> loader;
		yield return AssetManager.GetInstance().LoadAsset<GameObject>(AudioControllerPrefab, out loader, LoadLevelUtil.EGamePhase.None);
		
		var audioController = (GameObject)Instantiate(loader.Result);
		DontDestroyOnLoad(audioController);

		// Handlers are registered before DLCManager.StartUp so download events and the finish
		// callback that launches GotoGame have a target.
		SetViewCallbacks();
		DLCManager.StartUp();

		while(Time.realtimeSinceStartup < endDisplayTime)
		{
			yield return null;
		}

		// This flag is only true if GotoGame has already reached its tutorial check; the splash
		// then stays up and GotoGame later hides it by deactivating every child of this object.
		if(!m_WillDisplayTutorialScreens)
		{
			HideSplashScreens();
		}

		m_SplashScreensFinished = true;
	}

	private void ShowFirstSplashScreen()
	{
		m_SplashScreenIcon1.SetActive(true);
		m_SplashScreenIcon2.SetActive(false);
	}

	private void ShowSecondSplashScreen()
	{
		m_SplashScreenIcon1.SetActive(false);
		m_SplashScreenIcon2.SetActive(true);
	}

	private void HideSplashScreens()
	{
		m_SplashScreenIcon1.SetActive(false);
		m_SplashScreenIcon2.SetActive(false);
		m_SplashScreenBackground.SetActive(false);
	}

	private IEnumerator GotoGame()
	{
		if(TutorialUtils.IsTutorialCompleted())
		{
			GameCenterManager.Authenticate();
		}
		
		AnalyticsManager.Get().TrackLoad(AnalyticsManager.ELoadStep.Session_Start);
		
		LoadingScreen.CreateInstance();
		
		// Tutorial specific checks
		if (!Player.Get().IsTutorialStageCompleted(Player.ETutorialStages.CoreGame))
		{
			m_WillDisplayTutorialScreens = true;
			LoadingScreen.Get().LoadTutorialScreens();
		}
		
		// Restores saved volumes: a category named X reads the key XVolume, and a category with no
		// saved key keeps its current volume.
		foreach(AudioCategory category in AudioController.Instance.AudioCategories)
		{
			if(PlayerPrefs.HasKey(category.Name + "Volume"))
			{
				float soundVol = PlayerPrefs.GetFloat(category.Name + "Volume");
				category.Volume = soundVol;
			}
		}
		
		yield return null;
		
		if(!InAppPurchases.Exists())
		{	
			InAppPurchases.Create();
		}

		yield return Localization.instance.LoadMainLocalisation();
		AnalyticsManager.Get().TrackLoad(AnalyticsManager.ELoadStep.Localisation_Loaded);
		
		// Localisation and store setup overlap the splash; the game only proceeds once Start has
		// finished the minimum splash time.
		while(!m_SplashScreensFinished)
		{
			yield return null;
		}
		
		// Hide splash screens and display story screens in case of tutorial
		if(m_WillDisplayTutorialScreens)
		{
			LoadingScreen.Show(LoadingScreen.ETipsType.Campaign);
			LoadingScreen.Get().ShowTutorialLoadScreen(0);
			yield return null;

			foreach(Transform t in transform)
			{
				t.gameObject.SetActive(false);
			}
		}

		if(!ObjectPoolManager.WasPoolsSceneLoadStarted())
		{
			yield return ObjectPoolManager.LoadPoolsScene();
		}
		AnalyticsManager.Get().TrackLoad(AnalyticsManager.ELoadStep.Poolscene_Loaded);

		if(!TutorialUtils.IsTutorialCompleted())
		{
			StartTutorial();
		}
		else
		{
			LoadLevelUtil.LoadHQ(LoadingScreen.ETipsType.Menus);
		}
	}

	private void StartTutorial()
	{
		ServerAPI.Get().LogOut();

		// The first incomplete stage decides the start point: tutorial missions 0, 1 and 2 go with
		// the CoreGame, Mission01 and PvPMission stages, while the Fuel and PvPBriefing stages
		// start from the HQ.
		if (!Player.Get().IsTutorialStageCompleted(Player.ETutorialStages.CoreGame))
		{
			// Before the core game stage, all saved preferences are wiped, including the volume
			// keys read earlier in GotoGame.
			PlayerPrefs.DeleteAll();
			
			if(!Player.Get().IsTutorialStageCompleted(Player.ETutorialStages.TutorialStart))
			{
				Player.Get().CompleteTutorialStage(Player.ETutorialStages.TutorialStart);
			}

			TutorialMissionStarter.StartTutorialMission(0);
		}
		else if (!Player.Get().IsTutorialStageCompleted(Player.ETutorialStages.Fuel))
		{
			LoadLevelUtil.LoadHQ(LoadingScreen.ETipsType.Menus);
		}
		else if (!Player.Get().IsTutorialStageCompleted(Player.ETutorialStages.Mission01))
		{
			LoadingScreen.Show(LoadingScreen.ETipsType.Campaign);
			TutorialMissionStarter.StartTutorialMission(1);
		}
		else if (!Player.Get().IsTutorialStageCompleted(Player.ETutorialStages.PvPBriefing))
		{
			LoadLevelUtil.LoadHQ(LoadingScreen.ETipsType.Menus);
		}
		else if (!Player.Get().IsTutorialStageCompleted(Player.ETutorialStages.PvPMission))
		{
			LoadingScreen.Show(LoadingScreen.ETipsType.PvP);
			TutorialMissionStarter.StartTutorialMission(2);
		}
		else
		{
			LoadLevelUtil.LoadHQ(LoadingScreen.ETipsType.Menus);
		}
	}

	private void SetViewCallbacks()
	{
		DownloadManager.ProgressUpdateCallback = DownloadProgressUpdate;

		DLCManager.GetInstance().OnDownloadStarted = OnDownloadStarted;
		DLCManager.GetInstance().OnFileDownloaded = OnFileDownloaded;
		DLCManager.GetInstance().OnDownloadEnded = OnDownloadEnded;
		DLCManager.GetInstance().OnFinish = delegate()
		{ StartCoroutine(GotoGame()); };

		DLCManager.GetInstance().OnDownloadProgressHalted = OnDownloadProgressHalted;
		DLCManager.GetInstance().OnDownloadProgressResumed = OnDownloadProgressResumed;
	}

	private void OnDownloadStarted(int a_Total)
	{
		m_NodesToShowWhenDownloading.SetActive(true);
		m_ProgressBar.fillAmount = 0.0f;
		
		// The counter starts at file 1 of a_Total, and the total is kept for OnFileDownloaded.
		m_DownloadLabel.localize.ReplacekeyWithString("Replace_FilesToDownload", a_Total.ToString());
		m_DownloadLabel.localize.ReplacekeyWithString("Replace_FilesDownloaded", "1");
		
		m_TotalFileNumber = a_Total;
	}

	private void OnFileDownloaded(int a_Processed)
	{
		// a_Processed counts finished files, so the label shows the next one: with 5 files and 2
		// done it shows 3. The bar resets for that file, and after the last file the label is left
		// unchanged.
		if(a_Processed < m_TotalFileNumber)
		{
			m_DownloadLabel.localize.ReplacekeyWithString("Replace_FilesDownloaded", (1 + a_Processed).ToString());
			m_ProgressBar.fillAmount = 0.0f;
		}
	}
	
	private void OnDownloadEnded()
	{
		m_NodesToShowWhenDownloading.SetActive(false);
	}

	private void DownloadProgressUpdate(int a_Amount)
	{
		// a_Amount is a percentage, so 50 gives a fill of 0.5.
		m_ProgressBar.fillAmount = a_Amount / 100.0f;
	}

	private void OnDownloadProgressHalted()
	{
		m_WaitingScreen.SetActive(true);
	}

	public void OnDownloadProgressResumed()
	{
		m_WaitingScreen.SetActive(false);
	}
}
