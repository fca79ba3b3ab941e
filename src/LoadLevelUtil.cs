using System;
using System.Collections;
using UnityEngine;

public static class LoadLevelUtil
{
	public const string AttackGameplaySceneName = "attack_gameplay";
	public const string ObjectPoolsSceneName = "object_pools";
	public const string EmptySceneName = "emptyScene";
	public const string StartupSceneName = "StartupScene";
	public const string PlayerBaseSceneName = "playerbase01";
	public const string BaseEditorSceneName = "base_editor";
	public const string BaseAttackSceneName = "base_attack";

	private static Action readyCallback;
	private static EGamePhase ms_GamePhase = EGamePhase.None;

	/// <summary>
	/// True from LoadLevel until FinishedLoading is called. Completing the coroutine does not clear
	/// it.
	/// </summary>
	public static bool CurrentlyLoading { get; private set; }

	public static EGamePhase GetGamePhase()
	{
		return ms_GamePhase;
	}

	/// <summary>
	/// Shows the loading screen first, so it covers the whole load. The caller must call
	/// FinishedLoading to hide it.
	/// </summary>
	public static void LoadLevel(string a_SceneName, string a_AdditionalScene, EGamePhase a_GamePhase, LoadingScreen.ETipsType a_TipsType, Action a_OnCompleted = null)
	{
		CurrentlyLoading = true;

		LoadingScreen.Show(a_TipsType);

		CoroutineExecutor.Get().StartCoroutine(
			LoadLevelCoroutine(a_SceneName, a_AdditionalScene, a_GamePhase, a_TipsType, a_OnCompleted));
	}

	public static void FinishedLoading()
	{
		LoadingScreen.Hide();
		CurrentlyLoading = false;
	}

	public static void QuitApplication()
	{
		CoroutineExecutor.Get().StartCoroutine(QuitApplicationDelay());
	}

	public static IEnumerator QuitApplicationDelay()
	{
		// We set timeScale to 0 but still have two more frames to go through for proper quit
		Time.timeScale = 0;

		yield return null;

		// Run through one more frame with timeScale 0
		yield return null;

		Application.Quit();
	}

	/// <summary>
	/// Tears down the session, singletons and managers, then reloads the startup scene. Static
	/// state in other classes is reset explicitly because it survives a scene load.
	/// </summary>
	public static void RestartApplication()
	{
		if (Session.Instance.IsAlive) Session.Instance.EndSession();
		ServerAPI.DestroyInstance();
		Player.DestroyInstance();

		if (InAppPurchases.Exists()) InAppPurchases.Instance.Reset();

        MissionLoader.ResetState();
		BaseEditor.ResetState();
		TutorialUtils.ClearGuideQueue();

		AssetManager.GetInstance().EvictAll();
        UnityEngine.Object.Destroy(DLCManager.GetInstance().gameObject);
        UnityEngine.Object.Destroy(AudioController.Instance.gameObject);
        UnityEngine.Object.Destroy(LocalNotificationScheduler.GetInstance().gameObject);
        ErrorUtils.DestroyErrorPopup();

        // Ensure that this pops up before loading the Startup scene
        if (!LoadingScreen.DoesInstanceExist())
        {
            LoadingScreen.CreateInstance();
        }
        // Unpausing happens only after the startup scene has loaded, because LoadLevelCoroutine
        // pauses the game partway through.
        LoadLevel(StartupSceneName, null, EGamePhase.None, LoadingScreen.ETipsType.Menus, () => {
            PauseManager.Unpause();
            if (AnalyticsManager.HasInstance())
            {
                AnalyticsManager.Get().OnRestartApplication();
            }
        });
    }

	/// <summary>
	/// Fades all audio over 0.6 seconds, then waits until every registered AudioObject stops before
	/// destroying them. If the controller disappears, it stops waiting early.
	/// </summary>
	public static IEnumerator StopAllAudio()
	{
		var audioObjects = RegisteredComponentController.GetAllOfType<AudioObject>();
		AudioController.StopAll(0.6f);

		while (AudioController.DoesInstanceExist() && IsAnyPlaying(audioObjects))
		{
			yield return null;
		}

		for (int i = 0; i < audioObjects.Length; ++i)
		{
			ObjectPoolController.Destroy(audioObjects[i].gameObject);
		}
	}

	private static bool IsAnyPlaying(AudioObject[] a_AudioObjects)
	{
		foreach (AudioObject audioObject in a_AudioObjects)
		{
			if (audioObject.IsPlaying())
			{
				return true;
			}
		}

		return false;
	}

	private static void LoadBaseEditor(LoadingScreen.ETipsType a_TipsType, Action a_OnCompleted)
	{
		LoadLevel(PlayerBaseSceneName, BaseEditorSceneName, EGamePhase.BaseEditor, a_TipsType, a_OnCompleted);
	}

	public static void LoadHQ(LoadingScreen.ETipsType a_TipsType)
	{
		LoadBaseEditor(a_TipsType, null);
	}

	private static IEnumerator LoadLevelCoroutine(string a_SceneName, string a_AdditionalScene, EGamePhase a_GamePhase, LoadingScreen.ETipsType a_TipsType, Action a_OnCompleted)
	{
		// The phase is set before preloading, so GetGamePhase already reports the target phase
		// during the load.
		ms_GamePhase = a_GamePhase;

		Coroutine audioCoroutine = CoroutineExecutor.Get().StartCoroutine(StopAllAudio());

		// Pools must finish initialising before they can be disabled and preloaded.
		while (ObjectPoolManager.IsInitialising)
		{
			yield return null;
		}

		ObjectPoolManager.DisablePools();
		// Preloads pool objects while yielding at about 30 frames per second, so the loading
		// screen keeps animating.
		yield return CoroutineExecutor.Get().StartCoroutine(ObjectPoolManager.PreloadForPhase(a_GamePhase, new FixedTimedYield(1f/30, true)));
		PauseManager.Pause();

		AssetManager.GetInstance().EvictAllAssetsExcept(a_GamePhase);

		// Clear the shader cache so new shaders can be compiled.
		// This saves memory as all the old shader programs that we aren't using will be removed from memory.
		Handheld.ClearShaderCache();

		// We need to stop all the audio before loading the new scene otherwise it doesn't work
		yield return audioCoroutine;

		// Additive scenes load only after the main scene, which replaces everything else.
		yield return Application.LoadLevelAsync(a_SceneName);

		if (!string.IsNullOrEmpty(a_AdditionalScene))
		{
			yield return Application.LoadLevelAdditiveAsync(a_AdditionalScene);
		}

		// Waits one frame so objects in the new scenes run Awake and Start before the completion
		// callback.
		yield return null;
        if (AnalyticsManager.HasInstance())
        {
            AnalyticsManager.Get().TrackLoad(AnalyticsManager.ELoadStep.Level_Loaded);
        }

		if (a_OnCompleted != null)
		{
			a_OnCompleted();
		}
	}

	[Flags]
	public enum EGamePhase
	{
		/// <summary>
		/// A flags enum. Pools match a phase when the bitwise AND is nonzero, so None matches no
		/// pool.
		/// </summary>
		None = 0,               // Used temporarily while jumping from one scene to another (no pooled gameObjects are around)
		BaseEditor = 1 << 0,    // Used in base editor
		Campaign = 1 << 1,      // Used in missions from Campaign
		PvP = 1 << 2,           // Used in missions from Pvp
		BossEvent = 1 << 3,     // Used in missions from BossEvent
		GamePlay = Campaign | PvP | BossEvent,
		/// <summary>
		/// PvP appears in both GamePlay and Base, so pools tagged with either preload for PvP.
		/// </summary>
		Base = BaseEditor | PvP,
		/// <summary>
		/// -1 sets every bit, so it matches every phase.
		/// </summary>
		All = -1                // Used as base phase for all pools
	}
}
