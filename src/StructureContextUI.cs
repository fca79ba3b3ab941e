/*
 * Floating info panel attached to a structure, showing level, two stats, a countdown and bonus and
 * rarity sprites. Show initialises the ContextUI base with panel and target and records the base
 * mode, which GetWorldSpaceOffset uses to swap the offset axes in the HQ editor.
 * SetCountDownSeconds stores an absolute deadline, and Update rebuilds the hours, minutes and
 * seconds placeholders only when the displayed second changes. Most setters skip labels or sprites
 * that are not assigned.
 */
using System;
using UnityEngine;

public class StructureContextUI : ContextUI, IContextUI, IStructureContextUI
{
	[SerializeField]
	private UILabel m_Level;

	[SerializeField]
	private UILabel m_Stat1;

	[SerializeField]
	private UILabel m_Stat2;

	[SerializeField]
	private UILabel m_TimerStat;

	[SerializeField]
	private UISprite m_AttackBonusIcon;

	[SerializeField]
	private UISprite m_DefenseBonusIcon;

	[SerializeField]
	private UISprite m_Rarity;

	/// <summary>
	/// Cached in Awake so ResetLevelLabelStyle can reapply the level label's ElementStyle after its
	/// colour was changed.
	/// </summary>
	private ElementStyle m_LevelLabelStyle;
	private float m_CountDownToTime;
	/// <summary>
	/// -1 never equals a real seconds value (0 to 59), so the first Update always writes the timer
	/// text.
	/// </summary>
	private int m_OldSeconds = -1;
	private BaseEditorHudScreen.EBaseMode m_CurrentBaseMode;
	
	public void SetLevelLabelColor(Color a_Color)
	{
		m_Level.color = a_Color;
	}

	public override void Awake()
	{
		base.Awake();
		if (m_Level != null)
		{
			m_LevelLabelStyle = m_Level.GetComponent<ElementStyle>();
		}
	}

	public void Show(UIPanel a_Panel, Structure a_Target, BaseEditorHudScreen.EBaseMode a_BaseMode)
	{
		Init(a_Panel, a_Target, true);
		m_CurrentBaseMode = a_BaseMode;
		Show();
	}

	public void SetBaseMode(BaseEditorHudScreen.EBaseMode a_BaseMode)
	{
		m_CurrentBaseMode = a_BaseMode;
	}

	protected override Vector3 GetWorldSpaceOffset() 
	{
		Vector3 worldOffset = m_WorldSpaceOffset;
		if (m_CurrentBaseMode == BaseEditorHudScreen.EBaseMode.HQEditor) 
		{
			// Maps (x, y, z) to (z, y, -x), e.g. an offset of (1, 2, 0) becomes (0, 2, -1).
			return new Vector3(worldOffset.z, worldOffset.y, -worldOffset.x); 
		} 
		return worldOffset;
	}

	public void ResetLevelLabelStyle()
	{
		if (m_LevelLabelStyle != null)
		{
			m_LevelLabelStyle.ApplyStyle();
		}
	}

	public void SetLabels(int a_Level, int a_Stat1, int a_Stat2, bool a_NumberFormat = false)
	{
		if (m_Level != null)
		{
			// Level always uses N0 grouping, Stat1 only when a_NumberFormat is set, and Stat2
			// never.
			m_Level.text = a_Level.ToString("N0");
		}

		if (m_Stat1 != null)
		{
			if (a_NumberFormat == false)
			{
				m_Stat1.text = a_Stat1.ToString();
			}
			else 
			{
				m_Stat1.text = a_Stat1.ToString("N0");
			}
		}

		if (m_Stat2 != null)
		{
			m_Stat2.text = a_Stat2.ToString();
		}
	}

	public void SetCountDownSeconds(float a_SecondsToCountDown)
	{
		m_CountDownToTime = VGTime.realtimeSinceStartup + a_SecondsToCountDown;
	}

	public void Update()
	{
		if (m_TimerStat != null)
		{
			// Rounded up and clamped at zero, e.g. 90.2 s left shows 00:01:31 and a passed
			// deadline shows 00:00:00.
			int totalSeconds = Mathf.Max(Mathf.CeilToInt(m_CountDownToTime - VGTime.realtimeSinceStartup), 0);
			TimeSpan timeToShow = new TimeSpan(0, 0, totalSeconds);
			int seconds = timeToShow.Seconds;
			// Comparing only the seconds field limits the three localize updates to once per
			// displayed second.
			if (seconds != m_OldSeconds) 
			{
				int minutes = timeToShow.Minutes;
				// TotalHours keeps counting past a day, e.g. 26 hours shows 26 rather than
				// wrapping into days.
				int hours = (int)timeToShow.TotalHours;
				m_TimerStat.localize.ReplacekeyWithString("Replace_Hours", hours.ToString("D2"));
				m_TimerStat.localize.ReplacekeyWithString("Replace_Minutes", minutes.ToString("D2"));
				m_TimerStat.localize.ReplacekeyWithString("Replace_Seconds", seconds.ToString("D2"));

				m_OldSeconds = seconds;
			}
		}
	}

	public void SetUnitStatsAndRarity(string a_AttackBonus, string a_DefenseBonus, string a_AbilityIcon)
	{
		if (m_AttackBonusIcon != null)
		{
			m_AttackBonusIcon.spriteName = a_AttackBonus;
			m_AttackBonusIcon.MakePixelPerfect();
		}
		if (m_DefenseBonusIcon != null)
		{
			m_DefenseBonusIcon.spriteName = a_DefenseBonus;
			m_DefenseBonusIcon.MakePixelPerfect();
		}
		if (m_Rarity != null)
		{
			m_Rarity.spriteName = a_AbilityIcon;
			m_Rarity.MakePixelPerfect();
		}
	}
}
