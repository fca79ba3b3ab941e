using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Schedules the game's local notifications when the application goes to the background: an
/// inactivity reminder, full fuel, full steel generators, the next daily reward and the start of
/// the next special and boss events, each as the player's notification flags allow and at the
/// delays of GameData.NotificationValues. No device notification service exists here, so the
/// scheduler logs what it would schedule.
/// </summary>
public class LocalNotificationScheduler : MonoBehaviour
{
	/// <summary>
	/// PlayerPrefs key of the time the daily reward was last collected (epoch seconds as a string).
	/// </summary>
	public const string GachaCollectTimeKey = "GachaCollectTime";

	private static LocalNotificationScheduler	s_Instance;

	/// <summary>
	/// The scheduler, created (and kept across scenes) on first use.
	/// </summary>
	public static LocalNotificationScheduler GetInstance()
	{
		if (s_Instance == null)
		{
			GameObject schedulerObject = new GameObject("LocalNotificationScheduler");
			DontDestroyOnLoad(schedulerObject);
			s_Instance = schedulerObject.AddComponent<LocalNotificationScheduler>();
		}
		return s_Instance;
	}

	private void OnApplicationPause(bool a_Paused)
	{
		if (a_Paused)
		{
			ScheduleAll();
		}
	}

	private void OnApplicationQuit()
	{
		ScheduleAll();
	}

	private void OnDestroy()
	{
		if (s_Instance == this)
		{
			s_Instance = null;
		}
	}

	private void ScheduleAll()
	{
		DateTime nowUTC;
		GameData.NotificationValueList values = GameData.NotificationValues;
		if (values == null || !Player.TryGetValidNowUTC(out nowUTC))
		{
			return;
		}
		Player player = Player.Get();

		Schedule("Inactivity", nowUTC.AddSeconds(values.InactivityNotificationSeconds), NotificationRepeatInterval.NONE);

		if (player.FuelNotificationsEnabled)
		{
			int secondsToFullFuel = player.GetSecondsUntilEnergyAt(GameData.GameValues.MaxEnergy);
			if (secondsToFullFuel >= values.MinimalFuelNotificationSeconds)
			{
				Schedule("FuelFull", nowUTC.AddSeconds(secondsToFullFuel), NotificationRepeatInterval.NONE);
			}
		}

		if (player.FoundryNotificationsEnabled)
		{
			DateTime? steelFullUTC = GetLastGeneratorFullTime(player.Data);
			if (steelFullUTC.HasValue && (steelFullUTC.Value - nowUTC).TotalSeconds >= values.MinimalSteelNotificationSeconds)
			{
				Schedule("SteelFull", steelFullUTC.Value, NotificationRepeatInterval.NONE);
			}
		}

		ScheduleDailyReward(values, nowUTC);

		if (player.EventNotificationsEnabled)
		{
			GameData.SpecialEvent specialEvent = GameData.GetNextSpecialEvent(nowUTC);
			if (specialEvent != null)
			{
				Schedule("SpecialEvent", specialEvent.m_StartUTC, NotificationRepeatInterval.NONE);
			}
			GameData.BossEvent bossEvent = GameData.GetNextBossEvent(nowUTC);
			if (bossEvent != null)
			{
				Schedule("BossEvent", bossEvent.m_StartUTC, NotificationRepeatInterval.NONE);
			}
		}
	}

	/// <summary>
	/// GachaNotificationThreshold days after the daily reward was last collected, then every day.
	/// Nothing while no collection is recorded.
	/// </summary>
	private void ScheduleDailyReward(GameData.NotificationValueList a_Values, DateTime a_NowUTC)
	{
		long collectedEpoch;
		if (!long.TryParse(PlayerPrefs.GetString(GachaCollectTimeKey, string.Empty), out collectedEpoch))
		{
			return;
		}
		DateTime fireUTC = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(collectedEpoch).AddDays(a_Values.GachaNotificationThreshold);
		if (fireUTC > a_NowUTC)
		{
			Schedule("DailyReward", fireUTC, NotificationRepeatInterval.DAY);
		}
	}

	/// <summary>
	/// When the last of the player's steel generators reaches its capacity; null without generators.
	/// </summary>
	private static DateTime? GetLastGeneratorFullTime(PlayerData a_PlayerData)
	{
		DateTime? lastFullUTC = null;
		foreach (DistrictData district in a_PlayerData.m_Districts)
		{
			foreach (KeyValuePair<uint, SteelGenerator> generator in district.m_SteelGenerators)
			{
				StructurePlacement placement = district.m_Structures.Find(a_Placement => a_Placement.m_StructureID == generator.Key);
				GameData.StructureDefinition definition;
				if (placement.m_StructureID != generator.Key || !GameData.FindValidStructureDefinition(placement.StructureType, placement.Level, out definition))
				{
					continue;
				}
				DateTime fullUTC = generator.Value.GenerationStartTime.AddSeconds((double)definition.m_Capacity * definition.m_SecondsPerSteel);
				if (!lastFullUTC.HasValue || fullUTC > lastFullUTC.Value)
				{
					lastFullUTC = fullUTC;
				}
			}
		}
		return lastFullUTC;
	}

	private void Schedule(string a_Name, DateTime a_FireUTC, NotificationRepeatInterval a_Repeat)
	{
		Debug.Log("Local notification " + a_Name + " at " + a_FireUTC.ToString("u") + (a_Repeat != NotificationRepeatInterval.NONE ? ", repeating every " + a_Repeat : string.Empty));
	}
}
