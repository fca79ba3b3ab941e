/*
 * Runs a scripted tutorial on top of TutorialManager, where the step enum's order is the step
 * index and each block of steps is skipped once its player tutorial stage is complete. Initialise
 * must run before StartTutorial, which sets squad features for the mission type and subscribes to
 * score, reward and standoff events. Each step's setup either skips it or pauses, clears input and
 * adjusts the battle. Success checks compare health snapshots taken during setup with current
 * health, and repeat checks recharge abilities after the player has been idle. Finishing the score
 * screen records the matching stage, and closing the reward loads the HQ.
 */
using UnityEngine;

public class CoreGameTutorial : TutorialManager
{
	/// <summary>
	/// Seconds with no touch and no recent ability use before the Ability or RPS step advances its
	/// popup and recharges abilities.
	/// </summary>
	private const float m_AbilityTutorialRepeatWaitTimeSec = 3.0f;

	/// <summary>
	/// Values are cast straight from m_CurrentStepIndex, so reordering entries changes which setup
	/// and checks each step index gets.
	/// </summary>
	private enum ECoreGameTutorialStep
	{
		Intro,
		Wrench,
		ManualTargeting,
		Ability,
		PreRPSWait,
		RPS,
		Shield,
		PreMinesWait,
		Junction,
		Foundry,
		PowerPlant,
	}

	/// <summary>
	/// The wrench array gets one slot per squad unit. The ability array's three slots are shared:
	/// the Ability step fills all three, and the RPS step reuses only slot 0.
	/// </summary>
	public void Initialise(Squad a_Squad, InGameMenu a_InGameMenu, PickupManager a_PickupManager, GameData.EMissionType a_MissionType)
	{
		m_Squad = a_Squad;
		m_InGameMenu = a_InGameMenu;
		m_PickupManager = a_PickupManager;
		m_MissionType = a_MissionType;

		m_WrenchTutorialHealths = new int[m_Squad.SquadUnits.Length];
		
		m_AbilityTutorialHealths = new int[3];
		m_AbilityTutorialRepeatTimer = 0f;
				
		UICommon.SetButtonEnabled(m_InGameMenu.PauseScreen.HomeButton, false);
		UICommon.SetButtonEnabled(m_InGameMenu.PauseScreen.RestartButton, false);
		m_InGameMenu.HudScreen.SpeedButton.SetActive(false);
	}

	public override void StartTutorial()
	{
		// TUTORIAL turns most squad features off so later steps can turn them on one at a time.
		// CAMPAIGN and PVP instead hook OnStandoffStarting, which calls StartStep once when the
		// standoff begins.
		switch (m_MissionType)
		{
		case GameData.EMissionType.TUTORIAL:
			m_Squad.SetSplineStartTime(56f);
			int squadLength = m_Squad.SquadUnits.Length;
			// Health bars are gathered only here, and EnableSquadAbilityIcons walks this array, so
			// it depends on this setup having run.
			m_SquadHealthBars = new HealthBar[squadLength];
			for(int i = 0; i < squadLength; i++)
			{
				m_SquadHealthBars[i] = m_Squad.SquadUnits[i].UnitShielding.HealthBar;
			}
			EnableSquadAbilityIcons(false);
			m_Squad.ShieldingEnabled = false;
			m_Squad.AbilitiesEnabled = false;
			m_Squad.PickupsEnabled = false;
			m_Squad.RPSHightlightEnabled = false;
			m_Squad.ManualTargetingEnabled = false;
			m_Squad.TutorialSetStandoffShieldsEnabled(false);
			m_PickupManager.IsTutorialFirstPickup = true;
			break;
		
		case GameData.EMissionType.CAMPAIGN:
			m_Squad.ShieldingEnabled = false;
			m_Squad.ManualTargetingEnabled = true;
			m_Squad.RPSHightlightEnabled = true;
			m_Squad.OnStandoffStarting += OnStandoffStarting;
			break;
		
		case GameData.EMissionType.PVP:
			m_Squad.TutorialEnhanceSquadStats();
			m_Squad.OnStandoffStarting += OnStandoffStarting;
			break;

		default:
			break;
		}

		m_Squad.IsTutorial = true;
		m_InGameMenu.ScoreScreen.OnScoreProcessed += OnScoreProcessed;
		m_InGameMenu.ScoreScreen.OnRewardClosed += OnRewardClosed;
		
		base.StartTutorial();
	}

	/// <summary>
	/// Maps each step to the stage that covers it: Intro to Ability use CoreGame, PreRPSWait to
	/// Shield use Mission01, and PreMinesWait to PowerPlant use PvPMission. Any other index returns
	/// false, so that step is never skipped.
	/// </summary>
	protected override bool EvaluateStepSkip()
	{
		ECoreGameTutorialStep step = (ECoreGameTutorialStep)m_CurrentStepIndex;
		switch (step)
		{
		case ECoreGameTutorialStep.Intro:
		case ECoreGameTutorialStep.Wrench:
		case ECoreGameTutorialStep.ManualTargeting:
		case ECoreGameTutorialStep.Ability:
			return Player.Get().IsTutorialStageCompleted(Player.ETutorialStages.CoreGame);
		case ECoreGameTutorialStep.PreRPSWait:
		case ECoreGameTutorialStep.RPS:
		case ECoreGameTutorialStep.Shield:
			return Player.Get().IsTutorialStageCompleted(Player.ETutorialStages.Mission01);
		case ECoreGameTutorialStep.PreMinesWait:
		case ECoreGameTutorialStep.Junction:
		case ECoreGameTutorialStep.Foundry:
		case ECoreGameTutorialStep.PowerPlant:
			return Player.Get().IsTutorialStageCompleted(Player.ETutorialStages.PvPMission);
		default:
			return false;
		}
	}

	protected override void StartStep()
	{
		base.StartStep();

		// A skipped step calls EndStep(true). Because the override only unpauses when the step was
		// not skipped, a step that never paused is never unpaused.
		if (EvaluateStepSkip())
		{
			EndStep(true);
		}
		else
		{
			// Only steps with a step object pause, and EndStep unpauses under the same condition,
			// so pause and unpause stay paired.
			if (m_CurrentStep.m_StepGameObject != null)
			{
				PauseManager.Pause();
			}
			// Clears any half-finished ability aim and unit selection so each step starts with no
			// input in progress.
			m_Squad.TutorialAbortCurrentAbilityTargeting();
			m_Squad.TutorialDeselectUnit();

			// Guards the enum cast against an index past the last step.
			if (m_CurrentStepIndex < m_TotalSteps)
			{
				ECoreGameTutorialStep step = (ECoreGameTutorialStep)m_CurrentStepIndex;

				switch (step)
				{
				// Shrinks enemy max health, truncating the result: an OtherEnemies unit with 333
				// drops to (int)133.2 = 133, and a standoff enemy with 333 drops to (int)166.5 =
				// 166.
				case ECoreGameTutorialStep.Intro:
					// setup
					foreach (Unit enemy in m_Squad.OtherEnemies)
					{
						int maxHealth = enemy.UnitShielding.MaxHealth;
						enemy.UnitShielding.MaxHealth = (int)(maxHealth * 0.4f);
					}
					foreach (Unit enemy in m_Squad.StandoffEnemies)
					{
						int maxHealth = enemy.UnitShielding.MaxHealth;
						enemy.UnitShielding.MaxHealth = (int)(maxHealth * 0.5f);
					}
					break;

				case ECoreGameTutorialStep.Wrench:
					// setup
					m_Squad.TutorialKillUnit();
					m_Squad.PickupsEnabled = true;
					int oldHealth = m_Squad.SquadUnits[1].UnitShielding.Health;
					// Damages squad unit 1 and then snapshots every unit's health, so the step
					// succeeds only if some unit later heals above this snapshot.
					m_Squad.TutorialDamageUnit(m_Squad.SquadUnits[1], 1000);
					int newHealth = m_Squad.SquadUnits[1].UnitShielding.Health;
					m_SquadHealthBars[1].TutorialUpdateHealthBar(oldHealth, newHealth);
					for (int i = 0; i < m_Squad.SquadUnits.Length; i++)
					{
						m_WrenchTutorialHealths[i] = m_Squad.SquadUnits[i].UnitShielding.Health;
					}
					PauseVehicleAnimationsMovementAndTargeting();
					PauseProjectiles();
					break;

				case ECoreGameTutorialStep.ManualTargeting:
					// setup
					m_Squad.ManualTargetingEnabled = true;
					break;

				case ECoreGameTutorialStep.Ability:
					// setup
					m_Squad.PickupsEnabled = false;
					m_Squad.AbilitiesEnabled = true;
					EnableSquadAbilityIcons(true);
					m_Squad.TutorialDeselectUnit();
					m_Squad.TutorialEnhanceSquadStats();
					// Snapshots the health of enemies 3 to 5 for EvaluateAbilityTutorialSuccess.
					// This step needs at least six entries in OtherEnemies.
					m_AbilityTutorialHealths[0] = m_Squad.OtherEnemies[3].UnitShielding.Health;
					m_AbilityTutorialHealths[1] = m_Squad.OtherEnemies[4].UnitShielding.Health;
					m_AbilityTutorialHealths[2] = m_Squad.OtherEnemies[5].UnitShielding.Health;
					if (!IsStepRepeated())
					{
						PauseVehicleAnimationsMovementAndTargeting();
						PauseProjectiles();
					}
					break;
							
				case ECoreGameTutorialStep.PreRPSWait:
					// setup
					int enemyMaxHealth = m_Squad.OtherEnemies[0].UnitShielding.MaxHealth;
					// Raises enemy 0's max health by 1000, so 300 becomes 1300. Abilities stay off
					// until the RPS step turns them back on.
					m_Squad.OtherEnemies[0].UnitShielding.MaxHealth = enemyMaxHealth + 1000;
					m_Squad.AbilitiesEnabled = false;
					break;
					
				case ECoreGameTutorialStep.RPS:
					// setup
					m_Squad.AbilitiesEnabled = true;
					m_Squad.TutorialDeselectUnit();
					// Overwrites slot 0 with enemy 0's health, which is the baseline
					// EvaluateRPSTutorialSuccess compares against.
					m_AbilityTutorialHealths[0] = m_Squad.OtherEnemies[0].UnitShielding.Health;
					if (!IsStepRepeated())
					{
						m_Squad.TutorialAnimateHighlight();
						PauseVehicleAnimationsMovementAndTargeting();
						PauseProjectiles();
					}
					break;
					
				case ECoreGameTutorialStep.Shield:
					// setup
					m_Squad.ShieldingEnabled = true;
					break;
					
				case ECoreGameTutorialStep.Junction:
					// Makes every route chooser in the scene select its bottom route.
					BaseRouteChooser[] chooser = FindObjectsOfType(typeof(BaseRouteChooser)) as BaseRouteChooser[];
					foreach (BaseRouteChooser it in chooser)
					{
						it.TutorialSelectBottomRoute();
					}
					break;
					
				case ECoreGameTutorialStep.Foundry:
					// Reduces HP on each Silo structure in every district of the player base.
					// PowerPlant below does the same for Generator structures.
					PlayerBase playerBase = PlayerBase.GetPlayerBase();
					foreach (District district in playerBase.Districts)
					{
						foreach (Structure structure in district.Structures)
						{
							if (structure.Definition.m_StructureType == GameData.EStructureType.Silo)
							{
								structure.TutorialReduceHP();
							}
						}
					}
					break;
					
				case ECoreGameTutorialStep.PowerPlant:
					PlayerBase pb = PlayerBase.GetPlayerBase();
					foreach (District district in pb.Districts)
					{
						foreach (Structure structure in district.Structures)
						{
							if (structure.Definition.m_StructureType == GameData.EStructureType.Generator)
							{
								structure.TutorialReduceHP();
							}
						}
					}
					break;
				}
			}
		}
	}

	/// <summary>
	/// Walks only the in-use objects of each projectile pool and skips destroyed entries. It stops
	/// any animation and pauses any Projectile, and ResumeProjectiles undoes both over the same
	/// pools.
	/// </summary>
	private void PauseProjectiles()
	{
		// stop all active projectile effects
		foreach (ObjectPool pool in ObjectPoolManager.ProjectilePools)
		{
			foreach (VGPoolableObject instance in pool.UsedObjects)
			{
				if (instance != null)
				{
					Animation instanceAnimation = instance.GetComponent<Animation>();
					Projectile projectile = instance.GetComponent<Projectile>();
			
					if (instanceAnimation != null)
					{
						instanceAnimation.Stop();
					}
			
					if (projectile != null)
					{
						projectile.SetPaused(true);
					}
				}
			}
		}
	}
	
	private void ResumeProjectiles()
	{
		// resume all active projectile effects
		foreach (ObjectPool pool in ObjectPoolManager.ProjectilePools)
		{
			foreach (VGPoolableObject instance in pool.UsedObjects)
			{
				if (instance != null)
				{
					Animation instanceAnimation = instance.GetComponent<Animation>();
					Projectile projectile = instance.GetComponent<Projectile>();
			
					if (instanceAnimation != null)
					{
						instanceAnimation.Play();
					}
			
					if (projectile != null)
					{
						projectile.SetPaused(false);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Freezes squad and camera splines, then for squad units and OtherEnemies pauses turrets,
	/// turns off AI targeting and pauses every child VehicleAnimations.
	/// ResumeVehicleAnimationsMovementAndTargeting reverses each of these for the same two groups.
	/// </summary>
	private void PauseVehicleAnimationsMovementAndTargeting()
	{
		m_Squad.TutorialStopSquadAndCameraSplines();
		
		foreach (Unit unit in m_Squad.SquadUnits)
		{
			unit.TurretManager.IsPaused = true;
			unit.AIController.DisableTargeting();
			VehicleAnimations[] vehicleAnims = unit.GetComponentsInChildren<VehicleAnimations>();
			foreach(VehicleAnimations anim in vehicleAnims)
			{
				anim.TutorialPauseCurrentAnimation();
			}
		}
		foreach (Unit unit in m_Squad.OtherEnemies)
		{
			unit.TurretManager.IsPaused = true;
			unit.AIController.DisableTargeting();
			VehicleAnimations[] vehicleAnims = unit.GetComponentsInChildren<VehicleAnimations>();
			foreach(VehicleAnimations anim in vehicleAnims)
			{
				anim.TutorialPauseCurrentAnimation();
			}
		}
	}
	
	private void ResumeVehicleAnimationsMovementAndTargeting()
	{
		m_Squad.TutorialResumeSquadAndCameraSplines();
		
		foreach (Unit unit in m_Squad.SquadUnits)
		{
			unit.TurretManager.IsPaused = false;
			unit.AIController.EnableTargeting();
			VehicleAnimations[] vehicleAnims = unit.GetComponentsInChildren<VehicleAnimations>();
			foreach(VehicleAnimations anim in vehicleAnims)
			{
				anim.TutorialResumeCurrentAnimation();
			}
		}
		foreach (Unit unit in m_Squad.OtherEnemies)
		{
			unit.TurretManager.IsPaused = false;
			unit.AIController.EnableTargeting();
			VehicleAnimations[] vehicleAnims = unit.GetComponentsInChildren<VehicleAnimations>();
			foreach(VehicleAnimations anim in vehicleAnims)
			{
				anim.TutorialResumeCurrentAnimation();
			}
		}
	}

	/// <summary>
	/// Succeeds as soon as any unit's health is above its snapshot, so a unit going from 40 to 55
	/// passes and the loop stops there.
	/// </summary>
	private bool EvaluateWrenchTutorialSuccess()
	{
		bool pickupWorked = false;
		for (int i = 0; i < m_Squad.SquadUnits.Length; i++)
		{
			int newHealth = m_Squad.SquadUnits[i].UnitShielding.Health;
			if (newHealth > m_WrenchTutorialHealths[i])
			{
				pickupWorked = true;
				break;
			}
		}
		return pickupWorked;
	}

	/// <summary>
	/// Succeeds if any of the three enemies falls below 80% of its snapshot: with a snapshot of 500
	/// the limit is 400, so 399 passes and 400 does not.
	/// </summary>
	private bool EvaluateAbilityTutorialSuccess()
	{
		bool abilityDealtEnoughDamage = false;
		
		if (m_Squad.OtherEnemies[3].UnitShielding.Health < m_AbilityTutorialHealths[0] * 0.8f ||
		    m_Squad.OtherEnemies[4].UnitShielding.Health < m_AbilityTutorialHealths[1] * 0.8f ||
		    m_Squad.OtherEnemies[5].UnitShielding.Health < m_AbilityTutorialHealths[2] * 0.8f)
		{
			abilityDealtEnoughDamage = true;
		}
		return abilityDealtEnoughDamage;
	}

	private bool EvaluateRPSTutorialSuccess()
	{
		bool enemyDamagedEnough = false;
		
		if (m_Squad.OtherEnemies[0].UnitShielding.Health < m_AbilityTutorialHealths[0] * 0.8f)
		{
			enemyDamagedEnough = true;
		}

		return enemyDamagedEnough;
	}
	
	/// <summary>
	/// Counts a held mouse button plus touches that have not ended or been cancelled, and the idle
	/// timer only runs when that count is zero. Any ability with energy below 0.2 counts as just
	/// used and resets the timer. Otherwise, after more than 3 seconds (about 180 frames at 60
	/// fps), the timer resets, the popup index moves on and true is returned.
	/// </summary>
	private bool EvaluateAbilityTutorialMessageRepeat()
	{
		bool isStepRepeated = false;
		
		int currentTouchCount = Input.GetMouseButton(0) ? 1 : 0;
		foreach (Touch touch in Input.touches)
		{
			if ((touch.phase != TouchPhase.Ended) && (touch.phase != TouchPhase.Canceled))
			{
				currentTouchCount++;
			}
		}
		
		if (currentTouchCount == 0)
		{
			bool abilityRecentlyUsed = false;
			foreach (AbilityManager abilityManager in m_Squad.AbilityManagers)
			{
				if (abilityManager.CurrentEnergy < 0.2f)
				{
					abilityRecentlyUsed = true;
					m_AbilityTutorialRepeatTimer = 0f;
					break;
				}
			}
			
			if (!abilityRecentlyUsed)
			{
				m_AbilityTutorialRepeatTimer += Time.deltaTime;
				if (m_AbilityTutorialRepeatTimer > m_AbilityTutorialRepeatWaitTimeSec)
				{
					m_AbilityTutorialRepeatTimer = 0f;
					m_CurrentPopupIndex++;
					isStepRepeated = true;
				}
			}
		}
		return isStepRepeated;
	}
	
	/// <summary>
	/// Steps with no check of their own succeed at once.
	/// </summary>
	protected override bool EvaluateStepSuccess()
	{
		ECoreGameTutorialStep step = (ECoreGameTutorialStep)m_CurrentStepIndex;
		switch (step)
		{
		case ECoreGameTutorialStep.Wrench:
			return EvaluateWrenchTutorialSuccess();
		case ECoreGameTutorialStep.Ability:
			return EvaluateAbilityTutorialSuccess();
		case ECoreGameTutorialStep.RPS:
			return EvaluateRPSTutorialSuccess();
		default:
			return true;
		}
	}

	protected override bool EvaluateStepRepeat()
	{
		ECoreGameTutorialStep step = (ECoreGameTutorialStep)m_CurrentStepIndex;
		switch (step)
		{
		case ECoreGameTutorialStep.Ability:
			return EvaluateAbilityTutorialMessageRepeat();
		case ECoreGameTutorialStep.RPS:
			return EvaluateAbilityTutorialMessageRepeat();
		default:
			return false;
		}
	}

	/// <summary>
	/// Resumes what the step's setup paused. After the Ability step, manual targeting and pickups
	/// are also turned back on, since the Ability setup turned pickups off.
	/// </summary>
	protected override void OnStepSuccess()
	{
		ECoreGameTutorialStep step = (ECoreGameTutorialStep)m_CurrentStepIndex;
		switch (step)
		{
		case ECoreGameTutorialStep.Wrench:
			ResumeProjectiles();
			ResumeVehicleAnimationsMovementAndTargeting();
			m_PickupManager.RemoveTutorialAnimateComponent();
			break;
		case ECoreGameTutorialStep.Ability:
			ResumeProjectiles();
			ResumeVehicleAnimationsMovementAndTargeting();
			m_Squad.ManualTargetingEnabled = true;
			m_Squad.PickupsEnabled = true;
			break;
		case ECoreGameTutorialStep.RPS:
			ResumeProjectiles();
			ResumeVehicleAnimationsMovementAndTargeting();
			break;
		default:
			break;
		}
	}

	/// <summary>
	/// Recharges every ability so the player can try the Ability or RPS step again.
	/// </summary>
	protected override void OnStepRepeat()
	{
		ECoreGameTutorialStep step = (ECoreGameTutorialStep)m_CurrentStepIndex;
		switch (step)
		{
		case ECoreGameTutorialStep.Ability:
		case ECoreGameTutorialStep.RPS:
			foreach (AbilityManager abilityManager in m_Squad.AbilityManagers)
			{
				abilityManager.TutorialSetFullCharge();
			}	
			break;
		default:
			break;
		}
	}

	protected override void EndStep(bool a_SkipStep)
	{
		if (!a_SkipStep)
		{
			if (m_CurrentStep.m_StepGameObject != null)
			{
				PauseManager.Unpause();
			}
	
			// Clears the selection left over from the wait before the RPS step.
			if (m_CurrentStepIndex == (int)ECoreGameTutorialStep.PreRPSWait)
			{
				m_Squad.TutorialDeselectUnit();
			}
		}
		base.EndStep(a_SkipStep);
	}

	/// <summary>
	/// Performs the tap the highlight asks for, based on the step and popup index. Foundry and
	/// PowerPlant tap the Unit on the clicked 3D object's parent, so that parent needs a Unit. The
	/// click message and audio are sent for every step.
	/// </summary>
	protected override void OnHighlightClicked(GameObject a_3DGO, GameObject a_2DGO)
	{
		ECoreGameTutorialStep step = (ECoreGameTutorialStep)m_CurrentStepIndex;
		switch (step)
		{
		case ECoreGameTutorialStep.ManualTargeting:
			m_Squad.TutorialTapUnit(m_Squad.OtherEnemies[2]);
			break;
		case ECoreGameTutorialStep.Ability:
			if (m_CurrentPopupIndex == 0)
			{
				m_Squad.TutorialTapUnit(m_Squad.SquadUnits[2]);
			}
			break;
		case ECoreGameTutorialStep.RPS:
			if (m_CurrentPopupIndex == 0)
			{
				m_Squad.TutorialTapUnit(m_Squad.SquadUnits[2]);
			}
			break;
		case ECoreGameTutorialStep.Shield:
			if (m_CurrentPopupIndex == 1)
			{
				m_Squad.TutorialTapUnit(m_Squad.SquadUnits[2]);
			}
			else if (m_CurrentPopupIndex == 2)
			{
				m_Squad.TutorialTapUnit(m_Squad.SquadUnits[2]);
				// Raises this unit's threat level until it first takes damage, when
				// OnHealthChanged sets it to 1 and unsubscribes.
				m_Squad.SquadUnits[2].ThreatLevel = 9001;
				m_Squad.SquadUnits[2].UnitShielding.EventHealthChanged += OnHealthChanged;
			}
			break;
		case ECoreGameTutorialStep.Foundry:
		case ECoreGameTutorialStep.PowerPlant:
			m_Squad.TutorialTapUnit(a_3DGO.transform.parent.GetComponent<Unit>());
			break;
		}
		
		SendClickMessage(a_2DGO);
		PlayTutorialAudio(a_2DGO);
	}

	private void OnHealthChanged(int a_OldHealth, int a_NewHealth)
	{
		// Only a drop in health counts, so healing leaves the handler subscribed.
		if (a_NewHealth < a_OldHealth)
		{
			m_Squad.SquadUnits[2].ThreatLevel = 1;
			m_Squad.SquadUnits[2].UnitShielding.EventHealthChanged -= OnHealthChanged;
		}
	}

	private void OnScoreProcessed()
	{
		// Unsubscribes first so the stage is recorded once. The mission type picks the same stage
		// that EvaluateStepSkip checks.
		m_InGameMenu.ScoreScreen.OnScoreProcessed -= OnScoreProcessed;
		
		switch (m_MissionType)
		{
		case GameData.EMissionType.TUTORIAL:
			Player.Get().CompleteTutorialStage(Player.ETutorialStages.CoreGame);
			break;
		case GameData.EMissionType.CAMPAIGN:
			Player.Get().CompleteTutorialStage(Player.ETutorialStages.Mission01);
			break;
		case GameData.EMissionType.PVP:
			Player.Get().CompleteTutorialStage(Player.ETutorialStages.PvPMission);
			break;
		}
	}
	
	private void EnableSquadAbilityIcons(bool a_Enable)
	{
		foreach (HealthBar healthBar in m_SquadHealthBars)
		{
			healthBar.TutorialEnableSquadAbilityIcons(a_Enable);
		}
	}
	
	private void OnStandoffStarting()
	{
		// Unsubscribes before starting the step so later standoffs do not start it again.
		m_Squad.OnStandoffStarting -= OnStandoffStarting;
		StartStep();
	}

	private void OnRewardClosed()
	{
		LoadLevelUtil.LoadHQ(LoadingScreen.ETipsType.Menus);
	}

	private Squad m_Squad;
	private InGameMenu m_InGameMenu;
	private PickupManager m_PickupManager;
	private GameData.EMissionType m_MissionType;

	private HealthBar[] m_SquadHealthBars;
	private int[] m_WrenchTutorialHealths;
	
	private int[] m_AbilityTutorialHealths;
	/// <summary>
	/// Idle time for the Ability and RPS repeat check. It is reset to zero on any recent ability
	/// use and each time the popup advances.
	/// </summary>
	private float m_AbilityTutorialRepeatTimer;

}
