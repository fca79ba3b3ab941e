using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Base of the HQ tests (J13-J22): the offline login on a saved player who has finished the tutorial and owns
/// district 0 (tests/Game.Tests/Data/Player.HQ.xml: every tutorial stage and the main tutorial guide done), and
/// helpers for the base edits the HQ makes on its copy.
/// </summary>
public abstract class HQTestBase : GameTestBase
{
	/// <summary>The save file the offline server writes.</summary>
	protected string SaveFile
	{
		get { return Path.Combine(m_DataPath, "Player.xml"); }
	}

	/// <summary>Logs in offline as a player past the tutorial with district 0 built.</summary>
	protected Player LogInWithBase()
	{
		File.Copy(Path.Combine(AppContext.BaseDirectory, "Data", "Player.HQ.xml"), SaveFile);
		return LogInOffline();
	}

	/// <summary>The level-1 definition of a structure type.</summary>
	protected static GameData.StructureDefinition Definition(GameData.EStructureType a_Type, int a_Level = 1)
	{
		GameData.StructureDefinition definition;
		Assert.True(GameData.FindValidStructureDefinition(a_Type, a_Level, out definition));
		return definition;
	}

	/// <summary>Player.RequiredUpdateBase as the HQ sends it after a build, upgrade or clear; returns the rank-up data.</summary>
	protected static RankUpData RequiredUpdate(PlayerData a_Copy, out DateTime? a_GenerationStart)
	{
		RankUpData rankUp = null;
		DateTime? start = null;
		Assert.True(Player.Get().RequiredUpdateBase(a_Copy, a_Copy.GetUnprocessedSteelCollections(), true, (a_RankUp, a_Start, a_Challenges) =>
		{
			rankUp = a_RankUp;
			start = a_Start;
		}));
		RunUntil(() => rankUp != null);
		a_GenerationStart = start;
		return rankUp;
	}

	/// <summary>Gives the player district 1 as the HQ's unlock does (rank 2 reached, generator and roadblock placed).</summary>
	protected static void UnlockDistrictOne(Player a_Player)
	{
		a_Player.Data.SetRank(2, 0);
		District district = DistrictOne();
		DistrictData unlocked = PlayerFunctions.CreateUnlockedDistrictData<Structure>(1, a_Player.Data.GetDestructiblePresetID(1), district.Grid, district.GridFilled);
		bool done = false;
		a_Player.UnlockDistrict(new PlayerData(a_Player.Data), null, unlocked, (a_RankUp, a_Challenges) => done = true);
		RunUntil(() => done);
		UnityEngine.Object.Destroy(district.gameObject);
	}

	/// <summary>District 1 on its own object, its grid read from the shipped CSV (District.Init).</summary>
	protected static District DistrictOne()
	{
		District district = new GameObject("District1").AddComponent<District>();
		Set(district, "m_GridCsv", Resources.Load("Districts/District1"));
		district.Init(1);
		return district;
	}

	/// <summary>The playerbase01 scene's PlayerBase with its five Districts (grid CSVs, a_DistrictStep apart on X)
	/// and HQ level prefabs; built inside a scene builder.</summary>
	protected static PlayerBase NewPlayerBase(float a_DistrictStep)
	{
		GameObject root = new GameObject("PlayerBase");
		PlayerBase playerBase = root.AddComponent<PlayerBase>();
		District[] districts = new District[5];
		GameObject[] hqPrefabs = new GameObject[5];
		for (int i = 0; i < districts.Length; i++)
		{
			GameObject go = new GameObject("District" + i);
			go.transform.parent = root.transform;
			go.transform.position = new Vector3(a_DistrictStep * i, 0, 0);
			districts[i] = go.AddComponent<District>();
			Set(districts[i], "m_GridCsv", Resources.Load("Districts/District" + i));
			hqPrefabs[i] = new GameObject("HQ" + i);
			hqPrefabs[i].SetActive(false);
			hqPrefabs[i].transform.parent = root.transform;
		}
		Set(playerBase, "m_Districts", districts);
		Set(playerBase, "m_HeadQuarterLevelPrefabs", hqPrefabs);
		return playerBase;
	}
}
