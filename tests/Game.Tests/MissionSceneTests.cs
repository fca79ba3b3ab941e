using UnityEngine;
using Xunit;

/// <summary>
/// The route scene's Mission builds the mission: it loads attack_gameplay, the camera and squad splines named
/// by its route description, the enemies on their slots (route and standoff), the squad with its abilities and
/// shields, the HUD, then unpauses.
/// </summary>
public class MissionSceneTests : PauseTestBase
{
	/// <summary>Logs in past the tutorial and loads campaign mission 1 on route01 through MissionLoader.</summary>
	internal static Squad LoadCampaignMission(out Player a_Player)
	{
		a_Player = LogInOffline();
		a_Player.CompleteTutorialStage(Player.ETutorialStages.PvPMission);
		AttackScenes.Register("route01");
		GameData.MissionDefinition definition;
		Assert.True(GameData.FindMissionForID(1, out definition));
		return AttackScenes.Load(new CampaignPlayableMission(definition, MissionScenes.SquadOf(a_Player), null));
	}

	[Fact]
	public void MissionLoadsTheRouteEnemiesSquadAndHudThenUnpauses()
	{
		Player player;
		Squad squad = LoadCampaignMission(out player);

		Assert.False(PauseManager.IsPaused());
		Assert.False(LoadLevelUtil.CurrentlyLoading);
		Assert.Equal("route01", Application.loadedLevelName);
		// Slots 0 and 1 hold the route enemies, standoff slot 2 the third, with its shield manager.
		CampaignPlayableMission mission = (CampaignPlayableMission)MissionLoader.CurrentMission;
		AvailableUnit standoffUnit;
		Assert.True(mission.GetAvailableUnitOnSlot(2, out standoffUnit));
		Assert.Equal(2, squad.OtherEnemies.Count);
		Unit standoffEnemy = Assert.Single(squad.StandoffEnemies);
		Assert.Same(standoffUnit, standoffEnemy.AvailableUnit);
		Assert.NotNull(standoffEnemy.GetComponentInChildren<EnemyShieldManager>());
		Assert.Equal(Mathf.CeilToInt(standoffUnit.Health * GameData.GameValues.StandoffHPMultiplier), standoffEnemy.UnitShielding.MaxHealth);
		Assert.Equal(Unit.EUnitTargetableState.UNTARGETABLE, standoffEnemy.UnitTargetableState);
		Assert.Equal(3, squad.MaxNumOfEnemyUnits);

		// The squad: one player unit per squad slot, in squad order, each riding its route slot.
		AvailableUnit[] squadUnits = MissionScenes.SquadOf(player);
		Assert.Equal(squadUnits.Length, squad.SquadUnits.Length);
		for (int i = 0; i < squadUnits.Length; i++)
		{
			Unit unit = squad.SquadUnits[i];
			Assert.Same(squadUnits[i], unit.AvailableUnit);
			Assert.Equal(Unit.EFaction.PLAYER, unit.Faction);
			// The units fill the route slots in reverse order.
			Assert.Equal("SquadSlot" + (squadUnits.Length - 1 - i), unit.transform.parent.name);
			Assert.NotNull(unit.GetComponentInChildren<Ability>());
			Assert.NotNull(unit.GetComponentInChildren<Shield>());
			Assert.IsType<ManualTargetingBehaviour>(unit.AIController.TargetingBehaviour);
		}
		Assert.IsType<LineAbility>(squad.SquadUnits[0].GetComponentInChildren<Ability>());
		Assert.IsType<RocketAbility>(squad.SquadUnits[1].GetComponentInChildren<Ability>());
		Assert.IsType<RadialAbility>(squad.SquadUnits[2].GetComponentInChildren<Ability>());
		Assert.True(squad.AbilitiesEnabled);

		// The HUD is up, its buttons show each unit's ability, and the main camera rides the camera spline.
		InGameMenu menu = (InGameMenu)Object.FindObjectOfType(typeof(InGameMenu));
		Assert.True(menu.HudScreen.IsShown);
		AbilityButton[] buttons = menu.HudScreen.AbilityButtons;
		Assert.Equal("hud_button_normal02", buttons[0].transform.Find("Icon").GetComponent<UISprite>().spriteName);
		Assert.Equal("hud_button_normal03", buttons[1].transform.Find("Icon").GetComponent<UISprite>().spriteName);
		Assert.Equal("hud_button_normal01", buttons[2].transform.Find("Icon").GetComponent<UISprite>().spriteName);
		SplinePlayer camera = Camera.main.transform.parent.GetComponent<SplinePlayer>();
		Assert.True(camera.IsPlaying);
		float time = camera.NormalizedTime;
		Engine.Tick();
		Assert.True(camera.NormalizedTime > time);
		Assert.True(squad.GetNormalizedMissionProgress > 0f);
	}

	[Fact]
	public void HealthBarShowsDamageTakenWhileUntargetableOnceTheUnitIsTargetable()
	{
		Player player;
		Squad squad = LoadCampaignMission(out player);
		// A squad unit, as the standoff intro leaves it: untargetable, while its health still changes (the tutorial's damage).
		Unit unit = squad.SquadUnits[0];
		Material bar = Get<Material[]>(unit.UnitShielding.HealthBar, "m_HealthBarMaterials")[0];
		Assert.Equal(0f, bar.mainTextureOffset.x);
		// In the camera's view, so the bar is drawn.
		Transform camera = Camera.main.transform;
		unit.transform.position = camera.position + camera.forward * 20f;
		Engine.Tick();
		unit.SetUnitUntargetable();
		unit.UnitShielding.TutorialDamageUnit(unit.UnitShielding.MaxHealth / 2);
		unit.SetUnitTargetable();

		float fraction = (float)unit.UnitShielding.Health / unit.UnitShielding.MaxHealth;
		Assert.Equal(0.5f - fraction / 2f, bar.mainTextureOffset.x, 3);
	}
}
