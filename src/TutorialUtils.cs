/*
 * Gathers tutorial helpers: tuning constants, guide popups, the scripted PvP opponent and the
 * final tutorial steps. Guides are loaded from Resources by enum name, instantiated and queued so
 * that only the front one is started; ClearFrontGuideFromQueue removes it and starts the next. The
 * guides on/off flag is read from PlayerPrefs on first use and then kept in memory. The tutorial
 * opponent is deserialized once from an XML resource and cached until the tutorial completes.
 * CompleteTutorial logs in again, asks for a name, renames the player and then completes the
 * tutorial, merging the challenges both server calls report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using static GameData;

public static class TutorialUtils
{
    const string m_TutorialDataFileName = "Tutorial/TutorialPvPAttack";
    const string m_UnavailableNameLabel = "Label_Error_NameInUse";
    const string m_UnavailableNameTitleLabel = "Label_Error_NameInUseTitle";
    const string m_UnavailableNameOkLabel = "Button_OK";
    const string m_ProfaneNameLabel = "Label_Error_NameIsProfane";
    const string m_ProfaneNameTitleLabel = "Label_Error_NameIsProfaneTitle";
    const string m_ProfaneNameOkLabel = "Button_OK";
    const string m_EnabledGuidesKeyName = "EnabledGuides";

	public const string CoreGameTutorialManagerPath = "Tutorial/CoreGameTutorial";
	public const string MenusTutorialManagerPath = "Tutorial/MenusTutorial";
	public const string GuidesPath = "Tutorial/Guides/";

    public const float CoreTutorialSplineStartTime = 56f;
    public const float SquadStatsMultiplier = 2.2f;
    public const float CoreTutorialEnemyHealthMultiplier = 0.4f;
    public const float CoreTutorialStandoffEnemyHealthMultiplier = 0.5f;
    public const int SquadDamageForWrench = 1000;
    public const int RPSEnemyHealthIncrease = 1000;
    public const int ShieldTutorialThreatLevel = 9001;
    
    public const int LocalXPForDistrict01 = 200;	// this is also defined as GameValues.XpForDistrict01, keep them in sync
    public const int LocalCoinsForRankUp = 1;	// this is also defined as GameValues.CoinsForRankUp, keep them in sync
    public const int LocalCoinsPerMission = 1;
    public const int LocalGainedTrophies = 5;	// this is also defined as GameValues.GainedTrophies, keep them in sync
	public const int CreditsPerSiloPvPDummy = 200;
	public const int MinimumFusionCredits = 150;

    /// <summary>
    /// Null until first loaded and cleared again once the tutorial completes, so a later call
    /// reloads the XML.
    /// </summary>
    static PlayerData m_CachedTutorialPlayerData;

	static List<Guide> m_GuidesQueue = new List<Guide>();
	/// <summary>
	/// -1 means not yet read from PlayerPrefs; 1 is enabled and 0 disabled.
	/// </summary>
	static int m_GuidesEnabled = -1;

	public static Vector3 FoundryZoomPosition()
	{
		return new Vector3(-70, 40, -60);
	}

	public static bool IsTutorialCompleted()
	{
		return Player.Get().IsTutorialCompleted();
	}

	public static bool IsTutorialStarted()
	{
		return Player.Get().IsTutorialStarted();
	}

	public static bool AreGuidesEnabled()
	{
		// Guides show only after the tutorial is completed, even when the flag is on.
		return (IsGuidesFlagEnabled() && IsTutorialCompleted());
	}

	public static bool IsGuidesFlagEnabled()
	{
		if(m_GuidesEnabled == -1)
		{
			// Defaults to enabled (1) when the key was never saved.
			m_GuidesEnabled = PlayerPrefs.GetInt(m_EnabledGuidesKeyName, 1);
		}

		return (m_GuidesEnabled == 1);
	}

	public static void TriggerGuide(Player.EGuides a_Guide)
	{
		Guide guide = InstantiateGuide(a_Guide);
		guide.InitGuide(a_Guide);
		AddGuideToQueue(guide);
	}

	static void AddGuideToQueue(Guide a_Guide)
	{
		m_GuidesQueue.Add(a_Guide);
        // Only a guide that lands in an empty queue starts here; later ones wait for
        // ClearFrontGuideFromQueue.
        if(m_GuidesQueue.Count == 1)
        {
            m_GuidesQueue[0].StartGuide();
        }
	}

	public static void ClearFrontGuideFromQueue()
	{
		// The queue must not be empty here, since RemoveAt(0) on an empty List throws
		// ArgumentOutOfRangeException.
		m_GuidesQueue.RemoveAt(0);
		if(m_GuidesQueue.Count > 0)
		{
			m_GuidesQueue[0].StartGuide();
		}
	}

	public static void ClearGuideQueue()
	{
		// Empties the queue without starting any further guide.
		m_GuidesQueue.Clear();
	}

	public static void EnableGuides(bool a_Enable)
	{
		m_GuidesEnabled = a_Enable ? 1 : 0;
		// The in-memory flag is updated as well, so IsGuidesFlagEnabled does not reread
		// PlayerPrefs.
		PlayerPrefs.SetInt(m_EnabledGuidesKeyName, m_GuidesEnabled);
	}

	static Guide InstantiateGuide(Player.EGuides a_Guide)
	{
		// A guide value named X loads the prefab at Tutorial/Guides/X.
		string guidePath = GuidesPath + a_Guide.ToString();
		Guide guidePrfb = (Guide)Resources.Load (guidePath, typeof(Guide));
		Guide guide = (Guide)GameObject.Instantiate (guidePrfb);
		return guide;
	}

	public static PlayerData GetTutorialPVPOpponentPlayerData()
	{
		if(m_CachedTutorialPlayerData == null)
		{
			TextAsset xmlFile = Resources.Load(m_TutorialDataFileName, typeof(TextAsset)) as TextAsset;
			Debug.Log ("Loading (" + m_TutorialDataFileName + ")");

			// On a missing file or a parse failure the error is logged and null is returned; the
			// cache stays null, so the next call tries again.
			if(xmlFile == null)
			{
				Debug.LogError("Failed to load Tutorial PvP Data");
			}
			else
			{
				try
				{
					XmlSerializer serializer = new XmlSerializer(typeof(PlayerDataXML));
					PlayerDataXML playerData;
					using (StringReader textReader = new StringReader(xmlFile.text))
					{
						playerData = (PlayerDataXML)serializer.Deserialize(textReader);
					}

					m_CachedTutorialPlayerData = new PlayerData(-1, false, playerData, PlayerData.ERecentRaidDebug.DoNothing);
				}
				catch(Exception e)
				{
					Debug.LogError(string.Format("Failed to load Tutorial PvP Data: {0}", e.Message));
				}
			}
		}

		return m_CachedTutorialPlayerData;
	}

	// Call on first node of the tutorial
	public static void CompleteTutorial(PlayerData a_PlayerData, Action<List<ChallengeProgress>> a_OnComplete)
	{
		GameObject waitingScreen = PopupManager.Get().WaitingScreen;
		waitingScreen.SetActive(true);

		// The waiting screen hides once the relogin callback has opened the name popup; the later
		// server calls show and hide their own waiting screen.
		Player.Get().ReLogInWithoutDataSync(() => 
		{
			RenameAndFinishTutorial(a_PlayerData, a_OnComplete);
			waitingScreen.SetActive(false);
		});
	}

	static void RenameAndFinishTutorial(PlayerData a_PlayerData, Action<List<ChallengeProgress>> a_OnComplete)
	{
		LoginPopup popup = PopupManager.Get().LoginPopup;
		popup.Activate((string a_Name) =>
		{
			PopupManager.Get().ShowWaitingScreen();
			Player.Get().Rename(a_Name, (List<ChallengeProgress> a_NewlyCompletedChallengesFromRename) =>
			{
				// Completion is requested only after a successful rename, so the challenges from
				// both calls can be merged.
				Player.Get().CompleteTutorial(a_PlayerData, (List<ChallengeProgress> a_NewlyCompletedChallengesFromCompleteTutorial) =>
				{
					m_CachedTutorialPlayerData = null;
					PopupManager.Get().HideWaitingScreen();

					List<ChallengeProgress> localNewlyCompletedChallenges = ChallengeUtils.MergeChallengeLists(a_NewlyCompletedChallengesFromCompleteTutorial, a_NewlyCompletedChallengesFromRename);

					// Without a callback the merged challenges are shown as completion popups
					// instead.
					if(a_OnComplete != null)
					{
						a_OnComplete(localNewlyCompletedChallenges);
					}
					else
					{
						Popups.ShowChallengeCompletePopups(localNewlyCompletedChallenges);
					}
				});
				// The name popup closes as soon as the rename succeeds, before the
				// tutorial-completion call returns.
				popup.Deactivate();
			},
			(ServerAPI.EErrorCode a_Error) =>
			{
				// Only a name in use or a profane name gets a message; any other error just hides
				// the waiting screen, and no error path closes the name popup.
				if(a_Error == ServerAPI.EErrorCode.NameAlreadyUsed)
				{
					PopupManager.Get().OkPopup.ActivateWithTitle(m_UnavailableNameTitleLabel, m_UnavailableNameLabel, m_UnavailableNameOkLabel, null);
				}
				else if(a_Error == ServerAPI.EErrorCode.NameIsProfane)
				{
					PopupManager.Get().OkPopup.ActivateWithTitle(m_ProfaneNameTitleLabel, m_ProfaneNameLabel, m_ProfaneNameOkLabel, null);
				}
				PopupManager.Get().HideWaitingScreen();
			});
		});
	}
}
