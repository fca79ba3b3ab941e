using UnityEngine;
using Xunit;

/// <summary>
/// AssetManager loads from Resources (DLCManager holds no bundles here), picks container entries by file
/// name, caches assets for the game phase they were loaded for, and answers null for what it cannot find.
/// </summary>
public class AssetTests : GameTestBase
{
	public AssetTests()
	{
		AddDLCManager();
	}

	private static T Load<T>(string a_Path, LoadLevelUtil.EGamePhase a_Phase) where T : Object
	{
		AssetManager.AssetLoader<T> loader;
		Coroutine coroutine = AssetManager.GetInstance().LoadAsset<T>(a_Path, out loader, a_Phase);
		Assert.NotNull(coroutine);
		return loader.Result;
	}

	[Fact]
	public void ContainerEntriesAreFoundByTheirFileName()
	{
		AssetManager assets = AssetManager.GetInstance();
		TextAsset game = null;
		assets.LoadContainedAsset<TextAsset>(GameData.m_GameDataContainerName, "Any/Folder/Game", a_Asset => game = a_Asset, LoadLevelUtil.EGamePhase.All);
		Assert.Equal("Game", game.name);
		Assert.Contains("<GameValues>", game.text);
		// A second entry of the cached container.
		TextAsset missions = null;
		assets.LoadContainedAsset<TextAsset>(GameData.m_GameDataContainerName, "Missions", a_Asset => missions = a_Asset);
		Assert.Equal("Missions", missions.name);

		bool answered = false;
		TextAsset missing = game;
		assets.LoadContainedAsset<TextAsset>(GameData.m_GameDataContainerName, "NoSuchTable", a_Asset => { answered = true; missing = a_Asset; });
		Assert.True(answered);
		Assert.Null(missing);
		answered = false;
		assets.LoadContainedAsset<TextAsset>(string.Empty, "Game", a_Asset => answered = a_Asset == null);
		Assert.True(answered);
		Assert.Null(Load<Texture2D>("NoSuchFolder/avatar", LoadLevelUtil.EGamePhase.None));
	}

	[Fact]
	public void CachedAssetsStayForTheirPhaseOnly()
	{
		Texture2D avatar = Load<Texture2D>("avatar", LoadLevelUtil.EGamePhase.Base);
		Assert.NotNull(avatar);
		// Once the texture is gone from Resources' side, only AssetManager's cache still holds this object.
		Object.DestroyImmediate(avatar);
		Assert.Same(avatar, Load<Texture2D>("avatar", LoadLevelUtil.EGamePhase.None));

		// Base covers the PvP phase; a campaign load evicts it, and the next load reads Resources again.
		AssetManager.GetInstance().EvictAllAssetsExcept(LoadLevelUtil.EGamePhase.PvP);
		Assert.Same(avatar, Load<Texture2D>("avatar", LoadLevelUtil.EGamePhase.None));
		AssetManager.GetInstance().EvictAllAssetsExcept(LoadLevelUtil.EGamePhase.Campaign);
		Texture2D reloaded = Load<Texture2D>("avatar", LoadLevelUtil.EGamePhase.None);
		Assert.NotSame(avatar, reloaded);
		Assert.True(reloaded != null);
	}
}
