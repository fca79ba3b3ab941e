/*
 * Fills a boss-event panel from event and stage data and keeps a reset countdown. Awake hides the
 * widgets through ClearInfo, so they stay hidden until SetInfo runs. SetInfo then either describes
 * one stage, with its icon, stage number, attack, defence and reward count, or shows the
 * event-completed text with no rewards. UpdateTimeToReset refreshes the countdown text on each
 * call.
 */
using System;

using UnityEngine;

public sealed class BossInfo : MonoBehaviour
{
	[SerializeField]
	private string m_BossStageLabel = "Label_BossStage";
	
	[SerializeField]
	private string m_EventCompletedLocalisedLabel = "Label_EventCompletedForToday";
	
	[SerializeField]
	private UILabel m_BossDescription;
	
	[SerializeField]
	private UILabel m_TimeToReset;
	
	[SerializeField]
	private UITexture m_BossIcon;
	
	[SerializeField]
	private UILabel m_StageDescription;
	
	[SerializeField]
	private UILabel m_AttackLabel;
	
	[SerializeField]
	private UILabel m_DefenseLabel;
	
	[SerializeField]
	private UILabel m_RewardsLabel;
	
	[SerializeField]
	private UILabel m_RewardsAmountLabel;
	
	private void Awake()
	{
		this.ClearInfo();
	}
	
	/// <summary>
	/// A stage of zero or less means the event is done for today. For a higher stage whose lookup
	/// returns null, only the widget visibility and the description change.
	/// </summary>
	public void SetInfo(GameData.BossEvent a_Event, int a_Stage, GameData.SpecialEvent a_SpecialEvent)
	{
		UICommon.SetWidgetVisible(this.m_BossDescription, true);
		UICommon.SetWidgetVisible(this.m_TimeToReset, true);
		UICommon.SetWidgetVisible(this.m_BossIcon, true);
		UICommon.SetWidgetVisible(this.m_StageDescription, true);
		UICommon.SetWidgetVisible(this.m_AttackLabel, true);
		UICommon.SetWidgetVisible(this.m_DefenseLabel, true);
		
		if (this.m_BossDescription != null)
		{
			this.m_BossDescription.localize.ReplacekeyWithKey("Replace_BossDescription", a_Event.m_LocalisedDescription);
		}
		
		if (a_Stage > 0)
		{
			GameData.BossEventStage eventStage = a_Event.GetEventStage(a_Stage);
			if (eventStage != null)
			{
				UICommon.LoadAndSetTexture(this.m_BossIcon, eventStage.m_BossUnitDefinition.m_Icon, true);
				if (this.m_StageDescription != null)
				{
					this.m_StageDescription.localize.key = this.m_BossStageLabel;
					this.m_StageDescription.localize.ReplacekeyWithString("Replace_BossStage", a_Stage.ToString());
				}
				
				UICommon.SetWidgetVisible(this.m_RewardsLabel, true);
				int numRewards = eventStage.m_NumRewards;
				// The special event's gacha event string picks the reward count: "1", "2" or "3"
				// choose the matching per-stage count, and any other value, or no special event at
				// all, keeps m_NumRewards; for example "2" shows m_NumRewards2.
				if (a_SpecialEvent != null)
				{
					string gachaEvent;
					switch (gachaEvent = a_SpecialEvent.m_GachaEvent)
					{
					case "1":
						numRewards = eventStage.m_NumRewards1;
						break;
					case "2":
						numRewards = eventStage.m_NumRewards2;
						break;
					case "3":
						numRewards = eventStage.m_NumRewards3;
						break;
					default:
						numRewards = eventStage.m_NumRewards;
						break;
					}
				}
				
				this.SetNumRewards(numRewards);
				
				if (this.m_AttackLabel != null)
				{
					this.m_AttackLabel.localize.ReplacekeyWithString("Replace_AttackValue", UICommon.GetUIAttackValue(eventStage.m_BossUnitDefinition.m_BaseDPS).ToString());
				}
				
				if (this.m_DefenseLabel != null)
				{
					this.m_DefenseLabel.localize.ReplacekeyWithString("Replace_DefenseValue", UICommon.GetUIDefenseValue(eventStage.m_BossUnitDefinition.m_BaseHealth).ToString());
				}
			}
		}
		else
		{
			if (this.m_StageDescription != null)
			{
				this.m_StageDescription.localize.key = m_EventCompletedLocalisedLabel;
			}
			UICommon.SetWidgetVisible(this.m_RewardsLabel, false);
			this.SetNumRewards(0);
		}
	}
	
	/// <summary>
	/// Hours are TotalHours truncated to int, so they are not capped at 23: 1 day, 2 hours, 5
	/// minutes and 7 seconds gives 26, 05 and 07, with minutes and seconds padded to two digits.
	/// </summary>
	public void UpdateTimeToReset(TimeSpan a_TimeSpan)
	{
		this.m_TimeToReset.localize.ReplacekeyWithString("Replace_Hours", ((int)a_TimeSpan.TotalHours).ToString());
		this.m_TimeToReset.localize.ReplacekeyWithString("Replace_Minutes", a_TimeSpan.Minutes.ToString("D2"));
		this.m_TimeToReset.localize.ReplacekeyWithString("Replace_Seconds", a_TimeSpan.Seconds.ToString("D2"));
	}
	
	public void ClearInfo()
	{
		UICommon.SetWidgetVisible(this.m_BossDescription, false);
		UICommon.SetWidgetVisible(this.m_TimeToReset, false);
		UICommon.SetWidgetVisible(this.m_BossIcon, false);
		UICommon.SetWidgetVisible(this.m_StageDescription, false);
		UICommon.SetWidgetVisible(this.m_AttackLabel, false);
		UICommon.SetWidgetVisible(this.m_DefenseLabel, false);
		UICommon.SetWidgetVisible(this.m_RewardsLabel, false);
	}

	/// <summary>
	/// Prefixes an x, so 3 shows as x3.
	/// </summary>
	public void SetNumRewards(int a_NumRewards)
	{
		this.m_RewardsAmountLabel.text = ("x" + a_NumRewards.ToString());
	}
}
