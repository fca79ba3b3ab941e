using UnityEngine;
using Xunit;

/// <summary>
/// The squad in its mission: taps select a unit and toggle its shield, the squad and camera ride the route
/// splines into the standoff, where the standoff enemies become targetable and the route enemies go; a kill is
/// counted with its credits, and the last standoff kill wins: the victory banner, then the score screen.
/// The squad's targeting choice (its ManualTargetingBehaviour over engage-closest) between the
/// mission's enemies; finding them needs range triggers, which the engine stand-in has not.
/// </summary>
public class SquadTests : PauseTestBase
{
	[Fact]
	public void SquadRidesIntoTheStandoffAndWinsWhenItsEnemiesDie()
	{
		Player player;
		Squad squad = MissionSceneTests.LoadCampaignMission(out player);
		InGameMenu menu = (InGameMenu)Object.FindObjectOfType(typeof(InGameMenu));
		Unit laser = squad.SquadUnits[0];
		AbilityManager abilities = squad.AbilityManagers[0];
		Transform selection = laser.transform.Find("Selection/Default");

		// First tap selects; with a full charge the second raises the shield.
		squad.TutorialTapUnit(laser);
		Assert.True(selection.gameObject.activeSelf);
		abilities.TutorialSetFullCharge();
		squad.TutorialTapUnit(laser);
		Assert.True(abilities.IsShielded);

		bool standoff = false;
		squad.OnStandoffStarting += () => standoff = true;
		RunUntil(() => !squad.AbilitiesEnabled);
		// The standoff intro: the squad is off limits until the camera reaches the standoff.
		Assert.Equal(UnitShielding.EDamageReceiveMode.IMPERVIOUS, laser.UnitShielding.DamageReceiveMode);
		RunUntil(() => standoff);
		Transform[] slots = System.Array.ConvertAll(Object.FindObjectsOfType(typeof(SquadStandoffSlot)), a_Slot => ((SquadStandoffSlot)a_Slot).transform);
		System.Array.Sort(slots, (a_Left, a_Right) => a_Left.name.CompareTo(a_Right.name));
		Assert.Equal(slots[2].position, laser.transform.position);
		Assert.True(squad.AbilitiesEnabled);
		Assert.Equal(UnitShielding.EDamageReceiveMode.DAMAGE, laser.UnitShielding.DamageReceiveMode);
		Unit enemy = squad.StandoffEnemies[0];
		Assert.Equal(Unit.EUnitTargetableState.TARGETABLE, enemy.UnitTargetableState);
		Assert.All(squad.OtherEnemies, a_Unit => Assert.False(a_Unit.gameObject.activeSelf));

		enemy.UnitShielding.Die();
		int credits = GameData.GetCreditsRewardForUnitLevel(enemy.AvailableUnit.Level);
		Assert.Equal(1, squad.EnemiesKilled);
		Assert.Equal(credits, squad.AccumulatedUnitCredits);
		Assert.True(squad.Victory);
		Assert.False(abilities.IsShielded);
		Assert.Equal(UnitShielding.EDamageReceiveMode.IMPERVIOUS, laser.UnitShielding.DamageReceiveMode);
		RunUntil(() => menu.ScoreScreen.IsShown, 200);
		Assert.False(menu.HudScreen.IsShown);
	}

	[Fact]
	public void SquadUnitsAimAtTheClosestTargetableEnemyUnlessOneIsTapped()
	{
		Player player;
		Squad squad = MissionSceneTests.LoadCampaignMission(out player);
		Unit unit = squad.SquadUnits[0];
		TargetingBehaviour targeting = unit.AIController.TargetingBehaviour;
		Unit near = squad.OtherEnemies[0];
		Unit far = squad.OtherEnemies[1];
		// Both in the camera's view (only visible enemies are ranked by distance), one nearer the unit.
		Transform camera = Camera.main.transform;
		unit.AIController.transform.position = camera.position + camera.forward * 20f;
		near.transform.position = camera.position + camera.forward * 25f;
		far.transform.position = camera.position + camera.forward * 60f;
		Engine.Tick();
		System.Func<Unit, Unit, int> evaluate = (a_A, a_B) => targeting.Evaluate(unit.AIController.transform, null,
			new AIController.TargetableUnit(a_A.transform), new AIController.TargetableUnit(a_B.transform));

		Assert.True(evaluate(near, far) < 0);
		Assert.True(evaluate(far, near) > 0);
		// The standoff enemy stays untargetable on the route, so any route enemy comes first.
		Assert.True(evaluate(far, squad.StandoffEnemies[0]) < 0);

		// A tapped enemy becomes the squad's target, before any closer one; its death gives the choice back.
		squad.TutorialTapUnit(far);
		Assert.True(evaluate(far, near) < 0);
		far.UnitShielding.Die();
		Assert.True(evaluate(near, far) < 0);
	}
}
