/*
 * Maps the LayerName enum to Unity layer indices and builds per-faction physics layer masks from
 * them. GetLayer fills a static cache on its first call by looking up each enum member's name with
 * LayerMask.NameToLayer, so every enum member must be spelled exactly as a layer defined in the
 * project. Methods named for a single layer return a layer index, while methods that combine
 * layers return a bit mask built by OR-ing 1 << index for each layer. The faction switches cover
 * PLAYER and ENEMY, and any other faction gets 0. As a mask, 0 selects nothing; as an index, 0 is
 * layer 0.
 */
using System;
using UnityEngine;

public static class Layers
{
	/// <summary>
	/// The cache is indexed by the integer value of each member, so members must stay numbered from
	/// 0 with no gaps; giving a member an explicit value would break InitLayers.
	/// </summary>
	public enum LayerName
	{
		world,
		player,
		enemies,
		playerProjectile,
		enemyProjectile,
		playerTouchCollision,
		enemyTouchCollision,
		PlayerRangeCheck,
		EnemyRangeCheck,
		pickups,
		ground,
		playerShield,
		enemyShield,
		InGameGUI,
		structures,
		playerDrone,
		enemyDrone
	}

	public enum TagName
	{
		VehiclePart,
		MainUICamera
	}

	/// <summary>
	/// Holds the layer index for each LayerName, in enum order; it stays null until the first
	/// GetLayer call.
	/// </summary>
	private static int[] m_Layers;

	private static void InitLayers()
	{
		int length = Enum.GetValues(typeof(LayerName)).Length;
		Layers.m_Layers = new int[length];
		for (int i = 0; i < length; i++)
		{
			// Casting i back to LayerName works because the members have implicit values 0 to
			// length-1.
			Layers.m_Layers[i] = LayerMask.NameToLayer(Layers.GetLayerName((LayerName)i));
		}
	}

	public static string GetLayerName(LayerName a_Name)
	{
		return a_Name.ToString();
	}

	public static string GetTagName(TagName a_Name)
	{
		return a_Name.ToString();
	}

	public static int GetLayer(LayerName a_Name)
	{
		// The cache is built lazily, once, on the first lookup.
		if (Layers.m_Layers == null)
		{
			Layers.InitLayers();
		}
		return Layers.m_Layers[(int)a_Name];
	}

	public static int GetLineOfSightLayers(Unit.EFaction a_Faction)
	{
		int result;
		switch (a_Faction)
		{
		case Unit.EFaction.PLAYER:
			// For example, if world, enemies and structures were layers 8, 9 and 12, the player
			// mask would be 256 + 512 + 4096 = 4864.
			result = (1 << Layers.GetLayer(LayerName.world) | 1 << Layers.GetLayer(LayerName.enemies) | 1 << Layers.GetLayer(LayerName.structures));
			break;
		case Unit.EFaction.ENEMY:
			result = (1 << Layers.GetLayer(LayerName.world) | 1 << Layers.GetLayer(LayerName.player) | 1 << Layers.GetLayer(LayerName.structures));
			break;
		default:
			result = 0;
			break;
		}
		return result;
	}

	public static int GetWorldLayer()
	{
		return 1 << Layers.GetLayer(LayerName.world);
	}

	public static int GetRangeCheckerLayer(Unit.EFaction a_Faction)
	{
		int result;
		switch (a_Faction)
		{
		case Unit.EFaction.PLAYER:
			result = Layers.GetLayer(LayerName.PlayerRangeCheck);
			break;
		case Unit.EFaction.ENEMY:
			result = Layers.GetLayer(LayerName.EnemyRangeCheck);
			break;
		default:
			result = 0;
			break;
		}
		return result;
	}

	public static int GetProjectileCollisionLayer(Unit.EFaction a_Faction)
	{
		int result;
		switch (a_Faction)
		{
		case Unit.EFaction.PLAYER:
			result = Layers.GetLayer(LayerName.playerProjectile);
			break;
		case Unit.EFaction.ENEMY:
			result = Layers.GetLayer(LayerName.enemyProjectile);
			break;
		default:
			result = 0;
			break;
		}
		return result;
	}

	public static int GetRaycastProjectileCollisionLayers(Unit.EFaction a_Faction)
	{
		int result;
		switch (a_Faction)
		{
		case Unit.EFaction.PLAYER:
			// The player mask also includes structures, while the enemy mask below does not; each
			// side hits the other side's units and shields plus world and ground.
			result = (1 << Layers.GetLayer(LayerName.world) | 1 << Layers.GetLayer(LayerName.ground) | 1 << Layers.GetLayer(LayerName.enemies) | 1 << Layers.GetLayer(LayerName.enemyShield) | 1 << Layers.GetLayer(LayerName.structures));
			break;
		case Unit.EFaction.ENEMY:
			result = (1 << Layers.GetLayer(LayerName.world) | 1 << Layers.GetLayer(LayerName.ground) | 1 << Layers.GetLayer(LayerName.player) | 1 << Layers.GetLayer(LayerName.playerShield));
			break;
		default:
			result = 0;
			break;
		}
		return result;
	}

	public static int GetSplashDamageLayers(Unit.EFaction a_Faction)
	{
		int result;
		switch (a_Faction)
		{
		case Unit.EFaction.PLAYER:
			// Splash from the player reaches enemies and structures, and splash from enemies
			// reaches only the player layer.
			result = (1 << Layers.GetLayer(LayerName.enemies) | 1 << Layers.GetLayer(LayerName.structures));
			break;
		case Unit.EFaction.ENEMY:
			result = 1 << Layers.GetLayer(LayerName.player);
			break;
		default:
			result = 0;
			break;
		}
		return result;
	}

	public static int GetUnitLayer(Unit.EFaction a_Faction)
	{
		int result;
		switch (a_Faction)
		{
		case Unit.EFaction.PLAYER:
			result = Layers.GetLayer(LayerName.player);
			break;
		case Unit.EFaction.ENEMY:
			result = Layers.GetLayer(LayerName.enemies);
			break;
		default:
			result = 0;
			break;
		}
		return result;
	}

	public static int GetDroneLaserLayers(Unit.EFaction a_Faction)
	{
		// The faction argument is not read, so both factions get the same mask: world, ground and
		// both touch-collision layers.
		int layers = 1 << Layers.GetLayer(LayerName.world) | 1 << Layers.GetLayer(LayerName.ground);
		layers |= 1 << Layers.GetLayer(LayerName.enemyTouchCollision);
		layers |= 1 << Layers.GetLayer(LayerName.playerTouchCollision);
		return layers;
	}

	public static int GetDroneCollisionLayer(Unit.EFaction a_Faction)
	{
		int result;
		switch (a_Faction)
		{
		case Unit.EFaction.PLAYER:
			result = Layers.GetLayer(LayerName.playerDrone);
			break;
		case Unit.EFaction.ENEMY:
			result = Layers.GetLayer(LayerName.enemyDrone);
			break;
		default:
			result = 0;
			break;
		}
		return result;
	}

	public static int GetShieldLayer(Unit.EFaction a_Faction)
	{
		int result;
		switch (a_Faction)
		{
		case Unit.EFaction.PLAYER:
			result = Layers.GetLayer(LayerName.playerShield);
			break;
		case Unit.EFaction.ENEMY:
			result = Layers.GetLayer(LayerName.enemyShield);
			break;
		default:
			result = 0;
			break;
		}
		return result;
	}
}
