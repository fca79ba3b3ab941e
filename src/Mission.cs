/*
 * Loads and sets up an attack mission as the single live instance reached through CurrentMission.
 * Awake registers the instance and starts one coroutine chain: route light probes and lightmaps,
 * the route's static scenes, then a reload step. The reload step clears earlier dynamic objects
 * and pools, loads the dynamic and gameplay scenes, and builds or assigns the camera and squad
 * splines. It then loads the opponent base for PVP, sets up unit slots or the boss slot and the
 * squad, ends loading and starts any tutorial. m_RouteDescription is read as soon as Awake runs,
 * and MissionLoader.CurrentMission supplies the mission type and data throughout.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using static GameData;
using UnityEngine;

public sealed class Mission : MonoBehaviour
{
	/// <summary>
	/// Folder prefix for light probe assets; LoadLightProbes appends a name derived from the first
	/// lightmap file name.
	/// </summary>
	private const string LightProbesFolder = "Lightprobes/";
	
	/// <summary>
	/// Names of scene objects looked up with GameObject.Find during attack-mode setup; the loaded
	/// scenes are expected to contain active objects with these names, because the results are used
	/// straight away.
	/// </summary>
	private const string UnitSlotsName = "enemies";
	private const string StandoffName = "standoff";
	private const string GameManagerName = "AttackGameManager";
	private const string SquadName = "Squad";
	/// <summary>
	/// Tag on the root objects of additively loaded dynamic scenes; they are gathered after loading
	/// so the next reload can destroy them.
	/// </summary>
	private const string DynamicSceneRootTag = "DynamicSceneRoot";
	
	#region Inspector variables
	/// <summary>
	/// Used as they are for PVP missions; other mission types instantiate the splines named in the
	/// route description instead.
	/// </summary>
	[SerializeField] private SplinePlayer m_CameraSpline;
	[SerializeField] private SplinePlayer m_SquadSpline;
	/// <summary>
	/// Route to load; hidden in the inspector and set through the RouteDescription property.
	/// </summary>
	[SerializeField, HideInInspector] private MissionList.RouteDescription m_RouteDescription;
	#endregion

	#region Members
	/// <summary>
	/// Every active object carrying DynamicSceneRootTag after the gameplay scenes load; destroyed
	/// and cleared on the next reload.
	/// </summary>
	private GameObject[] m_DynamicSceneObjectRoots;
	/// <summary>
	/// Parent for objects created at runtime, such as the squad spline and the tutorial; a new one
	/// is made by each gameplay scene load.
	/// </summary>
	private Transform m_DynamicObjectRoot;
	/// <summary>
	/// Spline players handed to Squad.Init; either instances loaded from Resources or, for PVP, the
	/// inspector splines.
	/// </summary>
	private SplinePlayer m_CameraSplineInstance;
	private SplinePlayer m_SquadSplineInstance;
	private Squad m_Squad;
	/// <summary>
	/// Created only while the PvP mission tutorial stage is incomplete, and started once loading
	/// has finished.
	/// </summary>
	private CoreGameTutorial m_CoreGameTutorial;
	#endregion
	
	#region Properties
	
	/// <summary>
	/// The live Mission; set in Awake and cleared in OnDestroy.
	/// </summary>
	private static Mission m_CurrentMission = null;
	public static Mission CurrentMission
	{
		get
		{
			return m_CurrentMission;
		}
	}
	
	public Squad Squad
	{
		get
		{
			return m_Squad;
		}
		// Refuses to replace an existing squad with another one, while null can always be
		// assigned; ReloadMissionScenes clears m_Squad directly, so the squad found after loading
		// is accepted.
		private set
		{
			if(value != null && m_Squad != null)
			{
				Debug.LogWarning("Mission.CurrentSquad.set(): Tried to set the current squad while there was one already!");
				return;
			}
				
			m_Squad = value;
		}
	}

	public Transform DynamicObjectRoot
	{
		get
		{
			return m_DynamicObjectRoot;
		}
	}

	/// <summary>
	/// Write-only; its value is consumed by the loading coroutine that Awake starts.
	/// </summary>
	public MissionList.RouteDescription RouteDescription
	{
		set
		{
			m_RouteDescription = value;
		}
	}
	#endregion

	#region MonoBehaviour
	private void Awake()
	{
		// A second Mission logs an error and returns without registering itself or loading
		// anything.
		if(m_CurrentMission != null)
		{
			Debug.LogError("Creating a mission when there is already one created");
			return;
		}
		m_CurrentMission = this;
		LoadMission();
	}
	
	private void OnDestroy()
	{
		m_CurrentMission = null; 
	}
	#endregion

	#region Private methods
	/// <summary>
	/// Clears state left by any earlier load, then loads the gameplay content and sets up the
	/// mission; it runs inside LoadScenes after the static scenes are in.
	/// </summary>
	private IEnumerator ReloadMissionScenes()
	{
		// Assigned directly rather than through the Squad setter, so that the setter further down
		// accepts the newly found squad.
		m_Squad = null;
		m_SquadSplineInstance = null;
		m_CameraSplineInstance = null;

		// Runtime objects and dynamic scene roots from a previous load go through
		// ObjectPoolController before new scenes are added.
		if (m_DynamicObjectRoot != null)
		{
			ObjectPoolController.Destroy(m_DynamicObjectRoot.gameObject);
			m_DynamicObjectRoot = null;
		}

		if (m_DynamicSceneObjectRoots != null)
		{
			foreach (GameObject root in m_DynamicSceneObjectRoots)
			{
				ObjectPoolController.Destroy(root);
			}
			m_DynamicSceneObjectRoots = null;
		}

		// Audio is stopped on a separate executor coroutine, so this method does not wait for it.
		CoroutineExecutor.Get().StartCoroutine(LoadLevelUtil.StopAllAudio());

		// Disable all the pool managers
		ObjectPoolManager.DisablePools();

		// Cleanup unused objects
		AsyncOperation unloadOp = Resources.UnloadUnusedAssets();

		// The asset unload started above keeps running while scenes load and is only awaited near
		// the end.
		IEnumerator coroutine;
		coroutine = LoadGameplayScenes();
		// Nested coroutines are stepped by hand and each yielded value is passed on, so their
		// async operations are awaited in order inside this coroutine.
		while (coroutine.MoveNext())
		{
			yield return coroutine.Current;
		}

		// Create the camera and squad splines
		if(MissionLoader.CurrentMission.MissionType == GameData.EMissionType.PVP)
		{
			// PVP takes the inspector splines as they are, without loading anything from
			// Resources.
			SetSplinePlayers(m_SquadSpline, m_CameraSpline);
		}
		else
		{
			CreateCameraAndSquadSplines(MissionLoader.CurrentMission.MissionType);
		}
		
		// Get references
		this.Squad = (Squad)FindObjectOfType(typeof(Squad));
		// The opponent base has to be loaded before InitialiseMissionAttackMode, which gathers PVP
		// unit slots from that base's districts.
		if(MissionLoader.CurrentMission.MissionType == GameData.EMissionType.PVP)
		{
			PVPPlayableMission pvpMission = (PVPPlayableMission)MissionLoader.CurrentMission;
			PlayerBase playerBase = PlayerBase.GetPlayerBase();
			yield return playerBase.LoadPlayerBase(pvpMission.OpponentPlayerData, PlayerBase.EUsage.AttackMode);
			playerBase.SetRaidDistrictData(pvpMission.RaidDistricts);
		}
		coroutine = InitialiseMissionAttackMode(MissionLoader.CurrentMission.MissionType);
		while(coroutine.MoveNext())
		{
			yield return coroutine.Current;
		}

		// If the unload has already finished, wait a single frame; otherwise wait for the
		// operation itself.
		if(unloadOp.isDone)
		{
			yield return null;
		}
		else
		{
			yield return unloadOp;
		}
		
		LoadingScreen.Get().DestroyTutorialScreens();
		
		// Loading is reported finished only after squad setup and the asset unload, and the game
		// is unpaused right after.
		LoadLevelUtil.FinishedLoading();
		PauseManager.Unpause();

		// Present only if InitialiseMissionAttackMode created it.
		if(m_CoreGameTutorial != null)
		{
			m_CoreGameTutorial.StartTutorial();
		}
	}
	
	/// <summary>
	/// Instantiates the camera and squad splines named at route index 0. Returns false without
	/// setting spline players when there is no route description, the camera name is empty, the
	/// squad name is empty for campaign, chapter-end or tutorial missions, or a load or
	/// instantiation fails. For other types an empty squad name is allowed, and the squad spline
	/// player passed on is then null.
	/// </summary>
	private bool CreateCameraAndSquadSplines(EMissionType a_MissionType)
	{
		if(m_RouteDescription != null)
		{
			SplinePlayer cameraSplinePlayer = null;
			SplinePlayer squadSplinePlayer = null;

			// Just one spline pair for now
			int route = 0;
			// Only element 0 is read, so both name arrays need at least one entry.
			string cameraSplineName = m_RouteDescription.CameraSplineNames[route];
			string squadSplineName = m_RouteDescription.SquadSplineNames[route];

			// A squad spline is required for normal, chapter end and tutorial missions
			bool squadSplineRequired = a_MissionType == EMissionType.CAMPAIGN ||
									 a_MissionType == EMissionType.CHAPTEREND ||
									 a_MissionType == EMissionType.TUTORIAL;

			if(string.IsNullOrEmpty(cameraSplineName) || (string.IsNullOrEmpty(squadSplineName) && squadSplineRequired))
			{
				Debug.LogError("Missing spline name for mission" + MissionLoader.CurrentMission.MissionID);
				return false;
			}
			
			bool foundCameraSpline = true;
			
			GameObject cameraSplineAsset = Resources.Load(cameraSplineName) as GameObject;
			if(cameraSplineAsset == null)
			{
				Debug.LogError("couldn't load camera spline " + cameraSplineName);
				foundCameraSpline = false;
			}
			else
			{
				GameObject cameraSplineGO = Instantiate(cameraSplineAsset) as GameObject;
				if(cameraSplineGO != null)
				{
					cameraSplinePlayer = cameraSplineGO.GetComponent<SplinePlayer>();
					cameraSplinePlayer.Mode = SplinePlayer.ESplinePlayerMode.Relative;
				}
				
				if(cameraSplinePlayer == null)
				{
					foundCameraSpline = false;
					Debug.LogError("Couldn't create camera spline!");
				}
			}

			bool foundSquadSpline = true;
			
			if (!string.IsNullOrEmpty(squadSplineName))
			{
				GameObject squadSplineAsset = Resources.Load(squadSplineName) as GameObject;
				if(squadSplineAsset == null)
				{
					Debug.LogError("couldn't load squad spline " + squadSplineName);
					foundSquadSpline = false;
				}
				else
				{
					GameObject squadSplineGO = Instantiate(squadSplineAsset) as GameObject;
					if(squadSplineGO != null)
					{
						squadSplinePlayer = squadSplineGO.GetComponent<SplinePlayer>();
						
						//parent squad spline to dynamic root to make sure the squad will be initialised after its spline is created.
						squadSplinePlayer.transform.parent = DynamicObjectRoot;
					}
				
					if(squadSplinePlayer == null)
					{
						foundSquadSpline = false;
						Debug.LogError("Couldn't create squad spline!");
					}
				}
			}

			// A failure on either spline aborts before SetSplinePlayers, leaving the stored spline
			// instances null.
			if(!foundCameraSpline || !foundSquadSpline)
			{
				Debug.LogError("Fatal error creating splines!");
				return false;
			}

			SetSplinePlayers(squadSplinePlayer, cameraSplinePlayer);
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Stores the spline players for Squad.Init and makes the camera spline drive the main camera
	/// by replacing its animated-object list with a single entry for Camera.main. The squad spline
	/// argument may be null.
	/// </summary>
	private void SetSplinePlayers(SplinePlayer a_SquadSplinePlayer, SplinePlayer a_CameraSplinePlayer)
	{
		m_CameraSplineInstance = a_CameraSplinePlayer;
		m_SquadSplineInstance = a_SquadSplinePlayer;

		// Configure the squad and animate the main camera object
		m_CameraSplineInstance.m_ObjectsToAnimate = new SplinePlayer.AnimatedObjectSettings[1];
		m_CameraSplineInstance.m_ObjectsToAnimate[0] = new SplinePlayer.AnimatedObjectSettings();
		m_CameraSplineInstance.m_ObjectsToAnimate[0].m_ObjectTransform = Camera.main.transform;
	}

	private void LoadMission()
	{
		StartCoroutine(LoadMissionCoroutine());
	}
	
	/// <summary>
	/// Runs in the coroutine Awake starts: lighting first, then the tutorial load screen if needed,
	/// then LoadScenes.
	/// </summary>
	private IEnumerator LoadMissionCoroutine()
	{
		//First load the light probe binary with its lightmaps.
		if (m_RouteDescription.lightmapPaths.Count > 0)
		{
			// Probes are loaded before lightmaps, and both are skipped when the route lists no
			// lightmap paths.
			IEnumerator lightprobeLoader = LoadLightProbes(m_RouteDescription.lightmapPaths);
			while (lightprobeLoader.MoveNext())
			{
				yield return lightprobeLoader.Current;
			}
			
			//Switch to the lightmap of this route.
			IEnumerator lightmapLoader = SwitchToLightmap(m_RouteDescription.lightmapPaths);
			while (lightmapLoader.MoveNext())
			{
				yield return lightmapLoader.Current;
			}
		}

		// Run coroutine to enable any tutorial load screen
		if(MissionLoader.CurrentMission.MissionType == EMissionType.TUTORIAL)
		{
			LoadingScreen.Get().ShowTutorialLoadScreen(1);
		}

		// Started as its own coroutine rather than stepped inline, so this coroutine ends here
		// while scene loading goes on.
		StartCoroutine(LoadScenes());
	}
	
	private IEnumerator LoadScenes()
	{
		// Load static scenes
		foreach (string sceneName in m_RouteDescription.staticScenes)
		{
			// Each static scene is awaited before the next one, so they load one at a time in list
			// order.
			yield return Application.LoadLevelAdditiveAsync(sceneName);
		}

		//Set the main light on all the shaders now that any containing scenes are set up
		LightingUtils.GetAndSetMainLightOnShaders(m_RouteDescription.m_MainLightName);

		IEnumerator missionCoroutine = ReloadMissionScenes();
		while (missionCoroutine.MoveNext())
		{
			yield return missionCoroutine.Current;
		}

		// Tracked only after the whole chain, including mission setup, has run.
		AnalyticsManager.Get().TrackLoad(AnalyticsManager.ELoadStep.Load_Complete);
	}

	/// <summary>
	/// Loads the route's dynamic scenes and then the shared attack gameplay scene, records the
	/// tagged scene roots and creates an empty root for runtime objects. That root must exist
	/// before splines and the tutorial are parented to it.
	/// </summary>
	private IEnumerator LoadGameplayScenes()
	{
		// Load dynamic scenes
		foreach (string sceneName in m_RouteDescription.dynamicScenes)
		{
			yield return Application.LoadLevelAdditiveAsync(sceneName);
		}

		// Load the gameplay scene
		yield return Application.LoadLevelAdditiveAsync(LoadLevelUtil.AttackGameplaySceneName);

		// Collects every active object with the tag across all loaded scenes, not only the ones
		// loaded here.
		m_DynamicSceneObjectRoots = GameObject.FindGameObjectsWithTag(DynamicSceneRootTag);
		GameObject dynamicRoot = new GameObject("Dynamic Object Root");
		m_DynamicObjectRoot = dynamicRoot.transform;
	}

	/// <summary>
	/// Gathers the targets the squad attacks, then initialises the squad, the in-game menu and any
	/// tutorial. Campaign-style missions fill the scene's enemy and standoff slots from the
	/// mission. PVP takes the unit slots from the opponent base's structures, and boss events set
	/// up the boss slot and minion spawners instead. The results go to PickupManager and
	/// Squad.Init.
	/// </summary>
	private IEnumerator InitialiseMissionAttackMode(EMissionType a_MissionType)
	{
		AvailableUnit[] squadUnits = MissionLoader.CurrentMission.SquadUnits;

		GameObject squadObject = GameObject.Find(SquadName);
		Squad squad = squadObject.GetComponent<Squad>();
		GameObject standoffObject = GameObject.Find(StandoffName);

		List<UnitSlot> allUnitSlots = null;
		List<Structure> allStructures = new List<Structure>();
		int numUnlockedDistrictsExcludingHQ = 0;

		GameObject managerObject = GameObject.Find(GameManagerName);
		PickupManager pickupManager = managerObject.GetComponent<PickupManager>();

		BossManager bossManager = null;
		// Boss events use the boss slot and leave allUnitSlots null; every other type builds a
		// slot list.
		if(a_MissionType != EMissionType.BOSSEVENT)
		{
			// Get all the units slots and unit slot specific components
			allUnitSlots = new List<UnitSlot>();
			if(a_MissionType != EMissionType.PVP)
			{
				// Any mission that is neither boss event nor PVP is cast to
				// CampaignPlayableMission here.
				CampaignPlayableMission campaignMission = (CampaignPlayableMission)MissionLoader.CurrentMission;
	            GameObject enemiesObject = GameObject.Find(UnitSlotsName);
				UnitSlot[] unitSlots = enemiesObject.GetComponentsInChildren<UnitSlot>();
				allUnitSlots.AddRange(unitSlots);

				UnitSlot[] standoffSlots = standoffObject.GetComponentsInChildren<EnemyStandoffSlot>();
				allUnitSlots.AddRange(standoffSlots);

				// Slots are initialised one after another; a slot that gets no unit from the
				// mission is skipped here and later removed if it has no spawned unit.
				foreach(UnitSlot slot in allUnitSlots)
				{
					AvailableUnit availableUnit;
					if(campaignMission.GetAvailableUnitOnSlot(slot.SlotID, out availableUnit))
					{
						yield return StartCoroutine(slot.Init(availableUnit));
					}
				}
			}
			else
			{
				// Get player units for PVP
				PlayerBase playerBase = PlayerBase.GetPlayerBase();
				foreach(District district in playerBase.Districts)
				{
					allStructures.AddRange(district.Structures);
				}
				// Passed to Squad.Init; stays 0 for non-PVP missions.
				numUnlockedDistrictsExcludingHQ = playerBase.DistrictsUnlocked;
				
				foreach(Structure structure in allStructures)
				{
					// Only structures of type UnitSlot are cast, and their slots join the list.
					if(structure.Definition.m_StructureType == GameData.EStructureType.UnitSlot)
					{
						StructureUnitSlot structureUnitSlot = structure as StructureUnitSlot;
						allUnitSlots.Add(structureUnitSlot.UnitSlot);
					}
				}
			}

			// Remove empty slots
			allUnitSlots.RemoveAll(delegate(UnitSlot s)
			{
				// Keeps only slots that hold a spawned unit, so PickupManager and the squad see
				// occupied slots only.
				return s.SpawnedUnit == null;
			});

			pickupManager.Init(allUnitSlots);
		}
		else
		{
			// Get the boss slot and initialise it
			BossSlot bossSlot = (BossSlot)FindObjectOfType(typeof(BossSlot));

			// Each minion spawner is hooked to the squad's attack multiplier hint events before
			// the boss slot is set up.
			MinionSpawner[] minionSpawners = (MinionSpawner[])FindObjectsOfType(typeof(MinionSpawner));
			foreach(MinionSpawner minionSpawner in minionSpawners)
			{
				squad.OnPlayAttackMultiplierAnimations += minionSpawner.PlayAttackMultiplierHintAnimation;
				squad.OnStopAttackMultiplierAnimations += minionSpawner.StopAttackMultiplierHintAnimation;
			}

			EventPlayableMission eventMission = (EventPlayableMission)MissionLoader.CurrentMission;
			// The boss slot reports its BossManager through the callback, which is read only after
			// the Init coroutine completes.
			yield return StartCoroutine(bossSlot.Init(eventMission.BossEventStage, minionSpawners, delegate(BossManager a_Result) { bossManager = a_Result; }));

			pickupManager.Init(bossManager);
		}

		// Init the squad
		bool allowSpeedUp = a_MissionType == EMissionType.PVP;
		// Boss events start at the standoff; speed-up is allowed only in PVP.
		bool startsFromStandoff = a_MissionType == EMissionType.BOSSEVENT;
		int winStealCredits = 0;
		
		if(a_MissionType == EMissionType.PVP)
		{
			PVPPlayableMission pvpMission = (PVPPlayableMission)MissionLoader.CurrentMission;
			// Credits the attacker can win, taken from the opponent's credits at the PVP HQ steal
			// percentage; 0 for other types.
			winStealCredits = MathFunctions.GetPercent(pvpMission.OpponentPlayerData.m_Credits, GameValues.PVPHQStealPercentage);
		}
		
		// PVP passes -1 instead of the route's camera standoff start.
		float cameraStandoffNormalizedStart = a_MissionType == EMissionType.PVP ? -1.0f : m_RouteDescription.m_CameraStandoffNormalizedStart;
		
		// Squad standoff slots come from the same standoff object for every mission type.
		SquadStandoffSlot[] squadStandoffSlots = standoffObject.GetComponentsInChildren<SquadStandoffSlot>();
		
		IEnumerator squadCoroutine = squad.Init(squadUnits, allUnitSlots, allStructures, numUnlockedDistrictsExcludingHQ,
			squadStandoffSlots, m_SquadSplineInstance, m_CameraSplineInstance, startsFromStandoff, allowSpeedUp,
			cameraStandoffNormalizedStart, winStealCredits, bossManager, pickupManager);
		while (squadCoroutine.MoveNext())
		{
	    	yield return squadCoroutine.Current;
		}
		
		// After squad setup, boss events move the camera spline to the route's standoff position.
		if(startsFromStandoff)
		{
			m_CameraSplineInstance.NormalizedTime = m_RouteDescription.m_CameraStandoffNormalizedStart;
		}
		
		// The menu is optional; when it is missing, the tutorial receives a null menu.
		InGameMenu inGameMenu = FindObjectOfType(typeof(InGameMenu)) as InGameMenu;

		if(inGameMenu != null)
		{
			inGameMenu.Init(squad);
		}
		
		// Check for tutorial
		if(!Player.Get().IsTutorialStageCompleted(Player.ETutorialStages.PvPMission))
		{
			// Created for any mission type while the PvP mission tutorial stage is incomplete, and
			// parented under the dynamic root.
			CoreGameTutorial tutorialAsset = (CoreGameTutorial)Resources.Load("Tutorial/CoreGameTutorial", typeof(CoreGameTutorial));
			m_CoreGameTutorial = (CoreGameTutorial)Instantiate(tutorialAsset);
			m_CoreGameTutorial.transform.parent = DynamicObjectRoot;
			m_CoreGameTutorial.Initialise(squad, inGameMenu, pickupManager, a_MissionType);
		}
	}

	/// <summary>
	/// Switches to the lightmap based on the provided lightmap path.
	/// </summary>
	/// <param name="a_LightmapPaths">The lightmap paths that need to be loaded.</param>
	private IEnumerator SwitchToLightmap(List<string> a_LightmapPaths)
	{
		// Skip this phase if there are no lightmaps defined
		if(a_LightmapPaths != null && a_LightmapPaths.Count > 0)
		{
			// Set once any lightmap loads; if none do, the current lightmap settings are left as
			// they are.
			bool success = false;
			List<LightmapData> lightmaps = new List<LightmapData>(a_LightmapPaths.Count);
			
			// Paths load in turn, and empty or missing ones are logged and skipped, so the
			// resulting array is compacted. With three paths where the second fails, the array
			// holds two entries and the third texture sits at index 1.
			for (int t = 0; t < a_LightmapPaths.Count; ++t)
			{
				string lightmapPath = a_LightmapPaths[t];
				if (!string.IsNullOrEmpty(lightmapPath))
				{
					AssetManager.AssetLoader<Texture2D> loader;
					yield return AssetManager.GetInstance().LoadAsset<Texture2D>(lightmapPath, out loader);

					Texture2D lightmap = loader.Result;

					if (lightmap != null)
					{
						LightmapData newLightmap = new LightmapData();
						// Only the far lightmap is filled, in line with the non-directional mode
						// set below.
						newLightmap.lightmapFar = lightmap;
						lightmaps.Add(newLightmap);
						success = true;
					}
					else
					{
						Debug.LogError("Couldn't find lightmap at path: '" + lightmapPath + "'", this);
						continue;
					}
				}
				else
				{
					Debug.LogError("Invalid lightmap path!", this);
				}
			}

			if (success)
			{
				LightmapSettings.lightmapsMode = LightmapsMode.NonDirectional;
				LightmapSettings.lightmaps = lightmaps.ToArray();
			}
		}
		else
		{
			Debug.LogWarning("No lightmaps found!", this);
		}
	}

	//Setup the light probes on the lightmap settings
	private IEnumerator LoadLightProbes(List<string> a_LightmapPaths) 
	{
		// The probe name comes from the first lightmap file name: its first underscore-separated
		// piece becomes Lightprobes and the last piece with its underscore is removed. For
		// Area_Forest_2.exr this gives Lightprobes_Forest, loaded from
		// Lightprobes/Lightprobes_Forest. Replace acts on every occurrence, not only the ends.
		string lightprobesName = Path.GetFileNameWithoutExtension(a_LightmapPaths[0]);
		string[] pieces = lightprobesName.Split('_');
		lightprobesName = lightprobesName.Replace(pieces[0], "Lightprobes");
		lightprobesName = lightprobesName.Replace("_" + pieces[pieces.Length - 1],string.Empty);
		
		string assetName = LightProbesFolder + lightprobesName;
		AssetManager.AssetLoader<LightProbes> loader;
		yield return AssetManager.GetInstance().LoadAsset<LightProbes>(assetName, out loader);

		LightProbes probes = loader.Result;
		if (probes != null)
		{
			// When no asset is found, a warning is logged and the current probes stay in place.
			LightmapSettings.lightProbes = probes;
		}
		else
		{
			Debug.LogWarning("No lightprobes found for route " + m_RouteDescription.routeName + " at " + assetName);
		}
	}
	#endregion
}
