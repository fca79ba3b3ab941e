using UnityEngine;
using Xunit;

/// <summary>
/// A squad unit's AbilityManager in its mission: the charge fills over time and drives the unit's HUD
/// button; an aimed ability runs from the unit (the laser drones fly out, sweep and are gone); the shield takes
/// the charge, absorbs hits and drains, and what it leaves comes back as charge.
/// </summary>
public class AbilityTests : PauseTestBase
{
	private static UIFilledSprite Sprite(AbilityButton a_Button, string a_Name)
	{
		return a_Button.transform.Find(a_Name).GetComponent<UIFilledSprite>();
	}

	[Fact]
	public void ChargedAbilityFiresFromTheUnitAndTheShieldAbsorbsThenDrains()
	{
		Player player;
		Squad squad = MissionSceneTests.LoadCampaignMission(out player);
		AbilityButton button = ((InGameMenu)Object.FindObjectOfType(typeof(InGameMenu))).HudScreen.AbilityButtons[0];
		AbilityManager manager = squad.AbilityManagers[0];
		LineAbility laser = squad.SquadUnits[0].GetComponentInChildren<LineAbility>();
		Assert.False(manager.IsAbilityAvailable);
		Engine.Tick();
		Assert.InRange(Sprite(button, "Border").fillAmount, 0.001f, 0.1f);
		Assert.Equal(1f - Sprite(button, "Border").fillAmount, Sprite(button, "Overlay").fillAmount, 3);

		// Nothing fires before the charge is full.
		manager.StartAbilityTargeting();
		Assert.False(manager.IsTargeting);
		RunUntil(() => manager.IsAbilityAvailable, 400);
		Assert.Equal("hud_button_selectedGlow02", Sprite(button, "Overlay").spriteName);
		manager.StartAbilityTargeting();
		Assert.True(button.transform.Find("Highlight").gameObject.activeSelf);
		Vector3 target = new Vector3(3f, 0f, 40f);
		manager.TargetPosition = target;
		Assert.Equal(target, laser.transform.Find("Reticule").position);
		manager.ExecuteAbility();
		Assert.True(laser.IsExecuting);
		Assert.Equal(0f, manager.CurrentEnergy);
		Assert.Equal("hud_button_fill02", Sprite(button, "Overlay").spriteName);
		Transform drone = laser.transform.Find("Drone(Clone)");
		Assert.True(drone.gameObject.activeSelf);
		RunUntil(() => !laser.IsExecuting, 300);
		Assert.False(drone.gameObject.activeSelf);

		// The shield needs a full charge; it takes all of it and absorbs a hit instead of the unit.
		UnitShielding health = squad.SquadUnits[0].UnitShielding;
		Shield shield = squad.SquadUnits[0].GetComponentInChildren<Shield>();
		manager.SetShieldEnabled(true);
		Assert.False(manager.IsShielded);
		manager.TutorialSetFullCharge();
		manager.SetShieldEnabled(true);
		Assert.True(manager.IsShielded);
		Assert.Equal(0f, manager.CurrentEnergy);
		Assert.False(manager.IsAbilityAvailable);
		int hp = health.Health;
		// A fifth (the shield prefab's absorbed multiplier) of what it absorbs reaches the health.
		health.ReceiveDamage(hp / 10, false);
		Assert.Equal(hp - (int)System.Math.Round(hp / 10 * 0.2f), health.Health);
		Assert.Equal(0.9f, shield.NormalizedShieldValue, 2);
		Engine.Tick();
		// It drains, and the button shows what is left of it.
		Assert.InRange(Sprite(button, "Border").fillAmount, 0.8f, 0.9f);
		Assert.Equal(Sprite(button, "Border").fillAmount, Sprite(button, "Overlay").fillAmount);
		// Taken down early, the shield's rest comes back as charge.
		float left = shield.NormalizedShieldValue;
		manager.SetShieldEnabled(false);
		Assert.False(manager.IsShielded);
		Assert.Equal(left, manager.CurrentEnergy, 3);
	}
}
