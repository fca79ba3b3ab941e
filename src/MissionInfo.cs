/*
 * Fills a mission panel with the mission's map name, description, medal and its three enemy units.
 * Each enemy unit's definition and level become an AvailableUnit, which supplies its class index
 * and rarity. Those values are packed into a dummy PackedRaidSquad, which is then read back slot
 * by slot to pick icons and level text. ClearMission, run from Awake, only fades the title and
 * description to transparent.
 */
using UnityEngine;

public sealed class MissionInfo : MonoBehaviour
{
	[SerializeField]
	private UILabel m_Description;
	
	[SerializeField]
	private UILabel m_Title;
	
	[SerializeField]
	private UILabel[] m_MissionUnitLabels;
	
	[SerializeField]
	private UISprite[] m_MissionUnitIcons;
	
	[SerializeField]
	private MedalItem m_MedalItem;
	
	private void Awake()
	{
		this.ClearMission();
	}
	
	/// <summary>
	/// Populates this UI object with information about a particular mission.
	/// </summary>
	/// <param name="a_Mission">The mission record which will be used to populate this mission item.</param>
	public void SetMission(GameData.MissionDefinition a_Mission, EMedalType a_Medal)
	{
		this.SetAlpha(this.m_Title, 1.0f);
		this.SetAlpha(this.m_Description, 1.0f);
		
		if (m_Title != null)
		{
			this.m_Title.localize.ReplacekeyWithKey("Replace_MissionMapName", a_Mission.LocalisedMapName);
		}
		
		if (this.m_Description != null)
		{
			this.m_Description.localize.ReplacekeyWithKey("Replace_MissionDescription", a_Mission.LocalisedDescription);
		}
		
		PackedRaidSquad squad = null;

		// Exactly three enemy slots are handled, so m_MissionUnitIcons and m_MissionUnitLabels
		// need at least three entries.
		int[] unitClasses = new int[3];
		int[] unitRarities = new int[3];
		int[] unitLevels = new int[3];
		GameData.UnitDefinition[] unitDefinitions = new GameData.UnitDefinition[3];
		
		GameData.FindUnitDefinitionForUnitID(a_Mission.EnemySquadUnit01ID, out unitDefinitions[0]);
		GameData.FindUnitDefinitionForUnitID(a_Mission.EnemySquadUnit02ID, out unitDefinitions[1]);
		GameData.FindUnitDefinitionForUnitID(a_Mission.EnemySquadUnit03ID, out unitDefinitions[2]);

		unitLevels[0] = a_Mission.EnemySquadUnit01Level;
		unitLevels[1] = a_Mission.EnemySquadUnit02Level;
		unitLevels[2] = a_Mission.EnemySquadUnit03Level;

		for (int index = 0; index < 3;  ++index)
		{
			AvailableUnit availableUnit = AvailableUnit.CreateWithLevel(unitDefinitions[index], unitLevels[index], -1);
			unitClasses[index] = availableUnit.m_UnitDefinition.m_Class.m_ClassIndex;
			// Rarity is passed to the squad one higher than AvailableUnit.Rarity, so a Rarity of 0
			// is packed as 1.
			unitRarities[index] = availableUnit.Rarity + 1;
		}
		
		squad = PackedRaidSquad.CreateDummySquad(unitClasses, unitRarities, unitLevels);

		for (int index = 0; index < 3; index++)
		{
			if (this.m_MissionUnitIcons[index] != null)
			{
				int unitClass = squad.GetUnitClass(index);
				
				// The icon comes from the unit's class entry in GameData.Classes, chosen by the
				// rarity read back from the squad. A null icon slot is skipped, but its level
				// label is still set.
				this.m_MissionUnitIcons[index].spriteName = GameData.Classes[unitClass].GetRarityIcon(squad.GetUnitRarity(index));
				this.m_MissionUnitIcons[index].MakePixelPerfect();			
				UICommon.SetWidgetVisible(this.m_MissionUnitIcons[index], true);
			}
			
			SetLabel(this.m_MissionUnitLabels[index], squad.GetUnitLevel(index).ToString());
		}
		
		this.m_MedalItem.SetMedal(a_Medal);
	}
	
	private static void SetLabel(UILabel a_Label, string a_LabelContent)
	{
		if (a_Label != null)
		{
			UICommon.SetWidgetVisible(a_Label, true);
			a_Label.text = UICommon.FormatForLabel(a_LabelContent, a_Label);
		}
	}
	
	public void ClearMission()
	{
		this.SetAlpha(this.m_Title, 0.0f);
		this.SetAlpha(this.m_Description, 0.0f);
	}
	
	private void SetAlpha(UIWidget a_Widget, float a_Alpha)
	{
		if (a_Widget != null)
		{
			a_Widget.alpha = a_Alpha;
		}
	}
}
