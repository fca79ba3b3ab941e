/*
 * Runs one attack mission for the player's squad: Init, a coroutine, spawns the squad units,
 * registers enemies and structures with death handlers, and starts the camera and squad splines.
 * Update then watches spline progress to enter the standoff intro, and the camera spline finishing
 * calls StartStandoff. Touch events from the InputManager flow through handlers that select squad
 * units, toggle shields, aim and fire abilities, and build the shared m_CurrentTargets list that
 * the squad ManualTargetingBehaviours read. Death handlers count kills, add credits scaled by
 * CreditsMultiplierPercent and update the per-district attack bit fields, and GameOver ends the
 * mission once, after the last squad death, the last standoff enemy, the boss or ForceGameOver.
 * m_SquadUnits, m_AbilityManagers and m_SquadBehaviours are parallel arrays indexed alike, so
 * lookups between them go by position.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public sealed class Squad : MonoBehaviour
{
	/// <summary>
	/// Starting capacity for the swipe target list and the unit-to-reticule map, both created in
	/// Awake.
	/// </summary>
	private const int TargetsInSwipeInitialCapacity = 10;
	public event Action OnEnemyDiedEvent;
	public enum EStealType
	{
		Foundry,
		HQ
	};
	
	[SerializeField]
	private CameraShaker m_CameraShaker;
	[SerializeField] 
	private InGameMenu m_InGameMenu;
	[SerializeField] 
	public InputManager m_InputManager;
	[SerializeField] 
	private VGPoolableObject m_ReticulePrefab;
	[SerializeField] 
	private VGPoolableObject m_BossReticulePrefab;
	[SerializeField]
	private float m_TimeBetweenUnits = 2.0f;

	#region events
	public event Action OnEnemyTargeted;
	public event Action OnAbilityUsed;
	public event Action OnUnitShielded;
	public event Action OnGameEnd;
	public event Action<int> OnCreditsEarned;
	public event Action<Unit> OnPlayAttackMultiplierAnimations;
	public event Action OnStopAttackMultiplierAnimations;
	public event Action OnStandoffStarting;
	#endregion

	#region members
	private SplinePlayer m_SquadSplinePlayer;
	private SplinePlayer m_CameraSplinePlayer;
	/// <summary>
	/// True until the standoff intro has run; Update polls only while it is set and clears it on
	/// the frame the standoff is reached.
	/// </summary>
	private bool m_IsBeforeStandoff;
	/// <summary>
	/// Squad-spline progress at which the standoff begins; zero or less makes Update fall back to
	/// the camera spline passing the end of its first segment.
	/// </summary>
	private float m_CameraStandoffNormalizedStart;
	private int m_MaxNumOfEnemyUnits;
	private int m_MaxNumOfStructures;
	/// <summary>
	/// Set once by GameOver; the death and credit handlers check it so nothing is counted after the
	/// mission ends.
	/// </summary>
	private bool m_GameOver;
	private bool m_Victory;
	private bool m_ManualTargetingEnabled = true;
	private bool m_RPSHighlightEnabled = true;
	private PickupManager m_PickupManager;

	private Transform[] m_SquadStandoffSlots;
	private List<Unit> m_StandoffEnemies;
	private List<Unit> m_OtherEnemies;
	private List<StructureTurret> m_StandoffTurrets;
	private List<Structure> m_Structures;

	private Unit[] m_SquadUnits;
	private AbilityManager[] m_AbilityManagers;
	private ManualTargetingBehaviour[] m_SquadBehaviours;

	private bool m_PickupsEnabled;
	private bool m_AbilitiesEnabled;

	private int m_AccumulatedUnitCredits;
	private int m_AccumulatedStructureCredits;
	/// <summary>
	/// One running total per EStealType value, indexed by casting the enum, so the array length
	/// follows the number of enum names.
	/// </summary>
	private int[] m_StolenCredits = new int[Enum.GetNames(typeof(EStealType)).Length];
	private int m_EnemiesKilled;
	private int m_StructuresDestroyed;
	private int m_NumUnlockedDistrictsExcludingHQ;
	/// <summary>
	/// Percentage applied to every credit gain; 100 leaves amounts unscaled, and the setter ignores
	/// zero or negative values.
	/// </summary>
	private int m_CreditsMultiplierPercent = 100;
	/// <summary>
	/// -1 before Init; Init sets it to the number of unlocked districts, SetDistrictRouteTaken
	/// overwrites it, and the standoff intro sets it to 0.
	/// </summary>
	private int m_LastReachedDistrictID = -1;
	/// <summary>
	/// One packed bit field per unlocked district excluding HQ, indexed by DistrictID minus one.
	/// </summary>
	private int[] m_DistrictAttackInfo;
	private int m_WinStealCredits;
	
	/// <summary>
	/// Set by each new world touch so the first target of the next swipe replaces the previous
	/// target set instead of adding to it.
	/// </summary>
	private bool m_IsNewSwiping;
	private bool m_HoldingPickup;
	/// <summary>
	/// The same list instance is handed to every created squad ManualTargetingBehaviour in Init, so
	/// adding or clearing here changes what the squad units see as targets.
	/// </summary>
	private List<Unit> m_CurrentTargets;
	/// <summary>
	/// Reticule shown over each current target; kept in step with m_CurrentTargets so a unit never
	/// gets two reticules.
	/// </summary>
	private Dictionary<Unit, VGPoolableObject> m_UnitToReticule;

	private Unit m_SelectedSquadUnit;
	/// <summary>
	/// True between StartTargetingAbility and the ability executing or being aborted; while set,
	/// swipe targeting is blocked.
	/// </summary>
	private bool m_IsTargetingAbility;

	private BossManager m_BossManager;
	private AliveVisibleUnitCounter m_AliveVisibleEnemyCounter;
	private SplineSpeedupController m_SplineSpeedController;
	/// <summary>
	/// Set only at the end of a completed Init; Update does nothing until then.
	/// </summary>
	bool m_IsInitialised;
	#endregion
	#region properties

	public int MaxNumOfEnemyUnits { get { return m_MaxNumOfEnemyUnits; } }
	public int MaxNumOfStructures { get { return m_MaxNumOfStructures; } }

	public bool IsTutorial
	{
		get;set;
	}
	/// <summary>
	/// Allows to disable manual targeting of enemies by swiping (for tutorials).
	/// </summary>
	public bool ManualTargetingEnabled 
	{ 
		get{ return m_ManualTargetingEnabled; } 
		set
		{
			m_ManualTargetingEnabled = value;
			// Turning targeting off removes every reticule at once; the target list itself is left
			// as it is.
			if (!m_ManualTargetingEnabled)
			{
				ClearAllReticules();
			}
		}
		
	}

	public bool RPSHightlightEnabled
	{
		get
		{
			return m_RPSHighlightEnabled;
		}
		set
		{
			m_RPSHighlightEnabled = value;
		}
	}

	public bool ShieldingEnabled
	{
		// Readable only inside this class; it gates the second-tap shield toggle in
		// SquadUnitTapped.
		private get;
		set;
	}

	public bool PickupsEnabled
	{ 
		set
		{
			m_PickupsEnabled = value;
			// Disabling while a pickup is held ends the hold and cancels the drag the InputManager
			// is tracking; OnPickupTouchFinished ignores touches while pickups are disabled, so
			// the drag would otherwise never be released.
			if (!m_PickupsEnabled && m_HoldingPickup)
			{
				m_HoldingPickup = false;
				DraggableObject draggedObject = m_InputManager.DragObject;
				if (draggedObject != null)
				{
					draggedObject.OnDragCancelled();
				}
			}
		}
	}

	public bool AbilitiesEnabled
	{ 
		get
		{
			return m_AbilitiesEnabled;
		}
		set
		{
			m_AbilitiesEnabled = value;
			// Disabling also aborts any ability being aimed and clears the selection, so no aim
			// carries into a phase where abilities are off.
			if (!m_AbilitiesEnabled)
			{
				AbortCurrentAbilityTargeting();
				DeselectCurrentSquadUnit();
			}
		}
	}

	private InGameMenu InGameMenu
	{
		get
		{
			return m_InGameMenu;
		}
	}

	private ScreenTextHandler ScreenTextHandler
	{
		get
		{
			// Reached through the HUD screen on every access, so m_InGameMenu and its HUD must be
			// set whenever this is read.
			return m_InGameMenu.HudScreen.ScreenTextHandler;
		}
	}

	public InputManager InputManager
	{
		get
		{
			return m_InputManager;
		}
	}

	public int AccumulatedUnitCredits {get{ return m_AccumulatedUnitCredits; } }
	public int AccumulatedStructureCredits {get{ return m_AccumulatedStructureCredits; } }

	public int StolenCreditsFoundries { get { return m_StolenCredits[(int)EStealType.Foundry]; } }
	public int StolenCreditsHQ { get { return m_StolenCredits[(int)EStealType.HQ]; } }

	public int EnemiesKilled {get{ return m_EnemiesKilled; } }
	public int StructuresDestroyed {get{ return m_StructuresDestroyed; } }
	public int NumUnlockedDistrictsExcludingHQ { get { return m_NumUnlockedDistrictsExcludingHQ; } }
	public int LastReachedDistrictID { get{ return m_LastReachedDistrictID; } }
	public int[] DistrictAttackInfoBits { get{ return m_DistrictAttackInfo; } }

	public bool Victory { get{ return m_Victory; } }
	public int CreditsMultiplierPercent
	{
		get
		{
			return m_CreditsMultiplierPercent;
		}
		set
		{
			if(value > 0)
			{
				m_CreditsMultiplierPercent = value;
			}
		}
	}
	
	public List<Unit> OtherEnemies 
	{
	    get
	    {
	        return m_OtherEnemies;
	    }
	}

	public List<Unit> StandoffEnemies
	{
	    get
	    {
	        return m_StandoffEnemies;
	    }
	}
	/// <summary>
	/// Scales both the structure reward and the stolen amount by CreditsMultiplierPercent through
	/// MathFunctions.GetPercent, adds them to separate totals (the stolen part to the slot for
	/// a_StealType) and reports their sum through OnCreditsEarned. The block runs when either
	/// amount is positive, so a pure steal such as the victory HQ bonus with zero structure credits
	/// still counts.
	/// </summary>
	public void AddStructureCredits(int a_StructureCreditsToAdd, int a_StolenCreditsToAdd, EStealType a_StealType, Vector3 a_Position)
	{
		int structureCreditsToAdd = a_StructureCreditsToAdd;
		if(structureCreditsToAdd > 0 || a_StolenCreditsToAdd > 0)
		{
			structureCreditsToAdd = MathFunctions.GetPercent(structureCreditsToAdd, m_CreditsMultiplierPercent);
			m_AccumulatedStructureCredits += structureCreditsToAdd;
			a_StolenCreditsToAdd = MathFunctions.GetPercent(a_StolenCreditsToAdd, m_CreditsMultiplierPercent);
			m_StolenCredits[(int)a_StealType] += a_StolenCreditsToAdd;
			
			if(OnCreditsEarned != null)
			{	
				OnCreditsEarned(structureCreditsToAdd + a_StolenCreditsToAdd);
			}
		}
	}

	/// <summary>
	/// Only positive rewards are scaled, added and reported; zero or negative amounts change
	/// nothing.
	/// </summary>
	public void AddUnitCredits(int a_UnitCreditsToAdd, Vector3 a_Position)
	{
		int unitCreditsToAdd = a_UnitCreditsToAdd;
		if(unitCreditsToAdd > 0)
		{
			unitCreditsToAdd = MathFunctions.GetPercent(unitCreditsToAdd, m_CreditsMultiplierPercent);
			m_AccumulatedUnitCredits += unitCreditsToAdd;
			
			if(OnCreditsEarned != null)
			{	
				OnCreditsEarned(unitCreditsToAdd);
			}
		}
	}

	public float GetNormalizedMissionProgress
	{
		get
		{
			// Returns 0 when there is no squad spline, which is the case after starting from the
			// standoff, since Init clears it then.
			return (m_SquadSplinePlayer != null) ? m_SquadSplinePlayer.NormalizedTimeWithoutLoop : 0.0f;
		}
	}

	public Unit[] SquadUnits
	{
		get
		{
			return m_SquadUnits;
		}
	}

	#endregion

	#region unity methods
	private void Awake()
	{
		// Created here rather than in Init because Init's setup and the input handlers subscribed
		// below use them.
		m_CurrentTargets = new List<Unit>(TargetsInSwipeInitialCapacity);
		m_UnitToReticule = new Dictionary<Unit, VGPoolableObject>(TargetsInSwipeInitialCapacity);
		m_StandoffEnemies = new List<Unit>();
		m_OtherEnemies = new List<Unit>();
		m_StandoffTurrets = new List<StructureTurret>();
		
		// Pinch gestures are off for the mission; the other touch events subscribed below are
		// routed to handlers in this class.
		m_InputManager.EnablePinch = false;
		m_InputManager.UnitDragStart += OnUnitDragStart;
		m_InputManager.UnitHeld += OnUnitHeld;
		m_InputManager.UnitTapped += OnUnitTapped;
		m_InputManager.UnitSwiped += OnUnitSwiped;
		m_InputManager.GroundTapped += OnGroundTapped;

		m_InputManager.PickupTouched += OnPickupTouched;
		m_InputManager.PickupTouchFinished += OnPickupTouchFinished;
		
		m_InputManager.WorldTouched += OnWorldTouched;
		m_InputManager.WorldTouchUpdate += OnWorldTouchUpdate;
		m_InputManager.WorldTouchFinished += OnWorldTouchFinished;
		
		m_GameOver = false;

	}

	private void Start()
	{ 
		// Each time the screen text handler reports a faded text, ScreenTextFinished raises
		// OnGameEnd.
		ScreenTextHandler.OnTextFaded += ScreenTextFinished;
	}
		
	private void Update()
	{
		if ( m_IsInitialised && m_IsBeforeStandoff )
		{
			bool isInStandoffNow = false;
			// With a positive start value the squad's progress decides; e.g. a start of 0.8
			// triggers the intro on the first frame the squad spline reaches 0.8. Otherwise the
			// camera must pass the normalized end time of its spline segment 0.
			if ( m_CameraStandoffNormalizedStart > 0.0f )
			{
				isInStandoffNow = (GetNormalizedMissionProgress >= m_CameraStandoffNormalizedStart);
			}
			else
			{
				isInStandoffNow = (m_CameraSplinePlayer.NormalizedTime > m_CameraSplinePlayer.GetSplineNormalizedEndTime(0));
			}
			if ( isInStandoffNow )
			{
				// Cleared before the call so the intro runs exactly once.
				m_IsBeforeStandoff = false;
				OnStandoffIntro();
			}
		}
	}
	#endregion

	/// <summary>
	/// Coroutine that must run to completion before Update reacts; it yields while each unit is
	/// created and once more before the splines start. A missing camera spline, or a slot-count
	/// mismatch outside start-from-standoff, ends it early with m_IsInitialised left false.
	/// </summary>
	public IEnumerator Init(AvailableUnit[] a_SquadUnits, List<UnitSlot> a_EnemyUnitSlots, List<Structure> a_Structures, int a_NumUnlockedDistrictsExcludingHQ,
		SquadStandoffSlot[] a_SquadStandoffSlots, SplinePlayer a_SquadSplinePlayer, SplinePlayer a_CameraSplinePlayer, 
		bool a_StartFromStandoff, bool a_AllowSpeedup, float a_CameraStandoffNormalizedStart, int a_WinStealCredits, BossManager a_BossManager, PickupManager a_PickupManager)
	{
		m_SquadSplinePlayer = a_SquadSplinePlayer;
		m_CameraSplinePlayer = a_CameraSplinePlayer;
		m_BossManager = a_BossManager;
		m_PickupManager = a_PickupManager;

		m_WinStealCredits = a_WinStealCredits;
		
		m_IsBeforeStandoff = !a_StartFromStandoff;
		m_CameraStandoffNormalizedStart = a_CameraStandoffNormalizedStart;
		
		if (m_CameraSplinePlayer == null)
		{
			Debug.LogError("Error: No camera spline player is set!", this);
			yield break;
		}
		// The counter holds only non-standoff enemies registered in SetupEnemyUnits, and the speed
		// controller is built on it.
		m_AliveVisibleEnemyCounter = new AliveVisibleUnitCounter();
		m_AbilityManagers = new AbilityManager[a_SquadUnits.Length];
		
		m_SplineSpeedController = new SplineSpeedupController(m_AliveVisibleEnemyCounter, InGameMenu.HudScreen.SpeedButton, a_AllowSpeedup, this);
		m_SplineSpeedController.AddSplinePlayer(m_CameraSplinePlayer);
		if (m_SquadSplinePlayer != null)
		{
			m_SplineSpeedController.AddSplinePlayer(m_SquadSplinePlayer);
		}
		// Setup enemy units *before* structures and player, since this is where credits and enemies are counted
		if (a_EnemyUnitSlots != null)
		{
			SetupEnemyUnits(a_EnemyUnitSlots);
		}

		// Setup structures and player before initialising the spline players so this isn't necessary more than once
		m_Structures = a_Structures;
		m_NumUnlockedDistrictsExcludingHQ = a_NumUnlockedDistrictsExcludingHQ;
		// The last reached district starts at the count of unlocked districts.
		m_LastReachedDistrictID = m_NumUnlockedDistrictsExcludingHQ;
		// Needs m_Structures and the district count assigned just above, since it sizes the array
		// by that count and reads the structures list.
		m_DistrictAttackInfo = CreateDistrictAttackInfoForCurrentStructures();

		SetupStructures(a_Structures);
		
		Transform[] squadSlotTransforms = GetChildrenTransforms();
		// Sized for every requested unit; with the ability managers it is trimmed after the loop
		// to the units actually created, keeping the three arrays index-aligned.
		m_SquadBehaviours = new ManualTargetingBehaviour[a_SquadUnits.Length];
		
		// Squad slots are this object's children, one per unit; the check is skipped when starting
		// from the standoff, where units go to standoff slots and the squad spline is not set up.
		if (a_SquadUnits.Length != squadSlotTransforms.Length && !a_StartFromStandoff)
		{
			Debug.LogError("Squad.Init(): Number of slots don't match number of squad units");
			yield break;
		}
		
		List<Unit> squadUnits = new List<Unit>(a_SquadUnits.Length);
		
		// create the squad units
		for (int i = 0; i < a_SquadUnits.Length; i++)
		{
			AvailableUnit availableUnit = a_SquadUnits[i];
			GameObject gObj = null;
			// Unit creation is a coroutine whose result arrives through the callback. When no
			// object comes back, the unit is left out of squadUnits, and the manager and
			// behaviour arrays are shrunk to match it after the loop.
			yield return StartCoroutine(UnitCreator.CreatePlayerUnit(availableUnit, gameObject, delegate(GameObject result)
			{
				gObj = result;
			}));

			if (gObj != null)
			{
				Unit unit = gObj.GetComponent<Unit>();
				squadUnits.Add(unit);
				// The index is the count so far, not i, so failed creations leave no holes in the
				// arrays.
				int index = squadUnits.Count - 1;
				unit.UnitShielding.EventUnitDied += OnSquadUnitDied;

				m_SquadBehaviours[index] = unit.AIController.TargetingBehaviour as ManualTargetingBehaviour;
				m_SquadBehaviours[index].Targets = m_CurrentTargets;
				
				AbilityManager abilityManager = gObj.GetComponent<AbilityManager>();
				abilityManager.UnavailableEvent += OnAbilityUnavailable;
				abilityManager.ExecuteEvent += OnAbilityExecute;
				m_AbilityManagers[index] = abilityManager;

				VehicleAnimations[] vehicleAnims = gObj.GetComponentsInChildren<VehicleAnimations>();
				foreach(VehicleAnimations vehicleAnim in vehicleAnims)
				{
					// Each vehicle animation in the unit is driven by the shared spline speed
					// controller.
					vehicleAnim.Init(m_SplineSpeedController);
				}
			}

			yield return null;
		}

		Array.Resize(ref m_AbilityManagers, squadUnits.Count);
		Array.Resize(ref m_SquadBehaviours, squadUnits.Count);
		m_SquadUnits = squadUnits.ToArray();

		// All interaction stays off until the splines start; the non-standoff branch below or
		// StartStandoff turns it back on.
		AbilitiesEnabled = false;
		ShieldingEnabled = false;
		PickupsEnabled = false;
		
		// set up squad standoff slots
		m_SquadStandoffSlots = new Transform[a_SquadStandoffSlots.Length];
		foreach (SquadStandoffSlot slot in a_SquadStandoffSlots)
		{
			// Slot IDs are 1-based: ID 1 fills index 0, IDs outside 1..length are ignored, and a
			// repeated ID is logged and skipped so the first slot found keeps the index.
			int slotID = slot.StandoffSlotID - 1;
			if (slotID >= 0 && slotID < m_SquadStandoffSlots.Length)
			{
				if (m_SquadStandoffSlots[slotID] != null)
				{
					Debug.LogError(string.Format("duplicate player slot with ID {0} found", slot.StandoffSlotID), slot);
					continue;
				}

				m_SquadStandoffSlots[slotID] = slot.transform;
			}
		}
		
		for (int i = 0; i < m_SquadStandoffSlots.Length; i++)
		{
			if (m_SquadStandoffSlots[i] == null)
			{
				// An index left empty is only logged.
				Debug.LogError(string.Format("Player standoff slot {0} has not been set",(i + 1)));
			}
		}
		
		// disable enemies
		foreach (Unit enemy in m_StandoffEnemies)
		{
			// Standoff enemies stay untargetable and impervious until StartStandoff enables them.
			DisableUnitInteraction(enemy);
		}
		
		yield return null;
		
		m_CameraSplinePlayer.Init();
		// When the camera spline finishes, the standoff proper begins.
		m_CameraSplinePlayer.OnFinishedPlaying += StartStandoff;
		m_CameraSplinePlayer.Play();
		
		// Move squad
		if (a_StartFromStandoff)
		{
			// m_IsBeforeStandoff is already false here, so Update never runs its check and the
			// intro is called directly; mission progress then reads 0.
			m_SquadSplinePlayer = null;
			OnStandoffIntro();
			PrepareForStandoff();
		}
		else
		{
			SetupSquadSplinePlayer(squadSlotTransforms);
			PickupsEnabled = true;
			ShieldingEnabled = true;
			AbilitiesEnabled = true;

			// The normal speed is the squad's average unit speed and the speed-up multiplies it by
			// GameValues.SpeedupSpeedMultiplier; e.g. speeds 4, 5 and 6 give a base of 5 and, with
			// a multiplier of 2, a high speed of 10.
			float avgSquadSpeed = AverageSquadSpeed();
			m_SplineSpeedController.BaseSpeed = avgSquadSpeed;
			m_SplineSpeedController.HighSpeed = GameData.GameValues.SpeedupSpeedMultiplier * avgSquadSpeed;
			m_SplineSpeedController.SetSpeed( avgSquadSpeed );
		}
		
		if ( m_BossManager != null )
		{
			// The boss stays out of play until StartStandoff makes it targetable.
			m_BossManager.SetUntargetableAndImpervious();
		}
		
		m_IsInitialised = true;
	}
	
	/// <summary>
	/// Each district entry starts from the same default bit field, then every silo writes Protected
	/// into its district's foundry state. Districts are indexed DistrictID minus one, so a silo in
	/// district 3 updates entry 2.
	/// </summary>
	public int[] CreateDistrictAttackInfoForCurrentStructures()
	{
		//At the start we spawn all enemy units which determines if a foundry is built
		//And when we spawn all structures we can determine if the generator is built
		int[] districtAttackInfo = new int[m_NumUnlockedDistrictsExcludingHQ];
		for(int i = 0; i < districtAttackInfo.Length; ++i)
		{
			//By default base protected and nothing was built
			//The routes will become set when the district is reached and drawn
			districtAttackInfo[i] = DistrictAttackInfoBitField.CreateBitField(	DistrictAttackInfo.EBuildingState.Protected,
																				DistrictAttackInfo.EBuildingState.NotBuilt,
																				DistrictAttackInfo.ERoute.NotReached);
		}
		foreach(Structure structure in m_Structures)
		{
			//Foundry state
			if(structure.Definition.m_StructureType == GameData.EStructureType.Silo)
			{
				districtAttackInfo[structure.DistrictID - 1] = DistrictAttackInfoBitField.WriteFoundryState(districtAttackInfo[structure.DistrictID - 1], DistrictAttackInfo.EBuildingState.Protected);
			}
		}
		return districtAttackInfo;
	}
	/// <summary>
	/// Sets the route been taken for a base (In its attack info)
	/// </summary>
	public void SetDistrictRouteTaken(int a_DistrictID, EBaseRouteChoice a_RouteChoice)
	{
		// The last reached district is recorded for any ID, but a route is written only for IDs
		// above 0; Up maps to Upper and any other choice to Lower.
		m_LastReachedDistrictID = a_DistrictID;
		if(a_DistrictID > 0)
		{
			m_DistrictAttackInfo[a_DistrictID - 1] = DistrictAttackInfoBitField.WriteRouteTaken(m_DistrictAttackInfo[a_DistrictID - 1], (a_RouteChoice == EBaseRouteChoice.Up) ? DistrictAttackInfo.ERoute.Upper : DistrictAttackInfo.ERoute.Lower);
		}
	}

	/// <summary>
	/// Sum of Unit.Speed over the squad divided by the unit count.
	/// </summary>
	private float AverageSquadSpeed()
	{
		float avgSpeed = 0.0f;
		foreach (Unit unit in m_SquadUnits)
		{
			avgSpeed += unit.Speed;
		}
		return avgSpeed / m_SquadUnits.Length;
	}

	/// <summary>
	/// Passed to BossManager.Begin as its death callback; the boss reward goes through
	/// AddUnitCredits, so the multiplier applies, before the game ends in victory.
	/// </summary>
	private void BossDied()
	{
		if ( !m_GameOver )
		{
			int creditReward = m_BossManager.BossCreditsReward;
			AddUnitCredits(creditReward, m_BossManager.BossUnit.transform.position );
			m_BossManager.End(true);
			GameOver(true);
		}
	}

	private void SetupStructures(List<Structure> a_Structures)
	{
		// Only turrets, roadblocks, silos and walls count toward MaxNumOfStructures, but every
		// structure gets a death handler.
		m_MaxNumOfStructures = 0;

		foreach (var structure in a_Structures)
		{
			GameData.EStructureType structureType = structure.Definition.m_StructureType;
			// count in takedown list
			if (structureType == GameData.EStructureType.Turret
				|| structureType == GameData.EStructureType.Roadblock
				|| structureType == GameData.EStructureType.Silo
				|| structureType == GameData.EStructureType.Wall)
			{
				m_MaxNumOfStructures++;
			}

			UnitShielding structureShielding = structure.GetComponent<UnitShielding>();
			//shooting ground gets added here
			bool isStandoffUnit = structure.Definition.m_StructureType == GameData.EStructureType.Turret;

			// Turrets are the only structures treated as standoff units; their deaths also go to
			// the standoff victory check.
			if ( isStandoffUnit )
			{
				m_StandoffTurrets.Add( structure as StructureTurret );
			}

			// Each handler captures its own isStandoffUnit, since the variable is declared inside
			// the loop.
			structureShielding.EventUnitDied += delegate(UnitShielding a_UnitShielding)
			{
				OnStructureDestroyed(a_UnitShielding);
				if ( isStandoffUnit )
				{
					OnStandoffUnitDied(a_UnitShielding);
				}
			};
		}
	}

	private void SetupEnemyUnits(List<UnitSlot> a_UnitSlots)
	{
		// Slots without a spawned unit are skipped and not counted.
		for (int i = 0; i < a_UnitSlots.Count; i++)
		{
			UnitSlot unitSlot = a_UnitSlots[i];
			Unit unit = unitSlot.SpawnedUnit;
			if (unit != null)
			{
				m_MaxNumOfEnemyUnits++;
				UnitShielding unitShielding = unit.GetComponent<UnitShielding>();
				bool isStandoffUnit = unitSlot.IsInStandoff;
				// Standoff enemies wait for the standoff; all others join the alive-visible
				// counter that feeds the spline speed controller.
				if ( isStandoffUnit )
				{
					m_StandoffEnemies.Add(unit);
				}
				else
				{
					m_OtherEnemies.Add(unit);
					m_AliveVisibleEnemyCounter.RegisterUnit(unit);
				}
	
				// On death: credits and kill count first, then the standoff victory check, then
				// the pickup manager, which is skipped once the game is over.
				unitShielding.EventUnitDied += delegate(UnitShielding a_UnitShielding)
				{
					OnEnemyDied(a_UnitShielding);
					if (isStandoffUnit)
					{
						OnStandoffUnitDied(a_UnitShielding);
					}
					if (!m_GameOver && m_PickupManager != null)
					{
						m_PickupManager.OnUnitDied(a_UnitShielding);
					}
				};
			}
		}
	}

	/// <summary>
	/// Slot i gets unit numUnits - 1 - i, parented to it with zero local offset, and a spline time
	/// offset of m_TimeBetweenUnits × (numUnits - 1 - i); with three units and 2.0, slot 0 carries
	/// unit 2 at offset 4, slot 1 unit 1 at 2, slot 2 unit 0 at 0. The spline moves the slots, and
	/// its finish calls PrepareForStandoff.
	/// </summary>
	private void SetupSquadSplinePlayer(Transform[] a_UnitSlots)
	{
		int numUnits = m_SquadUnits.Length;
		m_SquadSplinePlayer.m_ObjectsToAnimate = new SplinePlayer.AnimatedObjectSettings[numUnits];
		// NOTE: Slot indices match unit indices (see: UnitSlot class)
		for (int i = 0; i < numUnits; i++)
		{
			Unit unit = m_SquadUnits[numUnits - 1 - i];
			unit.Transform.parent = a_UnitSlots[i];
			unit.Transform.localPosition = Vector3.zero;
			unit.Transform.localRotation = Quaternion.identity;
			SplinePlayer.AnimatedObjectSettings animatedObject = new SplinePlayer.AnimatedObjectSettings();
			animatedObject.m_ObjectTransform = a_UnitSlots[i];
			animatedObject.m_TimeOffset = m_TimeBetweenUnits * (numUnits - i - 1);
			animatedObject.m_Speed = 1.0f;
			m_SquadSplinePlayer.m_ObjectsToAnimate[i] = animatedObject;
		}
		m_SquadSplinePlayer.Init();
		m_SquadSplinePlayer.OnFinishedPlaying += PrepareForStandoff;
		m_SquadSplinePlayer.Play();
	}

	/// <summary>
	/// With nothing selected, every ability manager is told to abort; with a selection, only its
	/// manager, and only while m_IsTargetingAbility is set.
	/// </summary>
	private void AbortCurrentAbilityTargeting()
	{
		if (m_SelectedSquadUnit == null)
		{
			foreach (AbilityManager abilityManager in m_AbilityManagers)
			{
				abilityManager.AbortAbilityTargeting();
			}
		}
		else
		{
			if (m_IsTargetingAbility)
			{
				GetAbilityManager(m_SelectedSquadUnit).AbortAbilityTargeting();
				m_IsTargetingAbility = false;
			}
		}
	}

	/// <summary>
	/// Returned in child order, which SetupSquadSplinePlayer pairs with units by index.
	/// </summary>
	private Transform[] GetChildrenTransforms()
	{
		Transform[] childTransforms = new Transform[transform.childCount];
		for (int i = 0; i < childTransforms.Length; i++)
		{
			childTransforms[i] = transform.GetChild(i);
		}
		return childTransforms;
	}

	/// <summary>
	/// Marks the district building Destroyed. A destroyed silo gives up
	/// GameValues.PVPFoundryStealPercentage of its stored credits: that share is taken from the
	/// silo and added as a Foundry steal together with the structure's own reward.
	/// </summary>
	private void OnStructureDestroyed(UnitShielding a_StructureShielding)
	{
		if (!m_GameOver)
		{
			m_StructuresDestroyed++;
			
			Structure structure = a_StructureShielding.GetComponent<Structure>();
			GameData.StructureDefinition definition = structure.Definition;

			SetDistrictAttackInfoBuildingState(structure, DistrictAttackInfo.EBuildingState.Destroyed);
			
			int creditsStolen = 0;
			//Get the credits stored inside the structure
			if (structure is StructureSilo)
			{
				StructureSilo silo = structure as StructureSilo;
				creditsStolen = MathFunctions.GetPercent(silo.StoredCredits, GameData.GameValues.PVPFoundryStealPercentage);
				silo.StoredCredits -= creditsStolen;
			}
			
			AddStructureCredits(definition.m_CreditsReward, creditsStolen, EStealType.Foundry, a_StructureShielding.transform.position);
			
		}
	}

	/// <summary>
	/// The reward is looked up by the dead unit's level and scaled in AddUnitCredits; this is also
	/// the boss manager's minion death handler once the standoff starts.
	/// </summary>
	private void OnEnemyDied(UnitShielding a_Unit)
	{
		if (!m_GameOver)
		{
			m_EnemiesKilled++;
			
			AvailableUnit unitData = a_Unit.Unit.AvailableUnit;
			
			int creditsReward = GameData.GetCreditsRewardForUnitLevel(unitData.Level);
			AddUnitCredits(creditsReward, a_Unit.transform.position);

			Utils.SafeCall(OnEnemyDiedEvent);
		}
	}

	/// <summary>
	/// Victory when every standoff enemy is dead and every standoff turret is either dead or not in
	/// DAMAGE mode; the first living one found ends the check.
	/// </summary>
	private void OnStandoffUnitDied(UnitShielding a_Unit)
	{
		if ( !m_GameOver )
		{
			bool allDead = true;
			foreach (Unit standoffEnemy in m_StandoffEnemies)
			{
				if ( !standoffEnemy.UnitShielding.IsDead )
				{
					allDead = false;
					break;
				}
			}
			foreach ( StructureTurret standoffTurret in m_StandoffTurrets )
			{
				if ( !standoffTurret.UnitShielding.IsDead && standoffTurret.UnitShielding.DamageReceiveMode == UnitShielding.EDamageReceiveMode.DAMAGE)
				{
					allDead = false;
					break;
				}
			}

			if ( allDead )
			{
				GameOver(true);
			}
		}
	}

	/// <summary>
	/// Losing the selected unit first ends its aim, selection and hint animations. Defeat follows
	/// only when no squad unit is alive; in a tutorial, the first survivor in array order is made
	/// invulnerable.
	/// </summary>
	private void OnSquadUnitDied(UnitShielding a_UnitShielding)
	{
		if (!m_GameOver)
		{
			if (m_SelectedSquadUnit == a_UnitShielding.Unit)
			{
				AbortCurrentAbilityTargeting();
				DeselectCurrentSquadUnit();
				StopAttackMultiplierHintAnimations();
			}

			bool allDead = true;
			foreach (Unit unit in m_SquadUnits)
			{
				if (!unit.UnitShielding.IsDead)
				{
					allDead = false;
					if ( IsTutorial )
					{
						unit.UnitShielding.DamageReceiveMode = UnitShielding.EDamageReceiveMode.INVULNERABLE;
					}
					break;
				}
			}

			if (allDead)
			{
				GameOver(false);
			}
		}
	}

	/// <summary>
	/// Makes the squad, every enemy and every structure untargetable and impervious.
	/// </summary>
	private void DisableSceneInteraction()
	{
		foreach (Unit unit in m_SquadUnits)
		{
			DisableUnitInteraction(unit);
		}

		foreach (Unit unit in m_StandoffEnemies)
		{
			DisableUnitInteraction(unit);
		}
		foreach (Unit unit in m_OtherEnemies)
		{
			DisableUnitInteraction(unit);
		}

		foreach (Structure structure in m_Structures)
		{
			DisableUnitInteraction(structure.Unit);
		}
	}

	private void DisableUnitInteraction(Unit a_Unit)
	{
		a_Unit.SetUnitUntargetable();
		if (a_Unit.AIController != null)
		{
			a_Unit.AIController.DisableTargeting();
		}

		if (a_Unit.UnitShielding != null)
		{
			a_Unit.UnitShielding.DamageReceiveMode = UnitShielding.EDamageReceiveMode.IMPERVIOUS;
		}
	}
	
	private void EnableUnitInteraction(Unit a_Unit)
	{
		a_Unit.SetUnitTargetable();
		if (a_Unit.AIController != null)
		{
			a_Unit.AIController.EnableTargeting();
		}
		
		// The implicit bool conversion of a Unity object is false for null or destroyed
		// components.
		if (a_Unit.UnitShielding)
		{
			a_Unit.UnitShielding.DamageReceiveMode = UnitShielding.EDamageReceiveMode.DAMAGE;
		}
	}

	/// <summary>
	/// Ends the mission as a defeat. With a_Retry, survivors are killed after OnSquadUnitDied is
	/// unhooked, and the defeat then deducts no credits.
	/// </summary>
	public void ForceGameOver( bool a_Retry = false )
	{
		if ( a_Retry )
		{
			//Remove the squad death listeners so killing the units doesn't trigger a regular defeat
			foreach ( Unit unit in m_SquadUnits )
			{
				unit.UnitShielding.EventUnitDied -= OnSquadUnitDied;
				if ( !unit.UnitShielding.IsDead )
				{
					unit.UnitShielding.Die();
				}
			}
		}

		GameOver( false, a_Retry );
	}

	/// <summary>
	/// Runs once per mission. Victory first adds m_WinStealCredits as an HQ steal; then interaction
	/// is turned off, the end text is scheduled, splines pause, shields drop on living squad units
	/// and standoff enemies, ability aim is aborted, input is disabled and visible pickups are
	/// deactivated.
	/// </summary>
	private void GameOver(bool a_Victory, bool a_Retry = false)
	{
		if (!m_GameOver)
		{
			if (a_Victory)
			{
				AddStructureCredits(0, m_WinStealCredits, EStealType.HQ, Vector3.zero);
			}
			DisableSceneInteraction();

			m_Victory = a_Victory;
			// The coroutine waits one frame before hiding overlays and showing the text.
			StartCoroutine(HideOverlaysAndShowScreenText(m_Victory, a_Retry));
			m_SplineSpeedController.Pause();
			
			m_GameOver = true;
			
			Array.ForEach(m_SquadUnits, unit =>
			{
				if (!unit.UnitShielding.IsDead)
				{
					AbilityManager abilityManager = GetAbilityManager(unit);
					abilityManager.SetShieldEnabled(false); //so that they stop using the shield sound
				}
			});
			
			foreach (Unit standoffEnemy in m_StandoffEnemies)
			{
				if (!standoffEnemy.UnitShielding.IsDead)
				{
					Shield shield = standoffEnemy.GetComponentInChildren<Shield>();
					if (shield != null && shield.IsActive)
					{
						shield.DisableShield();
					}
				}
			}

			AbortCurrentAbilityTargeting();
			DeselectCurrentSquadUnit();
			m_InputManager.SetEnabled(false);
			// FindObjectsOfType returns the active PickupBase objects in the loaded scenes; only
			// visible ones are deactivated.
			PickupBase[] pickups = FindObjectsOfType(typeof(PickupBase)) as PickupBase[];
			foreach (PickupBase pickup in pickups)
			{
				if (pickup.Visible)
				{
					pickup.Deactivate();
				}
			}
		}
	}

	private IEnumerator HideOverlaysAndShowScreenText(bool a_Victory, bool a_Retry)
	{
		yield return null;
		InGameMenu.HideOverlayScreens();
		if (a_Victory)
		{
			ScreenTextHandler.ShowText(ScreenTextHandler.EState.Victory);
		}
		else
		{
			ScreenTextHandler.ShowText(ScreenTextHandler.EState.Defeat);
			// Defeat deducts GameValues.AttackLostCreditsPercentage as a fraction, e.g. 25 becomes
			// 0.25; a retry deducts 0.
			InGameMenu.DeductCreditsEarned(a_Retry ? 0.0f : GameData.GameValues.AttackLostCreditsPercentage/100.0f);
		}
	}

	private void ScreenTextFinished()
	{
		Utils.SafeCall(OnGameEnd);
	}

	/// <summary>
	/// Runs once, from Update at the standoff point or straight from Init; it drops to speed 1 with
	/// no speed-up, turns off abilities, shielding and pickups, and freezes the squad and
	/// non-standoff enemies until StartStandoff.
	/// </summary>
	private void OnStandoffIntro()
	{
		m_SplineSpeedController.SetSpeed(1.0f);
		m_SplineSpeedController.DisableSpeedup();
		
		AbilitiesEnabled = false;
		ShieldingEnabled = false;
		PickupsEnabled = false;
		
		m_LastReachedDistrictID = 0;
		
		int numSquadUnits = m_SquadUnits.Length;
		for (int i = 0; i < numSquadUnits; i++)
		{
			DisableUnitInteraction(m_SquadUnits[i]);
		}
		
		foreach (Unit enemyUnit in m_OtherEnemies)
		{
			DisableUnitInteraction(enemyUnit);
		}
	}

	/// <summary>
	/// Standoff slot i receives unit numSquadUnits - 1 - i, the same reversal as the spline slots;
	/// runs when the squad spline finishes, or right after the intro when starting from the
	/// standoff.
	/// </summary>
	private void PrepareForStandoff()
	{
		int numSquadUnits = m_SquadUnits.Length;
		for (int i = 0; i < numSquadUnits; i++)
		{
			Transform unitTransform = m_SquadUnits[numSquadUnits - 1 - i].Transform;
			Transform slotTransform = m_SquadStandoffSlots[i];
			unitTransform.position = slotTransform.position;
			unitTransform.rotation = slotTransform.rotation;
		}

		if (ScreenTextHandler != null && ScreenTextHandler.gameObject.activeInHierarchy)
		{
			ScreenTextHandler.ShowText(ScreenTextHandler.EState.StandOff);
		}

		m_SplineSpeedController.EmitSpeed(0.0f);
	}

	/// <summary>
	/// Called when the camera spline finishes. It re-enables the squad and standoff enemies,
	/// disables and deactivates non-standoff enemies, tries to enable turrets, and starts the boss
	/// with BossDied as its callback.
	/// </summary>
	private void StartStandoff()
	{
		AbilitiesEnabled = true;
		ShieldingEnabled = true;
		PickupsEnabled = true;
		
		foreach (Unit enemyUnit in m_StandoffEnemies)
		{
			EnableUnitInteraction(enemyUnit);
		}
		
		foreach (Unit enemyUnit in m_OtherEnemies)
		{
			DisableUnitInteraction(enemyUnit);
			enemyUnit.gameObject.SetActive(false);
		}
		
		foreach (StructureTurret turret in m_StandoffTurrets)
		{
			turret.TryEnableTurret();
		}
		
		int numSquadUnits = m_SquadUnits.Length;
		for (int i = 0; i < numSquadUnits; i++)
		{
			EnableUnitInteraction(m_SquadUnits[i]);
		}

		if ( m_BossManager != null )
		{
			m_BossManager.OnMinionDied += OnEnemyDied;
			m_BossManager.SetTargetableAndDamageable();
			m_BossManager.Begin( this, BossDied );
		}
		
		if (ScreenTextHandler != null && ScreenTextHandler.gameObject.activeInHierarchy)
		{
			ScreenTextHandler.HideStandoffText();
		}

		Utils.SafeCall(OnStandoffStarting);
		
		// Each guide triggers only for its mission type and only while the player has not
		// completed it.
		if(TutorialUtils.AreGuidesEnabled())
		{
			if(MissionLoader.CurrentMission.MissionType == GameData.EMissionType.CHAPTEREND && !Player.Get().IsGuideCompleted(Player.EGuides.Shields))
			{
				TutorialUtils.TriggerGuide(Player.EGuides.Shields);
			}
			if(MissionLoader.CurrentMission.MissionType == GameData.EMissionType.BOSSEVENT && !Player.Get().IsGuideCompleted(Player.EGuides.BossBattle))
			{
				TutorialUtils.TriggerGuide(Player.EGuides.BossBattle);
			}
		}
	}

	private void OnUnitDragStart(Unit a_Unit)
	{
		// Availability is checked on the touched squad unit, but StartTargetingAbility works on
		// the currently selected unit and needs one.
		if (a_Unit.Faction == Unit.EFaction.PLAYER && GetAbilityManager(a_Unit).IsAbilityAvailable)
		{
			StartTargetingAbility();
		}
	}

	private void OnUnitHeld(Unit a_Unit, Ray a_Ray, Vector3 a_HitPosition)
	{
		if (a_Unit.Faction == Unit.EFaction.PLAYER && GetAbilityManager(a_Unit).IsAbilityAvailable)
		{
			StartTargetingAbility();
		}
	}

	private void OnUnitTapped(Unit a_Unit, Ray a_Ray, Vector3 a_HitPosition)
	{
		if (a_Unit.Faction == Unit.EFaction.PLAYER)
		{
			// Player taps count only while abilities or shielding are on; enemy taps always clear
			// the selection and then try to target.
			if (m_AbilitiesEnabled || ShieldingEnabled)
			{
				SquadUnitTapped(a_Unit);
			}
		}
		else
		{
			DeselectCurrentSquadUnit();
			TargetUnit(a_Unit);
		}
	}

	/// <summary>
	/// Hints run from the selected unit to every enemy in both lists, then listeners are given the
	/// unit.
	/// </summary>
	private void PlayAttackMultiplierHintAnimations(Unit a_SelectedUnit)
	{
		foreach (Unit unit in m_OtherEnemies)
		{
			AttackMultiplierAnimationFunctions.Play(a_SelectedUnit, unit);
		}

		foreach (Unit unit in m_StandoffEnemies)
		{
			AttackMultiplierAnimationFunctions.Play(a_SelectedUnit, unit);
		}
		
		if (OnPlayAttackMultiplierAnimations != null)
		{
			OnPlayAttackMultiplierAnimations(a_SelectedUnit);
		}
	}

	private void StopAttackMultiplierHintAnimations()
	{
		foreach (Unit unit in m_OtherEnemies)
		{
			AttackMultiplierAnimationFunctions.Stop(unit);
		}

		foreach (Unit unit in m_StandoffEnemies)
		{
			AttackMultiplierAnimationFunctions.Stop(unit);
		}

		if (OnStopAttackMultiplierAnimations != null)
		{
			OnStopAttackMultiplierAnimations();
		}
	}

	private void OnUnitSwiped(Unit a_Unit)
	{
		TargetUnit(a_Unit);
	}

	private void OnGroundTapped()
	{
		DeselectCurrentSquadUnit();
	}
	
	private void OnPickupTouched(DraggableObject draggableObject)
	{
		if (m_PickupsEnabled)
		{
			m_HoldingPickup = true;
			draggableObject.OnDragStarted();
		}
	}
	
	private void OnPickupTouchFinished(DraggableObject draggableObject)
	{
		if (m_PickupsEnabled)
		{
			m_HoldingPickup = false;
			draggableObject.OnDragReleased();
		}
	}

	private void OnWorldTouched(Ray ray, Vector3 hitPosition, Vector2 touchPosition)
	{
		m_IsNewSwiping = true;
	}
	
	private void OnWorldTouchUpdate(Ray ray, Vector3 position, Vector2 touchPosition)
	{
		// aim ability vector
		if (m_IsTargetingAbility && m_SelectedSquadUnit != null)
		{
			// Raycast of up to 200 units against the ground layer only, whose mask is a single
			// bit; a miss leaves the previous target position.
			RaycastHit hitInfo;
			if (Physics.Raycast(ray, out hitInfo, 200.0f, 1 << Layers.GetLayer(Layers.LayerName.ground)))
			{
				AbilityManager abilityManager = GetAbilityManager(m_SelectedSquadUnit);
				abilityManager.TargetPosition = hitInfo.point;
			}
		}
	}
	
	private void OnWorldTouchFinished()
	{
		// Lifting the finger fires the aimed ability, if any, and ends the swipe.
		StopTargetingAbility();
		m_IsNewSwiping = false;
	}

	/// <summary>
	/// The first tap on a squad unit selects it, replacing any other selection and showing hints
	/// when RPS highlighting is on; a second tap on the same unit toggles its shield.
	/// </summary>
	private void SquadUnitTapped(Unit a_Unit)
	{
		if (m_SelectedSquadUnit != a_Unit)
		{
			DeselectCurrentSquadUnit();

			a_Unit.SetSelectionVisuals(true);
			if (m_RPSHighlightEnabled)
			{
				PlayAttackMultiplierHintAnimations(a_Unit);
			}
			m_SelectedSquadUnit = a_Unit;
		}
		else
		{
			//ability manager needs to exist for first tap, so dont shield until the second
			if (ShieldingEnabled)
			{
				StopAttackMultiplierHintAnimations();
				
				AbilityManager abilityManager = GetAbilityManager(a_Unit);
				if (abilityManager.IsShielded)
				{
					abilityManager.SetShieldEnabled(false);
				}
				else
				{
					abilityManager.SetShieldEnabled(true);
					
					if (OnUnitShielded != null)
					{
						OnUnitShielded();
					}
				}
			}
		}
	}

	private void StartTargetingAbility()
	{
		// Needs abilities on, no aim already running, no pickup in hand and a selected unit whose
		// ability is available.
		if (m_AbilitiesEnabled && !m_IsTargetingAbility && !m_HoldingPickup && m_SelectedSquadUnit != null)
		{
			AbilityManager abilityManager = GetAbilityManager(m_SelectedSquadUnit);
			if (abilityManager.IsAbilityAvailable)
			{
				abilityManager.StartAbilityTargeting();
				m_IsTargetingAbility = true;
			}
		}
	}

	private void StopTargetingAbility()
	{
		// m_IsTargetingAbility is not cleared here; OnAbilityExecute clears it when the manager
		// raises ExecuteEvent for the selected unit.
		if (m_IsTargetingAbility && m_SelectedSquadUnit != null)
		{
			AbilityManager abilityManager = GetAbilityManager(m_SelectedSquadUnit);
			abilityManager.ExecuteAbility();
			
			if (OnAbilityUsed != null)
			{
				OnAbilityUsed();
			}
		}
	}

	private void TargetUnit(Unit a_Unit)
	{
		// Enemies are skipped while manual targeting is off. Targets must be targetable, with no
		// pickup held and no aim running. The first hit of a new swipe unhooks and clears the old
		// targets and reticules; later hits append, and a unit already listed is ignored, which
		// keeps CreateReticule from adding a duplicate key.
		if (a_Unit.Faction == Unit.EFaction.ENEMY && !m_ManualTargetingEnabled)
		{
			return;
		}

		if (!m_HoldingPickup && !m_IsTargetingAbility && a_Unit.UnitTargetableState == Unit.EUnitTargetableState.TARGETABLE)
		{
			if (m_IsNewSwiping)
			{
				if (m_CurrentTargets != null)
				{
					foreach (Unit unit in m_CurrentTargets)
					{
						unit.UnitShielding.EventUnitDied -= OnTargetDied;
						unit.EventUnitUntargetable -= OnTargetUntargetable;
					}
				}
				ClearAllReticules();
				m_CurrentTargets.Clear();
				m_IsNewSwiping = false;
			}
			
			if (!m_CurrentTargets.Contains(a_Unit))
			{
				m_CurrentTargets.Add(a_Unit);
				CreateReticule(a_Unit);

				a_Unit.UnitShielding.EventUnitDied += OnTargetDied;
				a_Unit.EventUnitUntargetable += OnTargetUntargetable;
				
				if (OnEnemyTargeted != null)
				{
					OnEnemyTargeted();
				}
			}
		}
	}

	private void OnTargetDied(UnitShielding a_UnitShielding)
	{
		// Removes a dead target and its reticule and unhooks both events, so each handler fires
		// once per target.
		Unit unit = a_UnitShielding.Unit;
		m_CurrentTargets.Remove(unit);
		ClearReticule(unit);
		unit.EventUnitUntargetable -= OnTargetUntargetable;
		a_UnitShielding.EventUnitDied -= OnTargetDied;
	}

	private void OnTargetUntargetable(Unit a_Unit)
	{
		// The same cleanup when a target becomes untargetable.
		m_CurrentTargets.Remove(a_Unit);
		ClearReticule(a_Unit);
		a_Unit.EventUnitUntargetable -= OnTargetUntargetable;
		a_Unit.UnitShielding.EventUnitDied -= OnTargetDied;
	}

	private void CreateReticule(Unit a_Unit)
	{
		VGPoolableObject reticule;
		// Units with a BossManager in their children get the boss reticule. If the pool yields
		// nothing, only an error is logged and the unit stays targeted without a reticule.
		GameObject prefab = (a_Unit.GetComponentInChildren<BossManager>() == null) ? m_ReticulePrefab.gameObject : m_BossReticulePrefab.gameObject;
		bool foundReticule = ObjectPoolManager.GetObject(prefab, out reticule, true);

		if (foundReticule)
		{
			reticule.ParentByFollowing(a_Unit.ReticuleTransform);
			Reticule reticuleComponent = reticule.GetComponent<Reticule>();
			reticuleComponent.Init(a_Unit.ReticulePosition, a_Unit.ReticuleScale);
			reticule.Enable();
			m_UnitToReticule.Add(a_Unit, reticule);
		}
		else
		{
			Debug.LogError("Squad.CreateReticule(): Failed to retrieve a reticule from the pool!");
		}
	}

	private void ClearReticule(Unit a_Unit)
	{
		VGPoolableObject reticule;
		// Units without a reticule are ignored.
		if (m_UnitToReticule.TryGetValue(a_Unit, out reticule))
		{
			reticule.Disable(true);
			m_UnitToReticule.Remove(a_Unit);
		}
	}
	
	private void ClearAllReticules()
	{
		foreach (VGPoolableObject reticule in m_UnitToReticule.Values)
		{
			reticule.Disable(true);
		}
		m_UnitToReticule.Clear();
	}

	private void OnAbilityUnavailable(AbilityManager a_AbilityManager)
	{
		// Only the selected unit matters: its aim is aborted and the selection cleared.
		Unit unit = GetAbilitySquadUnit(a_AbilityManager);
		if (m_SelectedSquadUnit == unit)
		{
			AbortCurrentAbilityTargeting();
			DeselectCurrentSquadUnit();
		}
	}
	
	private void OnAbilityExecute(AbilityManager a_AbilityManager)
	{
		Unit unit = GetAbilitySquadUnit(a_AbilityManager);
		if (m_SelectedSquadUnit == unit)
		{
			// Execution ends the aim and the selection for the selected unit only.
			m_IsTargetingAbility = false;
			DeselectCurrentSquadUnit();
		}
	}

	private void DeselectCurrentSquadUnit()
	{
		// Deselecting also stops the hint animations.
		if (m_SelectedSquadUnit != null)
		{
			m_SelectedSquadUnit.SetSelectionVisuals(false);
			m_SelectedSquadUnit = null;
			StopAttackMultiplierHintAnimations();
		}
	}

	private AbilityManager GetAbilityManager(Unit a_Unit)
	{
		// Relies on m_SquadUnits and m_AbilityManagers sharing indices; a unit outside the squad
		// gives index -1 and the array access throws.
		int index = Array.IndexOf(m_SquadUnits, a_Unit);
		return m_AbilityManagers[index];
	}

	public AbilityManager[] GetAbilityManagers()
	{
		return m_AbilityManagers;
	}
	private Unit GetAbilitySquadUnit(AbilityManager a_AbilityManager)
	{
		// Reverse lookup with the same precondition: the manager must belong to a squad unit.
		int index = Array.IndexOf(m_AbilityManagers, a_AbilityManager);
		return m_SquadUnits[index];
	}

	private void SetDistrictAttackInfoBuildingState(Structure a_Structure, DistrictAttackInfo.EBuildingState a_BuildingState)
	{
		// District ID 0 is ignored; silos update the foundry state, generators the power plant
		// state, other types nothing.
		if(a_Structure.DistrictID > 0)
		{
			int districtIndex = a_Structure.DistrictID - 1;
			GameData.EStructureType structureType = a_Structure.Definition.m_StructureType;
			if(structureType == GameData.EStructureType.Silo)
			{
				m_DistrictAttackInfo[districtIndex] = DistrictAttackInfoBitField.WriteFoundryState(m_DistrictAttackInfo[districtIndex], a_BuildingState);
			}
			else if(structureType == GameData.EStructureType.Generator)
			{
				m_DistrictAttackInfo[districtIndex] = DistrictAttackInfoBitField.WritePowerPlantState(m_DistrictAttackInfo[districtIndex], a_BuildingState);
			}
		}
	}

	#region Cheats
	/// <summary>
	/// With the Conditional attribute, calls to this method are compiled only when the DEVELOPMENT
	/// symbol is defined.
	/// </summary>
	[System.Diagnostics.Conditional("DEVELOPMENT")]
	public void SetGodMode(bool a_Enable)
	{
	}
	#endregion

	#region Tutorial Methods

	public void SetSplineStartTime(float a_AbsoluteStartTime)
	{
		// Converts an absolute time to each spline's normalized time by dividing by its own
		// length; e.g. 10 gives 0.25 on a 40-long squad spline and 0.5 on a 20-long camera spline.
		m_SquadSplinePlayer.NormalizedTime = a_AbsoluteStartTime / m_SquadSplinePlayer.TotalTimeLength;
		m_CameraSplinePlayer.NormalizedTime = a_AbsoluteStartTime / m_CameraSplinePlayer.TotalTimeLength;
	}

	public void TutorialStopSquadAndCameraSplines()
	{
		m_SquadSplinePlayer.Stop();
		m_CameraSplinePlayer.Stop();
	}

	public void TutorialResumeSquadAndCameraSplines()
	{
		m_SquadSplinePlayer.Play();
		m_CameraSplinePlayer.Play();
	}

	public void TutorialSetTargetingModeToManual(bool a_OnlyManual)
	{
		foreach(ManualTargetingBehaviour behaviour in m_SquadBehaviours)
		{
			// true sets each squad behaviour's auto-targeting to null; false restores
			// UnitCreator.PlayerAutoTargetingBehaviour.
			behaviour.AutoTargetingBehaviour = a_OnlyManual ? null : UnitCreator.PlayerAutoTargetingBehaviour;
		}
	}

	public void TutorialSetTargetingMode(TargetingBehaviour a_Behaviour)
	{
		foreach(ManualTargetingBehaviour behaviour in m_SquadBehaviours)
		{
			behaviour.AutoTargetingBehaviour = a_Behaviour;
		}
	}

	public void TutorialEnhanceSquadStats()
	{
		foreach (Unit unit in m_SquadUnits)
		{
			unit.UnitShielding.TutorialSetStats();
		}
	}
	
	public void TutorialDamageUnit(Unit a_Unit, int a_HealthAmount)
	{
		a_Unit.UnitShielding.TutorialDamageUnit(a_HealthAmount);
	}

	public void TutorialKillUnit()
	{
		// Kills only the first non-standoff enemy, and only if it is alive.
		if(!m_OtherEnemies[0].UnitShielding.IsDead)
		{
			m_OtherEnemies[0].UnitShielding.Die();
		}
	}

	public void TutorialAnimateHighlight()
	{
		foreach (Unit unit in m_StandoffEnemies)
		{
			AddAnimationComponent(unit);
		}

		foreach (Unit unit in m_OtherEnemies)
		{
			AddAnimationComponent(unit);
		}

		// Adds TutorialAnimateWhilePaused to living enemies' vehicle animations and to two nested
		// children of the selection visuals of squad unit index 2.
		SquadSelectionVisuals visuals = m_SquadUnits[2].GetComponentInChildren<SquadSelectionVisuals>();
		visuals.transform.GetChild(0).gameObject.AddComponent<TutorialAnimateWhilePaused>();
		visuals.transform.GetChild(0).GetChild(0).gameObject.AddComponent<TutorialAnimateWhilePaused>();
	}

	private void AddAnimationComponent(Unit a_Unit)
	{
		// Dead units get nothing.
		if (!a_Unit.UnitShielding.IsDead)
		{
			VehicleAnimations[] anims = a_Unit.GetComponentsInChildren<VehicleAnimations>();

			foreach (VehicleAnimations anim in anims)
			{
				anim.gameObject.AddComponent<TutorialAnimateWhilePaused>();
			}
		}
	}
	/// <summary>
	/// Show RPS in tutorials
	/// </summary>
	public void TutorialTapUnit(Unit a_Unit)
	{
		// Setting the flag first makes an enemy tap start a new target set; OnUnitTapped does not
		// read the ray or hit position.
		m_IsNewSwiping = true;

		if (a_Unit != null)
		{
			OnUnitTapped(a_Unit, new Ray(Vector3.zero, Vector3.zero), Vector3.zero);
		}
	}

	public void TutorialDeselectUnit()
	{
		DeselectCurrentSquadUnit();
	}

	public void TutorialAbortCurrentAbilityTargeting()
	{
		AbortCurrentAbilityTargeting();
	}

	public void OnPaused()
	{
		// Pausing aborts ability aim but keeps the selection.
		AbortCurrentAbilityTargeting();
	}

	public AbilityManager[] AbilityManagers
	{
		get
		{
			return m_AbilityManagers;
		}
	}
	public void TutorialSetStandoffShieldsEnabled(bool a_Enabled)
	{
		foreach (Unit unit in m_StandoffEnemies)
		{
			// Each standoff enemy is expected to carry an EnemyShieldManager in its children.
			EnemyShieldManager shield = unit.GetComponentInChildren<EnemyShieldManager>();
			shield.SetEnabled(a_Enabled);
		}
	}
	#endregion
}
